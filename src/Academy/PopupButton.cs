/*
 * Popup button whose click runs its delegate first and then closes its owning Popup.
 */
using UnityEngine;

namespace Academy
{
	namespace Popup
    {
        public class PopupButton : Academy.UI.ButtonTemplate
        {
            [SerializeField]
            private Popup popup_ = null;

            public override void Click()
            {
                CallDelegate();
                popup_.Close();
            }
        }
    }
}
