/*
 * Sets a UILabel's font from the user's stored font choice, using static fonts that are assigned
 * elsewhere. Each instance adds itself to a static list in Awake and removes itself in OnDestroy,
 * so RefreshAll reaches every live label. Start refreshes only if no refresh has happened yet.
 */
using System.Collections.Generic;
using UnityEngine;

// フォント書体種類スイッチャー
namespace Academy
{
	namespace Story
	{
		[RequireComponent( typeof( UILabel ) )]
		public class StoryFontTypeSwitcher : MonoBehaviour
		{
			[SerializeField] private UILabel		 label_;

			private static List<StoryFontTypeSwitcher> switcher_list_ = new List<StoryFontTypeSwitcher>();
			public  static Font gothic_font_ = null;
			public  static Font ming_font_   = null;

			private bool refreshed_ = false;



			// 更新
			public void Refresh()
			{
				if ( label_ == null )
				{
					label_ = GetComponent<UILabel>();
				}

				bool use_gothic = IsUseGothic();

				// Fallback order: gothic when it is chosen and assigned, then ming when it is
				// assigned, then the app UI font. If gothic is chosen but missing, ming is used.
				if ( use_gothic && gothic_font_ != null )
				{
					label_.trueTypeFont = gothic_font_;
				}
				else if ( ming_font_ != null )
				{
					label_.trueTypeFont = ming_font_;
				}
				else
				{
					label_.trueTypeFont = AppGameData.ui_font;
				}

				refreshed_ = true;
			}


			// Awake
			void Awake()
			{
				switcher_list_.Add( this );
			}

			// OnDestroy
			void OnDestroy()
			{
				label_ = null;
				switcher_list_.Remove( this );
			}

			// Start
			void Start()
			{
				if ( !refreshed_ )
				{
					Refresh();
				}
			}


			// 全体更新
			public static void RefreshAll()
			{
				foreach ( StoryFontTypeSwitcher switcher in switcher_list_ )
				{
					switcher.Refresh();
				}
			}

			// ゴシック体に切り替わっているか
			public static bool IsUseGothic()
			{
				// A stored value of 2 means gothic. A missing key reads as 1, which means not
				// gothic.
				return 2 == PlayerPrefs.GetInt( "FONT", 1 );
			}


		}
	} // Story
} // Academy
