/*
 * Owns a runtime ARGB4444 texture without mipmaps, shows it through a UITexture and destroys it
 * along with the component.
 */
using UnityEngine;

namespace Academy.Arcana
{
	public class MutateAddShader : MonoBehaviour
	{
        [SerializeField]
		private UITexture	ui_texture_;
		
		private Texture2D	texture_ = null;
        //------------------------------------------------------------------------------------------
		/// <summary>
		/// テクスチャの作成
		/// </summary>
		/// <param name="width">幅</param>
		/// <param name="height">高さ</param>
        public void CreateTexture(int width, int height)
		{
			// Only the first call creates the texture; later calls keep the first size whatever
			// width and height they pass.
			if(null == texture_)
			{
				texture_ = new Texture2D(width, height, TextureFormat.ARGB4444, false);
				ui_texture_.mainTexture = texture_;
				ui_texture_.MakePixelPerfect();
			}
		}
		//------------------------------------------------------------------------------------------
		/// <summary>
		/// アクティブセット
		/// </summary>
        public void SetActive(bool active)
		{
			// Toggles the widget's GameObject, not the one this component sits on.
			ui_texture_.cachedGameObject.SetActive(active);
		}
        //------------------------------------------------------------------------------------------
        void OnDestroy()
        {            
			// The widget is cleared before the texture is destroyed so it keeps no reference to a
			// destroyed object.
			ui_texture_.mainTexture = null;

            if (null != texture_)
			{
				Destroy(texture_);
                texture_ = null;
            }
        }
    }
}
