// Stand-in for the VideoGlitches effect pack's helper: loads its noise texture through Resources.
using UnityEngine;

namespace VideoGlitches
{
	public static class VideoGlitchesHelper
	{
		public static Texture2D LoadTextureFromResources(string texturePathFromResources)
		{
			Texture2D texture = Resources.Load<Texture2D>(texturePathFromResources);
			if (texture == null) Debug.LogWarning(string.Format("Texture '{0}' not found in 'Resources' folder.", texturePathFromResources));
			return texture;
		}
	}
}
