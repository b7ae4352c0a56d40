/*
 * Shows a garment item icon together with a rank sprite, both built from format strings. SetupIcon
 * and SetupEmptyIcon both go through SetupIconBase, which stores the id and calls SetRank. The
 * icon sprite is shown only when the resulting rank is valid. SetVisibleFlashIcon adds or removes
 * a ping-pong TweenAlpha on the icon sprite, and SetDepth stacks the rank sprite one level above
 * the icon.
 */
using System;
using Academy.Arcana;
using Academy.UI;
using UnityEngine;

namespace Academy.ArcanaBook
{
    /// <summary>
    /// アルカナを継承した装備アイテム仕様のクラス<br/>
    /// アイテムの種類と番号を指定することでアイコンを自動で取得<br/>
    /// アイテムのランクを指定することでレアリティを自動で変更<br/>
    /// </summary>
    public class ArcanaItemIcon : MonoBehaviour
    {
        #region Type define

        protected const int InvalidItemId = -1; //!< 無効なアイテムIDとして扱う値
        protected const int InvalidRank = -1;   //!< 無効なランクとして扱う値

        private const string IconSpriteNameFmt = "arcana_garment_icn_{0}";    //!< アイテムアイコンテクスチャ名の形式
        /// <summary>
        /// A rank of 3 formats as "arcana_rankicn_03".
        /// </summary>
        private const string RankSpriteNameFmt = "arcana_rankicn_{0:00}";     //!< ランクアイコンテクスチャ名の形式

        #endregion

        #region Inspector variable

        [Header("【共通】アイテムアイコン"), SerializeField] protected UISprite item_icon_sprite_;  //!< おしゃれアイテムアイコン
        [Header("【共通】アイテムレアリティ"), SerializeField] protected UISprite item_rank_sprite_;   //!< おしゃれアイテムレアリティ
        
        #endregion

        #region Non-inspector variable

        /// <summary>
        /// Each call to SetVisibleFlashIcon replaces this tween or destroys it.
        /// </summary>
        protected TweenAlpha tween_icon_;   //!< フラッシュ効果を制御するTweenのインスタンス

        protected int item_id_ = InvalidItemId;     //!< 設定されているアイテムのID
        protected int item_rank_ = InvalidRank;     //!< 設定されているアイテムのランク

        #endregion

        #region Accessor

        public int item_id
        {
            get { return item_id_; }
        }

        public int item_rank
        {
            get { return item_rank_; }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// おしゃれアイテム用のアイコンをセットアップする
        /// </summary>
        public virtual void SetupIcon(ArcanaGarment garment_data)
        {
            // The 1-based rarity becomes a 0-based rank, so rarity 1 is rank 0. Rarity 0 becomes
            // -1 and is treated as empty.
            SetupIconBase(garment_data.id, garment_data.rarity - 1);
        }

        /// <summary>
        /// 空のおしゃれアイテム用のアイコンをセットアップする
        /// </summary>
        public void SetupEmptyIcon()
        {
            SetupIconBase(InvalidItemId, InvalidRank);
        }

        /// <summary>
        /// おしゃれアイテムのランクを再設定する
        /// </summary>
        public void SetRank(int rank)
        {
            item_rank_ = rank;
            // InvalidRank hides the rank sprite. Any other value, including out-of-table ranks, is
            // formatted into a sprite name.
            if ( rank != InvalidRank )
            {
                item_rank_sprite_.gameObject.SetActive(true);
                item_rank_sprite_.spriteName = string.Format(RankSpriteNameFmt, rank);
            }
            else
            {
                item_rank_sprite_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// おしゃれアイテムアイコンのフラッシュ効果をつけるか設定する
        /// ※効果を外すときは明示的に設定すること
        /// </summary>
        public void SetVisibleFlashIcon(bool visible)
        {
            if ( visible )
            {
                // The alpha is reset to 1 and any previous tween destroyed before a new one is
                // added, so only one tween fades the icon between 1 and 0 every 0.8 s.
                item_icon_sprite_.alpha = 1.0f;
                if (tween_icon_ != null) Destroy(tween_icon_);
                tween_icon_ = item_icon_sprite_.gameObject.AddComponent<TweenAlpha>();
                tween_icon_.from = 1.0f;
                tween_icon_.to = 0.0f;
                tween_icon_.duration = 0.8f;
                tween_icon_.style = UITweener.Style.PingPong;
            }
            else
            {
                // Turning the flash off also resets alpha to 1, so the icon doesn't stay
                // half-faded.
                item_icon_sprite_.alpha = 1.0f;
                if (tween_icon_ != null) Destroy(tween_icon_);
                tween_icon_ = null;
            }
        }

        /// <summary>
        /// おしゃれアイテムのベース（アイコンやレアリティ）のDepthを再設定する
        /// </summary>
        public virtual void SetDepth(int depth)
        {
            item_icon_sprite_.depth = depth;
            // The rank sprite draws one level above the icon.
            item_rank_sprite_.depth = depth + 1;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// おしゃれアイテムアイコンのセットアップタスク
        /// </summary>
        protected virtual void SetupIconBase(int item_id, int rank)
        {
            // アイテムIDを設定してランク調整とアイコン表示をアイテムのランク数値に合わせます
            item_id_ = item_id;
            // SetRank runs first because the check below reads the stored rank. The icon
            // visibility therefore depends on the rank, not on the item id.
            SetRank(rank);
            if (item_rank != InvalidRank)
            {
                item_icon_sprite_.gameObject.SetActive(true);
                // An id of 12 gives "arcana_garment_icn_12".
                item_icon_sprite_.spriteName = string.Format(IconSpriteNameFmt, item_id);
            }
            else
            {
                item_icon_sprite_.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Event Method

        void Start()
        {
        }
        #endregion
    }
}
