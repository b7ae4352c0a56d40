using UnityEngine;
using Academy.UI;

namespace Academy
{
	namespace Story
	{
		/// <summary>
		/// A button of the story screen. It is not driven by the shared button layers, so popups
		/// elsewhere do not switch it; enabled_button turns it on and off.
		/// </summary>
		public class StoryButtonTemplate : ButtonTemplate
		{
			public bool enabled_button
			{
				get { return collider != null && collider.enabled; }
				set
				{
					flag = value ? 1 : 0;
					if (collider != null)
					{
						collider.enabled = value;
					}
				}
			}

			public override void Click()
			{
				CallDelegate();
			}

			public override void Initialize()
			{
				base.Initialize();
				GameSystem.button_controller.SimpleRemoveButtonList(this);
			}

			/// <summary>
			/// Keeps its own on/off state when enabled again.
			/// </summary>
			public override void OnEnable()
			{
			}
		}
	}
}
