/*
 * Drives the enemy card's visuals: fading its image by coroutine, toggling the weekday effect,
 * starting a fading capture glow and turning the card in on encounter. FadeIn and FadeOut each
 * wait on the shared Fade coroutine.
 */
using UnityEngine;
using System.Collections;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 敵のアルカナ
	/// The enemy card: its image fades, the encounter turn, the weekday effect and the capture glow.
	/// </summary>
	[AddComponentMenu("ArcanaBattle/EnemyArcanaObject")]
	public class EnemyArcanaObject : ArcanaObject
	{
		//! 出現の回転にかかる時間
		private const float encounter_time = 1.0f;

		[SerializeField] private UITexture		arcana_body_;		// 敵の画像
		[SerializeField] private GameObject		week_effect_;		// 属性日の演出
		[SerializeField] private UIWidget		capture_effect_;	// 捕獲の光
		[SerializeField] private Transform		rotate_root_;		// 出現で回るところ

		public UITexture arcana_body { get { return arcana_body_; } }

		public void ActiveWeekEffect(bool active)
		{
			week_effect_.SetActive(active);
		}

		/// <summary>
		/// 名前を出す
		/// </summary>
		public void NameDisplay()
		{
			NameDisplay(true);
		}

		public IEnumerator FadeIn(float time)
		{
			yield return StartCoroutine(Fade(0f, 1f, time));
		}

		public IEnumerator FadeOut(float time)
		{
			yield return StartCoroutine(Fade(1f, 0f, time));
		}

		private IEnumerator Fade(float from, float to, float time)
		{
			float elapsed = 0f;
			while (elapsed < time)
			{
				// Alpha is set before elapsed advances, so the first frame shows from. The
				// fraction stays below 1, so alpha is set to to after the loop. With time zero or
				// less, it jumps straight to to.
				arcana_body_.alpha = Mathf.Lerp(from, to, elapsed / time);
				elapsed += Time.deltaTime;
				yield return null;
			}
			arcana_body_.alpha = to;
		}

		/// <summary>
		/// 捕獲の光 (time 秒で消えていく)
		/// </summary>
		public void NewCaptureEffect(float time)
		{
			capture_effect_.gameObject.SetActive(true);
			// Full alpha first, so each call starts the tween fully visible.
			capture_effect_.alpha = 1f;
			TweenAlpha.Begin(capture_effect_.gameObject, time, 0f);
		}

		/// <summary>
		/// 出現の回転. 裏返しで出るときは裏から表へ回る. 演出にかかる秒数を返す (skip なら 0)
		/// </summary>
		public float ReverseEncounterAnimation(bool is_reverse, bool skip)
		{
			// Reverse starts at 180 degrees on Y. Skip snaps to zero with no tween or sound.
			Vector3 start = is_reverse ? new Vector3(0f, 180f, 0f) : Vector3.zero;
			if (skip)
			{
				rotate_root_.localEulerAngles = Vector3.zero;
				return 0f;
			}
			rotate_root_.localEulerAngles = start;
			TweenRotation.Begin(rotate_root_.gameObject, encounter_time, Quaternion.identity);
			CRI.AtomAudioPlayer.Play("BATTLE_ENEMY_ENCOUNTER", false);
			return encounter_time;
		}
	}
}
