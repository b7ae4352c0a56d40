/*
 * Fills one ranking row from a RecodeData after the base class stores the data and the tap
 * delegate. It sets the friend icon and the row frame, and shows the rank as a sprite for the top
 * three or as text for the rest. It then writes the name, the level and the two formatted hit
 * counts with their text-table labels.
 */
using UnityEngine;

namespace Academy.MyRecord
{
	public class RecodeRankingItem : BaseItem<API.RecodeRankingData.RecodeData>
	{
		[SerializeField]
		private UISprite base_sprite_;
		[SerializeField]
		private UISprite rank_sprite_;
		[SerializeField]
		private UISprite friend_icon_sprite_;
		[SerializeField]
		private UILabel rank_label_;
		[SerializeField]
		private UILabel name_label_;
		[SerializeField]
		private UILabel level_label_;
		[SerializeField]
		private UILabel all_hit_count_label_;
		[SerializeField]
		private UILabel all_hit_count_num_label_;
		[SerializeField]
		private UILabel hit_count_label_;
		[SerializeField]
		private UILabel hit_count_num_label_;

		/// <summary>
		/// Ranks up to this value use a sprite instead of text.
		/// </summary>
		private readonly int THREE_TOP = 3;


		//------------------------------------------
		//			アイテム内容セット
		//------------------------------------------
		public override void SetItem(API.RecodeRankingData.RecodeData in_item_data, PushItemDelegate in_delegate)
		{
			base.SetItem(in_item_data, in_delegate);

			// The icon is shown only for friends, but its sprite name is still chosen on every
			// call.
			friend_icon_sprite_.gameObject.SetActive(in_item_data.isFriend);

			// A partner value of 1 or 2 selects the second friend sprite, and any other value
			// selects the default one.
			if (in_item_data.partner == 1 || in_item_data.partner == 2 )
			{
				friend_icon_sprite_.spriteName = "classroom_friend_02";
			}
			else
			{
				friend_icon_sprite_.spriteName = "classroom_friend";
			}

			if (in_item_data.isMy)
			{
				base_sprite_.spriteName = "classroom_ranking_frame_04";
			}
			else
			{
				base_sprite_.spriteName = "classroom_ranking_frame_03";
			}

			if (in_item_data.ranking <= THREE_TOP)
			{
				rank_sprite_.gameObject.SetActive(true);
				// The sprite suffix is ranking minus one, so rank 2 uses
				// "classroom_rankingBig_01".
				rank_sprite_.spriteName = "classroom_rankingBig_0" + (in_item_data.ranking - 1).ToString();
				rank_label_.enabled = false;
				rank_sprite_.enabled = true;

				// Rank 1 gets a 134 by 134 size, and ranks 2 and 3 get 134 by 96, before
				// MakePixelPerfect runs.
				if (in_item_data.ranking == 1)
				{
					rank_sprite_.width = 134;
					rank_sprite_.height = 134;
				}
				else
				{
					rank_sprite_.width = 134;
					rank_sprite_.height = 96;
				}

				rank_sprite_.MakePixelPerfect();
			}
            else
            {
                // Other ranks hide the sprite and show the number plus a suffix from the text
                // table, such as "12" followed by that text.
                rank_sprite_.gameObject.SetActive(false);
                rank_label_.text = in_item_data.ranking.ToString() + GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_05").text;
                rank_label_.enabled = true;
                rank_sprite_.enabled = false;
            }

            name_label_.text = in_item_data.userName;
            level_label_.text = GameTextBank.GameTextList.GetTable("Ranking", "RANKING_TEXT_05").text + in_item_data.level.ToString();

            all_hit_count_label_.text = GameTextBank.GameTextList.GetTable("Ranking", "RANKING_TEXT_02").text;
            // "{0:#,0}" adds group separators, so 12345 becomes "12,345".
            all_hit_count_num_label_.text = string.Format("{0:#,0}", in_item_data.hitCount) + GameTextBank.GameTextList.GetTable("Ranking", "RANKING_TEXT_04").text;
            hit_count_label_.text = GameTextBank.GameTextList.GetTable("Ranking", "RANKING_TEXT_03").text;
            hit_count_num_label_.text = string.Format("{0:#,0}", in_item_data.confidenceHitCount) + GameTextBank.GameTextList.GetTable("Ranking", "RANKING_TEXT_04").text;
        }


		//------------------------------------------------
		//					破棄
		//-------------------------------------------------
		public override void OnDestroy()
		{
			// Runs the base cleanup first, then drops the references to the row's widgets.
			base.OnDestroy();

			base_sprite_ = null;
			rank_sprite_ = null;
			rank_label_ = null;
			name_label_ = null;
			level_label_ = null;
			all_hit_count_label_ = null;
			hit_count_label_ = null;
		}
	}
}
