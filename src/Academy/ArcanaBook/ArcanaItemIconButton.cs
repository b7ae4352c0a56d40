/*
 * Extends the garment icon with a slot-name sprite, a flashing frame, a count badge, an empty-slot
 * label and a decision button. Each icon setup first resets these extras through the SetupIconBase
 * override. SetupIcon then fills in the slot name from the garment's kubun and category. A click
 * reaches the callback from SetOnDecision with the button's return_flag and the stored rank. The
 * button's delegate is wired in Start, and SetActiveButton registers or removes the button with
 * the global button controller.
 */
using System;
using Academy.Arcana;
using Academy.UI;
using UnityEngine;

namespace Academy.ArcanaBook
{
    public class ArcanaItemIconButton : ArcanaItemIcon
    {
        #region Type define

        /// <summary>
        /// kubun 2 with category index 2 gives "arcana_ename02_02".
        /// </summary>
        private const string LabelSpriteNameFmt = "arcana_ename{0:00}_{1:00}";  //!< スロットネームの文言の再設定

        /// <summary>
        /// The first argument receives the button's return_flag, which SetSlotName sets to category
        /// - 1.
        /// </summary>
        public delegate void OnDelegate(int major_arcana_id, int item_rank);   //!< 決定ボタン押下時のデリゲート

        #endregion

        #region Inspector variable

        [Header("【共通】アイテムスロットネーム"), SerializeField] private UISprite item_label_sprite_; //!< スロット名文言スプライト
        [Header("【共通】アイテムフラッシュ"), SerializeField] private UISprite item_flash_sprite_; //!< スロットフラッシュ表示用スプライト
        [Header("【共通】アイテムベース背景"), SerializeField] private UISprite item_back_sprite_; //!< おしゃれアイテムベース背景スプライト
        [Header("【共通】アイテム所持数テキスト"), SerializeField] private UILabel item_num_label_; //!< おしゃれアイテム所持数テキスト
        [Header("【共通】アイテムテキスト"), SerializeField] private UILabel item_empty_label_; //!< 空スロット用テキスト
        [Header("【共通】アイテムボタン"), SerializeField] private DecisionButton item_button_; //!< アイテム決定ボタン

        #endregion

        #region Non-inspector variable

        private TweenAlpha tween_flash_; //!< おしゃれアイテムフラッシュアイコンのフラッシュ効果を制御するTweenのインスタンス
        private OnDelegate callback_;    //!< 決定ボタン押下時に呼び出すデリゲート処理

        #endregion

        #region Const variable

        /// <summary>
        /// Used for the slot label of garments whose special field is 1. Others get white.
        /// </summary>
        private readonly Color SpecialColor = new Color(0.4f, 0.92156863f, 1);

        #endregion
        #region Public Method

        /// <summary>
        /// 一般的なおしゃれアイテム用のアイコンをセットアップする
        /// </summary>
        public override void SetupIcon(ArcanaGarment garment_data)
        {
            // The base setup resets the slot name to hidden, so it has to be set after that call.
            base.SetupIcon(garment_data);

            // スロット名称を更新
            SetSlotName(garment_data.kubun, garment_data.category);
        }

        /// <summary>
        /// おしゃれアイテムアイコンのフラッシュ効果をつけるか設定する
        /// ※効果を外すときは明示的に設定すること
        /// </summary>
        public void SetVisibleFlashFrame(bool visible)
        {
            if (visible)
            {
                // This is the reverse of the icon flash: the frame starts invisible and pings
                // between 0 and 1 over 0.8 s.
                item_flash_sprite_.alpha = 0.0f;
                if ( tween_flash_ != null )Destroy( tween_flash_ );
                tween_flash_ = item_flash_sprite_.gameObject.AddComponent<TweenAlpha>();
                tween_flash_.from = 0.0f;
                tween_flash_.to = 1.0f;
                tween_flash_.duration = 0.8f;
                tween_flash_.style = UITweener.Style.PingPong;
            }
            else
            {
                item_flash_sprite_.alpha = 0.0f;
                if ( tween_flash_ != null )Destroy( tween_flash_ );
                tween_flash_ = null;
            }
        }

        /// <summary>
        /// 空のアイテムスロットのテキストを設定する<br/>
        /// nullが渡された時は非表示とする
        /// </summary>
        public void SetEmptyText(string text)
        {
            // Both null and an empty string hide the label and clear its text.
            if (string.IsNullOrEmpty(text) == false)
            {
                item_empty_label_.gameObject.SetActive(true);
                item_empty_label_.text = text;
            }
            else
            {
                item_empty_label_.gameObject.SetActive(false);
                item_empty_label_.text = string.Empty;
            }
        }

        /// <summary>
        /// おしゃれアイテムベースのDepthを再設定する
        /// </summary>
        public override void SetDepth(int depth)
        {
            // For depth 10 the back is 10, the icon 11, the rank, slot label and empty text 12,
            // and the flash 13.
            base.SetDepth(depth+1);
            item_back_sprite_.depth = depth;
            item_label_sprite_.depth = depth+2;
            item_empty_label_.depth = depth+2;
            item_flash_sprite_.depth = depth+3;
        }

        /// <summary>
        /// アイテム決定ボタン押下時の処理を設定する
        /// </summary>
        public void SetOnDecision(OnDelegate callback)
        {
            callback_ = callback;
        }

        public void SetActiveButton( bool enabled )
        {
            if (enabled == true)
            {
                // Registration with the global controller goes together with enabling the button
                // and its collider below.
                GameSystem.button_controller.AddButtonList(item_button_);
            }
            else
            {
                GameSystem.button_controller.SimpleRemoveButtonList(item_button_);
            }

            item_button_.enabled = enabled;
            item_button_.collider.enabled = enabled;
        }

        /// <summary>
        /// おしゃれアイテムに表示されるスロットネームを変更する
        /// </summary>
        public void SetSlotName(int kubun, int category)
        {
            // スロットネームなどを更新
            if (kubun != 0)
            {
                // The category is shifted to 0-based, both in the sprite name and in the value
                // returned on click.
                item_label_sprite_.spriteName = string.Format(LabelSpriteNameFmt, kubun, category - 1);
                item_button_.return_flag = category - 1;
            }
            // kubun 0 hides the slot label and leaves the sprite name and return_flag untouched.
            item_label_sprite_.gameObject.SetActive(kubun != 0);
        }

        /// <summary>
        /// スロットネーム周りの色設定を再設定する
        /// </summary>
        public void SetupSlotNameSpecialColor()
        {
            // スロットネームなどを更新
            ArcanaGarment garment = GameSystem.arcana_garment.get(item_id_);
            // A garment that get can't find, including the invalid id -1, gets a white label.
            if (garment != null && garment.special == 1)
            {
                item_label_sprite_.color = SpecialColor;
            }
            else
            {
                item_label_sprite_.color = Color.white;
            }
        }

        /// <summary>
        /// 残り数値の表示を変更する<br/>
        /// -1の数値が渡されたら非表示にする
        /// </summary>
        public void SetBadgeNum(int quantity)
        {
            // 残り数値を更新
            if (quantity > -1)
            {
                // Any quantity of 0 or more shows the badge, using a format string from the text
                // bank. Negative values hide it.
                item_num_label_.transform.parent.gameObject.SetActive(true);
                var fmt = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_ITEM_NUMBER_FMT").text;
                item_num_label_.text = string.Format(fmt, quantity);
            }
            else
            {
                item_num_label_.transform.parent.gameObject.SetActive(false);
            }
        }
        #endregion

        #region Private Method

        /// <summary>
        /// アイコンのセットアップ時にスロット周りの表示を初期状態に戻す
        /// </summary>
        protected override void SetupIconBase(int item_id, int rank)
        {
            // The base stores item_id_ first. The special-colour lookup at the end of this method
            // depends on it.
            base.SetupIconBase(item_id, rank);
            SetVisibleFlashFrame(false);
            SetBadgeNum(-1);
            SetSlotName(0, 0);
            SetEmptyText(null);
            SetupSlotNameSpecialColor();
        }

        private void OnDecision(int category_index)
        {
            // Passes the clicked category index together with the rank stored on this icon.
            if ( callback_ != null )callback_(category_index, item_rank_);
        }

        #endregion

        #region Event Method

        void Start()
        {
            // Clicks are forwarded only after Start has run.
            item_button_.SetDelegate(OnDecision);
        }
        #endregion
    }
}
