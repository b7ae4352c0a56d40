/*
 * Shows download progress on the title screen. Each frame it reads progress.value in the range 0
 * to 1 and sets the percentage labels and needle angle from it, then switches to the finished look
 * at 1. A coroutine animates trailing dots on the loading text every half second.
 */
using System.Collections;
using UnityEngine;

namespace Academy
{
	public class TitleProgress : MonoBehaviour
	{
		[SerializeField]
		private UIProgressBar progress;
		[SerializeField]
		private UILabel top_label;
		[SerializeField]
		private UILabel bottom_label;
		[SerializeField]
		private UISprite light;
		[SerializeField]
		private UISprite gauge_core;
		[SerializeField]
		private Transform needle;
		[SerializeField]
		private UILabel loading_text;

		private void Start()
		{
			StartCoroutine(LoadingText());
			// Starts in the unfinished look until Update sees full progress.
			Finish(false);
		}

		void Update()
		{
			// Example: 0.4567 becomes 45.67. The top label then shows 45, and the bottom label
			// shows the first decimal digit, 6.
			float value = progress.value * 100.0f;

			value = Utility.ToRoundDown(value, 1);

			top_label.text = Mathf.FloorToInt(value).ToString();
			bottom_label.text = string.Format("{0:0}", (int)(value * 10.0f % 10));

			// The needle turns clockwise one full turn over the whole range.
			needle.localRotation = Quaternion.AngleAxis(-(progress.value * 360.0f), Vector3.forward);

			Finish(progress.value >= 1.0f);
		}

		private void Finish(bool isFinish)
		{
			light.gameObject.SetActive(isFinish);

			gauge_core.spriteName = ((!isFinish) ? "title_gauge_02" : "title_gauge_01");
			loading_text.alpha = ((!isFinish) ? 1 : 0);

			if (isFinish)
			{
				// Overrides the labels set earlier in Update with a fixed full value and turns the
				// needle back to its start.
				top_label.text = "100.0";
				needle.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);

				StopCoroutine(LoadingText());

				loading_text.text = string.Empty;
			}
		}

		private IEnumerator LoadingText()
		{
			int count = 0;
			int max = 4;
			string[] list = {"Download", "Download.", "Download..", "Download...",};

			loading_text.text = list[count];

			while(true)
			{
				yield return new WaitForSeconds(0.5f);

				count++;
				// Wraps 0..3 so the four strings repeat.
				count %= max;

				loading_text.text = list[count];
			}
		}
	}
}
