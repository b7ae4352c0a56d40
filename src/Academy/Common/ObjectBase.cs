/*
 * Base component for a UI object built from child UIPanels and ButtonTemplate buttons. Preparation
 * caches both arrays; ActiveAllButton, SetPanelDepth and Hide skip whichever array is still null,
 * so they do nothing before Preparation runs. Hide switches panels on or off, moves button layers,
 * and shifts the object 10 units in world y. It uses hide_status_ so that shift happens once per
 * change between hidden and shown. Close destroys the whole GameObject.
 */
using System.Collections.Generic;

using UnityEngine;
using Academy.UI;

//************************************************************
// namespace
//-----------------
namespace Academy.Common
{

    // ObjectBase
    // -------------------------------------------
    // 【】classification【】
    // 公開クラス
    // 【】overview【】
    // 会話を焼きこんだオブジェクトクラスは
    // このクラスから派生
    // 【】detailed description【】
    // 
    [AddComponentMenu("Common/ObjectBase")]
    [RequireComponent(typeof(UIPanel))]
    public class ObjectBase : MonoBehaviour
    {
        // enum HideStates
        // --------------------------
        // 【】classification【】
        // 列挙型
        // 【】overview【】
        // 表示の状態を示す列挙型
        // 【】detailed description【】
        // 
        public enum HideStates
        {
            Default = 0,
            Display,
            Hide,
        }

        // PushBackDelegate
        // --------------------------
        // 【】classification【】
        // デリゲート
        // 【】overview【】
        // 戻るボタンが押されたときに呼ばれるデリゲート
        // 【】detailed description【】
        // 
        public delegate void PushBackDelegate<T>(T data);

        // PushDelegate
        // --------------------------
        // 【】classification【】
        // デリゲート
        // 【】overview【】
        // ボタンが押された際のデリゲート
        // 【】detailed description【】
        // 追加されたデリゲートはアクティブ化されているものだけ処理される
        public delegate void PushDelegate();

        /// <summary>
        /// Last state passed to Hide; starts as Default, which counts as not hidden.
        /// </summary>
        protected HideStates hide_status_;

        
        protected UIPanel[] ui_panels_ = null;
        protected ButtonTemplate[] buttons_ = null;

        /// <summary>
        /// AllDelegateClear sets each entry to null but keeps the list's length.
        /// </summary>
        protected List<PushDelegate> delegates_ = new List<PushDelegate>();

        #region method
        public virtual void Preparation()
        {
            // Read once; children added later are missing from both arrays until Preparation runs
            // again.
            ui_panels_ = gameObject.GetComponentsInChildren<UIPanel>();
            buttons_ = gameObject.GetComponentsInChildren<ButtonTemplate>();
        }
        public virtual void Close()
        {
            Destroy(gameObject);
        }

        public virtual void ActiveAllButton(bool active)
        {
            if (buttons_ != null)
            {
                // true restores each button through ResetLayer, false moves it out through
                // OutLayer.
                if (active == true)
                {
                    for (int i = 0; i < buttons_.Length; ++i)
                        buttons_[i].ResetLayer();
                }
                else
                {
                    for (int i = 0; i < buttons_.Length; ++i)
                        buttons_[i].OutLayer();
                }
            }
        }

        public virtual void AllDelegateClear()
        {
            // Entries become null, and Count stays the same.
            for (int i = 0; i < delegates_.Count; ++i)
            {
                if (delegates_[i] != null)
                    delegates_[i] = null;
            }
        }

        /// <summary>
        /// Sets the depth of the panels, counting up from depth.
        /// </summary>
        public virtual void SetPanelDepth(int depth)
        {
            if (ui_panels_ == null)
                return;

            // Example: depth 5 with three panels gives 5, 6 and 7, in the order
            // GetComponentsInChildren returned them.
            for (int i = 0; i < ui_panels_.Length; ++i)
            {
                ui_panels_[i].depth = depth;
                ++depth;
            }
        }
        #endregion

        #region Event
        #region control
        /// <summary>
        /// Set panels / button active and inactive(Using not Active property)
        /// </summary>
        public virtual void Hide(HideStates hide_status)
        {
            // Default matches no case, so it only records the state without touching panels,
            // buttons or position.
            switch (hide_status)
            {
                case HideStates.Display:
                    if (ui_panels_ != null)
                    {
                        for (int i = 0; i < ui_panels_.Length; ++i)
                        {
                            ui_panels_[i].enabled = true;
                        }
                    }
                    if (buttons_ != null)
                    {
                        for (int i = 0; i < buttons_.Length; ++i)
                        {
                            buttons_[i].ResetLayer();
                        }
                    }
                    
                    // Moves down only when coming from Hide, undoing the 10-unit raise; Display
                    // after Display leaves the position alone.
                    if (this.hide_status_ == HideStates.Hide)
                    {
                        Vector3 pos = this.transform.position;
                        pos.y -= 10f;
                        this.transform.position = pos;
                    }
                    break;

                case HideStates.Hide:
                    if (ui_panels_ != null)
                    {
                        for (int i = 0; i < ui_panels_.Length; ++i)
                        {
                            ui_panels_[i].enabled = false;
                        }
                    }
                    if (buttons_ != null)
                    {
                        for (int i = 0; i < buttons_.Length; ++i)
                        {
                            buttons_[i].OutLayer();
                        }
                    }
                    
                    // Raises only on the first Hide, so hiding twice moves the object 10 units,
                    // not 20.
                    if (this.hide_status_ != HideStates.Hide)
                    {
                        Vector3 pos = this.transform.position;
                        pos.y += 10f;
                        this.transform.position = pos;
                    }
                    break;
            }
            // Recorded after the switch because both cases compare against the previous state.
            this.hide_status_ = hide_status;
        }
        #endregion control
        #endregion Event
    }
}
