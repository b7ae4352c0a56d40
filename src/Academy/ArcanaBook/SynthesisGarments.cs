/*
 * Runs the garment synthesis screen. It shows 22 slots for one rarity tab and enables the
 * synthesis button only when every slot holds a garment of that rarity. It then posts the
 * synthesis request, plays the loaded 3D effects with the result, and lets the player either keep
 * the result or pay amethyst to cancel it. LoadEffectAssetBundle must finish before Setup, because
 * Setup attaches icons to the four effect objects it instantiates. Popup answers pass through
 * select_popup_decision_, which the OK/cancel callbacks set and the result callbacks read. Server
 * results wait in get_gold_, garment_id_ and is_big_success_ until FinishSynthesis applies and
 * clears them.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using GameTextBank;
using CRI;

namespace Academy.ArcanaBook
{
	/// <summary>
	/// 魔除け合成　メインコンポーネント
	/// </summary>
	public class SynthesisGarments : MonoBehaviour
	{
		#region フォーマット／定数

		/// <summary>
		/// タブのフォーマット (アクティブ)
		/// </summary>
		private const string ActiveTabFormat = "arcana_tab_{0:00}";

		/// <summary>
		/// タブのフォーマット (非アクティブ)
		/// </summary>
		private const string DeactiveTabFormat = "arcana_tabs_{0:00}";

		/// <summary>
		/// 合成ボタンのフォーマット (アクティブ)
		/// </summary>
		private const string ActiveSynthesis = "arcana_btn_06";

		/// <summary>
		/// 合成ボタンのフォーマット (非アクティブ)
		/// </summary>
		private const string DeactiveSynthesis = "arcana_btn_12";

		/// <summary>
		/// 魔除けの最大数
		/// </summary>
		private const int GarmentMax = 22;

		/// <summary>
		/// 魔除け合成キャンセルの紫水晶消費数
		/// </summary>
		private const int MixCancelAmethystPrice = 500;


		#endregion

		#region シリアライズ変数


		#region Prefab

		/// <summary>
		/// 魔除けアイコン Prefab
		/// </summary>
		[SerializeField]
		private ArcanaItemIcon prefab_icon_ = null;

		/// <summary>
		/// アイテム用ボタン Prefab
		/// </summary>
		[SerializeField]
		private ArcanaItemIconButton prefab_item_ = null;

		/// <summary>
		/// 短縮型アイテム用UI Prefab
		/// </summary>
		[SerializeField]
		private ArcanaItemShortUI prefab_ui_item_ = null;


		#endregion

		#region Object

		/// <summary>
		/// 画面全体の背景
		/// </summary>
		[SerializeField]
		private GameObject back_obj_ = null;

		/// <summary>
		/// アイテム一覧のリストビュー
		/// </summary>
		[SerializeField]
		private UIGrid item_grid_ = null;

		/// <summary>
		/// 合成ボタンに被せるフラッシュ
		/// </summary>
		[SerializeField]
		private UISprite synthesis_flash_ = null;


		#endregion

		#region Button

		/// <summary>
		/// 合成ボタン
		/// </summary>
		[SerializeField]
		private Academy.UI.DecisionButton synthesis_button_ = null;

		/// <summary>
		/// 魔除け合成 スキップボタン
		/// </summary>
		[SerializeField]
		private Academy.UI.DecisionButton effect_skip_button_ = null;


		#endregion

		#region List

		/// <summary>
		/// レアリティ別タブ一覧
		/// </summary>
		[SerializeField]
		private List<Academy.UI.DecisionButton> tabs_ = null;

		/// <summary>
		/// レアリティ別タブのフラッシュ一覧
		/// </summary>
		[SerializeField]
		private List<UISprite> flash_tabs_ = null;

		/// <summary>
		/// エフェクトの親
		/// </summary>
		[SerializeField]
		private Transform effect_root_ = null;


		#endregion

		#region Label

		/// <summary>
		/// 合成内容のラベル
		/// </summary>
		[SerializeField]
		private UILabel synthesis_info_labal_ = null;

		/// <summary>
		/// 作成結果のラベル
		/// </summary>
		[SerializeField]
		private UILabel synthesis_result_labal_ = null;


		#endregion

		#region Button

		/// <summary>
		/// 合成結果の決定ボタン
		/// </summary>
		[SerializeField]
		private Academy.UI.DecisionButton synthesis_ok_button_ = null;

		/// <summary>
		/// 合成結果のキャンセルボタン
		/// </summary>
		[SerializeField]
		private Academy.UI.DecisionButton synthesis_cancel_button_ = null;


		#region Android-Back-Key

		/// <summary>
		/// バックキー
		/// </summary>
		[SerializeField]
		private AndroidBackKey android_back_key_ = null;


		#endregion


		#endregion


		#endregion

		#region メンバ変数

		/// <summary>
		/// 選択しているレアリティ
		/// </summary>
		int select_rank_ = 0;

		/// <summary>
		/// 選択ポップアップの判定結果
		/// </summary>
		bool select_popup_decision_ = false;

		/// <summary>
		/// 魔除け合成のエフェクト スキップフラグ
		/// </summary>
		bool skip_effect_ = false;

		/// <summary>
		/// ヴァイス付けアイテム一覧
		/// </summary>
		List<ArcanaItemIconButton> item_list_ = null;

		// ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●  ●

		/// <summary>
		/// 魔除け合成のエフェクト [合成部署入り]
		/// </summary>
		GameObject effect_synthetic_00_ = null;

		/// <summary>
		/// 魔除け合成のエフェクト [大成功マーク入り]
		/// </summary>
		GameObject effect_synthetic_01_ = null;

		/// <summary>
		/// 魔除け合成成功のエフェクト [合成部署入り]
		/// </summary>
		GameObject effect_synthetic_success_00_ = null;

		/// <summary>
		/// 魔除け合成成功のエフェクト [大成功マーク入り]
		/// </summary>
		GameObject effect_synthetic_success_01_ = null;

		/// <summary>
		/// 魔除け合成のエフェクトにくっつける魔除けアイテム一覧
		/// </summary>
		List<ArcanaItemIcon> effect_icon_list_ = null;

		/// <summary>
		/// 魔除け合成成功のエフェクトにくっつける魔除けアイテム一覧
		/// </summary>
		List<ArcanaItemShortUI> effect_success_icon_list_ = null;


		#region Response

		/// <summary>
		/// 大成功したかどうか
		/// </summary>
		bool is_big_success_ = false;

		/// <summary>
		/// 合成で増えた魔素
		/// </summary>
		int get_gold_ = 0;

		/// <summary>
		/// 合成された魔除け
		/// </summary>
		int garment_id_ = 0;

		/// <summary>
		/// アイテム合成成功SEの仮オブジェクト
		/// </summary>
		GameObject temp_object_effect_success_ = null;


		#endregion


		#endregion

		#region 読み込み

		//Load

		/// <summary>
		/// アセットバンドルを読み込み
		/// </summary>
		/// <param name="mono">実行モノビヘイビア</param>
		/// <param name="callback">コールバック</param>
		/// <returns>タスク</returns>
		public IEnumerator LoadEffectAssetBundle(
			MonoBehaviour mono,
			System.Action callback
			)
		{
			// ローディングアイコン 起動
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			//バナー用背景オブジェクト 起動
			back_obj_.SetActive(true);
			
			// 魔除け合成のエフェクト 読み込み
			if (effect_synthetic_00_ == null)
			{
				// Each load is awaited before the next starts, so the four effects load one after
				// another. Only fields that are still null are loaded, so calling this again does
				// not create duplicate effect instances.
				yield return mono.StartCoroutine(LoadEffectAssetBundle(
					mono,
					"ef_synthetic_sp",
					"ef_synthetic_sp_00",
					(GameObject obj) =>
					{
						// The lambda stores the instantiated effect in its field. The null checks
						// above and OnDestroy rely on that field.
						this.effect_synthetic_00_ = obj;
					}
				));
			}

			// 魔除け合成のエフェクト 読み込み
			if (effect_synthetic_01_ == null)
			{
				// This is the big-success variant of the synthesis effect. PlaySynthesisEffect
				// picks it when is_big_success_ is true.
				yield return mono.StartCoroutine(LoadEffectAssetBundle(
					mono,
					"ef_synthetic_sp",
					"ef_synthetic_sp_01",
					(GameObject obj) =>
					{
						this.effect_synthetic_01_ = obj;
					}
				));
			}

			// 魔除け合成のエフェクト 読み込み
			if (effect_synthetic_success_00_ == null)
			{
				// This is the normal success-result effect. It is slot 0 in
				// CreateSuccessEffectIcons and index 0 in PlaySynthesisResultEffect.
				yield return mono.StartCoroutine(LoadEffectAssetBundle(
					mono,
					"ef_synthetic_sp",
					"ef_synthetic_sp_success_00",
					(GameObject obj) =>
					{
						this.effect_synthetic_success_00_ = obj;
					}
				));
			}

			// 魔除け合成のエフェクト 読み込み
			if (effect_synthetic_success_01_ == null)
			{
				// This is the big-success result effect. It is slot 1 in CreateSuccessEffectIcons
				// and index 1 in PlaySynthesisResultEffect.
				yield return mono.StartCoroutine(LoadEffectAssetBundle(
					mono,
					"ef_synthetic_sp",
					"ef_synthetic_sp_success_01",
					(GameObject obj) =>
					{
						this.effect_synthetic_success_01_ = obj;
					}
				));
			}

			// 終了時の処理
			callback();

			// ローディングアイコン 停止
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// The callback has already run by now. A caller that waits on this coroutine resumes
			// one frame after the loading icon is turned off.
			yield return 0;
		}

		//Load

		/// <summary>
		/// アセットバンドルを読み込み
		/// </summary>
		/// <param name="mono">実行モノビヘイビア</param>
		/// <param name="bandle_name">バンドル名</param>
		/// <param name="effect_name">エフェクト名</param>
		/// <param name="callback">コールバック</param>
		/// <returns>タスク</returns>
		private IEnumerator LoadEffectAssetBundle(
			MonoBehaviour mono,
			string bandle_name,
			string effect_name,
			System.Action<GameObject> callback
			)
		{
			// All four effects are read from this one archive. Only the bundle and prefab names
			// differ between calls.
			string cpk_name = "EquipMixidEffectAndroid.cpk";

			// Both locals are assigned inside the load callback. The loop below uses asset_bundle
			// as its completion signal.
			AssetBundle asset_bundle = null;
			AssetBundleRequest request = null;

			// The bundle load is started again every time it returns without invoking the
			// callback. Nothing limits the retries, so the coroutine waits until a bundle arrives.
			while (asset_bundle == null)
			{
				// Starting the async prefab load inside the callback means request is set in the
				// same step that ends the retry loop.
				yield return mono.StartCoroutine(
					Common.EffectForAssetBundle.LoadAssetBundle(
					GameSystem.binder,
					mono,
					cpk_name, 
					bandle_name,
					(ab) => 
					{
						// Assigning the bundle here is what ends the retry loop.
						asset_bundle = ab;
						// The prefab is requested by effect name plus ".prefab". For example,
						// "ef_synthetic_sp_00" becomes "ef_synthetic_sp_00.prefab".
						request = ab.LoadAssetAsync(effect_name + ".prefab");
					}
				));
			}

			// The coroutine polls once per frame until the asynchronous asset load completes. Only
			// then is request.asset available.
			while (!request.isDone)
			{
				// Waits one frame before checking the request again.
				yield return 0;
			}

			// The effect is instantiated before the bundle is unloaded, so the live copy exists
			// first.
			GameObject obj = GameObject.Instantiate(request.asset) as GameObject;
			// Unload(false) frees the bundle's container but keeps already-loaded assets. The
			// instance just created stays intact.
			asset_bundle.Unload(false);
			// Drops the reference to the finished request.
			request = null;

			//エフェクト用 描画順
			Common.EffectDepthSet depth_set = obj.AddComponent<Common.EffectDepthSet>();
			// Gives every effect the same render queue through EffectDepthSet.
			depth_set.ReSetQueue(3030);

			// The effect starts hidden. It is only activated when its play or result stage runs.
			obj.SetActive(false);

			// The effect is parented under effect_root_ with zeroed local position and rotation.
			// Start moves that root to the world origin.
			Transform trans = obj.transform;
			// From here on the effect lives in effect_root_'s hierarchy.
			trans.parent = this.effect_root_;
			// Places the effect at the root's origin.
			trans.localPosition = Vector3.zero;
			// Clears any rotation relative to the root.
			trans.localRotation = Quaternion.identity;

			// This cancels the root's world scale so the effect keeps a world scale of one on x.
			// For example, a root lossyScale.x of 0.0025 gives a local scale of 400. Only the x
			// component is read.
			float scale = 1.0f / effect_root_.lossyScale.x;
			// The same factor is applied on all three axes.
			trans.localScale = Vector3.one * scale;

			// Hands the prepared, inactive instance back to the caller, which stores it in its
			// field.
			callback(obj);

			// Yields one final frame after the callback.
			yield return 0;
		}


		#endregion

		#region セットアップ

		//Setup

		/// <summary>
		/// セットアップ
		/// </summary>
		/// <param name="method">前のレイヤーに戻る際のコールバック</param>
		public void Setup(Academy.UI.ButtonTemplate.DelegateFlag method)
		{
			// Wires the header back button to the caller's callback before the screen is built.
			GameSystem.header.SetBackButton(method, 0, 2);
			// Plays the header back-button animation.
			GameSystem.header.BackButtonAnimation(true);

			// Every Setup opens on the first tab. Rank 0 here means rarity 1 in the data lookups.
			this.select_rank_ = 0;

			// The three Create calls return early when their lists already exist, so repeated
			// Setup calls reuse the slots and icons. CreateEffectIcons and
			// CreateSuccessEffectIcons read the effect objects, so those must already be loaded.
			CreateItems();
			// Builds the icons that ride on the synthesis effects.
			CreateEffectIcons();
			// Builds the result UI that rides on the success effects.
			CreateSuccessEffectIcons();
			// The object is activated before SelectRank refreshes the slots.
			Show();
			// Applies the tab sprites and fills the slots for rank 0.
			SelectRank(this.select_rank_);
		}

		//Setup

		/// <summary>
		/// 表示
		/// </summary>
		public void Show()
		{
			// Activates the whole screen object.
			gameObject.SetActive(true);
		}

		//Setup

		/// <summary>
		/// 非表示
		/// </summary>
		public void Hide()
		{
			// Hide only deactivates the screen object. Loaded effects and created slots remain for
			// the next Show.
			gameObject.SetActive(false);
		}


		#endregion

		#region レアリティ処理

		//SelectRank

		/// <summary>
		/// 選択レアリティ更新
		/// </summary>
		/// <param name="rank"></param>
		public void SelectRank(int rank)
		{
			// Stores the zero-based tab index. RefreshContents and SetupMixAmulet add 1 to it to
			// get the rarity.
			this.select_rank_ = rank;

			// The loop runs over all tabs, so exactly the tab whose index matches rank gets the
			// active sprite.
			for (int i = 0; i < this.tabs_.Count; i++)
			{
				// {0:00} pads the index to two digits. Tab 3 becomes "arcana_tab_03" when selected
				// and "arcana_tabs_03" otherwise.
				this.tabs_[i].ui_sprite.spriteName = 
					string.Format(
						i != rank ? DeactiveTabFormat : ActiveTabFormat,
						i
					);
			}

			// Refreshing here keeps the slots, the tab flashes and the synthesis button in step
			// with the new rank.
			RefreshContents();
		}


		#endregion

		#region 合成処理

		//Synthesis

		/// <summary>
		/// 魔除け合成エフェクト開始
		/// </summary>
		public void StartSynthesisEffect(bool skip = false)
		{
			// Darkens the background behind the effect.
			GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.8f, 0);
			// Mutes BGM during the effect. FinishSynthesis restores it from the "BGM" PlayerPrefs
			// value, with 1 as the default.
			AtomAudioPlayer.SetVolume("bgm", 0f);

			// Passes the stored server result. CompleteSynthesisGarmentAPI sets that result with
			// skip false, and SetVisibleResultEffect(true) reuses it with skip true to show the
			// result again.
			StartCoroutine(SynthesisEffectCoroutine(garment_id_, is_big_success_, skip));
		}


		#endregion

		#region プライベート関数

		//CreateItems

		/// <summary>
		/// 魔除け作成に使用可能なアイテム一覧を表示
		/// </summary>
		private void CreateItems()
		{
			// The 22 slot buttons are created once and reused on later Setup calls.
			if (item_list_ != null)
			{
				return;
			}

			// Allocates the list that holds the slot buttons.
			item_list_ = new List<ArcanaItemIconButton>();

			// Makes one slot per garment category, 1 through GarmentMax.
			for (int i = 0; i < GarmentMax; i++)
			{
				// Instantiates one slot button from the prefab.
				ArcanaItemIconButton item = GameObject.Instantiate(prefab_item_);
				// Each slot starts empty and inactive. RefreshContents fills it in for the
				// selected rank.
				item.SetupEmptyIcon();
				// The slot is labelled with kind 2 and its one-based category.
				item.SetSlotName(2, i + 1);
				// Slots start with their button turned off.
				item.SetActiveButton(false);

				// The list index i matches category i + 1, which RefreshContents relies on.
				item_list_.Add(item);
				// Adds the slot to the grid.
				item_grid_.AddChild(item.transform);

				// Resets the slot's scale to one after it joins the grid.
				item.transform.localScale = Vector3.one;
			}
		}


		//CreateEffectIcons

		/// <summary>
		/// 魔除け合成のエフェクトにくっつける魔除けアイテム一覧を作成
		/// </summary>
		private void CreateEffectIcons()
		{
			// Effect icons are built once. SetupMixAmulet later moves them between the two
			// effects.
			if (effect_icon_list_ != null)
			{
				return;
			}

			// Allocates the list of effect icons.
			effect_icon_list_ = new List<ArcanaItemIcon>();
			// join and body are reused across both effects and all slots.
			Transform join = null;
			// body is looked up once per effect.
			Transform body = null;
			// Both synthesis effects are walked. Both must already be loaded, because
			// obj.transform is read without a null check.
			GameObject[] array = new GameObject[] { this.effect_synthetic_00_, this.effect_synthetic_01_ };

			// Visits each synthesis effect in turn.
			foreach (GameObject obj in array)
			{
				// The slot anchors sit under children of the "body" node, not directly on it.
				body = obj.transform.FindChild("body");

				// Looks for one anchor per slot number.
				for (int i = 0; i < GarmentMax; i++)
				{
					// Searches each child of body for the anchor of this slot number.
					foreach (Transform child in body)
					{
						// Anchor names are two-digit and one-based. For example, i = 0 gives
						// "o_item_01".
						join = child.FindChild(string.Format("o_item_{0:00}", i + 1));
						// Children without this anchor are skipped.
						if (join != null)
						{
							// Hides the anchor's own mesh in both effects, so only the icon placed
							// there is drawn.
							join.GetComponent<MeshRenderer>().enabled = false;

							// Only GarmentMax icons are ever made. The first effect fills all 22,
							// and the second effect only gets its anchor meshes hidden.
							// SetupMixAmulet re-parents the icons into whichever effect plays.
							if (effect_icon_list_.Count < GarmentMax)
							{
								// Creates one icon for this slot.
								ArcanaItemIcon icon = GameObject.Instantiate(prefab_icon_);
								// The list index matches the slot number, which SetupMixAmulet
								// relies on.
								effect_icon_list_.Add(icon);

								// Attaches the icon to the anchor so it moves with the animation.
								icon.transform.parent = join;
								// Centers the icon on the anchor.
								icon.transform.localPosition = Vector3.zero;
								// Aligns the icon with the anchor.
								icon.transform.localRotation = Quaternion.identity;
								// The icon's size is tied to the root's world scale times 10.
								icon.transform.localScale = Vector3.one * effect_root_.lossyScale.x * 10f;
								// Icons start empty. SetupMixAmulet fills them just before
								// playback.
								icon.SetupEmptyIcon();
							}

							// Stops at the first child that holds this slot's anchor.
							break;
						}
					}
				}
			}
		}


		//CreateSuccessEffectIcons

		/// <summary>
		/// 魔除け合成成功のエフェクトにくっつける魔除けアイテム一覧を作成
		/// </summary>
		private void CreateSuccessEffectIcons()
		{
			// The two result plates are built only once.
			if (effect_success_icon_list_ != null)
			{
				return;
			}

			// Index 0 ends up on the normal success effect and index 1 on the big-success effect,
			// matching the array order below.
			effect_success_icon_list_ = new List<ArcanaItemShortUI>();
			// join is reused for each effect's plate anchor.
			Transform join = null;
			// body is looked up once per effect.
			Transform body = null;
			// Both success effects must already be loaded, since their transforms are read without
			// null checks.
			GameObject[] array = new GameObject[] { effect_synthetic_success_00_, effect_synthetic_success_01_ };

			// Visits each success effect in turn.
			foreach (GameObject obj in array)
			{
				// The plate anchor sits under the effect's "body" node.
				body = obj.transform.FindChild("body");

				// Each success effect has a single plate anchor, so exactly one UI element is
				// attached per effect.
				join = body.FindChild("o_plate_00");
				// Hides the plate's own mesh so only the attached UI shows.
				join.GetComponent<MeshRenderer>().enabled = false;

				// Creates the short item UI for this plate.
				ArcanaItemShortUI icon = GameObject.Instantiate(prefab_ui_item_);
				// Its list index follows the effect order above.
				effect_success_icon_list_.Add(icon);

				// Attaches the UI to the plate so it moves with the animation.
				icon.transform.parent = join;
				// Centers the UI on the plate.
				icon.transform.localPosition = Vector3.zero;
				// Starts from no rotation before turning the UI.
				Quaternion quaternion = Quaternion.identity;
				// Turns the UI half around about the Y axis relative to the plate.
				quaternion.eulerAngles = Vector3.up * 180f;
				// Applies that turn to the UI.
				icon.transform.localRotation = quaternion;
				// Scales the UI down to fit the plate.
				icon.transform.localScale = Vector3.one * 0.00075f;
				// PlaySynthesisResultEffect calls Setup again with the real garment id before the
				// plate is shown.
				icon.Setup(
					ArcanaItemUIBase.ItemType.kItemTypeGarment,
					101010
				);
			}
		}

		//SetupMixAmulet

		/// <summary>
		/// 魔除け合成のエフェクトに魔除けアイテム一覧をくっつける
		/// </summary>
		private void SetupMixAmulet(
			GameObject effect
			)
		{
			// join holds the anchor found for each slot.
			Transform join = null;
			// The target is whichever synthesis effect is about to play.
			Transform body = effect.transform.FindChild("body");

			// If the effect has no "body" node, the icons stay where they were.
			if (body == null)
			{
				// Returns without moving any icons.
				return;
			}

			// Walks the 22 shared icons in slot order.
			for (int i = 0; i < this.effect_icon_list_.Count; i++)
			{
				// Searches each child of body for this slot's anchor.
				foreach (Transform child in body)
				{
					// Matches the "o_item_NN" anchors used in CreateEffectIcons, so icon i goes to
					// slot i + 1.
					join = child.FindChild(string.Format("o_item_{0:00}", i + 1));
					// Children without the anchor are skipped.
					if (join != null)
					{
						// Takes the shared icon for this slot.
						ArcanaItemIcon icon = this.effect_icon_list_[i];
						// Moving the icon here lets one set of icons serve both effects.
						icon.transform.parent = join;
						// Centers the icon on the anchor.
						icon.transform.localPosition = Vector3.zero;
						// Aligns the icon with the anchor.
						icon.transform.localRotation = Quaternion.identity;
						// Uses the same sizing as when the icon was created.
						icon.transform.localScale = Vector3.one * effect_root_.lossyScale.x * 10f;

						// Gets every garment of kind 2 in category i + 1.
						List<Academy.Arcana.ArcanaGarment> list = GameSystem.arcana_garment.getCategory(i + 1, 2);
						// Categories with no garments show an empty icon.
						if (list.Count > 0)
						{
							// First() needs a garment of the selected rarity in this category, or
							// it throws. For example, with rank 2 selected it looks for rarity 3.
							Academy.Arcana.ArcanaGarment amulet = list.Where(p => p.rarity == select_rank_ + 1).First();
							// Shows the selected-rarity garment on the icon.
							icon.SetupIcon(amulet);
							// The rank badge on the icon is turned off with -1.
							icon.SetRank(-1);
						}
						else
						{
							// Leaves the slot icon blank.
							icon.SetupEmptyIcon();
						}

						// Stops once this slot's anchor is handled.
						break;
					}
				}
			}
		}


		//RefreshContents

		/// <summary>
		/// 魔除け作成タブ内のアイテム一覧を表示
		/// </summary>
		private void RefreshContents()
		{
			// Starts true and is ANDed with every slot. One slot that cannot be used disables
			// synthesis.
			bool result = true;

			// The empty-slot caption is fetched once for all slots.
			string name = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EMPTY_AMULET_ICON").text;

			// Fills each slot for the selected rarity.
			for (int i = 0; i < item_list_.Count; i++)
			{
				// Stays false for a category with no garments, so that category also blocks
				// synthesis.
				bool can_synthesis = false;
				// Uses the same category lookup as SetupMixAmulet.
				List<Academy.Arcana.ArcanaGarment> list = GameSystem.arcana_garment.getCategory(i + 1, 2);

				// Only categories that have garments are filled.
				if (list.Count > 0)
				{
					// Uses the same rarity match as SetupMixAmulet, and throws the same way if no
					// garment has that rarity.
					Academy.Arcana.ArcanaGarment amulet = list.Where(p => p.rarity == select_rank_ + 1).First();

					// The owned quantity of that exact garment decides how the slot is shown.
					int count = GameSystem.user.item_data.GetArcanaItemQuantity(amulet.id);
					// A count above zero means the slot is filled.
					if (count > 0)
					{
						// Shows the owned garment on the slot.
						item_list_[i].SetupIcon(amulet);
						// Clears the empty caption.
						item_list_[i].SetEmptyText(null);
						// Shows the owned quantity on the badge.
						item_list_[i].SetBadgeNum(count);
					}
					else
					{
						// Unowned slots show an empty frame labelled with the garment's kind,
						// category and rank, plus the empty caption.
						item_list_[i].SetupEmptyIcon();
						// Labels the slot with the garment's kind and category.
						item_list_[i].SetSlotName(amulet.kubun, amulet.category);
						// Shows the selected rank on the empty slot.
						item_list_[i].SetRank(select_rank_);
						// Sets the empty caption fetched above.
						item_list_[i].SetEmptyText(name);
						// The badge is turned off with -1.
						item_list_[i].SetBadgeNum(-1);
					}

					// For example, if 21 slots are owned and one has count 0, result ends false.
					can_synthesis = count > 0;
				}

				// Folds this slot into the overall result.
				result &= can_synthesis;
			}

			// garment_list is filled on the next line.
			List<Academy.Arcana.ArcanaGarment> garment_list = null;
			// Owned kind-2 item ids are mapped to garment records. Ids with no record become null
			// and are skipped when counting.
			garment_list = GameSystem.user.item_data.GetArcanaItemList(2).ConvertAll<Academy.Arcana.ArcanaGarment>((int id) =>
			{
				// Looks up the garment record for one owned id.
				return GameSystem.arcana_garment.get(id);
			});

			//レアリティタブ
			for (int i = 0; i < flash_tabs_.Count; i++)
			{
				// Each tab's flag is computed fresh.
				bool flag = false;
				// This counts distinct owned garments, not their quantities. For example, owning
				// 22 different rarity-2 garments lights tab 1.
				flag = garment_list.Count(p => p != null && p.rarity == i + 1) >= item_list_.Count;
				// The selected tab never flashes, even when it qualifies.
				flash_tabs_[i].gameObject.SetActive(flag && !(i == select_rank_));
			}

			// The button sprite follows result: arcana_btn_06 when synthesis is possible,
			// arcana_btn_12 otherwise.
			this.synthesis_button_.ui_sprite.spriteName =
				!result ? DeactiveSynthesis : ActiveSynthesis;

			// The button is registered with, or removed from, the button controller to match
			// result.
			if (result)
			{
				// Registers the button when synthesis is possible.
				GameSystem.button_controller.AddButtonList(this.synthesis_button_);
			}
			else
			{
				// Removes the button when synthesis is not possible.
				GameSystem.button_controller.SimpleRemoveButtonList(this.synthesis_button_);
			}

			// The script and the collider are both switched off, so a disabled button cannot be
			// clicked.
			this.synthesis_button_.enabled = result;
			// Turns the button's collider on or off with result.
			this.synthesis_button_.collider.enabled = result;
			// The flash over the button is shown only when synthesis is possible.
			this.synthesis_flash_.gameObject.SetActive(result);
		}

		/// <summary>
		/// 魔除けの作成を終了する。
		/// </summary>
		private void FinishSynthesis()
		{
			// Refreshes first so the slots show the inventory after synthesis or cancel.
			RefreshContents();
			// Clears the stored result so the next synthesis starts clean.
			this.garment_id_ = 0;
			// Clears the big-success flag.
			this.is_big_success_ = false;
			// Clears the skip flag.
			this.skip_effect_ = false;
			// Removes the dark background.
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			// Matches the NextLayer pushed when the effect started, or the one pushed on the
			// non-retry error path.
			GameSystem.button_controller.BackLayer();
			// Restores BGM from the saved setting, defaulting to 1 if none is saved.
			CRI.AtomAudioPlayer.SetVolume(
				"bgm",
				PlayerPrefs.GetFloat("BGM", 1f)
			);
			// get_gold_ holds the total returned by the server, not a delta, so it replaces the
			// money value.
			GameSystem.user.item_data.money = this.get_gold_;
			// Updates the header display.
			GameSystem.header.SetData(false);

			// Clears the Android back key's target.
			this.android_back_key_.SetSendMessageObject(null, "OnClick");
		}


		#region Effect

		//SynthesisEffectCoroutine

		/// <summary>
		/// 魔除け合成エフェクト再生
		/// </summary>
		/// <param name="new_item_id">新アイテムID</param>
		/// <param name="bigSucsess">大成功かどうか</param>
		/// <param name="skip_synthesis">スキップ</param>
		private IEnumerator SynthesisEffectCoroutine(int new_item_id, bool bigSucsess, bool skip_synthesis = false)
		{
			// OnSkipSynthesis can later set this flag to cut the running stages short.
			skip_effect_ = skip_synthesis;

			// A skipped replay adds no layer or extra fade, so the NextLayer calls still match the
			// single BackLayer in FinishSynthesis.
			if (!skip_synthesis)
			{
				// Darkens the background for the first playback.
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.8f, 0);
				// Pushes the layer that FinishSynthesis pops.
				GameSystem.button_controller.NextLayer();
			}

			// The skip button is active during playback.
			effect_skip_button_.gameObject.SetActive(true);
			// Brings the skip button onto the current layer.
			effect_skip_button_.ResetLayer();
			// While effects play, the Android back key acts as the skip button.
			this.android_back_key_.SetSendMessageObject(effect_skip_button_.gameObject, "OnClick");

			// The synthesis animation plays only on the first showing.
			if (!skip_synthesis)
			{
				// Plays the synthesis animation and waits for it.
				yield return StartCoroutine(PlaySynthesisEffect());
			}
			// Plays the result stage and waits for it.
			yield return StartCoroutine(PlaySynthesisResultEffect(new_item_id, bigSucsess, skip_synthesis));

			// Hides the skip button once playback is over.
			effect_skip_button_.gameObject.SetActive(false);
			// Takes the skip button off the layer.
			effect_skip_button_.OutLayer();
			// Clears the back key's target until the choice buttons claim it.
			this.android_back_key_.SetSendMessageObject(null, "OnClick");

			// Picks the big-success text when bigSucsess is true, otherwise the normal success
			// text.
			string tag = (!bigSucsess) ? "ARCANABOOK_SYNTHESIS_SUCSESS_00" : "ARCANABOOK_SYNTHESIS_SUCSESS_01";
			// Looks up the chosen text entry.
			TextTable table = GameTextList.GetTable("ArcanaBook", tag);
			// This text starts the result message.
			string message = table.text;

			// Money is not updated yet, so this is the gold gained. For example, money 1000 and
			// get_gold_ 13345 give 12345, shown as "12,345".
			int difference = get_gold_ - GameSystem.user.item_data.money;
			// The gold line is added only when the gain is positive.
			if (difference > 0)
			{
				// Fetches the format string for the gold line.
				string exchange = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EXCHANGE_TO_GOLD_INFO_FMT").text;
				// Appends the gold gain on a new line.
				message += "\n" + string.Format(exchange, difference.ToString("#,0"));
			}

			// Shows the finished message on the result label.
			synthesis_result_labal_.text = message;
			// Shows the keep/cancel buttons and gives the back key to the keep button.
			SynthesisSelection(true);
		}

		//PlaySynthesisEffect

		/// <summary>
		/// 魔除け合成エフェクト再生
		/// </summary>
		private IEnumerator PlaySynthesisEffect()
		{
			// Uses the big-success variant when the stored result says so.
			GameObject effect = is_big_success_ ? effect_synthetic_01_ : effect_synthetic_00_;
			// Moves the icons into this effect and fills them for the selected rarity.
			SetupMixAmulet(effect);

			// The sound handle is kept so a skip can stop it.
			CriAtomExPlayback se = AtomAudioPlayer.Play(is_big_success_ ? "ARCANA_AMULET_MIX_START_01" : "ARCANA_AMULET_MIX_START_00", false);
			// Starts the animation by activating the effect.
			effect.SetActive(true);

			// Waits one frame after activation so the Animator has entered its state before its
			// length is read.
			yield return 0;

			// Reads the Animator on the effect's "body" node.
			Animator animator = effect.transform.FindChild("body").GetComponent<Animator>();

			// The wait lasts one pass of layer 0's current state.
			float effect_time = animator.GetCurrentAnimatorStateInfo(0).length;
			// Counts down by frame time. A skip ends the wait on the next frame.
			while (!skip_effect_ && effect_time > 0f)
			{
				// Subtracts this frame's time.
				effect_time -= Time.deltaTime;
				// Waits one frame.
				yield return 0;
			}

			// The sound is stopped only on a skip. Otherwise it plays out.
			if (skip_effect_)
			{
				// Stops the synthesis sound.
				se.Stop();
			}

			// Hides the effect after the wait.
			effect.SetActive(false);
		}

		//PlaySynthesisResultEffect

		/// <summary>
		/// 魔除け合成成功エフェクト再生
		/// </summary>
		/// <param name="new_item_id">Identifier for the new item.</param>
		/// <param name="bigSucsess">大成功かどうか</param>
		private IEnumerator PlaySynthesisResultEffect(int new_item_id, bool bigSucsess, bool skip_synthesis)
		{
			// This index selects the result plate and matches the success effect chosen below.
			int index = !bigSucsess ? 0 : 1;
			// Loads the new garment into the result UI on that plate.
			effect_success_icon_list_[index].Setup(
				ArcanaItemUIBase.ItemType.kItemTypeGarment,
				new_item_id
			);
			// Shows the ability description on the result UI.
			effect_success_icon_list_[index].SetVisibleAbilityDesc(true, false);
			// Turns off the result UI's button.
			effect_success_icon_list_[index].SetActiveButton(false);

			// The sound is chosen from the is_big_success_ field, while the plate uses the
			// parameter. The two agree because StartSynthesisEffect passes that same field.
			AtomAudioPlayer.Play(is_big_success_ ? "ARCANA_AMULET_MIX_RUSULT_01" : "ARCANA_AMULET_MIX_RUSULT_00", false);
			// Remembering the success effect lets SetVisibleResultEffect hide it after the
			// keep/cancel choice.
			this.temp_object_effect_success_ = !bigSucsess ? effect_synthetic_success_00_ : effect_synthetic_success_01_;
			// The success effect stays active when this coroutine ends, so the result remains on
			// screen behind the choice buttons.
			this.temp_object_effect_success_.SetActive(true);

			// Waits one frame after activation.
			yield return 0;

			// The result stage holds for one second unless it is skipped.
			float effect_time = 1.0f;
			// A replay passes skip_synthesis true, so the wait ends at once.
			while (!skip_effect_ && !skip_synthesis && effect_time > 0f)
			{
				// Subtracts this frame's time.
				effect_time -= Time.deltaTime;
				// Waits one frame.
				yield return 0;
			}
		}

		#endregion

		#region 合成選択処理

		/// <summary>
		/// 合成時に表示される選択の表示
		/// </summary>
		/// <param name="visible">表示するかどうか</param>
		private void SynthesisSelection(bool visible)
		{
			// The keep and cancel buttons share a parent, which is shown or hidden as one.
			synthesis_ok_button_.transform.parent.gameObject.SetActive(visible);

			// Showing brings both buttons onto the layer.
			if (visible)
			{
				// Puts the keep button on the current layer.
				synthesis_ok_button_.ResetLayer();
				// Puts the cancel button on the current layer.
				synthesis_cancel_button_.ResetLayer();
				// While the choice is shown, the Android back key acts as the keep button.
				this.android_back_key_.SetSendMessageObject(synthesis_ok_button_.gameObject, "OnClick");
			}
			else
			{
				// Hiding takes both buttons off the layer.
				synthesis_ok_button_.OutLayer();
				// Takes the cancel button off the layer.
				synthesis_cancel_button_.OutLayer();
			}
		}


		#endregion

		#endregion

		#region イベント関数

		#region エフェクト再生関連

		/// <summary>
		/// 合成術結果決定（交換／キャンセル）のポップアップを表示する
		/// </summary>
		private void ShowSynthesisCancelSelectPopup()
		{
			// Fetches the cancel question text.
			string message = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_SYNTHESIS_CANCEL_QUESTION").text;
			// Darkens the background behind the popup.
			GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 0);

			// The OK/cancel callbacks set select_popup_decision_, and OnSynthesisCancelResult
			// reads it afterward.
			GameSystem.popup_manager.SetPopup(
				0,
				new Vector2(600, 350),
				true,
				true,
				message,
				OnSynthesisOk,
				OnSynthesisCancel,
				null,
				false,
				400,
				OnSynthesisCancelResult,
				Color.white
			);
		}

		/// <summary>
		/// 合成時の結果を再表示する
		/// </summary>
		/// <param name="visible">戻るかどうか</param>
		private void SetVisibleResultEffect(bool visible)
		{
			// true shows the stored result again through a skipped replay. false takes it off
			// screen.
			if (visible)
			{
				// A skipped replay goes straight to the result stage.
				StartSynthesisEffect(true);
			}
			else
			{
				// Hides the keep/cancel buttons first.
				SynthesisSelection(false);
				// The null check covers calls when no result effect is showing.
				if (this.temp_object_effect_success_ != null)
				{
					// Scales the plate to zero before hiding the effect.
					Transform join = temp_object_effect_success_.transform.FindChild("body").FindChild("o_plate_00");
					// Collapses the plate.
					join.localScale = Vector3.zero;

					// Hides the success effect.
					temp_object_effect_success_.SetActive(false);
					// Clearing the reference stops a second call from hiding it again.
					this.temp_object_effect_success_ = null;
				}
			}
		}

		#endregion

		#region エフェクト再生ボタンイベント

		/// <summary>
		///	合成成功が終わった時の処理
		/// </summary>
		private void OnCompleteEffect()
		{
			// Hides the result before FinishSynthesis refreshes and resets state.
			SetVisibleResultEffect(false);
			// Applies the gold and clears the stored result.
			FinishSynthesis();
		}

		/// <summary>
		/// エフェクト再生を終了
		/// </summary>
		/// <param name="i">シーケンス</param>
		private void OnSkipSynthesis(int i)
		{
			// The waiting loops check this flag every frame.
			this.skip_effect_ = true;
		}

		#endregion

		#region 合成ボタンイベント

		/// <summary>
		/// 合成処理を開始
		/// </summary>
		/// <param name="f"></param>
		private void OnStartSynthesis(int f)
		{
			// Fetches the synthesis question text.
			string message = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_SYNTHESIS_GARMENT_QUESTION").text;
			// Darkens the background behind the popup.
			GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 0);

			// The OK/cancel callbacks record the answer, and OnSynthesisResult acts on it.
			GameSystem.popup_manager.SetPopup(
				0,
				new Vector2(600, 450),
				true,
				true,
				message,
				OnSynthesisOk,
				OnSynthesisCancel,
				null,
				false,
				400,
				OnSynthesisResult,
				Color.white
			);
		}

		/// <summary>
		/// 合成処理の結果を選択
		/// </summary>
		/// <param name="i"></param>
		private void OnSynthesisOk(int i)
		{
			// The result callback reads this and goes ahead.
			select_popup_decision_ = true;
		}

		/// <summary>
		/// 合成処理の結果を選択
		/// </summary>
		/// <param name="i"></param>
		private void OnSynthesisCancel(int i)
		{
			// The result callback reads this and backs out.
			select_popup_decision_ = false;
		}

		/// <summary>
		/// ポップアップの選択結果
		/// </summary>
		/// <param name="i"></param>
		private void OnSynthesisResult(int i)
		{
			// Acts on the answer recorded by the popup's buttons.
			if (select_popup_decision_)
			{
				// Posts the synthesis request.
				StartSynthesisGarmentAPI();
			}
			else
			{
				// On a decline, only the popup's dark background is removed.
				GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			}
		}

		/// <summary>
		/// 合成結果決定でOKが押された時の処理
		/// </summary>
		/// <param name="i"></param>
		private void OnSynthesisFixed(int i)
		{
			// Keeping the result goes straight to completion.
			OnCompleteEffect();
		}

		/// <summary>
		/// 合成結果決定でキャンセルが押された時の処理
		/// </summary>
		/// <param name="i"></param>
		private void OnSynthesisBack(int i)
		{
			// Hides the result before asking about cancelling.
			SetVisibleResultEffect(false);
			// Asks whether to pay amethyst to cancel.
			ShowSynthesisCancelSelectPopup();
		}

		/// <summary>
		/// 合成キャンセル結果
		/// </summary>
		/// <param name="i"></param>
		private void OnSynthesisCancelResult(int i)
		{
			// Acts on the answer recorded by the cancel popup's buttons.
			if (select_popup_decision_)
			{
				// The cancel price is 500 amethyst. For example, 499 leads to the shortage popup
				// and the store.
				if (GameSystem.user.item_data.amethyst >= MixCancelAmethystPrice)
				{
					// Posts the cancel request.
					StartSynthesisGarmentCancelAPI();
				}
				else
				{
					// Fetches the shortage text.
					string message = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_SHORTAGE_AMETHYST").text;
					// Darkens the background behind the shortage popup.
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 0);

					// The shortage popup's result callback opens the amethyst store.
					GameSystem.popup_manager.SetPopup(
						0,
						new Vector2(600, 350),
						true,
						false,
						message,
						null, null, null,
						true,
						400,
						(int f) =>
						{
							// Opens the amethyst store.
							AmethystListOpen();
						}
					);
				}
			}
			else
			{
				// Declining to cancel shows the stored result again without replaying the
				// animation.
				SetVisibleResultEffect(true);
			}
		}

		#endregion

		/// <summary>
		/// タブを選択
		/// </summary>
		/// <param name="tab_index"></param>
		private void OnSelectTab(int tab_index)
		{
			// tab_index comes from each tab's return_flag, which Start sets to its list position.
			SelectRank(tab_index);
		}


		#endregion

		#region API

		#region 魔除け合成

		/// <summary>
		/// 魔除け作成通信を開始
		/// </summary>
		private void StartSynthesisGarmentAPI()
		{
			// Runs the synthesis request as a coroutine.
			StartCoroutine(SynthesisGarmentAPICoroutine());
		}

		/// <summary>
		/// 魔除け作成通信を開始
		/// </summary>
		private IEnumerator SynthesisGarmentAPICoroutine()
		{
			// Blocks buttons on the screen while the request is in flight.
			GameSystem.button_controller.NextLayer();
			// Shows the loading icon during the request.
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			// Builds the synthesis request.
			API.SynthesisGarmentAPI api = new API.SynthesisGarmentAPI(this);
			// Creates the post body.
			API.SynthesisGarmentAPI.Post post = new API.SynthesisGarmentAPI.Post();
			// The server takes a one-based rarity. Tab 0 sends rank 1.
			post.rank = select_rank_ + 1;
			// Attaches the post body.
			api.SetPostParam(post);

			// Waits for the response.
			yield return StartCoroutine(api.RequestToPost());

			// 0 means success, -1 offers a retry, and any other code ends the flow.
			int code = api.data.code;

			// Restores the layer and hides the loading icon before any popup appears.
			GameSystem.button_controller.BackLayer();
			// Hides the loading icon.
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// Success goes on to the effect.
			if (code == 0)
			{
				// Stores the result and starts the effect.
				CompleteSynthesisGarmentAPI(api.data);
			}
			else if (code == -1)
			{
				// On -1 the error popup's callback posts the whole request again.
				API.ErrorCodeList.ErrorCodePopup(code, 400, null, (int i) =>
				{
					// Restarts the request.
					StartSynthesisGarmentAPI();
				});
			}
			else
			{
				// Other codes show an error popup that ends the flow.
				API.ErrorCodeList.ErrorCodePopup(code, 400, null, (int i) =>
				{
					// FinishSynthesis pops a layer, so one is pushed first to keep the stack
					// balanced.
					GameSystem.button_controller.NextLayer();
					// Keeps money unchanged, since FinishSynthesis writes get_gold_ into it.
					this.get_gold_ = GameSystem.user.item_data.money;
					// Ends the synthesis flow.
					FinishSynthesis();
				});
			}
		}

		/// <summary>
		/// 通信完了
		/// </summary>
		private void CompleteSynthesisGarmentAPI(API.SynthesisGarmentAPI.Response response)
		{
			// The server's gold value is the new total. SynthesisEffectCoroutine shows its
			// difference from current money.
			get_gold_ = response.gold;
			// The cancel request later sends this id.
			garment_id_ = response.garmentData.id;
			// The server sends big success as an int. Only 1 counts.
			is_big_success_ = response.bigSuccess == 1;

			// Plays the full effect, not a skipped one.
			StartSynthesisEffect();
		}

		#region 魔除け合成キャンセル

		/// <summary>
		/// 魔除け作成通信を開始
		/// </summary>
		private void StartSynthesisGarmentCancelAPI()
		{
			// Runs the cancel request as a coroutine.
			StartCoroutine(SynthesisGarmentCancelAPICoroutine());
		}

		/// <summary>
		/// 魔除け作成通信を開始
		/// </summary>
		private IEnumerator SynthesisGarmentCancelAPICoroutine()
		{
			// Blocks buttons on the screen while the cancel request is in flight.
			GameSystem.button_controller.NextLayer();
			// Shows the loading icon during the request.
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			// Builds the cancel request.
			API.SynthesisGarmentCancelAPI api = new API.SynthesisGarmentCancelAPI(this);
			// Creates the post body.
			API.SynthesisGarmentCancelAPI.Post post = new API.SynthesisGarmentCancelAPI.Post();
			// The cancel targets the garment from the last synthesis response.
			post.garmentId = this.garment_id_;
			// Attaches the post body.
			api.SetPostParam(post);

			// Waits for the response.
			yield return StartCoroutine(api.RequestToPost());

			// The codes are handled as for the synthesis request.
			int code = api.data.code;

			// Restores the layer and hides the loading icon before any popup appears.
			GameSystem.button_controller.BackLayer();
			// Hides the loading icon.
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// Success shows the cancel notice.
			if (code == 0)
			{
				// Shows the notice, then finishes.
				CompleteSynthesisGarmentCancelAPI(api.data);
			}
			else if (code == -1)
			{
				// On -1 the error popup's callback posts the cancel request again.
				API.ErrorCodeList.ErrorCodePopup(code, 400, null, (int i) =>
				{
					// Restarts the cancel request.
					StartSynthesisGarmentCancelAPI();
				});
			}
			else
			{
				// Other codes show an error popup, then finish the flow.
				API.ErrorCodeList.ErrorCodePopup(code, 400, null, (int i) =>
				{
					// Ends the flow.
					FinishSynthesis();
				});
			}
		}

		/// <summary>
		/// 通信完了
		/// </summary>
		private void CompleteSynthesisGarmentCancelAPI(API.SynthesisGarmentCancelAPI.Response response)
		{
			// Fetches the cancel notice text.
			string message = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_SYNTHESIS_CANCEL").text;

			// The single-button notice leads to FinishSynthesis, which resets state and refreshes
			// the slots.
			GameSystem.popup_manager.SetPopup(
				0,
				new Vector2(600, 350),
				true,
				false,
				message,
				null, null, null,
				true,
				400,
				(int f) =>
				{
					// Ends the flow once the notice is closed.
					FinishSynthesis();
				},
				Color.white
			);
		}

		#region 紫水晶寄付

		/// <summary>
		/// 紫水晶購入画面を開く処理
		/// </summary>
		private void AmethystListOpen()
		{
			// The store's product-error callback is pointed at this screen before the store opens.
			GameSystem.store_manager.end_product_ =
				new Shop.ItemStoreManager.RequestProductErrorCallbackRequestProductErrorCallback(AmethystBuyCancelError);

			// Closing the store returns to the cancel question, and a purchase error reopens the
			// store.
			GameSystem.store_manager.BirthCheckOpen(
				true,
				OnCloseStore,
				600,
				9,
				false,
				OnAmethystBuyError
			);
		}

		/// <summary>
		/// アイテム購入エラー時の処理
		/// </summary>
		/// <param name="error">エラー</param>
		private void AmethystBuyCancelError(string error)
		{
			// A null error is ignored. Any other error is logged and shown with code -1.
			if (error != null)
			{
				// Logs the error.
				Debug.LogError(error);

				// The popup's callback closes the store and asks the cancel question again.
				API.ErrorCodeList.ErrorCodePopup(-1, 550, null, OnCloseStore);
			}
		}

		/// <summary>
		/// アイテム購入エラー時の処理
		/// </summary>
		/// <param name="flag"></param>
		private void OnAmethystBuyError(int flag)
		{
			// Reopens the store after a purchase error.
			AmethystListOpen();
		}

		/// <summary>
		/// ストア閉じる処理
		/// </summary>
		/// <param name="f"></param>
		private void OnCloseStore(int f)
		{
			// Closes the store before asking again.
			GameSystem.store_manager.Close();
			// The player returns to the cancel choice, now possibly with enough amethyst.
			ShowSynthesisCancelSelectPopup();
		}

		#endregion

		#endregion


		#endregion


		#endregion

		#region 共通処理


		//Start

		/// <summary>
		/// 処理開始
		/// </summary>
		private void Start()
		{
			// Wires the synthesis button to its handler.
			synthesis_button_.SetDelegate(OnStartSynthesis);

			// Sets up each rarity tab.
			for (int i = 0; i < tabs_.Count; i++)
			{
				// Each tab passes its list position, which OnSelectTab uses as the rank.
				tabs_[i].return_flag = i;
				// Wires the tab to OnSelectTab.
				tabs_[i].SetDelegate(OnSelectTab);
			}

			// Wires the skip button to OnSkipSynthesis.
			effect_skip_button_.SetDelegate(OnSkipSynthesis);

			// Wires the keep button to OnSynthesisFixed.
			synthesis_ok_button_.SetDelegate(OnSynthesisFixed);
			// Wires the cancel button to OnSynthesisBack.
			synthesis_cancel_button_.SetDelegate(OnSynthesisBack);
			// The back key starts with no target.
			this.android_back_key_.SetSendMessageObject(null, "OnClick");

			// Fetches the info text.
			string message = GameTextList.GetTable("ArcanaBook", "ARCANABOOK_AMULET_INFO").text;
			// Shows the info text on the info label.
			synthesis_info_labal_.text = message;
			// The effect root and skip button are placed at the world origin, so effects loaded
			// under the root start there.
			effect_root_.position = Vector3.zero;
			// Places the skip button at the world origin.
			effect_skip_button_.transform.position = Vector3.zero;
		}

		//OnDestroy

		/// <summary>
		/// リソース破棄
		/// </summary>
		private void OnDestroy()
		{
			// Each of the four effect instances is destroyed if it was loaded, and its field is
			// then cleared. Icons parented inside an effect go with it.
			if (this.effect_synthetic_00_ != null)
			{
				// Destroys the normal synthesis effect.
				Destroy(this.effect_synthetic_00_);
			}
			// Clears the field after the destroy.
			this.effect_synthetic_00_ = null;
			// The same check applies to the big-success synthesis effect.
			if (this.effect_synthetic_01_ != null)
			{
				// Destroys the big-success synthesis effect.
				Destroy(this.effect_synthetic_01_);
			}
			// Clears the field after the destroy.
			this.effect_synthetic_01_ = null;
			// The same check applies to the normal success effect.
			if (this.effect_synthetic_success_00_ != null)
			{
				// Destroys the normal success effect.
				Destroy(this.effect_synthetic_success_00_);
			}
			// Clears the field after the destroy.
			this.effect_synthetic_success_00_ = null;
			// The same check applies to the big-success result effect.
			if (this.effect_synthetic_success_01_ != null)
			{
				// Destroys the big-success result effect.
				Destroy(this.effect_synthetic_success_01_);
			}
			// Clears the last effect field.
			this.effect_synthetic_success_01_ = null;
		}


		#endregion
	}
}
