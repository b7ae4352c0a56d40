namespace Academy.CharacterAvatar{
    /// <summary>
    /// 装備カテゴリー
    /// メイン装備取得時はこの列挙で指定する
    /// </summary>
    public enum AvatarCategory{
        /// <summary>
        /// The first twelve members match EquipCategory by name and value, body to accessory.
        /// </summary>
        body,	//body
        head,	//頭
        hair,	//髪
        face,	//顔
        eye,	//目
        cloth,	//制服
        cloak,	//ケープ
        muffler,//マフラー
        Shoes,	//靴
        hat,	//帽子
        cane,	//杖
        accessory,	//アクセサリー
        Mascot,		//ペット
        /// <summary>
        /// max counts the members above it, so it fits as an array length; here it is 13.
        /// </summary>
        max,		//格納最大数
    }

    /// <summary>
    /// 装備カテゴリー
    /// サブ装備取得時はこの列挙で指定する
    /// </summary>
    public enum EquipCategory {
		body,					//body
		head,					//頭
		hair,					//髪
		face,					//顔
		eye,					//目
		cloth,					//制服
		cloak,					//ケープ
		muffler,				//マフラー
		Shoes,					//靴
		hat,					//帽子
		cane,					//杖
		accessory,				//アクセサリー
		/// <summary>
		/// Mascot splits into right and left slots here, so values from this point differ from
		/// AvatarCategory and cannot be cast across.
		/// </summary>
		MascotR,					//ペット右
		MascotL,					//ペット左
		Item,					//クリプロアイテム
		MascotRU,					//ペット右水泳
		MascotLU,					//ペット左水泳
        GrimoireKey,            //グリモワールの持つキー
		accessory_eye, //アクセサリー目
		accessory_hair,//アクセサリー髪
		max,		//格納最大数
	}

	/// <summary>
	/// 属性の色 (the colour of an item's skill)
	/// </summary>
	public enum AttributeColor {
		Yellow,
		Red,
		Green,
		Blue,
		Purple,
	}

	/// <summary>
	/// ショップの商品ID (itemId of the shop's items)
	/// </summary>
	public enum shop_product_id {
		grimoire_key = 7,
	}

	/// <summary>
	/// 装備データロード状態
	/// </summary>
	public enum LoadingState{
		NotLoad,	//未ロード
		NowLoading,	//ロード中
		LoadComplete,	//ロード完了
	}
}
