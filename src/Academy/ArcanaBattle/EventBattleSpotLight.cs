/*
 * Plays the pre-battle spotlight transition over a copy of the enemy's arcana image. Setup copies
 * the enemy texture, resets the mask, switches button flags off, enables the skip button and
 * returns the background-loading coroutine. StartSlideAnima then runs a chain in which each step
 * starts the next and stores the running coroutine in animation_coroutine_. Four spotlight steps
 * each hide the mask, move it, wait, play a sound and pop it open; the last one then grows it
 * fivefold. EndLightAnima runs either at the end of the chain or from the skip button, fades out
 * the background and restores the button flags.
 */
using UnityEngine;
using System.Collections;
using Academy.UI;
using Academy.Common;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 戦闘前に演出を表示するためのスクリプト
	/// 非イベント,イベント双方で使用する
	/// </summary>
	public class EventBattleSpotLight : MonoBehaviour
	{
		/// <summary>
		/// スポットライト用画像
		/// </summary>
		[SerializeField]
		private UITexture trans_enemy_tex_;

		/// <summary>
		/// スポットライト演出用Mask
		/// </summary>
		[SerializeField]
		private Transform mask_trans_;

		/// <summary>
		/// エフェクト、黒背景とかのまとめ
		/// </summary>
		[SerializeField]
		private GameObject base_object_;

		/// <summary>
		/// 黒背景
		/// </summary>
		[SerializeField]
		private GameObject black_obj_;

		/// <summary>
		/// バトルスキップボタン
		/// </summary>
		[SerializeField]
		private ButtonTemplate skip_button_;

		/// <summary>
		/// サーバーから送られてきた背景画像
		/// </summary>
		[SerializeField]
		private SetBinderTexture temp_background_;

		/// <summary>
		/// バトル情報を呼び出す用
		/// </summary>
		private ArcanaBattleController controller_;

		/// <summary>
		/// Tween most recently started on the mask; each step replaces it.
		/// </summary>
		private TweenScale trans_scale_tween_;
		/// <summary>
		/// Coroutine currently driving the chain. SkipButton stops whatever is stored here, and it
		/// stays null until StartSlideAnima runs.
		/// </summary>
		private IEnumerator animation_coroutine_;


		/// <summary>
		/// バトル遷移時の演出を作成
		/// </summary>
		/// <param name="ctrl">バトルコントローラー</param>
		public IEnumerator Setup( ArcanaBattleController ctrl )
		{
			controller_ = ctrl;

			// Every button flag is switched off here and restored by ResetButtonFlagAll at the end
			// of OnFadeBackground.
			GameSystem.button_controller.OutButtonFlagAll();
			skip_button_.ResetLayer();

			// 敵の画像をコピーする
			UITexture  enemy_tex = ctrl.enemy_arcana.arcana_body;
			trans_enemy_tex_.mainTexture = enemy_tex.mainTexture ;
			trans_enemy_tex_.width = enemy_tex.width ;
			trans_enemy_tex_.height = enemy_tex.height ;
			// Matching the texture, size and world position places the copy exactly over the enemy
			// image.
			trans_enemy_tex_.transform.position = enemy_tex.transform.position ;

			mask_trans_.localScale = Vector3.one;
			mask_trans_.localPosition = new Vector3 (-110, 350, -2);

			// スキップボタンを設定し有効化
			skip_button_.SetDelegate(this.SkipButton);
			skip_button_.gameObject.SetActive(true);

			// 遷移演出用画像を有効化
			base.gameObject.SetActive(true);

			// 背景を読み込む
			return temp_background_.LoadTexture(TextureList.GetFileName("BATTLE_SPOTLIGHT_BG"), (Academy.Common.SetBinderTexture p) => p.Apply() , this);
		}

		/// <summary>
		/// 演出を開始する
		/// </summary>
		public void StartSlideAnima(bool view_bg)
		{
			// view_bg decides only whether the loaded background is visible during the transition.
			temp_background_.gameObject.SetActive(view_bg);
			animation_coroutine_ = SlideAnima(); 
			StartCoroutine(animation_coroutine_);
		}

		/// <summary>
		/// 遷移アニメーション
		/// </summary>
		private IEnumerator SlideAnima()
		{
			base_object_.SetActive(true);

			mask_trans_.localScale = Vector3.zero;
			// A 0.1 s tween grows the mask from nothing to 0.7 scale, and the 0.5 s wait keeps it
			// on screen before the first spotlight step.
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject, 0.1f);
			trans_scale_tween_.from = Vector3.zero;
			trans_scale_tween_.to = new Vector3(0.7f, 0.7f, 0.7f);
			trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.5f);

			SpotLightAnime1();
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private void SpotLightAnime1()
		{
			CRI.AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT", false, false);

			// The mask is shrunk and hidden while it jumps to its next spot, so the move is not
			// seen.
			mask_trans_.localScale = Vector3.zero;
			mask_trans_.localPosition = new Vector3(150, 50, -2);

			mask_trans_.gameObject.SetActive(false);


			animation_coroutine_ = SpotLightAnime1Play();
			StartCoroutine(animation_coroutine_);
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private IEnumerator SpotLightAnime1Play()
		{
			// Each play step waits 0.5 s hidden, reappears with a 0.1 s pop to 0.7 and holds for
			// 0.8 s before the next step, about 1.3 s per spot.
			yield return new WaitForSeconds(0.5f);

			CRI.AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT", false, false);

			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject, 0.1f);
			trans_scale_tween_.from = Vector3.zero;
			trans_scale_tween_.to = new Vector3(0.7f, 0.7f, 0.7f);
			trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.8f);

			SpotLightAnime2();
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private void SpotLightAnime2()
		{
			mask_trans_.localPosition = new Vector3(-100, -50, -2);

			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = SpotLightAnime2Play();
			StartCoroutine(animation_coroutine_);
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private IEnumerator SpotLightAnime2Play()
		{
			yield return new WaitForSeconds(0.5f);

			CRI.AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT", false, false);

			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject, 0.1f);
			trans_scale_tween_.from = Vector3.zero;
			trans_scale_tween_.to = new Vector3(0.7f, 0.7f, 0.7f);
			trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.8f);

			SpotLightAnime3 ();
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private void SpotLightAnime3()
		{
			mask_trans_.localPosition = new Vector3(120, 300, -2);

			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = SpotLightAnime3Play();
			StartCoroutine(animation_coroutine_);
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private IEnumerator SpotLightAnime3Play()
		{
			yield return new WaitForSeconds(0.5f);

			CRI.AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT", false, false);

			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject, 0.1f);
			trans_scale_tween_.from = Vector3.zero;
			trans_scale_tween_.to = new Vector3(0.7f, 0.7f, 0.7f);
			trans_scale_tween_.style = UITweener.Style.Once;

			yield return new WaitForSeconds(0.8f);

			SpotLightAnime4 ();
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private void SpotLightAnime4()
		{
			mask_trans_.localPosition = new Vector3(0, 100, -2);
			mask_trans_.localScale = Vector3.one;

			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = SpotLightAnime4Play();
			StartCoroutine(animation_coroutine_);
		}

		/// <summary>
		/// アニメ
		/// </summary>
		private IEnumerator SpotLightAnime4Play()
		{
			yield return new WaitForSeconds(0.5f);

			CRI.AtomAudioPlayer.Play("ANSWER_TRANS_SEARCH_LIRHT", false, false);

			mask_trans_.localScale = Vector3.zero;

			mask_trans_.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.3f);

			// The final tween grows the mask from 1 to 5 over 0.5 s; EndLightAnima runs from the
			// tween's finish callback rather than from a coroutine.
			trans_scale_tween_ = UITweener.Begin<TweenScale>(mask_trans_.gameObject, 0.5f);
			trans_scale_tween_.from = Vector3.one;
			trans_scale_tween_.to = Vector3.one * 5.0f;
			trans_scale_tween_.style = UITweener.Style.Once;
			trans_scale_tween_.onFinished.Add(new EventDelegate(EndLightAnima)) ;
		}


		/// <summary>
		/// エンドアニメ
		/// </summary>
		private void EndLightAnima()
		{
			skip_button_.gameObject.SetActive(false);
			black_obj_.SetActive(false);

			mask_trans_.gameObject.SetActive(false);

			animation_coroutine_ = OnFadeBackground();
			StartCoroutine(animation_coroutine_);
		}




		/// <summary>
		/// 演出終了後、バトル背景を表示する
		/// </summary>
		private IEnumerator OnFadeBackground()
		{
			skip_button_.OutLayer();
			skip_button_.DelegateClear();

			controller_.nonmovie_bg.SetActive(true);

			controller_.movie_player_back.Hide(false);
			controller_.movie_player_effect.Hide(false);

			// Alpha falls by the frame time on each frame, so a fully opaque background fades out
			// in about one second at any frame rate.
			while (temp_background_.ui_tex.alpha > 0.0f)
			{
				temp_background_.ui_tex.alpha -= Time.deltaTime;
				yield return 0;
			}

			// The loaded background texture is destroyed, while the enemy texture copy is only
			// unlinked because the enemy image still uses it.
			if (temp_background_.ui_tex.mainTexture != null)
			{
				Destroy(temp_background_.ui_tex.mainTexture);
				temp_background_.ui_tex.mainTexture = null;
			}

			trans_enemy_tex_.mainTexture = null;

			GameSystem.button_controller.ResetButtonFlagAll();
			base.gameObject.SetActive(false);
		}

		/// <summary>
		///  演出途中スキップ用
		/// </summary>
		private void SkipButton(int flag)
		{
			// Pressing skip before StartSlideAnima has run does nothing; otherwise the running
			// step is stopped and the ending runs at once.
			if (animation_coroutine_ != null)
			{
				StopCoroutine(animation_coroutine_);
				EndLightAnima();
			}
		}

		/// <summary>
		/// Clears the skip button's delegate so the button cannot call into this destroyed
		/// component.
		/// </summary>
		private void OnDestroy()
		{
			skip_button_.DelegateClear();

			trans_enemy_tex_ = null;
			mask_trans_ = null;
			base_object_ = null;
			black_obj_ = null;
			skip_button_ = null;
			temp_background_ = null;

			controller_ = null;
			trans_scale_tween_ = null;
			animation_coroutine_ = null;
		}
	}
}
