/*
 * Shows the money result after the answer check. It sums bets and hits from the answer lists,
 * slides three bars in with iTween, then counts the won amount up each frame alongside the current
 * money until both reach their targets. The manager calls Initialize on each load and
 * AnswerOddsResultSet to start the display. The count-up begins only from the last tween's
 * completion callback, and when it ends it turns on the manager's next and detail buttons. The
 * skip button jumps the shown values to their targets. Spawned effects are tracked so
 * DespownCreateEffect can return them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using CRI;
using Academy.GameData;
using Academy.UI;
using Academy.Common;


namespace Academy.Answer {
	public class AnswerOddsResult : MonoBehaviour {
		[SerializeField] private Transform	content_;					//コンテントトランスフォーム
		/// <summary>
		/// Roughly the number of seconds the count-up takes; Update divides by it to size each
		/// frame's step.
		/// </summary>
		[SerializeField] private float		gauge_time_;				//ゲージ増減の時間
		[SerializeField] private GameObject	skip_button_object_;		//スキップボタンオブジェクト
		[SerializeField] private ButtonTemplate	skip_button_;			//スキップボタントランスフォーム

		[SerializeField] private GameObject		bet_total_hit_object_;	//賭け合計的中のオブジェクト
		[SerializeField] private SpriteNumber	bet_number_;			//フィーバーポイントナンバー
		[SerializeField] private SpriteNumber	total_bet_number_;		//賭けた合計
		[SerializeField] private SpriteNumber	hit_count_;				//的中数
		[SerializeField] private GameObject		hit_count_object_;		//的中数オブジェクト
		[SerializeField] private SpriteNumber	get_number_;			//獲得ナンバー
		[SerializeField] private GameObject		now_money_object_;		//現在所持金オブジェクト
		[SerializeField] private SpriteNumber	now_momey_number_;		//現在所持金ナンバー

		private AnswerManager manager_;								//アンサーマネージャー
		private int		get_num_;									//獲得金額
		/// <summary>
		/// Displayed amounts that Update moves toward get_num_ and total_num_.
		/// </summary>
		private int		view_get_num_;								//描画の獲得金額
		private int		view_now_num_;								//描画の現在金額
		private int		total_num_;									//トータル金額
		/// <summary>
		/// Set when the bar tweens finish and cleared once the displayed amount reaches get_num_.
		/// </summary>
		private bool	count_down_flag_;							//カウントダウンフラグ

		private List<Transform>	create_trans_list_		= new List<Transform>();	//生成されたトランスフォームのリスト
		private GameObject		money_eff_obj_;						//獲得エフェクトオブジェクト
		/// <summary>
		/// Handle of the looping count sound, stopped when the count-up ends.
		/// </summary>
		private CriAtomExPlayback	loop_se_			= new CriAtomExPlayback();	//ループ再生ID


		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="manager">マネージャ</param>
		public void Initialize(AnswerManager manager) {
			manager_ = manager;
			// The content starts half the game width to the left of center.
			content_.localPosition = new Vector3(-GameSystem.GetGameWidth() / 2f, 0, 0);
			// The panel stays hidden until AnswerOddsResultSet.
			gameObject.SetActive(false);

			//エフェクト生成
			CreateEffectSet();

            skip_button_.SetDelegate(AnswerOddsSkip);
		}

		/// <summary>
		/// 回答結果生成
		/// </summary>
		/// <param name="correctList">正解者リスト</param>
		/// <param name="userAnsList">プレイヤーデータリスト</param>
		public void AnswerOddsResultSet(List<API.CorrectList> correctList, List<API.UserAnsList> userAnsList) {
			// Each user answer adds its bet to the total, and at most once to the hit bet because
			// of the break. For example, answers #2 with bet 100 and #5 with bet 50 against
			// correct {#2} give total 150, hit bet 100 and 1 hit.
			int all_bet_number		= 0;		//かけた金額の合計
			int bet_number			= 0;		//賭けた金額
			int hit_count_num		= 0;		//的中回数

			if (correctList != null && userAnsList != null) {
				//賭けた合計
				foreach (var uan in userAnsList) {
					all_bet_number += uan.bet;
					//的中賭け数
					foreach (var c in correctList) {
						if (uan.number == c.number) {
							//鳴き合わせ
							bet_number += uan.bet;
							++hit_count_num;
							break;
						}
					}
				}
			}

			// 問題データ
			ProphecyData prophecy = manager_.scene_controller_.GetQuestionData ();

			//アクティブを有効にする
			gameObject.SetActive(true);

			// The won and final amounts come from the question data, not from the bet sums above.
			get_num_ = prophecy.giveawayAmount;
			total_num_ = prophecy.totalAmount;

			//表示反映
			total_bet_number_.SetNum(all_bet_number);
			bet_number_.SetNum(bet_number);
			hit_count_.SetNum(hit_count_num);

			//AppSystemの表示を更新(ここでは得たお金)
			GameSystem.header.IncreaseMoneyNum(get_num_);

			// The shown money starts at total minus giveaway so the count-up ends on the total;
			// for example, total 5000 and giveaway 1200 start at 3800.
			view_now_num_ = prophecy.totalAmount - prophecy.giveawayAmount;
			SetNowGold(view_now_num_);

			OddsResultAnimation(true);
		}

		/// <summary>
		/// オッズをデスアクティブにします
		/// </summary>
		public void AnswerOddsDesable() {
			gameObject.SetActive(false);
		}

		/// <summary>
		/// 生成されたエフェクトを破棄します
		/// </summary>
		public void DespownCreateEffect() {
			for (int i =0; i < create_trans_list_.Count; ++i) {
				// Each effect is reactivated before it is despawned; the list is then emptied so
				// nothing is despawned twice.
				create_trans_list_[i].gameObject.SetActive(true);
				manager_.scene_controller_.effect_manager.Despawn(create_trans_list_[i]);
			}
			create_trans_list_.Clear();
		}

		// =========================================================================================
		/// <summary>
		/// 表示エフェクトを生成
		/// </summary>
		private void CreateEffectSet() {
			// The gold effect is spawned once and kept hidden until the count-up starts.
			if(money_eff_obj_ == null) {
				Transform money_trans = manager_.scene_controller_.effect_manager.Create("ef_answer_gold_get");
				money_trans.gameObject.SetActive(false);
				money_trans.parent = transform;
				money_trans.localScale = new Vector3(568, 568, 568);
				money_trans.localPosition = new Vector3(306, -307, 0);
				money_eff_obj_ = money_trans.gameObject;
				create_trans_list_.Add(money_trans);
			}
		}
		/// <summary>
		/// The next Update sees view_get_num_ reach get_num_ and runs the normal finish, including
		/// the end sound and showing the buttons.
		/// </summary>
		private void AnswerOddsSkip (int flag) {
			view_get_num_ = get_num_;
			view_now_num_ = total_num_;
		}

		/// <summary>
		/// ゴールドの現在の所持金を入れる
		/// </summary>
		/// <param name="amount">入れる所持金</param>
		private void SetNowGold (int amount) {
			// The shown money is capped at 999999999.
			now_momey_number_.SetNum (Mathf.Min (amount, 999999999));
		}

		// =========================================================================================
		#region アニメーション
		/// <summary>
		/// オッズ結果を表示させます。
		/// </summary>
		public void OddsResultAnimation(bool use_delay) {
			// Three bars slide in from local x -1000. With use_delay they start at 0, 0.2 and 0.4
			// seconds, each playing the bar sound; without it they move together and only the
			// first plays the sound. iTween calls BarSePlay and OddsResultAnimationEnd by name.
			Hashtable value = new Hashtable ();
			float pos_x = -1000.0f;
			value.Add ("islocal", true);
			value.Add ("x", pos_x);
			value.Add ("time", 0.3f);
			value.Add ("easetype", iTween.EaseType.easeOutQuart);
			value.Add ("onstart", "BarSePlay");
			value.Add ("onstarttarget", gameObject);
			iTween.MoveFrom (bet_total_hit_object_, value);
			value.Clear ();
			value.Add ("islocal", true);
			value.Add ("x", pos_x);
			value.Add ("time", 0.3f);
			if (use_delay) {
				value.Add ("delay", 0.2f);
				value.Add ("onstart", "BarSePlay");
				value.Add ("onstarttarget", gameObject);
			}
			value.Add ("easetype", iTween.EaseType.easeOutQuart);
			iTween.MoveFrom (hit_count_object_, value);
			value.Clear ();
			value.Add ("islocal", true);
			value.Add ("x", pos_x);
			value.Add ("time", 0.3f);
			if (use_delay) {
				value.Add ("delay", 0.4f);
				value.Add ("onstart", "BarSePlay");
				value.Add ("onstarttarget", gameObject);
			}
			value.Add ("easetype", iTween.EaseType.easeOutQuart);
			value.Add ("oncomplete", "OddsResultAnimationEnd");
			value.Add ("oncompletetarget", gameObject);
			iTween.MoveFrom (now_money_object_, value);
		}
		#endregion

		/// <summary>
		/// オッズ結果のトゥイーンが終わった後の処理
		/// </summary>
        private void OddsResultAnimationEnd () {
            // Starting the count-up here means it also restarts after a replay from the detail
            // screen.
            count_down_flag_ = true;

			// 獲得ゴールドが0なら再生しない
			if (get_num_ > 0) {
				//エフェクト始動
				money_eff_obj_.SetActive (true);

				//SE処理
				loop_se_ = AtomAudioPlayer.Play("ANSWER_ODDS_MONEY_COUNT", true, false);
			}
            skip_button_object_.SetActive(true);
		}
        
		/// <summary>
		/// バーしぇの表示
		/// </summary>
        private void BarSePlay() {
            AtomAudioPlayer.Play("ANSWER_ODDS_BAR", false, false);
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void OnDestroy() {
            skip_button_.DelegateClear();
			money_eff_obj_ = null;
		}

		/// <summary>
		/// 更新
		/// </summary>
		private void Update() { 
			if(count_down_flag_) {
				// The step is a share of the won amount per frame, at least 1. For example, 600
				// won over 2 seconds at 0.016 seconds per frame gives 4.8, truncated to 4.
				int	fever_point_count = (int)(Time.deltaTime * get_num_ / gauge_time_);
				if(fever_point_count <= 0) {
					fever_point_count = 1;
				}

				view_get_num_ += fever_point_count;
				view_now_num_ += fever_point_count;

				// Overshoot is clamped to the targets, the skip button is hidden, and control goes
				// back to the manager's buttons.
				if(view_get_num_ >= get_num_) {
					//終了処理
					count_down_flag_ = false;
					view_get_num_ = get_num_;
					view_now_num_ = total_num_;
					skip_button_object_.SetActive(false);
					manager_.NextStateButtonActive(true);
					manager_.DetailButtonActive(true);

					//SE終了処理
					if (get_num_ > 0) {
						AtomAudioPlayer.Play("ANSWER_ODDS_MONEY_COUNT_END", false, false);
						loop_se_.Stop();
						money_eff_obj_.SetActive(false);
					}
				}

				//描画
				get_number_.SetNum(view_get_num_);
				SetNowGold(view_now_num_);
			}
		}
	} //AnswerOddsResult
}	//namespace Academy.Answer
