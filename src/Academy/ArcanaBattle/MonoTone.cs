/*
 * Clamps the screen's grey-out amount to 0..1 and keeps it; when a material is set, also writes it
 * to its _ToneVolume property.
 */
using UnityEngine;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 画面のモノクロ (予言の間). tone_volume 0 で色あり、1 でモノクロ
	/// </summary>
	[AddComponentMenu("ArcanaBattle/MonoTone")]
	public class MonoTone : MonoBehaviour
	{
		[SerializeField] private Material	material_;

		public float tone_volume
		{
			get { return tone_volume_; }
			set
			{
				tone_volume_ = Mathf.Clamp01(value);
				if (material_ != null)
				{
					material_.SetFloat("_ToneVolume", tone_volume_);
				}
			}
		}
		private float tone_volume_;
	}
}
