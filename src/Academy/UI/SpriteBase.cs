using UnityEngine;

namespace Academy
{
	namespace UI
	{
		/// <summary>
		/// Base of the game's sprite-backed widgets: holds the NGUI sprite they draw with, by
		/// default the one on the same object.
		/// </summary>
		public class SpriteBase : MonoBehaviour
		{
			/// <summary>
			/// Looks of a button texture; the number is appended to the sprite name.
			/// </summary>
			public enum TextureType
			{
				Copper = 0,		// 押せる
				Silver,			// 押せない
			}

			[SerializeField]
			protected UISprite ui_sprite_;

			public UISprite ui_sprite
			{
				get
				{
					if( ui_sprite_ == null )
					{
						ui_sprite_ = GetComponent<UISprite>();
					}
					return ui_sprite_;
				}
			}

			public void SetSprite( string in_sprite_name )
			{
				ui_sprite.spriteName = in_sprite_name;
			}

			public void SetAtlas( UIAtlas in_atlas )
			{
				if( ui_sprite != null )
				{
					ui_sprite.atlas = in_atlas;
				}
			}
		}
	}
}
