using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Increase value.
	/// </summary>
	public class IncreaseValue : MonoBehaviour {

		// 増減値表示
		[SerializeField]
		private UILabel ui_label_ = null;

		// 範囲
		[SerializeField]
		private TweenAlpha tween_alpha_ = null;

		// 移動距離
		[SerializeField]
		private TweenPosition tween_position_ = null;

		/// <summary>
		/// 増値移動初期化.
		/// </summary>
		/// <param name="from_position_y"> 移動開始値. </param>
		public void InitTweenPosition(float from_position_y)
		{
			// The label starts offset by from_position_y and tweens back to where it sits now, so
			// call this before StartMove.
			tween_position_.from = transform.localPosition + new Vector3(0,from_position_y);

			tween_position_.to = transform.localPosition;
		}

		/// <summary>
		/// 移動を始める
		/// </summary>
		/// <param name="increase_value"> 値. </param>
		public void StartMove(uint increase_value)
		{
			// テキスト
			ui_label_.text = increase_value == 0 ? string.Empty : "+" + increase_value.ToString();
			
			// The resize must follow the text change so the label fits its new width.
			ui_label_.MakePixelPerfect();

			ResetToBeginningTween(tween_alpha_);//アルファ値

			ResetToBeginningTween(tween_position_);//移動値
		}

		/// <summary>
		/// フォントサイズ設定
		/// </summary>
		/// <param name="size"> フォントサイズ. </param>
		public void SetFontSize(int size)
		{
			ui_label_.fontSize = size;
		}

		/// <summary>
		/// テンポを飛ばす
		/// </summary>
		public void Skip()
		{
			SkipTween(tween_alpha_);//アルファ値

			SkipTween(tween_position_);//移動値
		}

		/// <summary>
		/// Inits the tween.
		/// </summary>
		public void InitTween()
		{
			InitTween(tween_alpha_);//アルファ値
				
			InitTween(tween_position_);//移動値
		}

		/// <summary>
		/// テンポの最初からやる
		/// </summary>
		/// <param name="ui_tweener"> テンポ本体. </param>
		private void ResetToBeginningTween(UITweener ui_tweener)
		{
			ui_tweener.ResetToBeginning();
			ui_tweener.enabled = true;
		}

		/// <summary>
		/// テンポの再生をスキップする
		/// </summary>
		/// <param name="ui_tweener"> テンポ本体. </param>
		private void SkipTween(UITweener ui_tweener)
		{
			// Jumps to the final frame and stops, leaving the label at its end alpha and position.
			ui_tweener.Sample(1.0f, true);
			ui_tweener.enabled = false;
		}

		/// <summary>
		/// Inits the tween.
		/// </summary>
		/// <param name="ui_tweener"> テンポ本体. </param>
		private void InitTween(UITweener ui_tweener)
		{
			ui_tweener.Sample(0.0f, true);
			ui_tweener.enabled = false;

			// Deactivates the whole object, so StartMove only plays once the caller activates it
			// again.
			gameObject.SetActive(false);
		}
	}
}
