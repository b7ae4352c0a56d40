using UnityEngine;
using API;
using Academy;
using Academy.UI;

namespace Academy.Shop
{
    /// <summary>
    /// Shows a bought item merged into one already owned: the owned item, the bought one and the
    /// merged result, then calls back when closed.
    /// </summary>
    public class EquipMixid : MonoBehaviour
    {
        [SerializeField]
        private UIPanel panel_;

        [SerializeField]
        private EquipMixidList old_equip_; // 所持していた装備

        [SerializeField]
        private EquipMixidList get_equip_; // 手に入れた装備

        [SerializeField]
        private EquipMixidList result_equip_; // 合成後の装備

        [SerializeField]
        private UILabel total_gold_label_;

        [SerializeField]
        private DecisionButton ok_button_;

        [SerializeField]
        private AndroidBackKey android_back_key_;

        private ButtonTemplate.DelegateFlag end_;

        public void EquipMixidStart(UserEquipData old_equip, UserEquipData get_equip, UserEquipData user_equip, int depth, ButtonTemplate.DelegateFlag in_end)
        {
            end_ = in_end;
            panel_.depth = depth;

            old_equip_.EquipDataSet(old_equip);
            get_equip_.EquipDataSet(get_equip);
            // The result row pairs the owned item's values with the merged ones.
            result_equip_.EquipDataSet(old_equip, user_equip);
            total_gold_label_.text = get_equip.totalGold.ToString("#,0");

            ok_button_.SetDelegate(PushOk);
            ok_button_.ResetLayer();
            android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");
        }

        private void PushOk(int flag)
        {
            ok_button_.DelegateClear();
            android_back_key_.SetSendMessageObject(null, "OnClick");

            ButtonTemplate.DelegateFlag end = end_;
            end_ = null;
            if (end != null)
            {
                end(flag);
            }
        }

        void OnDestroy()
        {
            end_ = null;
        }
    }
}
