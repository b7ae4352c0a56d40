using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using API;
using Academy.Common;

namespace Academy.ClassRoom
{
	/// <summary>
	/// The class member icons of the class room: one icon per classmate from the class
	/// information, the top contributor marked. Tapping an icon calls push_member.
	/// </summary>
	public class ClassMemberList : ClassRoomObjectBase
	{
		[SerializeField]	private	Transform				icon_prefab_ = null;			///< アイコンのプレハブ.
		[SerializeField]	private	UIGrid					grid_ = null;					///< アイコンを並べるグリッド.
		[SerializeField]	private	UIScrollView			scroll_view_ = null;			///< スクロール.
		[SerializeField]	private	CharacterIconBindLoad	character_icon_bind_load_ = null;	///< アイコン画像のバインド.

		private	List<CharaIconObject>	character_icon_object_list_ = new List<CharaIconObject>();

		/// <summary>アイコンが押された時のデリゲート.</summary>
		public CharaIconObject.PushMember push_member { get; set; }
		public List<CharaIconObject> character_icon_object_list { get { return character_icon_object_list_; } }
		public UIScrollView scroll_view { get { return scroll_view_; } }
		public CharacterIconBindLoad character_icon_bind_load { get { return character_icon_bind_load_; } }

		/// <summary>
		/// Keeps the class information and lays out one icon per member, reusing the icons
		/// already made.
		/// </summary>
		public override void SetClassRoomInfoData( ClassRoomInformationData in_data )
		{
			base.SetClassRoomInfoData( in_data );

			List<ClassRoomInformationData.UserData> users = ( in_data.users != null ) ? in_data.users : new List<ClassRoomInformationData.UserData>();

			// Only a positive contribution can be the top one.
			float max_contribution = 0f;
			foreach( var user in users )
			{
				max_contribution = Mathf.Max( max_contribution, Academy.Common.Utility.StringToFloat( user.degreeOfContribution ) );
			}

			while( character_icon_object_list_.Count > users.Count )
			{
				int last = character_icon_object_list_.Count - 1;
				class_room_.PoolDespown( character_icon_object_list_[last].transform );
				character_icon_object_list_.RemoveAt( last );
			}
			while( character_icon_object_list_.Count < users.Count )
			{
				Transform icon = class_room_.PoolObjectCreate( icon_prefab_ );
				icon.parent = grid_.transform;
				icon.localScale = Vector3.one;
				character_icon_object_list_.Add( icon.GetComponent<CharaIconObject>() );
			}

			for( int i = 0; i < users.Count; ++i )
			{
				bool is_max = max_contribution > 0f && Academy.Common.Utility.StringToFloat( users[i].degreeOfContribution ) >= max_contribution;
				character_icon_object_list_[i].Init( is_max, users[i], PushMember );
			}
			grid_.Reposition();
		}

		/// <summary>オープンバルーン.</summary>
		public void OpneBalloon()
		{
			foreach( var icon in character_icon_object_list_ )
			{
				icon.OpneBalloon();
			}
		}

		/// <summary>バルーンを閉める.</summary>
		public void CloseBalloon()
		{
			foreach( var icon in character_icon_object_list_ )
			{
				icon.CloseBalloon();
			}
		}

		/// <summary>ゼロバルーン.</summary>
		public void ResetBalloon()
		{
			foreach( var icon in character_icon_object_list_ )
			{
				icon.ResetBalloon();
			}
		}

		private void PushMember( ClassRoomInformationData.UserData in_param )
		{
			// Taps only reach the state that set a delegate.
			if( push_member != null )
			{
				push_member( in_param );
			}
		}
	}
}
