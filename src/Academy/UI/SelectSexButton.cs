using UnityEngine;
using Academy.CharacterMakeing;

namespace Academy.UI
{
    /// <summary>
    /// Button that, when clicked, reports its inspector-set sex to a delegate.
    /// </summary>
    public class SelectSexButton : DecisionButton
    {
        [SerializeField]
        private CharacterMakeingController.SexType sex_type_ = CharacterMakeingController.SexType.kWoman;
        private PushSexDelegate push_sex_;

        public CharacterMakeingController.SexType sex_type { get { return sex_type_; } }

        public void SetSexDelegate(PushSexDelegate in_delegate)
        {
            push_sex_ = in_delegate;
        }

        public override void Click()
        {
            // A button whose delegate was cleared does nothing.
            if (push_sex_ != null)
            {
                push_sex_(sex_type_);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            push_sex_ = null;
        }

        public delegate void PushSexDelegate(CharacterMakeingController.SexType in_sex_type);
    }
}
