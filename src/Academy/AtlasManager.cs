using UnityEngine;
using System.Collections.Generic;

namespace Academy
{
	/// <summary>
	/// Holds the atlases shared by every scene, by name, for the whole run.
	/// </summary>
	public class AtlasManager : MonoBehaviour
	{
		private Dictionary<string, UIAtlas> atlas_list_ = null;

		/// <summary>
		/// Starts with no atlas held.
		/// </summary>
		public void Init()
		{
			atlas_list_ = new Dictionary<string, UIAtlas>();
		}

		void OnDestroy()
		{
			if (atlas_list_ != null)
			{
				atlas_list_.Clear();
				atlas_list_ = null;
			}
		}
	}
}
