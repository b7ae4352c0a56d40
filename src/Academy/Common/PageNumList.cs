/*
 * Shows one icon per page plus left and right arrows that sway in a ping-pong tween. Initialize
 * spawns icons from the scene pool, caches the arrow UISprites and starts the tween, so methods
 * that touch arrow sprites need Initialize first. SetPageNum lights the current icon. While
 * arrow_active_ is true, it also shows or hides each arrow by alpha and collider, depending on the
 * page and whether paging loops. ResetPageCount hands the icons back to the pool.
 */
using UnityEngine;

using System.Collections.Generic;

using Academy.UI;

namespace Academy.Common
{
    // PageNumList
    // -------------------------------------------
    // 【】classification【】
    // 公開クラス
    // 【】overview【】
    // スプライトの管理を行っているクラス
    // 【】detailed description【】
    // スプライトを管理して現在位置などがわかる
    //
    public class PageNumList : MonoBehaviour
    {
        private const string off_sprite_name_ = "page_off";
        private const string on_sprite_name_ = "page_on";

        #region extension
        public GameObject left_arrow { get { return left_arrow_; } }
        public GameObject right_arrow { get { return right_arrow_; } }
        public int active_page { get { return active_page_; } }
        public int page_count { get { return page_count_; } }
        #endregion

        [SerializeField]
        Transform icon_obj_ = null;
        /// <summary>
        /// Distance in local x the arrows travel in the tween; the left arrow moves right and the
        /// right arrow moves left.
        /// </summary>
        [SerializeField]
        float arrow_move_pos_ = 8f;
        [SerializeField]
        GameObject left_arrow_ = null, right_arrow_ = null;
        [SerializeField]
        Transform icon_parent_ = null;

        [SerializeField]
        ButtonTemplate left_arrow_button_ = null, right_arrow_button_ = null;
        [SerializeField]
        BoxCollider left_collider_ = null, right_collider_ = null;
        [SerializeField]
        UIGrid grid_ = null;
        [SerializeField]
        AnimationCurve arrow_curve_ = null;
        /// <summary>
        /// Icons in creation order, so index i stands for page i.
        /// </summary>
        List<UISprite> icon_sprite_ = new List<UISprite>();

        int page_count_ = 0;
        int active_page_ = 0;

        UISprite left_arrow_sprite_ = null;
        UISprite right_arrow_sprite_ = null;
        TweenPosition left_pos_tween_ = null;
        TweenPosition right_pos_tween_ = null;

        /// <summary>
        /// Set by SetArrowViewActive; while false, SetPageNum leaves the arrows as they are.
        /// </summary>
        bool arrow_active_ = true;

        Vector3 left_pos_base_ = Vector3.zero;
        Vector3 right_pos_base_ = Vector3.zero;

        void Awake()
        {
            // Captures the arrows' positions before any tween moves them; ArrowAnimation tweens
            // from these.
            SetAnimeBasePosition();
        }

        public void Initialize(int page_count)
        {
            // Spawns only from the current page_count_ upward, so going from 3 to 5 adds two
            // icons; a smaller count adds nothing and keeps the existing icons while page_count_
            // takes the new value.
            for (int i = page_count_; i < page_count; ++i)
            {
                UnityEngine.Transform num = GameSystem.scene_controller.PoolObjectCreate(icon_obj_);
                num.parent = icon_parent_;
                num.localPosition = Vector3.zero;
                num.localScale = Vector3.one;

                UISprite sp = num.GetComponent<UISprite>();
                icon_sprite_.Add(sp);
            }
            page_count_ = page_count;

            grid_.Reposition();
            left_arrow_sprite_ = left_arrow_.GetComponent<UISprite>();
            right_arrow_sprite_ = right_arrow_.GetComponent<UISprite>();

            ArrowAnimation();
        }
        public void ResetPageCount()
        {
            for (int i = 0; i < icon_sprite_.Count; ++i)
            {
                // Without a scene controller the icons are neither returned nor moved, yet the
                // list is still cleared below.
                if (GameSystem.scene_controller != null)
                {
                    GameSystem.scene_controller.PoolDespown(icon_sprite_[i].transform);
                    // Moved out of icon_parent_ to sit under this object.
                    icon_sprite_[i].transform.parent = gameObject.transform;
                }
            }
            page_count_ = 0;
            icon_sprite_.Clear();
        }

        public void SetPageNum(int page, bool is_loop = false)
        {
            // Stored as given even when outside the icon range.
            active_page_ = page;
            PageIconActiveSet(active_page_, is_loop);
        }

        public void SetArrowDelegate(ButtonTemplate.DelegateFlag left_delegate, ButtonTemplate.DelegateFlag right_delegate)
        {
            left_arrow_button_.SetDelegate(left_delegate);
            right_arrow_button_.SetDelegate(right_delegate);
        }

        public void SetArrowColliderActive(bool active)
        {
            left_collider_.enabled = active;
            right_collider_.enabled = active;
            // 有効化時はレイヤー切り替えが効かないので
            if (active == true)
            {
                left_arrow_button_.ResetLayer();
                right_arrow_button_.ResetLayer();
            }
            else
            {
                // Disabling uses NextLayer, while ArrorButtonLayer(false) uses OutLayer.
                left_arrow_button_.NextLayer();
                right_arrow_button_.NextLayer();
            }
        }
        public void SetArrowViewActive(bool active)
        {
            if (active)
            {
                left_arrow_sprite_.alpha = 1;
                right_arrow_sprite_.alpha = 1;
                left_collider_.enabled = true;
                right_collider_.enabled = true;
            }
            else
            {
                left_arrow_sprite_.alpha = 0;
                right_arrow_sprite_.alpha = 0;
                left_collider_.enabled = false;
                right_collider_.enabled = false;
            }
            // Later SetPageNum calls read this flag.
            arrow_active_ = active;
        }

        public void IconSpriteSet(int depth)
        {
            for (int i = 0; i < icon_sprite_.Count; ++i)
            {
                icon_sprite_[i].depth = depth;
            }
            // Arrow sprites are cached by Initialize, so this needs Initialize first.
            left_arrow_sprite_.depth = depth;
            right_arrow_sprite_.depth = depth;
        }

        public void SetPageCountSpriteActive(bool active)
        {
            for (int i = 0; i < icon_sprite_.Count; ++i)
            {
                icon_sprite_[i].gameObject.SetActive(active);
            }
        }

        public void SetAnimeBasePosition()
        {
            left_pos_base_ = left_arrow_.transform.localPosition;
            right_pos_base_ = right_arrow_.transform.localPosition;
        }

        public void ArrorButtonLayer(bool layer_set)
        {
            // true restores through ResetLayer, false moves out through OutLayer; colliders are
            // not touched.
            if (layer_set == true)
            {
                left_arrow_button_.ResetLayer();
                right_arrow_button_.ResetLayer();
            }
            else
            {
                left_arrow_button_.OutLayer();
                right_arrow_button_.OutLayer();
            }
        }

        #region Private

        #region PageIcon
        void PageIconActiveSet(int active_page, bool is_loop = false)
        {
            // Every icon is turned off first, so at most one ends up on.
            foreach (UISprite sprite in icon_sprite_)
            {
                sprite.spriteName = off_sprite_name_;
            }
            if (icon_sprite_ != null &&
                active_page >= 0 && active_page < icon_sprite_.Count)
            {
                icon_sprite_[active_page].spriteName = on_sprite_name_;
            }
            if (arrow_active_ == true)
            {
                if (is_loop == true)
                {
                    // In loop mode both arrows show unless there is only one page.
                    if (page_count_ == 1)
                    {
                        left_collider_.enabled = false;
                        left_arrow_sprite_.alpha = 0;
                        right_collider_.enabled = false;
                        right_arrow_sprite_.alpha = 0;
                    }
                    else
                    {
                        right_collider_.enabled = true;
                        right_arrow_sprite_.alpha = 1;
                        left_collider_.enabled = true;
                        left_arrow_sprite_.alpha = 1;
                    }
                }
                else
                {
                    // Without looping each end hides its arrow: with three pages, page 2 hides the
                    // right one, page 0 the left one, and page 1 shows both; a single page hides
                    // both.
                    if (active_page == (page_count_ - 1))
                    {
                        right_collider_.enabled = false;
                        right_arrow_sprite_.alpha = 0;
                    }
                    else
                    {
                        right_collider_.enabled = true;
                        right_arrow_sprite_.alpha = 1;
                    }

                    if (active_page == 0)
                    {
                        left_collider_.enabled = false;
                        left_arrow_sprite_.alpha = 0;
                    }
                    else
                    {
                        left_collider_.enabled = true;
                        left_arrow_sprite_.alpha = 1;
                    }

                }
            }
        }

        #endregion

        void OnDestroy()
        {
            // Drops the delegates given through SetArrowDelegate when this object is destroyed.
            left_arrow_button_.DelegateClear();
            right_arrow_button_.DelegateClear();
        }

        #region Animation

        void ArrowAnimation()
        {
            // Zero counts as not captured yet, so an arrow at exactly the local origin is captured
            // again.
            if (left_pos_base_ == Vector3.zero || right_pos_base_ == Vector3.zero)
            {
                SetAnimeBasePosition();
            }
            // Each tween lasts 0.5 seconds and plays from and to back and forth, shaped by
            // arrow_curve_.
            left_pos_tween_ = UITweener.Begin<TweenPosition>(left_arrow_, 0.5f);
            left_pos_tween_.from = new Vector3(left_pos_base_.x, left_pos_base_.y, left_pos_base_.z);
            left_pos_tween_.to = new Vector3(left_pos_base_.x + arrow_move_pos_, left_pos_base_.y, left_pos_base_.z);
            left_pos_tween_.style = UITweener.Style.PingPong;
            left_pos_tween_.animationCurve = arrow_curve_;

            right_pos_tween_ = UITweener.Begin<TweenPosition>(right_arrow_, 0.5f);
            right_pos_tween_.from = new Vector3(right_pos_base_.x, right_pos_base_.y, right_pos_base_.z);
            right_pos_tween_.to = new Vector3(right_pos_base_.x - arrow_move_pos_, right_pos_base_.y, right_pos_base_.z);
            right_pos_tween_.style = UITweener.Style.PingPong;
            right_pos_tween_.animationCurve = arrow_curve_;
        }

        #endregion Animation

        #endregion 

    }
}
