/*
 * Awake publishes two inspector-assigned fonts to the static fields that StoryFontTypeSwitcher
 * reads. Refresh reapplies the font choice to every registered label.
 */
using UnityEngine;

// フォント書体種類スイッチャー管理クラス
namespace Academy
{
	namespace Story
	{
		public class StoryFontTypeManager : MonoBehaviour
		{
			[SerializeField] private Font gothic_font_;
			[SerializeField] private Font ming_font_;


			// 更新
			public void Refresh()
			{
				StoryFontTypeSwitcher.RefreshAll();
			}


			// Awake
			private void Awake()
			{
				StoryFontTypeSwitcher.gothic_font_ = gothic_font_;
				StoryFontTypeSwitcher.ming_font_   = ming_font_;
			}

			// OnDestroy
			private void OnDestroy()
			{
				gothic_font_ = null;
				ming_font_   = null;
			}
		}
	} // Story
} // Academy
