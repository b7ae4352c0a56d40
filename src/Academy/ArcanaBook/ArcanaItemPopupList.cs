/*
 * Runs the item scroll list as a modal popup. Setup builds the list, puts the content panel one
 * depth above the main panel and raises a black backdrop one depth below it. Close removes that
 * backdrop again. The overloads all end in the two-argument Setup, which calls the base Setup
 * directly, so they don't recurse.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;

namespace Academy.ArcanaBook
{
    public class ArcanaItemPopupList : ArcanaItemScrollListBase<ArcanaItemShortUI>
    {
        #region Inspector variable
        [Header("【リストポップアップ】統計用説明テキスト"), SerializeField] private UILabel description_label_;
        [Header("【リストポップアップ】統計用タイトルテキスト"), SerializeField] private UILabel title_label_;
        [Header("【リストポップアップ】閉じるボタン"), SerializeField] private DecisionButton cancel_button_;
        [Header("【リストポップアップ】バックキー"), SerializeField] private AndroidBackKey android_back_key_;
        #endregion
        #region Public Method

        /// <summary>
        /// アルカナポップアップリストのセットアップ<br/>
        /// リストの項目数や項目設定は事前に設定されていることを前提とする
        /// </summary>
        public void Setup(List<int> item_id_list, ArcanaItemUIBase.ItemType item_type)
        {
            // This calls the base implementation directly, not the override below, so the calls
            // don't loop.
            base.Setup(item_id_list, item_type, true);

            // 指定されたDepthに合わせて使用するパネル用Depth変数を上書き
            content_panel_.depth = main_panel_.depth + 1;
            // The content panel takes the main panel's depth plus one and the same sorting order.
            // The black backdrop raised next goes at depth minus one.
            content_panel_.sortingOrder = main_panel_.sortingOrder;

            //この時点で黒背景出しとく。
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, (main_panel_.depth - 1), 0.7f, main_panel_.sortingOrder);
        }

        public void Setup(List<int> item_id_list, ArcanaItemUIBase.ItemType item_type, int panel_depth, int panel_order)
        {
            // Depth and order are set before Setup because Setup reads them for the content panel
            // and backdrop.
            main_panel_.depth = panel_depth;
            main_panel_.sortingOrder = panel_order;
            Setup(item_id_list, item_type);
        }

        public override void Setup(List<int> item_id_list, ArcanaItemUIBase.ItemType item_type, bool is_changelayer)
        {
            // is_changelayer is ignored. The popup always goes through the two-argument path.
            Setup(item_id_list, item_type);
        }

        public override void Close()
        {
            base.Close();
            // Removes the black backdrop raised in Setup.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
        }

        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
        }

        public void SetDescriptionText(string description)
        {
            description_label_.text = description;
        }
        public void SetTitleText(string title)
        {
            title_label_.text = title;
        }
        #endregion
        #region Private Method

        public void SetCancelDelegate(ButtonTemplate.DelegateFlag callback)
        {
            cancel_button_.SetDelegate(callback);
            // The Android back key sends OnClick to the cancel button, so it triggers the same
            // callback as a tap.
            android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
        }

        #endregion
    }
}
