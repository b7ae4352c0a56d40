/*
 * Extends the textured event button with a speech-balloon texture and label. is_ready turns true
 * only once both the button texture and the balloon texture have finished loading, whether they
 * succeeded or hit an error, so callers can poll it before showing the button.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.SpecialEvent {
	/// <summary>
	/// バトルボタンコントローラ
	/// </summary>
	public class SpecialEventBattleButton : SpecialEventTexButtonObject
	{
		/// <summary>吹き出しテクスチャ</summary>
		[SerializeField]
		private SetBinderTexture balloon_tex_;

		/// <summary>吹き出しテキスト用ラベル</summary>
		[SerializeField]
		private UILabel balloon_label_;

		/// <summary>
		/// 吹き出しテクスチャプロパティ.
		/// </summary>
		public SetBinderTexture balloon_tex
		{
			get { return balloon_tex_; }
		}

		/// <summary>
		/// 初期化が完了しているか.
		/// </summary>
		/// <value><c>true</c> 初期化が完了している. <c>false</c> 初期化が未完了.</value>
		public bool is_ready
		{
			get
			{
				bool ret = false;
				if ((tex.Status == SetBinderTexture.LoadStatus.End || tex.Status == SetBinderTexture.LoadStatus.Error) && (balloon_tex_.Status == SetBinderTexture.LoadStatus.End || balloon_tex_.Status == SetBinderTexture.LoadStatus.Error)) {
					ret = true;
				}
				return ret;
			}
		}

		public void SetBalloonText(string text)
		{
			balloon_label_.text = text;
			// Resizing runs after the text is assigned so the label's size follows the new string.
			balloon_label_.MakePixelPerfect();
		}
	}
}
