/*
 * Drives the teacher character popup: it loads and applies the teacher texture, sets the speech
 * text, panel depth and which objects are visible, and animates the speech balloon. The balloon
 * pops open by scaling from zero to full size. It closes by scaling from full size down to zero.
 * When the close animation ends, the callback given to CloseBalloonPopAnima runs.
 */
using UnityEngine;
using Academy.Common;

using GameTextBank;

namespace Academy
{
namespace Prophecy
{
	/// <summary>
	/// ジャンのポップアップ処理
	/// </summary>
	public class AnswerPopupJyan : MonoBehaviour
	{
		[SerializeField]
		private UILabel	jyan_text_ = null;
		// 先生テクスチャ
		[SerializeField]
		private SetBinderTexture jean_binder_ = null;
		// ジャンの吹き出し
		[SerializeField]
		private GameObject jyan_balloon_object_ = null;
		// 本
		[SerializeField]
		private GameObject book_object_ = null;
		// ジャンのベースオブジェクト
		[SerializeField]
		private GameObject jyan_base_object_ = null;
		[SerializeField]
		private MoveCurveAnimation jyan_move_ = null;
		[SerializeField]
		private UIPanel jyan_base_panel_ = null;


		System.Action balloon_close_end_ = null;


		public MoveCurveAnimation jyan_move
		{
			get { return jyan_move_; }
		}
		
		public System.Collections.IEnumerator LoadTexture(MonoBehaviour in_mono)
		{
			// Runs the texture load as a coroutine on the caller's MonoBehaviour and applies the
			// texture once it has loaded.
			yield return in_mono.StartCoroutine(jean_binder_.LoadTexture(TextureList.GetFileName("TEACHER_JEAN"), (SetBinderTexture p) =>
			{
				p.Apply();
			}, in_mono));
		}

		public void JyanBaseActive(bool active)
		{
			jyan_base_object_.SetActive(active);
		}

		public void BookBaseActive(bool active)
		{
			book_object_.SetActive(active);
		}


		/// <summary>
		/// ジャンのテキストを設定する
		/// </summary>
		public void SetJyanText(string text)
		{
			jyan_text_.text = text;
		}

		/// <summary>
		/// ベースのパネルデプスを設定する
		/// </summary>
		public void SetBasePanelDepth(int in_depth)
		{
			jyan_base_panel_.depth = in_depth;
		}

		/// <summary>
		/// 吹き出しを表示するアニメーション
		/// </summary>
		public void BalloonPopAnima()
		{
			// 吹き出しのアニメーション
			jyan_balloon_object_.transform.localScale = Vector3.one;
			jyan_balloon_object_.SetActive(true);

			System.Collections.Hashtable hash = new System.Collections.Hashtable();
			hash.Clear();

			hash.Add("islocal", true);
			hash.Add("scale", Vector3.zero);
			hash.Add("time", 0.5f);
			hash.Add("easetype", iTween.EaseType.easeOutQuint);

			// ScaleFrom animates from the given scale to the current one, so the balloon grows
			// from zero to one in 0.5 seconds.
			iTween.ScaleFrom(jyan_balloon_object_, hash);
		}

		/// <summary>
		/// 吹き出しを閉じるアニメーション
		/// </summary>
		public void CloseBalloonPopAnima(System.Action in_end)
		{
			balloon_close_end_ = in_end;

			// Set to zero first so ScaleFrom shrinks the balloon from one to zero in 0.2 seconds.
			jyan_balloon_object_.transform.localScale = Vector3.zero;

			System.Collections.Hashtable hash = new System.Collections.Hashtable();
			hash.Clear();

			hash.Add("islocal", true);
			hash.Add("scale", Vector3.one);
			hash.Add("time", 0.2f);
			hash.Add("easetype", iTween.EaseType.easeOutQuint);

			// iTween calls this method by its name on this GameObject, so renaming
			// CloseBalloonComplete would stop the callback.
			hash.Add("oncomplete", "CloseBalloonComplete");
			hash.Add("oncompletetarget", base.gameObject);

			iTween.ScaleFrom(jyan_balloon_object_, hash);
		}

		private void CloseBalloonComplete()
		{
			if (balloon_close_end_ != null)
			{
				balloon_close_end_();
			}
		}
	}
}
}
