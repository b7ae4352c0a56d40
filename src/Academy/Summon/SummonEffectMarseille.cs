/*
 * Shows and hides a character panel made of a text label, a texture that slides and fades, a tap
 * hint and a speech balloon. LoadTexture must run first: it fetches and applies the texture and
 * leaves the content hidden. Show slides the texture in and fades it up, and the balloon scales in
 * once the move animation calls back. Hide slides and fades the texture out, then runs the
 * caller's callback when the fade ends.
 */
using Academy.Common;
using static Academy.UI.ButtonTemplate;
using System;
using System.Collections;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonEffectMarseille : MonoBehaviour
	{
		[SerializeField]
		private GameObject content_;

		[SerializeField]
		private UILabel label_;

		[SerializeField]
		private UITexture texture_;

		[SerializeField]
		private GameObject tap_obj_;

		[SerializeField]
		private GameObject balloon_obj_;

		[SerializeField]
		private MoveCurveAnimation move_anim_;

		[SerializeField]
		private ScaleCurveAnimation scale_anim_;

		[SerializeField]
		private SetBinderTexture binder_;

		[SerializeField]
		private string binder_tag_;

		private Action hide_callback_;

		public void LoadTexture(Action callback)
		{
			StartCoroutine(LoadTextureInner(callback));
		}

		private IEnumerator LoadTextureInner(Action callback)
		{
			// The texture file name is looked up from binder_tag_. Content is hidden only after
			// the texture is applied, so the callback sees a ready but hidden panel.
			string file_name = TextureList.GetFileName(binder_tag_);
			yield return StartCoroutine(binder_.LoadTexture(file_name, delegate(SetBinderTexture a)
			{
				a.Apply();
			}));
			content_.SetActive(value: false);
			if (callback != null)
			{
				callback();
			}
		}

		public void Show()
		{
			string text = GameTextBank.GameTextList.GetTable("Summon", "SUMMON_MARSEILLE_TEXT_01").text;
			label_.text = text;
			texture_.transform.localPosition = new Vector3(910f, -185f, 0f);
			content_.SetActive(value: true);
			tap_obj_.SetActive(value: true);
			balloon_obj_.SetActive(value: false);
			balloon_obj_.transform.localScale = Vector3.zero;
			// Move animation 0 calls MarseilleBallonView when it finishes, so the balloon, which
			// starts hidden at zero scale, appears only after the slide-in.
			move_anim_.StartAnimation(0, MarseilleBallonView);
			texture_.alpha = 0f;
			Hashtable val = new Hashtable();
			val.Add("from", 0f);
			val.Add("to", 1f);
			val.Add("time", 0.25f);
			// iTween finds the onupdate and oncomplete handlers by method name on the target
			// object. Renaming MarseilleFade or OnCompleteHide silently breaks the fade.
			val.Add("onupdate", "MarseilleFade");
			val.Add("onupdatetarget", gameObject);
			iTween.ValueTo(texture_.gameObject, val);
		}

		public void Hide(Action hide_callback)
		{
			// The callback is held until the fade-out completes. A second Hide before then
			// replaces the first callback.
			hide_callback_ = hide_callback;
			tap_obj_.SetActive(value: false);
			balloon_obj_.SetActive(value: false);
			texture_.transform.localPosition = new Vector3(224f, -185f, 0f);
			move_anim_.StartAnimation(1);
			Hashtable val = new Hashtable();
			val.Add("from", 1f);
			val.Add("to", 0f);
			val.Add("time", 0.25f);
			val.Add("onupdate", "MarseilleFade");
			val.Add("onupdatetarget", gameObject);
			val.Add("oncomplete", "OnCompleteHide");
			val.Add("oncompletetarget", gameObject);
			iTween.ValueTo(texture_.gameObject, val);
		}

		private void OnCompleteHide()
		{
			// The callback is cleared after one call so it cannot fire twice. Content is
			// deactivated whether or not a callback was set.
			if (hide_callback_ != null)
			{
				hide_callback_();
				hide_callback_ = null;
			}
			content_.SetActive(value: false);
		}

		private void MarseilleFade(float value)
		{
			texture_.alpha = value;
		}

		private void MarseilleBallonView()
		{
			balloon_obj_.SetActive(value: true);
			scale_anim_.PlayScaleAimation(0, null, 0f);
		}
	}
}
