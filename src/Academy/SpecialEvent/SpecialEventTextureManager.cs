/*
 * Loads a serialized list of tagged textures and reports their combined progress. Initialize
 * resolves each tag through TextureList.GetFileName and starts one load coroutine per binder,
 * applying the texture when it arrives; the status properties then test the LoadStatus of every
 * binder.
 */
using UnityEngine;
using System.Collections.Generic;

using Academy;
using Academy.Common;

namespace Academy.SpecialEvent
{
	public class SpecialEventTextureManager : MonoBehaviour 
	{
		[System.Serializable]
			private struct BinderFile
			{
			public string				tag_;
			public SetBinderTexture	binder_;
			}
			[SerializeField] private	List<BinderFile>	binders_;

		//--------------------------------------------------------------------------------
		public bool is_ready
		{
			// TrueForAll is true on an empty list, so with no binders, or after Final clears them,
			// is_ready, is_loading and is_complete are all true at once.
			get	{ return binders_.TrueForAll( p => (p.binder_.Status == SetBinderTexture.LoadStatus.Init) ); }
		}

		public bool is_loading
		{
			get	{ return binders_.TrueForAll( p => (p.binder_.Status == SetBinderTexture.LoadStatus.Loading) ); }
		}
		
		public bool is_complete
		{
			get	{ return binders_.TrueForAll( p => (p.binder_.Status == SetBinderTexture.LoadStatus.End) ); }
		}

		public bool is_error
		{
			// True when at least one binder reports Error; false on an empty list.
			get	{ return binders_.TrueForAll( p => (p.binder_.Status != SetBinderTexture.LoadStatus.Error) ) == false; }
		}

		//--------------------------------------------------------------------------------
		public void Initialize()
		{
			foreach (var bf in binders_) {
				string fileName = TextureList.GetFileName( bf.tag_);
				StartCoroutine( bf.binder_.LoadTexture( fileName, (p) => p.Apply()));
			}
		}

		public void Final()
		{
			binders_.Clear();
		}
		
		//--------------------------------------------------------------------------------
		public void Setup()
		{
		}

		//--------------------------------------------------------------------------------
	}
}	// Academy.SpecialEvent
