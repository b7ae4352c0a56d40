/*
 * Fills one friend row of the answer list from AnswerFriendData: name, level, bet, odds,
 * confidence flag, hit percentages, remaining free rides, base sprite, partner icon, bust-up image
 * and tweet button. SetItem writes these in order and calls VisibleTweetButton last. If the tweet
 * button is shown, it therefore hides the confidence and count objects that SetItem set up
 * earlier.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.Answer
{
	public class AnswerFriendItem : BaseItem<AnswerFriendData> {



		/// <summary>
		/// Groups the row's inspector references, which are serialized through param_obj_.
		/// </summary>
		[System.Serializable]
		private class ParameterOpj
		{
			public UILabel			name_label_;
			public SpriteNumber		level_number_;
			public UILabel			bet_label_;
			public UILabel			ods_label_;
			public UILabel			bet_mul_;
			
			public GameObject		confident_object_;
			public UISprite			confident_sprite_;

			public GameObject		batch_object_;
			public UILabel			batch_num_;

			public SpriteNumber		genre_hit_sprite_;
			public SpriteNumber		all_hit_sprite_;

			public BustupMix		bustup_mix_;
			public UISprite			base_sprite_;
			public UISprite			friend_type_;

			public GameObject		tweet_object_;
			public SNSButton		tweet_button_;
		}
		
		[UnityEngine.SerializeField]
		private ParameterOpj param_obj_ = new ParameterOpj();
		
		private const string SpriteNameFriendBase = "prophecytest_friendlist";
		/// <summary>
		/// {0} is filled with "1" or "2", giving for example "prophecytest_friendlist_01".
		/// </summary>
		private const string SpriteNameFormatFriendBase = "prophecytest_friendlist_0{0}";

		/// <summary>
		/// アイテムを格納データでセットします.
		/// </summary>
		/// <param name="in_item_data">アイテム格納データ.</param>
		/// <param name="in_delegate">タッチ制御を返すためのデリゲート.</param>
		public override void SetItem( AnswerFriendData in_item_data, PushItemDelegate in_delegate ){
			base.SetItem( in_item_data, in_delegate );

			// 名前, レベルの設定
			param_obj_.name_label_.text = in_item_data.friend_.friendName;
			param_obj_.level_number_.SetNum(in_item_data.friend_.friendLevel);

			// 賭けゴールド, オッズの設定
			param_obj_.bet_label_.text = in_item_data.answer_.friendAmount.ToString ("#,0") + "G";
			param_obj_.ods_label_.text = in_item_data.answer_.friendOds.ToString ();

			// バルーンの位置を修正
			Vector3 pos = param_obj_.ods_label_.transform.localPosition;
			// Lays the labels out from right to left. Starting at the odds label, each label moves
			// left by the printed width of the one to its right. With odds at x=100, odds width 30
			// and multiplier width 10, the multiplier goes to 70 and the bet to 60.
			pos.x -= param_obj_.ods_label_.printedSize.x;
			param_obj_.bet_mul_.transform.localPosition = pos;
			pos.x -= param_obj_.bet_mul_.printedSize.x;
			param_obj_.bet_label_.transform.localPosition = pos;

			// 自信度合い
			// 0: 非表示, 1: フラグ表示
			if(in_item_data.answer_.friendConfidentFlg == 0) {
				// A flag value other than 0 or 1 leaves confident_object_ in whatever state it
				// already had.
				param_obj_.confident_object_.SetActive(false);
			}else if(in_item_data.answer_.friendConfidentFlg == 1) {
				param_obj_.confident_sprite_.spriteName = "prophecytest_flag_icon";
				param_obj_.confident_sprite_.MakePixelPerfect();
				param_obj_.confident_object_.SetActive(true);
			}

			// 当てた数
			param_obj_.genre_hit_sprite_.SetNum((int)in_item_data.friend_.friendJanePercent);
			param_obj_.all_hit_sprite_.SetNum((int)in_item_data.friend_.friendAllPercent);

			// 残り回数
			if (in_item_data.answer_.friendFreeRidden <= 0) {
				// A count of zero or less hides the count badge.
				param_obj_.batch_object_.SetActive(false);
			} else {
				param_obj_.batch_object_.SetActive(true);
				param_obj_.batch_num_.text = in_item_data.answer_.friendFreeRidden.ToString();
			}

			// フリーライド
			if(in_item_data.free_ride_me_) {
				// 自分にいる参加予定
				param_obj_.base_sprite_.spriteName = 
					string.Format(SpriteNameFormatFriendBase, "1");
				
				// 乗る
				param_obj_.confident_sprite_.spriteName = "prophecytest_ticket_02";
				// The free-ride-me case replaces the confidence sprite with a ticket icon and
				// shows it, even when the confidence flag was 0.
				param_obj_.confident_sprite_.MakePixelPerfect();
				param_obj_.confident_object_.SetActive(true);
			}
			else if(in_item_data.free_ride_to_) {
				// 他人と決めた参加予定
				param_obj_.base_sprite_.spriteName =
					string.Format(SpriteNameFormatFriendBase, "2");
			}
			else {
				// 通常
				param_obj_.base_sprite_.spriteName = SpriteNameFriendBase;
			}

			// パートナー
			if( null != param_obj_.friend_type_ ) {
				// A partner value of 1 or 2 selects an icon, and any other value hides it. This
				// whole block runs only when friend_type_ is assigned.
				if(in_item_data.friend_.friendPertner == 1) {
					param_obj_.friend_type_.cachedGameObject.SetActive(true);
					param_obj_.friend_type_.spriteName = "friend_icn_00";
				}else if(in_item_data.friend_.friendPertner == 2) {
					param_obj_.friend_type_.cachedGameObject.SetActive(true);
					param_obj_.friend_type_.spriteName = "friend_icn_01";
				}else {
					param_obj_.friend_type_.cachedGameObject.SetActive(false);
				}
				
				// 呟くを非表示
				param_obj_.tweet_object_.SetActive(false);
			}

			// 画像を「読込み中」画像に差し替え
			param_obj_.bustup_mix_.LoadingTex (-15);
			// 実際の画像に差し替え
			StartCoroutine(param_obj_.bustup_mix_.SetBustup ((Bustup)in_item_data.friend_));
			
			// ツイート
			VisibleTweetButton (in_item_data.visible_tweet_);
		}

		/// <summary>
		/// ツイートボタンの表示/非表示を設定します.
		/// 表示させる場合は、バルブーンや賭けゴールド等は非表示にします.
		/// tweet_buttonのセットデータ等を利用する場合はこの関数よりは先に実施して下さい.
		/// </summary>
		public void VisibleTweetButton(bool visible){
			// ツイートボタンを活性に
			param_obj_.tweet_object_.SetActive(visible);
			
			// ツイートを表示する場合
			if( visible ) {
				// 自信,バルーン,賭けゴールドを表示しない
				param_obj_.confident_object_.SetActive(!visible);
				// Only the visible case changes these objects, so passing false leaves the
				// confidence and count objects as SetItem set them.
				param_obj_.batch_object_.SetActive(!visible);
				
				// ツイートボタン
				param_obj_.tweet_button_.cs_log_param = 76;
				// The table text is formatted with the name label's current text, so the name must
				// be set before this call. SetItem does that.
				string txt = GameTextBank.GameTextList.GetTable("AnswerOn", "ANSWER_TWEET_TEXT").text;
				param_obj_.tweet_button_.SetText(string.Format(txt, param_obj_.name_label_.text));
			}
		}
	}

}
