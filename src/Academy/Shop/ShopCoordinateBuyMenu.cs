/*
 * Runs the shop's purchase screens for avatar equipment, mascots, hairstyles and skill items.
 * Initialize turns the cached shop list API data into EquipmentData lists, splitting each
 * eight-digit equipment id into sex, category, id and color. A list view filters those lists by
 * select_category_ and spawns pooled rows whose buttons carry their list index. Tapping a row
 * clears its "new" badge on the server, fills a detail popup and previews the item on a
 * CharacterCoordinator texture behind a curtain; a buy button then opens a cost check whose flag
 * picks the currency and the equipment, hair or skill purchase coroutine. After an equipment
 * purchase, ShopBuyApi and DecisionAvater can also apply the item to the display avatar, the
 * performance avatar or both. The callbacks share their state through fields, chiefly
 * cureent_equipment_data_list_, temporary_select_num_, check_save_num_ and the previewed
 * reflection id and color.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy.UI;
using Academy.CharacterAvatar;
using Academy.Common;
using Academy.Equipment;
using Academy.Skill;
using CA = Academy.CharacterAvatar;

namespace Academy.Shop
{
	/// <summary>
	/// A MonoBehaviour whose public entry points are Initialize, TeacherTextureLoad and the
	/// List/View methods; every button callback below assumes Initialize has already stored
	/// manager_ and parsed the API data.
	/// </summary>
	public class ShopCoordinateBuyMenu : MonoBehaviour
	{
		/// <summary>
		/// Values sent as buyType to the purchase APIs after a cast to uint; CostCheckOkButton
		/// chooses between them from the cost-check flag.
		/// </summary>
		private const int BuyTypeAmethyst = 1;
		private const int BuyTypeGold = 2;
		/// <summary>
		/// Cost-check flags travel as return_flag on the confirm dialog's OK and No buttons. Values
		/// 0 to 2 mean amethyst and 10 to 12 mean gold, with the ones digit picking the equipment,
		/// hair or item path; for example 11 means a hairstyle bought with gold.
		/// </summary>
		private const int CostCheckFlagAmethystShop = 0;
		private const int CostCheckFlagAmethystHair = 1;
		private const int CostCheckFlagAmethystItem = 2;
		private const int CostCheckFlagGoldShop = 10;
		private const int CostCheckFlagGoldHair = 11;
		private const int CostCheckFlagGoldItem = 12;
		/// <summary>
		/// Sprite name formats for the category tabs, filled with a tab number by
		/// SelectIconLineSet; tab 3 gives "shop_tag_03" when off and "shop_tag_s_03" when selected.
		/// </summary>
		private const string tag_off_name_ = "shop_tag_0{0}";
		private const string tag_on_name_ = "shop_tag_s_0{0}";
		/// <summary>
		/// Text put on the coordinate and hair list labels in Initialize; CreateCoordinateBuyList
		/// shows those labels when the filtered list is empty.
		/// </summary>
		private const string NO_BUY_ITEM = "購入できるものはありません";

		/// <summary>
		/// Popup with the all, appearance-only and performance-only buttons; each is wired to
		/// AvaterEquipmentDataSet and tells the choice apart by its AvaterChangeType return_flag.
		/// </summary>
		[SerializeField]
		private EquipmentSelectTypeObj equipment_select_type_obj_;

		[SerializeField]
		private MyRoom.MyRoomZoomAvater zoom_avater_;

		/// <summary>
		/// Zoom button over the preview; LoadTxture takes it out of the button layer while a
		/// preview texture is being built and restores it afterwards.
		/// </summary>
		[SerializeField]
		private ButtonTemplate avater_zoom_button_;

		/// <summary>
		/// Curtain prefab, spawned once on the first preview and then reused through curtain_.
		/// </summary>
		[SerializeField]
		private Transform curtain_trans_;

		/// <summary>
		/// Prefab spawned from the pool when ShopBuyApi reports an old_equip, which plays the merge
		/// display before the equip choice popup.
		/// </summary>
		[SerializeField]
		private Transform mixid_equip_trans_;

		/// <summary>
		/// Textures loaded by TeacherTextureLoad; each entry's tag is turned into a file name by
		/// TextureList.GetFileName.
		/// </summary>
		[SerializeField]
		private List<BinderFile> binders_;

		/// <summary>
		/// Hardware back key routing; each popup points it at the button that should receive
		/// "OnClick", and the list paths reset it to null.
		/// </summary>
		[SerializeField]
		private AndroidBackKey android_back_key_;

		/// <summary>
		/// The MakeTex coroutine of the latest preview, kept so a newer preview can stop it;
		/// MakeFinish clears it when the build reports completion.
		/// </summary>
		private IEnumerator quick_maik;

		/// <summary>
		/// Parent that BuyListDespown moves every row under before returning it to the pool.
		/// </summary>
		[SerializeField]
		private Transform item_list_save_trans_;

		/// <summary>
		/// Separate state machine for the grimoire key product, started by GrimoireKeyView with
		/// grimoire_shop_data_.
		/// </summary>
		[SerializeField]
		private GrimoireKeyShopStateMachine grimoire_shop_;

		/// <summary>
		/// The serialized groups from here to the check popup hold inspector references for each
		/// popup; OnDestroy clears their delegates and nulls them.
		/// </summary>
		[SerializeField]
		private CoordinateBuyListObj coordinate_buy_list_obj_ = new CoordinateBuyListObj();

		[SerializeField]
		private HairBuyListObj hair_buy_list_obj_ = new HairBuyListObj();

		[SerializeField]
		private ItemBuyListObj item_buy_list_obj_ = new ItemBuyListObj();

		[SerializeField]
		private SelectProductDataObj select_product_data_obj_ = new SelectProductDataObj();

		[SerializeField]
		private EquipmentSelectObj equipment_select_obj_ = new EquipmentSelectObj();

		[SerializeField]
		private EquipmentCompleteObj equipment_complete_obj_ = new EquipmentCompleteObj();

		[SerializeField]
		private CostCheckObj cost_check_obj_ = new CostCheckObj();

		[SerializeField]
		private MasctoCheckObj mascto_check_obj_ = new MasctoCheckObj();

		/// <summary>
		/// Set by Initialize; almost every method dereferences it, so no view or button may run
		/// before Initialize.
		/// </summary>
		private ShopManager manager_;
		/// <summary>
		/// Category of the list or popup in use; it drives filtering, sprites, back navigation and
		/// which avatar slot is written. It stays at max until a view sets it.
		/// </summary>
		private CA.EquipCategory select_category_ = CA.EquipCategory.max;

		/// <summary>
		/// Index of the equipment category tab; it indexes select_type_object_list_, fills the "on"
		/// sprite name and is stepped by the page arrows.
		/// </summary>
		private int select_tag_;

		/// <summary>
		/// Mascot tab index, 0 for the upper mascot and 1 for the lower one, as
		/// MascotCategorySelectButton sets it.
		/// </summary>
		private int select_mascto_tab_;
        
		/// <summary>
		/// Shop item entry whose itemId equals shop_product_id.grimoire_key, captured by
		/// ApiEquipmentData; it keeps its previous value when no entry matches.
		/// </summary>
		private API.ShopItemData grimoire_shop_data_;
        
		/// <summary>
		/// False until TeacherTextureLoad has awaited every binder load.
		/// </summary>
		private bool load_texture_flag_;
        
		/// <summary>
		/// Index into cureent_equipment_data_list_ of the item whose detail popup is open; the
		/// insufficient-amethyst paths reopen that index.
		/// </summary>
		private int temporary_select_num_;

		/// <summary>
		/// Color of the previewed item, set with reflection_id_ by SetID and written into the
		/// avatar lists when an item is bought or applied.
		/// </summary>
		private int reflection_color_;

		/// <summary>
		/// Instance of the merge-display prefab while it plays; EquipMixidEndDelegate returns it to
		/// the pool.
		/// </summary>
		private Transform equip_mixid_trans_;

		/// <summary>
		/// Row components of the list on screen; the transform list below it is what BuyListDespown
		/// hands back to the pool.
		/// </summary>
		private List<ShopCoordinateList> coordinate_buy_list_ = new List<ShopCoordinateList>();

		private List<Transform> coordinate_buy_trans_list_ = new List<Transform>();

		/// <summary>
		/// Equipment parsed from the API "equip" array, all categories together, mascots included.
		/// </summary>
		private List<EquipmentData> equipment_data_list_ = new List<EquipmentData>();

		/// <summary>
		/// Filtered rows of the current list. Row i's button has return_flag i, so every index held
		/// by a popup refers to this list, and each CreateCoordinateBuyList replaces its contents.
		/// </summary>
		private List<EquipmentData> cureent_equipment_data_list_ = new List<EquipmentData>();

		/// <summary>
		/// Hairstyles parsed from the API "hair" array.
		/// </summary>
		private List<EquipmentData> equipment_hair_data_list_ = new List<EquipmentData>();

		/// <summary>
		/// Skill items parsed from the API "skill" array, each with the quantity the user owns.
		/// </summary>
		private List<EquipmentData> equipment_item_data_list_ = new List<EquipmentData>();

		/// <summary>
		/// Avatar id and color a slot held before DecisionAvater overwrote it, one record for the
		/// display list and one for the performance list; RecoveryAvaterData puts them back when
		/// the request fails.
		/// </summary>
		private ApiSaveData save_api_data_ = new ApiSaveData();
		private ApiSaveData save_performance_data = new ApiSaveData();

		private Common.Curtain curtain_;

		/// <summary>
		/// Arguments of the last ShopBuyApi call, reused by CodeErrorPopButton to retry it.
		/// </summary>
		private EquipmentData save_buy_data_;

		private int save_buy_type_;

		/// <summary>
		/// Arguments of the last HairBuyApi call, reused by HairBuyCodeErrorButton.
		/// </summary>
		private int save_hair_id_;

		private int save_hair_buy_type_;

		/// <summary>
		/// Arguments of the last SkillBuyApi call, including the drum count, reused by
		/// SkillBuyCodeErrorButton.
		/// </summary>
		private int save_item_id_;

		private int save_item_buy_type_;

		private int save_item_count_num_;

		/// <summary>
		/// Merge-display component on equip_mixid_trans_.
		/// </summary>
		private EquipMixid mixid_;

		/// <summary>
		/// Id of the previewed item; -1 when SetID gets a negative index.
		/// </summary>
		private int reflection_id_ = -1;

		/// <summary>
		/// Buttons of the rows on screen; at the end of LoadTxture each gets OutLayer after the
		/// input layer is restored.
		/// </summary>
		private List<ButtonTemplate> item_button_list_ = new List<ButtonTemplate>();

		/// <summary>
		/// Appearance slots, taken from GameSystem.user.display_avatar in Initialize and indexed by
		/// the int value of EquipCategory; edits made here are assigned back to the user after
		/// purchases and applies.
		/// </summary>
		private List<AvatarData> display_avatar_;

		/// <summary>
		/// Performance slots, taken from GameSystem.user.avatar in Initialize and indexed the same
		/// way.
		/// </summary>
		private List<AvatarData> performance_avatar_;

		/// <summary>
		/// List index held while the cost check is open; the *BuyButton methods set it and
		/// CostCheckNoButton resets it to 0.
		/// </summary>
		private int check_save_num_;

		/// <summary>
		/// Passed as return_flag by the three change buttons: kAll writes both avatar lists,
		/// kAppearance only the display list, kPerformance only the performance list.
		/// </summary>
		public enum AvaterChangeType
		{
			kAll,
			kAppearance,
			kPerformance
		}

		/// <summary>
		/// Snapshot of the lower-left mascot texture taken by UpdateMascotTexture;
		/// ChagenPreviousAvatar and SelectMascot put it back on the left slot.
		/// </summary>
		private Texture2D mascot_texture_l_;
		/// <summary>
		/// Snapshot of the upper-left mascot texture, used like mascot_texture_l_.
		/// </summary>
		private Texture2D mascot_texture_lu_;
		/// <summary>
		/// Pixel copy of the avatar texture made by SetID before each preview; ChagenPreviousAvatar
		/// writes it back.
		/// </summary>
		private Texture2D texture_avatar_;
		/// <summary>
		/// Copies of the previewed left mascot made by SelectMascot when the item moves to the
		/// right slot.
		/// </summary>
		private Texture2D upper_mascot_texture_;
		private Texture2D lower_mascot_texture_;
		/// <summary>
		/// Makes SetID take the mascot snapshots only on its first call; later snapshots come from
		/// DecisionAvater after a successful appearance or all apply.
		/// </summary>
		private bool update_mascot_texture_first_ = false;

		private BuyType select_buy_type_;

		/// <summary>
		/// Values exposed through select_buy_type and used as keys of equipment_list_map.
		/// </summary>
		public enum BuyType
		{
			kHair,		// 髪型
			kCloth,		// 服
			kCloak,		// マント
			kShoes,		// 靴
			kCane,		// 杖
			kAccessoryEye,	// 目のアクセサリ
			kAccessoryHead,	// 頭のアクセサリ
			kAccessoryOther,	// それ以外のアクセサリ
			kMascotUpper,		// マスコット上
			kMascotLower,		// マスコット下
			kItem,		// 書物の破片
		}

		/// <summary>
		/// The coordinator that builds the preview texture; GetTex returns the texture that SetID
		/// copies and ChagenPreviousAvatar restores.
		/// </summary>
		public CharacterCoordinator character_coordinator
		{
			get{ return select_product_data_obj_.character_coordinator_; }
		}

		public bool load_texture_flag
		{
			get { return load_texture_flag_; }
		}

		public Dictionary<BuyType, List<EquipmentData>> equipment_list_map
		{
			get { return equipment_list_map_; }
		}
		private Dictionary<BuyType, List<EquipmentData>> equipment_list_map_ = new Dictionary<BuyType, List<EquipmentData>>();
		public BuyType select_buy_type
		{
			get { return select_buy_type_; }
			set { select_buy_type_ = value; }
		}
        
		/// <summary>
		/// Show or hide the mascot or equipment tab group for callers outside this class.
		/// </summary>
		public void ActiveMascotTab(bool in_active)
		{
			coordinate_buy_list_obj_.mascot_tab_.SetActive(in_active);
		}

		public void ActiveEquipmentTab(bool in_active)
		{
			coordinate_buy_list_obj_.equipment_tab_.SetActive(in_active);
		}
		/// <summary>
		/// The page indicator for the category tabs; Initialize sizes it to the number of equipment
		/// tab buttons.
		/// </summary>
		public Common.PageNumList coordinate_category_tab
		{
			get { return coordinate_buy_list_obj_.page_num_list_; }
		}

		/// <summary>
		/// Handler for the left (flag 0) and right (flag 1) buttons of the mascot side popup. Flag
		/// 0 folds a right category back to its left one. Flag 1 moves the previewed left mascot to
		/// the right slot, puts the old left mascot back, and switches the category to MascotR or
		/// MascotRU so DecisionAvater writes that slot. Both flags end on the
		/// appearance/performance choice popup.
		/// </summary>
		private void SelectMascot(int in_flag)
		{
			// Without a mascot coordinator the call returns early and the side popup stays open.
			if(character_coordinator.mascot_coordinat == null)
			{
				return;
			}
			mascto_check_obj_.base_object_.SetActive(false);
			switch(in_flag)
			{
				case 0:
					if(select_category_ == CA.EquipCategory.MascotR)
					{
						select_category_ = CA.EquipCategory.MascotL;
					}
					else if(select_category_ == CA.EquipCategory.MascotRU)
					{
						select_category_ = CA.EquipCategory.MascotLU;
					}
					break;
				case 1:
					if(select_category_ == CA.EquipCategory.MascotL)
					{
						select_category_ = CA.EquipCategory.MascotR;
						MascotCoordinator mascot = character_coordinator.mascot_coordinat;
						// The UI texture only gives the size; the pixels are read from
						// mascot_tex_, the left preview, into a new ARGB32 texture without
						// mipmaps, and Apply uploads them.
						Texture tex_l = mascot.mascot_params_l.mascot_ui_tex_.mainTexture;
						{
							lower_mascot_texture_ = new Texture2D(tex_l.width, tex_l.height, TextureFormat.ARGB32, false);
							for(int y = 0; y < lower_mascot_texture_.height; y++)
							{
								for(int x = 0; x < lower_mascot_texture_.width; x++)
								{
									lower_mascot_texture_.SetPixel(x, y, mascot.mascot_params_l.mascot_tex_.GetPixel(x, y));
								}
							}
							lower_mascot_texture_.Apply();
						}
						// The copy becomes both the right slot's UI texture and its mascot_tex_,
						// so later reads of the right slot see the previewed item.
						mascot.mascot_params_r.mascot_ui_tex_.mainTexture = lower_mascot_texture_;
						mascot.mascot_params_r.mascot_tex_ = lower_mascot_texture_;
						mascot.mascot_params_r.base_obj_.SetActive(true);
						mascot.mascot_params_r.mascot_ui_tex_.MakePixelPerfect();
						mascot.CheckStartAnimation(mascot.mascot_params_r);
						// The left slot goes back to the snapshot taken before the preview, so it
						// shows the mascot it had before while the new one appears on the right.
						mascot.mascot_params_l.mascot_ui_tex_.mainTexture = mascot_texture_l_;
					}
					else if(select_category_ == CA.EquipCategory.MascotLU)
					{
						select_category_ = CA.EquipCategory.MascotRU;
						MascotCoordinator mascot = character_coordinator.mascot_coordinat;
						// Same steps as the lower branch for the upper pair: the LU preview is
						// copied into the RU slot and LU goes back to mascot_texture_lu_.
						Texture tex_u = mascot.mascot_params_lu.mascot_ui_tex_.mainTexture;
						{
							upper_mascot_texture_ = new Texture2D(tex_u.width, tex_u.height, TextureFormat.ARGB32, false);
							for(int y = 0; y < upper_mascot_texture_.height; y++)
							{
								for(int x = 0; x < upper_mascot_texture_.width; x++)
								{
									upper_mascot_texture_.SetPixel(x, y, mascot.mascot_params_lu.mascot_tex_.GetPixel(x, y));
								}
							}
							upper_mascot_texture_.Apply();
						}
						mascot.mascot_params_ru.mascot_ui_tex_.mainTexture = upper_mascot_texture_;
						mascot.mascot_params_ru.mascot_tex_ = upper_mascot_texture_;
						mascot.mascot_params_ru.base_obj_.SetActive(true);
						mascot.mascot_params_ru.mascot_ui_tex_.MakePixelPerfect();
						mascot.CheckStartAnimation(mascot.mascot_params_ru);
						mascot.mascot_params_lu.mascot_ui_tex_.mainTexture = mascot_texture_lu_;
					}
					break;
			}
			// Reached for any flag, including one that matched neither category, so the choice
			// popup opens in every case past the null check.
			equipment_select_type_obj_.base_object_.SetActive(true);
			manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_13").text, 500, 150, null);
		}

		/// <summary>
		/// Sizes the page indicator to the equipment tab count again and sets its icon sprite set
		/// to 2, as Initialize does.
		/// </summary>
		public void ResetCoordinateBuyNumIcon()
		{
			coordinate_buy_list_obj_.page_num_list_.Initialize(coordinate_buy_list_obj_.select_type_button_list_.Count);
			coordinate_buy_list_obj_.page_num_list_.IconSpriteSet(2);
		}

		/// <summary>
		/// Must run before everything else. It stores the manager, takes references to the user's
		/// two avatar lists, wires every button and creates the row pool, then parses the API data
		/// already held by the scene controller.
		/// </summary>
		public void Initialize(ShopManager manager)
		{
			load_texture_flag_ = false;
			manager_ = manager;
			zoom_avater_.Initialize();
			display_avatar_ = GameSystem.user.display_avatar.avatars;
			performance_avatar_ = GameSystem.user.avatar.avatars;
			// Each tab's return_flag is its index, so CategorySelectButton gets 0 to 6 and
			// MascotCategorySelectButton gets 0 or 1.
			for (int i = 0; i < coordinate_buy_list_obj_.select_type_button_list_.Count; i++)
			{
				coordinate_buy_list_obj_.select_type_button_list_[i].SetDelegate(CategorySelectButton);
				coordinate_buy_list_obj_.select_type_button_list_[i].return_flag = i;
			}
			for (int i = 0; i < coordinate_buy_list_obj_.select_type_mascot_button_list_.Count; i++)
			{
				coordinate_buy_list_obj_.select_type_mascot_button_list_[i].SetDelegate(MascotCategorySelectButton);
				coordinate_buy_list_obj_.select_type_mascot_button_list_[i].return_flag = i;
			}
			coordinate_buy_list_obj_.page_num_list_.Initialize(coordinate_buy_list_obj_.select_type_button_list_.Count);
			coordinate_buy_list_obj_.page_num_list_.IconSpriteSet(2);
			coordinate_buy_list_obj_.page_num_list_.SetArrowDelegate(PageAroowLeftButton, PageAroowRightButton);
			equipment_select_obj_.now_button_.SetDelegate(NowCoordinateButton);
			equipment_select_obj_.later_button_.SetDelegate(LaterCoordinateButton);
			// Both side buttons share SelectMascot and differ only by return_flag, 0 for left and
			// 1 for right.
			mascto_check_obj_.left_button_.return_flag = 0;
			mascto_check_obj_.left_button_.SetDelegate(SelectMascot);
			mascto_check_obj_.right_button_.return_flag = 1;
			mascto_check_obj_.right_button_.SetDelegate(SelectMascot);
			// The three change buttons share AvaterEquipmentDataSet; the return_flag cast from
			// AvaterChangeType tells which lists to write.
			equipment_select_type_obj_.all_change_button_.SetDelegate(AvaterEquipmentDataSet);
			equipment_select_type_obj_.all_change_button_.return_flag = (int)AvaterChangeType.kAll;
			equipment_select_type_obj_.appearance_only_button_.SetDelegate(AvaterEquipmentDataSet);
			equipment_select_type_obj_.appearance_only_button_.return_flag = (int)AvaterChangeType.kAppearance;
			equipment_select_type_obj_.performance_only_button_.SetDelegate(AvaterEquipmentDataSet);
			equipment_select_type_obj_.performance_only_button_.return_flag = (int)AvaterChangeType.kPerformance;
			equipment_complete_obj_.ok_button_.SetDelegate(CoordinateCompleteButton);
			coordinate_buy_list_obj_.non_item_label_.text = NO_BUY_ITEM;
			hair_buy_list_obj_.non_item_label_.text = NO_BUY_ITEM;
			// The scroll arrows start hidden; Update shows them each frame from the scroll bar
			// position.
			coordinate_buy_list_obj_.arrow_up_.SetActive(false);
			coordinate_buy_list_obj_.arrow_down_.SetActive(false);
			hair_buy_list_obj_.arrow_up_.SetActive(false);
			hair_buy_list_obj_.arrow_down_.SetActive(false);
			item_buy_list_obj_.arrow_up_.SetActive(false);
			item_buy_list_obj_.arrow_down_.SetActive(false);
			// The row prefab pool is registered once here; CreateCoordinateBuyList spawns from it
			// and BuyListDespown despawns into it.
			var pool = new PathologicalGames.PrefabPool(coordinate_buy_list_obj_.buy_list_trans_);
			manager_.scene_controller_.PrefabPoolCreate(pool);
			// Parses the shop data cached in the scene controller; EquipmentDataApi refetches it
			// later and parses again.
			ApiEquipmentData();
		}

		/// <summary>
		/// Coroutine that switches on every popup root, loads each binder texture in order, then
		/// switches the roots off again and sets load_texture_flag_. Callers can poll
		/// load_texture_flag to know when loading is done and the popups are hidden again.
		/// </summary>
		public IEnumerator TeacherTextureLoad()
		{
			equipment_select_obj_.base_object_.SetActive(true);
			equipment_complete_obj_.base_object_.SetActive(true);
			cost_check_obj_.base_object_.SetActive(true);
			coordinate_buy_list_obj_.base_object_.SetActive(true);
			hair_buy_list_obj_.base_object_.SetActive(true);
			item_buy_list_obj_.base_object_.SetActive(true);
			select_product_data_obj_.base_object_.SetActive(true);
			select_product_data_obj_.item_pop_object_.SetActive(true);
			GameSystem.button_controller.OutButtonFlagAll();
			foreach (var file in binders_)
			{
				var tag = file.tag_;
				var name = TextureList.GetFileName(tag);
				// Each load is awaited before the next one starts; the callback applies the loaded
				// texture.
				yield return StartCoroutine(file.binder_.LoadTexture(name, (p) => p.Apply(), null));
			}
			equipment_select_obj_.base_object_.SetActive(false);
			equipment_complete_obj_.base_object_.SetActive(false);
			cost_check_obj_.base_object_.SetActive(false);
			coordinate_buy_list_obj_.base_object_.SetActive(false);
			hair_buy_list_obj_.base_object_.SetActive(false);
			item_buy_list_obj_.base_object_.SetActive(false);
			select_product_data_obj_.base_object_.SetActive(false);
			select_product_data_obj_.item_pop_object_.SetActive(false);
			load_texture_flag_ = true;
			yield return 0;
		}

		/// <summary>
		/// Opens the equipment or mascot list. A non-null in_mascto_tag marks a mascot tab, and the
		/// page indicator then shows that index instead of select_tag. For example,
		/// MascotCategorySelectButton(1) calls this with MascotL, tag 8 and mascot tab 1, so page 1
		/// is marked and the lower mascot items are listed.
		/// </summary>
		public void CoordinateBuyListView(CA.EquipCategory category, int select_tag, int? in_mascto_tag = null)
		{
			select_category_ = category;
			select_tag_ = select_tag;
			// With no mascot tab given, select_mascto_tab_ is reset to 0.
			select_mascto_tab_ = in_mascto_tag ?? 0;
			coordinate_buy_list_obj_.page_num_list_.SetPageNum(in_mascto_tag != null ? select_mascto_tab_ : select_tag_, false);
			coordinate_buy_list_obj_.base_object_.SetActive(true);
			SelectIconLineSet();
			// true scrolls the new list back to the top.
			CreateCoordinateBuyList(true);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.CoordinateBuy);
			// The header back button on this list goes to ListBack, which returns to the category
			// menu or the mascot state.
			GameSystem.header.SetBackButton(ListBack, 0, 2);
			GameSystem.header.BackButtonAnimation(true, null);
			GameSystem.launcher.ActiveButton();
		}

		/// <summary>
		/// Opens the hairstyle list; unlike the equipment list it has no tabs, and its back button
		/// goes to ListBackButton.
		/// </summary>
		public void HairBuyListView()
		{
			select_category_ = CA.EquipCategory.hair;
			hair_buy_list_obj_.base_object_.SetActive(true);
			CreateCoordinateBuyList(true);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.HairBuy);
			GameSystem.header.SetBackButton(ListBackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true, null);
			GameSystem.launcher.ActiveButton();
		}

		/// <summary>
		/// Opens the skill item list the same way as the hairstyle list.
		/// </summary>
		public void ItemBuyListView()
		{
			select_category_ = CA.EquipCategory.Item;
			item_buy_list_obj_.base_object_.SetActive(true);
			CreateCoordinateBuyList(true);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ItemBuy);
			GameSystem.header.SetBackButton(ListBackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true, null);
			GameSystem.launcher.ActiveButton();
		}

		/// <summary>
		/// Hands the grimoire key over to its state machine; the category is still set so
		/// DailyPrintUpdate skips the list return for it.
		/// </summary>
		public void GrimoireKeyView()
		{
			select_category_ = CA.EquipCategory.GrimoireKey;
			grimoire_shop_.StartState(grimoire_shop_data_);
		}

		/// <summary>
		/// Hides the detail popup root for an outside caller.
		/// </summary>
		public void AvaterTextuteLoadEnd()
		{
			select_product_data_obj_.base_object_.SetActive(false);
		}

		/// <summary>
		/// Starts a preview for list index id_num, or for nothing when it is negative (id -1, color
		/// 0). It first copies the avatar texture pixel by pixel into texture_avatar_ so
		/// ChagenPreviousAvatar can undo the preview. LoadTxture only changes the avatar after its
		/// first curtain wait, so the copy is always taken before the preview changes the texture.
		/// On the first call it also takes the mascot snapshots, then writes the held avatar lists
		/// back to the user.
		/// </summary>
		private void SetID(int id_num)
		{
			// The category index is taken before the coroutine starts and is passed to LoadTxture
			// as the avatar slot to change.
			int category = (int)select_category_;
			reflection_id_ = -1;
			reflection_color_ = 0;
			if (id_num >= 0)
			{
				reflection_id_ = cureent_equipment_data_list_[id_num].id;
				reflection_color_ = cureent_equipment_data_list_[id_num].color;
			}
			texture_avatar_ = new Texture2D(character_coordinator.GetTex().width, character_coordinator.GetTex().
				height, TextureFormat.ARGB32, false);
			for (int y = 0; y < texture_avatar_.height; y++)
			{
				for (int x = 0; x < texture_avatar_.width; x++)
				{
					texture_avatar_.SetPixel(x, y, character_coordinator.GetTex().GetPixel(x, y));
				}
			}
			StartCoroutine(LoadTxture(category, reflection_id_, reflection_color_));
			if(update_mascot_texture_first_ == false)
			{
				UpdateMascotTexture();
				update_mascot_texture_first_ = true;
			}
			ReflectionAvatar();
		}

#region マスコット室試験対応
		/// <summary>
		/// Copies the left lower and upper mascot textures into owned ARGB32 snapshots. A slot
		/// whose UI texture is empty gets a null snapshot, which ChagenPreviousAvatar turns back
		/// into an empty slot.
		/// </summary>
		private void UpdateMascotTexture()
		{
			MascotCoordinator mascot = character_coordinator.mascot_coordinat;
			if(mascot == null)
			{
				return;
			}
			// The check is on the UI texture, but size and pixels come from mascot_tex_.
			if(mascot.mascot_params_l.mascot_ui_tex_.mainTexture != null)
			{
				int width_l = mascot.mascot_params_l.mascot_tex_.width;
				int height_l = mascot.mascot_params_l.mascot_tex_.height;
				mascot_texture_l_ = new Texture2D(width_l, height_l, TextureFormat.ARGB32, false);
				for(int y = 0; y < mascot_texture_l_.height; y++)
				{
					for(int x = 0; x < mascot_texture_l_.width; x++)
					{
						mascot_texture_l_.SetPixel(x, y, mascot.mascot_params_l.mascot_tex_.GetPixel(x, y));
					}
				}
				mascot_texture_l_.Apply();
			}
			else
			{
				mascot_texture_l_ = null;
			}
			if(mascot.mascot_params_lu.mascot_ui_tex_.mainTexture != null)
			{
				int width_u = mascot.mascot_params_lu.mascot_tex_.width;
				int height_u = mascot.mascot_params_lu.mascot_tex_.height;
				mascot_texture_lu_ = new Texture2D(width_u, height_u, TextureFormat.ARGB32, false);
				for(int y = 0; y < mascot_texture_lu_.height; y++)
				{
					for(int x = 0; x < mascot_texture_lu_.width; x++)
					{
						mascot_texture_lu_.SetPixel(x, y, mascot.mascot_params_lu.mascot_tex_.GetPixel(x, y));
					}
				}
				mascot_texture_lu_.Apply();
			}
			else
			{
				mascot_texture_lu_ = null;
			}
		}
		
#endregion

		/// <summary>
		/// Writes the held avatar lists back onto the user data.
		/// </summary>
		private void ReflectionAvatar()
		{
			GameSystem.user.display_avatar.avatars = display_avatar_;
			GameSystem.user.avatar.avatars = performance_avatar_;
		}

		/// <summary>
		/// Preview coroutine. It blocks input with NextLayer, closes the curtain, builds AvatarData
		/// for the user's sex with the given slot, id and color, and rebuilds the avatar texture
		/// with MakeTex. Then it opens the curtain, waits half a second and restores input.
		/// NextLayer and BackLayer must stay paired, or the button layer is left one level too
		/// deep.
		/// </summary>
		private IEnumerator LoadTxture(int place, int id, int color)
		{
			GameSystem.button_controller.NextLayer();
			avater_zoom_button_.OutLayer();
			// The curtain is spawned only once, under the detail popup's curtain position, centred
			// at half the game width and drawn at panel depth 10.
			if (curtain_ == null)
			{
				Transform root_obj = GameSystem.scene_controller.PoolObjectCreate(curtain_trans_);
				root_obj.parent = select_product_data_obj_.curtain_pos_;
				root_obj.localPosition = new Vector3((float)(GameSystem.GetGameWidth() / 2), 0f, 0f);
				root_obj.localScale = Vector3.one;
				curtain_ = root_obj.GetComponent<Academy.Common.Curtain>();
				
				curtain_.panel.depth = 10;
			}
			// The first curtain movement is awaited before the avatar data changes, and the second
			// starts only after MakeTex has finished.
			curtain_.CurtainMoveStart();
			while (curtain_.is_playing)
			{
				yield return true;
			}
			CharacterAvatar.AvatarData avatar_data = new CharacterAvatar.AvatarData();
			avatar_data.avatar_sex = GameSystem.user.parameter.sex;
			avatar_data.avatar_category_id = place;
			avatar_data.avatar_id = id;
			avatar_data.avatar_color_id = color;
			select_product_data_obj_.character_coordinator_.CustomAvatar();
			select_product_data_obj_.character_coordinator_.SetAvatarData( avatar_data );
			// An earlier MakeTex still running is stopped first, so only the newest preview keeps
			// building.
			if(quick_maik != null)
			{
				StopCoroutine(quick_maik);
				quick_maik = null;
			}
			quick_maik = select_product_data_obj_.character_coordinator_.MakeTex(MakeFinish);
			yield return StartCoroutine(quick_maik);
			yield return null;
			curtain_.CurtainMoveStart();
			while(curtain_.is_playing)
			{
				yield return true;
			}
			// A fixed half-second pause comes before input is given back.
			yield return new WaitForSeconds(0.5f);
			GameSystem.button_controller.BackLayer();
			avater_zoom_button_.ResetLayer();
			for (int i = 0; i < item_button_list_.Count; i++)
			{
				item_button_list_[i].OutLayer();
			}
		}

		private void MakeFinish()
		{
			quick_maik = null;
		}

		/// <summary>
		/// Rebuilds the three parsed lists from the cached API data. For equipment and hair the id
		/// is read as a decimal string: digit 0 is sex, digits 1 to 2 are category, 3 to 5 are id
		/// and 6 to 7 are color. For example, 10301502 gives sex 1, category 3, id 15 and color 2.
		/// </summary>
		private void ApiEquipmentData()
		{
			equipment_data_list_.Clear();
			foreach (API.EquipListsData data in manager_.scene_controller_.shop_list_api_data.equip)
			{
				string id_str = data.equipId.ToString();
				// Ids shorter than eight digits are skipped, since the digit split needs eight
				// characters; digits after the eighth are ignored.
				if(id_str.Length < 8)
				{
					continue;
				}
				EquipmentData equip_data = new EquipmentData();
				equip_data.name = data.name;
				equip_data.equip_id = data.equipId;
				equip_data.sex = int.Parse(id_str[0].ToString());
				equip_data.category = int.Parse(id_str[1].ToString() + id_str[2].ToString());
				equip_data.id = int.Parse(id_str[3].ToString() + id_str[4].ToString() + id_str[5].ToString());
				equip_data.color = int.Parse(id_str[6].ToString() + id_str[7].ToString());
				equip_data.arcanaCaptureUp = data.arcanaCaptureUp;
				equip_data.agi = data.agility;
				equip_data.mp = data.mp;
				equip_data.addPp = data.addPp;
				equip_data.growth_type = data.growthType;
				equip_data.skill = data.barrierBreak;
				equip_data.description = data.description;
				equip_data.level = data.level;
				equip_data.protection = data.godPower;
				equip_data.propecy = data.predictionPower;
				equip_data.gold_buy = data.buyGold;
				equip_data.amethyst_buy = data.buyAmethyst;
				equip_data.soldout = data.soldout;
				// Any non-zero newFlag marks the row as new, which makes ShopBadgeOffConnection
				// call the server the first time it is tapped.
				equip_data.is_new = data.newFlag != 0;
				equipment_data_list_.Add(equip_data);
			}
			// Hairstyles use the same id split but keep only name, prices, description and the new
			// flag.
			equipment_hair_data_list_.Clear();
			foreach (var data in manager_.scene_controller_.shop_list_api_data.hair)
			{
				string id_str = data.id.ToString();
				if(id_str.Length < 8)
				{
					continue;
				}
				EquipmentData equip_data = new EquipmentData();
				equip_data.name = data.name;
				equip_data.equip_id = data.id;
				equip_data.sex = int.Parse(id_str[0].ToString());
				equip_data.category = int.Parse(id_str[1].ToString() + id_str[2].ToString());
				equip_data.id = int.Parse(id_str[3].ToString() + id_str[4].ToString() + id_str[5].ToString());
				equip_data.color = int.Parse(id_str[6].ToString() + id_str[7].ToString());
				equip_data.amethyst_buy = data.buyAmethyst;
				equip_data.gold_buy = data.buyGold;
				equip_data.description = data.description;
				equip_data.is_new = data.newFlag != 0;
				equipment_hair_data_list_.Add(equip_data);
			}
			// Skill items have no eight-digit id; their list id and equip_id are both the API id.
			equipment_item_data_list_.Clear();
			foreach (var data in manager_.scene_controller_.shop_list_api_data.skill)
			{
				EquipmentData equip_data = new EquipmentData();
				equip_data.name = data.name;
				equip_data.equip_id = data.id;
				// The fixed 14 must equal (int)EquipCategory.Item, because CreateCoordinateBuyList
				// lists only item rows whose category matches that value.
				equip_data.category = 14;
				equip_data.id = data.id;
				equip_data.skill_id = data.skillId;

				SkillData skill = SkillManager.GetSkillData(equip_data.skill_id);
				if (skill == null)
				{
					// A skill not found in SkillManager gets color -1; otherwise the row takes the
					// skill's color.
					equip_data.color = -1;
				}
				else
				{
					equip_data.color = skill.color;
				}
				equip_data.amethyst_buy = data.buyAmethyst;
				equip_data.gold_buy = data.buyGold;
				// The owned count comes from the cached userSkillItem list, 0 when not owned; 99
				// or more marks the row sold out, matching the drum roll limit of 99 in
				// SelectItemDataSet.
				equip_data.quantity = GetUserSkillItemQuantity(data.id);
				if (equip_data.quantity >= 99)
				{
					equip_data.soldout = 1;
				}
				else
				{
					equip_data.soldout = 0;
				}
				equip_data.description = data.description;
				equip_data.is_new = data.newFlag != 0;
				equipment_item_data_list_.Add(equip_data);
			}
			// Only the first item entry with the grimoire key id is kept.
			for (int i = 0; i < manager_.scene_controller_.shop_list_api_data.item.Count; ++i)
			{
				if (manager_.scene_controller_.shop_list_api_data.item[i].itemId ==
				    (int)CharacterAvatar.shop_product_id.grimoire_key)
				{
					grimoire_shop_data_ = manager_.scene_controller_.shop_list_api_data.item[i];
					break;
				}
			}
		}

		/// <summary>
		/// Linear search of the cached userSkillItem list by itemId; returns null when the list is
		/// null or empty or no entry matches.
		/// </summary>
		private API.EquipUserSkillItem GetUserSkillItem(int id)
		{
			if (manager_.scene_controller_.shop_list_api_data.userSkillItem == null ||
			    manager_.scene_controller_.shop_list_api_data.userSkillItem.Any() == false)
			{
				return null;
			}
			foreach (var data in manager_.scene_controller_.shop_list_api_data.userSkillItem)
			{
				if (data.itemId == id)
				{
					return data;
				}
			}
			return null;
		}

		/// <summary>
		/// Owned count of a skill item, 0 when the user has none.
		/// </summary>
		private int GetUserSkillItemQuantity(int id)
		{
			int quantity = 0;
			API.EquipUserSkillItem data = GetUserSkillItem(id);
			if (data != null)
			{
				quantity = data.quantity;
			}
			return quantity;
		}

		/// <summary>
		/// Adds a cached ownership record, creating the list if it is null; an id that is already
		/// present only logs a warning.
		/// </summary>
		private void AddUserSkillItem(int itemId, int quantity)
		{
			if (GetUserSkillItem(itemId) != null)
			{
				Debug.LogWarning("Already has data.");
				return;
			}
			if (manager_.scene_controller_.shop_list_api_data.userSkillItem == null)
			{
				manager_.scene_controller_.shop_list_api_data.userSkillItem = new List<API.EquipUserSkillItem>();
			}
			API.EquipUserSkillItem data = new API.EquipUserSkillItem();
			data.itemId = itemId;
			data.quantity = quantity;
			manager_.scene_controller_.shop_list_api_data.userSkillItem.Add(data);
		}

		/// <summary>
		/// Refetches the shop list. The result code is taken from data, else from error_data, else
		/// set to -1. On success the cache is replaced and parsed again; ErrorCode.Other offers a
		/// retry of the whole request, and any other code shows a popup whose handler is
		/// EquipmentDataApiError.
		/// </summary>
		private IEnumerator EquipmentDataApi()
		{
			API.ShopGetItemAPI api = new API.ShopGetItemAPI(this);
			yield return StartCoroutine(api.RequestToPost());
			int error_code = 0;
			if(api.data != null)
			{
				error_code = api.data.code;
			}
			else if(api.error_data != null)
			{
				error_code = api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			if(error_code == API.ErrorCode.Success)
			{
				manager_.scene_controller_.shop_list_api_data = api.data;
				ApiEquipmentData();
			}
			else if(error_code == API.ErrorCode.Other)
			{
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, RetryEquipmentDataApi, null, 100);
			}
			else
			{
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, EquipmentDataApiError, null, 100);
			}
		}

		/// <summary>
		/// Retry handler; the flag is not used and the full request restarts.
		/// </summary>
		private void RetryEquipmentDataApi (int flag)
		{
			StartCoroutine(EquipmentDataApi());
		}

		private void EquipmentDataApiError (int flag)
		{
		}

		/// <summary>
		/// Marks the selected tab. Mascot tabs always use sprite numbers 7 and 8, and the selected
		/// one gets the "on" name built from select_tag_. For example, tab 1 with tag 8 becomes
		/// "shop_tag_s_08". Equipment tabs are numbered by their index, and select_tag_ must be a
		/// valid index into that list.
		/// </summary>
		private void SelectIconLineSet()
		{
			if(AvatarUtil.IsMascotCategory((int)select_category_))
			{
				coordinate_buy_list_obj_.select_type_mascot_object_list_[0].spriteName = string.Format(tag_off_name_, 7);
				coordinate_buy_list_obj_.select_type_mascot_object_list_[1].spriteName = string.Format(tag_off_name_, 8);
				coordinate_buy_list_obj_.select_type_mascot_object_list_[select_mascto_tab_].spriteName = string.Format(tag_on_name_, select_tag_);
				
			}
			else
			{
				for (int i = 0; i < coordinate_buy_list_obj_.select_type_object_list_.Count; i++)
				{
					coordinate_buy_list_obj_.select_type_object_list_[i].spriteName = string.Format(tag_off_name_, i);
				}
				coordinate_buy_list_obj_.select_type_object_list_[select_tag_].spriteName = string.Format(tag_on_name_, select_tag_);
			}
		}

		/// <summary>
		/// Rebuilds the visible list. It returns old rows to the pool, filters the parsed data for
		/// select_category_, spawns one pooled row per entry with return_flag set to its index, and
		/// parents the rows under the hair, item or coordinate list. reset_pos true scrolls to the
		/// top; false keeps the scroll position, as the back and purchase paths need.
		/// </summary>
		private void CreateCoordinateBuyList(bool reset_pos)
		{
			BuyListDespown();
			coordinate_buy_list_.Clear();
			cureent_equipment_data_list_.Clear();
			item_button_list_.Clear();
			CategorySpriteSet();
			if(select_category_ == CA.EquipCategory.hair)
			{
				// The Where filters keep references to the parsed entries, so changes made through
				// this list, such as in SelectHairDataSet, also reach the parsed list until the
				// next parse.
				cureent_equipment_data_list_ = equipment_hair_data_list_.Where(d => d.category == (int)select_category_).ToList();
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				cureent_equipment_data_list_ = equipment_item_data_list_.Where(d => d.category == (int)select_category_).ToList();
			}
			else if(select_category_ == CA.EquipCategory.MascotR
			          || select_category_ == CA.EquipCategory.MascotL)
			{
				// Left and right mascot categories are listed together, so the same items appear
				// whichever side is selected; the upper pair is grouped the same way just below.
				cureent_equipment_data_list_ = equipment_data_list_.Where(d => d.category == (int)CA.EquipCategory.MascotR
				                                                             || d.category == (int)CA.EquipCategory.MascotL).ToList();
			}
			else if(select_category_ == CA.EquipCategory.MascotRU
			          || select_category_ == CA.EquipCategory.MascotLU)
			{
				cureent_equipment_data_list_ = equipment_data_list_.Where(d => d.category == (int)CA.EquipCategory.MascotRU
				                                                             || d.category == (int)CA.EquipCategory.MascotLU).ToList();
			}
			else
			{
				cureent_equipment_data_list_ = equipment_data_list_.Where(d => d.category == (int)select_category_).ToList();
			}
			switch(select_category_)
			{
				case CA.EquipCategory.Item:
					break;
				default:
					List<AvatarData> avatars = GameSystem.user.display_avatar.avatars;
					AvatarData data = avatars[(int)select_category_];
					List<EquipmentData> equip_data = AppGameData.temporary.equipment_data_list.Where(da => da.id == data.avatar_id).ToList();
					equip_data = equip_data.Where(da => da.category == data.avatar_category_id).ToList();
					equip_data = equip_data.Where(da => da.color == data.avatar_color_id).ToList();
					break;
			}
			// Both empty labels are switched together, whichever list is on screen; the item list
			// has no such label.
			if (cureent_equipment_data_list_.Count == 0)
			{
				coordinate_buy_list_obj_.non_item_label_.gameObject.SetActive(true);
				hair_buy_list_obj_.non_item_label_.gameObject.SetActive(true);
			}
			else
			{
				coordinate_buy_list_obj_.non_item_label_.gameObject.SetActive(false);
				hair_buy_list_obj_.non_item_label_.gameObject.SetActive(false);
			}
			for (int i = 0; i < cureent_equipment_data_list_.Count; i++)
			{
				// Every category spawns the same row prefab; only the parent changes below.
				Transform obj_trans = manager_.scene_controller_.PoolObjectCreate(coordinate_buy_list_obj_.buy_list_trans_);
				ShopCoordinateList coordinate_item = obj_trans.GetComponent<ShopCoordinateList>();
				ButtonTemplate item_button = obj_trans.GetComponent<ButtonTemplate>();
				// The row index is the key that every detail, cost check and purchase method uses
				// to read cureent_equipment_data_list_.
				item_button.return_flag = i;
				item_button.SetDelegate(SelectCoordinateButton);
				item_button_list_.Add(item_button);
				coordinate_item.SetData(cureent_equipment_data_list_[i]);
				obj_trans.localScale = Vector3.one;
				
				if (select_category_ == CA.EquipCategory.hair)
				{
					obj_trans.parent = hair_buy_list_obj_.list_base_trans_;
				}
				else if (select_category_ == CA.EquipCategory.Item)
				{
					obj_trans.parent = item_buy_list_obj_.list_base_trans_;
				}
				else
				{
					obj_trans.parent = coordinate_buy_list_obj_.list_base_trans_;
				}
                
				coordinate_buy_list_.Add(coordinate_item);
				coordinate_buy_trans_list_.Add(obj_trans);
			}
			// The grid is repositioned after every row has been parented, so it lays out the full
			// set.
			if (select_category_ == CA.EquipCategory.hair)
			{
				hair_buy_list_obj_.grid_.Reposition();
				if (reset_pos == true)
				{
					hair_buy_list_obj_.scroll_view_.ResetPosition();
				}
                // Switching the list root off and on makes its children run their disable and
                // enable callbacks again after the rebuild.
                hair_buy_list_obj_.list_base_trans_.gameObject.SetActive(false);
                hair_buy_list_obj_.list_base_trans_.gameObject.SetActive(true);
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				item_buy_list_obj_.grid_.Reposition();
				if (reset_pos == true)
				{
					item_buy_list_obj_.scroll_view_.ResetPosition();
				}
                item_buy_list_obj_.list_base_trans_.gameObject.SetActive(false);
                item_buy_list_obj_.list_base_trans_.gameObject.SetActive(true);
			}
			else
			{
                coordinate_buy_list_obj_.grid_.Reposition();
                if (reset_pos == true)
				{
					coordinate_buy_list_obj_.scroll_view_.ResetPosition();
				}
				coordinate_buy_list_obj_.list_base_trans_.gameObject.SetActive(false);
				coordinate_buy_list_obj_.list_base_trans_.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Sets the category icon on the coordinate list. Hair and item leave the sprite as it was,
		/// as do GrimoireKey and max, which no case lists.
		/// </summary>
		private void CategorySpriteSet()
		{
			switch (select_category_)
			{
				case CA.EquipCategory.cane:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_00";
					break;
				case CA.EquipCategory.hat:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_01";
					break;
				case CA.EquipCategory.cloak:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_02";
					break;
				case CA.EquipCategory.cloth:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_03";
					break;
				case CA.EquipCategory.Shoes:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_04";
					break;
				case CA.EquipCategory.accessory:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_11";
					break;
				case CA.EquipCategory.accessory_eye:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_10";
					break;
				case CA.EquipCategory.accessory_hair:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_09";
					break;
				case CA.EquipCategory.hair:
					break;
				case CA.EquipCategory.Item:
					break;
				case CA.EquipCategory.MascotRU:
				case CA.EquipCategory.MascotLU:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_12";
					break;
				case CA.EquipCategory.MascotR:
				case CA.EquipCategory.MascotL:
					coordinate_buy_list_obj_.select_type_sprite_.spriteName = "wearicon_13";
					break;
			}
		}

		/// <summary>
		/// Mascot tab handler: flag 0 opens the upper mascots (MascotLU, tag 7) and flag 1 the
		/// lower ones (MascotL, tag 8). Any other flag gives category max with tag 7 and passes the
		/// flag on as the mascot tab index.
		/// </summary>
		private void MascotCategorySelectButton(int in_flag)
		{
			CA.EquipCategory category = CA.EquipCategory.max;
			int tag = 7;
			switch(in_flag)
			{
				case 0:
					category = CA.EquipCategory.MascotLU;
					tag = 7;
					break;
				case 1:
					tag = 8;
					category = CA.EquipCategory.MascotL;
					break;
			}
            CoordinateBuyListView(category, tag, in_flag);
		}

		/// <summary>
		/// Equipment tab handler: flags 0 to 6 select cane, cloak, cloth, shoes, hair accessory,
		/// eye accessory and other accessory. The flag becomes select_tag_, and any other value
		/// leaves the category at max.
		/// </summary>
		private void CategorySelectButton (int flag)
		{
			CA.EquipCategory category = CA.EquipCategory.max;
			switch (flag)
			{
				case 0:
					category = CA.EquipCategory.cane;
					break;
				case 1:
					category = CA.EquipCategory.cloak;
					break;
				case 2:
					category = CA.EquipCategory.cloth;
					break;
				case 3:
					category = CA.EquipCategory.Shoes;
					break;
				case 4:
					category = CA.EquipCategory.accessory_hair;
					break;
				case 5:
					category = CA.EquipCategory.accessory_eye;
					break;
				case 6:
					category = CA.EquipCategory.accessory;
					break;
			}
			CoordinateBuyListView(category, flag);
		}

		/// <summary>
		/// Returns the user's owned equipment matching the category, id and color of one avatar
		/// slot; empty when none match.
		/// </summary>
		private List<EquipmentData> GetEquipData(AvatarData in_avater)
		{
			List<EquipmentData> equip_list = AppGameData.temporary.equipment_data_list.
                                            Where(d => d.category == in_avater.avatar_category_id).
                                            Where(d => d.id == in_avater.avatar_id).
                                            Where(d => d.color == in_avater.avatar_color_id).ToList();
			return equip_list;
		}

		/// <summary>
		/// Fills the stat comparison of the equipment popup. The current item is the one in the
		/// performance slot if it is owned, else the one in the display slot, else a blank
		/// EquipmentData. It builds six rows in the order MP, speed, prophecy, protection, PP and
		/// capture rate, and product_param_text_ must not have more than six entries.
		/// </summary>
		private void SetCurrentItemName()
		{
			int category = (int)select_category_;
			AvatarData avater_data = GameSystem.user.avatar.avatars[category];
			EquipmentData equip_data = cureent_equipment_data_list_[(temporary_select_num_)];
			EquipmentData current_equip_data;
			List<EquipmentData> equip_list = GetEquipData(avater_data);
			if(equip_list.Count > 0)
			{
				current_equip_data = equip_list[0];
			}
			else
			{
				avater_data = GameSystem.user.display_avatar.avatars[category];
				equip_list = GetEquipData(avater_data);
				if(equip_list.Count > 0)
				{
					current_equip_data = equip_list[0];
				}
				else
				{
					current_equip_data = new EquipmentData();
				}
			}
			List<ParameterTextData> text_list = new List<ParameterTextData>();
			text_list.Add(GetParameterText(current_equip_data.mp, equip_data.mp, 0));
			text_list.Add(GetParameterText(current_equip_data.agi, equip_data.agi, 1));
			text_list.Add(GetParameterText(current_equip_data.propecy, equip_data.propecy, 2));
			text_list.Add(GetParameterText(current_equip_data.protection, equip_data.protection, 3));
			text_list.Add(GetParameterText(current_equip_data.addPp, equip_data.addPp, 4));
			text_list.Add(GetParameterText(current_equip_data.arcanaCaptureUp, equip_data.arcanaCaptureUp, 5));
			for (int i = 0; i < select_product_data_obj_.product_param_text_.Count; i++)
			{
				select_product_data_obj_.product_param_text_[i].name.text = text_list[i].name;
				select_product_data_obj_.product_param_text_[i].before.text = text_list[i].before;
				select_product_data_obj_.product_param_text_[i].after.text = text_list[i].after;
				// Only a changed value gets an outline; GetColorData returns line_pt 0 when the
				// two values are equal.
				if (text_list[i].line_pt > 0)
				{
					select_product_data_obj_.product_param_text_[i].after.effectStyle = UILabel.Effect.Outline8;
					select_product_data_obj_.product_param_text_[i].after.effectDistance = new Vector2(text_list[i].line_pt, text_list[i].line_pt);
					select_product_data_obj_.product_param_text_[i].after.effectColor = text_list[i].line_color;
				}
				else
				{
					select_product_data_obj_.product_param_text_[i].after.effectStyle = UILabel.Effect.None;
				}
			}
		}

		/// <summary>
		/// Fills the equipment detail popup for list index select_num and starts its preview.
		/// Prices are formatted with "#,0", so 12000 shows as "12,000G". A price of -1 or less
		/// hides that currency's box.
		/// </summary>
		private void SelectCoordinateDataSet (int select_num)
		{
			zoom_avater_.gameObject.SetActive(true);
			avater_zoom_button_.gameObject.SetActive(true);
			avater_zoom_button_.SetDelegate(AvaterZoomButton);
			temporary_select_num_ = select_num;
			SetCurrentItemName();
			select_product_data_obj_.product_item_name_.text = cureent_equipment_data_list_[select_num].name;
			select_product_data_obj_.product_description_.text = cureent_equipment_data_list_[select_num].description;
			select_product_data_obj_.product_gold_label_.text = cureent_equipment_data_list_[select_num].gold_buy.ToString("#,0") + "G";
			select_product_data_obj_.product_amethyst_label_.text = cureent_equipment_data_list_[select_num].amethyst_buy.ToString("#,0") + "こ";
			select_product_data_obj_.product_amethyst_sprite_.spriteName = "shop_buybtn_01";
			select_product_data_obj_.product_amethyst_button_.collider.enabled = true;
			// With fewer amethysts than the price, the amethyst button leads to the
			// insufficient-amethyst popup instead of the cost check.
			if (GameSystem.user.item_data.amethyst < cureent_equipment_data_list_[select_num].amethyst_buy)
			{
				select_product_data_obj_.product_amethyst_button_.SetDelegate(NonAmethystNumButton);
			}
			else
			{
				select_product_data_obj_.product_amethyst_button_.SetDelegate(CoordinateAmethyseButton);
			}
			if (cureent_equipment_data_list_[select_num].gold_buy <= -1)
			{
				select_product_data_obj_.gold_base_obj_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.gold_base_obj_.SetActive(true);
			}
			if (cureent_equipment_data_list_[select_num].amethyst_buy <= -1)
			{
				select_product_data_obj_.amethyst_base_obj_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.amethyst_base_obj_.SetActive(true);
			}
			// Layout: with both boxes shown, gold goes on top and amethyst below; with only one
			// shown, it takes the top slot. With neither shown, positions are left as they were.
			Vector3 gold_pos = new Vector3(-160f, 0f, 0f);
			Vector3 amethyst_pos = new Vector3(-160f, -180f, 0f);
			if (select_product_data_obj_.gold_base_obj_.activeSelf && select_product_data_obj_.amethyst_base_obj_.activeSelf)
			{
				select_product_data_obj_.gold_base_obj_.transform.localPosition = gold_pos;
				select_product_data_obj_.amethyst_base_obj_.transform.localPosition = amethyst_pos;
			}
			else if(!select_product_data_obj_.gold_base_obj_.activeSelf && select_product_data_obj_.amethyst_base_obj_.activeSelf)
			{
				select_product_data_obj_.amethyst_base_obj_.transform.localPosition = gold_pos;
			}
			else if(select_product_data_obj_.gold_base_obj_.activeSelf && !select_product_data_obj_.amethyst_base_obj_.activeSelf)
			{
				select_product_data_obj_.gold_base_obj_.transform.localPosition = gold_pos;
			}
			select_product_data_obj_.product_gold_button_.return_flag = select_num;
			select_product_data_obj_.product_gold_button_.SetDelegate(CoordinateGoldBuyButton);
			select_product_data_obj_.product_amethyst_button_.return_flag = select_num;
			// When gold is short, the gold button is greyed with sprite "shop_buybtn_04" and taken
			// out of the layer; its delegate stays on CoordinateGoldBuyButton.
			if (GameSystem.user.item_data.money < cureent_equipment_data_list_[select_num].gold_buy)
			{
				select_product_data_obj_.product_gold_sprite_.spriteName = "shop_buybtn_04";
				select_product_data_obj_.product_gold_button_.OutLayer();
			}
			else
			{
				select_product_data_obj_.product_gold_sprite_.spriteName = "shop_buybtn_02";
				select_product_data_obj_.product_gold_button_.ResetLayer();
			}
			// The preview starts only after every label and button of the popup has been set.
			SetID(select_num);
		}

		/// <summary>
		/// Hairstyle version of SelectCoordinateDataSet, using the hair widgets and slightly higher
		/// box positions.
		/// </summary>
		private void SelectHairDataSet (int select_num)
		{
			zoom_avater_.gameObject.SetActive(true);
			avater_zoom_button_.gameObject.SetActive(true);
			avater_zoom_button_.SetDelegate(AvaterZoomButton);
			temporary_select_num_ = select_num;
			select_product_data_obj_.hair_name_label_.text = cureent_equipment_data_list_[select_num].name;
			select_product_data_obj_.hair_description_.text = cureent_equipment_data_list_[select_num].description;
			select_product_data_obj_.hair_amethyst_label_.text = cureent_equipment_data_list_[select_num].amethyst_buy.ToString("#,0") + "こ";
			select_product_data_obj_.hair_amethyst_button_.return_flag = select_num;
			select_product_data_obj_.hair_gold_label_.text = cureent_equipment_data_list_[select_num].gold_buy.ToString("#,0") + "G";
			select_product_data_obj_.hair_gold_button_.SetDelegate(HairGoldButton);
			select_product_data_obj_.hair_gold_button_.return_flag = select_num;
			// A hairstyle with both prices at 0 gets amethyst -1, so only the gold box appears,
			// reading "0G". The change is made on the shared entry, so it stays until the next
			// parse.
			if (cureent_equipment_data_list_[select_num].gold_buy == 0 && cureent_equipment_data_list_[select_num].amethyst_buy == 0)
			{
				cureent_equipment_data_list_[select_num].amethyst_buy = -1;
			}
			if (cureent_equipment_data_list_[select_num].gold_buy <= -1)
			{
				select_product_data_obj_.hair_gold_base_obj_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.hair_gold_base_obj_.SetActive(true);
			}
			if (cureent_equipment_data_list_[select_num].amethyst_buy <= -1)
			{
				select_product_data_obj_.hair_amethyst_base_obj_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.hair_amethyst_base_obj_.SetActive(true);
			}
			Vector3 gold_pos = new Vector3(-160f, 50f, 0f);
			Vector3 amethyst_pos = new Vector3(-160f, -140f, 0f);
			if (select_product_data_obj_.hair_gold_base_obj_.activeSelf && select_product_data_obj_.hair_amethyst_base_obj_.activeSelf)
			{
				select_product_data_obj_.hair_gold_base_obj_.transform.localPosition = gold_pos;
				select_product_data_obj_.hair_amethyst_base_obj_.transform.localPosition = amethyst_pos;
			}
			else if (!select_product_data_obj_.hair_gold_base_obj_.activeSelf && select_product_data_obj_.hair_amethyst_base_obj_.activeSelf)
			{
				select_product_data_obj_.hair_amethyst_base_obj_.transform.localPosition = gold_pos;
			}
			else if (select_product_data_obj_.hair_gold_base_obj_.activeSelf && !select_product_data_obj_.hair_amethyst_base_obj_.activeSelf)
			{
				select_product_data_obj_.hair_gold_base_obj_.transform.localPosition = gold_pos;
			}
			if (GameSystem.user.item_data.amethyst < cureent_equipment_data_list_[select_num].amethyst_buy)
			{
				select_product_data_obj_.hair_amethyst_button_.SetDelegate(NonAmethystNumButton);
			}
			else
			{
				select_product_data_obj_.hair_amethyst_button_.SetDelegate(HairAmethystButton);
			}
			if (GameSystem.user.item_data.money < cureent_equipment_data_list_[select_num].gold_buy)
			{
				select_product_data_obj_.hair_product_gold_sprite_.spriteName = "shop_buybtn_04";
				select_product_data_obj_.hair_gold_button_.OutLayer();
			}
			else
			{
				select_product_data_obj_.hair_product_gold_sprite_.spriteName = "shop_buybtn_02";
				select_product_data_obj_.hair_gold_button_.ResetLayer();
			}
			SetID(select_num);
		}

		/// <summary>
		/// Picks the user's amethyst or gold balance by currency and gives the count that balance
		/// affords.
		/// </summary>
		private int GetCanBuyNum(bool is_gold, int price, int max = 99, bool limit_over = false)
		{
			int has_value = !is_gold ? GameSystem.user.item_data.amethyst : GameSystem.user.item_data.money;
			return CalcCanBuyNum(has_value, price, max, limit_over);
		}

		/// <summary>
		/// A price of 0 or less, or limit_over, returns max_num. Otherwise the result is the
		/// balance divided by the price, rounded down and capped. For example, 1,000 at 300 gives
		/// 3, and 50,000 at 300 gives 166, capped to 99.
		/// </summary>
		private int CalcCanBuyNum(int has_value, int price, int max_num, bool limit_over)
		{
			if (price <= 0 || limit_over)
			{
				return max_num;
			}
			int buy_num = has_value / price;
			return Mathf.Min(buy_num, max_num);
		}

		/// <summary>
		/// Fills the skill item popup, which has a quantity drum and no avatar preview. Gold is
		/// preferred: when the gold price is 0 or more, only the gold box shows. Amethyst shows
		/// only when there is no gold price. is_back keeps the drum count when returning from the
		/// insufficient-amethyst popup.
		/// </summary>
		private void SelectItemDataSet(int select_num, bool is_back = false)
		{
			bool is_gold = false;
			int price = 0;
			zoom_avater_.gameObject.SetActive(false);
			avater_zoom_button_.gameObject.SetActive(false);
			temporary_select_num_ = select_num;
			manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_09").text, 275, 150, null);
			select_product_data_obj_.item_name_label_.text = cureent_equipment_data_list_[select_num].name;
			select_product_data_obj_.item_description_.text = cureent_equipment_data_list_[select_num].description;
			select_product_data_obj_.item_possesion_number_.text = cureent_equipment_data_list_[select_num].quantity.ToString("#,0") + "こ";
			select_product_data_obj_.item_amethyst_label_.text = cureent_equipment_data_list_[select_num].amethyst_buy.ToString("#,0") + "こ";
			select_product_data_obj_.item_amethyst_button_.return_flag = select_num;
			select_product_data_obj_.item_gold_label_.text = cureent_equipment_data_list_[select_num].gold_buy.ToString("#,0") + "G";
			select_product_data_obj_.item_gold_button_.SetDelegate(ItemGoldButton);
			select_product_data_obj_.item_gold_button_.return_flag = select_num;
			if (cureent_equipment_data_list_[select_num].gold_buy <= -1)
			{
				select_product_data_obj_.item_gold_base_obj_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.item_gold_base_obj_.SetActive(true);
				// 購入手段としてアメジストよりゴールドを優先する
				is_gold = true;
			}
			// When both prices are -1 or less, both boxes are hidden, is_gold stays false and the
			// unit price used below is the negative amethyst price.
			if (is_gold || cureent_equipment_data_list_[select_num].amethyst_buy <= -1)
			{
				select_product_data_obj_.item_amethyst_base_obj_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.item_amethyst_base_obj_.SetActive(true);
				is_gold = false;
			}
			// 総額表示用に１個あたりの値段を決めておく
			price = !is_gold ? 
				cureent_equipment_data_list_[select_num].amethyst_buy : cureent_equipment_data_list_[select_num].gold_buy;
			int init_drum_num = 1;
			if (is_back == true)
			{
				// Returning from the amethyst popup keeps the count already on the drum instead of
				// resetting it to 1.
				init_drum_num = select_product_data_obj_.item_drum_roll_.GetDrumNum();
			}
			// 所持金額で購入できる数を取得する
			int buy_num = GetCanBuyNum(is_gold, price);
            // The drum receives the owned quantity, the starting count, the affordable count and
            // the limit of 99. Its change callback recomputes the total with the currency and unit
            // price captured here.
            select_product_data_obj_.item_drum_roll_.Initialize(cureent_equipment_data_list_[select_num].quantity, init_drum_num, buy_num, 99, delegate 
			{
				CheckDrumRoll(is_gold, price);
			});
			// ボタンの表示を整える
			CheckCanBuyItemByAmethyst(cureent_equipment_data_list_[select_num].amethyst_buy);
			CheckCanBuyItemByGold(cureent_equipment_data_list_[select_num].gold_buy);
		}

		/// <summary>
		/// A count of 0 greys the amethyst button and takes it out of the layer; the default -1
		/// means no count yet, and the button stays enabled. The delegate then depends on the
		/// balance: below the price it opens the insufficient-amethyst popup, otherwise it opens
		/// the cost check.
		/// </summary>
		private void CheckCanBuyItemByAmethyst(int price, int count_num = -1)
		{
			if (count_num == 0)
			{
				select_product_data_obj_.item_amethyst_button_.ui_sprite.spriteName = "shop_buybtn_03";
				select_product_data_obj_.item_amethyst_button_.OutLayer();
			}
			else
			{
				select_product_data_obj_.item_amethyst_button_.ui_sprite.spriteName = "shop_buybtn_01";
				select_product_data_obj_.item_amethyst_button_.ResetLayer();
			}
			if (GameSystem.user.item_data.amethyst < price)
			{
				select_product_data_obj_.item_amethyst_button_.SetDelegate(NonAmethystNumButton);
			}
			else
			{
				select_product_data_obj_.item_amethyst_button_.SetDelegate(ItemAmethystButton);
			}
		}

		/// <summary>
		/// The gold button is greyed and taken out of the layer when the balance is below the price
		/// or the count is 0.
		/// </summary>
		private void CheckCanBuyItemByGold(int price, int count_num = -1)
		{
			if (GameSystem.user.item_data.money < price || count_num == 0)
			{
				select_product_data_obj_.item_product_gold_sprite_.spriteName = "shop_buybtn_04";
				select_product_data_obj_.item_gold_button_.OutLayer();
			}
			else
			{
				select_product_data_obj_.item_product_gold_sprite_.spriteName = "shop_buybtn_02";
				select_product_data_obj_.item_gold_button_.ResetLayer();
			}
		}

		/// <summary>
		/// Builds one comparison row. The after value is the user's total minus the equipped item's
		/// value plus the new item's value. For example, total MP 120, equipped 10 and new 25 give
		/// 135; the difference of +15 turns the after text cyan with a width-2 outline. Texts use
		/// NGUI color tags closed by "[-]". Only type 5 adds "%", and a "+" is added when type
		/// equals Master.UserStatus.arcanaCaptureUp and the value rises.
		/// </summary>
		private ParameterTextData GetParameterText(int current_value, int next_value, int type)
		{
			ParameterTextData text_data = new ParameterTextData();
			ParameterTextData line_color_data = new ParameterTextData();
			string name = string.Empty;
			int total_value = 0;
			string row_square = "[000000]";
			string rektto = "[-]";
			string kaku = string.Empty;
			string plus = string.Empty;
			switch (type)
			{
				case 0:
					name = "最大MP";
					total_value = GameSystem.user.GetTotalMP();
					break;
				case 1:
					name = "素早さ";
					total_value = GameSystem.user.GetTotalSpeed();
					break;
				case 2:
					name = "予知力";
					total_value = GameSystem.user.GetTotalProphecy();
					break;
				case 3:
					name = "神加護";
					total_value = GameSystem.user.GetTotalProtection();
					break;
				case 4:
					name = "最大PP";
					total_value = GameSystem.user.GetTotalPP();
					break;
				case 5:
					name = "捕獲率";
					total_value = GameSystem.user.GetTotalArcanaCaptureUp();
					kaku = "%";
					break;
			}
			int after_value = (total_value - current_value) + next_value;
			string tte = GetColorCode(next_value - current_value);
			line_color_data = GetColorData(next_value - current_value);
			if (type == (int)Master.UserStatus.arcanaCaptureUp && after_value > total_value)
			{
				plus = "+";
			}
			text_data.name = string.Format("{0}{1}{2}", row_square, name, rektto);
			text_data.before = string.Format("{0}{1}{2}{3}", row_square, total_value, kaku, rektto);
			text_data.after = string.Format("{0}{1}{2}{3}{4}", tte, plus, after_value, kaku, rektto);
			text_data.line_color = line_color_data.line_color;
			text_data.line_pt = line_color_data.line_pt;
			return text_data;
		}

		/// <summary>
		/// NGUI color tag for the after value: cyan for a rise, dark red for a drop, black when
		/// unchanged.
		/// </summary>
		private string GetColorCode(int value)
		{
			if(value > 0)
			{
				return "[00FFFF]";
			}
			else if(value < 0)
			{
				return "[a00000]";
			}
			return "[000000]";
		}

		/// <summary>
		/// Outline for the after label: grey at width 2 for a rise, light at width 1 for a drop,
		/// width 0 (no outline) when unchanged.
		/// </summary>
		private ParameterTextData GetColorData (int value)
		{
			ParameterTextData color_data = new ParameterTextData();
			if (value > 0)
			{
				color_data.line_color = new Color(0.25f, 0.25f, 0.25f);
				color_data.line_pt = 2;
			}
			else if (value < 0)
			{
				color_data.line_color = new Color(0.749f, 0.705f, 0.705f);
				color_data.line_pt = 1;
			}
			else
			{
				color_data.line_color = new Color();
				color_data.line_pt = 0;
			}
			return color_data;
		}

		
		/// <summary>
		/// Shared handler of the three change buttons; the flag is an AvaterChangeType value.
		/// </summary>
		private void AvaterEquipmentDataSet(int in_change_type)
		{
			StartCoroutine(DecisionAvater(in_change_type));
		}

		/// <summary>
		/// Buys a hairstyle. The arguments are stored first so the retry can repeat them. On
		/// success it closes the popups, shows the completion popup, writes the previewed id and
		/// color into both avatar lists and hair_id, and refetches the shop list. Each result
		/// branch calls BackLayer once to balance the NextLayer at the start.
		/// </summary>
		private IEnumerator HairBuyApi(int hair_id, int buy_type)
		{
			GameSystem.button_controller.NextLayer();
			save_hair_id_ = hair_id;
			save_hair_buy_type_ = buy_type;
			API.HairBuyAPI api = new API.HairBuyAPI(this);
			API.HairBuyAPI.PostParam post_param = new API.HairBuyAPI.PostParam();
			post_param.buyItemId = hair_id;
			post_param.buyType = (uint)buy_type;
			api.SetPostParam(post_param);
			yield return StartCoroutine(api.RequestToPost());
			int error_code = 0;
			if(api.data != null)
			{
				error_code = api.data.code;
			}
			else if(api.error_data != null)
			{
				error_code = api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			if (error_code == API.ErrorCode.Success)
			{
				GameSystem.button_controller.BackLayer();
				select_product_data_obj_.base_object_.SetActive(false);
				select_product_data_obj_.hair_pop_object_.SetActive(false);
				cost_check_obj_.base_object_.SetActive(false);
				equipment_complete_obj_.base_object_.SetActive(true);
				android_back_key_.SetSendMessageObject(equipment_complete_obj_.ok_button_.gameObject, "OnClick");
				manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_02").text, 500, 150, null);
				int category = (int)select_category_;
				// The hair slot takes reflection_id_ and reflection_color_, which SetID set from
				// this hairstyle when its popup opened.
				display_avatar_[category].avatar_id = reflection_id_;
				display_avatar_[category].avatar_color_id = reflection_color_;
				performance_avatar_[category].avatar_id = reflection_id_;
				performance_avatar_[category].avatar_color_id = reflection_color_;
				GameSystem.user.display_avatar.avatars = display_avatar_;
				GameSystem.user.avatar.avatars = performance_avatar_;
                GameSystem.user.parameter.hair_id = save_hair_id_;
				GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.HairBuy);
				StartCoroutine(EquipmentDataApi());
			}
			else if(error_code == API.ErrorCode.Other)
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, HairBuyCodeErrorButton, 100);
			}
			else
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, HairBuyErrorButton, null, 100);
			}
		}

		private void HairBuyCodeErrorButton (int flag)
		{
			StartCoroutine(HairBuyApi(save_hair_id_, save_hair_buy_type_));
		}

		private void HairBuyErrorButton (int flag)
		{
			
		}

		/// <summary>
		/// Buys count_num units of a skill item with the given currency. On success it rebuilds the
		/// list, closes the popups, shows the completion popup and stores the server's value as the
		/// owned quantity, adding a record on the first purchase. It then parses the cache again,
		/// so quantities and the sold-out mark at 99 are recomputed.
		/// </summary>
		private IEnumerator SkillBuyApi(int item_id, int buy_type, int count_num)
		{
			GameSystem.button_controller.NextLayer();
			save_item_id_ = item_id;
			save_item_buy_type_ = buy_type;
			save_item_count_num_ = count_num;
			API.SkillBuyAPI api = new API.SkillBuyAPI(this);
			API.SkillBuyAPI.PostParam post_param = new API.SkillBuyAPI.PostParam();
			post_param.buyItemId = item_id;
			post_param.buyType = (uint)buy_type;
			post_param.value = count_num;
			api.SetPostParam(post_param);
			yield return StartCoroutine(api.RequestToPost());
			int error_code = 0;
			if(api.data != null)
			{
				error_code = api.data.code;
			}
			else if(api.error_data != null)
			{
				error_code = api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			if (error_code == API.ErrorCode.Success)
			{
				// This rebuild still uses the quantities from before the purchase; the updated
				// ones reach the rows when the completion path rebuilds the list again.
				CreateCoordinateBuyList(false);
				GameSystem.button_controller.BackLayer();
				select_product_data_obj_.base_object_.SetActive(false);
				select_product_data_obj_.item_pop_object_.SetActive(false);
				cost_check_obj_.base_object_.SetActive(false);
				equipment_complete_obj_.base_object_.SetActive(true);
				android_back_key_.SetSendMessageObject(equipment_complete_obj_.ok_button_.gameObject, "OnClick");
				API.EquipUserSkillItem skill_item = GetUserSkillItem(item_id);
				if (skill_item == null)
				{
					AddUserSkillItem(item_id, api.data.value);
				}
				else
				{
					skill_item.quantity = api.data.value;
				}
				ApiEquipmentData();
				manager_.shop_teacher.speech_balloon
				.Open(GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_10").text, 500, 
				      150, null);
				GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ItemBuy);
			}
			else if(error_code == API.ErrorCode.Other)
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, SkillBuyCodeErrorButton, 100);
			}
			else
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, SkillBuyErrorButton, null, 100);
			}
		}

		private void SkillBuyCodeErrorButton (int flag)
		{
			StartCoroutine(SkillBuyApi(save_item_id_, save_item_buy_type_, save_item_count_num_));
		}

		private void SkillBuyErrorButton (int flag)
		{
			
		}

		/// <summary>
		/// Turns avatar slots into equip ids for UpdateTitleAPI, one per category from
		/// AvatarUtil.GetEquipCategorys and in that order. A slot matches owned equipment by user
		/// sex, id, color and the category mapped through GetAvatarCategory. No match gives 0.
		/// </summary>
		private List<int> GetCategoryIdList(List<AvatarData> in_avater_data_list)
		{
			int[] category_list = AvatarUtil.GetEquipCategorys();
			List<int> header_equipid_list = new List<int>();
			foreach (var category in category_list)
			{
				AvatarData avater_data = in_avater_data_list[category];
				
				var data = AppGameData.temporary.equipment_data_list
                                        .Where(da => da.sex == GameSystem.user.parameter.sex)
					                     .Where(da => da.id == avater_data.avatar_id)
					                     .Where(da => da.category == AvatarUtil.GetAvatarCategory(avater_data.avatar_category_id))
					                     .Where(da => da.color == avater_data.avatar_color_id).ToList();
				int equipID = 0;
				if (data.Count > 0)
				{
                    equipID = data.First().equip_id;
				}
				header_equipid_list.Add(equipID);
			}
			// Entry 2 of 0 or less is replaced by the default inner id for the user's sex, so the
			// request never sends 0 in that position.
			if (header_equipid_list[2] <= 0)
			{
				header_equipid_list[2] = (GameSystem.user.parameter.sex != (int)CharacterMakeing.CharacterMakeingController.SexType.kMan) ?
						AvatarUtil.WOMAN_INNER : AvatarUtil.MAN_INNER;
			}
			return header_equipid_list;
		}

		/// <summary>
		/// Applies the previewed item to the lists chosen by in_change_type. It saves each slot's
		/// old id and color, writes the reflection values and builds the equipDisplay or equip id
		/// lists, then posts them with the muffler flag. On success it publishes the lists and
		/// updates or restores textures. On failure the slots are restored before the error popup,
		/// and for ErrorCode.Other the retry restarts this coroutine with the same type.
		/// </summary>
		private IEnumerator DecisionAvater(int in_change_type)
		{
			GameSystem.button_controller.NextLayer();
            API.TitleData param = new API.TitleData();
			int category = (int)select_category_;
            if (IsAppearance(in_change_type)
                || in_change_type == (int)AvaterChangeType.kAll)
            {
                // The old value is saved before it is overwritten, so RecoveryAvaterData can undo
                // the write on failure.
                save_api_data_.avatar_id_ = display_avatar_[category].avatar_id;
                save_api_data_.avatar_color_id_ = display_avatar_[category].avatar_color_id;
                display_avatar_[category].avatar_id = reflection_id_;
                display_avatar_[category].avatar_color_id = reflection_color_;
                param.equipDisplay = GetCategoryIdList(display_avatar_);
            }
            if (IsPerformance(in_change_type)
                || in_change_type == (int)AvaterChangeType.kAll)
            {
                save_performance_data.avatar_id_ = performance_avatar_[category].avatar_id;
                save_performance_data.avatar_color_id_ = performance_avatar_[category].avatar_color_id;
                performance_avatar_[category].avatar_id = reflection_id_;
                performance_avatar_[category].avatar_color_id = reflection_color_;
                param.equip = GetCategoryIdList(performance_avatar_);
            }
			API.UpdateTitleAPI api = new API.UpdateTitleAPI(this);
			param.mufflerFlag = GameSystem.user.display_avatar.muffler ? (int)Master.Muffler.ON : (int)Master.Muffler.NONE;
            api.SetPostParam(param);
            yield return StartCoroutine(api.RequestToPost());
			int error_code = 0;
			if(api == null)
			{
				error_code = -1;
			}
			else if(api.data != null)
			{
				error_code = api.data.code;
			}
			else if(api.error_data != null)
			{
				error_code = api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			if (error_code == API.ErrorCode.Success)
			{
				GameSystem.button_controller.BackLayer();
				if (in_change_type == (int)AvaterChangeType.kAll)
				{
					GameSystem.user.display_avatar.avatars = display_avatar_;
					GameSystem.user.avatar.avatars = performance_avatar_;
					// After an appearance or all apply, the new mascots become the snapshot that
					// later previews restore to.
					UpdateMascotTexture();
				}
				else if(IsAppearance(in_change_type))
				{
					GameSystem.user.display_avatar.avatars = display_avatar_;
					UpdateMascotTexture();
				}
				else if(IsPerformance(in_change_type))
				{
					GameSystem.user.avatar.avatars = performance_avatar_;
					// A performance-only apply leaves the display list unchanged, so the preview
					// textures go back to their pre-preview state.
					ChagenPreviousAvatar();
				}
				equipment_select_obj_.base_object_.SetActive(false);
				equipment_select_type_obj_.base_object_.SetActive(false);
				equipment_complete_obj_.base_object_.SetActive(true);
				android_back_key_.SetSendMessageObject(equipment_complete_obj_.ok_button_.gameObject, "OnClick");
				GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_03");
				string message = table.text;
				if(in_change_type == (int)AvaterChangeType.kAppearance)
				{
					GameTextBank.TextTable t_1 = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_14");
					message = t_1.text;
				}
				else if(in_change_type == (int)AvaterChangeType.kPerformance)
				{
					message = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_15").text;

				}
				manager_.shop_teacher.speech_balloon.Open(message, 500, 150, null);
				// Right mascot categories set by SelectMascot are folded back to MascotL or
				// MascotLU, so the list and back paths that follow use the left categories.
				if(AvatarUtil.IsMascotCategory((int)select_category_))
				{
					if(select_category_ == CA.EquipCategory.MascotR)
					{
						select_category_ = CA.EquipCategory.MascotL;
					}
					else if(select_category_ == CA.EquipCategory.MascotRU)
					{
						select_category_ = CA.EquipCategory.MascotLU;
					}
				}
			}
			else if(error_code == API.ErrorCode.Other)
			{
				GameSystem.button_controller.BackLayer();
				RecoveryAvaterData(in_change_type, category);
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, (in_code)=>{StartCoroutine(DecisionAvater(in_change_type));}, 100);
			}
			else
			{
				GameSystem.button_controller.BackLayer();
				RecoveryAvaterData(in_change_type, category);
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null,null,	100);
			}
		}

		/// <summary>
		/// Undoes a preview: the avatar texture gets the pixels of the copy SetID made, and the
		/// selected left mascot slot gets its snapshot back, or is emptied if the snapshot is null.
		/// Other categories only restore the avatar texture.
		/// </summary>
		private void ChagenPreviousAvatar()
		{
			if(texture_avatar_ != null)
			{
				character_coordinator.GetTex().SetPixels(texture_avatar_.GetPixels());
				character_coordinator.GetTex().Apply();
			}
			if(character_coordinator.mascot_coordinat == null)
			{
				return;
			}
			if(select_category_ == CA.EquipCategory.MascotL)
			{
				if(mascot_texture_l_ != null)
				{
					character_coordinator.mascot_coordinat.mascot_params_l.mascot_ui_tex_.mainTexture = mascot_texture_l_;
				}
				else
				{
					character_coordinator.mascot_coordinat.mascot_params_l.mascot_ui_tex_.mainTexture = null;
				}
			}
			else if(select_category_ == CA.EquipCategory.MascotLU)
			{
				if(mascot_texture_lu_ != null)
				{
					character_coordinator.mascot_coordinat.mascot_params_lu.mascot_ui_tex_.mainTexture = mascot_texture_lu_;
				}
				else
				{
					character_coordinator.mascot_coordinat.mascot_params_lu.mascot_ui_tex_.mainTexture = null;
				}
			}
		}

		private bool IsAppearance(int in_change_type)
		{
			return in_change_type == (int)AvaterChangeType.kAppearance;
		}

		private bool IsPerformance(int in_change_type)
		{
			return in_change_type == (int)AvaterChangeType.kPerformance;
		}

		/// <summary>
		/// Puts back the id and color saved by DecisionAvater for the lists that in_change_type
		/// wrote.
		/// </summary>
		private void RecoveryAvaterData(int in_change_type, int in_category)
		{
			if(in_change_type == (int)AvaterChangeType.kAll)
			{
				display_avatar_[in_category].avatar_id = save_api_data_.avatar_id_;
				display_avatar_[in_category].avatar_color_id = save_api_data_.avatar_color_id_;
				performance_avatar_[in_category].avatar_id = save_performance_data.avatar_id_;
				performance_avatar_[in_category].avatar_color_id = save_performance_data.avatar_color_id_;
			}
			else if(IsAppearance(in_change_type))
			{
				display_avatar_[in_category].avatar_id = save_api_data_.avatar_id_;
				display_avatar_[in_category].avatar_color_id = save_api_data_.avatar_color_id_;
			}
			else if(IsPerformance(in_change_type))
			{
				performance_avatar_[in_category].avatar_id = save_performance_data.avatar_id_;
				performance_avatar_[in_category].avatar_color_id = save_performance_data.avatar_color_id_;
			}
		}

		/// <summary>
		/// Called instead of the cost check when amethysts are short. It hides the open detail
		/// variant and blocks input. After the teacher animation it opens the insufficient-amethyst
		/// popup with ReturnAvaterStatus as its back handler and SelectAmethystList as its purchase
		/// handler, and points the back key at that popup.
		/// </summary>
		private void NonAmethystNumButton (int flag)
		{
			select_product_data_obj_.base_object_.SetActive(false);
			if (select_category_ == CA.EquipCategory.hair)
			{
				select_product_data_obj_.hair_pop_object_.SetActive(false);
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				select_product_data_obj_.item_pop_object_.SetActive(false);
			}
			else
			{
				select_product_data_obj_.product_pop_object_.SetActive(false);
			}
			GameSystem.button_controller.NextLayer();
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				manager_.non_amethyst_pop.ActivePopView(true, ReturnAvaterStatus, SelectAmethystList);
				android_back_key_.SetSendMessageObject(manager_.non_amethyst_pop.non_button_obj, "OnClick");
			});
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 4, 0.7f, 0);
		}

		private void SelectCoordinateTeacherLabel ()
		{
			manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, 
                                               "SHOP_CAITLYN_TEXT_01").text, 500, 150, null);
		}

		/// <summary>
		/// Back from the insufficient-amethyst popup. It rebuilds the list, releases the layer
		/// taken by NonAmethystNumButton and shows the list again. It then reopens the same item
		/// with is_back true, so the item drum keeps its count.
		/// </summary>
		private void ReturnAvaterStatus (int flag)
		{
			manager_.shop_main_menu.MenuBaseActive(false);
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			CreateCoordinateBuyList(true);
			GameSystem.button_controller.BackLayer();
			if (select_category_ == CA.EquipCategory.hair)
			{
				manager_.shop_teacher.StartAnimation(0, delegate
				{
					hair_buy_list_obj_.base_object_.SetActive(true);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.HairBuy);
				});
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				item_buy_list_obj_.base_object_.SetActive(true);
				GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ItemBuy);
			}
			else
			{
				manager_.shop_teacher.StartAnimation(0, delegate
				{
					coordinate_buy_list_obj_.base_object_.SetActive(true);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.CoordinateBuy);
				});
			}
			NonAmethystPopBackButton(temporary_select_num_);
		}

		private void NonAmethystPopBackButton (int num)
		{
			SelectCoordinateDetailView(num, true);
		}

		/// <summary>
		/// Leaves for the amethyst purchase menu. The back delegate it registers does what
		/// ReturnAvaterStatus does, without the teacher animation, and reopens the same item.
		/// </summary>
		private void SelectAmethystList (int flag)
		{
			GameSystem.button_controller.ResetButtonFlagAll();
			if (select_category_ == CA.EquipCategory.hair)
			{
				hair_buy_list_obj_.base_object_.SetActive(false);
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				item_buy_list_obj_.base_object_.SetActive(false);
			}
			else
			{
				coordinate_buy_list_obj_.base_object_.SetActive(false);
			}
			GameSystem.header.BackButtonAnimation(false, null);
			manager_.amethyst_menu.SetBackButtonDelegate(delegate 
			{
				manager_.shop_main_menu.MenuBaseActive(false);
				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
				CreateCoordinateBuyList(true);
				GameSystem.button_controller.BackLayer();
				if (select_category_ == CA.EquipCategory.hair)
				{
					hair_buy_list_obj_.base_object_.SetActive(true);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.HairBuy);
				}
				else if (select_category_ == CA.EquipCategory.Item)
				{
					item_buy_list_obj_.base_object_.SetActive(true);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ItemBuy);
				}
				else
				{
					coordinate_buy_list_obj_.base_object_.SetActive(true);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.CoordinateBuy);
				}
				NonAmethystPopBackButton(temporary_select_num_);
			});
		}

		/// <summary>
		/// Confirm handler. The first switch maps the flag to a currency and the second to the API
		/// call for the item at check_save_num_. For example, flag 12 starts SkillBuyApi with the
		/// item's equip_id, currency 2 and the drum count. A flag outside the six values starts
		/// nothing.
		/// </summary>
		private void CostCheckOkButton(int flag)
		{
			int buy_type = -1;
			switch (flag)
			{
				case CostCheckFlagAmethystShop:
				case CostCheckFlagAmethystHair:
				case CostCheckFlagAmethystItem:
					buy_type = BuyTypeAmethyst;
					break;
				case CostCheckFlagGoldShop:
				case CostCheckFlagGoldHair:
				case CostCheckFlagGoldItem:
					buy_type = BuyTypeGold;
					break;
			}
			switch (flag)
			{
				case CostCheckFlagAmethystShop:
				case CostCheckFlagGoldShop:
					StartCoroutine(ShopBuyApi(cureent_equipment_data_list_[check_save_num_], buy_type));
					break;
				case CostCheckFlagAmethystHair:
				case CostCheckFlagGoldHair:
					StartCoroutine(HairBuyApi(cureent_equipment_data_list_[check_save_num_].equip_id, buy_type));
					break;
				case CostCheckFlagAmethystItem:
				case CostCheckFlagGoldItem:
					StartCoroutine(SkillBuyApi(cureent_equipment_data_list_[check_save_num_].equip_id, buy_type, select_product_data_obj_.item_drum_roll_.GetDrumNum()));
					break;
			}
		}

		/// <summary>
		/// Cancel of the cost check: it resets the held index and reopens the popup that led here.
		/// The item popup reopens at once and points the back key at its cancel button; the
		/// equipment and hair popups reopen after the teacher animation.
		/// </summary>
		private void CostCheckNoButton (int flag)
		{
			check_save_num_ = 0;
			switch (flag)
			{
				case CostCheckFlagAmethystShop:
				case CostCheckFlagGoldShop:
					manager_.shop_teacher.StartAnimation(0, delegate
					{
						select_product_data_obj_.product_pop_object_.SetActive(true);
						select_product_data_obj_.base_object_.SetActive(true);
						cost_check_obj_.base_object_.SetActive(false);
					});
					break;
				case CostCheckFlagAmethystHair:
				case CostCheckFlagGoldHair:
					manager_.shop_teacher.StartAnimation(0, delegate
					{
						select_product_data_obj_.hair_pop_object_.SetActive(true);
						select_product_data_obj_.base_object_.SetActive(true);
						cost_check_obj_.base_object_.SetActive(false);
					});
					break;
				case CostCheckFlagAmethystItem:
				case CostCheckFlagGoldItem:
					manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_09").
					                                          text, 275, 150, null);
					select_product_data_obj_.item_pop_object_.SetActive(true);
					select_product_data_obj_.base_object_.SetActive(true);
					cost_check_obj_.base_object_.SetActive(false);
					android_back_key_.SetSendMessageObject(select_product_data_obj_.item_cancel_button_.gameObject, "OnClick");
					break;
			}
		}

		/// <summary>
		/// Moves from the equipment popup to the cost check. It stores the list index and gives the
		/// flag to both confirm buttons, so OK and No know the purchase path; the back key acts as
		/// No.
		/// </summary>
		private void CoordinateBuyButton(int flag, int return_flag)
		{
			select_product_data_obj_.product_pop_object_.SetActive(false);
			select_product_data_obj_.base_object_.SetActive(false);
            check_save_num_ = flag;
            cost_check_obj_.base_object_.SetActive(true);
			cost_check_obj_.ok_button_.return_flag = return_flag;
			cost_check_obj_.ok_button_.SetDelegate(CostCheckOkButton);
			cost_check_obj_.no_button_.return_flag = return_flag;
			cost_check_obj_.no_button_.SetDelegate(CostCheckNoButton);
			android_back_key_.SetSendMessageObject(cost_check_obj_.no_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Hairstyle version of CoordinateBuyButton.
		/// </summary>
		private void HairBuyButton(int flag, int return_flag)
		{
			select_product_data_obj_.hair_pop_object_.SetActive(false);
			select_product_data_obj_.base_object_.SetActive(false);
			cost_check_obj_.base_object_.SetActive(true);
            check_save_num_ = flag;
			cost_check_obj_.ok_button_.return_flag = return_flag;
			cost_check_obj_.ok_button_.SetDelegate(CostCheckOkButton);
			cost_check_obj_.no_button_.return_flag = return_flag;
			cost_check_obj_.no_button_.SetDelegate(CostCheckNoButton);
			android_back_key_.SetSendMessageObject(cost_check_obj_.no_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Skill item version of CoordinateBuyButton.
		/// </summary>
		private void ItemBuyButton(int flag, int return_flag)
		{
			select_product_data_obj_.item_pop_object_.SetActive(false);
			select_product_data_obj_.base_object_.SetActive(false);
			cost_check_obj_.base_object_.SetActive(true);
			check_save_num_ = flag;
			cost_check_obj_.ok_button_.return_flag = return_flag;
			cost_check_obj_.ok_button_.SetDelegate(CostCheckOkButton);
			cost_check_obj_.no_button_.return_flag = return_flag;
			cost_check_obj_.no_button_.SetDelegate(CostCheckNoButton);
			android_back_key_.SetSendMessageObject(cost_check_obj_.no_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Amethyst buy for equipment; the teacher shows the unit price, formatted with "#,0",
		/// after the animation.
		/// </summary>
		private void CoordinateAmethyseButton (int flag)
		{
			CoordinateBuyButton(flag, CostCheckFlagAmethystShop);
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				string value = string.Format(GameTextBank.GameTextList.GetTable("Shop", "BUY_AMETHYST_COST_CHECK").text, 
				                             cureent_equipment_data_list_[flag].amethyst_buy.ToString("#,0"));
				manager_.shop_teacher.speech_balloon.Open(value, 500, 150, null);
			});
		}

		private void HairAmethystButton (int flag)
		{
			HairBuyButton(flag, CostCheckFlagAmethystHair);
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				string value = string.Format(GameTextBank.GameTextList.GetTable("Shop", "BUY_AMETHYST_COST_CHECK").text, 
				                             cureent_equipment_data_list_[flag].amethyst_buy.ToString("#,0"));
				manager_.shop_teacher.speech_balloon.Open(value, 500, 150, null);
			});
		}

		/// <summary>
		/// The amethyst confirm text for items shows the drum count and the total, unit price times
		/// count; for example, 150 times 4 shows 600.
		/// </summary>
		private void ItemAmethystButton(int flag)
		{
			ItemBuyButton(flag, CostCheckFlagAmethystItem);
			int drum_num = select_product_data_obj_.item_drum_roll_.GetDrumNum();
			int total_num = GetTotalPrice(cureent_equipment_data_list_[flag].amethyst_buy);
			string def_text = string.Format(GameTextBank.GameTextList.GetTable("Shop", "BUY_AMETHYST_NUMBER_COST_CHECK").text, 
			                                drum_num.ToString("#,0"), total_num.ToString("#,0"));
			manager_.shop_teacher.speech_balloon.Open(def_text, 375, 150, null);
		}

		/// <summary>
		/// Gold buy for equipment, same steps as the amethyst version with the gold price.
		/// </summary>
		private void CoordinateGoldBuyButton (int flag)
		{
			CoordinateBuyButton(flag, CostCheckFlagGoldShop);
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				string value = string.Format(GameTextBank.GameTextList.GetTable("Shop", "BUY_GOLD_COST_CHECK").text, 
				                             cureent_equipment_data_list_[flag].gold_buy.ToString("#,0"));
				manager_.shop_teacher.speech_balloon.Open(value, 500, 150, null);
			});
		}

		private void HairGoldButton(int flag)
		{
			HairBuyButton(flag, CostCheckFlagGoldHair);
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				string value = string.Format(GameTextBank.GameTextList.GetTable("Shop", "BUY_GOLD_COST_CHECK").text, 
				                             cureent_equipment_data_list_[flag].gold_buy.ToString("#,0"));
				manager_.shop_teacher.speech_balloon.Open(value, 500, 150, null);
			});
		}

		private void ItemGoldButton(int flag)
		{
			ItemBuyButton(flag, CostCheckFlagGoldItem);
			int drum_num = select_product_data_obj_.item_drum_roll_.GetDrumNum();
			int total_num = GetTotalPrice(cureent_equipment_data_list_[flag].gold_buy);
			string def_text = string.Format(GameTextBank.GameTextList.GetTable("Shop", "BUY_GOLD_NUMBER_COST_CHECK").text, 
			                                drum_num.ToString("#,0"), total_num.ToString("#,0"));
			manager_.shop_teacher.speech_balloon.Open(def_text, 500, 150, null);
		}

		/// <summary>
		/// "Equip now" after an equipment purchase: mascot categories first ask for the left or
		/// right side, other categories go straight to the appearance/performance choice.
		/// </summary>
		private void NowCoordinateButton(int flag)
		{
			equipment_select_obj_.base_object_.SetActive(false);
			string text;
			GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_13");
			text = t.text;
			if(AvatarUtil.IsMascotCategory((int)select_category_))
			{
				mascto_check_obj_.base_object_.SetActive(true);
				GameTextBank.TextTable t_1 = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_16");
				text = t_1.text;
			}
			else
			{
				text = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_13").text;
				equipment_select_type_obj_.base_object_.SetActive(true);
			}
			manager_.shop_teacher.speech_balloon.Open(text, 500, 150, null);
			
		}

		/// <summary>
		/// "Later" after a purchase: the preview is undone and the list returns with flag 1, so the
		/// preview texture is not rebuilt.
		/// </summary>
		private void LaterCoordinateButton(int flag)
		{
			ChagenPreviousAvatar();
			equipment_select_obj_.base_object_.SetActive(false);
			manager_.shop_teacher.StartAnimation(0, delegate 
			{
				SelectCoordinateBackButton(1);
			});
		}

		/// <summary>
		/// OK on the completion popup: it clears the back key route and runs the daily print before
		/// returning to the list.
		/// </summary>
		private void CoordinateCompleteButton(int flag)
		{
			equipment_complete_obj_.base_object_.SetActive(false);
			android_back_key_.SetSendMessageObject(null, "OnClick");
			StartCoroutine(DailyPrintUpdate());
		}

		/// <summary>
		/// Blocks input until daily_print reports is_end, then returns to the list of the current
		/// category; GrimoireKey returns to no list here.
		/// </summary>
		private IEnumerator DailyPrintUpdate()
		{
			GameSystem.button_controller.NextLayer();
			GameSystem.daily_print.InScene(null, null, 1);
			while(GameSystem.daily_print.is_end == false)
			{
				yield return null;
			}
			manager_.shop_teacher.StartAnimation(0, delegate 
			{
				GameSystem.button_controller.ResetButtonFlagAll();
				if(select_category_ == CA.EquipCategory.hair)
				{
					SelectHairBackButton(1);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.HairBuy);
				}
				else if(select_category_ == CA.EquipCategory.Item)
				{
					SelectItemBackButton(1);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ItemBuy);
				}
				else if(select_category_ != CA.EquipCategory.GrimoireKey)
				{
					SelectCoordinateBackButton(1);
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.CoordinateBuy);
				}
			});
		}

		/// <summary>
		/// Header back from the equipment or mascot list. The rows are despawned at once, while the
		/// return to the shop menu or the mascot category state runs after the teacher animation.
		/// </summary>
		private void ListBack(int in_flag)
		{
			GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);
			if (select_category_ == CA.EquipCategory.hair)
			{
				hair_buy_list_obj_.base_object_.SetActive(false);
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				item_buy_list_obj_.base_object_.SetActive(false);
			}
			else
			{
				coordinate_buy_list_obj_.base_object_.SetActive(false);
			}
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				GameSystem.button_controller.BackLayer();
				GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Shop);
				android_back_key_.SetSendMessageObject(null, "OnClick");
				manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").text, 255, 150, null);
				if(AvatarUtil.IsMascotCategory((int)select_category_))
				{
					manager_.scene_controller_.shop_statemachine.SetState<ShopState.MascotShopSelectMascotCategoryState>();
				}
				else
				{
					manager_.shop_main_menu.MenuBaseActive(true);
					manager_.shop_main_menu.CoordinateBuyMenuView();
				}
				GameSystem.launcher.ActiveButton();
			});
			BuyListDespown();
		}

		/// <summary>
		/// Header back used by the hair and item lists and by lists reopened from a detail popup.
		/// Non-mascot categories bring the main menu back at once; mascot categories start
		/// CoordinateBuyMascotView after the animation.
		/// </summary>
		private void ListBackButton(int flag)
		{
			GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);
			GameSystem.button_controller.BackLayer();
			if(!AvatarUtil.IsMascotCategory((int)select_category_))
			{
				manager_.shop_main_menu.MenuBaseActive(true);
				manager_.shop_main_menu.MainMenuView();
			}
			if (select_category_ == CA.EquipCategory.hair)
			{
				hair_buy_list_obj_.base_object_.SetActive(false);
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				item_buy_list_obj_.base_object_.SetActive(false);
			}
			else if(AvatarUtil.IsMascotCategory((int)select_category_))
			{
				coordinate_buy_list_obj_.base_object_.SetActive(false);
			}
			else
			{
				manager_.shop_main_menu.CoordinateBuyMenuView();
				coordinate_buy_list_obj_.base_object_.SetActive(false);
			}
			manager_.shop_teacher.StartAnimation(1, delegate
			{
				GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Shop);
				android_back_key_.SetSendMessageObject(null, "OnClick");
				GameSystem.launcher.ActiveButton();
				if(AvatarUtil.IsMascotCategory((int)select_category_))
				{
					StartCoroutine( manager_.shop_main_menu.CoordinateBuyMascotView() );
				}
				else
				{
					manager_.shop_teacher.speech_balloon.Open(GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").
					                                          text, 255, 150, null);
					// Only the hair and item lists restart the footer's back key handling here.
					if (select_category_ == CA.EquipCategory.hair || select_category_ == CA.EquipCategory.Item)
					{
						manager_.scene_controller_.startFooterAndroidBackKey();
					}
				}
			});
			BuyListDespown();
		}

		private void BackButtonAnimationEnd()
		{
			GameSystem.header.ResetBackButton();
		}

		/// <summary>
		/// Return from the equipment detail. Flag 1 comes from the completion and "later" paths;
		/// any other value makes EquipAvaterReserTexture rebuild the preview from the avatar's
		/// current data.
		/// </summary>
		private void SelectCoordinateBackButton (int flag)
		{
			android_back_key_.SetSendMessageObject(null, "OnClick");
			if (select_category_ == CA.EquipCategory.Item)
			{
				manager_.shop_teacher.StartAnimation(0, delegate
				{
					StartCoroutine(EquipAvaterReserTexture(flag));
				});
			}
			else
			{
				StartCoroutine(EquipAvaterReserTexture(flag));
			}
		}

		/// <summary>
		/// Shows the coordinate list again behind the detail popup. The panel alpha is set to 0
		/// first, so the popup stays invisible while the list is rebuilt at the same scroll
		/// position and, for flag other than 1, while the avatar texture is rebuilt. The popup is
		/// then switched off and its alpha set back to 1 for the next opening.
		/// </summary>
		private IEnumerator EquipAvaterReserTexture(int flag)
		{
			GameSystem.button_controller.BackLayer();
			coordinate_buy_list_obj_.base_object_.SetActive(true);
			EnableColliderCoordinateBuyListScrollBar();
			select_product_data_obj_.base_panel_.alpha = 0f;
			select_product_data_obj_.product_pop_object_.SetActive(false);
			SelectIconLineSet();
			CreateCoordinateBuyList(false);
            // The tab buttons and the page arrows are put back into the active layer after the
            // popup closes.
            for (int i = 0; i < coordinate_buy_list_obj_.select_type_button_list_.Count; i++ )
			{
				coordinate_buy_list_obj_.select_type_button_list_[i].ResetLayer();
            }
            for (int i = 0; i < coordinate_buy_list_obj_.select_type_mascot_button_list_.Count; i++ )
			{
                coordinate_buy_list_obj_.select_type_mascot_button_list_[i].ResetLayer();
            }
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			GameSystem.header.SetBackButton(ListBackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true, null);
			GameSystem.launcher.ActiveButton();
            coordinate_buy_list_obj_.page_num_list_.ArrorButtonLayer(true);
			if(flag != 1)
			{
				GameSystem.button_controller.NextLayer();
				select_product_data_obj_.character_coordinator_.CustomAvatar();
				yield return StartCoroutine(select_product_data_obj_.character_coordinator_.MakeTex(null));
				GameSystem.button_controller.BackLayer();
			}
			select_product_data_obj_.base_object_.SetActive(false);
			select_product_data_obj_.base_panel_.alpha = 1f;
		}
		/// <summary>
		/// The texture build here runs as a coroutine owned by GameSystem.instance, so its lifetime
		/// follows that object rather than this component.
		/// </summary>
		private IEnumerator ChangeEquippedAvater(CharacterCoordinator.MakeFinish in_finish)
		{
			select_product_data_obj_.character_coordinator_.CustomAvatar();
			yield return GameSystem.instance.StartCoroutine(select_product_data_obj_.character_coordinator_.MakeTex(in_finish));
		}
#region ShopItemHairBuyMenu_child
		/// <summary>
		/// Return from the hairstyle detail; the flag has the same meaning as in
		/// SelectCoordinateBackButton.
		/// </summary>
		private void SelectHairBackButton (int flag)
		{
			android_back_key_.SetSendMessageObject(null, "OnClick");
			StartCoroutine(HairAvaterReserTexture(flag));
		}

		/// <summary>
		/// Return from the item detail: flag 1 comes back at once. Any other flag blocks input and
		/// comes back after the teacher animation; the BackLayer in ItemBack releases that block.
		/// </summary>
		private void SelectItemBackButton(int flag)
		{
			android_back_key_.SetSendMessageObject(null, "OnClick");
			if (flag == 1)
			{
				ItemCompleteBack();
			}
			else
			{
				GameSystem.button_controller.NextLayer();
				ItemBack();
			}
		}

		/// <summary>
		/// Hairstyle version of EquipAvaterReserTexture without tab handling; flag 1 again skips
		/// the texture rebuild.
		/// </summary>
		private IEnumerator HairAvaterReserTexture(int flag)
		{
			GameSystem.button_controller.BackLayer();
			hair_buy_list_obj_.base_object_.SetActive(true);
			EnableColliderHairBuyListScrollBar();
			select_product_data_obj_.base_panel_.alpha = 0f;
			select_product_data_obj_.hair_pop_object_.SetActive(false);
			CreateCoordinateBuyList(false);
			GameSystem.launcher.ActiveButton();
			coordinate_buy_list_obj_.page_num_list_.ArrorButtonLayer(true);
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			GameSystem.header.SetBackButton(ListBackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true, null);
			if(flag != 1)
			{
				GameSystem.button_controller.NextLayer();
				select_product_data_obj_.character_coordinator_.CustomAvatar();
				yield return StartCoroutine(select_product_data_obj_.character_coordinator_.MakeTex(null));
				GameSystem.button_controller.BackLayer();
			}
			select_product_data_obj_.base_object_.SetActive(false);
			select_product_data_obj_.base_panel_.alpha = 1f;
		}

        /// <summary>
        /// Item list return after the teacher animation; the drum is reset to 1, so the next item
        /// opens at one unit.
        /// </summary>
        private void ItemBack()
        {
            manager_.shop_teacher.StartAnimation(0, delegate
            {
                GameSystem.button_controller.BackLayer();
                item_buy_list_obj_.base_object_.SetActive(true);
                EnableColliderItemBuyListScrollBar();
                select_product_data_obj_.base_panel_.alpha = 0f;
                select_product_data_obj_.item_drum_roll_.ShopDrumRollReset();
                select_product_data_obj_.item_drum_roll_.SetDrumNum(1, true);
                select_product_data_obj_.item_pop_object_.SetActive(false);
                CreateCoordinateBuyList(false);
                GameSystem.launcher.ActiveButton();
                coordinate_buy_list_obj_.page_num_list_.ArrorButtonLayer(true);
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                GameSystem.header.SetBackButton(ListBackButton, 0, 2);
                GameSystem.header.BackButtonAnimation(true, null);
                select_product_data_obj_.base_object_.SetActive(false);
                select_product_data_obj_.base_panel_.alpha = 1f;
            });
        }

		/// <summary>
		/// Same steps as ItemBack without waiting for the animation, used after a completed
		/// purchase.
		/// </summary>
		private void ItemCompleteBack()
		{
			GameSystem.button_controller.BackLayer();
			item_buy_list_obj_.base_object_.SetActive(true);
			EnableColliderItemBuyListScrollBar();
			select_product_data_obj_.base_panel_.alpha = 0f;
			select_product_data_obj_.item_drum_roll_.ShopDrumRollReset();
			select_product_data_obj_.item_drum_roll_.SetDrumNum(1, true);
			select_product_data_obj_.item_pop_object_.SetActive(false);
			CreateCoordinateBuyList(false);
			GameSystem.launcher.ActiveButton();
			coordinate_buy_list_obj_.page_num_list_.ArrorButtonLayer(true);
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			GameSystem.header.SetBackButton(ListBackButton, 0, 2);
			GameSystem.header.BackButtonAnimation(true, null);
			select_product_data_obj_.base_object_.SetActive(false);
			select_product_data_obj_.base_panel_.alpha = 1f;
		}

		/// <summary>
		/// Switching the scroll bar off and on makes it run its disable and enable callbacks again
		/// once the list has been rebuilt.
		/// </summary>
		private void EnableColliderCoordinateBuyListScrollBar()
		{
			coordinate_buy_list_obj_.scroll_view_.verticalScrollBar.gameObject.SetActive(false);
			coordinate_buy_list_obj_.scroll_view_.verticalScrollBar.gameObject.SetActive(true);
		}

		private void EnableColliderHairBuyListScrollBar()
		{
			hair_buy_list_obj_.scroll_view_.verticalScrollBar.gameObject.SetActive(false);
			hair_buy_list_obj_.scroll_view_.verticalScrollBar.gameObject.SetActive(true);
		}

		private void EnableColliderItemBuyListScrollBar()
		{
			item_buy_list_obj_.scroll_view_.verticalScrollBar.gameObject.SetActive(false);
			item_buy_list_obj_.scroll_view_.verticalScrollBar.gameObject.SetActive(true);
		}

#endregion
		/// <summary>
		/// Steps both tab counters and reopens the list through the handler for the current kind.
		/// For example, with equipment tab 3 showing, this opens CategorySelectButton(2), the cloth
		/// list.
		/// </summary>
		private void PageAroowLeftButton(int flag)
		{
			select_tag_--;
			select_mascto_tab_--;
			if(AvatarUtil.IsMascotCategory((int)select_category_))
			{
				MascotCategorySelectButton(select_mascto_tab_);
			}
			else
			{
				CategorySelectButton(select_tag_);
			}
		}

		private void PageAroowRightButton(int flag)
		{
			select_tag_++;
			select_mascto_tab_++;
			if(AvatarUtil.IsMascotCategory((int)select_category_))
			{
				MascotCategorySelectButton(select_mascto_tab_);
			}
			else
			{
				CategorySelectButton(select_tag_);
			}
		}

		/// <summary>
		/// Row tap. Input is blocked before the badge request, and the detail view opens only after
		/// that request succeeds or was not needed.
		/// </summary>
		private void SelectCoordinateButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			StartCoroutine(ShopBadgeOffConnection(flag, () => SelectCoordinateDetailView(flag)));
		}

		/// <summary>
		/// Clears the row's "new" mark on the server before in_success runs. On success the mark is
		/// cleared locally and in the cached API data, in the equip array first and otherwise in
		/// the skill and hair arrays. On failure it dims the screen and shows an error.
		/// ErrorCode.Other retries the whole connection; any other code releases the layer taken by
		/// SelectCoordinateButton. Rows that are not new go straight to in_success.
		/// </summary>
		private IEnumerator ShopBadgeOffConnection(int list_index, System.Action in_success)
		{
			var item_data = cureent_equipment_data_list_[list_index];
			if (item_data.is_new == true)
			{
				API.ShopBadgeOffAPI api = new API.ShopBadgeOffAPI(this);
				API.ShopBadgeOffAPI.PostParam post = new API.ShopBadgeOffAPI.PostParam
				{
					type = ConvertItemType(item_data.category),
					itemId = item_data.equip_id,
				};
				api.SetPostParam(post);
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				yield return StartCoroutine(api.RequestToPost());
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				if (api.data != null && api.data.code == API.ErrorCode.Success)
				{
					cureent_equipment_data_list_[list_index].is_new = false;
					var temp = manager_.scene_controller_.shop_list_api_data.equip.Find(x => x.equipId == item_data.equip_id);
					if (temp != null)
					{
						temp.newFlag = 0;
					}
					else
					{
						var skill = manager_.scene_controller_.shop_list_api_data.skill.Find(x => x.id == item_data.equip_id);
						if (skill != null)
						{
							skill.newFlag = 0;
						}
						var hair = manager_.scene_controller_.shop_list_api_data.hair.Find(x => x.id == item_data.equip_id);
						if (hair != null)
						{
							hair.newFlag = 0;
						}
					}
				}
				else
				{
					GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 500, 0, 0.7f, 1);
					int error_code = -1;
					if (api.data != null)
					{
						error_code = api.data.code;
					}
					else if (api.error_data != null)
					{
						error_code = api.error_data.code;
					}
					ButtonTemplate.DelegateFlag in_ok = (in_code) =>
					{
						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
						if (in_code == API.ErrorCode.Other)
						{
							StartCoroutine(ShopBadgeOffConnection(list_index, in_success));
						}
						else
						{
							GameSystem.button_controller.BackLayer();
						}
					};
					API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, in_ok, 100);
					// A failed request ends here, so in_success does not run and the detail view
					// stays closed.
					yield break;
				}
			}

			if (in_success != null)
			{
				in_success();
			}
		}

		/// <summary>
		/// Maps a list category to the badge API type: Item gives Skill, GrimoireKey gives Item,
		/// and every other category gives Equip.
		/// </summary>
		private int ConvertItemType(int in_category)
		{
			switch (in_category)
			{
				case (int)CharacterAvatar.EquipCategory.Item:
					return (int)API.ShopBadgeOffAPI.Type.Skill;
				case (int)CharacterAvatar.EquipCategory.GrimoireKey:
					return (int)API.ShopBadgeOffAPI.Type.Item;
			}
			return (int)API.ShopBadgeOffAPI.Type.Equip;
		}

		/// <summary>
		/// Opens the detail popup of the current kind, wires its cancel button and back key, and
		/// fills it for index. The item popup opens only after the teacher animation. The screen
		/// behind is dimmed and the header back button is hidden in each case.
		/// </summary>
		private void SelectCoordinateDetailView(int index, bool is_back = false)
		{
			select_product_data_obj_.base_object_.SetActive(true);
			if (select_category_ == CA.EquipCategory.hair)
			{
				select_product_data_obj_.hair_pop_object_.SetActive(true);
				select_product_data_obj_.hair_cancel_button_.SetDelegate(SelectHairBackButton);
				android_back_key_.SetSendMessageObject(select_product_data_obj_.hair_cancel_button_.gameObject, "OnClick");
				SelectHairDataSet(index);
			}
			else if (select_category_ == CA.EquipCategory.Item)
			{
				avater_zoom_button_.gameObject.SetActive(false);
				manager_.shop_teacher.StartAnimation(1, delegate
				{
					select_product_data_obj_.item_pop_object_.SetActive(true);
					select_product_data_obj_.item_cancel_button_.SetDelegate(SelectItemBackButton);
					android_back_key_.SetSendMessageObject(select_product_data_obj_.item_cancel_button_.gameObject, 
					                                       "OnClick");
					SelectItemDataSet(index, is_back);
				});
			}
			else
			{
				select_product_data_obj_.product_pop_object_.SetActive(true);
				select_product_data_obj_.product_cancel_button_.SetDelegate(SelectCoordinateBackButton);
				android_back_key_.SetSendMessageObject(select_product_data_obj_.product_cancel_button_.gameObject, "OnClick");
				SelectCoordinateDataSet(index);
			}
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 4, 0.7f, 0);
			GameSystem.header.BackButtonAnimation(false, null);
		}

		/// <summary>
		/// Returns every spawned row to the pool. Each row is first moved under
		/// item_list_save_trans_ and switched on, so pooled rows no longer sit under a list grid.
		/// </summary>
		private void BuyListDespown()
		{
			for (int i = 0; i < coordinate_buy_trans_list_.Count; i++)
			{
				coordinate_buy_trans_list_[i].parent = item_list_save_trans_;
				coordinate_buy_trans_list_[i].gameObject.SetActive(true);
				manager_.scene_controller_.PoolDespown(coordinate_buy_trans_list_[i]);
			}
			coordinate_buy_trans_list_.Clear();
		}


		/// <summary>
		/// Buys equipment. On success the user's owned list gets the item: it is added if not
		/// owned, otherwise the old entry is replaced by buy_data carrying the server's level and
		/// stats. When old_equip is null the equip now/later popup opens at once. Otherwise the
		/// merge display plays first and EquipMixidEndDelegate opens that popup. Both paths refetch
		/// the shop list.
		/// </summary>
		private IEnumerator ShopBuyApi(EquipmentData buy_data, int buy_type)
		{
			GameSystem.button_controller.NextLayer();
			save_buy_data_ = buy_data;
			save_buy_type_ = buy_type;
			API.ShopBuyAPI api = new API.ShopBuyAPI(this);
			API.ShopBuyAPI.PostParam post_param = new API.ShopBuyAPI.PostParam();
			post_param.buyItemId = (uint)buy_data.equip_id;
			post_param.buyType = (uint)buy_type;
			api.SetPostParam(post_param);
			yield return StartCoroutine(api.RequestToPost());
			int error_code = 0;
			if(api.data != null)
			{
				error_code = api.data.code;
			}
			else if(api.error_data != null)
			{
				error_code = api.error_data.code;
			}
			else
			{
				error_code = -1;
			}
			if (error_code == API.ErrorCode.Success)
			{
				GameSystem.button_controller.BackLayer();
				List<EquipmentData> buy_equip_data_list = AppGameData.temporary.equipment_data_list.Where(da => da.equip_id == 
					buy_data.equip_id).ToList();
				if (buy_equip_data_list.Count == 0)
				{
					AppGameData.temporary.equipment_data_list.Add(buy_data);
				}
				else
				{
					EquipmentData remove_data = AppGameData.temporary.equipment_data_list.Where(da => da.equip_id == buy_data.
						equip_id).ToList()[0];
					AppGameData.temporary.equipment_data_list.Remove(remove_data);
					// add_data ends up referring to buy_data itself, so the server stats are
					// written into that shop entry object too.
					EquipmentData add_data = new EquipmentData();
					add_data = buy_data;
					add_data.agi = api.data.user_equip.agility;
					add_data.protection = api.data.user_equip.godPower;
					add_data.growth_type = api.data.user_equip.growthType;
					add_data.level = api.data.user_equip.level;
					add_data.mp = api.data.user_equip.mp;
					add_data.propecy = api.data.user_equip.predictionPower;
					AppGameData.temporary.equipment_data_list.Add(add_data);
				}
				if (api.data.old_equip == null)
				{
					select_product_data_obj_.base_object_.SetActive(false);
					select_product_data_obj_.product_pop_object_.SetActive(false);
					cost_check_obj_.base_object_.SetActive(false);
					equipment_select_obj_.base_object_.SetActive(true);
					android_back_key_.SetSendMessageObject(equipment_select_obj_.later_button_.gameObject, "OnClick");
					SelectCoordinateTeacherLabel();
					GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.CoordinateBuy);
					StartCoroutine(EquipmentDataApi());
				}
				else
				{
					equip_mixid_trans_ = manager_.scene_controller_.PoolObjectCreate(mixid_equip_trans_);
					mixid_ = equip_mixid_trans_.GetComponent<EquipMixid>();
					equip_mixid_trans_.localScale = Vector3.one;
					api.data.old_equip.name = buy_data.name;
					api.data.get_equip.totalGold = api.data.user_equip.gold;
					api.data.user_equip.name = buy_data.name;
					mixid_.EquipMixidStart(api.data.old_equip, api.data.get_equip, api.data.user_equip, 500, EquipMixidEndDelegate);
				}
			}
			else if (error_code == API.ErrorCode.Other)
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, CodeErrorPopButton, null, 100);
			}
			else
			{
				GameSystem.button_controller.BackLayer();
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, ErrorPopButton, 100);
			}
		}

		private void ErrorPopButton(int flag)
		{
			//アラートが出現しているので何も無く良い
		}

		private void CodeErrorPopButton (int flag)
		{
			StartCoroutine(ShopBuyApi(save_buy_data_, save_buy_type_));
		}

		/// <summary>
		/// End of the merge display: the instance goes back to the pool, then the flow continues
		/// like a first purchase with the equip now/later popup and a shop list refetch.
		/// </summary>
		private void EquipMixidEndDelegate (int flag)
		{
			manager_.scene_controller_.PoolDespown(equip_mixid_trans_);
			mixid_ = null;
			equip_mixid_trans_ = null;
			select_product_data_obj_.base_object_.SetActive(false);
			select_product_data_obj_.product_pop_object_.SetActive(false);
			cost_check_obj_.base_object_.SetActive(false);
			equipment_select_obj_.base_object_.SetActive(true);
			android_back_key_.SetSendMessageObject(equipment_select_obj_.later_button_.gameObject, "OnClick");
			SelectCoordinateTeacherLabel();
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.CoordinateBuy);
			StartCoroutine(EquipmentDataApi());
		}

		/// <summary>
		/// Opens the zoom view with the preview texture; AvaterZoomEnd dims the background again
		/// when it closes.
		/// </summary>
		private void AvaterZoomButton (int flag)
		{
			zoom_avater_.ZoomAvaterActive(select_product_data_obj_.avater_tex_, AvaterZoomEnd);
		}

		private void AvaterZoomEnd(int flag)
		{
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 4, 0.7f, 0);
		}

		/// <summary>
		/// Shows an up arrow unless the scroll bar is at 0 and a down arrow unless it is at 1. Both
		/// are hidden when there is no scroll bar or its alpha is 0 or less. SetActive is called
		/// only when a state changes, since this runs every frame.
		/// </summary>
		private void RedisplayListArrow(UIScrollView scroll_view, GameObject up, GameObject down)
		{
			if (up == null || down == null)
			{
				return;
			}
			if (scroll_view == null
			    || scroll_view.verticalScrollBar == null
			    || scroll_view.verticalScrollBar.alpha <= 0f)
			{
				if (up.activeSelf)
				{
					up.SetActive(false);
				}
				if (down.activeSelf)
				{
					down.SetActive(false);
				}
				return;
			}
			if (scroll_view.verticalScrollBar.value <= 0f)
			{
				if (up.activeSelf)
				{
					up.SetActive(false);
				}
			}
			else if (!up.activeSelf)
			{
				up.SetActive(true);
			}
			if (scroll_view.verticalScrollBar.value >= 1f)
			{
				if (down.activeSelf)
				{
					down.SetActive(false);
				}
			}
			else if (!down.activeSelf)
			{
				down.SetActive(true);
			}
		}

		/// <summary>
		/// Refreshes the arrows of the first active list, checked in the order coordinate, hair,
		/// item.
		/// </summary>
		private void RedisplayListArrow()
		{
			if (coordinate_buy_list_obj_.base_object_ != null
			    && coordinate_buy_list_obj_.base_object_.activeInHierarchy)
			{
				RedisplayListArrow(coordinate_buy_list_obj_.scroll_view_, coordinate_buy_list_obj_.arrow_up_, 
				                   coordinate_buy_list_obj_.arrow_down_);
			}
			else if (hair_buy_list_obj_.base_object_ != null
			    && hair_buy_list_obj_.base_object_.activeInHierarchy)
			{
				RedisplayListArrow(hair_buy_list_obj_.scroll_view_, hair_buy_list_obj_.arrow_up_, 
				                   hair_buy_list_obj_.arrow_down_);
			}
			else if (item_buy_list_obj_.base_object_ != null
			    && item_buy_list_obj_.base_object_.activeInHierarchy)
			{
				RedisplayListArrow(item_buy_list_obj_.scroll_view_, item_buy_list_obj_.arrow_up_, 
				                   item_buy_list_obj_.arrow_down_);
			}
		}

		/// <summary>
		/// Unit price times the drum count; for example, 300 for 5 units is 1,500.
		/// </summary>
		private int GetTotalPrice(int price)
		{
			return price * select_product_data_obj_.item_drum_roll_.GetDrumNum();
		}

		/// <summary>
		/// Drum change callback. It does nothing while the drum is inactive. Otherwise it shows the
		/// total for the chosen currency and checks that button again with the total and count, so
		/// a count of 0 or a short balance greys it.
		/// </summary>
		private void CheckDrumRoll(bool is_gold, int price)
		{
			if (select_product_data_obj_ == null ||
			    select_product_data_obj_.item_drum_roll_ == null ||
			    select_product_data_obj_.item_drum_roll_.IsActive() == false)
			{
				return;
			}
			int drum_num = select_product_data_obj_.item_drum_roll_.GetDrumNum();
			int total_num = GetTotalPrice(price);
			if (is_gold)
			{
				select_product_data_obj_.item_gold_label_.text = total_num.ToString("#,0") + "G";
				CheckCanBuyItemByGold(total_num, drum_num);
			}
			else
			{
				select_product_data_obj_.item_amethyst_label_.text = total_num.ToString("#,0") + "こ";
				CheckCanBuyItemByAmethyst(total_num, drum_num);
			}
		}

		/// <summary>
		/// Runs the arrow refresh once per frame.
		/// </summary>
		private void Update()
		{
			RedisplayListArrow();
		}

		/// <summary>
		/// Teardown: it disposes and destroys the coordinator, clears button delegates, nulls the
		/// inspector references and held lists, and destroys the texture copies that have been
		/// made. It ends with Resources.UnloadUnusedAssets.
		/// </summary>
		private void OnDestroy()
		{
			if(select_product_data_obj_.character_coordinator_ != null)
			{
				select_product_data_obj_.character_coordinator_.Dispose();
				Destroy(select_product_data_obj_.character_coordinator_);
				select_product_data_obj_.character_coordinator_ = null;
			}
			coordinate_buy_list_obj_.base_object_ = null;
			coordinate_buy_list_obj_.list_base_trans_ = null;
			coordinate_buy_list_obj_.buy_list_trans_ = null;
			coordinate_buy_list_obj_.sort_button_.DelegateClear();
			coordinate_buy_list_obj_.sort_button_ = null;
			coordinate_buy_list_obj_.select_type_sprite_ = null;
			for (int i = 0; i < coordinate_buy_list_obj_.select_type_object_list_.Count; i++)
			{
				coordinate_buy_list_obj_.select_type_object_list_[i] = null;
			}
			coordinate_buy_list_obj_.select_type_object_list_.Clear();
			coordinate_buy_list_obj_.select_type_object_list_ = null;
			for (int i = 0; i < coordinate_buy_list_obj_.select_type_button_list_.Count; i++)
			{
				coordinate_buy_list_obj_.select_type_button_list_[i].DelegateClear();
				coordinate_buy_list_obj_.select_type_button_list_[i] = null;
			}
			coordinate_buy_list_obj_.select_type_button_list_.Clear();
			coordinate_buy_list_obj_.select_type_button_list_ = null;
			for (int i = 0; i < coordinate_buy_list_obj_.select_type_mascot_object_list_.Count; i++)
			{
				coordinate_buy_list_obj_.select_type_mascot_object_list_[i] = null;
			}
			coordinate_buy_list_obj_.select_type_mascot_object_list_.Clear();
			coordinate_buy_list_obj_.select_type_mascot_object_list_ = null;
			for (int i = 0; i < coordinate_buy_list_obj_.select_type_mascot_button_list_.Count; i++)
			{
				coordinate_buy_list_obj_.select_type_mascot_button_list_[i].DelegateClear();
				coordinate_buy_list_obj_.select_type_mascot_button_list_[i] = null;
			}
			coordinate_buy_list_obj_.select_type_mascot_button_list_.Clear();
			coordinate_buy_list_obj_.select_type_mascot_button_list_ = null;
			coordinate_buy_list_obj_.page_num_list_ = null;
			coordinate_buy_list_obj_.grid_ = null;
			coordinate_buy_list_obj_.scroll_view_ = null;
			coordinate_buy_list_obj_.non_item_label_ = null;
			coordinate_buy_list_obj_.arrow_up_ = null;
			coordinate_buy_list_obj_.arrow_down_ = null;
			hair_buy_list_obj_.base_object_ = null;
			hair_buy_list_obj_.list_base_trans_ = null;
			hair_buy_list_obj_.sort_button_.DelegateClear();
			hair_buy_list_obj_.sort_button_ = null;
			hair_buy_list_obj_.grid_ = null;
			hair_buy_list_obj_.scroll_view_ = null;
			hair_buy_list_obj_.non_item_label_ = null;
			hair_buy_list_obj_.arrow_up_ = null;
			hair_buy_list_obj_.arrow_down_ = null;
			item_buy_list_obj_.base_object_ = null;
			item_buy_list_obj_.list_base_trans_ = null;
			item_buy_list_obj_.sort_button_.DelegateClear();
			item_buy_list_obj_.sort_button_ = null;
			item_buy_list_obj_.grid_ = null;
			item_buy_list_obj_.scroll_view_ = null;
			item_buy_list_obj_.arrow_up_ = null;
			item_buy_list_obj_.arrow_down_ = null;
			select_product_data_obj_.base_object_ = null;
			select_product_data_obj_.avater_object_ = null;
			select_product_data_obj_.avater_tex_ = null;
			select_product_data_obj_.character_coordinator_ = null;
			select_product_data_obj_.curtain_pos_ = null;
			select_product_data_obj_.product_pop_object_ = null;
			select_product_data_obj_.gold_base_obj_ = null;
			select_product_data_obj_.amethyst_base_obj_ = null;
			for (int i = 0; i < select_product_data_obj_.product_param_text_.Count; i++)
			{
				select_product_data_obj_.product_param_text_[i] = null;
			}
			select_product_data_obj_.product_param_text_.Clear();
			select_product_data_obj_.product_param_text_ = null;
			select_product_data_obj_.product_item_name_ = null;
			select_product_data_obj_.product_description_ = null;
			select_product_data_obj_.product_gold_label_ = null;
			select_product_data_obj_.product_amethyst_label_ = null;
			select_product_data_obj_.product_cancel_button_.DelegateClear();
			select_product_data_obj_.product_gold_button_.DelegateClear();
			select_product_data_obj_.product_amethyst_button_.DelegateClear();
			select_product_data_obj_.product_cancel_button_ = null;
			select_product_data_obj_.product_gold_button_ = null;
			select_product_data_obj_.product_amethyst_button_ = null;
			select_product_data_obj_.product_gold_sprite_ = null;
			select_product_data_obj_.product_amethyst_sprite_ = null;
			select_product_data_obj_.hair_pop_object_ = null;
			select_product_data_obj_.hair_gold_base_obj_ = null;
			select_product_data_obj_.hair_amethyst_base_obj_ = null;
			select_product_data_obj_.hair_name_label_ = null;
			select_product_data_obj_.hair_description_ = null;
			select_product_data_obj_.hair_amethyst_label_ = null;
			select_product_data_obj_.hair_gold_label_ = null;
			select_product_data_obj_.hair_cancel_button_.DelegateClear();
			select_product_data_obj_.hair_amethyst_button_.DelegateClear();
			select_product_data_obj_.hair_gold_button_.DelegateClear();
			select_product_data_obj_.hair_cancel_button_ = null;
			select_product_data_obj_.hair_amethyst_button_ = null;
			select_product_data_obj_.hair_gold_button_ = null;
			select_product_data_obj_.hair_product_gold_sprite_ = null;
			select_product_data_obj_.item_pop_object_ = null;
			select_product_data_obj_.item_gold_base_obj_ = null;
			select_product_data_obj_.item_amethyst_base_obj_ = null;
			select_product_data_obj_.item_name_label_ = null;
			select_product_data_obj_.item_description_ = null;
			select_product_data_obj_.item_possesion_number_ = null;
			select_product_data_obj_.item_amethyst_label_ = null;
			select_product_data_obj_.item_gold_label_ = null;
			select_product_data_obj_.item_cancel_button_.DelegateClear();
			select_product_data_obj_.item_amethyst_button_.DelegateClear();
			select_product_data_obj_.item_gold_button_.DelegateClear();
			select_product_data_obj_.item_cancel_button_ = null;
			select_product_data_obj_.item_amethyst_button_ = null;
			select_product_data_obj_.item_gold_button_ = null;
			select_product_data_obj_.item_product_gold_sprite_ = null;
			select_product_data_obj_.item_drum_roll_ = null;
			equipment_select_obj_.base_object_ = null;
			equipment_select_obj_.now_button_.DelegateClear();
			equipment_select_obj_.now_button_ = null;
			equipment_select_obj_.later_button_.DelegateClear();
			equipment_select_obj_.later_button_ = null;
			equipment_complete_obj_.base_object_ = null;
			equipment_complete_obj_.ok_button_.DelegateClear();
			equipment_complete_obj_.ok_button_ = null;
			cost_check_obj_.base_object_ = null;
			cost_check_obj_.ok_button_.DelegateClear();
			cost_check_obj_.ok_button_ = null;
			cost_check_obj_.no_button_.DelegateClear();
			cost_check_obj_.no_button_ = null;
			zoom_avater_ = null;
			avater_zoom_button_ = null;
			curtain_trans_ = null;
            mixid_equip_trans_ = null;
			android_back_key_ = null;
			item_list_save_trans_ = null;
			quick_maik = null;
			manager_ = null;
			for (int i = 0; i < coordinate_buy_list_.Count; i++)
			{
				coordinate_buy_list_[i] = null;
			}
			coordinate_buy_list_.Clear();
			coordinate_buy_list_ = null;
			for (int i = 0; i < coordinate_buy_trans_list_.Count; i++)
			{
				coordinate_buy_trans_list_[i] = null;
			}
			coordinate_buy_trans_list_.Clear();
			coordinate_buy_trans_list_ = null;
			for (int i = 0; i < equipment_data_list_.Count; i++)
			{
				equipment_data_list_[i] = null;
			}
			equipment_data_list_.Clear();
			equipment_data_list_ = null;
			for (int i = 0; i < cureent_equipment_data_list_.Count; i++)
			{
				cureent_equipment_data_list_[i] = null;
			}
			cureent_equipment_data_list_.Clear();
			cureent_equipment_data_list_ = null;
			for (int i = 0; i < equipment_hair_data_list_.Count; i++)
			{
				equipment_hair_data_list_[i] = null;
			}
			equipment_hair_data_list_.Clear();
			equipment_hair_data_list_ = null;
			for (int i = 0; i < equipment_item_data_list_.Count; i++)
			{
				equipment_item_data_list_[i] = null;
			}
			equipment_item_data_list_.Clear();
			equipment_item_data_list_ = null;
			save_api_data_ = null;
			equip_mixid_trans_ = null;
			curtain_ = null;
			save_buy_data_ = null;
			mixid_ = null;
            for (int i = 0; i < item_button_list_.Count; i++ )
			{
				item_button_list_[i].DelegateClear();
				item_button_list_[i] = null;
			}
			item_button_list_.Clear();
			item_button_list_ = null;
			
			if(texture_avatar_ != null)
			{
				Destroy(texture_avatar_);
				texture_avatar_ = null;
			}
			if(mascot_texture_l_ != null)
			{
				Destroy(mascot_texture_l_);
				mascot_texture_l_ = null;
			}
			if(mascot_texture_lu_ != null)
			{
				Destroy(mascot_texture_lu_);
				mascot_texture_lu_ = null;
			}
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Widgets of the equipment and mascot list. The select_type lists are indexed by tab
		/// number, which matches the return_flag Initialize gives each tab button.
		/// </summary>
		[System.Serializable]
		private class CoordinateBuyListObj
		{
			public GameObject base_object_;
			public Transform list_base_trans_;
			public Transform buy_list_trans_;
			public ButtonTemplate sort_button_;
			
			public List<UISprite> select_type_object_list_ = new List<UISprite>();
			public List<ButtonTemplate> select_type_button_list_ = new List<ButtonTemplate>();
			public UISprite select_type_sprite_;
			
			public List<UISprite> select_type_mascot_object_list_ = new List<UISprite>();
			public List<ButtonTemplate> select_type_mascot_button_list_ = new List<ButtonTemplate>();
			
			public GameObject equipment_tab_;
			public GameObject mascot_tab_;
			
			public PageNumList page_num_list_;
            public UIGrid grid_;
			public UIScrollView scroll_view_;
			public UILabel non_item_label_;
			public GameObject arrow_up_;
			public GameObject arrow_down_;
		}

		/// <summary>
		/// Widgets of the hairstyle list; it has no tabs.
		/// </summary>
		[System.Serializable]
		private class HairBuyListObj
		{
			public GameObject base_object_;
			public Transform list_base_trans_;
			public ButtonTemplate sort_button_;
			public UIGrid grid_;
			public UIScrollView scroll_view_;
			public UILabel non_item_label_;
			public GameObject arrow_up_;
			public GameObject arrow_down_;
		}

		/// <summary>
		/// Widgets of the skill item list; unlike the other two it has no empty-list label.
		/// </summary>
		[System.Serializable]
		private class ItemBuyListObj
		{
			public GameObject base_object_;
			public Transform list_base_trans_;
			public ButtonTemplate sort_button_;
			public UIGrid grid_;
			public UIScrollView scroll_view_;
			public GameObject arrow_up_;
			public GameObject arrow_down_;
		}

		/// <summary>
		/// The detail popup, with separate equipment, hairstyle and item widget sets under one base
		/// object and one panel whose alpha the return paths set.
		/// </summary>
		[System.Serializable]
		private class SelectProductDataObj
		{
			public UIPanel base_panel_;
			public GameObject base_object_;
			public GameObject avater_object_;
			public UITexture avater_tex_;
			public CharacterCoordinator character_coordinator_;
			public Transform curtain_pos_;
			public GameObject product_pop_object_;
			public GameObject gold_base_obj_;
			public GameObject amethyst_base_obj_;
			/// <summary>
			/// Comparison rows filled in order from the six entries SetCurrentItemName builds.
			/// </summary>
			public List<ParameterText> product_param_text_ = new List<ParameterText>();
			public UILabel product_item_name_;
			public UILabel product_description_;
			public UILabel product_gold_label_;
			public UILabel product_amethyst_label_;
			public ButtonTemplate product_cancel_button_;
			public ButtonTemplate product_gold_button_;
			public ButtonTemplate product_amethyst_button_;
			public UISprite product_gold_sprite_;
			public UISprite product_amethyst_sprite_;
			public GameObject hair_pop_object_;
			public GameObject hair_gold_base_obj_;
			public GameObject hair_amethyst_base_obj_;
			public UILabel hair_name_label_;
			public UILabel hair_description_;
			public UILabel hair_amethyst_label_;
			public UILabel hair_gold_label_;
			public ButtonTemplate hair_cancel_button_;
			public ButtonTemplate hair_amethyst_button_;
			public ButtonTemplate hair_gold_button_;
			public UISprite hair_product_gold_sprite_;
			public GameObject item_pop_object_;
			public GameObject item_gold_base_obj_;
			public GameObject item_amethyst_base_obj_;
			public UILabel item_name_label_;
			public UILabel item_description_;
			public UILabel item_possesion_number_;
			public UILabel item_amethyst_label_;
			public UILabel item_gold_label_;
			public ButtonTemplate item_cancel_button_;
			public ButtonTemplate item_amethyst_button_;
			public ButtonTemplate item_gold_button_;
			public UISprite item_product_gold_sprite_;
			/// <summary>
			/// Quantity picker of the item popup; its count feeds the totals, the confirm text and
			/// SkillBuyApi.
			/// </summary>
			public ShopDrumRoll item_drum_roll_;
		}

		/// <summary>
		/// Popup shown after an equipment purchase, with the equip now and later buttons.
		/// </summary>
		[System.Serializable]
		private class EquipmentSelectObj
		{
			public GameObject base_object_;
			public ButtonTemplate now_button_;
			public ButtonTemplate later_button_;
		}

		/// <summary>
		/// Popup choosing which avatar lists a purchased item is applied to.
		/// </summary>
		[System.Serializable]
		private class EquipmentSelectTypeObj
		{
			public GameObject base_object_;
			public ButtonTemplate appearance_only_button_;
			public ButtonTemplate performance_only_button_;
			public ButtonTemplate all_change_button_;
		}

		/// <summary>
		/// Purchase confirm popup; both buttons carry the cost-check flag as return_flag.
		/// </summary>
		[System.Serializable]
		private class CostCheckObj
		{
			public GameObject base_object_;
			public ButtonTemplate ok_button_;
			public ButtonTemplate no_button_;
		}
		
		/// <summary>
		/// Left or right choice for mascots, shown by NowCoordinateButton.
		/// </summary>
		[System.Serializable]
		private class MasctoCheckObj
		{
			public GameObject base_object_;
			public ButtonTemplate left_button_;
			public ButtonTemplate right_button_;
		}

		/// <summary>
		/// Completion popup; its OK button leads to DailyPrintUpdate.
		/// </summary>
		[System.Serializable]
		private class EquipmentCompleteObj
		{
			public GameObject base_object_;
			public ButtonTemplate ok_button_;
		}

		/// <summary>
		/// Name, before and after labels of one comparison row.
		/// </summary>
		[System.Serializable]
		private class ParameterText
		{
			public UILabel name;
			public UILabel before;
			public UILabel after;
		}

		/// <summary>
		/// Texts and outline of one comparison row; line_pt starts at 1, but GetColorData sets it
		/// on every path that GetParameterText uses.
		/// </summary>
		[System.Serializable]
		private class ParameterTextData
		{
			public string name;
			public string before;
			public string after;
			public Color line_color = new Color();
			public int line_pt = 1;
		}

		/// <summary>
		/// Slot values saved by DecisionAvater for RecoveryAvaterData.
		/// </summary>
		private class ApiSaveData
		{
			public int avatar_id_;
			public int avatar_color_id_;
		}

		/// <summary>
		/// One TeacherTextureLoad entry: the tag gives the file name and the binder loads it.
		/// </summary>
		[System.Serializable]
		private struct BinderFile
		{
			public string tag_;
			public Common.SetBinderTexture binder_;
		}
	}
}
