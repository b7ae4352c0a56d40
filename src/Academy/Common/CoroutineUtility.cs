using System;
using System.Collections;
using UnityEngine;

namespace Academy.Common {
	/// <summary>
	/// Helpers for coroutines.
	/// </summary>
	public static class CoroutineUtility {
		/// <summary>
		/// Waits in_time seconds, one frame at a time; ends early on the first frame in_is_break
		/// returns true.
		/// </summary>
		public static IEnumerator WaitLoop(float in_time, Func<bool> in_is_break) {
			float timer = 0f;
			while (timer < in_time) {
				if (in_is_break != null && in_is_break()) {
					yield break;
				}
				timer += Time.deltaTime;
				yield return null;
			}
		}
	}
}
