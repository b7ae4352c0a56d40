/*
 * Fills a private-ranking row from a person ranking record. SetItem branches on whether the name
 * label is assigned: with one, the button follows applicable and the frame is kPartner or kOther;
 * without one, the button is off and the frame is kSelfTrue or kSelfFalse. The rank sprite or
 * label and the class sprites follow, then the point and class id labels. OnDestroy clears the
 * button's delegates and drops every serialized reference.
 */
using UnityEngine;

namespace Academy.ClassRoom
{
	/// @brief プライベートランキング用の一件.
	public class PrivateRankingItem : BaseItem<Academy.GameData.PersonRankingData>
	{
		[SerializeField]
		private Academy.UI.ButtonTemplate		button_;
		[SerializeField]
		private UISprite						base_sprite_;
		[SerializeField]
		private UISprite						ranking_sprite_;
		[SerializeField]
		private UILabel						 	ranking_label_;
		[SerializeField]
		private UILabel 						point_;
		[SerializeField]
		private UILabel 						class_name_;
		[SerializeField]
		private UILabel							name_;
		[SerializeField]
		private UISprite						class_color_base_;
		[SerializeField]
		private UISprite						class_type_;

		//-------------------------------------------------------------------------------
		/// @brief アイテム情報を設定.
		/// @param (in_item_data) アイテム情報.
		/// @param (in_delegate) On押下時の呼び出しDelegate.
		public override void SetItem(Academy.GameData.PersonRankingData in_item_data, PushItemDelegate in_delegate)
		{
			base.SetItem(in_item_data, in_delegate);

			if( this.name_ != null )
			{
				this.name_.text = item_data_.name;

				if( !item_data_.applicable )
				{
					this.button_.enabled = false;
					this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kOther;
				}
				else
				{
					this.button_.enabled = true;
					this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kPartner;
				}
			}
			else
			{
				this.button_.enabled = false;
				if( !item_data_.applicable )
				{
					this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kSelfFalse;
				}
				else
				{
					this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kSelfTrue;
				}
			}

			
			SetRankingDisplay();

			SetClassDisplay();

			// The point is printed with plain ToString, without the group separators that
			// ClassRankingItem adds.
			this.point_.text = item_data_.point.ToString();
			this.class_name_.text = item_data_.classId + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_03").text;
		}

		/// @brief ランキング用表示設定.
		private void SetRankingDisplay()
		{
			// Ranks 1 to 3 use sprites classroom_rankingBig_00 to classroom_rankingBig_02; other
			// ranks are text with the 位 suffix, so rank 12 shows "12位".
			if( item_data_.rank <= 3 )
			{
				this.ranking_sprite_.spriteName = "classroom_rankingBig_0" + (int)(item_data_.rank - 1);
				this.ranking_sprite_.gameObject.SetActive( true );
				this.ranking_label_.gameObject.SetActive( false );
			}
			else
			{
				this.ranking_label_.text = item_data_.rank + "位";
				this.ranking_sprite_.gameObject.SetActive( false );
				this.ranking_label_.gameObject.SetActive( true );
			}
		}

		/// @brief クラス表示設定
		private void SetClassDisplay()
		{
			// class_rank counts from 1 and the sprite suffix is class_rank minus one in two
			// digits, so rank 1 gives classroom_classcolor_frame_00.
			this.class_color_base_.spriteName = "classroom_classcolor_frame_" + (item_data_.class_rank-1).ToString("D2");

			// class_type_ may be unassigned, in which case only the frame sprite is set.
			if(this.class_type_ != null)
				this.class_type_.spriteName = "classroom_rankIcon" + (item_data_.class_rank-1).ToString("D2");
		}
#region Callback

		/// @brief 終了時.
		public override void OnDestroy()
		{
			base.OnDestroy();

			if( this.button_ != null )
			{
				this.button_.DelegateClear();
				this.button_ = null;
			}
			this.base_sprite_ = null;
			this.ranking_sprite_ = null;
			this.ranking_label_ = null;
			this.point_ = null;
			this.class_name_ = null;
			this.name_ = null;
			this.class_color_base_ = null;
			this.class_type_ = null;
		}
#endregion
	}
}
