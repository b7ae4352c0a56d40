using System;

namespace Academy.GameData
{
    /// <summary>
    /// One amethyst product of the shop.
    /// </summary>
    [Serializable]
    public class ShopAmethystBuyData
    {
        public string   product_name;           // ストアの商品ID
        public string   title;                  // 商品名
        public int      amethyst_num;           // アメジストの数
        public int      bonus_amethyst_num;     // おまけの数
        public int      buy_money;              // 値段
        public string   price;                  // 値段（表示用）
        public string   currencyCode;           // 通貨
        public bool     active;                 // ストアで買えるか
    }
}
