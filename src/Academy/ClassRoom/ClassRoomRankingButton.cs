using UnityEngine;
using Academy.UI;

namespace Academy.ClassRoom
{
	/// <summary>
	/// The ranking event menu of the class detail page: class ranking, personal ranking and
	/// ranking rules. Each button calls the delegate the current state set, if any.
	/// </summary>
	public class ClassRoomRankingButton : ClassRoomObjectBase
	{
		[SerializeField]
		private ButtonTemplate class_ranking_button_;
		[SerializeField]
		private ButtonTemplate solo_ranking_button_;
		[SerializeField]
		private ButtonTemplate ranking_rule_button_;

		public ClassRoomObjectBase.PushDelegate push_class_ranking_button { get; set; }
		public ClassRoomObjectBase.PushDelegate push_solo_ranking_button { get; set; }
		public ClassRoomObjectBase.PushDelegate push_ranking_rule_button { get; set; }

		public override void Preparation( ClassRoomController in_controller )
		{
			base.Preparation( in_controller );

			class_ranking_button_.SetDelegate( ( int flag ) => { Call( push_class_ranking_button ); } );
			solo_ranking_button_.SetDelegate( ( int flag ) => { Call( push_solo_ranking_button ); } );
			ranking_rule_button_.SetDelegate( ( int flag ) => { Call( push_ranking_rule_button ); } );
		}

		public override void Hide( HideStates hide_status )
		{
			base.Hide( hide_status );
			// The menu is only shown on the class detail page.
			switch( hide_status )
			{
			case HideStates.Display:
				gameObject.SetActive( true );
				break;
			case HideStates.Hide:
				gameObject.SetActive( false );
				break;
			}
		}

		private void Call( ClassRoomObjectBase.PushDelegate in_push )
		{
			if( in_push != null )
			{
				in_push();
			}
		}
	}
}
