/*
 * Renders one pooled row of the friend list from a Temp record. SetItem hands the data to the base
 * item and looks up the friend's answer for the stored choice. It then fills the labels, icons and
 * frame, restarts the bust-up load coroutine and finally sets the title texts for the stored
 * answer list type. Rows can be filled again with new data, which is why each step overwrites or
 * hides whatever an earlier call showed.
 */
namespace Academy.Prophecy
{
	using Academy.Common;
	using Academy.GameData;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class ProphecyFriendItem : BaseItem<ProphecyFriendItem.Temp>
	{
		/// <summary>
		/// フレンド台紙スプライト基礎名.
		/// </summary>
		const string SpriteNameFriendBase = "prophecytest_friendlist";

		/// <summary>
		/// フレンド台紙スプライト基礎名フォーマット.
		/// </summary>
		const string SpriteNameFormatFriendBase = "prophecytest_friendlist_0{0}";

		/// <summary>
		/// Row data built by the list screen: the friend, the choice number and the answer list
		/// type. All of it is set once in the constructor and read-only afterwards.
		/// </summary>
		public class Temp
		{
			public Temp(FriendProphecyData in_friend_data, int in_select_num, int in_answer_list_type)
			{
				this.friend_data = in_friend_data;
				// The same friend object, held through the Bustup type so SetItem can pass it
				// straight to the image loader.
				this.bustup = this.friend_data;
				this.answer_list_type = in_answer_list_type;
				this.select_num = in_select_num;
			}

			public FriendProphecyData friend_data{ get; private set; }
			public Bustup bustup{ get; private set; }
			public int answer_list_type{ get; private set; }
			public int select_num{ get; private set; }
		}

		[System.Serializable]
		private class ParameterOpj
		{
			public UILabel name_label_ = null;
			public SpriteNumber level_number_ = null;
			public UILabel bet_title_ = null;
			public UILabel genre_title_ = null;
			public UILabel all_title_ = null;
			public UILabel bet_label_ = null;
			public UILabel ods_label_ = null;
			public UILabel bet_mul_ = null;
			public UILabel bet_amount_only_ = null;
			public GameObject confident_object_ = null;
			public UISprite confident_sprite_ = null;
			public GameObject batch_object_ = null;
			public UILabel batch_num_ = null;
			public SpriteNumber genre_hit_sprite_ = null;
			public SpriteNumber all_hit_sprite_ = null;
			public UISprite base_sprite_ = null;
			public BustupMix bustup_ = null;
			public UISprite friend_type_ = null;
		}

		[SerializeField] ParameterOpj param_obj_ = new ParameterOpj();

		IEnumerator enumerator_icon_ = null;

		public override void SetItem(Temp in_item_data, PushItemDelegate in_delegate)
		{
			base.SetItem(in_item_data, in_delegate);

			FriendAnswerData ans_data = null;
			// The answer for select_num is dereferenced below without a check, so it must be
			// non-null.
			ans_data = ProphecyUtil.GetShowFriendAnswerBySelectNum(in_item_data.friend_data, in_item_data.select_num, false);

			this.param_obj_.name_label_.text = in_item_data.friend_data.name;
			this.param_obj_.level_number_.SetNum((int)in_item_data.friend_data.level);
			this.param_obj_.bet_label_.text = ans_data.friend_amount.ToString("#,0") + "G";
			this.param_obj_.ods_label_.text = ans_data.friend_amount_ods.ToString("f1");
			this.param_obj_.bet_amount_only_.text = ans_data.friend_amount.ToString("#,0") + "G";

			// Places the multiplier and bet leftwards from the odds label by their printed widths.
			// Odds at x = 120 and 24 wide puts the multiplier at 96; a multiplier 16 wide then
			// puts the bet at 80.
			Vector3 lp = this.param_obj_.ods_label_.transform.localPosition;
			lp.x -= this.param_obj_.ods_label_.printedSize.x;
			this.param_obj_.bet_mul_.transform.localPosition = lp;
			lp.x -= this.param_obj_.bet_mul_.printedSize.x;
			this.param_obj_.bet_label_.transform.localPosition = lp;

			//----- オススメ表示 -----
			if (0 == ans_data.friend_confident_flg)
			{
				// Flag values other than 0 and 1 leave the marker in whatever state the row's
				// previous data left it.
				this.param_obj_.confident_object_.SetActive(false);
			}
			else if (1 == ans_data.friend_confident_flg)
			{
				this.param_obj_.confident_sprite_.spriteName = "prophecytest_flag_icon";
				this.param_obj_.confident_sprite_.MakePixelPerfect();
				this.param_obj_.confident_object_.SetActive(true);
			}

			this.param_obj_.genre_hit_sprite_.SetNum((int)in_item_data.friend_data.genre_percent);
			this.param_obj_.all_hit_sprite_.SetNum((int)in_item_data.friend_data.all_percent);

			//バッチ表示
			if (ans_data.friend_free_ridden <= 0)
			{
				this.param_obj_.batch_object_.SetActive(false);
			}
			else
			{
				this.param_obj_.batch_object_.SetActive(true);
				this.param_obj_.batch_num_.text = ans_data.friend_free_ridden.ToString();
			}

			// The first matching case wins, and the first case also re-shows the marker as a
			// ticket, undoing a hide from a flag of 0. Format argument "2" in the second case
			// yields "prophecytest_friendlist_02".
			if (ProphecyUtil.IsFriendFreeRideToMeAnswer(ans_data))
			{
				param_obj_.base_sprite_.spriteName = string.Format(SpriteNameFormatFriendBase, "1");
				this.param_obj_.confident_sprite_.spriteName = "prophecytest_ticket_02";
				this.param_obj_.confident_sprite_.MakePixelPerfect();
				this.param_obj_.confident_object_.SetActive(true);
			}
			else if (ProphecyUtil.IsMyFreeRideToFriend(AppGameData.temporary.select_prophecy_data, in_item_data.friend_data, in_item_data.select_num))
			{
				param_obj_.base_sprite_.spriteName = string.Format(SpriteNameFormatFriendBase, "2");
			}
			else
			{
				param_obj_.base_sprite_.spriteName = SpriteNameFriendBase;
			}

			// The partner icon is skipped entirely when the prefab leaves it unassigned; otherwise
			// 1 and 2 pick an icon and other values hide it.
			if (null != this.param_obj_.friend_type_)
			{
				if (in_item_data.friend_data.friend_pertner == 1)
				{
					this.param_obj_.friend_type_.cachedGameObject.SetActive(true);
					this.param_obj_.friend_type_.spriteName = "friend_icn_00";
				}
				else if (in_item_data.friend_data.friend_pertner == 2)
				{
					this.param_obj_.friend_type_.cachedGameObject.SetActive(true);
					this.param_obj_.friend_type_.spriteName = "friend_icn_01";
				}
				else
				{
					this.param_obj_.friend_type_.cachedGameObject.SetActive(false);
				}
			}

			// Pooled rows are refilled, so an image load started for the previous friend is
			// stopped before the new one starts.
			if (enumerator_icon_ != null)
			{
				StopCoroutine(enumerator_icon_);
				enumerator_icon_ = null;
			}

			//バストアップ
			param_obj_.bustup_.LoadingTex(-15f);
			enumerator_icon_ = param_obj_.bustup_.SetBustup(in_item_data.bustup);
			StartCoroutine(enumerator_icon_);

			// ラベル設定
			SetTitleText(in_item_data.answer_list_type);
		}

		public override void DestroyItem()
		{
			base.DestroyItem();
		}

		/// <summary>
		/// Type 0 shows one plain amount; any other type shows bet, multiplier and odds together,
		/// each with a matching title text. The hit-rate titles do not depend on the type.
		/// </summary>
		private void SetTitleText(int answer_list_type)
		{

			if (answer_list_type == 0)
			{
				this.param_obj_.bet_label_.gameObject.SetActive(false);
				this.param_obj_.ods_label_.gameObject.SetActive(false);
				this.param_obj_.bet_mul_.gameObject.SetActive(false);
				this.param_obj_.bet_amount_only_.gameObject.SetActive(true);
				this.param_obj_.bet_title_.text = GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_FRIEND_AMOUNT_TITLE_02").text;
			}
			else
			{
				this.param_obj_.bet_label_.gameObject.SetActive(true);
				this.param_obj_.ods_label_.gameObject.SetActive(true);
				this.param_obj_.bet_mul_.gameObject.SetActive(true);
				this.param_obj_.bet_amount_only_.gameObject.SetActive(false);
				this.param_obj_.bet_title_.text = GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_FRIEND_AMOUNT_TITLE").text;
			}

			this.param_obj_.genre_title_.text = GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_FRIEND_HIT_RATE_GENRE_TITLE").text;
			this.param_obj_.all_title_.text = GameTextBank.GameTextList.GetTable("Friend", "INFO_HIT_RATE_TITLE").text;
		}
	}
}
