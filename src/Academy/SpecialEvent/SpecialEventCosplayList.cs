/*
 * Keeps the column of cosplay banners. CreateBanner clones a template banner below the earlier
 * ones and tags it with its index, and SetCompleteCosplay later calls ShowComplete on each banner
 * whose degreeId resolves in GameSystem.degree_list_data. Open and Close toggle the root and bind
 * the Android back key to the cancel button, which Init routes to the controller. is_ready reports
 * when every banner's textures have settled.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy;
using Academy.UI;
using Academy.Common;
using API;

namespace Academy.SpecialEvent
{
    public class SpecialEventCosplayList : MonoBehaviour
    {
        [SerializeField]
        private SpecialEventCosplayListItem base_item_obj_;
        [SerializeField]
        private GameObject main_root_;
        [SerializeField]
        private Transform item_root_;
        [SerializeField]
        private DecisionButton cancel_button_;
        private List<SpecialEventCosplayListItem> item_list_ = new List<SpecialEventCosplayListItem>();
        private SpecialEventCosplayObject cosplay_main_obj_;

        public bool is_ready
        {
            get
            {
                // True before any banner is created.
                return item_list_.TrueForAll(p => p.is_ready);
            }
        }

        public bool is_open
        {
            get
            {
                return main_root_.activeInHierarchy;
            }
        }

        public void Init(SpecialEventCosplayObject main, SpecialEventController ctrl)
        {
            cosplay_main_obj_ = main;
            cancel_button_.SetDelegate(ctrl.OnCosplayBannerCancel);
        }

        /// <summary>
        /// Each banner sits 160 units below the one before and gets its list index as return flag;
        /// e.g. the third banner (count 2) goes to y = -320 with flag 2.
        /// </summary>
        public SpecialEventCosplayListItem CreateBanner()
        {
            //適当なバナーを
            SpecialEventCosplayListItem temp = Instantiate(base_item_obj_);
            int current_count = item_list_.Count;
            temp.transform.parent = item_root_;
            temp.transform.localPosition = Vector3.down * 160f * current_count;
            temp.transform.localRotation = Quaternion.identity;
            temp.transform.localScale = Vector3.one;
            temp.button.return_flag = current_count;
            temp.gameObject.SetActive(true);
            item_list_.Add(temp);
            return temp;
        }

        public void Release()
        {
            for (int i = 0; i < item_list_.Count; i++)
            {
                item_list_[i].button.DelegateClear();
                item_list_[i].tex.DeleteTexture();
            }
            cancel_button_.DelegateClear();
            base_item_obj_ = null;
            item_root_ = null;
            cancel_button_ = null;
            item_list_ = null;
        }

        public void Open()
        {
            if (!is_open)
            {
                // The backdrop uses a fixed depth of 201, not one taken from a panel.
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
                main_root_.SetActive(true);
                cosplay_main_obj_.SetAndroidBackKey(cancel_button_);
            }
        }

        public void Close()
        {
            if (is_open)
            {
                main_root_.SetActive(false);
                cosplay_main_obj_.SetAndroidBackKey(null);
            }
        }

        //取得した衣装を、更新して見えるようにする
        public void SetCompleteCosplay(List<EventCosplayInfoAPI.CosplayItemInfo> cosplay_data)
        {
            // cosplay_data must list items in banner order and hold at least as many entries as
            // item_list_, because both are read with the same index; entries past the banner count
            // are ignored.
            EventCosplayInfoAPI.CosplayItemInfo info = null;
            SpecialEventCosplayListItem target = null;
            for (int i = 0; i < item_list_.Count; i++)
            {
                info = cosplay_data[i];
                if (GameSystem.degree_list_data.GetDegreeData(info.degreeId) != null)
                {
                    target = item_list_[i];
                    target.ShowComplete(this);
                }
            }
        }
    }
}
