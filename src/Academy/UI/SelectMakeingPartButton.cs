/*
 * A DecisionButton whose click passes its inspector-set part-type number to the
 * PushSelectMakingPartButton delegate. OnDestroy drops that delegate.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.UI
{
    public class SelectMakeingPartButton: DecisionButton
    {
        [SerializeField]
        private int select_makeing_part_type_ = 0;
        private PushSelectMakingPartButton push_select_makeing_part_button_;

        public override void Click()
        {
            push_select_makeing_part_button_.Invoke(select_makeing_part_type_);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            push_select_makeing_part_button_ = null;
        }

        public delegate void PushSelectMakingPartButton(int in_party_type);
    }
}
