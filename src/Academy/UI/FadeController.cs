/*
 * Drives two independent fades in Update. One is a full-screen fade on fade_panel_. The other is a
 * background: a back_object_/back_sprite_ entry picked by BackType, or a separate sprite for
 * kNonePanel. FadeIn, FadeOut, FadeIn_White, BackFadeIn and BackFadeOut record a target alpha and
 * a duration and enable the component. Update moves each alpha toward its target per frame and
 * disables the component once both fades are neutral, so enabled doubles as the flag IsFade reads.
 * BackOn and BackOff show or hide a background at once and keep a BackFadeParam copy of its
 * settings, which FadeSaveReset can replay.
 */
using UnityEngine;
using CRI;

namespace Academy.UI
{
	/**@file FadeController.cs
     * @brief フェードをコントロールするクラス
     * @date 2014/06/16
     */

	/**@class FadeController
     * @brief フェードをコントロールするクラス
     * @date 2014/06/16
     */
	public class FadeController : MonoBehaviour {
        #region enum
		/** @brief 背景の種類 */
		public enum BackType
		{
			/// <summary>
			/// Its int value indexes back_object_ and back_sprite_, so those arrays need an entry
			/// at index 0 for kBlack.
			/// </summary>
			kBlack,
			kNonePanel
		}

		/** @brief フェードモードの状態 */
		private enum FadeState
		{
			neutral,
			fadeOut,
			fadeIn
		}

		/** @brief フェードモード（背景）の状態 */
		private enum BackFadeState
		{
			neutral,
			fadeOut,
			fadeIn
		}
        #endregion enum

        #region variable

		#region Public Params
		/** @brief 保存用フェードパラメータ */
		public class BackFadeParam
		{
			/// <summary>
			/// A snapshot of one BackOn call; for kNonePanel, the panel depth and sort order are
			/// stored as 0.
			/// </summary>
			public BackType back_type_;
			public int sprite_depth_;
			public int panel_depth_;
			public float alpha_;
			public int sort_order_;
		}
		#endregion Public Params

		#region  SerializedVariable
		/** @brief 遷移時のフェード用パネル */
		[SerializeField] private UIPanel fade_panel_;

		/** @brief 遷移時フェードの黒背景 */
		[SerializeField] private GameObject[] back_object_;
		[SerializeField] private UISprite[] back_sprite_;
		
		/** @brief 背景フェード用パネル */
		[SerializeField] private UIPanel back_panel_;
		[SerializeField] private TweenAlpha panel_none_back_object_;
		[SerializeField] private UISprite panel_none_back_sprite_;

		[SerializeField] private UISprite fade_sprite_;
		#endregion SerializedVariable

		/** @brief フェードタイプ */
		private FadeState fade_state_;
		private BackType back_fade_type_ = BackType.kNonePanel;
		private BackFadeState back_fade_state_;

		/** @brief フェード時間 */
		private float fade_time_ = 1.0f;
		private float back_fade_time_ = 1.0f;

        /** @brief　ターゲットα値 */
		private float target_alpha_;
		private float back_target_alpha_;

		/** @brief ボタンを触れさせるかのフラグ */
		private bool button_free_;

		/**@brief　フェードMonoBehaviourを持つオブジェクトが一時的に非アクティブになった時、前後のフェード状態を保存しておくための変数 */
		private BackFadeParam save_fade_param_;
		/// <summary>
		/// BackOff sets these to null, so null means that background is off; FadeSaveReset relies
		/// on this.
		/// </summary>
		private BackFadeParam save_fade_param_non_panel_;
        #endregion variable

		#region function
		/**@fn FadeOut
		 * @brief フェードアウトを開始する関数
		 * @param depth フェード時描画深度
		 * @param alpha 透過度
		 * @param fade_time フェード時間
		 * @param color フェード色
		 */
		public void FadeOut(int depth = 0, float alpha = 1.0f, float fade_time = 0.3f, Color color = new Color())
		{
			// The default new Color() equals Color.clear, so omitting the colour, or passing
			// transparent black, gives black.
			if (color == Color.clear){
				color = Color.black;
			}

            // The button controller moves to its next layer when the fade starts. FadeOut leaves
            // button_free_ as the last call set it.
            GameSystem.button_controller.NextLayer(); // フェードイン後に元の表示深度に戻す
			// fadeOut raises the panel alpha toward target_alpha_ and covers the screen; fadeIn
			// lowers it.
			fade_state_ = FadeState.fadeOut;
			fade_time_ = fade_time;
            fade_panel_.sortingOrder = depth;    // 描画深度、これが大きいほど前に来る
            target_alpha_ = alpha;
			fade_sprite_.color = color;
			enabled = true;
		}

		/**@fn FadeIn
		 * @brief フェードインを開始する関数
		 * @param depth フェード時描画深度
		 * @param alpha 透過度
		 * @param fade_time フェード時間
		 * @param color フェード色
		 * @param button false : フェードが終わるまでボタンを触れない true : フェードが終わってもボタンを触れる
		 */
		public void FadeIn(int depth = 0, float alpha = 0.0f, float fade_time = 0.3f, Color color = new Color(), bool button_free = false)
		{
			if (color == Color.clear){
				color = Color.black;
			}

            GameSystem.button_controller.NextLayer(); // フェードイン後に元の表示深度に戻す
			fade_state_ = FadeState.fadeIn;
			fade_time_ = fade_time;
            fade_panel_.sortingOrder = depth;    // 描画深度、これが大きいほど前に来る
			target_alpha_ = alpha;
			fade_sprite_.color = color;
			enabled = true;
			button_free_ = button_free;
		}

		/**@fn FadeIn
		 * @brief フェードインを開始する関数（フェードさせるObjectの描画深度が0で、黒で固定の場合）
		 * @param button false : フェードが終わるまでボタンを触れない true : フェードが終わってもボタンを触れる
		 * @param fade_time フェード時間
		 */
		public void FadeIn(bool button_free, float time = 0.3f)
		{
			// Unlike the overload above, this one does not call NextLayer, but its fade-in still
			// ends with ResetButtonFlagAll unless button_free is true.
			button_free_ = button_free;
			fade_state_ = FadeState.fadeIn;
			fade_time_ = time;
			fade_panel_.sortingOrder = 0;        // 描画深度、これが大きいほど前に来る
			target_alpha_ = 0.0f;
			fade_sprite_.color = Color.black;
			enabled = true;
		}

		public void FadeIn_White(bool button_free, float fade_time)
		{
			button_free_ = button_free;
			fade_state_ = FadeState.fadeIn;
			fade_time_ = fade_time;
			fade_panel_.sortingOrder = 0;        // 描画深度、これが大きいほど前に来る
			target_alpha_ = 0.0f;
			fade_sprite_.color = Color.white;
			enabled = true;
		}

		/**@fn FadeOn
		 * @brief フェード状態を維持する関数
		 * @param depth フェード時描画深度
		 * @param alpha 透過度
		 * @param color フェード色
		 */
		public void FadeOn(int depth = 0, float alpha = 0.5f, Color color = new Color())
		{
			if (color == Color.clear){
				color = Color.black;
			}

			// Sets the alpha at once and leaves fade_state_ and enabled alone, so a fade already
			// running keeps changing the alpha from here on.
			fade_panel_.sortingOrder = depth;
			fade_panel_.alpha = alpha;
			fade_sprite_.color = color;
		}

		/**@fn FadeOff
		 * @brief フェード処理をオフにする関数
		 */
		public void FadeOff()
		{
            fade_panel_.alpha = 0.0f;
		}

		/**@fn IsFade
		 * @brief フェード中か判定する関数
		 * @retrun true : フェード中　false : フェードしていない
		 */
		public bool IsFade()
		{
			// Stays true from any fade start until Update sees both fades neutral, including while
			// only the background is fading.
			return enabled;
		}

		/**@fn FadeAlpha
		 * @brief フェードの透過度を取得する関数
		 * @retrun 透過度
		 */
		public float FadeAlpha()
		{
			return fade_panel_.alpha;
		}

		/** @fn BackOn
		 * @brief バックフェード開始の関数
		 * @param type バックの種類
		 * @param sprite_depth スプライトの描画深度
		 * @param panel_depth パネルの描画深度
		 * @param alpha アルファ値
		 */
		public void BackOn(BackType type, int sprite_depth = 0, int panel_depth = 0, float alpha = 0.7f, int sort_order=0)
		{
			// For kNonePanel, this starts the TweenAlpha toward alpha instead of setting the
			// sprite alpha directly.
			if (type == BackType.kNonePanel)
			{
				save_fade_param_non_panel_ = new BackFadeParam();
				panel_none_back_object_.to = alpha;
				panel_none_back_object_.gameObject.SetActive(true);
				panel_none_back_object_.enabled = true;

				panel_none_back_sprite_.depth = sprite_depth;

				save_fade_param_non_panel_.alpha_ = alpha;
				save_fade_param_non_panel_.back_type_ = BackType.kNonePanel;
				save_fade_param_non_panel_.panel_depth_ = 0;
				save_fade_param_non_panel_.sprite_depth_ = sprite_depth;
				save_fade_param_non_panel_.sort_order_ = 0;
			}
			else
			{
				// Replaces any earlier snapshot for the panel background, so only the last BackOn
				// is kept.
				save_fade_param_ = new BackFadeParam();
				back_object_[(int)type].SetActive(true);

				back_sprite_[(int)type].depth = sprite_depth;

				back_panel_.depth = panel_depth;
				back_panel_.sortingOrder = sort_order;
				back_sprite_[(int)type].alpha = alpha;

				save_fade_param_.alpha_ = alpha;
				save_fade_param_.back_type_ = type;
				save_fade_param_.panel_depth_ = panel_depth;
				save_fade_param_.sprite_depth_ = sprite_depth;
				save_fade_param_.sort_order_ = sort_order;
			}
		}

		/**@fn BackOff
		 * @brief バックフェードを終了する関数
		 * @param type バックの種類
		 */
		public void BackOff(BackType type = BackType.kBlack)
		{
			if (type == BackType.kNonePanel)
			{
				save_fade_param_non_panel_ = null;

				// Unity's null comparison is true for an unassigned or destroyed component.
				if (null != panel_none_back_object_ && null != panel_none_back_object_.gameObject)
				{
					panel_none_back_object_.gameObject.SetActive(false);
				}
			}
			else
			{
				save_fade_param_ = null;
				back_object_[(int)type].SetActive(false);
			}
		}

		/**@fn BackFadeIn
		 * @brief バックFadeInを開始する関数
		 * @param type バックの種類
		 * @param sprite_depth スプライトの描画深度
		 * @param start_alpha 開始時アルファ値
		 * @param end_alpha 終了時アルファ値
		 * @panel_depth パネルの描画深度
		 * @fade_time フェードにかかる時間
		 * @param button フェード中にボタンをおさせるか否か
		 */
		public void BackFadeIn(BackType type, int sprite_depth, float start_alpha, float end_alpha, int panel_depth = 0, float fade_time = 0.3f, bool button_free = false)
		{
			// Unlike BackOn, this does not update the saved BackFadeParam, so GetFadeParam still
			// reports the state of the last BackOn.
			back_fade_state_ = BackFadeState.fadeIn;
			back_fade_type_ = type;
			back_target_alpha_ = end_alpha;
			enabled = true;
			back_fade_time_ = fade_time;
			// button_free_ is shared with the full-screen fade, so whichever fade started last
			// decides whether buttons are reset when either one finishes.
			button_free_ = button_free;

			if (type == BackType.kNonePanel)
			{
				// For kNonePanel, the tween's target is start_alpha, while Update separately moves
				// the sprite alpha toward end_alpha.
				panel_none_back_object_.to = start_alpha;
				panel_none_back_object_.gameObject.SetActive(true);
				panel_none_back_object_.enabled = true;

				panel_none_back_sprite_.depth = sprite_depth;
			}
			else
			{
				back_object_[(int)type].SetActive(true);
				back_sprite_[(int)type].depth = sprite_depth;
				back_panel_.depth = panel_depth;
				back_sprite_[(int)type].alpha = start_alpha;
			}
		}

		/**@fn BackFadeOut
		 * @brief バックFadeOutを開始する関数
		 * @param type バックの種類
		 * @param sprite_depth スプライトの描画深度
		 * @param start_alpha 開始時アルファ値
		 * @param end_alpha 終了時アルファ値
		 * @panel_depth パネルの描画深度
		 * @fade_time フェードにかかる時間
		 * @param button フェード中にボタンをおさせるか否か
		 */
		public void BackFadeOut(BackType type, int sprite_depth, float start_alpha, float end_alpha, int panel_depth = 0, float fade_time = 0.5f, bool button_free = false)
		{
			// Update raises the alpha here instead of lowering it. If end_alpha is below
			// start_alpha, the first Update snaps straight to end_alpha; the same holds in reverse
			// for BackFadeIn.
			back_fade_state_ = BackFadeState.fadeOut;
			back_fade_type_ = type;
			back_target_alpha_ = end_alpha;
			enabled = true;
			back_fade_time_ = fade_time;
			button_free_ = button_free;

			if (type == BackType.kNonePanel)
			{
				panel_none_back_object_.to = start_alpha;
				panel_none_back_object_.gameObject.SetActive(true);
				panel_none_back_object_.enabled = true;

				panel_none_back_sprite_.depth = sprite_depth;
			}
			else
			{
				back_object_[(int)type].SetActive(true);
				back_sprite_[(int)type].depth = sprite_depth;
				back_panel_.depth = panel_depth;
				back_sprite_[(int)type].alpha = start_alpha;
			}
		}

		/**@fn GetFadeParam
		 * @brief 現在のフェードのパラメータを取得
		 * @retrun フェードパラメータクラス
		 */
		public BackFadeParam GetFadeParam()
		{
			return save_fade_param_;
		}

		/**@fn GetNonPanelFadeParam
		 * @brief 現在のパネルを使わないフェードのパラメータを取得
		 * @retrun フェードパラメータクラス
		 */
		public BackFadeParam GetNonPanelFadeParam()
		{
			return save_fade_param_non_panel_;
		}

		/**@fn FadeSaveReset
		 * @brief 保存しておいたフェードデータからフェードを再開して設定する関数
		 */
		public void FadeSaveReset(BackFadeParam fade_param, BackFadeParam non_panel_param)
		{
			// A null snapshot turns that background off, so passing in the results of GetFadeParam
			// and GetNonPanelFadeParam restores both backgrounds as they were.
			if (fade_param == null)
			{
				BackOff(BackType.kBlack);
			}
			else
			{
				// BackOn saves a fresh copy, so the object passed in is not kept.
				BackOn(fade_param.back_type_, fade_param.sprite_depth_, fade_param.panel_depth_, fade_param.alpha_, fade_param.sort_order_);
			}

			if (non_panel_param == null)
			{
				BackOff(BackType.kNonePanel);
			}
			else
			{
				BackOn(non_panel_param.back_type_, non_panel_param.sprite_depth_, non_panel_param.panel_depth_, non_panel_param.alpha_, non_panel_param.sort_order_);
			}
		}
		#endregion function

		#region MonoBehaviour
		/**@fn Update
		 * @brief フレーム毎の処理
		 */
		void Update () 
		{
            // タイプに合わせてフェード処理
            switch (fade_state_)
            {
				case FadeState.fadeIn:

					// Alpha changes by deltaTime / fade_time_ per frame. With fade_time_ 0.3 at 60
					// fps, each frame removes about 0.056, so alpha goes from 1 to 0 in about 18
					// frames. A fade_time_ of 0 divides to infinity, so the alpha snaps to the
					// target on the first frame.
					fade_panel_.alpha -= Time.deltaTime / fade_time_;

					// Any overshoot is clamped back to the target before the state returns to
					// neutral.
					if (fade_panel_.alpha <= target_alpha_)
					{
						fade_panel_.alpha = target_alpha_;
						fade_state_ = FadeState.neutral;

						if (!button_free_)
						{
							// Runs once, on the frame the fade-in completes.
							GameSystem.button_controller.ResetButtonFlagAll();	// フェードイン中はボタンが反応しない
						}
					}
					break;
				case FadeState.fadeOut:

					fade_panel_.alpha += Time.deltaTime / fade_time_;

					if (fade_panel_.alpha >= target_alpha_)
					{
						fade_panel_.alpha = target_alpha_;
						fade_state_ = FadeState.neutral;
					}
					break;
            }

			// The background fade runs in the same frame as the full-screen fade above but
			// independently of it.
			switch (back_fade_state_)
			{
				case BackFadeState.fadeIn:

					if (back_fade_type_ == BackType.kNonePanel)
					{
						panel_none_back_sprite_.alpha -= Time.deltaTime / back_fade_time_;

						if (panel_none_back_sprite_.alpha <= back_target_alpha_)
						{
							panel_none_back_sprite_.alpha = back_target_alpha_;
							back_fade_state_ = BackFadeState.neutral;

							if (!button_free_)
							{
								GameSystem.button_controller.ResetButtonFlagAll();	// フェードイン中はボタンが反応しない
							}
						}
					}
					else
					{
						// back_fade_type_ indexes back_sprite_ directly, so the sprite changed is
						// the one BackFadeIn or BackFadeOut last chose.
						back_sprite_[(int)back_fade_type_].alpha -= Time.deltaTime / back_fade_time_;

						if (back_sprite_[(int)back_fade_type_].alpha <= back_target_alpha_)
						{
							back_sprite_[(int)back_fade_type_].alpha = back_target_alpha_;
							back_fade_state_ = BackFadeState.neutral;

							if (!button_free_)
							{
								GameSystem.button_controller.ResetButtonFlagAll();	// フェードイン中はボタンが反応しない
							}
						}
					}
					break;
				case BackFadeState.fadeOut:

					if (back_fade_type_ == BackType.kNonePanel)
					{
						panel_none_back_sprite_.alpha += Time.deltaTime / back_fade_time_;

						if (panel_none_back_sprite_.alpha >= back_target_alpha_)
						{
							panel_none_back_sprite_.alpha = back_target_alpha_;
							back_fade_state_ = BackFadeState.neutral;

							if (!button_free_)
							{
								// Unlike the full-screen fade, the background fade-out also resets
								// buttons when it ends.
								GameSystem.button_controller.ResetButtonFlagAll();	// フェードイン中はボタンが反応しない
							}
						}
					}
					else
					{
						back_sprite_[(int)back_fade_type_].alpha += Time.deltaTime / back_fade_time_;

						if (back_sprite_[(int)back_fade_type_].alpha >= back_target_alpha_)
						{
							back_sprite_[(int)back_fade_type_].alpha = back_target_alpha_;
							back_fade_state_ = BackFadeState.neutral;

							if (!button_free_)
							{
								GameSystem.button_controller.ResetButtonFlagAll();	// フェードイン中はボタンが反応しない
							}
						}
					}
					break;
			}

            // タイプがニュートラルの場合、Updateを終了
            if (fade_state_ == FadeState.neutral &&
				back_fade_state_ == BackFadeState.neutral)
            {
                // Turning the component off stops Update and makes IsFade return false until the
                // next fade start.
                enabled = false;
            }
		}
		#endregion MonoBehaviour
	}
}
