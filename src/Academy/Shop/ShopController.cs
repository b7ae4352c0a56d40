/*
 * Runs the shop scene. Initialize spawns a pooled ShopManager, nests this controller under it,
 * starts the shop BGM, sets the header title, hands itself to the manager and starts Google Play
 * billing. The controller then holds the state that ShopManager and other shop code read through
 * its properties: the item list from the server, the per-category NEW flags derived from it, the
 * amethyst packs and the store SKUs. Assigning shop_list_api_data is what refreshes the NEW flags.
 * OnDisable returns the spawned objects to the pool, and OnDestroy drops the references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using API;
using LitJson;
using Academy.UI;
using Academy.GameData;
using PathologicalGames;
using AppPurchase;
using Academy.Header;
using GameTextBank;
using Academy.Common;
using CRI;

namespace Academy.Shop
{
	//***************************************************
	/// <summary>
	/// ショップ
	/// </summary>
	//***************************************************
	public class ShopController : SceneControllerBase
	{
		/// <summary>
		/// The explicit values start at 1, so default(ShopBuyCategory), which is 0, matches no
		/// member.
		/// </summary>
		public enum ShopBuyCategory
		{
			kEquip = 1,
			kSkill = 2,
			kItem  = 3,
		}
	
		#region Serialize

		/// <summary>
		/// This transform is both the source for the prefab pool and the object that Initialize
		/// spawns to get the ShopManager.
		/// </summary>
		[SerializeField]
		private Transform manager_trans_;

		[SerializeField]
		private List<BinderFile> binders_;

		/// <summary>
		/// Each entry pairs a texture tag with the binder that shows it; LoadBinder turns the tag
		/// into a file name through TextureList.
		/// </summary>
		[Serializable]
		private struct BinderFile
		{
			public string   		tag_;
			public SetBinderTexture binder_;
		}

		[SerializeField]
		public AndroidBackKey		android_back_key_;

		[SerializeField]
		public DecisionButton		android_back_button_;

		[SerializeField]
		private ShopState shop_statemachine_;
		#endregion // Serialize


		#region Field
		
		/// <summary>
		/// Filled by GetApiBuyAmethystData with one entry per store product, in the order the
		/// server returns them. GetBuyAmethystData returns this same list.
		/// </summary>
		private List<ShopAmethystBuyData> amethyst_buy_data_list_ = new List<ShopAmethystBuyData>();
		
		private ShopManager shop_manager_;
		private Texture2D texture_shop = null;

		// NEW表記するか
		private bool is_new_skill_        = false; // スキル
		/// <summary>
		/// Only EquipNewCheck sets these flags. The per-slot equip flags come from two digits of
		/// each equipId, not from a category field.
		/// </summary>
		private bool is_new_equip_        = false; // 装備品
		private bool is_new_hair_         = false; // 髪型
		private bool is_new_cane_         = false; // 杖
		private bool is_new_cloak_        = false; // マント
		private bool is_new_cloth_        = false; // 制服
		private bool is_new_shose_        = false; // 靴
		private bool is_new_accessory_    = false; // アクセサリ
		private bool is_new_accessory_eye_= false; // アクセサリ-目
		private bool is_new_accessory_hair_= false; // アクセサリ-髪
		private bool is_new_mascot_upper_ = false; // マスコットアクセサリ（上部）
		private bool is_new_mascot_lower_ = false; // マスコットアクセサリ（下部）
		/// <summary>
		/// Starts as an empty instance rather than null, so EquipNewCheck can run before the first
		/// assignment.
		/// </summary>
		private ShopGetItemList shop_list_api_data_ = new ShopGetItemList();
		private List<BannerInfoData.OpenInfoData> banner_info_data_list_ = new List<BannerInfoData.OpenInfoData>();

		private string webview_url_ = string.Empty;

		#endregion

		#region Property
		public ShopManager shop_manager { get { return shop_manager_; } }
		public bool is_new_skill { get { return is_new_skill_; } }
		public bool is_new_equip { get { return is_new_equip_; } }
		public bool is_new_hair  { get { return is_new_hair_; } }
		public bool is_new_cane  { get { return is_new_cane_; } }
		public bool is_new_cloak { get { return is_new_cloak_; } }
		public bool is_new_cloth { get { return is_new_cloth_; } }
		public bool is_new_shose { get { return is_new_shose_; } }
		public bool is_new_accessory { get { return is_new_accessory_; } }
		public bool is_new_accessory_eye { get { return is_new_accessory_eye_; } }
		public bool is_new_accessory_hair { get { return is_new_accessory_hair_; } }
		public bool is_new_mascot_upper { get { return is_new_mascot_upper_; } }
		public bool is_new_mascot_lower { get { return is_new_mascot_lower_; } }
		public string webview_url {
			get { return webview_url_; }
			set { webview_url_ = value; }
		}

		public List<API.BannerInfoData.OpenInfoData> banner_info_data_list {
			get { return banner_info_data_list_; }
			set { banner_info_data_list_ = value; }
		}

		public ShopState shop_statemachine
		{
			get { return shop_statemachine_; }
		}
		
		// Googleプレイストアから取得した商品情報
		private List<GoogleSkuInfo> product_list = new List<GoogleSkuInfo>();
		/// <summary>
		/// Holds the SKUs that RequestProductCallback appends; nothing in this class clears the
		/// list.
		/// </summary>
		public List<GoogleSkuInfo> google_purchase_list
		{
			get { return product_list; }
		}

		/// <summary>
		/// The setter reruns EquipNewCheck, so the NEW flags follow a newly assigned list. Changing
		/// the current list in place does not refresh them.
		/// </summary>
		public ShopGetItemList shop_list_api_data {
			get { return shop_list_api_data_; }
			set {
				shop_list_api_data_ = value;
				
				// 装備のNEWチェック
				EquipNewCheck();
			}
		}

		#endregion

		//=========================================================================================

		#region Method

		/// <summary>
		/// 各装備のNEWチェック
		/// </summary>
		public void EquipNewCheck()
		{
			// スキル
			if (null == shop_list_api_data_)
			{
				// On null data the method returns before any reset, so every flag keeps its
				// previous value.
				return;
			}
			if (null != shop_list_api_data_.skill)
			{
				// True if at least one skill has a nonzero newFlag. An empty list gives false.
				is_new_skill_ = shop_list_api_data_.skill.Any(a => { return 0 != a.newFlag; });
			}
			else
			{
				is_new_skill_ = false;
			}
			// 各装備
			is_new_cane_     = false;
			is_new_cloak_    = false;
			is_new_cloth_    = false;
			is_new_shose_    = false;
			is_new_accessory_     = false;
			is_new_accessory_eye_ = false;
			is_new_accessory_hair_ = false;
			is_new_mascot_upper_ = false;
			is_new_mascot_lower_ = false;
			// The slot flags are cleared first because the loop below only ORs them on.
			if (null != shop_list_api_data_.equip)
			{
				foreach (var e in shop_list_api_data_.equip)
				{
					if (null == e)
					{
						continue;
					}
					// Ids shorter than eight digits are skipped, which also guarantees that
					// indexes 1 and 2 exist.
					string equip_id = e.equipId.ToString();
					if (equip_id.Length < 8)
					{
						continue;
					}
					// A char plus a string concatenates, so the second and third digits are read
					// as a two-digit number. For example, equipId 10500001 gives "05", which
					// parses to 5, so the item counts as a uniform (cloth).
					int category    = int.Parse(equip_id[1] + equip_id[2].ToString());

					switch (category)
					{
					// A category that has no case here leaves every flag unchanged. The flags only
					// turn on, so one new item in a slot is enough.
					case 10:	is_new_cane_     |= 0 != e.newFlag; break;
					case  6:	is_new_cloak_    |= 0 != e.newFlag; break;
					case  5:	is_new_cloth_    |= 0 != e.newFlag; break;
					case  8:	is_new_shose_    |= 0 != e.newFlag; break;
						
					case 11:	is_new_accessory_    |= 0 != e.newFlag; break;
					case 18:	is_new_accessory_eye_|= 0 != e.newFlag; break;
					case 19:	is_new_accessory_hair_|= 0 != e.newFlag; break;

					// Categories 15 and 16 both count as upper mascot, and 12 and 13 both count as
					// lower mascot.
					case 15:
					case 16: is_new_mascot_upper_ |= 0 != e.newFlag;break;
					case 12:
					case 13: is_new_mascot_lower_ |= 0 != e.newFlag;break;
					}
				}
				// The aggregate equip flag leaves out both mascot flags, so a new mascot alone
				// does not mark equipment as NEW.
				is_new_equip_ = is_new_cane_ || is_new_cloak_ || is_new_cloth_ || is_new_shose_ || is_new_accessory_ || is_new_accessory_eye_ || is_new_accessory_hair_;
			}
			else
			{
				is_new_equip_ = false;
				is_new_mascot_lower_ = false;
				is_new_mascot_upper_ = false;
			}
			// 髪型
			if (null != shop_list_api_data_.hair)
			{
				is_new_hair_ = shop_list_api_data_.hair.Any(a => { return 0 != a.newFlag; });
			}
			else
			{
				is_new_hair_ = false;
			}
		}
		#endregion


		//================================ SceneController ===================================

		public override void ChangeScene()
		{
		}

		/// <summary>
		/// The pool name includes the current scene id, so each scene gets its own pool.
		/// shop_manager_ must be assigned before shop_manager_.Initialize(this), because the
		/// manager receives this controller and can read its properties.
		/// </summary>
		public override void Initialize()
		{
			// プールの作成
			PoolCreate("ShopManager"+GameSystem.scene_manager.current_scene_id, gameObject);

			// プレハブ生成用のプール
			PrefabPool	prefab_pool = new PrefabPool(manager_trans_);
			PrefabPoolCreate(prefab_pool);

			// POOLに新しいshop_managerを作成する
			Transform trans = PoolObjectCreate(manager_trans_);
			
			// shop_manager取得
			shop_manager_ = trans.GetComponent<ShopManager>();
			// Parents this controller under the spawned manager and resets the manager's scale to
			// one.
			this.transform.parent = trans;
			trans.localScale = Vector3.one;

			AtomAudioPlayer.PlayBGM("BGM_SHOP",true);
			
			//--------------------------------------
			// ヘッダ用設定
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Shop);
			
			//--------------------------------------
			// 初期化
			shop_manager_.Initialize( this );

			//--------------------------------------
			// Google Play課金処理
			GooglePlayPurchase.Init(BillingSupportedCallback);
		}

		/// <summary>
		/// バインダーデータの読み込み
		/// </summary>
		public IEnumerator LoadBinder()
		{
			// Waits for each texture load before it starts the next one; the callback applies each
			// loaded texture.
			foreach(var file in binders_)
			{
				string filename = TextureList.GetFileName(file.tag_);
				yield return StartCoroutine(file.binder_.LoadTexture(filename , 
				                                                     (p) => 
				{
					p.Apply();
				}));
			}
		}


		public List<ShopAmethystBuyData> GetBuyAmethystData()
		{
			return amethyst_buy_data_list_;
		}

		//=========================================================================================
		// Android戻るキーイベント

		//----------------------------------------
		/// <summary>フッターカウンター情報開始</summary>
		//----------------------------------------
		public void startFooterAndroidBackKey()
		{
			// The delegate moves to scene 4 through NextScene and ignores the flag argument.
			android_back_button_.SetDelegate((int flag)=>{
				// ホームに移動する（ショップからは、探索に戻る）
				const int HOME_SCENE                    = 4;
				GameSystem.scene_manager.NextScene(HOME_SCENE, 
				                                   true, 
				                                   true);
			}
			);
			android_back_button_.gameObject.SetActive(true);
			// The back key sends "OnClick" to the button object, which runs the delegate set
			// above.
			android_back_key_.SetSendMessageObject(android_back_button_.gameObject,"OnClick");
		}

		/// <summary>
		/// フッターカウンター情報終了
		/// </summary>
		public void endFooterAndroidBackKey()
		{
			// Hides the button and clears the key's target, which undoes
			// startFooterAndroidBackKey.
			android_back_button_.gameObject.SetActive(false);
			android_back_key_.SetSendMessageObject(null);
		}

		/// <summary> 課金するアメシストの情報取得（通信） </summary>
		private IEnumerator GetApiBuyAmethystData()
		{
			// API作成
			var api = new GetIdAndroid(this);
			// 通信開始
			yield return StartCoroutine(api.RequestToPost());

			// エラーチェック
			int error_code = 0;
			// The error code comes from data.code when there is a response, then from
			// error_data.code, and is -1 when neither exists. Only a code of 0 continues to the
			// store query.
			if (null == api)
			{
				error_code = -1;
			}
			else if (null != api.data)
			{
				error_code = api.data.code;
			}
			else if (null != api.error_data)
			{
				error_code = api.error_data.code;
			}
			else
			{
				error_code = -1;
			}

			// 商品リクエスト
			if (0 == error_code)
			{
				// 商品IDを配列に変更
				string[] product_id_list = new string[api.data.products.Count];
				// Collects the product ids to pass to QueryInventory; its callback later fills
				// product_list.
				for (int i = 0; i < api.data.products.Count; i ++)
				{
					product_id_list[i] = api.data.products[i].productId;
				}
				
				// 商品情報のリクエスト
				GooglePlayPurchase.QueryInventory(product_id_list, RequestProductCallback);
				
				// The prices and names are matched to products by position, so product i gets
				// money[i] and the i-th text-bank name.
				int[] money = {
					120, 
					480,
					1200,
					2400,
					3600,
					4800
				};
				string[] name = {
					GameTextList.GetTable(shop_manager_.TextBankSceneName, "SHOP_AMETHYST_NAME_01").text, 
					GameTextList.GetTable(shop_manager_.TextBankSceneName, "SHOP_AMETHYST_NAME_02").text, 
					GameTextList.GetTable(shop_manager_.TextBankSceneName, "SHOP_AMETHYST_NAME_03").text, 
					GameTextList.GetTable(shop_manager_.TextBankSceneName, "SHOP_AMETHYST_NAME_04").text,
					GameTextList.GetTable(shop_manager_.TextBankSceneName, "SHOP_AMETHYST_NAME_05").text,
					GameTextList.GetTable(shop_manager_.TextBankSceneName, "SHOP_AMETHYST_NAME_06").text
				};
				// アメシストを取得して保存しておく
				amethyst_buy_data_list_.Clear();
				// Clears the list and rebuilds it from the current products, so repeated calls do
				// not add duplicates.
				for (int i = 0; i < api.data.products.Count; i ++)
				{
					ShopAmethystBuyData in_data = new ShopAmethystBuyData();
					in_data.amethyst_num  = api.data.products[i].amethyst;
					in_data.bonus_amethyst_num  = api.data.products[i].bonus;
					in_data.buy_money     = money[i];
					in_data.product_name  = name[i];
					amethyst_buy_data_list_.Add (in_data);
				}
			}
			else
			{
				// エラーならポップアップ。
				ErrorCodeList.ErrorCodePopup(error_code);
			}
			
			yield return new WaitForSeconds(0f);
		}
		
		//--------------------------------------------------------------
		/// <summary> 課金サポートチェック後のコールバック関数</summary>
		/// <param name="error">Error.</param>
		//--------------------------------------------------------------
		private void BillingSupportedCallback( string error )
		{
			// This only logs; billing setup errors do not change any state here.
			Debug.Log("BillingSupported Error : " + error);
		}

		//----------------------------------------------------------
		/// <summary>Googleプレイストアに店頭に並ぶ商品を作成するコールバック関数</summary>
		/// <param name="error">エラー文</param>
		/// <param name="purchases">購入済リスト</param>
		/// <param name="skus">商品リスト</param>
		//----------------------------------------------------------
		private void RequestProductCallback( string error, 
		                                    List<GooglePurchase> purchases, 
		                                    List<GoogleSkuInfo> skus )
		{
			Debug.Log("RequestProduct Error : " + error);
			// Appends to product_list without clearing it first, so entries from earlier queries
			// stay.
			foreach( GoogleSkuInfo sku in skus )
			{
				product_list.Add(sku);
			}
		}
		
		//----------------------------------------------------------------------
		/// <summary>
		/// 終了
		/// </summary>
		//----------------------------------------------------------------------
		public override void OnDestroy()
		{
			// マスタ解放
			if (null != texture_shop)
			{
				// Only destroys the texture if it was ever assigned.
				GameObject.Destroy(texture_shop);
			}

			manager_trans_ = null;
			
			// アメシスト購入データリストの削除
			for (int i = 0; i < amethyst_buy_data_list_.Count; i ++)
			{
				// Each entry is nulled, then the list is cleared and dropped. After this,
				// GetBuyAmethystData returns null.
				amethyst_buy_data_list_[i] = null;
			}
			amethyst_buy_data_list_.Clear();
			amethyst_buy_data_list_ = null;
			
			// データ解放
			
			shop_manager_ = null;
			shop_list_api_data_ = null;
		}

		/// <summary>
		/// Unity calls OnDisable before OnDestroy, so shop_manager_ is still set here. Prefabs are
		/// despawned before the manager's own transform goes back to the pool.
		/// </summary>
		void OnDisable()
		{
			if(null != shop_manager_)
			{
				shop_manager_.DespownShopPrefab();
				PoolDespown( shop_manager_.transform);
			}
		}
	}
}
