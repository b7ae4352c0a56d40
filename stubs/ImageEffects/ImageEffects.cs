// Stand-in for Unity's standard image effects (UnityStandardAssets.ImageEffects Blur, Vortex): camera
// components that keep their settings; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		[Range(0, 10)] public int iterations = 3;
	}

	public class Vortex : MonoBehaviour
	{
		public float angle = 50;
	}
}
