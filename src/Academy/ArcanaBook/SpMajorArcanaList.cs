/*
 * Opens the special major arcana list through the shared base with temporary data, and keeps the
 * header back button unset and hidden until OnLoadComplete points it at OnBackButton and shows it.
 */
namespace Academy.ArcanaBook
{
    using Academy.Header;

    public class SpMajorArcanaList : MajorArcanaListBase
    {
        #region　アルカナ一覧初期準備系
        /// <summary>
        /// アルカナ一覧の有効化
        /// </summary>
        public void CardListActive()
        {
            CardListActive(ListSelect.SelectArcanaType.SpMajor, AppGameData.temporary.sp_major_arcana_list);
            // The back action stays null until loading finishes.
            GameSystem.header.SetBackButton(null, 0, 2);
            GameSystem.header.BackButtonAnimation(false, null);
            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.SpMajorArcana);
        }
        #endregion
        protected override void OnLoadComplete()
        {
            base.OnLoadComplete();
            GameSystem.header.SetBackButton(OnBackButton, 0, 2);
            GameSystem.header.BackButtonAnimation(true, null);
        }
    }
}
