/*
 * Serializable inspector record linking a binder texture to its UITexture and a tag name.
 */
using UnityEngine;

namespace Academy
{
	[System.Serializable]
	public class BinderTextureLoadData
	{
		public	Common.SetBinderTexture	binder_texture_;
		public	UITexture				texture_;
		public	string					texture_tag_name_ = string.Empty;
	}
}
