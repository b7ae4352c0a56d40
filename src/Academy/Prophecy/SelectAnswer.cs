/*
 * One answer-choice button on the prophecy screen. Initialize binds the answer data, its index and
 * the manager. It creates three effect objects once, fills the labels, and arms a skip area whose
 * click sets is_skip. While is_skip is true, the view and flash animators run at
 * ProphecyController.SKIP_SPEED, and ProphecyState's Flash and MoveWait read the same flag to
 * shorten their waits. Each frame, Update checks the view effect's animator and turns on the flash
 * effect once its normalised time reaches 0.1. Initialize must run before the other members, since
 * they use the objects and data it sets.
 */
using UnityEngine;
using Academy.Common;
using Academy.GameData;
using Academy.UI;
using Academy.ProphecyList;
using Academy.Prophecy;

namespace Academy.Prophecy
{
	public class SelectAnswer : MonoBehaviour
	{
		[SerializeField]
		private UILabel ui_label_;
		[SerializeField]
		private UILabel gold_label_;
		[SerializeField]
		private UISprite answer_num_sprite_;
		[SerializeField]
		private UISprite base_sprite_;
		[SerializeField]
		private GameObject select_text_object_;
		[SerializeField]
		private GameObject base_object_;
		/// <summary>
		/// Clicking this area sets is_skip_; it is hidden until skipOn shows it.
		/// </summary>
		[SerializeField]
		private DecisionButton skipArea_;

		private GameObject move_effect_object_;	//移動エフェクト
		private GameObject answer_view_eff_obj_;
		private GameObject answer_flash_eff_obj_;	//移動後に光らせるエフェクト
		private Animator answer_view_anima_;
		private Animator answer_flash_anima_;
		private ProphecyManager manager_;

		private ProphecyAnswerData answer_data_;
		private int answer_num_;
		private AnimatorStateInfo answer_view_state_;

		/// <summary>
		/// Cleared by Initialize and skipOn, and set only by the skip area's delegate.
		/// </summary>
		private bool is_skip_ = false;

		public GameObject base_object
		{
			get
			{
				return base_object_;
			}
		}

		/// <summary>
		/// スキップかどうかのフラグ
		/// </summary>
		public bool is_skip
		{
			get
			{
				return is_skip_;
			}
		}

		/// <summary>
		/// データの初期化
		/// </summary>
		/// <param name="data">データ</param>
		/// <param name="num">番号</param>
		public void Initialize(ProphecyAnswerData data, int num, ProphecyManager manager, int category)
		{
			this.answer_data_ = data;
			this.answer_num_ = num;
			this.manager_ = manager;

			CreateEffect();

			ButtonDataSet();

			// Effects are created inactive only the first time, so this resets the move effect
			// when Initialize runs again.
			move_effect_object_.SetActive(false);

			//アンケート形式の際は金額表示をさせないため
			gold_label_.gameObject.SetActive(!ProphecyUtil.IsQuestionnaireProphecyCategory(category));

			is_skip_ = false;
			// The delegate ignores its flag argument; any click on the area turns skipping on.
			skipArea_.SetDelegate(
				(int flag) =>
				{
					is_skip_ = true;
				}
			);
			skipOff();
		}

		/// <summary>
		/// 掛け金の設定
		/// </summary>
		/// <param name="gold_num">掛け金</param>
		public void GoldLabelSet(int gold_num)
		{
			// The text uses NGUI colour tags; gold 12345 with odds 12.0 gives
			// "[000000]12,345G×[ff0000]12.0[-][-]", with the odds in red.
			gold_label_.text = "[000000]" + (gold_num).ToString("#,0") + "G";

			//オッズが10以上は赤色で表示
			string str = answer_data_.odds_rate.ToString("f1");
			if (answer_data_.odds_rate >= 10d)
			{
				str = "[ff0000]" + answer_data_.odds_rate.ToString("f1") + "[-]";
			}

			gold_label_.text += "×" + str + "[-]";
		}

		/// <summary>
		/// 移動エフェクト処理
		/// </summary>
		public void AnswerMoveEndEffect()
		{
			CRI.AtomAudioPlayer.Play("PROPHECY_SQUARE_END", false, false);
			move_effect_object_.SetActive(true);
			answer_flash_eff_obj_.SetActive(false);
		}

		/// <summary>
		/// 指定した画像に変更
		/// </summary>
		/// <param name="choices">選択フラグ</param>
		public void AnswerSpriteChange(bool choices, int confident_flag)
		{
			// Selected choices use _04 when confident and _00 otherwise; unselected ones use _03,
			// the same sprite ButtonDataSet starts with.
			if (choices)
			{
				//コンフィデントフラグ
				if (confident_flag == 1)
				{
					base_sprite_.spriteName = "prophecytest_choices_04";
				}
				else
				{
					base_sprite_.spriteName = "prophecytest_choices_00";
				}
			}
			else
			{
				base_sprite_.spriteName = "prophecytest_choices_03";
			}
		}

		/// <summary>
		/// テキストの見た目のアクティブ処理
		/// テキスト文字がなし　（アンケート用）
		/// </summary>
		/// <param name="active">指定したもの</param>
		public void AnswerTextSpriteActive(bool active)
		{
			select_text_object_.SetActive(active);
		}

		/// <summary>
		/// 表示非表示処理
		/// 見た目のアクティブ処理
		/// </summary>
		/// <param name="active">表示するかどうか</param>
		public void AnswerActive(bool active)
		{
			base_sprite_.gameObject.SetActive(active);
		}

		/// <summary>
		/// 色の設定
		/// </summary>
		/// <param name="alpha">アルファ値</param>
		public void BaseSpriteAlpha(float alpha)
		{
			base_sprite_.alpha = alpha;
		}

		/// <summary>
		/// 表示時のエフェクト
		/// </summary>
		public void AnswerViewEffect()
		{
			answer_view_eff_obj_.SetActive(true);
			//回答表示エフェクト動作させる
			var panel = GetComponent<UIPanel>();
			if (null != panel)
			{
				var set_depth = answer_view_eff_obj_.GetComponent<EffectDepthSet>();
				if (null != set_depth)
				{
					// Passes EffectDepthSet the panel's starting render queue minus one.
					set_depth.ReSetQueue(panel.startingRenderQueue - 1);
				}
			}
			// The speed is reset on each call so an earlier skip does not carry over.
			answer_view_anima_.speed = 1.0f;
			if (is_skip)
			{
				answer_view_anima_.speed = ProphecyController.SKIP_SPEED;
			}
		}

		/// <summary>
		/// エフェクト制御
		/// </summary>
		public void AnswerViewEffectEnd()
		{
			answer_view_eff_obj_.SetActive(false);
		}

		/// <summary>
		/// エフェクト制御
		/// </summary>
		public void AnswerViewReset()
		{
			answer_view_eff_obj_.SetActive(false);
            skipOff();
		}

		/// <summary>
		/// 必要なエフェクトを作る処理
		/// </summary>
		void CreateEffect()
		{
			Transform trans = null;
			// Each effect is created only while its field is null, so repeated Initialize calls
			// reuse the existing objects.
			if (this.move_effect_object_ == null)
			{
				trans = manager_.scene_controller_.effect_manager.Create("ef_answer_flash");
				trans.gameObject.SetActive(false);
				trans.parent = this.base_sprite_.gameObject.transform;
				trans.localPosition = Vector3.zero;
				trans.localScale = new UnityEngine.Vector3(568, 568, 568);
				this.move_effect_object_ = trans.gameObject;
				trans = null;
			}

			if (this.answer_view_eff_obj_ == null)
			{
				trans = manager_.scene_controller_.effect_manager.Create("ef_answer_prophecy_00");
				trans.gameObject.SetActive(false);
				trans.parent = this.transform;
				trans.localPosition = Vector3.zero;
				trans.localScale = new UnityEngine.Vector3(568, 568, 568);
				this.answer_view_eff_obj_ = trans.gameObject;
				// The effect prefab must have a child named "body" that holds an Animator.
				answer_view_anima_ = trans.FindChild("body").GetComponent<Animator>();
				trans = null;
			}

			if (this.answer_flash_eff_obj_ == null)
			{
				trans = manager_.scene_controller_.effect_manager.Create("ef_answer_prophecy_01");
				trans.gameObject.SetActive(false);
				trans.parent = this.base_sprite_.gameObject.transform;
				trans.localPosition = new Vector3(0, -20, 0);
				trans.localScale = new UnityEngine.Vector3(568, 568, 568);
				this.answer_flash_eff_obj_ = trans.gameObject;
				answer_flash_anima_ = trans.FindChild("body").GetComponent<Animator>();
				trans = null;
			}
		}

		/// <summary>
		/// ボタンの情報を入れる
		/// </summary>
		void ButtonDataSet()
		{
			ui_label_.text = this.answer_data_.answer_word;

			// {0:00} on the one-based number makes answer_num_ 0 into "number_question_01".
			answer_num_sprite_.spriteName = string.Format("number_question_{0:00}",  this.answer_num_ + 1);
			base_sprite_.spriteName = "prophecytest_choices_03";

			//金額は表示せずオッズのみ表示
			gold_label_.text = "[000000]";

			//オッズが10以上は赤色で表示
			string str = answer_data_.odds_rate.ToString("f1");
			if (answer_data_.odds_rate >= 10d)
			{
				str = "[ff0000]" + answer_data_.odds_rate.ToString("f1") + "[-]";
			}

			gold_label_.text += "×" + str + "[-]";
		}

		/// <summary>
		/// エフェクトの状態チェック
		/// </summary>
		void AnswerFlashEffectState()
		{
			if (answer_view_eff_obj_ == null)
			{
				return;
			}

			if (answer_view_eff_obj_.activeSelf)
			{
				answer_view_state_ = answer_view_anima_.GetCurrentAnimatorStateInfo(0);

				//エフェクトの経過時間で判定する
				if (answer_view_state_.normalizedTime >= 0.1f)
				{
					answer_flash_eff_obj_.SetActive(true);
					answer_flash_anima_.speed = 1.0f;
					if (is_skip)
					{
						answer_flash_anima_.speed = ProphecyController.SKIP_SPEED;
					}
				}
			}
		}

		private void Update()
		{
			AnswerFlashEffectState();
		}

        /// <summary>
        /// skipOn clears is_skip_ before showing the area; skipOff only hides it and leaves
        /// is_skip_ unchanged.
        /// </summary>
        public void skipOn()
        {
            is_skip_ = false;
            skipArea_.gameObject.SetActive(true);
        }

        public void skipOff()
        {
            skipArea_.gameObject.SetActive(false);
        }
	}
}
