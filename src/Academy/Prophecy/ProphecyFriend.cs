/*
 * Fills one friend detail panel from a FriendProphecyData and a choice number. Initialize looks up
 * the friend's answer for that choice and writes the name, level, bet, odds and hit rates. It also
 * picks the marker, frame and partner icons and starts a coroutine that loads the bust-up image.
 * SetTitleText is called separately afterwards, as ProphecyFriendList does; it decides from the
 * answer list type whether the bet shows with odds or as a plain amount. The panel keeps the
 * friend data and the running image coroutine between calls.
 */
namespace Academy.Prophecy
{
	using Academy.GameData;
	using Academy.Common;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class ProphecyFriend : MonoBehaviour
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
		/// ドラッグ.
		/// </summary>
		[SerializeField] UIDragScrollView drag_scroll_view_ = null;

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

		FriendProphecyData friend_prop_data_ = null;

		IEnumerator enumerator_icon_ = null;

		public void Initialize(FriendProphecyData friend_data, int select_num, UIScrollView scroll = null)
		{
			this.friend_prop_data_ = friend_data;

			string str = friend_data.ToString();

			FriendAnswerData ans_data = null;
			// Every bet, odds, marker and frame value below comes from this answer, and it is
			// dereferenced without a check, so it must be non-null.
			ans_data = ProphecyUtil.GetShowFriendAnswerBySelectNum(this.friend_prop_data_, select_num, false);

			this.param_obj_.name_label_.text = friend_data.name;
			this.param_obj_.level_number_.SetNum((int)friend_data.level);
			// "#,0" adds group separators and no decimals, so 12345 becomes "12,345G" under a
			// culture that groups with commas; "f1" on the next line keeps one decimal, so 3
			// becomes "3.0".
			this.param_obj_.bet_label_.text = ans_data.friend_amount.ToString("#,0") + "G";
			this.param_obj_.ods_label_.text = ans_data.friend_amount_ods.ToString("f1");
			this.param_obj_.bet_amount_only_.text = ans_data.friend_amount.ToString("#,0") + "G";

			// Lays out leftwards from the odds label: odds at x = 200 and 30 wide puts the
			// multiplier at 170, and a multiplier 20 wide puts the bet at 150. printedSize
			// reflects the texts set above, so this must run after them.
			Vector3 lp = this.param_obj_.ods_label_.transform.localPosition;
			lp.x -= this.param_obj_.ods_label_.printedSize.x;
			this.param_obj_.bet_mul_.transform.localPosition = lp;
			lp.x -= this.param_obj_.bet_mul_.printedSize.x;
			this.param_obj_.bet_label_.transform.localPosition = lp;

			//----- オススメ表示 -----
			if (0 == ans_data.friend_confident_flg)
			{
				// A flag of 0 hides the marker and 1 shows the flag icon; any other value leaves
				// the marker as an earlier call left it.
				this.param_obj_.confident_object_.SetActive(false);
			}
			else if (1 == ans_data.friend_confident_flg)
			{
				this.param_obj_.confident_sprite_.spriteName = "prophecytest_flag_icon";
				this.param_obj_.confident_sprite_.MakePixelPerfect();
				this.param_obj_.confident_object_.SetActive(true);
			}

			this.param_obj_.genre_hit_sprite_.SetNum((int)friend_data.genre_percent);
			this.param_obj_.all_hit_sprite_.SetNum((int)friend_data.all_percent);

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

			// The first matching case wins. When IsFriendFreeRideToMeAnswer holds, it also swaps
			// the marker to the ticket sprite and shows it, even after a flag of 0 hid it. Format
			// argument "1" yields "prophecytest_friendlist_01".
			if (ProphecyUtil.IsFriendFreeRideToMeAnswer(ans_data))
			{
				param_obj_.base_sprite_.spriteName = string.Format(SpriteNameFormatFriendBase, "1");
				this.param_obj_.confident_sprite_.spriteName = "prophecytest_ticket_02";
				this.param_obj_.confident_sprite_.MakePixelPerfect();
				this.param_obj_.confident_object_.SetActive(true);
			}
			else if (ProphecyUtil.IsMyFreeRideToFriend(AppGameData.temporary.select_prophecy_data, friend_data, select_num))
			{
				param_obj_.base_sprite_.spriteName = string.Format(SpriteNameFormatFriendBase, "2");
			}
			else
			{
				param_obj_.base_sprite_.spriteName = SpriteNameFriendBase;
			}

			// friend_type_ is optional in the scene; when it is assigned, partner value 1 or 2
			// picks one of two icons and any other value hides it.
			if (null != this.param_obj_.friend_type_)
			{
				if (friend_data.friend_pertner == 1)
				{
					this.param_obj_.friend_type_.cachedGameObject.SetActive(true);
					this.param_obj_.friend_type_.spriteName = "friend_icn_00";
				}
				else if (friend_data.friend_pertner == 2)
				{
					this.param_obj_.friend_type_.cachedGameObject.SetActive(true);
					this.param_obj_.friend_type_.spriteName = "friend_icn_01";
				}
				else
				{
					this.param_obj_.friend_type_.cachedGameObject.SetActive(false);
				}
			}
		
			drag_scroll_view_.scrollView = scroll;

			// A bust-up load still running from an earlier Initialize is stopped first, so only
			// the current friend's coroutine keeps running.
			if (enumerator_icon_ != null)
			{
				StopCoroutine(enumerator_icon_);
				enumerator_icon_ = null;
			}

			//バストアップ
			param_obj_.bustup_.LoadingTex(-15f);
			enumerator_icon_ = param_obj_.bustup_.SetBustup(friend_prop_data_);
			StartCoroutine(enumerator_icon_);
		}

		/// <summary>
		/// Type 0 shows a single plain amount and hides the bet, odds and multiplier labels; any
		/// other type shows those three and hides the plain amount. The bet title follows the same
		/// choice, while both hit-rate titles are set the same way for every type.
		/// </summary>
		public void SetTitleText(int answer_list_type)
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

		/// <summary>
		/// テクスチャを適用します。
		/// </summary>
		/// <param name="tex">Tex.</param>
		private void TextureApply(SetBinderTexture tex)
		{
			// MakePixelPerfect first sizes the texture to its source pixels, then SetDimensions
			// forces 110 by 157, so the fixed size is the one that stays.
			tex.Apply();
			tex.ui_tex.alpha = 1;
			tex.ui_tex.MakePixelPerfect();
			tex.ui_tex.SetDimensions(110, 157);
			tex.ui_tex.aspectRatio = 0.70093f;	//画像のダウンロードの都合上縮尺比を修正する
		}
	}
}
