/*
 * Shows the player's present list, claims presents one at a time or all at once through the
 * server, and applies each claimed reward to local user state before playing mix animations for
 * duplicates. OpenList loads a background texture, then fetches the list, builds pooled
 * PresentObject rows and wires each row's push_select to a single-claim request. A successful
 * claim goes through SetItemData, which builds the reward text, queues duplicate arcana and
 * equipment into mix lists, and records presents the server failed to deliver. After the reward
 * popup is dismissed, MixStart plays the queued arcana mixes and then the equipment mixes one
 * after another, restores input, refreshes the badge count and shows any deferred failure popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.UI;
using Academy.Other;
using API;
using System.Text;
using Academy.ArcanaMixed;
using Academy.Shop;
using Academy.Equipment;
using System.Linq;

namespace Academy.Other {

	public class PresentBox : MonoBehaviour
	{

		/// <summary>
		/// Prefix for the all-get button sprite; SetAllGetButton appends the integer value of a
		/// ButtonTemplate.TextureType to pick the enabled or disabled look.
		/// </summary>
		private const string all_get_sprite_name = "button_uketoru_0";
		private const string item_count_text = "×";
		private const string add_text = "\n";
		/// <summary>
		/// Depth passed to the mix animations; ArcanaMix draws its black backdrop at 499, so the
		/// animation sits just above it.
		/// </summary>
		private const int mix_depth = 500;

		[SerializeField]
		private CreatePrefab create_prefabs_ = null;

		[SerializeField]
		private UIGrid list_parent_ = null;

		[SerializeField]
		private UIPanel panel_ = null;

		[SerializeField]
		private ButtonTemplate all_get_button_ = null;

		[SerializeField]
		private UILabel info_label_ = null;

		[SerializeField]
		private GameObject pop_obj_ = null;

		[SerializeField]
		private UIPanel pop_scroll_panel_ = null;

		[SerializeField]
		private UISlider pop_slider_ = null;

		[SerializeField]
		private UILabel pop_message_ = null;

		[SerializeField]
		private UILabel pop_get_item_ = null;

		[SerializeField]
		private ButtonTemplate pop_button_ = null;

		[SerializeField]
		private Academy.Common.SetBinderTexture trxture_set_ = null;

		/// <summary>
		/// Rows in display order as built by CreateList; also the source for the badge count and
		/// for marking rows received after an all-get claim.
		/// </summary>
		private List<PresentObject> item_list_ = new List<PresentObject>();

		private API.PresentList api_data_ = null;

		/// <summary>
		/// Presents that duplicate an arcana the user already owns, filled by SetItemData and
		/// played by ArcanaMix.
		/// </summary>
		private List<API.GetPresentArcanaData> mix_arcanas_ = new List<API.GetPresentArcanaData>();

		private ArcanaMixedControl arcana_mix_ = null;

		/// <summary>
		/// Reused for every arcana mix; CreateArcanaMixObject overwrites its fields before each
		/// animation starts.
		/// </summary>
		private Academy.Summon.UserSummonArcanaData mix_arcana_data_ = new Academy.Summon.UserSummonArcanaData();

		private List<int> mix_arcana_list_ = new List<int>();

		/// <summary>
		/// Duplicate equipment whose server-side stats are copied back into local equipment data
		/// after each mix plays.
		/// </summary>
		private List<API.GetPresentEquipData> mix_equips_ = new List<API.GetPresentEquipData>();

		private EquipMixid equip_mix_ = null;

		/// <summary>
		/// True from the creation of a mix object until PushMixEnd runs; ArcanaMix and EquipMix
		/// wait on it each frame, so only one mix plays at a time.
		/// </summary>
		private bool is_mixing_ = false;

		/// <summary>
		/// Target of the last single claim, kept because the retry delegate receives only an int
		/// flag and must rebuild the request from these fields.
		/// </summary>
		private int temp_id_ = 0;

		private PresentObject temp_obj_ = null;

		//============//
		//delegate
		//============//
		public delegate void PushDelegate();

		/// <summary>
		/// Called from PushBack after the header's back button is restored, so the owner can close
		/// this screen.
		/// </summary>
		public PushDelegate push_end { get; set;}

		/// <summary>
		/// Deferred failure popup set by SetItemData when any present could not be delivered; it
		/// runs after the mixes finish, or at once when no reward text was produced, and is cleared
		/// after running.
		/// </summary>
		private System.Action on_end_pop_ = null;


		//============//
		//open
		//============//
		public void OpenList()
		{
			// Kept invisible until LoadTexture finishes, after which the panel is shown and the
			// list request starts.
			panel_.alpha = 0f;
			GameSystem.header.PageTitleIdSet (Academy.Header.Header.PageTitle.Present);

			all_get_button_.SetDelegate (PushAllGetItem);
			// Disabled here since item_list_ is still empty; GetPresentListData enables it once
			// rows exist.
			SetAllGetButton(false);
			info_label_.text = "99" + GameTextBank.GameTextList.GetTable("Other", "OTHER_TEXT_02").text;
			StartCoroutine (LoadTexture ());
		}
		
		private IEnumerator LoadTexture()
		{
			// Waits for the background texture and applies it before the list is requested, so the
			// list is not shown over an empty background.
			yield return StartCoroutine(trxture_set_.LoadTexture(TextureList.GetFileName("PARCHMENT_00"), p => p.Apply(), null));
			panel_.alpha = 1f;
			StartGetPresentListDataAPI();
		}
		
		/// <summary>
		/// Lets the owner place this panel relative to other panels through depth and sorting
		/// order.
		/// </summary>
		public void SetPanelDepth(int depth, int sortorder)
		{
			panel_.depth = depth;
			panel_.sortingOrder = sortorder;
		}
		
		private void CreateList(API.PresentList present_data)
		{
			// Splits by received flag so unclaimed presents come first; each group is then sorted
			// newest first by presentDate. Entries with a received value other than 0 or 1 match
			// neither filter and are not shown.
			List<API.PresentListData> not_received = present_data.present_list.FindAll(p => p.received == 0);
			List<API.PresentListData> already_received = present_data.present_list.FindAll(p => p.received == 1);
			not_received.Sort((API.PresentListData a, API.PresentListData b) => b.presentDate.CompareTo(a.presentDate));
			already_received.Sort((API.PresentListData a, API.PresentListData b) => b.presentDate.CompareTo(a.presentDate));
			
			List<API.PresentListData> items = new List<API.PresentListData>();
			items.AddRange(not_received);
			items.AddRange(already_received);
			for (int i = 0; i < items.Count; i++)
			{
				Transform present_obj = CreateObject();
				PresentObject po = present_obj.GetComponent<PresentObject>();
				po.SetData(items[i]);
				po.SetReceived(items[i].received == 1);
				
				// Every row shares the same handler, so a tap on any row goes through PushGetItem
				// with that row's id and object.
				po.push_select = PushGetItem;
				
				item_list_.Add(po);
			}
			// The grid is enabled only after all rows are parented, so its layout covers every
			// row.
			list_parent_.enabled = true;
		}
		
		private Transform CreateObject()
		{
			// Rows come from the scene controller's pool and are returned by AllDespawn rather
			// than destroyed.
			Transform present = GameSystem.scene_controller.PoolObjectCreate(create_prefabs_.present);
			present.parent = list_parent_.transform;
			// Resets scale after reparenting, so a row taken from the pool keeps its prefab size
			// under the grid.
			present.localScale = Vector3.one;
			return present;
		}
		
		/// <summary>
		/// Returns every row to the pool and empties item_list_, so afterward the badge count and
		/// all-get button both see no unreceived rows.
		/// </summary>
		public void AllDespawn()
		{
			foreach (PresentObject p in item_list_)
			{
				p.transform.localPosition = Vector3.one;
				GameSystem.scene_controller.PoolDespown(p.transform);
			}
			item_list_.Clear();
		}
		
		/// <summary>
		/// Applies one claim response: appends a line of the form name ×amount per reward, writes
		/// new totals into user data, queues duplicate arcana and equipment for mixing, and
		/// collects the presentIds the server flagged as failed. The list passed by ref is created
		/// when null. add_value counts entries across the reward lists; when it is more than one,
		/// the scrollable reward popup opens, otherwise mixes start at once. Example: a single gold
		/// entry of 500 gives the line "&lt;gold label&gt; ×500" and no popup.
		/// </summary>
		private void SetItemData(API.GetPresentList data, ref List<int> failed_receipt_present_id_list)
		{
			//受け取り失敗した対象のIDを保持するリスト
			if (failed_receipt_present_id_list == null) failed_receipt_present_id_list = new List<int>();
			
			//ポップアップ用の文字列
			StringBuilder get_item_text = new StringBuilder ();
			int add_value = 0;
			
			//META 2-2-3 プレゼントボックスで受取り時に「？」が表記される問題　課金アイテムのゲーム内表記変更
			if (data.get_amethyst != null) {
				var apAmethyst = GameTextBank.GameTextList.GetTable ("ItemType", "ITEMTYPE_001");
				// Label from the text table plus placeholders for the × sign, the amount and a
				// trailing newline.
				var apText = apAmethyst.text + " {0}{1}{2}";
				add_value += data.get_amethyst.Count;
				for (int i = 0; i < data.get_amethyst.Count; ++i) {
					get_item_text.AppendFormat (apText, item_count_text, data.get_amethyst [i].addAmethyst, add_text);

					// The server sends running totals, so each assignment replaces the previous
					// one and the last entry's total is what remains.
					GameSystem.user.item_data.amethyst = data.get_amethyst [i].amethyst;
				}
			}
			//gold
			if (data.get_gold != null) {
				var apAmethyst = GameTextBank.GameTextList.GetTable ("ItemType", "ITEMTYPE_002");
				var apText = apAmethyst.text + " {0}{1}{2}";
				add_value += data.get_gold.Count;
				for (int i = 0; i < data.get_gold.Count; ++i) {
					get_item_text.AppendFormat (apText, item_count_text, data.get_gold [i].addGold, add_text);
					
					// Same rule as amethyst: money is set to the total, not incremented.
					GameSystem.user.item_data.money = data.get_gold [i].gold;
				}
			}

			if (data.get_item != null) {
				//テキスト
				string item_text = "{0}{1}{2}{3}";
				add_value += data.get_item.Count;
				API.GetPresentItem item = null;
				for (int i = 0; i < data.get_item.Count; ++i) {
					item = data.get_item [i];

					//プレゼントID保存
					if (item.failedReceiptFlag == 1) {
						// Failed items are recorded and skipped, so they neither appear in the
						// text nor change stored quantities, though they still count toward
						// add_value.
						failed_receipt_present_id_list.Add(item.presentId);

						//テキスト生成を飛ばして次のループへ
						continue;
					}

					get_item_text.AppendFormat (item_text, item.itemName, item_count_text, item.addQuantity, add_text);

					//アイテムの保持量を設定
					if(item.itemId <= GameSystem.user.item_data.max_item_database)
					{
						GameSystem.user.item_data.SetItemQuantity(item.itemId, item.totalQuantity);
					}
					else
					{
						Debug.LogErrorFormat("unknown item.\n id[{0}], name[{1}]", item.itemId, item.itemName);
					}
				}
			}
			//garment
			if (data.get_garment != null) {
				//テキスト
				string garment_text = "{0}{1}{2}{3}";
				add_value += data.get_garment.Count;
				API.GetPresentGarment garment = null;
				for (int i = 0; i < data.get_garment.Count; ++i) {
					garment = data.get_garment [i];
					
					//プレゼントID保存
					if (garment.failedReceiptFlag == 1) {
						failed_receipt_present_id_list.Add(garment.presentId);
						
						//テキスト生成を飛ばして次のループへ
						continue;
					}

					//リソースのアイテム情報から名前を取ってくる。
					Academy.Arcana.ArcanaGarment ag = GameSystem.arcana_garment.get(garment.garmentId);
					// The name comes from the local garment table, not the response, so the
					// garmentId must exist there.
					get_item_text.AppendFormat (garment_text, ag.name, item_count_text, garment.addQuantity, add_text);
					
					//アイテムの保持量を設定
					GameSystem.user.item_data.SetArcanaItemQuantity (garment.garmentId, garment.totalQuantity);
				}
			}
			//amulet
			if (data.get_amulet != null) {
				//テキスト
				string amulet_text = "{0}{1}{2}{3}";
				add_value += data.get_amulet.Count;
				API.GetPresentAmulet amulet = null;
				for (int i = 0; i < data.get_amulet.Count; ++i) {
					amulet = data.get_amulet[i];
					
					//プレゼントID保存
					if (amulet.failedReceiptFlag == 1) {
						failed_receipt_present_id_list.Add(amulet.presentId);
						
						//テキスト生成を飛ばして次のループへ
						continue;
					}
					
					//リソースのアイテム情報から名前を取ってくる。
					Academy.Arcana.ArcanaGarment ag = GameSystem.arcana_garment.get (amulet.amuletId);
					// Amulets are looked up in the same garment table and stored through the same
					// arcana item quantity setter as garments.
					get_item_text.AppendFormat (amulet_text, ag.name, item_count_text, amulet.addQuantity, add_text);
					
					//アイテムの保持量を設定
					GameSystem.user.item_data.SetArcanaItemQuantity (amulet.amuletId, amulet.totalQuantity);
				}
			}
			//arcana
			if (data.get_arcana != null)
			{
				//テキスト
				string arcana_text = "{0}{1}{2}{3}";
				add_value += data.get_arcana.Count;
				for (int i = 0; i < data.get_arcana.Count; ++i)
				{
					// Arcana lines always show a quantity of 1 and carry no failure flag, so every
					// entry produces text.
					string arcana_name = GameSystem.arcana_manager.GetArcanaData(data.get_arcana[i].get_arcana.arcanaId).name;
					get_item_text.AppendFormat(arcana_text, arcana_name, item_count_text, 1, add_text);

					//有りはミックス
					if (data.get_arcana[i].user_arcana != null)
					{
						// A non-null user_arcana means the card was already owned; the entry is
						// queued for a mix animation, and the owned suit's display rank is
						// refreshed from the response's appearanceIds when that suit slot is
						// filled.
						mix_arcanas_.Add(data.get_arcana[i]);
						//すでに保持していれば外観更新
						int l_suit = GameSystem.arcana_manager.GetSuit(data.get_arcana[i].get_arcana.arcanaId);
						if (GameSystem.arcana_manager.arcana_data [l_suit] != null)
						{
							GameSystem.arcana_manager.SetArcanaAllDispRank(GameSystem.arcana_manager.arcana_data[l_suit].allDispArcana, data.get_arcana[i].user_arcana.appearanceIds);
						}
					}
					//ないならゲットして足す
					else
					{
						//SPなら認知度3で。
						int l_cognitive_level = -1;
						if (GameSystem.arcana_manager.IsSPArcana(data.get_arcana[i].get_arcana.arcanaId))
						{
							l_cognitive_level = 3;
						}
						// Non-SP cards pass -1 as the cognitive level; the int appearanceId is
						// turned into a string for SetUserArcanaData.
						GameSystem.arcana_manager.SetUserArcanaData(data.get_arcana[i].get_arcana.arcanaId, data.get_arcana[i].get_arcana.exp, data.get_arcana[i].get_arcana.evp, 1, -1, -1, string.Empty + data.get_arcana[i].get_arcana.appearanceId, l_cognitive_level);
					}
				}
			}
			//equip
			if (data.get_equip != null)
			{
				//テキスト
				string equip_text = "{0}{1}{2}{3}";
				add_value += data.get_equip.Count;
				for (int i = 0; i < data.get_equip.Count; ++i)
				{
					get_item_text.AppendFormat(equip_text, data.get_equip[i].get_equip.name, item_count_text, 1, add_text);
					
					//持ってるならExpを足す
					if (data.get_equip[i].user_equip != null)
					{
						// Owned equipment is only queued here; its local stats are updated by
						// SetEquipData after its mix finishes.
						mix_equips_.Add(data.get_equip[i]);
					}
					//ないならotherbankでやるように変更 あのままコピペ
					else
					{
						// New equipment is added to the local equipment list right away, without
						// an animation.
						SetNewEquipData(data.get_equip[i].get_equip);
					}
				}
			}
			//skill_item
			if (data.get_skill_item != null)
			{
				//テキスト
				string skill_item_text = "{0}{1}{2}{3}";
				// Skill items are not counted in add_value, so skill items alone never open the
				// reward popup; their lines still make the text non-empty and lead straight to
				// PushOKButton.
				for (int i = 0; i < data.get_skill_item.Count; ++i)
				{
					//プレゼントID保存
					if (data.get_skill_item[i].failedReceiptFlag == 1)
					{
						failed_receipt_present_id_list.Add(data.get_skill_item[i].presentId);
					}
					else
					{
						get_item_text.AppendFormat(skill_item_text, data.get_skill_item[i].skillItemName, item_count_text, data.get_skill_item[i].addQuantity, add_text);
					}
				}
			}

			// With no failures, any popup left from an earlier claim is dropped.
			if (failed_receipt_present_id_list.Count == 0)
			{
				this.on_end_pop_ = null;
			}
			//プレゼント受取り失敗したIDが存在するのでPOPUP表示予定に変更
			else
			{
				//ポップアップ表示設定
				this.on_end_pop_ = () =>
				{
					//全受取りボタンを有効に
					this.SetAllGetButton(true);
					
					//ポップアップ表示
					string message = GameTextBank.GameTextList.GetTable("Present", "PRESENT_TEXT_04").text;
					
					GameSystem.popup_manager.SetPopup(0
					                                  , new Vector2(600f, 350f)
					                                  , true, false
					                                  , message
					                                  , ok_method: null, cancel_method: null, prefab: null
					                                  , ok_button_text: true, panel_depth:300
					                                  , font_color:new Color(), in_position: new UnityEngine.Vector3()
					                                  );

				};
			}

			// Hiding the header and pushing a button layer here is undone at the end of MixStart,
			// which every text-producing path reaches through the popup's OK button or the direct
			// PushOKButton call.
			if (get_item_text.Length > 0) {
				//header消去
				GameSystem.header.SetData (false);
				//ボタン非活性
				GameSystem.button_controller.NextLayer ();

				//受け取ったテキストを見せる
				if (add_value > 1) {
					var strme = GameTextBank.GameTextList.GetTable("Present", "PRESENT_TEXT_03");//META 2-2-3 プレゼントボックスで受取り時に「？」が表記される問題 修正
					string text = strme.text;
					pop_obj_.SetActive (true);
					pop_message_.text = text;
					pop_get_item_.text = get_item_text.ToString ();
					pop_button_.SetDelegate (PushOKButton);

					//アイテムの長さに応じてスクロールさせるか決める。
					BoxCollider popCollider = pop_get_item_.gameObject.GetComponent<BoxCollider>();
					// baseClipRegion.w is the clip height; when the text's collider fits within
					// it, dragging and the slider are turned off, otherwise both are on and the
					// slider is reset to the top.
					if (popCollider.size.y <= pop_scroll_panel_.baseClipRegion.w)
					{
						popCollider.enabled = false;
						pop_slider_.gameObject.SetActive(false);
					}
					else
					{
						popCollider.enabled = true;
						pop_slider_.gameObject.SetActive(true);
						pop_slider_.value = 0;
					}
				} else {
					// Single reward: skip the popup and go straight to the mix phase.
					PushOKButton (0);
				}
			} 
			//アイテムを受け取っていない状態で受取り失敗したプレゼントが存在するなら
			else if (this.on_end_pop_ != null)
			{
				//ポップアップを出す
				this.on_end_pop_();
				// Cleared after running, so MixStart cannot show the same popup again later.
				this.on_end_pop_ = null;
			}

		}
		
		//============//
		//push
		//============//
		private void PushGetItem(int id, PresentObject obj)
		{
			// Stored before the request so GetPresentAPI, whose int argument carries no target,
			// can read them; the retry path uses the same fields.
			temp_id_ = id;
			temp_obj_ = obj;
			GetPresentAPI(1);
		}
		
		private void PushAllGetItem(int flag)
		{
			// Disabled before the request; the error handlers in GetAllPresent and the end of
			// MixStart enable it again.
			SetAllGetButton(false);
			GetAllPresentAPI(1);
		}
		
		private void PushBack(int flag)
		{
			//header情報戻す
			GameSystem.header.BackButtonAnimation (false, null);
			// Restores the header back button before notifying the owner through push_end.
			GameSystem.header.LaterBackButton ();
			
			if(push_end != null)
			{
				push_end();
			}
		}
		
		private void PushOKButton(int flag)
		{
			// Hides the reward popup and clears its OK delegate, then starts the mix phase; this
			// method is also called directly when only one reward was granted.
			pop_obj_.SetActive (false);
			pop_button_.DelegateClear ();
			
			StartCoroutine (MixStart ());
		}
		
		//============//
		//api
		//============//
		private void StartGetPresentListDataAPI()
		{
			// Runs on the scene controller, so the request's lifetime follows that object rather
			// than this component.
			GameSystem.scene_controller.StartCoroutine (GetPresentListData ());
		}
		private IEnumerator GetPresentListData()
		{
			// Input is blocked and the loading icon shown only for the network round trip; both
			// are restored before the result is inspected.
			GameSystem.button_controller.NextLayer ();
			GameSystem.scene_manager.ActiveLoadingIcon (true);
			
			API.PresentListAPI api = new API.PresentListAPI (GameSystem.scene_controller);
			yield return GameSystem.scene_controller.StartCoroutine (api.RequestToPost ());
			
			GameSystem.scene_manager.ActiveLoadingIcon (false);
			GameSystem.button_controller.BackLayer ();
			
			// Result code: the response's code when data came back, otherwise the error payload's
			// code, otherwise -1.
			int error_code = 0;
			if (api == null) error_code = -1;
			else if (api.data != null)  error_code = api.data.code;
			else if (api.error_data != null)  error_code = api.error_data.code;
			else error_code = -1;
			
			switch (error_code)
			{
			//成功
			case (int)API.ErrorCodeList.Code.success:
				api_data_ = api.data;
				if (api_data_.present_list != null)
				{
					CreateList (api_data_);
					SetAllGetButton (true);
					panel_.enabled = false;
					yield return true;
					panel_.enabled = true;
					foreach (PresentObject item in item_list_)
					{
						item.transform.localPosition += Vector3.up * 0.1f;
					}
					//ユーザー情報のプレゼント受け取りバッジを更新
					GameSystem.user.user_info.presentBadge = item_list_.Where(x => x.is_received == false).Count();
				}
				// Both the success case and the no-present case end by enabling the back button
				// and launcher buttons, so the screen can be left even when the list is empty.
				GameSystem.header.SetBackButton (PushBack, 0, 2);
				GameSystem.header.BackButtonAnimation (true, null);
				GameSystem.launcher.ActiveButton ();
				break;
			//受け取ることができるPresent無し
			case (int)API.ErrorCodeList.Code.NoReceivableNewPresent:
				GameSystem.header.SetBackButton (PushBack, 0, 2);
				GameSystem.header.BackButtonAnimation (true, null);
				GameSystem.launcher.ActiveButton ();
				break;
			default:
				// Any other code shows an error popup whose button repeats the whole list request.
				ButtonTemplate.DelegateFlag re = delegate(int in_code)
				{
					StartGetPresentListDataAPI();
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, re);
				break;
			}
		}
		
		private void GetPresentAPI(int flag)
		{
			// Reads the stored target rather than taking it as an argument, because ButtonTemplate
			// delegates pass only an int.
			GameSystem.scene_controller.StartCoroutine (GetPresent(temp_id_, temp_obj_));
		}
		private IEnumerator GetPresent(int id, PresentObject obj)
		{
			GameSystem.button_controller.NextLayer ();
			GameSystem.scene_manager.ActiveLoadingIcon (true);
			
			API.GetPresentAPI api = new API.GetPresentAPI (GameSystem.scene_controller);
			API.GetPresentPost post = new API.GetPresentPost();
			post.presentId = id;
			// presentId names the single present and allGetFlag 0 marks a single claim;
			// GetAllPresent sends 0 and 1 instead.
			post.allGetFlag = 0;
			api.SetPostParam(post);
			yield return GameSystem.scene_controller.StartCoroutine (api.RequestToPost ());
			
			GameSystem.scene_manager.ActiveLoadingIcon (false);
			GameSystem.button_controller.BackLayer ();
			
			int error_code = 0;
			if (api == null) error_code = -1;
			else if (api.data != null)  error_code = api.data.code;
			else if (api.error_data != null)  error_code = api.error_data.code;
			else error_code = -1;
			
			switch (error_code)
			{
			//成功
			case (int)API.ErrorCodeList.Code.success:
				//受け取り失敗した対象のIDを保持するリスト
				List<int> failed_receipt_present_id_list = new List<int>();
				
				// The row is marked received only when its presentId is not in the failed list, so
				// a failed delivery leaves it claimable.
				SetItemData(api.data, ref failed_receipt_present_id_list);
				//受け取り失敗したidが含まれていなければ受け取り済みに反映
				if (failed_receipt_present_id_list.Contains(obj.present_data.presentId) == false) 
				{
					obj.SetReceived(true);
				}
				break;
			//すべてのアイテムを受け取り済みです。
			case (int)API.ErrorCodeList.Code.AlreadyAllReceived:
				//受け取るアイテムを受け取る前に誰かが受け取った。
			case (int)API.ErrorCodeList.Code.AlreadyReceviView:
				//指定されたIDは存在しないか、期限が切れているため受け取ることができない
			case (int)API.ErrorCodeList.Code.NotExistOrOldPresent:
				//期間切れ
			case (int)API.ErrorCodeList.Code.ExpirePresent:
			//データ取得に失敗しました。
			case (int)API.ErrorCodeList.Code.DataAcquisitionFailure:
				// These codes show a message with no retry, and the row is left as it is.
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, null);
				break;
			default:
				// Reset from this coroutine's own arguments, so the retry targets this present
				// even if another tap changed the stored fields in the meantime.
				temp_id_ = id;
				temp_obj_ = obj;
				ButtonTemplate.DelegateFlag re = delegate(int in_code)
				{
					GetPresentAPI(in_code);
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, re);
				break;
			}
		}
		
		private void GetAllPresentAPI(int flag)
		{
			GameSystem.scene_controller.StartCoroutine (GetAllPresent());
		}
		private IEnumerator GetAllPresent()
		{
			GameSystem.button_controller.NextLayer ();
			GameSystem.scene_manager.ActiveLoadingIcon (true);
			
			API.GetPresentAPI api = new API.GetPresentAPI (GameSystem.scene_controller);
			API.GetPresentPost post = new API.GetPresentPost();
			post.presentId = 0;
			post.allGetFlag = 1;
			api.SetPostParam(post);
			yield return GameSystem.scene_controller.StartCoroutine (api.RequestToPost ());
			
			GameSystem.scene_manager.ActiveLoadingIcon (false);
			GameSystem.button_controller.BackLayer ();
			
			int error_code = 0;
			if (api == null) error_code = -1;
			else if (api.data != null)  error_code = api.data.code;
			else if (api.error_data != null)  error_code = api.error_data.code;
			else error_code = -1;
			
			switch (error_code)
			{
			//成功
			case (int)API.ErrorCodeList.Code.success:
				//受け取り失敗した対象のIDを保持するリスト
				List<int> failed_receipt_present_id_list = new List<int>();
				
				// Every row whose presentId is not in the failed list is marked received,
				// including rows that were already received.
				SetItemData(api.data, ref failed_receipt_present_id_list);
				//受け取り失敗したプレゼントが存在しないなら、一括受け取りに成功していると判定
				foreach (PresentObject item in item_list_)
				{
					if (failed_receipt_present_id_list.Contains(item.present_data.presentId) == false)
					{
						item.SetReceived(true);
					}
				}
				break;
				//すべてのアイテムを受け取り済みです。
			case (int)API.ErrorCodeList.Code.AlreadyAllReceived:
				//受け取るアイテムを受け取る前に誰かが受け取った。
			case (int)API.ErrorCodeList.Code.AlreadyReceviView:
				//指定されたIDは存在しないか、期限が切れているため受け取ることができない
			case (int)API.ErrorCodeList.Code.NotExistOrOldPresent:
				//期間切れ
			case (int)API.ErrorCodeList.Code.ExpirePresent:
				//データ取得に失敗しました。
			case (int)API.ErrorCodeList.Code.DataAcquisitionFailure:
				// Known refusals show a message whose callback only re-enables the all-get button;
				// there is no retry.
				ButtonTemplate.DelegateFlag re = delegate(int f)
				{
					SetAllGetButton(true);
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, re);
				break;
			default:
				//一括受取りボタンを再度有効にし、リトライさせるためにPOPUPを出す
				SetAllGetButton(true);
				ButtonTemplate.DelegateFlag retry = delegate(int in_code)
				{
					GetAllPresentAPI(in_code);
				};
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, retry);
				break;
			}
		}
		
		//============//
		//ミックス
		//============//
		private IEnumerator MixStart()
		{
			// All arcana mixes finish before any equipment mix begins; EquipMix empties
			// mix_equips_, and mix_arcanas_ is emptied below.
			yield return StartCoroutine (ArcanaMix());
			yield return StartCoroutine (EquipMix());

			//ボタン有効に
			GameSystem.button_controller.BackLayer();

			//バック解除
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

			//受け取った配列を空に
			mix_arcanas_.Clear ();
			//リスト全体を受け取りボタンを有効に
			SetAllGetButton (true);
			
			//ユーザー情報のプレゼント受け取りバッジを更新
			GameSystem.user.user_info.presentBadge = item_list_.Where(x => x.is_received == false).Count();

			//受け取り失敗したプレゼントが残っていれば発火するようにしておいた処理を実行して終わり。
			if (this.on_end_pop_ != null)
			{
				this.on_end_pop_();
				this.on_end_pop_ = null;
			}

		}

		private IEnumerator ArcanaMix()
		{
			for (int i = 0; i < mix_arcanas_.Count; ++i)
			{
				// Black backdrop at depth 499, one below mix_depth, with alpha 0.7; it is turned
				// on for each card and turned off once in MixStart.
				GameSystem.fade_controller.BackOn (FadeController.BackType.kBlack, 0, 499, 0.7f, 0);
				CreateArcanaMixObject(i);
				// Polls each frame until PushMixEnd clears is_mixing_, then waits one more frame
				// before the next card.
				while (is_mixing_)
				{
					yield return true;
				}
				yield return true;
			}
			//使い終わった配列を空に
			mix_arcana_list_.Clear ();
		}

		/// <summary>
		/// Copies the owned card's state into mix_arcana_data_, spawns the mix object under this
		/// transform, and starts the animation with the received card's id as the only ingredient.
		/// PushMixEnd is the completion callback that ends the wait in ArcanaMix.
		/// </summary>
		private void CreateArcanaMixObject(int index)
		{
			is_mixing_ = true;

			mix_arcana_data_.arcana_id= mix_arcanas_[index].user_arcana.arcanaId;
			mix_arcana_data_.rank = mix_arcanas_[index].user_arcana.rank;
			mix_arcana_data_.level = mix_arcanas_[index].user_arcana.level;
			mix_arcana_data_.suit = mix_arcanas_[index].user_arcana.suitId;
			mix_arcana_data_.number = mix_arcanas_[index].user_arcana.number;
			mix_arcana_data_.exp = mix_arcanas_[index].user_arcana.exp;
			mix_arcana_data_.evp = mix_arcanas_[index].user_arcana.evp;
			mix_arcana_data_.evolution_flag = mix_arcanas_[index].user_arcana.evolutionFlag;

			Transform arcana_mix_object = GameSystem.scene_controller.PoolObjectCreate(create_prefabs_.arcana_mix);
			arcana_mix_object.parent = transform;
			arcana_mix_object.localPosition = Vector3.zero;
			arcana_mix_object.localScale = Vector3.one;
			
			arcana_mix_ = arcana_mix_object.GetComponent<ArcanaMixedControl>();

			mix_arcana_list_.Clear();
			mix_arcana_list_.Add(mix_arcanas_[index].get_arcana.arcanaId);

			//持ってるからミックスを掛けて、アルカナが持ってるスートで検索して、もっているスートが０～３でSPがあればSPの画像にする。
			int l_suit = GameSystem.arcana_manager.GetSuit(mix_arcana_data_.arcana_id);
			// Finds the first owned arcana slot with the same suit; when none exists, the rank
			// stays 0.
			Academy.Arcana.ArcanaData l_card = GameSystem.arcana_manager.arcana_data.Find((Academy.Arcana.BattleArcanaData ar) =>
			{
				return (ar != null && ar.suit == l_suit);
			});

			//3以下
			int l_suitrank = 0;
			if (l_card != null)
			{
				l_suitrank = (int)l_card.rank;
			}
			int sparcana = mix_arcanas_[index].get_arcana.arcanaId;
			// If that rank is 3 or lower and the received card is SP, the displayed card switches
			// to the received id. Example: an owned rank of 2 plus a received SP card shows the SP
			// card; an owned rank of 4 keeps the owned id.
			if (l_suitrank <= 3 && GameSystem.arcana_manager.IsSPArcana(sparcana))
			{
				mix_arcana_data_.arcana_id = (int)sparcana;
			}

			arcana_mix_.ArcanaMixedStart(mix_arcana_data_.arcana_id, mix_arcana_list_, mix_arcana_data_, mix_depth, PushMixEnd);
		}

		private void PushMixEnd(int flag)
		{
			// Ends the wait loop, then despawns whichever mix object is live; arcana is checked
			// first, and the two phases never overlap.
			is_mixing_ = false;
			if(arcana_mix_ != null)
			{
				GameSystem.scene_controller.PoolDespown (arcana_mix_.transform);
				arcana_mix_ = null;
			}
			else if(equip_mix_ != null)
			{
				GameSystem.scene_controller.PoolDespown (equip_mix_.transform);
				equip_mix_ = null;
			}
		}

		private IEnumerator EquipMix()
		{
			// No backdrop is turned on per equipment; the black backdrop left from arcana mixes,
			// if any, stays until MixStart turns it off.
			for (int i = 0; i < mix_equips_.Count; ++i)
			{
				CreateEquipMixObject(i);
				while (is_mixing_)
				{
					yield return true;
				}
				// Local stats are updated only after the animation, which receives old_equip,
				// get_equip and user_equip itself.
				SetEquipData(i);
			}
			//使い終わった配列を空に
			mix_equips_.Clear ();
		}

		private void CreateEquipMixObject(int index)
		{
			is_mixing_ = true;

			Transform equip_mix_object = GameSystem.scene_controller.PoolObjectCreate(create_prefabs_.equip_mix);
			equip_mix_object.parent = transform;
			equip_mix_object.localPosition = Vector3.zero;
			equip_mix_object.localScale = Vector3.one;
			
			equip_mix_ = equip_mix_object.GetComponent<EquipMixid>();
			// Passes PushMixEnd as the callback; equip_mix_ is set only while this animation runs.
			equip_mix_.EquipMixidStart(mix_equips_[index].old_equip, mix_equips_[index].get_equip, mix_equips_[index].user_equip, mix_depth, PushMixEnd);
		}

		private void SetEquipData(int index)
		{
			//装備リストからユーザーのデータがあるものを見つけてその値をuser_equipに合わせる
			EquipmentData data = AppGameData.temporary.equipment_data_list.Where (eq => eq.equip_id == mix_equips_ [index].get_equip.equipId).ToList () [0];
			API.UserEquipData user_equip_data = mix_equips_ [index].user_equip;
			// Server names map to local ones: agility to agi, godPower to protection,
			// predictionPower to propecy.
			data.agi = user_equip_data.agility;
			data.protection = user_equip_data.godPower;
			data.growth_type = user_equip_data.growthType;
			data.level = user_equip_data.level;
			data.mp = user_equip_data.mp;
			data.addPp = user_equip_data.addPp;
			data.propecy = user_equip_data.predictionPower;
			data.arcanaCaptureUp = user_equip_data.arcanaCaptureUp;
		}

		private void SetNewEquipData(API.UserEquipData set_data)
		{
			//装備リストに無いものは新規追加する。
			EquipmentData data = new EquipmentData ();
			data.equip_id = set_data.equipId;
			data.name = set_data.name;
			data.mp = set_data.mp;
			data.addPp = set_data.addPp;
			data.propecy = set_data.predictionPower;
			data.protection = set_data.godPower;
			data.agi = set_data.agility;
			data.level = set_data.level;
			data.growth_type = set_data.growthType;
			data.description = set_data.description;
			data.arcanaCaptureUp = set_data.arcanaCaptureUp;

			//装備IDの各桁から次のデータを取得する
			data.sex = int.Parse(set_data.equipId.ToString().Substring(0, 1));
			data.id = int.Parse(set_data.equipId.ToString().Substring(3, 3));
			data.category = int.Parse(set_data.equipId.ToString().Substring(1, 2));
			data.color = int.Parse(set_data.equipId.ToString().Substring(7, 1));

			// Added to the shared temporary list that SetEquipData later searches by equip_id.
			AppGameData.temporary.equipment_data_list.Add (data);
		}

		private void SetAllGetButton(bool active)
		{
			// Uses the disabled look and layer when no row is unreceived or when active is false,
			// and the enabled look only when both conditions hold. The sprite name is the prefix
			// followed by the enum's integer value.
			if (this.item_list_.Exists(ite => ite.is_received == false) == false || active == false)
			{
				all_get_button_.ui_sprite.spriteName = all_get_sprite_name + ((int)ButtonTemplate.TextureType.Silver);
				all_get_button_.OutLayer();
			}
			else
			{
				all_get_button_.ui_sprite.spriteName = all_get_sprite_name + ((int)ButtonTemplate.TextureType.Copper);
				all_get_button_.ResetLayer();
			}
		}
		
		void OnDestroy()
		{
			// Releases delegates, prefab references and UI references, and empties the mix queues,
			// when the component is destroyed.
			all_get_button_.SetDelegate (null);
			
			push_end = null;
			create_prefabs_.present = null;
			create_prefabs_.arcana_mix = null;
			create_prefabs_.equip_mix = null;
			create_prefabs_ = null;
			create_prefabs_ = null;
			list_parent_ = null;
			panel_ = null;
			all_get_button_ = null;
			info_label_ = null;
			api_data_ = null;
			arcana_mix_ = null;
			mix_arcana_data_ = null;
			equip_mix_ = null;
			
			pop_obj_ = null;
			pop_message_ = null;
			pop_get_item_ = null;
			
			trxture_set_ = null;
			
			mix_arcanas_.Clear();
			mix_arcana_list_.Clear();
			mix_equips_.Clear();
			
			if(pop_button_ != null)
			{
				pop_button_.DelegateClear();
				pop_button_ = null;
			}
		}
		
		/// <summary>
		/// Serialized holder for the three pooled prefabs: rows for CreateObject, the arcana mix
		/// for CreateArcanaMixObject and the equipment mix for CreateEquipMixObject.
		/// </summary>
		[System.Serializable]
		private class CreatePrefab
		{
			public Transform present;
			public Transform arcana_mix;
			public Transform equip_mix;
		}
	}
}
