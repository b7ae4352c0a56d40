/*
 * Shows the reward popup for a vote result. The reward card's suit, name, rank and quantity are
 * formatted into a label and, for one reward type, into share text ending in a link. Init must run
 * first, since Open uses the controller and the link it stores. Open mutes the BGM, plays a popup
 * sound, darkens the screen and pushes a button layer. Pressing the decision button hides the
 * popup, pops the layer, restores the BGM volume from the saved setting and then passes its flag
 * to the caller's callback.
 */
using UnityEngine;
using Academy;
using Academy.UI;
using System;


namespace Academy.SpecialEvent {
	public class SpecialEventVoteReward : MonoBehaviour {
		[SerializeField] private DecisionButton decision_button_;
        [SerializeField] private SNSButton tweet_button_;
		[SerializeField] private UILabel reward_label_;
        [SerializeField] private UILabel tweet_label_;

		// コントローラクラス
		private SpecialEventController ctrl_;

        private URL tweet_url_;

		public SpecialEventVoteReward() {}

		/// <summary>
		/// クラス初期化
		/// </summary>
		/// <param name="ctrl"></param>
		public void Init(SpecialEventController ctrl) {
			ctrl_ = ctrl;
			
			tweet_button_.cs_log_param = 76;
			tweet_label_.text = ctrl.GetEventTextBack("EVENT_VOTE_REWARD_TWEET_INFO");
			tweet_url_ = URLList.GetUrl("EventVoteRewardTweet");
			
			// このオブジェクトは非アクティブ
			gameObject.SetActive(false);
		}

		// 表示
		// present		: 投票結果のプレゼント情報
		// callback		: 決定ボタンが押されたときのコールバック
		public void Open(API.SpecialBonusReward present, Academy.UI.ButtonTemplate.DelegateFlag callback) {
			// rewardId is used as an arcana ID. The rank is used as an index into the rank name
			// list to get the rank name.
			Academy.Arcana.ArcanaData data = GameSystem.arcana_manager.GetArcanaData((int)present.rewardId);
			var name = data.name;
			var suit = GameSystem.arcana_manager.GetSuitData(data.suit).name;
			var rank_data = new Academy.Common.GameData.ArcanaRankString();
			var rank = rank_data.RankNameList[data.rank];

			var table = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_ITEM_NUMBER_FMT");
			string text = table.text;
			text = string.Format(text, present.rewardQuantity);

			// The event's reward text has its line break and second placeholder removed, so only
			// {0} remains. It receives suit, name, rank and quantity text run together with no
			// separators.
			string base_fmt = ctrl_.GetEventTextBack("EVENT_GET_SP_REWARD").Replace("\n{1}", string.Empty);
			base_fmt = string.Format(base_fmt, suit + name + rank + text);
			reward_label_.text = base_fmt;

            // Only reward type 3 gets share text. For other types the text is emptied so nothing
            // from an earlier Open remains.
            if (present.rewardType == 3) {
                // ツイートするボタンのデータセット
                string tweet_fmt = ctrl_.GetEventTextBack("EVENT_VOTE_REWARD_TWEET_FMT");
                tweet_button_.SetText(string.Format(tweet_fmt, rank, suit, name, tweet_url_.url));
            }
            else {
                tweet_button_.SetText(string.Empty);
            }

			// ボタンデリゲートの登録
			decision_button_.SetDelegate((int i) => {
				gameObject.SetActive(false);
				GameSystem.button_controller.BackLayer();
				// BGM の音量を戻す
				CRI.AtomAudioPlayer.SetVolume("bgm", PlayerPrefs.GetFloat("BGM", 1.0f));
				callback(i);
			});
			ctrl_.contest_obj.SetAndroidBackKey(decision_button_);

			// サウンド鳴らす。
			CRI.AtomAudioPlayer.SetVolume("bgm", 0);
			CRI.AtomAudioPlayer.Play("EVENT_REWARD_POPUP");

			// フェード開始
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
			                                  , 0
			                                  , 201
			                                  , 0.7f
			                                  , 0);

			// This layer is popped again in the decision button's handler, so the two stay paired
			// for each Open.
			GameSystem.button_controller.NextLayer();
			gameObject.SetActive(true);
		}

		void OnDestroy() {
			// Clearing the delegate releases the closure that holds the caller's callback.
			decision_button_.DelegateClear();
		}
	}
}
