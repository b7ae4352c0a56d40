/*
 * Tab button that reports its serialized tab type to a delegate when clicked.
 */
using UnityEngine;
using Academy.UI;

namespace Academy
{
	namespace Friend
	{
		public class FriendTabButton : ButtonTemplate
		{
			[System.Serializable]
			public enum TabType
			{
				kList = 0,
				kWait,
				kApplying,
				kSearch,
			}
			[SerializeField]
			private TabType tab_type_;
			public TabType tab_type { get { return tab_type_; } }
			public delegate void PushTab(TabType in_tab_type);
			private PushTab push_tab_ = null;

			/// <summary>
			/// SetTabDelegate must run before any click, because Click calls push_tab_ without a
			/// null check.
			/// </summary>
			override public void Click()
			{
				push_tab_(tab_type_);
			}

			public void SetTabDelegate(PushTab in_delegate)
			{
				push_tab_ = in_delegate;
			}
		}
	}
}
