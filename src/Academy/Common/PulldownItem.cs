/*
 * Component on each pulldown list entry: its image index, label sprite and decision button.
 */
using UnityEngine;

namespace Academy.Common
{
    public class PulldownItem : MonoBehaviour
    {
        public int id;

        [SerializeField]
        public UISprite label_spr_;

        [SerializeField]
        public Academy.UI.DecisionButton button_;
    }
}
