/*
 * Shows the list of arcana a summon just returned. Initialize makes ten pooled rows whose buttons
 * carry their row index, registers the detail-view pool, and loads the background texture before
 * hiding the list. SummonListView then copies each returned user arcana into the arcana manager,
 * spawns a hidden detail view and fills one row per summoned arcana. Tapping a row opens the
 * detail view with CloseArcanaDetail as its close callback. The next button despawns the detail
 * view, resets the manager and starts a chain that re-fetches the gacha list, retrying after
 * errors, and then runs the daily print and special event checks.
 */
using Academy.Arcana;
using ArcanaData = Academy.Arcana.ArcanaData;
using Academy.ArcanaBook;
using Academy.Common;
using Academy.Header;
using Academy.SpecialEvent;
using Academy.UI;
using API;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonArcanaListView : MonoBehaviour
	{
		/// <summary>
		/// Pairs a texture-list tag with the binder that receives the texture; BackBaseLoadTexture
		/// turns the tag into a file name through TextureList.
		/// </summary>
		[Serializable]
		private struct BinderFile
		{
			public string tag_;

			public SetBinderTexture binder_;
		}

		[SerializeField]
		private GameObject list_object_;

		[SerializeField]
		private Transform summon_list_trans_;

		[SerializeField]
		private Transform list_base_trans_;

		[SerializeField]
		private UIGrid grid_;

		[SerializeField]
		private ButtonTemplate next_button_;

		[SerializeField]
		private UITexture header_title_;

		[SerializeField]
		private Transform arcana_detile_trans_;

		[SerializeField]
		private UISprite get_moon_piece_sprite_;

		[SerializeField]
		private SummonArcanaListView.BinderFile binders_;

		[SerializeField]
		private UIPanel my_panel_;

		[SerializeField]
		private AndroidBackKey back_key_;

		private SummonManager manager_;

		/// <summary>
		/// The ten row transforms made in Initialize; row i's button has return_flag i, so a
		/// click's index also indexes arcana_data_list_.
		/// </summary>
		private List<Transform> summon_list_ = new List<Transform>();

		private RareGachaData api_summon_data_ = new RareGachaData();

		private ArcanaDetileView arcana_detile_;

		private List<ButtonTemplate> arcana_button_list_ = new List<ButtonTemplate>();

		/// <summary>
		/// Arcana shown in the rows, appended in row order by SetListData and cleared in
		/// NextButton; if it were not cleared before the next fill, the new entries would land
		/// after the old ones and a row index would find stale data.
		/// </summary>
		private List<ArcanaData> arcana_data_list_ = new List<ArcanaData>();

		/// <summary>
		/// Detail view spawned from the pool in SummonListView and returned to it in NextButton.
		/// </summary>
		private Transform create_detile_trans_;

		public void Initialize(SummonManager manager)
		{
			list_object_.SetActive(true);
			// The panel stays transparent until BackBaseLoadTexture finishes, so the list never
			// shows without its background.
			my_panel_.alpha = 0f;
			manager_ = manager;
			base.transform.localScale = Vector3.one;
			next_button_.SetDelegate(NextButton);
			// Registers the detail prefab's pool; SummonListView spawns from it later, so
			// Initialize must run first.
			manager_.scene_controller_.PrefabPoolCreate(new PrefabPool(arcana_detile_trans_));
			// The row count of ten is also assumed by CreateSummonList, which hides ten rows and
			// then indexes rows by get_arcana position.
			for (int i = 0; i < 10; i++)
			{
				Transform transform = manager_.scene_controller_.PoolObjectCreate(summon_list_trans_);
				transform.parent = list_base_trans_;
				transform.localScale = Vector3.one;
				summon_list_.Add(transform);
				ButtonTemplate component = transform.gameObject.GetComponent<ButtonTemplate>();
				// return_flag is the index the button passes to ArcanaDetailButton.
				component.return_flag = i;
				component.SetDelegate(ArcanaDetailButton);
				arcana_button_list_.Add(component);
			}
			StartCoroutine(BackBaseLoadTexture());
		}

		/// <summary>
		/// Loads the background named by the tag and applies it when it arrives. It then makes the
		/// panel visible and hides the list object that Initialize activated, so nothing shows
		/// until SummonListView reactivates it.
		/// </summary>
		private IEnumerator BackBaseLoadTexture()
		{
			string filename = TextureList.GetFileName(binders_.tag_);
			yield return StartCoroutine(binders_.binder_.LoadTexture(filename, delegate(SetBinderTexture p)
			{
				p.Apply();
			}, null));
			my_panel_.alpha = 1f;
			list_object_.SetActive(false);
		}

		/// <summary>
		/// Syncs the summon result into local data, then builds the screen. For each returned user
		/// arcana, exp, evp and appearance ids come from the server, while isNew and dispArcanaId
		/// come from the stored local entry for its suit. Empty or null results skip the sync but
		/// still build the list.
		/// </summary>
		public void SummonListView()
		{
			RareGachaData apiSummonData = manager_.summon_arcana_data.GetApiSummonData();
			if (apiSummonData != null && apiSummonData.user_arcana != null && apiSummonData.user_arcana.Count > 0)
			{
				for (int i = 0; i < apiSummonData.user_arcana.Count; i++)
				{
					int suit = GameSystem.arcana_manager.GetSuit((int)apiSummonData.user_arcana[i].arcanaId);
					BattleArcanaData battleArcanaData = GameSystem.arcana_manager.arcana_data[suit];
					int evolutionFlag = (int)apiSummonData.user_arcana[i].evolutionFlag;
					// A returned evolution flag of 1 is kept; any other value falls back to the
					// local isEvolve. For example, server 0 with local 1 gives 1, and server 1
					// with local 0 gives 1.
					if (evolutionFlag != 1)
					{
						evolutionFlag = battleArcanaData.isEvolve;
					}
					int isEvolve = evolutionFlag;
					GameSystem.arcana_manager.SetUserArcanaData((int)apiSummonData.user_arcana[i].arcanaId, (int)apiSummonData.user_arcana[i].exp, (int)apiSummonData.user_arcana[i].evp, battleArcanaData.isNew, isEvolve, battleArcanaData.dispArcanaId, apiSummonData.user_arcana[i].appearanceIds, -1, null);
				}
			}
			GameSystem.launcher.LauncherBlackActive(true);
			this.create_detile_trans_ = manager_.scene_controller_.PoolObjectCreate(arcana_detile_trans_);
			this.create_detile_trans_.parent = base.transform;
			this.create_detile_trans_.localScale = Vector3.one;
			arcana_detile_ = this.create_detile_trans_.gameObject.GetComponent<ArcanaDetileView>();
			// The detail view is created hidden and only shown by ArcanaDetailButton.
			this.create_detile_trans_.gameObject.SetActive(false);
			list_object_.SetActive(true);
			next_button_.gameObject.SetActive(false);
			// Pushes a button layer; NextButton pops it with BackLayer.
			GameSystem.button_controller.NextLayer();
			next_button_.gameObject.SetActive(true);
			StartCoroutine(LoadTitle());
			CreateSummonList();
		}

		/// <summary>
		/// For each returned arcana whose suit entry exists, applies its appearance ids to that
		/// entry's allDispArcana. A null result or a null arcana list skips everything.
		/// </summary>
		private void SetSummonArcanaAllDispRank(RareGachaData api_summon_data)
		{
			if (api_summon_data != null && api_summon_data.user_arcana != null)
			{
				for (int i = 0; i < api_summon_data.user_arcana.Count; i++)
				{
					int suit = GameSystem.arcana_manager.GetSuit((int)api_summon_data.user_arcana[i].arcanaId);
					if (GameSystem.arcana_manager.arcana_data[suit] != null)
					{
						GameSystem.arcana_manager.SetArcanaAllDispRank(GameSystem.arcana_manager.arcana_data[suit].allDispArcana, api_summon_data.user_arcana[i].appearanceIds);
					}
				}
			}
		}

		/// <summary>
		/// Reads the same summon result again and fills the rows. All ten rows are hidden first,
		/// then one row per get_arcana entry is shown in order; for example, three entries show
		/// rows 0 to 2. The moon piece sprite appears only when there are ten or more entries. The
		/// Android back key is then routed to the next button's OnClick.
		/// </summary>
		private void CreateSummonList()
		{
			manager_.scene_controller_.PrefabPoolCreate(new PrefabPool(summon_list_trans_));
			api_summon_data_ = manager_.summon_arcana_data.GetApiSummonData();
			SetSummonArcanaAllDispRank(api_summon_data_);
			for (int i = 0; i < 10; i++)
			{
				summon_list_[i].gameObject.SetActive(false);
			}
			for (int j = 0; j < api_summon_data_.get_arcana.Count; j++)
			{
				summon_list_[j].gameObject.SetActive(true);
				SetListData((int)api_summon_data_.get_arcana[j].arcanaId, j);
			}
			get_moon_piece_sprite_.gameObject.SetActive(api_summon_data_.get_arcana.Count >= 10);
			grid_.Reposition();
			back_key_.SetSendMessageObject(next_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Looks up the arcana by id, fills the row's SummonArcanaList with it, and records it so
		/// the row index maps back to this arcana.
		/// </summary>
		private void SetListData(int arcana_id, int index)
		{
			ArcanaData arcanaData = GameSystem.arcana_manager.GetArcanaData(arcana_id);
			SummonArcanaList component = summon_list_[index].GetComponent<SummonArcanaList>();
			component.DataSet(arcanaData);
			arcana_data_list_.Add(arcanaData);
		}

		/// <summary>
		/// Opens the detail view for the arcana in row index. The back key is detached so it cannot
		/// trigger the next button while the detail is open. Header and launcher are hidden and a
		/// button layer is pushed. CloseArcanaDetail, passed as the close callback, reverses each
		/// of these steps.
		/// </summary>
		private void ArcanaDetailButton(int index)
		{
			back_key_.SetSendMessageObject(null, "OnClick");
			GameSystem.header.HeaderActiveNonDisable(false);
			GameSystem.launcher.LauncherActiveNonDisable(false);
			GameSystem.button_controller.NextLayer();
			create_detile_trans_.gameObject.SetActive(true);
			int suit = GameSystem.arcana_manager.GetSuit(arcana_data_list_[index].id);
			BattleArcanaData battleArcanaData = GameSystem.arcana_manager.arcana_data[suit];
			arcana_detile_.ArcanaDetileViewActve(battleArcanaData, CloseArcanaDetail, 10, 16, null, 17);
		}

		private void CloseArcanaDetail(int flag)
		{
			create_detile_trans_.gameObject.SetActive(false);
			GameSystem.header.HeaderActiveNonDisable(true);
			GameSystem.launcher.LauncherActiveNonDisable(true);
			GameSystem.button_controller.BackLayer();
			back_key_.SetSendMessageObject(next_button_.gameObject, "OnClick");
		}

		/// <summary>
		/// Leaves the result screen. It detaches the back key and despawns the detail view. It
		/// clears the row data so the next fill starts at index 0, and pops the layer pushed in
		/// SummonListView. It resets the manager, restores header and launcher, and drops the black
		/// launcher backing. It unloads unused assets and forces a collection, then refreshes the
		/// gacha list through SyncSummonData.
		/// </summary>
		private void NextButton(int flag)
		{
			back_key_.SetSendMessageObject(null, "OnClick");
			create_detile_trans_.gameObject.SetActive(true);
			manager_.scene_controller_.PoolDespown(create_detile_trans_);
			list_object_.SetActive(false);
			arcana_data_list_.Clear();
			GameSystem.button_controller.BackLayer();
			manager_.SummonReset();
			GameSystem.header.HeaderActiveNonDisable(true);
			GameSystem.launcher.LauncherActiveNonDisable(true);
			GameSystem.launcher.LauncherBlackActive(false);
			Resources.UnloadUnusedAssets();
			GC.Collect();
			StartCoroutine(SyncSummonData());
		}

		/// <summary>
		/// Loads the title image only while the widget has no texture. The file bytes are read
		/// through the binder and decoded into a new texture, then the widget is sized to it and
		/// the file is removed from the binder cache. OnDestroy destroys this texture.
		/// </summary>
		private IEnumerator LoadTitle()
		{
			if (!(header_title_.mainTexture != null))
			{
				// Yields "title_22.png", since D2 pads the number to two digits.
				string sprite_name = string.Format("title_{0:D2}.png", 22);
				yield return GameSystem.instance.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.instance, sprite_name));
				Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
				texture.LoadImage(GameSystem.binder.load_files[sprite_name]);
				texture.name = sprite_name;
				header_title_.mainTexture = texture;
				header_title_.MakePixelPerfect();
				GameSystem.binder.RemoveFile(sprite_name);
			}
		}

		/// <summary>
		/// Destroys the title texture created by LoadTitle, clears the next button's delegate, and
		/// drops references to fields and lists.
		/// </summary>
		private void OnDestroy()
		{
			UnityEngine.Object.Destroy(header_title_.mainTexture);
			header_title_.mainTexture = null;
			summon_list_.Clear();
			list_object_ = null;
			summon_list_trans_ = null;
			list_base_trans_ = null;
			grid_ = null;
			next_button_.DelegateClear();
			next_button_ = null;
			header_title_ = null;
			arcana_detile_trans_ = null;
			get_moon_piece_sprite_ = null;
			my_panel_ = null;
			manager_ = null;
			summon_list_ = null;
			api_summon_data_ = null;
			arcana_detile_ = null;
			arcana_button_list_.Clear();
			arcana_button_list_ = null;
			arcana_data_list_.Clear();
			arcana_data_list_ = null;
			create_detile_trans_ = null;
		}

		/// <summary>
		/// Hides the type selector and waits until SummonListApi's callback clears is_connect,
		/// which happens only after a successful request. A retry from the error popup runs as a
		/// separate coroutine, so the yield above can return after a failed first attempt. The
		/// polling loop is what holds the flow until some attempt succeeds. The selector is then
		/// shown again and PrintCheck runs.
		/// </summary>
		private IEnumerator SyncSummonData()
		{
			manager_.summon_type_select.TypeSelectActive(false);
			bool is_connect = true;
			yield return StartCoroutine(SummonListApi(delegate
			{
				is_connect = false;
			}));
			while (is_connect)
			{
				yield return null;
			}
			manager_.summon_type_select.TypeSelectActive(true);
			yield return StartCoroutine(PrintCheck());
		}

		/// <summary>
		/// Runs the daily print and polls until it ends. For any of the listed api codes it stops
		/// there, leaving the layer it pushed in place and skipping the rest. Otherwise it resets
		/// all button flags and runs the special event task check inside its own pushed layer. It
		/// finishes by checking the summon item data.
		/// </summary>
		private IEnumerator PrintCheck()
		{
			GameSystem.button_controller.NextLayer();
			GameSystem.daily_print.InScene(null, null, 1);
			while (!GameSystem.daily_print.is_end)
			{
				yield return null;
			}
			switch (GameSystem.daily_print.data_api_code)
			{
			case 20111:
			case 20112:
			case 20113:
			case -3:
			case 20041:
				yield break;
			}
			GameSystem.button_controller.ResetButtonFlagAll();
			GameSystem.button_controller.NextLayer();
			yield return StartCoroutine(SpecialEventPrintProsess.TaskCheck(this, manager_.scene_controller_.EventPrintInstance));
			GameSystem.button_controller.BackLayer();
			manager_.summon_arcana_data.CheckSummonItemData();
		}

		/// <summary>
		/// Posts the gacha list request behind a loading icon and a button layer. A missing
		/// response counts as code -1. Code 0 stores the data on the manager and calls callback.
		/// Any other code shows the error popup, whose retry action starts a new SummonListApi with
		/// the same callback.
		/// </summary>
		private IEnumerator SummonListApi(Action callback)
		{
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GachaListAPI gacha_list_api = new GachaListAPI(this);
			yield return StartCoroutine(gacha_list_api.RequestToPost());
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			GameSystem.button_controller.BackLayer();
			int error_code = 0;
			error_code = ((gacha_list_api.data != null) ? gacha_list_api.data.code : (-1));
			if (error_code == 0)
			{
				manager_.gacha_list_api_data = gacha_list_api.data;
				callback();
			}
			else
			{
				ErrorCodeList.ErrorCodePopup(error_code, 100, null, delegate
				{
					StartCoroutine(SummonListApi(callback));
				}, 100, null, default(Color));
			}
		}

		/// <summary>
		/// Returns the binder widget's texture, or null when the binder or its widget is missing.
		/// </summary>
		public Texture GetBinderTexture()
		{
			if (binders_.binder_ != null && binders_.binder_.ui_tex != null)
			{
				return binders_.binder_.ui_tex.mainTexture;
			}
			return null;
		}
	}
}
