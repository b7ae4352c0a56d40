/*
 * Runs the screen for equipping garments onto one arcana. It shows 22 slot buttons, one per
 * garment category. Picking a slot opens a filtered list of owned garments, and picking one opens
 * a confirm popup. Confirming posts the change to the server, merges it into the local arcana
 * data, reloads the arcana texture and plays a loaded equip effect, then returns to the slots. The
 * slot buttons' item_id values feed the candidate list, the current-item lookup and the detail
 * popup, and select_equip_id_ carries the chosen garment from selection through the request to the
 * effect. The public LoadEffectAssetBundle must have finished before Setup, because
 * CreateEffectIcons reads effect_equipment_ without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using System;

namespace Academy.ArcanaBook
{
	public class MinorArcanaEquipList : MonoBehaviour
	{
		/// <summary>
		/// Number of slot buttons; slot index i holds the garment whose category is i + 1, so
		/// category 1 is index 0 and category 22 is index 21.
		/// </summary>
		const int GarmentMax = 22;

		[SerializeField]
		private ArcanaItemIcon			prefab_icon_			= null;
		[SerializeField]
		private ArcanaItemIconButton	prefab_item_			= null;
		[SerializeField]
		private ArcanaItemPopupList		prefab_select_popup_	= null;

		[SerializeField]
		private UIPanel				main_panel_				= null;
		[SerializeField]
		private GameObject			contents_				= null;
		[SerializeField]
		private UIGrid				item_grid_				= null;
		[SerializeField]
		private Transform			effect_root_			= null;
		[SerializeField]
		private Academy.UI.DecisionButton	update_equip_button_		= null;
		[SerializeField]
		private Academy.UI.DecisionButton	detail_button_				= null;
		[SerializeField]
		private Academy.UI.DecisionButton	back_button_				= null;
		[SerializeField]
		private Academy.UI.DecisionButton	effect_skip_button_			= null;
		[SerializeField]
		private Academy.Common.MoveCurveAnimation	back_animation_					= null;
		[SerializeField]
		private AndroidBackKey				android_back_key_				= null;

		[SerializeField]
		private ArcanaItemPossessionsList	have_list_					= null;
		[SerializeField]
		private ArcanaItemEquipPopup		equip_popup_				= null;

		[SerializeField]
		private UILabel				equip_info_label_				= null;

		[SerializeField]
		private string				background_tex_tag_				= string.Empty;
		[SerializeField]
		private Academy.Common.SetBinderTexture	background_tex_				= null;
		[SerializeField]
		private Academy.Common.SetBinderTexture	equip_arcana_tex_			= null;


		[SerializeField]
		private int					popup_panel_depth_				= -1;
		[SerializeField]
		private int					popup_panel_order_				= -1;


		/// <summary>
		/// Set by the skip button, polled each frame by PlayEffectCoroutine and cleared again in
		/// OnFinishEffect.
		/// </summary>
		bool skip_effect_ = false;
		GameObject effect_equipment_ = null;

		/// <summary>
		/// Slot index of the candidate list on screen, or -1 for all categories; OnSelectFilter
		/// rebuilds the list with it when the filter changes.
		/// </summary>
		int select_major_arcana_id_ = -1;
		ArcanaItemIcon effect_icon_ = null;
		/// <summary>
		/// Garment id chosen in the list; read by the server request and the effect, and reset to 0
		/// once the effect ends.
		/// </summary>
		int select_equip_id_ = 0;
		/// <summary>
		/// Local arcana record that equip changes are merged into before they are handed back to
		/// arcana_manager; it is fetched again with Clone after each save.
		/// </summary>
		Academy.Arcana.ArcanaData arcana_data_ = null;
		List<ArcanaItemIconButton> item_list_ = null;
		ArcanaItemPopupList select_popup_ = null;

		/// <summary>
		/// Kept so OnCancelEquipList can give the back button its screen-closing action again after
		/// ShowSelectEquipList made it close the list.
		/// </summary>
		Academy.UI.ButtonTemplate.DelegateFlag back_equiplist_callback_ = null;
		Action equip_refresh_callback_ = null;

		/// <summary>
		/// Loads the equip effect only if it is not loaded yet, then runs callback, with the
		/// loading icon shown for the whole wait.
		/// </summary>
		public IEnumerator LoadEffectAssetBundle( MonoBehaviour mono, Action callback )
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			if (effect_equipment_ == null) {
				yield return mono.StartCoroutine(LoadEffectAssetBundle( mono, "ef_synthetic_teni_00", "ef_synthetic_teni_00", delegate(GameObject obj){
					effect_equipment_ = obj;
				}));
			}

			callback();
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			yield return 0;
		}

		IEnumerator LoadEffectAssetBundle(MonoBehaviour mono, string bandle_name, string effect_name, Action<GameObject> callback)
		{
			string cpk_name = "EquipMixidEffectAndroid.cpk";
			AssetBundle asset_bundle = null;
			AssetBundleRequest request = null;

			// Keeps asking for the bundle until the loader's callback has set asset_bundle; the
			// asset request is started inside that same callback, so request is set whenever the
			// loop ends.
			while (asset_bundle == null)
			{
				yield return mono.StartCoroutine(Academy.Common.EffectForAssetBundle.LoadAssetBundle(
					GameSystem.binder, mono, cpk_name, bandle_name, delegate(AssetBundle ab){
						asset_bundle = ab;
						request = ab.LoadAssetAsync(effect_name + ".prefab");
				}));
			}

			// Waits frame by frame for the asynchronous prefab load before instantiating.
			while (!request.isDone)
			{
				yield return 0;
			}

			GameObject obj = UnityEngine.Object.Instantiate(request.asset) as GameObject;
			
			// Unload(false) releases the bundle but keeps the instance made from it.
			asset_bundle.Unload(false);
			request = null;

			// The effect starts hidden at render queue 3030; CreateEffectIcons later raises its
			// queue and sorting order.
			obj.AddComponent<Academy.Common.EffectDepthSet>().ReSetQueue(3030);
			obj.SetActive(false);
			
			Transform trans = obj.transform;
			trans.parent = effect_root_;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;

			// Cancels the root's world scale using its x axis only; for example a lossyScale.x of
			// 0.0025 gives a local scale of 400, so the effect ends up at unit world scale.
			float scale = 1.0f / effect_root_.lossyScale.x;
			trans.localScale = Vector3.one * scale;

			callback(obj);

			yield return 0;
		}


		/// <summary>
		/// suit indexes arcana_manager.arcana_data; method runs once the back animation has
		/// finished closing this screen.
		/// </summary>
		public void Setup(int suit, Action method)
		{
			arcana_data_ = GameSystem.arcana_manager.arcana_data[suit].Clone();
			
			// Order matters: CreateItems reads arcana_data_, and CreateEffectIcons needs the
			// effect already loaded.
			CreateItems(); CreatePopup(); CreateEffectIcons();

			// Pushes a button layer while closing animation 1 plays and pops it just before method
			// runs.
			back_equiplist_callback_ = delegate(int f) {
				GameSystem.button_controller.NextLayer();
				back_animation_.StartAnimation( 1, delegate(){
					GameSystem.button_controller.BackLayer();
					method();
				} );
			};
			back_button_.SetDelegate( back_equiplist_callback_ );


			Show();
			string file_name = TextureList.GetFileName( background_tex_tag_ );
			// The contents appear only after the background texture has loaded, with animation 0
			// played at that moment.
			StartCoroutine( background_tex_.LoadTexture( file_name, ( p ) => {
				p.Apply();
				back_animation_.StartAnimation( 0, null );
				ShowContents();
			}) );
		}

		public void Show()
		{
			gameObject.SetActive( true );
		}

		/// <summary>
		/// Clears the items of both lists before deactivating.
		/// </summary>
		public void Hide()
		{
			have_list_.DeleteItems();
			select_popup_.DeleteItems();
			gameObject.SetActive( false );
		}


		public void ShowContents()
		{
			contents_.SetActive( true );
			// Routes the Android back key to the back button while the slots are shown.
			android_back_key_.SetSendMessageObject( back_button_.gameObject );
		}

		public void HideContents()
		{
			contents_.SetActive( false );
		}


		public void SetRefreshCallback( Action callback )
		{
			equip_refresh_callback_ = callback;
		}


		/// <summary>
		/// An empty current slot accepts anything. Otherwise the new garment needs a positive id
		/// and the same category, and the same id only when permit_same is set. Going from special
		/// 0 to special 1 is always allowed; every other mix of 0 and 1 needs a strictly higher
		/// rarity, and any other special value is refused. Example: current rarity 2 special 0
		/// accepts rarity 1 special 1, but refuses rarity 2 special 0.
		/// </summary>
		public bool IsEquipable( Academy.Arcana.ArcanaGarment current, Academy.Arcana.ArcanaGarment new_item, bool permit_same )
		{
			if (current == null) return true;
			if (new_item == null || new_item.id <= 0 || current.category != new_item.category) return false;

			if (!permit_same && current.id == new_item.id) return false;

			if (current.special == 0 && new_item.special == 0)
			{
				return (new_item.rarity > current.rarity);
			}
			else if (current.special == 0 && new_item.special == 1)
			{
				return true;
			}
			else if (current.special == 1 && new_item.special == 0)
			{
				return (new_item.rarity > current.rarity);
			}
			else if (current.special == 1 && new_item.special == 1)
			{
				return (new_item.rarity > current.rarity);
			}

			return false;
		}


		/// <summary>
		/// The first call instantiates the 22 buttons into the grid; later calls reuse them by
		/// index and only refresh their contents and handlers.
		/// </summary>
		void CreateItems()
		{
			bool create_items = (item_list_ == null);
			if (create_items)
			{
				item_list_ = new List<ArcanaItemIconButton>();
			}

			List<Academy.Arcana.ArcanaGarment> owner_garment_list = 
			arcana_data_.garments.ConvertAll<Academy.Arcana.ArcanaGarment>( 
			p => GameSystem.arcana_garment.get(p)
			);

			for (int i = 0; i < GarmentMax; i++)
			{
				ArcanaItemIconButton button = null;

				if (create_items)
				{
					button = UnityEngine.Object.Instantiate( prefab_item_ );
					item_list_.Add( button );
					item_grid_.AddChild( button.transform );
					button.transform.localScale = Vector3.one;
				}
				else
				{
					button = item_list_[ i ];
				}

				// Find takes the first equipped garment of this slot's category, so at most one
				// shows per slot.
				Academy.Arcana.ArcanaGarment garment = owner_garment_list.Find( (p) => {return 	p.category == i + 1;} );

				if (garment != null)
				{
					button.SetupIcon( garment );
					button.SetEmptyText( null );
				}
				else
				{
					// An empty slot shows its slot number i + 1 and the empty-slot text.
					button.SetupEmptyIcon();
					button.SetSlotName( 1, (i + 1) );

					string text = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EMPTY_GARMENT_ICON").text;
					button.SetEmptyText( text );
				}

				button.SetOnDecision( new ArcanaItemIconButton.OnDelegate( OnSelectEquipList ) );
			}
		}

		/// <summary>
		/// The popup is created once under this object and hidden on every Setup.
		/// </summary>
		void CreatePopup()
		{
			if (select_popup_ == null)
			{
				select_popup_ = GameObject.Instantiate( prefab_select_popup_ );
				select_popup_.transform.parent = this.transform;
				select_popup_.transform.localPosition = Vector3.zero;
				select_popup_.transform.localScale = Vector3.one;
			}
			select_popup_.Hide();
		}


		/// <summary>
		/// Built once: it hides the mesh at body/g_icon/o_icon_00 of the effect, places an
		/// ArcanaItemIcon there instead, and sets the effect's sorting order to 10 above the main
		/// panel so it draws over it.
		/// </summary>
		void CreateEffectIcons()
		{
			if (effect_icon_ != null) return;

			Transform slot = null;

			var body = effect_equipment_.transform.FindChild("body");
			
			var icon = body.FindChild("g_icon");
			
			slot = icon.FindChild("o_icon_00");
			slot.GetComponent<MeshRenderer>().enabled = false;
			effect_equipment_.GetComponent<Academy.Common.EffectDepthSet>().ReSetQueue( 5000 );
			effect_equipment_.GetComponent<Academy.Common.EffectDepthSet>().ReSetSortingOrder( main_panel_.sortingOrder + 10 );


			effect_icon_ = GameObject.Instantiate( prefab_icon_ );


			effect_icon_.transform.parent = slot;
			effect_icon_.transform.localPosition = Vector3.zero;
			effect_icon_.transform.localRotation = Quaternion.identity;
			effect_icon_.transform.localScale = Vector3.one * effect_root_.lossyScale.x * 10.0f;
			
			effect_icon_.SetupEmptyIcon();
		}


		/// <summary>
		/// The inspector depth and order are used only when both are non-negative; otherwise the
		/// popup uses its own defaults.
		/// </summary>
		void ShowPopup( List<int> item_id_list, ArcanaItemUIBase.ItemType item_type )
		{
			if (popup_panel_depth_ > -1 && popup_panel_order_ > -1)
			{
				select_popup_.Setup( item_id_list, item_type, popup_panel_depth_, popup_panel_order_ );
				return;
			}

			select_popup_.Setup( item_id_list, item_type );
		}



		/// <summary>
		/// Builds the candidates from owned garments plus any equipped garment missing from the
		/// owned list, so equipped ones still appear, then sorts them by ascending id.
		/// </summary>
		void ShowSelectEquipList( int major_arcana_id, Dictionary<FilterType, bool> state_data = null )
		{
			select_major_arcana_id_ = major_arcana_id;

			List<Academy.Arcana.ArcanaGarment> have_list = null;

			var have_garment_list = GameSystem.user.item_data.GetArcanaItemList( 1 );
			have_list = have_garment_list.ConvertAll<Academy.Arcana.ArcanaGarment>( id => GameSystem.arcana_garment.get(id) );

			List<int> equip_list = item_list_.ConvertAll<int>( p => p.item_id );
			for (int i = 0; i < equip_list.Count; i++)
			{
				if (equip_list[i] <= 0) continue;

				Academy.Arcana.ArcanaGarment garment = have_list.Find( p => p.id == equip_list[i] );

				if (garment == null)
				{
					have_list.Add( GameSystem.arcana_garment.get(equip_list[i]) );
				}
			}
			have_list.Sort( (a, b) => (a.id - b.id >= 0) ? 1 : -1 );

			// For a single slot, only that slot's category is kept; if the slot is filled, the
			// list keeps the equipped garment plus those IsEquipable accepts over it, same id
			// permitted.
			if (major_arcana_id > -1)
			{
				have_list.RemoveAll( p => p.category != (major_arcana_id + 1) );

				int equip_garment = item_list_[ major_arcana_id ].item_id;
				if (equip_garment > 0)
				{
					Academy.Arcana.ArcanaGarment equip_garment_data = GameSystem.arcana_garment.get( equip_garment );
					have_list.RemoveAll( p => equip_garment_data.id != p.id && ! IsEquipable( equip_garment_data, p, true ) );
				}
			}

			// The filter applies only when some flags are set and some are not. Each group with
			// nothing selected stays unrestricted; for example only kFilterTypeR2 and
			// kFilterTypeGarment1 set keeps rarity 2 with special 1, while only kFilterTypeR1 set
			// keeps rarity 1 with special 0 or 1.
			if (state_data != null && state_data.Count > 0)
			{
				List<bool> value_list = Enumerable.ToList( state_data.Values );

				if (value_list.TrueForAll( p => p ) == false && value_list.TrueForAll( p => ! p ) == false)
				{
					List<int> rarity_list   = new List<int>();
					List<int> special_list  = new List<int>();

					foreach (KeyValuePair<FilterType, bool> kvp in state_data)
					{
						if (kvp.Value)
						{
							switch (kvp.Key)
							{
							case FilterType.kFilterTypeR1:	rarity_list.Add( 1 );	break;
							case FilterType.kFilterTypeR2:	rarity_list.Add( 2 );	break;
							case FilterType.kFilterTypeR3:	rarity_list.Add( 3 );	break;
							case FilterType._kFilterTypeMaxRarity:	special_list.Add( 0 );	break;
							case FilterType.kFilterTypeGarment1:	special_list.Add( 1 );	break;
							}
						}
					}

					if (rarity_list.Count == 0)  rarity_list.AddRange( new int[] { 1, 2, 3} );
					if (special_list.Count == 0) special_list.AddRange( new int[] { 0, 1} );

					have_list = Enumerable.ToList( Enumerable.Where( have_list, delegate(Academy.Arcana.ArcanaGarment p){
							return rarity_list.Contains( p.rarity ) && special_list.Contains( p.special );
						}));
				}
			}


			// While the list is open, the back button closes the list instead of the screen.
			back_button_.SetDelegate( new Academy.UI.ButtonTemplate.DelegateFlag( OnCancelEquipList ) );

			ArcanaItemUIBase.ItemType item_type = ArcanaItemUIBase.ItemType.kItemTypeHideRankGarment;
			// The slot item ids go along with the candidates, and OnSelectFilter re-enters this
			// method when the filter changes.
			have_list_.Setup( have_list.ConvertAll<int>(p => p.id), item_type, equip_list, OnSelectFilter );
			have_list_.SetOnDecisions( new Academy.UI.ButtonTemplate.DelegateFlag( OnSelectEquipment ) );


			string text = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EMPTY_LIST_SELECT_GARMENT").text;
			have_list_.SetEmptyInfoText( text );
		}


		/// <summary>
		/// Uses dispArcanaId when it is positive, else id, and reloads the texture only when none
		/// is set or its name differs; callback runs after the load or at once, with the loading
		/// icon cleared on both paths.
		/// </summary>
		void LoadArcanaTexture( Action callback )
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			int arcana_id = (arcana_data_.dispArcanaId <= 0 ? arcana_data_.id : arcana_data_.dispArcanaId);
			string sprite_name = GameSystem.arcana_manager.GetArcanaUpSpriteName( arcana_id, arcana_data_.dispArcanaId > 0 );
		
			Texture equip_arcana_tex = equip_arcana_tex_.ui_tex.mainTexture;
			if (equip_arcana_tex == null || sprite_name != equip_arcana_tex.name)
			{
				equip_arcana_tex_.ClearTexture();
				equip_arcana_tex_.ui_tex.alpha = 0;

				StartCoroutine( equip_arcana_tex_.LoadTexture( sprite_name, ( p ) => {
					p.Apply(); 
					equip_arcana_tex_.ui_tex.alpha = 1;
					GameSystem.scene_manager.ActiveLoadingIcon(false);
					if(null != callback) callback();
				}) );
				return;
			}

			equip_arcana_tex_.ui_tex.alpha = 1;
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			if(null != callback) callback();
		}

		/// <summary>
		/// Fades to black above the main panel, mutes the bgm category and starts the effect.
		/// </summary>
		void StartEffect()
		{
			GameSystem.fade_controller.BackOn( Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.8f, main_panel_.sortingOrder );
			CRI.AtomAudioPlayer.SetVolume( "bgm", 0.0f );
			StartCoroutine( PlayEffectCoroutine() );
		}

		/// <summary>
		/// Restores bgm from the "BGM" preference (default 1.0), puts the new garment into slot
		/// category - 1, runs the refresh callback, and reuses OnCancelEquipList to close the list
		/// and show the slots. Its BackLayer pops the layer pushed in EquipGarmentAPICoroutine.
		/// </summary>
		void OnFinishEffect( int equip_id )
		{
			skip_effect_ = false;
			select_equip_id_ = 0;
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			GameSystem.button_controller.BackLayer();
			CRI.AtomAudioPlayer.SetVolume("bgm", PlayerPrefs.GetFloat("BGM", 1.0f));

			Academy.Arcana.ArcanaGarment  new_garment = GameSystem.arcana_garment.get(equip_id);

			ArcanaItemIconButton equip_target = item_list_[ new_garment.category - 1 ];
			equip_target.SetupIcon( new_garment );
			equip_target.SetEmptyText( null );

			Transform slot = effect_equipment_.transform.FindChild("body").FindChild("g_icon").FindChild("o_icon_00");
			// Sets the effect's icon slot back to a scale of 1.5 for the next run.
			slot.localScale = Vector3.one * 1.5f;

			if (equip_refresh_callback_ != null) equip_refresh_callback_();

			equip_arcana_tex_.ui_tex.alpha = 0;

			OnCancelEquipList(0);
		}


		/// <summary>
		/// Points the back key at the skip button, then activates the effect and waits one frame so
		/// the Animator reports its state. It counts down the length of layer 0's current state, or
		/// stops early on skip.
		/// </summary>
		IEnumerator PlayEffectCoroutine()
		{
			effect_skip_button_.gameObject.SetActive( true );
			effect_skip_button_.ResetLayer();
			android_back_key_.SetSendMessageObject( effect_skip_button_.gameObject );

			Academy.Arcana.ArcanaGarment garment_data = GameSystem.arcana_garment.get( select_equip_id_ );
			effect_icon_.SetupIcon( garment_data );
			effect_icon_.SetRank( -1 );
			effect_icon_.SetDepth( 10 );

			CriAtomExPlayback se = CRI.AtomAudioPlayer.Play("ARCANA_GARMENT_EQUIP_EFFECT");

			effect_equipment_.SetActive( true );
			yield return 0;
            Animator animator = effect_equipment_.transform.FindChild("body").GetComponent<Animator>();
            float effect_time = animator.GetCurrentAnimatorStateInfo(0).length;
            
			while (skip_effect_ == false && (skip_effect_ == false && effect_time > 0.0f ))
			{
				effect_time -= Time.deltaTime;
				yield return 0;
			}

			if (skip_effect_)
			{
				// The sound is stopped only on skip; otherwise it is left to finish on its own.
				se.Stop();
			}

			effect_equipment_.SetActive( false );
			effect_skip_button_.gameObject.SetActive( false );
			effect_skip_button_.OutLayer();
			android_back_key_.SetSendMessageObject( null );

			OnFinishEffect( select_equip_id_ );
		}


		public void OnRefresh()
		{
		}


		/// <summary>
		/// Shows the garments equipped in filled slots (item_id above 0) with their ability
		/// descriptions and no action buttons; cancel only closes the popup.
		/// </summary>
		void OnDetailEffect( int flag )
		{
			ArcanaItemUIBase.ItemType item_type = ArcanaItemUIBase.ItemType.kItemTypeGarment;

			List<int> item_id_list = Enumerable.ToList( Enumerable.Where(
					item_list_.ConvertAll<int>( p => p.item_id ), delegate(int p) {
						return p > 0;
					} ) );

			ShowPopup( item_id_list, item_type );

			{
				for (int i = 0; i < item_id_list.Count; i++)
				{
					select_popup_.SetVisibleAbilityDesc( i, true, false );
				}
			}

			string table_text;
			{
				GameTextBank.TextTable text = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EQUIP_GARMENT_EFFECT_LIST");
				table_text = text.text;

				select_popup_.SetDescriptionText( table_text );
			}
			{
				select_popup_.SetTitleText( string.Empty );
			}
			{
				string empty_text = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EMPTY_LIST_EQUIP_GARMENT").text;
				
				select_popup_.SetEmptyInfoText( empty_text );
			}

			select_popup_.SetActiveButtons( false );
			select_popup_.SetCancelDelegate( new Academy.UI.ButtonTemplate.DelegateFlag( OnCancelDetailEffect ) );
		}

		void OnCancelDetailEffect( int flag )
		{
			select_popup_.Close();
		}


		void OnSkipEffect( int flag )
		{
			skip_effect_ = true;
		}


		/// <summary>
		/// item_rank is not used; the list opens for the slot with the saved filter.
		/// </summary>
		void OnSelectEquipList( int major_arcana_id, int item_rank )
		{
			HideContents();
			ShowSelectEquipList( major_arcana_id, AppGameData.temporary.equip_garment_filter );
		}

		/// <summary>
		/// -1 lists candidates of all categories.
		/// </summary>
		void OnEquipList( int i )
		{
			HideContents();
			ShowSelectEquipList(-1, AppGameData.temporary.equip_garment_filter);
		}


		void OnSelectFilter( Dictionary<FilterType, bool> state_data )
		{
			ShowSelectEquipList( select_major_arcana_id_, state_data );
		}

		/// <summary>
		/// Pushes a button layer and fades, then looks up the equipped garment of the same category
		/// through the slot buttons (null entries skipped). It passes that id, or -1 when the
		/// category is empty, to the confirm popup.
		/// </summary>
		void OnSelectEquipment( int item_id )
		{
			Debug.Log( "OnSelectEquipment : " + item_id );
			select_equip_id_ = item_id;

			GameSystem.button_controller.NextLayer();
			GameSystem.fade_controller.BackOn( Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, main_panel_.sortingOrder );

			Academy.Arcana.ArcanaGarment new_item = GameSystem.arcana_garment.get( item_id );

			Academy.Arcana.ArcanaGarment current_item = item_list_.ConvertAll<Academy.Arcana.ArcanaGarment>(
					p => GameSystem.arcana_garment.get( p.item_id )
				).Find( p => p != null && p.category == new_item.category );

			int baseItemId = (current_item == null ? -1 : current_item.id);
			
			equip_popup_.Setup( item_id, baseItemId,  new Academy.UI.ButtonTemplate.DelegateFlag( OnEquipResult ) );
		}


		void OnCancelEquipList( int flag )
		{
			have_list_.Close();
			back_button_.SetDelegate( back_equiplist_callback_ );

			ShowContents();
		}

		/// <summary>
		/// A result below 1 is a cancel, which undoes the fade; otherwise the layer pushed in
		/// OnSelectEquipment is popped and the request is sent.
		/// </summary>
		void OnEquipResult( int i )
		{
			equip_popup_.Close();
			GameSystem.button_controller.BackLayer();

			if (i < 1)
			{
				GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
				return;
			}

			CRI.AtomAudioPlayer.Play("ARCANA_GARMENT_EQUIP");
			StartEquipGarmentAPI();
		}



		void StartEquipGarmentAPI()
		{
			StartCoroutine( EquipGarmentAPICoroutine() );
		}

		/// <summary>
		/// Posts the arcana id with the single chosen garment while a button layer and the loading
		/// icon are up.
		/// </summary>
		IEnumerator EquipGarmentAPICoroutine()
		{
			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon( true );

			API.ArcanaEqiupUpdateAPI api = new API.ArcanaEqiupUpdateAPI( this );
			API.ArcanaEqiupUpdateAPI.Post post = new API.ArcanaEqiupUpdateAPI.Post();
			post.arcanaId = arcana_data_.id;
			post.garments = new List<int>();
			post.garments.Add( select_equip_id_ );
			api.SetPostParam( post );

			yield return StartCoroutine( api.RequestToPost() );

			int code = api.data.code;

			GameSystem.scene_manager.ActiveLoadingIcon( false );

			// Code 0 merges the result. Code -1 shows an error, pops the layer and sends the whole
			// request again. Any other code shows an error, then removes the fade and pops the
			// layer.
			if (code == 0)
			{
				EquipGarmentAPIComplete( api );
			}
			else if (code == -1)
			{
				API.ErrorCodeList.ErrorCodePopup( code, 400, null, delegate( int f ){
					GameSystem.button_controller.BackLayer();
					StartEquipGarmentAPI();
				});
			}
			else
			{
				API.ErrorCodeList.ErrorCodePopup( code, 400, null, delegate( int f ){
					GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					GameSystem.button_controller.BackLayer();
				});
			}
		}


		/// <summary>
		/// For each posted garment, an equipped garment of the same category but another id is
		/// replaced in place only if IsEquipable accepts the new one, same id refused. With no such
		/// garment, the new id is appended. The sorted list goes to arcana_manager, arcana_data_ is
		/// fetched again, and then the texture loads and the effect starts. Example: an equipped id
		/// 101 of category 3, rarity 1, special 0, is replaced by a posted id 105 of category 3,
		/// rarity 2, special 0.
		/// </summary>
		void EquipGarmentAPIComplete( API.ArcanaEqiupUpdateAPI api )
		{
			var post = api.post_data;

			List<Academy.Arcana.ArcanaGarment> prev_garment = 
			arcana_data_.garments.ConvertAll<Academy.Arcana.ArcanaGarment>(
					id => GameSystem.arcana_garment.get(id) );

			for (int i = 0; i < post.garments.Count; i++)
			{
				Academy.Arcana.ArcanaGarment new_equip = GameSystem.arcana_garment.get(post.garments[i]);
				int prev_equip_index = prev_garment.FindIndex( p => p.category == new_equip.category && p.id != new_equip.id );

				if (prev_equip_index >= 0)
				{
					if (IsEquipable( prev_garment[ prev_equip_index ], new_equip, false ) )
					{
						arcana_data_.garments[ prev_equip_index ] = post.garments[ i ];
					}
				}
				else
				{
					arcana_data_.garments.Add( post.garments[ i ] );
				}
			}
			arcana_data_.garments.Sort();

			
			int suit = arcana_data_.suit;
			GameSystem.arcana_manager.SetUserArcanaData(
				arcana_data_.id, arcana_data_.exp, arcana_data_.evp, arcana_data_.isNew,
				arcana_data_.isEvolve, arcana_data_.dispArcanaId, string.Empty, -1,arcana_data_.garments
			);
	
			arcana_data_ = GameSystem.arcana_manager.arcana_data[suit].Clone();
	
			LoadArcanaTexture( StartEffect );
		}


	#region MonoBehaviour Function
		/// <summary>
		/// Wires the equip, detail and skip buttons, fills the info label but leaves it hidden, and
		/// moves the effect root and skip button to the world origin.
		/// </summary>
		void Start()
		{
			update_equip_button_.SetDelegate( new Academy.UI.ButtonTemplate.DelegateFlag( OnEquipList ) );
			detail_button_.SetDelegate( new Academy.UI.ButtonTemplate.DelegateFlag( OnDetailEffect ) );		
			effect_skip_button_.SetDelegate( new Academy.UI.ButtonTemplate.DelegateFlag( OnSkipEffect ) );

			string equip_info_text = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_EQUIPMENT_INFO").text;
			equip_info_label_.text = equip_info_text;
			equip_info_label_.cachedGameObject.SetActive( false );

			effect_root_.position = Vector3.zero;
			effect_skip_button_.transform.position = Vector3.zero;
		}

		/// <summary>
		/// Drops the stored callbacks and destroys the effect instance made in
		/// LoadEffectAssetBundle.
		/// </summary>
		void OnDestroy()
		{
			back_equiplist_callback_ = null;
			equip_refresh_callback_ = null;

			if (effect_equipment_ != null)
			{
				UnityEngine.Object.Destroy( effect_equipment_ );
			}
			effect_equipment_ = null;
		}
	#endregion
	}
}
