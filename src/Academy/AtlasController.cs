using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
	/// <summary>
	/// Atlases whose texture is kept out of memory until needed: LoadTexture reads the image
	/// through the binder into the atlas material, DestroyTexture frees it again.
	/// </summary>
	public class AtlasController : MonoBehaviour
	{
		public enum TextureType
		{
			DailyPrint,
			Divination,
			BattleStart,
			BattleEnd,
		}

		[System.Serializable]
		public class AtlasTexture
		{
			public TextureType type;
			public UIAtlas atlas;
			/// <summary>
			/// Tag resolved through TextureList to the file loaded by the binder.
			/// </summary>
			public string tag;
		}

		[SerializeField]
		private List<AtlasTexture> atlas_textures_ = new List<AtlasTexture>();

		private Dictionary<TextureType, Texture2D> loaded_textures_ = new Dictionary<TextureType, Texture2D>();

		/// <summary>
		/// Loads the texture of the atlas for in_type; an already loaded texture is kept.
		/// </summary>
		public IEnumerator LoadTexture(TextureType in_type)
		{
			if (loaded_textures_.ContainsKey(in_type))
			{
				yield break;
			}

			AtlasTexture entry = atlas_textures_.Find(p => p.type == in_type);
			if (entry == null || entry.atlas == null)
			{
				yield break;
			}

			string file_name = TextureList.GetFileName(entry.tag);
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
			if (!GameSystem.binder.load_files.ContainsKey(file_name))
			{
				Debug.LogWarning(string.Format("Failed to load atlas texture({0})", file_name));
				yield break;
			}

			Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			texture.LoadImage(GameSystem.binder.load_files[file_name]);
			GameSystem.binder.RemoveFile(file_name);

			entry.atlas.spriteMaterial.mainTexture = texture;
			loaded_textures_[in_type] = texture;
		}

		/// <summary>
		/// Takes the texture off the atlas for in_type and destroys it.
		/// </summary>
		public void DestroyTexture(TextureType in_type)
		{
			Texture2D texture;
			if (!loaded_textures_.TryGetValue(in_type, out texture))
			{
				return;
			}

			AtlasTexture entry = atlas_textures_.Find(p => p.type == in_type);
			if (entry != null && entry.atlas != null)
			{
				entry.atlas.spriteMaterial.mainTexture = null;
			}
			Destroy(texture);
			loaded_textures_.Remove(in_type);
		}

		void OnDestroy()
		{
			foreach (TextureType type in new List<TextureType>(loaded_textures_.Keys))
			{
				DestroyTexture(type);
			}
		}
	}
}
