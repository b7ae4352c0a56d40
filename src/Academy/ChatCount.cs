/*
 * Shows a count on a label, capped at kMax with a trailing plus, and either starts a looping alpha
 * fade on this object or stops an existing fade and restores the sprite to full opacity.
 */
using UnityEngine;

namespace Academy
{
	public class ChatCount : MonoBehaviour 
	{
		const int kMax = 9999;

		[SerializeField]
		UILabel count_label_;

		[SerializeField]
		AnimationCurve curve_;

		public void SetCount(int count, bool play_fade = false )
		{
			// For example, 10000 shows as "9999+", while 9999 and every smaller value, negatives
			// included, are printed as they are.
			if( count > kMax )
			{
				count_label_.text = kMax.ToString() + "+";
			}
			else
			{
				count_label_.text = count.ToString();
			}
			if (play_fade) {
				TweenAlpha tweenalpha = TweenAlpha.Begin (this.gameObject, 5f, 1f);
				tweenalpha.from = 1f;
				tweenalpha.to = 0f;
				tweenalpha.style = UITweener.Style.Loop;
				tweenalpha.ignoreTimeScale = true;
				tweenalpha.animationCurve = curve_;
			} else {
				TweenAlpha tweenalpha = GetComponent<TweenAlpha> ();
				if (null != tweenalpha) {
					tweenalpha.enabled = false;
					UISprite sp = GetComponent<UISprite> ();
					if (null != sp) {
						sp.alpha = 1f;
					}
				}
			}
		}
	}
}
