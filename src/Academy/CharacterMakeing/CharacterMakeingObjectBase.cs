/*
 * Base for every character-making panel. Preparation stores the controller and caches the child
 * UIPanels and DecisionButtons. Hide, SetPanelDepth and ActiveAllButton act on those caches, and
 * Close releases them. Hide also moves the object vertically so that hidden panels sit 10 units
 * above their shown position.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.UI;

namespace Academy.CharacterMakeing
{
    [RequireComponent(typeof(UIPanel))]
    [AddComponentMenu("CharacterMakeing/CharacterMakeingObjectBase")]
    public class CharacterMakeingObjectBase : MonoBehaviour
    {
        /// <summary>
        /// Set by Preparation and nulled by Close, so subclasses can use it only between those two
        /// calls.
        /// </summary>
        protected CharacterMakeingController contrller_ = null;
        protected UIPanel[] ui_panels_ = null;
        protected ButtonTemplate[] buttons_ = null;
        /// <summary>
        /// Last state passed to Hide. Hide reads it to decide whether the vertical offset still has
        /// to be applied or removed.
        /// </summary>
        protected HideStates hide_status_ = HideStates.Default;

        public CharacterMakeingController contrller { get { return contrller_; } }
        protected List<PushDelegate> delegates_ = new List<PushDelegate>();

        /// <summary>
        /// キャラメイクシーンから各コンポーネントにインスタンスを渡す
        /// </summary>
        /// <param name="in_controller"></param>
        public virtual void Preparation(CharacterMakeingController in_controller)
        {
            contrller_ = in_controller;
            // Only active UIPanels are collected, including the one RequireComponent puts on this
            // object. Buttons are collected even when inactive.
            ui_panels_ = gameObject.GetComponentsInChildren<UIPanel>();
            buttons_ = gameObject.GetComponentsInChildren<DecisionButton>(true);
        }

        /// <summary>
        /// 新規にキャラクターメイクシーンに遷移した場合に破棄をする為デリゲートを解除する
        /// </summary>
        public virtual void Close()
        {
            if (ui_panels_ != null)
            {
                // Panels only lose their array entries. Buttons also have their delegates cleared
                // before being dropped.
                for (var i = 0; i < ui_panels_.Length; i++)
                {
                    ui_panels_[i] = null;
                }
            }
            if (buttons_ != null)
            {
                for (var i = 0; i < buttons_.Length; i++)
                {
                    buttons_[i].DelegateClear();
                    buttons_[i] = null;
                }
            }
            contrller_ = null;
        }

        /// <summary>
        /// 全てのボタンを有効無効な状態に切り替える
        /// </summary>
        /// <param name="active"></param>
        public virtual void ActiveAllButton(bool active)
        {
            if (buttons_ == null)
                return;
            // Both branches leave the delegates alone and only move each button's layer.
            if (active)
            {
                for (var i = 0; i < buttons_.Length; i++)
                {
                    buttons_[i].BackLayer();
                }
            }
            else
            {
                for (var i = 0; i < buttons_.Length; i++)
                {
                    buttons_[i].NextLayer();
                }
            }
        }

        /// <summary>
        /// 作成した全てのボタンのデリゲートを解除
        /// </summary>
        public virtual void AllDelegateClear()
        {
            // Nulls each entry in place, so the list keeps its length.
            for (var i = 0; i < delegates_.Count; i++)
            {
                if (delegates_[i] != null)
                {
                    delegates_[i] = null;
                }
            }
        }

        /// <summary>
        /// UIpanel　の　Depth　の設定
        /// </summary>
        /// <param name="depth"></param>
        public virtual void SetPanelDepth(int depth)
        {
            if (ui_panels_ == null)
                return;
            // Depth rises by one per panel. Starting at 3 with three panels gives depths 3, 4 and
            // 5.
            for (var i = 0; i < ui_panels_.Length; i++)
            {
                ui_panels_[i].depth = depth;
                ++depth;
            }
        }


        /// <summary>
        /// Component及び自分が持っているButtonTemplate;の処理
        /// </summary>
        /// <param name="hide_status">表示状態</param>
        public virtual void Hide(HideStates hide_status)
        {
            switch (hide_status)
            {
                case HideStates.Display:
                case HideStates.MoveDisplay:
                    {
                        if (ui_panels_ != null)
                        {
                            for (var i = 0; i < ui_panels_.Length; i++)
                            {
                                ui_panels_[i].enabled = true;
                            }
                        }
                        if (buttons_ != null)
                        {
                            for (var i = 0; i < buttons_.Length; i++)
                            {
                                buttons_[i].ResetLayer();
                            }
                        }

                        // Showing from Hide lowers the object by 10, undoing the raise applied
                        // when it was hidden.
                        if (hide_status_ == HideStates.Hide)
                        {
                            Vector3 pos = this.transform.position;
                            pos.y -= 10;
                            this.transform.position = pos;
                        }
                    }
                    break;
                case HideStates.Hide:
                    {
                        if (ui_panels_ != null)
                        {
                            for (var i = 0; i < ui_panels_.Length; i++)
                            {
                                ui_panels_[i].enabled = false;
                            }
                        }
                        if (buttons_ != null)
                        {
                            for (var i = 0; i < buttons_.Length; i++)
                            {
                                buttons_[i].OutLayer();
                            }
                        }

                        // Raises by 10 only on the first Hide in a row. For example, y 0 goes to
                        // 10, a second Hide keeps 10, and Display returns it to 0.
                        if (hide_status_ != HideStates.Hide)
                        {
                            Vector3 pos = this.transform.position;
                            pos.y += 10;
                            this.transform.position = pos;
                        }
                    }
                    break;
                // Disables the buttons but leaves the panels as they are. Coming from Hide, it
                // still lowers the object back to its shown position.
                case HideStates.MoveHide:
                    {
                        if (buttons_ != null)
                        {
                            for (var i = 0; i < buttons_.Length; i++)
                            {
                                buttons_[i].OutLayer();
                            }
                        }

                        if (hide_status_ == HideStates.Hide)
                        {
                            Vector3 pos = this.transform.position;
                            pos.y -= 10;
                            this.transform.position = pos;
                        }
                    }
                    break;
            }
            // Recorded last, so the offset checks above compare against the previous state.
            hide_status_ = hide_status;
        }


        public delegate void PushDelegate();
        public delegate void PushMakeingType(int in_type);
        public delegate void PushBackDelegate<T>(T data);

        /// <summary>
        /// Default is the state before any Hide call and counts as shown for the offset logic.
        /// </summary>
        public enum HideStates
        {
            Default = 0,
            Display,
            Hide,
            MoveDisplay,
            MoveHide,
        }
    }
}
