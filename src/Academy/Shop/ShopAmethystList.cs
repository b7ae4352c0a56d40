/*
 * Fills one row of the amethyst purchase list from a ShopAmethystBuyData. It sets the
 * total-amethyst label, an optional base-plus-bonus breakdown line, the product title and the
 * price. It also hands the buy button its flag and callback, and decides whether the student icon
 * shows. Label formats come from the "Shop" GameTextBank table, and CreateAmethystData needs every
 * serialized label, button and icon in param_obj_ to be assigned first.
 */
using UnityEngine;
using Academy.UI;

namespace Academy.Shop
{
	/// <summary>
	/// アメジスト購入リスト.
	/// </summary>
	public class ShopAmethystList : MonoBehaviour
	{
		private const string TextBankSceneName = "Shop";

		[System.Serializable]
	    private class ParameterObj
	    {
	        public UILabel product_name_label_;
	        public UILabel get_amethyst_total_label_;
	        public UILabel get_amethyst_label_;
	        public UILabel buy_money_label_;
	        public ButtonTemplate buy_button_;
			public GameObject studenticon_obj_;
	    }
		#region Serialized
		[SerializeField]
	    private ParameterObj param_obj_ = new ParameterObj();
		#endregion//Serialized

		#region public

	    public void CreateAmethystData(Academy.GameData.ShopAmethystBuyData data, ButtonTemplate.DelegateFlag button_method, int button_flag)
		{
            // For example, 100 base plus 20 bonus gives 120, and the "#,0" format adds group
            // separators, so 1200 prints as "1,200".
            int total_amethyst = data.amethyst_num + data.bonus_amethyst_num;
			//アメジスト数.
			param_obj_.get_amethyst_total_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_BUY_AMETHYST_01").text,
				total_amethyst.ToString("#,0"));

			// Despite its name, this holds the total label's local position; only y is changed
			// before it is written back.
			Vector3 scale = param_obj_.get_amethyst_total_label_.cachedTransform.localPosition;
            // A bonus of zero or less blanks the breakdown line and leaves the total label at y 0,
            // while a positive bonus raises it to y 14 above the breakdown.
            if (0 >= data.bonus_amethyst_num)
            {
                param_obj_.get_amethyst_label_.text = string.Empty;
				scale.y = 0.0f;
            }
            else
            {
                //アメジスト数.
                param_obj_.get_amethyst_label_.text = string.Format(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SHOP_BUY_AMETHYST_02").text,
                    data.amethyst_num.ToString("#,0"), data.bonus_amethyst_num.ToString("#,0"));

				scale.y = 14.0f;
            }
			param_obj_.get_amethyst_total_label_.cachedTransform.localPosition = scale;
			param_obj_.product_name_label_.text = data.title;
			param_obj_.buy_money_label_.text = string.Format("{0}", data.buy_money.ToString("#,0"));

			param_obj_.buy_button_.return_flag = button_flag;
			param_obj_.buy_button_.SetDelegate(button_method);

			// 1200 is the fallback threshold; the catch swallows any exception from the table
			// lookup or int.Parse and restores it.
			int start_price = 1200;
			try
			{
				start_price = int.Parse(GameTextBank.GameTextList.GetTable(TextBankSceneName, "SPSTUDENT_START").text);
			}
			catch
			{
				start_price = 1200;
			}
			// For example, with a threshold of 1200, a price of "1200" shows the icon and "980"
			// hides it; int.Parse on data.price is outside the try.
			param_obj_.studenticon_obj_.SetActive(start_price <= int.Parse(data.price));
		}
		#endregion//public
	}
}
