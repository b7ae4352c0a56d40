/*
 * Builds a row of page markers under a UIGrid and shows one as current with the "page_on" sprite,
 * the others with "page_off". start creates the markers and then calls active. now_page_ stays -1
 * until markers exist, and active ignores calls while it is -1. destroy removes the markers and
 * resets that state.
 */
using UnityEngine;

using Academy;

namespace Academy.Common
{
    public class PageAncher: MonoBehaviour
    {
        #region exposing variables
        [SerializeField]Transform prefab_pageancher_;
        [SerializeField] UIGrid grid_;
        [SerializeField] UIPanel panel_;
        #endregion

        System.Collections.Generic.List<Transform> anchers_ = new System.Collections.Generic.List<Transform>();
        int now_page_ = -1;

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void init()
        {
            now_page_ = -1;
            anchers_.Clear();
        }

        /// <summary>
        /// 巻き物管理開始
        /// </summary>
        public void start(int num, int now_page, int depth = -1, int sortOrder = -1)
        {
            if (depth < 0) depth = panel_.depth; if (sortOrder < 0) sortOrder = panel_.sortingOrder; // unset: keep the panel's own depth/order
            // init only forgets earlier markers; destroy is what removes them from the grid.
            init();

            // ページ数が０の物は生成しない
            if (num == 0)
            {
                // Returns with now_page_ still -1, so later active calls do nothing.
                return;
            }

            this.panel_.depth = depth;
            this.panel_.sortingOrder = sortOrder;

            // 巻き物生成
            for (int i = 0; i <= num; ++i)
            {
                // The loop runs num + 1 times, so num 3 makes four markers.
                Transform obj = Object.Instantiate(this.prefab_pageancher_);
                this.grid_.AddChild(obj);
                obj.transform.localScale = Vector3.one;
                UISprite sp = obj.GetComponent<UISprite>();
                sp.depth = depth + 1;
                anchers_.Add(obj);
            }
            this.grid_.Reposition();
            this.grid_.enabled = true;

            // 現在まき物決定
            now_page_ = 0;
            // now_page_ was set to 0 just before, so this call passes the check in active.
            active(now_page);
        }

        /// <summary>
        /// ページをアクティブに
        /// </summary>
        public void active(int page)
        {
            // 初期化チェック
            if (now_page_ == -1)
            {
                return;
            }

            now_page_ = page;
            for (int i = 0; i < anchers_.Count; ++i)
            {
                UISprite sp = anchers_[i].GetComponent<UISprite>();
                // A page outside 0 to Count-1 leaves every marker off.
                if (page == i)
                {
                    sp.spriteName = "page_on";
                }
                else
                {
                    sp.spriteName = "page_off";
                }
            }
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void destroy()
        {
            for (int i = 0; i < anchers_.Count; ++i)
            {
                grid_.RemoveChild(anchers_[i]);
                anchers_[i].SetParent(null);
                anchers_[i].gameObject.SetActive(false);
                GameObject.Destroy(anchers_[i].gameObject);
            }
            init();
        }
    }
}
