/*
 * Handles presses on ranking rows by leaving the ranking screen for another class room state.
 * Class-ranking rows react only when applicable: a select sound plays, the ranking view hides and
 * the state machine moves to ClassRankingLogConnection. Private-ranking rows hide the view, store
 * the pressed user's id on the class room, name ClassMenberState as the next state and
 * PrivateRankingState as the return state, and then start FadeOutState. Unknown list types only
 * log a warning.
 */
using UnityEngine;

namespace Academy.ClassRoom
{
	/// @brief プライベートランキング一覧用ビュー.
	public class ClassRankingList : BaseList<Academy.GameData.PersonRankingData>
	{
		[SerializeField]
		private ClassRoomRanking	ranking_;
		/// @brief アイテム押下時の呼び出しDelegate.
		protected override void PushItemDelegate( Academy.GameData.PersonRankingData in_item_data )
		{
			base.PushItemDelegate( in_item_data );

			Debug.Log("***** ClassRankingList::PushItemDelegate *****");
			switch (in_item_data.list_type)
			{
				//クラスランキング
				case ClassRoomRanking.ListType.ClassRanking:
					if( in_item_data.applicable )
					{
						CRI.AtomAudioPlayer.Play( "se_i_v1", "common_select" );
						ranking_.Hide( ClassRoomObjectBase.HideStates.Hide );
						ranking_.class_room_.state.SetState<ClassRoomState.ClassRankingLogConnection>();
					}
					break;
				//プライベートランキング
				case ClassRoomRanking.ListType.PrivateRanking:
					ranking_.Hide( ClassRoomObjectBase.HideStates.Hide );
					ranking_.class_room_.user_id = in_item_data.userId;
					ranking_.class_room_.state.owner.next_state_name_ = "ClassMenberState";
					ranking_.class_room_.state.owner.return_state_name_ = "PrivateRankingState";
					ranking_.class_room_.state.SetState<ClassRoomState.FadeOutState>();
					break;
				default:
					Debug.LogWarning( "***** ClassRankingList Error *****" );
					break;
			}
		}
	}
}
