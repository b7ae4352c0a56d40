/*
 * Drives the teacher character beside the friend list: a portrait loaded into a texture binder, a
 * body moved along jean_move_'s point list, and a speech balloon scaled by iTween. Show plays the
 * OPEN move and then pops the balloon. Hide shrinks the balloon, plays the CLOSE move, deactivates
 * the base object and then calls the caller's callback. Both callbacks are held in fields because
 * the balloon close finishes through an iTween message rather than a lambda.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.Common;

namespace Academy.Answer
{
	public class AnswerFriendListJean : MonoBehaviour
	{
		[SerializeField]
		private UILabel	jean_text_;                     //ジャンテキスト【from】.
        [SerializeField]
		private SetBinderTexture jean_binder_;          //ジャンの顔バインダー.
		[SerializeField]
		private GameObject jean_balloon_object_;        //ジャン吹き出し.
        [SerializeField]
		private GameObject jean_base_object_;			//ジャン基礎オブジェクト.
		[SerializeField]
		private MoveCurveAnimation	jean_move_;			//ジャン移動.
		[SerializeField]
		private UIPanel				jean_base_panel_;	//ジャンのデプスを指定に取得する場所.

		/// <summary>
		/// Set by CloseBalloonPopAnima and run by CloseBalloonComplete; a second close before the
		/// first finishes replaces it.
		/// </summary>
		private System.Action	balloon_close_end_= null;	//フキダシ縮小アニメ終了時の処理.
		private System.Action	hide_end_ = null;		//【Hide】っ時の処理.

		// Point-list indexes of jean_move_.
		private static class OpenClose
		{
			public const int OPEN = 0;
			public const int CLOSE = 1;
		}

        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// テクスチャの読み込み
		/// </summary>
		public IEnumerator LoadTexture(MonoBehaviour in_mono)
        {
			// Runs the load on the caller's MonoBehaviour and applies the binder once the texture
			// has loaded.
			yield return in_mono.StartCoroutine(jean_binder_.LoadTexture(TextureList.GetFileName("TEACHER_JEAN"), (SetBinderTexture p) => { p.Apply(); }, in_mono));
        }
        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// Show
		/// </summary>
        public void Show()
		{
			jean_base_object_.SetActive(true);
			jean_move_.StartAnimation(OpenClose.OPEN,() =>
										BalloonPopAnima());
		}
        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// Hide
		/// </summary>
		/// <param name="hide_end">非表示完了時の処理</param>
        public void Hide(Action hide_end)
		{
			hide_end_ = hide_end;

			// Stops any running balloon tween, such as an unfinished pop from Show, before the
			// shrink starts.
			iTween.Stop(jean_balloon_object_);
			CloseBalloonPopAnima(() => 
			{ 
				jean_move_.StartAnimation(OpenClose.CLOSE, () =>
				{
					jean_base_object_.SetActive(false);
					if(hide_end_ != null)
					{
						hide_end_();
					}
				}); //Jeanを非表示化
			});
		}
        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// 吹き出しのテキストのセット
		/// </summary>
		public void SetJeanText(string text)
		{
			jean_text_.text = text;
		}
        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// 深さの設定.
		/// </summary>
        public void SetBasePanelDepth(int in_depth)
		{
			jean_base_panel_.depth = in_depth;
		}

        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// 吹き出しの開くアニメーション
		/// </summary>
		private void BalloonPopAnima()
        {
			// ScaleFrom animates from the given scale back to the current one, so resetting to one
			// first makes the balloon grow from zero to full size over 0.5 seconds.
			jean_balloon_object_.transform.localScale = Vector3.one;
			jean_balloon_object_.SetActive(true);
			Hashtable hashtable = new Hashtable();
			hashtable.Clear();
			hashtable.Add("islocal", true);
			hashtable.Add("scale", Vector3.zero);
			hashtable.Add("time", 0.5f);
			hashtable.Add("easetype", iTween.EaseType.easeOutQuint);
			iTween.ScaleFrom(jean_balloon_object_, hashtable);
        }
        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// 吹き出し閉じるアニメーション
		/// </summary>
		/// <param name="in_end">終了時の処理</param>
		private void CloseBalloonPopAnima(System.Action in_end)
        {
			balloon_close_end_ = in_end;
			// Setting the scale to zero and then calling ScaleFrom with one makes the balloon
			// shrink from full size to zero over 0.2 seconds.
			jean_balloon_object_.transform.localScale = Vector3.zero;
			Hashtable hashtable = new Hashtable();
			hashtable.Clear();
			hashtable.Add("islocal", true);
			hashtable.Add("scale", Vector3.one);
			hashtable.Add("time", 0.2f);
			hashtable.Add("easetype", iTween.EaseType.easeOutQuint);
			// iTween calls the method by name on this GameObject, so renaming CloseBalloonComplete
			// breaks the Hide chain.
			hashtable.Add("oncomplete", "CloseBalloonComplete");
			hashtable.Add("oncompletetarget", base.gameObject);
			iTween.ScaleFrom(jean_balloon_object_, hashtable);
        }
        //-----------------------------------------------------------------------------------------------
		/// <summary>
		/// 吹き出し小さくするアニメーションの終了した時
		/// </summary>
		private void CloseBalloonComplete()
        {
			if(balloon_close_end_ != null)
			{
				balloon_close_end_();
			}
        }
    }
}
