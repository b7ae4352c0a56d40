/*
 * Major arcana list: opens with the regular major arcana data and, once every icon has loaded,
 * binds the header back button to OnBackButton.
 */
using API;
using Academy.Header;
using Academy.UI;
namespace Academy.ArcanaBook
{
	public class MajorArcanaList : MajorArcanaListBase
	{
		public void CardListActive()
		{
			CardListActive(ListSelect.SelectArcanaType.Major, AppGameData.temporary.major_arcana_list);
			GameSystem.header.BackButtonAnimation(false);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.MajorArcana);
		}

		protected override void OnLoadComplete()
		{
			base.OnLoadComplete();
			GameSystem.header.SetBackButton(OnBackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true);
		}
	}
}
