using System.Collections.Generic;

namespace Academy
{
	/// <summary>
	/// ゲーム設定データ
	/// </summary>
	public class GameConfigData
	{
		public string user_id;
		public string uuid;
		public string resourceCode	= null;	// リソース認識キー
		public long resVer;
		public string pushObjectId;
		public string friend_code;		//フレンドコード
		public int battle_old_deckNo;     //現在選択しているデッキ番号
		/// <summary>
		/// The list is created with the object, so a fresh instance starts with an empty list
		/// rather than null.
		/// </summary>
		public List<PurchaseParameter> purchase_trans_list = new List<PurchaseParameter>();
		/// <summary>
		/// 課金情報
		/// </summary>
		public class PurchaseParameter
		{
			/// <summary>
			/// プロダクトID
			/// </summary>
			public string product_id;
			/// <summary>
			/// 購入処理識別ID
			/// </summary>
			public string bridge_trans_id;
			/// <summary>
			/// 購入情報
			/// </summary>
			public GooglePurchase purchase = null;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GameConfigData()
		{
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		public void Reset()
		{
			// battle_old_deckNo and purchase_trans_list are left unchanged here.
			user_id	= null;
			uuid	= null;
			resourceCode = null;
			resVer	= 0;
			pushObjectId = null;
			friend_code	= null;
		}
	}
}
