using UnityEngine;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// Greys the story camera's picture while enabled, through the material's _Intensity.
		/// </summary>
		public class MonoToneEffect : MonoBehaviour
		{
			[SerializeField]
			private Material material_;
			[SerializeField]
			private float intensity_ = 1.0f;

			void OnEnable()
			{
				if ( material_ != null )
				{
					material_.SetFloat( "_Intensity", intensity_ );
				}
			}

			void OnDisable()
			{
				if ( material_ != null )
				{
					material_.SetFloat( "_Intensity", 0f );
				}
			}
		}
	}
}
