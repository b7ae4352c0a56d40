/*
 * Runs the arcana selection screen shown before a battle or a grimoire flow. The player fills a
 * fixed row of slots by tapping or dragging arcana, by using the two auto buttons, or by picking a
 * saved team page. Preparation wires every button and must run before the screen is displayed;
 * UpdateUserArcanaData does the first load of card stats, rest timers, team pages, auto picks and
 * guide text. Confirming goes through Decision or members_ok into checkRinsenAndGo, which can pay
 * to recover resting arcana through RestRecover. DeckDecision then posts the chosen ids, refreshes
 * the card data and hands the list to push_select_end through SelectEnd. The flags is_push,
 * is_connect, is_back and is_card_loading_ block re-entry while requests or animations run, and
 * whether battle_ or grimoire_ is set decides whose popups and scene flow are used.
 */
namespace Academy.ArcanaBattle
{
	using System;
	using System.Linq;
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using GameData;
    using Popup;
    using API;
    using UI;
    using Arcana;
    using BookShelf;
    using Common;

    /// <summary>
    /// Screen component that owns the slot row, the scrollable arcana list, the team pages and the
    /// guide character. It relies on the inherited battle_, grimoire_, hide_status_ and delegates_
    /// members; when battle_ is null the code treats the screen as running under a grimoire
    /// controller.
    /// </summary>
    [AddComponentMenu("ArcanaBattle/BattleArcanaSelect")]
    public class BattleArcanaSelect : BattleObjectBase
	{
        #region  fields / description

        const string manual_title = "diversion_arcanalist_titele_0";
        
        /// <summary>
        /// Slot buttons of the chosen row. Preparation gives each one return_flag and index equal
        /// to its position and adds one null entry to select_button_list_ per slot, so position i
        /// means the same slot in both lists.
        /// </summary>
        [SerializeField] List<ArcanaBattleSelectButton> select_arcana_list_ = new List<ArcanaBattleSelectButton>();
        /// <summary>
        /// Prefab pooled by BuyAmethystIn to open the amethyst purchase menu.
        /// </summary>
        [SerializeField] Transform buy_amethyst_prefab_;
        /// <summary>
        /// Scrollable list of the user's arcana. It is built once on the first SelectOpen and is
        /// locked or unlocked together with the arrows through setActiveColliders.
        /// </summary>
        [SerializeField] SelectArcanaList arcana_list_;
        /// <summary>
        /// Parent of the slot row. CancelSelect shows it and SelectOpen hides it, so either the
        /// slot row or the arcana list is on screen at a time.
        /// </summary>
        [SerializeField] GameObject select_parent_;
        [SerializeField] GameObject select_list_parent_;
        /// <summary>
        /// Auto button filled from the deck's recommend entries in UpdateUserArcanaData; its parent
        /// is hidden when it would offer the same arcana as auto_button1_.
        /// </summary>
        [SerializeField] ArcanaAutoSelectButton auto_button0_;
        /// <summary>
        /// Auto button filled from the deck's best entries, or from the tarot members in tarot
        /// battles; it is also exposed through auto_button_1.
        /// </summary>
        [SerializeField] ArcanaAutoSelectButton auto_button1_;
        /// <summary>
        /// This button and select_button_area_ are both wired to SelectOpen, so either one opens
        /// the arcana list.
        /// </summary>
        [SerializeField] ButtonTemplate select_button_;
        [SerializeField] ButtonTemplate select_button_area_;
        [SerializeField] ButtonTemplate tarot_button_;
        [SerializeField] ButtonTemplate ok_button_;
        [SerializeField] ButtonTemplate reset_button_;
        [SerializeField] ButtonTemplate cancel_button_;
        [SerializeField] ButtonTemplate back_button_;
        [SerializeField] ButtonTemplate members_button_;
        [SerializeField] UITexture arcana_list_back_;
        [SerializeField] UILabel jack_label_;
        /// <summary>
        /// Texture holder for the guide character; LoadTexture, melty_LoadTexture and
        /// visconti_LoadTexture each load a different picture into it.
        /// </summary>
        [SerializeField] SetBinderTexture jack_binder_;
        [SerializeField] UISprite jack_name_;
        [SerializeField] UIGrid select_grid_;

        /// <summary>
        /// One panel per slot, indexed like select_arcana_list_. SetPanelDepth pins all of them to
        /// the popup depth, and SwipeCard and Sort raise and then lower a slot's panel by one while
        /// it is dragged.
        /// </summary>
        [SerializeField] List<UIPanel> button_panels_ = new List<UIPanel>();

        [SerializeField] GameObject biginer_obj_;
        [SerializeField] UILabel biginer_label_;
        [SerializeField] Transform arcana_detail_prefab_;
        [SerializeField] UILabel enemy_eval_;
        /// <summary>
        /// Inspector group for the paged manual list: its page field is the current page and its
        /// arrows are rewired by setActiveColliders.
        /// </summary>
        [SerializeField] ManualSelect manual_select_;
        /// <summary>
        /// Pages of the manual arcana list. The arrow handlers and OnCenterObject use
        /// manual_select_.page as an index into this list.
        /// </summary>
        [SerializeField] List<Transform> scroll_list_ = new List<Transform>();
        [SerializeField] MoveCurveAnimation back_curve_00_;
        [SerializeField] MoveCurveAnimation back_curve_01_;
        /// <summary>
        /// Android back key handler; SetBuckButton points it at whichever of the back or cancel
        /// buttons is active.
        /// </summary>
        [SerializeField] AndroidBackKey android_back_key_;
        [SerializeField] MoveCurveAnimation jack_move_;
        [SerializeField] UICenterOnChild center_on_child_;
        /// <summary>
        /// Parallel to select_arcana_list_: for each slot, the list-side button whose arcana sits
        /// in that slot, or null when the slot is empty. HideOkButton, Decision and ResetSelect
        /// read it, so every slot change must update both lists at the same index.
        /// </summary>
        List<ArcanaBattleSelectButton> select_button_list_ = new List<ArcanaBattleSelectButton>();
        
        [SerializeField] Transform members_prefab_selectArcanaList_;
        /// <summary>
        /// Wrap container holding one pooled page per saved team; members_setup lays the pages out
        /// inside it.
        /// </summary>
        [SerializeField] UIWrapContent members_wrap_;
        [SerializeField] UISprite members_title_spr_;
        /// <summary>
        /// Page indicator of the team pages, kept in step with now_page_.
        /// </summary>
        [SerializeField] PageNumList page_num_;
        [SerializeField] UIScrollView scroll_view_;
        [SerializeField] GameObject jack_balloon_;
        [SerializeField] TarotBattleProduction tarot_battle_production_;

        [SerializeField] PageAncher pageancher_script_;

        /// <summary>
        /// Recommended-arcana overlay opened by InfoStart and closed through the callback it is
        /// given there.
        /// </summary>
        [SerializeField] BattleSelect.RecommendArcanaList recommendarcanalist_script_;
        [SerializeField] ButtonTemplate info_button_;

        /// <summary>
        /// Set on the first SelectOpen so the arcana list and the userselect replay are built only
        /// once.
        /// </summary>
        bool create_list_ = false;
        /// <summary>
        /// True from the start of UpdateUserArcanaData and cleared only when a response with code 0
        /// arrives. SelectOpen refuses to open while it is set and DeckDecision waits on it.
        /// </summary>
        bool is_card_loading_ = false;

        ArcanaBook.ArcanaDetileView arcana_detail_;
        /// <summary>
        /// Number of open detail views; CreateArcanaDetail opens one only when this is zero, and
        /// CloseArcanaDetail counts it back down.
        /// </summary>
        int detail_count_ = 0;
        AmethystBuyMenuPop amethyst_buy_;

        /// <summary>
        /// Running texture-load coroutine. Each loader stops the one held here before starting its
        /// own, so only one load writes into jack_binder_ at a time.
        /// </summary>
        IEnumerator loading_ = null;

        /// <summary>
        /// Set while the back animation plays; SelectOpen and DeckDecision do nothing while it is
        /// true.
        /// </summary>
        private bool is_back = false;
        /// <summary>
        /// Blocks a second confirm while a decision is being processed; set by Decision and
        /// members_ok and cleared when the flow ends or a popup closes.
        /// </summary>
        private bool is_push = false;
        /// <summary>
        /// True while a DeckDecision request is in flight, so a second call returns at once.
        /// </summary>
        private bool is_connect = false;

        /// <summary>
        /// Index of the last page of the manual list, set from outside through max_page; PageChange
        /// clamps manual_select_.page to the range 0 to this value.
        /// </summary>
        int max_page_ = 0;
        /// <summary>
        /// Index of the team page currently centred, used by the arrow handlers, members_ok and the
        /// week-effect update.
        /// </summary>
        int now_page_ = 0;

        /// <summary>
        /// One-shot callback stored by StartLoadDeckSelect and run, then cleared, after a full load
        /// succeeds.
        /// </summary>
        Action on_success_load_deck_;

        /// <summary>
        /// Set to false while the recommend overlay is open so ArcanaWeekEffectUpdate keeps the
        /// list's effects off.
        /// </summary>
        bool weekeffect_update = true;
        /// <summary>
        /// Suits filled in Preparation for Major battles; passed to the list, the auto buttons and
        /// every slot so they can show the pickup effect.
        /// </summary>
        List<int> pickup_suits = new List<int>();
        /// <summary>
        /// Timeout applied to the deck decision, tarot and deck select requests.
        /// </summary>
        float api_timeout_time = 240f;

        /// <summary>
        /// Read-only view of is_card_loading_ for other components.
        /// </summary>
        public bool is_card_loading { get { return is_card_loading_; } }

        /// <summary>
        /// Arcana the server reports as the user's own earlier choice; the first SelectOpen finds
        /// each one in the list by suit and calls Select on it.
        /// </summary>
        [NonSerialized]
        public List<BattleArcana> userselect;

        #endregion

        #region public method

        //--------------------------------------------------
        /// <summary>
        /// protperty when selecting arcana
        /// </summary>
        //--------------------------------------------------
        public List<BattleArcanaData> select_arcana_list { get; set; }

        /// <summary>
        /// Receives the final slot list from SelectEnd.
        /// </summary>
        public PushBackDelegate<List<BattleArcanaData>> push_select_end { get; set; }
        /// <summary>
        /// Called after the back animation finishes; Preparation adds its current value to
        /// delegates_.
        /// </summary>
        public PushDelegate push_select_back { get; set; }
        /// <summary>
        /// Called from PushMajorAvoid when the decision request returns one of the codes that show
        /// the BATTLE_TEXT_57 popup.
        /// </summary>
        public PushDelegate push_major_avoid { get; set; }

        /// <summary>
        /// Last request result: 0 is success and -1 means neither response data nor error data
        /// arrived. DeckDecision polls this value after refreshing the card data.
        /// </summary>
        public int error_code { get; set; }
        public ArcanaAutoSelectButton auto_button_1
        {
            get { return auto_button1_; }
        }

        public TarotBattleProduction tarot_battle_production
        {
            get { return tarot_battle_production_; }
        }
        public PageAncher pageancher_script
        {
            get { return pageancher_script_;  }
        }
        /// <summary>
        /// Write-only; call UpdateArrow after setting it so the arrows match the new page count.
        /// </summary>
        public int max_page { set { max_page_ = value; } }

        //--------------------------------------------------
        /// <summary>
        /// initialize
        /// </summary>
        //--------------------------------------------------
        public override void Preparation( ArcanaBattleController in_controller)
		{
			// The base setup runs first; everything below reads battle_ to tell a battle from the
			// grimoire flow.
			base.Preparation( in_controller);
			max_page_ = 0;

			// The values of push_select_back and push_major_avoid are added as they are at this
			// moment, so later assignments to those properties do not change what delegates_
			// holds; set them before calling Preparation.
			delegates_.Add (push_select_back);
			delegates_.Add (push_major_avoid);

			error_code = 0;

			// The OK button's flag equals SelectOk, which makes SelectEnd go to Decision instead
			// of ending the selection straight away.
			ok_button_.SetDelegate( SelectEnd);
			ok_button_.return_flag = (int)SelectEndFlag.SelectOk;
			// OK, reset, cancel and info start hidden; HideOkButton and SelectOpen show them once
			// there is something to confirm.
			ok_button_.ui_sprite.enabled = false;
            if (reset_button_ != null)
            {
                reset_button_.SetDelegate(ResetSelect);
                reset_button_.ui_sprite.enabled = false;
            }
			cancel_button_.SetDelegate( CancelSelect);
			cancel_button_.ui_sprite.enabled = false;
            if (info_button_ != null)
            {
                info_button_.SetDelegate(InfoStart);
                info_button_.ui_sprite.enabled = false;
            }

            arcana_list_back_.enabled = false;

			// Slot-row taps and the tarot button open the list or the tarot confirmation;
			// back_button_ below goes to Back.
			select_button_.SetDelegate( SelectOpen);
            select_button_area_.SetDelegate(SelectOpen);
            tarot_button_.SetDelegate(TarotOpen);

			select_list_parent_.SetActive(false);

			members_button_.SetDelegate(members_ok);

			// In a battle the auto buttons and list talk to battle_. Otherwise the scene
			// controller is cast to GrimoireMemberSelectController, and that explicit cast throws
			// if the current scene controller is of another type.
			if(battle_ != null)
			{
				auto_button0_.battle = battle_;
				auto_button1_.battle = battle_;
				arcana_list_.Preparation(battle_);
			}
			else
			{
				auto_button0_.grimoire = (GrimoireMemberSelectController)GameSystem.scene_controller;
				auto_button1_.grimoire = (GrimoireMemberSelectController)GameSystem.scene_controller;
				arcana_list_.Preparation(battle_);
				arcana_list_.grimoire = (GrimoireMemberSelectController)GameSystem.scene_controller;
			}

			back_button_.SetDelegate(Back);

            // The left arrow sends 0 and the right arrow sends 1; the page step itself is done in
            // OnClickLeftArrow and OnClickRightArrow.
            manual_select_.arrow_left.return_flag = 0;
            manual_select_.arrow_right.return_flag = 1;
            manual_select_.arrow_left.SetDelegate(OnClickLeftArrow);
			manual_select_.arrow_right.SetDelegate(OnClickRightArrow);

            
            // Snapping the manual list onto a page calls OnCenterObject, which updates the title,
            // the page index and the arrows.
            center_on_child_.onCenter = OnCenterObject;

            is_back = false;
            is_push = false;

			// Each slot is emptied and given its position as return_flag and index. Its type is
			// Select in a battle, TeamList in the BattleMemberSelect scene and Grimoire in any
			// other scene. A null is appended to select_button_list_ per slot so both lists have
			// the same length.
			for (int i = 0; i < select_arcana_list_.Count; ++i)
			{
				select_arcana_list_[i].SetData(null, false, false);
				select_arcana_list_[i].return_flag = i;
                if (battle_ == null)
                {
                    int scene_id = GameSystem.scene_manager.current_scene_id;
                    if (scene_id == (int)Academy.Common.SceneName.BattleMemberSelect)
                    {
                        select_arcana_list_[i].SetData((int)ArcanaBattleSelectButton.Type.TeamList);
                    }
					else
					{
						select_arcana_list_[i].SetData((int)ArcanaBattleSelectButton.Type.Grimoire);
					}
                }
                else
                {
                    select_arcana_list_[i].SetData((int)ArcanaBattleSelectButton.Type.Select);
                }
                select_arcana_list_[i].SetSwipe();
				select_arcana_list_[i].index = i;
				select_button_list_.Add(null);
			}

            // Shows the enemy evaluation from the battle environment when the label exists.
            if(enemy_eval_ != null)
            {
                enemy_eval_.text = "ENEMY: " + AppGameData.temporary.arcana_battle_container.battle_environment.enemy_evol.ToString();
            }

            // Major battles hide the tarot button and fetch the pickup suits for the enemy's id;
            // pickup_suits stays empty for other battle types.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
            {
                tarot_button_.gameObject.SetActive(false);
				int majorArcanaId = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
				pickup_suits = GameSystem.arcana_manager.GetAppropriateSuitidsForBigarcana(majorArcanaId, 1);
            }

            // Enemies for which IsCanonBattle or IsJackmanBattle is true also hide the tarot
            // button.
            if ( AppGameData.temporary.arcana_battle_container.battle_enemy != null )
            {
                int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                if( GameSystem.arcana_manager.IsCanonBattle( enemy_id ) || GameSystem.arcana_manager.IsJackmanBattle( enemy_id ) )
                {
                    tarot_button_.gameObject.SetActive(false);
                }
            }

            // Starts the ping-pong tweens on the manual list arrows from their current positions.
            ArrowAnimation();
		}

        public void UpdateArrow()
        {
            // Re-clamps the page and arrow visibility against max_page_, then restarts the arrow
            // tweens.
            PageChange();
            ArrowAnimation();
        }

        //--------------------------------------------------
        /// <summary>
        /// set panel depth
        /// </summary>
        //--------------------------------------------------
        public override void SetPanelDepth( int depth)
		{
			// The slot panels ignore the given depth and always take the popup depth, so the slot
			// row stays above the other panels.
			base.SetPanelDepth(depth);
			foreach( UIPanel panel in button_panels_)
			{
				panel.depth = (int)DepthBase.POPUP;
			}
		}

        //--------------------------------------------------
        /// <summary>
        /// change display state
        /// </summary>
        //--------------------------------------------------
        public override void Hide( HideStates hide_status)
		{
			// Only the Display state does anything extra. The back button slides in and the cancel
			// button slides out. A tarot battle pushes a button layer and starts the tarot
			// production for battle_. A tarot selection starts it for grimoire_ when set, else for
			// battle_. Any other battle re-centres the current team page and plays the guide's
			// entry animation.
			base.Hide(hide_status);
			if(hide_status == HideStates.Display)
			{
                SetBuckButton(true, 0);
                SetBuckButton(false, 1);

                if (AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle())
                {
                    GameSystem.button_controller.NextLayer();
                    tarot_battle_production_.StartTarotBattleProductionState(battle_);
                }
				else if(AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect())
				{
					if(tarot_battle_production_ != null)
					{
						if(grimoire_ != null)
						{
							tarot_battle_production_.StartTarotBattleProductionState(grimoire_);
						}
						else
						{
							tarot_battle_production_.StartTarotBattleProductionState(battle_);	
						}
					}
				}
				else
				{
                    UpdateMembersButton();
                    jack_move_.StartAnimation(1);
				}
			}
		}

        /// <summary>
        /// Collects the pages before destroying any, so the given indices all refer to the original
        /// order. For example, removing [1, 3] from five pages picks pages 1 and 3 first; removing
        /// page 1 in place would have moved the old page 3 to index 2.
        /// </summary>
        public void RemoveAtScrollPage( List<int> in_index_list )
        {
            List<UnityEngine.Transform> remove_page_list = new List<Transform>();
            for (int i = 0; i < in_index_list.Count; ++i)
            {
                remove_page_list.Add( scroll_list_[in_index_list[i]] );
            }

            for (int i = 0; i < remove_page_list.Count; ++i )
            {
                Destroy( remove_page_list[i].gameObject );
                scroll_list_.Remove( remove_page_list[i] );
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// API process of deck decision
        /// </summary>
        //--------------------------------------------------
        public IEnumerator DeckDecision( int index = 0, bool is_error_view = true, int myself = 0, int self_select = 0 )
        {
            // Only one decision request runs at a time, and none starts while the back animation
            // plays.
            if (is_back) { yield break; }
            if (is_connect) { yield break; }
            // Locks the arrows, the list and the scroll view for the whole request.
            this.setActiveColliders(false);
			// A manual selection clears the arcana-select print flag, on the battle's player
			// command or on the temporary data in the grimoire flow.
			if(self_select == (int)API.DeckDecisionPost.Select.Manual)
			{
				if(battle_ != null)
				{
					battle_.player_command.PrintClearFlag(PlayerCommand.PrintID.ArcanaSelect);
				}
				else
				{
                    AppGameData.temporary.print_arcana_select_ = true;
				}
			}
            is_connect = true;
            // The first-attack value is reset here and set again only from a Major battle
            // response.
            AppGameData.temporary.arcana_battle_container.prior = 0;
            // Locks the selection buttons and pushes a button layer; most result branches below
            // pop it again with BackLayer.
            SelectButtonLock(true); //okボタン選択時
            GameSystem.button_controller.NextLayer();
            
            GameSystem.scene_manager.ActiveLoadingIcon(true);

            API.DeckDecisionAPI              api = new API.DeckDecisionAPI(this);
            API.DeckDecisionPost        post_data = new API.DeckDecisionPost();

            System.Collections.Generic.List<int> arcanas = new List<int>();
            System.Collections.Generic.List<Academy.Arcana.BattleArcanaData> decide_list = new List<BattleArcanaData>();

            // Builds the posted id list with -1 for empty slots and moves the filled entries of
            // select_arcana_list to the front while keeping its length. For example, [A, null, B,
            // null] gives ids [a, -1, b, -1] and the list becomes [A, B, null, null].
            for (int i=0;i< select_arcana_list.Count;i++)
            {
                var id = -1;
                if (select_arcana_list[i] != null)
                {
                    id = select_arcana_list[i].id;
                    decide_list.Add(select_arcana_list[i]);
                }
                arcanas.Add(id);
            }
            var list_counts = select_arcana_list.Count();
            select_arcana_list.Clear();
            select_arcana_list.AddRange(decide_list);
            for (int i = decide_list.Count; i < list_counts; i++)
            {
                select_arcana_list.Add(null);
            }

            // Only real ids are posted; the -1 entries are dropped here.
            post_data.arcanaId = arcanas.Where(ar => ar >= 0).ToList();

			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			// Quest battles also post the stage id and the current count from the quest info.
			if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
			{
				var info = ABC.battle_environment.quest_info;
				post_data.stage_id = info.stage_id;
				post_data.stage_cnt = info.cnt_now;
			}
			// The posted ids are kept as quest members; the grimoire path hands them to
			// StoryManager after success.
			ABC.battle_environment.quest_members = post_data.arcanaId;

            //--- 選択された部隊No ---
            if (0 < index)
            {
                post_data.deck_no = members_info.selection[index - 1].deck_no;
            }

			#region background_data
			{
				// story_id only decides whether the type becomes MajorArcanaStory and is not
				// posted itself. Only values of 100000 or more count. The environment's storyId
				// wins when positive; otherwise the id is looked up from the last selected book
				// data, and any exception from that lookup is logged while story_id stays 0.
				int story_id = 0;
				if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Story)
				{
					if (0 < AppGameData.temporary.arcana_battle_container.battle_environment.storyId)
					{
						if (100000 <= AppGameData.temporary.arcana_battle_container.battle_environment.storyId)
						{
							story_id = AppGameData.temporary.arcana_battle_container.battle_environment.storyId;
						}
					}
					else if (AppGameData.temporary.last_select_book_data_.adv_id != -1)
					{
						TemporaryLastBookData book_data = AppGameData.temporary.last_select_book_data_;
						try
						{
							var chapter_list = GameSystem.user.story_data.chapters_info_;
							var chapter = chapter_list.Find(p => p.chapterDisp == book_data.chapter);
							var episode = chapter.storys.Find(p => p.id == book_data.adv_id);
							if (100000 <= episode.storyId)
							{
								story_id = episode.storyId;
							}
						}
						catch
						{
							Debug.LogError("====> story_id don`t send.");
						}
					}

					if (100000 <= story_id)
					{
						post_data.type = (int)API.DeckDecisionPost.Type.MajorArcanaStory;
					}
				}

                // A friend Major battle overrides whatever type was chosen above.
                if( AppGameData.temporary.battle_friendMajorBattle == 1 )
                {
                    post_data.type = (int)API.DeckDecisionPost.Type.FriendMajorArcana;
                }
			}
            #endregion background_data

            post_data.myself = myself;
            api.SetPostParam(post_data);
            api.timeout_time = api_timeout_time;

            // Waits for the request to finish before reading the result.
            yield return StartCoroutine(api.RequestToPost());

			bool ReConnect = false;
			// While the API asks for a retry, this waits its RequestWaitTime. If any wait
			// happened, the result is dropped: the layer is popped, ResponseCode and is_connect
			// are reset and a fresh DeckDecision starts with error popups on.
			while (api.ReTryFlg)
			{
				yield return new WaitForSeconds(api.RequestWaitTime);
				ReConnect = true;
				Debug.Log("復帰待ち...");
			}
			if (ReConnect)
			{
				GameSystem.button_controller.BackLayer();
				Debug.Log("リトライ...");
				AppGameData.temporary.arcana_battle_container.ResponseCode = -1;
				is_connect = false;
				ReconnectedRetry(index, myself, self_select);
				yield break;
			}

            // The code comes from the response data, then from the error data, and is -1 when
            // neither is present.
            error_code = 0;
            if( api == null )
            {
                error_code = -1;
            }
            else if( api.data != null)
            {
                error_code = api.data.code;
            }
            else if( api.error_data != null)
            {
                error_code = api.error_data.code;
            }
            else
            {
                error_code = -1;
            }

			// For -999 only the loading icon is hidden and the coroutine ends with no popup.
			if (error_code == -999)
			{
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				is_connect = false;
				yield break;
			}

            // For 20134 a popup is shown, and closing it rebuilds the team pages through
            // members_reSelection.
            if ( error_code == 20134 )
            {
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_84");
                string text = table.text;
                GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 300), true, false, text,
                    delegate(int flag) { StartCoroutine(members_reSelection()); }, null );
            }
            else if( error_code == 0 )
            {
                API.DeckDecision data = api.data;
                // Success: the week id from the response is stored first.
                AppGameData.SetWeekId(api.data.weekId);

				// The support arcana is used only in a battle whose response has help data, and
				// not in a Quest battle with is_questSupport set.
				bool is_set = false;
				if (battle_ != null)
				{
					if (api.data.deck.help != null)
					{
						if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
						{
							if (ABC.battle_environment.is_questSupport)
							{
								is_set = false;
							}
							else
							{
								is_set = true;
							}
						}
						else
						{
							is_set = true;
						}
					}
				}

                if (is_set)
                {
                    // The support arcana is built from the suit and rank of its id and its exp,
                    // then its stats are overwritten with the server values and its garments are
                    // equipped.
                    int support_suit = GameSystem.arcana_manager.GetSuit((int)data.deck.help.arcanaId);
                    int rank = GameSystem.arcana_manager.GetRank((int)data.deck.help.arcanaId);
                    BattleArcanaData support_data = GameSystem.arcana_manager.CreateArcanaData(support_suit, rank, (int)data.deck.help.exp); //HPMAXによるHP取得

                    support_data.id = (int)data.deck.help.arcanaId;
                    support_data.dispArcanaId = data.deck.help.dispRank;
                    support_data.hp = (int)data.deck.help.hp;
                    support_data.pow    = (int)data.deck.help.pow;
                    support_data.def    = (int)data.deck.help.def;
                    support_data.beauty = (int)data.deck.help.beauty;
                    support_data.agi    = (int)data.deck.help.speed;
                    support_data.garments = api.data.deck.help.garmentList;
                    support_data = GameSystem.arcana_garment.equip(support_data,support_data.garments);

                    AppGameData.temporary.arcana_battle_container.SetSupportArcana(support_data);
                    // Friend data is stored in the container, marks the environment as supported
                    // and is passed to the battle's support handler.
                    if( data.deck.friendData != null )
                    {
                        Academy.GameData.BattleFriendData friendData = data.deck.friendData;
                        AppGameData.temporary.arcana_battle_container.friend_data = friendData;
                        AppGameData.temporary.arcana_battle_container.battle_environment.is_support = true;
                        battle_.battle_support.SetFriendData(friendData);
                    }
                }

                if (battle_ != null)
				{
					if (is_set)
					{
						battle_.battle_support.SetSupportArcanaData();
					}
				}

				// Major battles turn the response's rv2 block into turn stacks and take them in
				// order: if startArousal is positive, the first stack goes to battle_stack, and
				// the next one or two go to prophecy_turn_stack. For example, with four stacks and
				// an arousal start, stack 1 goes to the battle, stacks 2 and 3 to the prophecy and
				// stack 4 is not used.
				if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
				{
					List<Academy.GameData.BattleTurnStack> battle_stack = new List<Academy.GameData.BattleTurnStack>();
					APIresponseToStack exchange = new APIresponseToStack();
					{
						if (data.rv2 != null)
						{
							if (data.rv2.all_stack != null)
							{
								if (0 < data.rv2.all_stack.Count)
								{
									battle_stack = exchange.ToStack(data.rv2);
								}
							}

							if (0 < data.rv2.startArousal && battle_stack != null && 0 < battle_stack.Count)
							{
								int startArousal = Mathf.Clamp(data.rv2.startArousal, 1, 1);
								AppGameData.temporary.arcana_battle_container.startArousal = startArousal;
								AppGameData.temporary.arcana_battle_container.battle_stack.Add(battle_stack[0]);
								battle_stack.RemoveAt(0);
							}
							else
							{
								AppGameData.temporary.arcana_battle_container.startArousal = (int)ArcanaDefine.ArousalFlag.No_Start;
							}

							if (0 < data.rv2.preemptiveAttack)
							{
								// The first-attack value is clamped into the range from
								// TargetType.none to TargetType.enemy.
								int prior = UnityEngine.Mathf.Clamp(data.rv2.preemptiveAttack, (int)TargetType.none, (int)TargetType.enemy);
								AppGameData.temporary.arcana_battle_container.prior = prior;
							}
							else
							{
								AppGameData.temporary.arcana_battle_container.prior = 0;
							}

							if (battle_stack != null)
							{
								if (0 < battle_stack.Count)
								{
									AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Clear();
									AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
									battle_stack.RemoveAt(0);

									if (battle_stack != null)
									{
										if (0 < battle_stack.Count)
										{
											AppGameData.temporary.arcana_battle_container.prophecy_turn_stack.Add(battle_stack[0]);
											battle_stack.RemoveAt(0);
										}
									}
								}
							}

							// The Major player count is only ever raised, never lowered, by the
							// response.
							if (AppGameData.temporary.arcana_battle_container.battle_environment.bigArcanaPlayerCount < data.rv2.battlePlayerCount)
							{
								AppGameData.temporary.arcana_battle_container.battle_environment.bigArcanaPlayerCount = data.rv2.battlePlayerCount;
							}
						}
					}

					// Waits for the Major movie to end before going on.
					yield return StartCoroutine(bigArcana_preloadMovie());
				}

				// Refreshes only the user arcana stats and rest timers; the team pages and the
				// guide are left as they are.
				yield return StartCoroutine(UpdateUserArcanaData(false));

				// Spins one frame at a time until the refresh reports code 0 and loading has
				// cleared.
				while (error_code != 0 || is_card_loading_)
                {
                    yield return 0;
                }

                // Each filled slot is replaced by the newly refreshed data kept by arcana_manager
                // under that arcana's suit.
                for (int i = 0; i < select_arcana_list.Count; ++i)
                {
					if(select_arcana_list[i] != null)
					{
						select_arcana_list[i] = GameSystem.arcana_manager.arcana_data[select_arcana_list[i].suit];
					}
                }

                // Ends the selection with flag 0, the same flag the auto buttons send, which hands
                // select_arcana_list to push_select_end.
                this.SelectEnd(0);
				if(battle_ != null)
				{
					battle_.chara_popup.Hide(HideStates.Hide);
				}
				else
				{
					grimoire_.chara_popup.Hide(HideStates.Hide);
                }
				GameSystem.button_controller.BackLayer();	//SelectOK押下時　通信中制御

                // 大アルカナキャラを出現させてきたら、出現維持時間は、ここで決まる。
                if( ABC.battle_environment.battle_type == (int)BattleType.Major )
				{
					// The Major appearance window comes from this response; in a battle it also
					// starts the countdown.
					ABC.BigArcanaCurrentTime = api.data.currentTime;
					ABC.BigArcanaEndTime = api.data.appearTimeEndUNIXTime;

                    if( battle_ != null )
					{
						battle_.major_countdown_init( api.data.currentTime, api.data.appearTimeEndUNIXTime );
					}
				}

                is_push = false;
                is_connect = false;
                
				// Only Normal mode hides the loading icon here.
				if(ABC.battle_environment.battle_mode == (int)BattleMode.Normal)
				{
					GameSystem.scene_manager.ActiveLoadingIcon(false);
				}

                // In the grimoire flow a black fade and the go effect play for 1.3 s, then the
                // quest members and the story position from the last book data are stored and the
                // ArcanaBattle scene is loaded.
                if (grimoire_ != null)
                {
                    ///
                    /// アルカナを選択してクエストに進むフェード
                    ///
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 200, 0, 0.7f, 10);
                    grimoire_.CreateGotoEff();
                    yield return new WaitForSeconds(1.3f);
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                    Academy.Story.StoryManager.quest_members = ABC.battle_environment.quest_members;
                    TemporaryLastBookData book_data = AppGameData.temporary.last_select_book_data_;
                    Academy.Story.StoryManager.SetStoryNumber(book_data.chapter, book_data.adv_id);
                    GameSystem.scene_manager.NextScene((int)Academy.Common.SceneName.ArcanaBattle, true, true, null);
                }
            }
			else if (error_code == 30022 || error_code == 30024
				|| error_code == 30034 || error_code == 30037)
			{
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();	//SelectOK押下時　通信中制御

				GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_57");
				string text = table.text;
				GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 400), true, false,
				text, new ButtonTemplate.DelegateFlag(PushMajorAvoid), null, null, true, 100);
				is_connect = false;

			}
            else if (error_code == 20112 || error_code == 20113)
            {
                GameSystem.button_controller.BackLayer();	//SelectOK押下時　通信中制御
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                API.ErrorCodeList.ErrorCodePopup(error_code, 100);
                is_connect = false;
            }
			else if (error_code == 60001)
			{
				GameSystem.button_controller.BackLayer();
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				is_push = false;
				is_connect = false;
				// タイムスタンプが一致しない場合、
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				yield return new WaitForSeconds(2f);
				yield return StartCoroutine(DeckDecision(index, is_error_view, myself, self_select));
				yield break;
			}
			else if (ABC.battle_environment.battle_type  == (int)BattleType.Major && battle_.isBattleEndErrorCode(error_code)) // 大アルカナのバトルは敗戦であっても画面遷移は行なう。
			{
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				GameSystem.button_controller.BackLayer();   //SelectOK押下時　通信中制御

				GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_57");
				string text = table.text;
				GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 400), true, false,
				text, new ButtonTemplate.DelegateFlag(PushMajorAvoid), null, null, true, 100);
				is_connect = false;
			}
			else
            {
                // Any other code shows an error popup. With is_error_view its button starts a new
                // request through ReconnectedRetry. Otherwise this coroutine waits for the popup
                // to close, pauses 0.5 s and runs the request again with the same arguments.
                GameSystem.button_controller.BackLayer();	//SelectOK押下時　通信中制御
                GameSystem.scene_manager.ActiveLoadingIcon(false);

				if(is_error_view)
				{
					API.ErrorCodeList.ErrorCodePopup(error_code, 100,
                    delegate(int flag) {
                        is_push = false;
                        is_connect = false;
                        ReconnectedRetry(index, myself, self_select); }
					);
				}
				else
				{
					bool end_flag = false;
	                API.ErrorCodeList.ErrorCodePopup(error_code, 100,
	                    delegate(int in_flag) {
	                        is_push = false;
	                        is_connect = false;
							end_flag = true;
						}
					);
					do
					{
						yield return 0;
					}
					while(!end_flag);
					end_flag = false;
					GameSystem.scene_manager.ActiveLoadingIcon(true);
	                yield return new WaitForSeconds(0.5f);
	                yield return StartCoroutine(DeckDecision(index, is_error_view, myself, self_select ));
				}
			}
        }

        public void setActiveColliders( bool active )
        {
            // Turning off removes the arrow handlers so page arrows do nothing; turning on wires
            // them again. The list lock and the scroll view take the same value.
            if (!active)
            {
                manual_select_.arrow_left.DelegateClear();
                manual_select_.arrow_right.DelegateClear();
            }
            else
            {
                manual_select_.arrow_left.SetDelegate(OnClickLeftArrow);
                manual_select_.arrow_right.SetDelegate(OnClickRightArrow);
            }
            arcana_list_.lockAll( active );
            scroll_view_.enabled = active;
        }

        private IEnumerator bigArcana_preloadMovie()
        {
            // ウェイティングは動画の再生終了を意味する
            int cnt = 0;
            // Waits until the movie player reports PlayEnd, giving up after 3600 frames (about a
            // minute at 60 fps), then stops it and resets its speed to 1.
            while (battle_.movie_player_effect.status != CriManaPlayer.Status.PlayEnd)
            {
                cnt++;
                if (3600 <= cnt)
                {
                    break; // 強制終了
                }
                yield return new WaitForEndOfFrame();
            }
            battle_.movie_player_effect.Stop();
            battle_.movie_player_effect.SetSpeed(1f);
        }

        private bool APIretry(API.DeckDecisionAPI _api,API.DeckDecisionPost post_data,string EndPointAPI)
        {
            bool retry = true;
            retryapi = new API.DeckDecisionResumeAPI(GameSystem.instance);
            retryapi.SetPostParam(post_data);
            retryapi.RequestToPost();
            if(retryapi != null && retryapi.data != null && retryapi.data.apiName != null && retryapi.data.apiName.Equals(EndPointAPI))
            {
                retry = false;
            }

            return retry;
        }

        private void ReconnectedRetry(int index, int myself,int self_select)
        {
            // Retries always run with error popups on.
            StartCoroutine(DeckDecision(index, true, myself, self_select));
        }

        public void PushMajorAvoid(int flag)
        {
            // Clears the friend Major flag. When a handler is set it runs and a layer is pushed;
            // in the grimoire flow the selection buttons are unlocked and a layer is popped.
            AppGameData.temporary.battle_friendMajorBattle = 0;
            if ( push_major_avoid != null )
            {
                push_major_avoid();
                GameSystem.button_controller.NextLayer();	//BackLayer連続コール防止の為
            }

            if( grimoire_ != null )
            {
                SelectButtonLock(false); //okボタン選択時
                GameSystem.button_controller.BackLayer();
            }
        }

        private API.DeckDecisionResumeAPI retryapi;

        //--------------------------------------------------
        /// <summary>
        /// API process of Rest and Recover for the first time 
        /// </summary>
        //--------------------------------------------------
        private bool members_rest_wait_flag;
        /// <summary>
        /// Handshake with checkRinsen_resting, which sets members_rest_wait_flag before each
        /// RestRecover and waits for it to clear; every result branch of RestRecover clears it and
        /// leaves the code in members_rest_code.
        /// </summary>
        private int  members_rest_code;

        public IEnumerator RestRecover( int rest_arcana_id )
        {
            // Pushes a layer and shows the loading icon; both are undone as soon as the result
            // code is known.
            GameSystem.scene_manager.ActiveLoadingIcon(true);
            GameSystem.button_controller.NextLayer();
			API.ArcanaRestRecoverAPI rest_api = new API.ArcanaRestRecoverAPI( this );
			API.RestRecoverPost post_data = new API.RestRecoverPost( );

                post_data.arcanaId = rest_arcana_id;
                rest_api.SetPostParam( post_data );
                yield return StartCoroutine( rest_api.RequestToPost( ) );

                // Result code taken from response data, then error data, otherwise -1.
                error_code = 0;
                if( rest_api == null )
                {
                    error_code = -1;
                }
                else if( rest_api.data != null)
                {
                    error_code = rest_api.data.code;
                }
                else if( rest_api.error_data != null)
                {
                    error_code = rest_api.error_data.code;
                }
                else
                {
                    error_code = -1;
                }
                GameSystem.button_controller.BackLayer();
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                members_rest_code = error_code;

                // On success the server's final stats are applied and 30 amethyst is taken off
                // locally, the same 30 per arcana that getRinsenRecoveryAmethyst charges.
                if( error_code == 0 )
                {
                    members_rest_wait_flag = false;
                    GameSystem.arcana_manager.RestRecover( post_data.arcanaId );
                    GameSystem.arcana_manager.SetUserArcanaParameter(post_data.arcanaId,(int)rest_api.data.arcanaRest.hp, (int)rest_api.data.arcanaRest.pow, (int)rest_api.data.arcanaRest.def, (int)rest_api.data.arcanaRest.beauty, (int)rest_api.data.arcanaRest.speed,0);//--- 最終パラメータ ---
                    GameSystem.arcana_manager.RestRecover(post_data.arcanaId);//--- ベースとなるパラメータに回復値データを入れ込む。最終パラメータに反映 ---
                    GameSystem.user.item_data.amethyst -= 30;
                }
                else if( error_code == 30020 ) // 回復期間外判定エラーコード：期間外のリクエスト上がってきたら回復処理を呼んであげる
			   {
                    members_rest_wait_flag = false;
                    GameSystem.arcana_manager.RestRecover( post_data.arcanaId );
                }
                else if( error_code == 20006 ) // 宝石が足りません。
                {
                    members_rest_wait_flag = false;
                    GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_36");
                    string text = table.text;
                    GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 300), true, true, text,
                        BuyAmethystInButton, BuyAmethystInButton );
                }
                else
                {
                    members_rest_wait_flag = false;
                    API.ErrorCodeList.ErrorCodePopup(error_code, 100);
                }
        }

        void BuyAmethystInButton( int flag )
        {
            // Waits 0.1 s through Invoke, which finds BuyAmethystIn by its name as a string, so
            // renaming that method stops this call.
            if( flag == 1 ){ Invoke("BuyAmethystIn",0.1f ); }
        }
        
        private void BuyAmethystIn()
        {
            // Pushes a layer that BuyAmethystEndPush pops, opens the pooled purchase menu under
            // this object and routes store results to BuyError.
            GameSystem.button_controller.NextLayer();
            Transform buy_obj = GameSystem.scene_controller.PoolObjectCreate( buy_amethyst_prefab_ );
            buy_obj.transform.parent = transform;
            buy_obj.position = Vector3.zero;
            buy_obj.localScale = Vector3.one;

            amethyst_buy_ = buy_obj.GetComponent<AmethystBuyMenuPop>();
			amethyst_buy_.AmethystMenuActive(1000, BuyAmethystEndPush, 4);
            GameSystem.store_manager.end_product_ = BuyError;
        }

        
        void BuyError(string error)
        {
            // The store callback is cleared on every result; only a non-empty error text shows a
            // popup, and closing it shuts the menu through BuyErrorEnd.
            GameSystem.store_manager.end_product_ = null;

            if(!string.IsNullOrEmpty(error))
            {
                API.ErrorCodeList.ErrorCodePopup(-1, 100,BuyErrorEnd);
            }
        }

        void BuyErrorEnd(int flag)
        {
            StartCoroutine(WaitBuyErrorEnd());
        }

        IEnumerator WaitBuyErrorEnd()
        {
            // Waits one frame before closing the purchase menu and clearing amethyst_buy_.
            yield return true;
            BuyAmethystEndPush(0);
            GameSystem.scene_controller.PoolDespown( amethyst_buy_.transform);
            amethyst_buy_ = null;
        }

        private void BuyAmethystEndPush( int flag )
        {
            // Pops the layer pushed in BuyAmethystIn and returns the menu to the pool.
            GameSystem.button_controller.BackLayer();
            GameSystem.scene_controller.PoolDespown( amethyst_buy_.transform);
        }

        public override void AllDelegateClear()
        {
            // Also clears the end and back handlers set on this component.
            base.AllDelegateClear();
            push_select_end = null;
            push_select_back = null;
        }

        IEnumerator LoadTexture()
        {
            // Stops any texture load still running so only this one writes into the guide texture.
            if (loading_ != null)
            {
                StopCoroutine(loading_);
                loading_ = null;
            }
            // The guide is placed at x 930 and, when it has a move curve, that curve runs from x
            // 930 to x 127 at the same height.
            loading_ = jack_binder_.LoadTexture(TextureList.GetFileName( "TEACHER_JACKMAN"), delegate (SetBinderTexture p) {
                p.Apply();
                p.ui_tex.MakePixelPerfect();
                p.transform.localScale = Vector3.one;
                p.transform.localPosition = new Vector3(930,-40,0);

                var move_curve = p.GetComponent<MoveCurveAnimation>();
                if (move_curve != null)
                {
                    move_curve.SetPoint(0, new Vector3(930, -40, 0 ));
                    move_curve.SetPoint(1, new Vector3(127, -40, 0));
                }
            });

            yield return StartCoroutine(loading_);
            loading_ = null;
        }

        public void SetJackText(string str)
        {
            jack_label_.text = str;
        }

        //--------------------------------------------------
        /// <summary>
        /// selector selected card
        /// </summary>
        /// <param name="button"></param>
        /// <returns> bool : is already selected</returns>
        //--------------------------------------------------
        public bool Select(ArcanaBattleSelectButton button)
        {
            // Works as a toggle. A button already in a slot frees that slot. Otherwise it goes
            // into the first empty slot and the method returns true. For example, with slots [X,
            // null, null, null], tapping Y fills slot 1 and returns true, and tapping X again
            // empties slot 0 and returns false. With every slot full nothing changes and it
            // returns false.
            bool not_selected_remaining_flag = false;  //未選択ボタンの有無　true:いる　false:いない

            if (select_button_list_.Exists(x => x == button))
            {
                int index = select_button_list_.IndexOf(button);
                select_button_list_[index] = null;
                select_arcana_list_[index].SetData(null, false, false);
            }
            else if (select_button_list_.Exists(x => x == null))
            {
                bool already_selected = false;
                for (int i = 0; i < select_button_list_.Count; ++i)
                {
                    if (select_button_list_[i] == null)
                    {
                        already_selected = isSelected(button.arcana_data);
                        if (already_selected) { break; }
                        select_button_list_[i] = button;
                        select_arcana_list_[i].SetData(button.arcana_data, false, false);
                        select_arcana_list_[i].CheckPickupEffect(pickup_suits);
                        break;
                    }
                }

                if (!already_selected)
                {
                    not_selected_remaining_flag = true;
                }
            }
            // OK and reset are refreshed only while the screen is not hidden; the week effects are
            // refreshed in every case.
            if(hide_status_ != HideStates.Hide)
            {
                HideOkButton();
            }
            
            WarMembersWeekEffectUpdate();
            ArcanaWeekEffectUpdate();

            return not_selected_remaining_flag;
        }

        //--------------------------------------------------
        /// <summary>
        /// get a state of selection
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        //--------------------------------------------------
        public bool isSelected(BattleArcanaData data)
        {
            if (data == null) { return false; }
            bool already_selected = false;
            return already_selected;
        }


        //--------------------------------------------------
        /// <summary>
        /// get the state to cancel selection
        /// </summary>
        /// <param name="data"></param>
        //--------------------------------------------------
        public void isCancelSelect(BattleArcanaData data)
        {
            if (data == null) { return; }
        }


        #region sort

        //--------------------------------------------------
        /// <summary>
        /// select card is a swipe 
        /// </summary>
        /// <param name="index"></param>
        //--------------------------------------------------
        public void SwipeCard(int index)
        {
            // Raises the dragged slot's panel one step so it draws above the others; Sort lowers
            // it again.
            button_panels_[index].depth += 1;   //選択中
        }

        //--------------------------------------------------
        /// <summary>
        /// selector swipe up
        /// </summary>
        /// <param name="index"></param>
        //--------------------------------------------------
		public void Sort(int index)
        {
            // Handles a slot that was dropped. It is emptied when dropped above y 120. Otherwise
            // it trades places with the nearest other slot by x if that one is closer than 80. For
            // example, dropped at x 95 with others at 0, 150 and 300, the distances are 95, 55 and
            // 205, so it swaps with the slot at 150.
            select_grid_.enabled = true;
            button_panels_[index].depth -= 1;
            ArcanaBattleSelectButton now_button = select_arcana_list_[index];
            Vector3 p = now_button.local_pos;

            if (p.y > 120.0f)
            {
                now_button.SetData(null, false, false);
                select_button_list_[index].SerectRemove();
                select_button_list_[index] = null;
                HideOkButton();
            }
            else
            {
                List<ArcanaBattleSelectButton> button_list = select_arcana_list_.Where(a => a.index != index).ToList();
                // Orders the other slots by horizontal distance from the drop point; the
                // difference is truncated to int, so distances less than 1 apart compare equal.
                button_list.Sort(delegate(ArcanaBattleSelectButton a, ArcanaBattleSelectButton b) {
                    double x = Math.Abs(p.x - a.local_pos.x);
                    double y = Math.Abs(p.x - b.local_pos.x);
                    return (int)(x - y);
                });
                ArcanaBattleSelectButton fit = button_list.First();

                if (Math.Abs(p.x - fit.local_pos.x) < 80.0f)    //横位置が近いカードのinnder_indexと入れ替わる
                {
                    // The dragged slot's data and list button are kept before the swap. If the
                    // target slot was empty, the dragged slot simply becomes empty.
                    BattleArcanaData work_data = now_button.arcana_data;
                    ArcanaBattleSelectButton work_button = select_button_list_[index];
                    if (fit.arcana_data == null)
                    {
                        now_button.SetData(null, false, false);
                        select_button_list_[index] = null;
                    }
                    else
                    {
                        now_button.SetData(fit.arcana_data, false, false);
                        now_button.CheckPickupEffect(pickup_suits);
                        select_button_list_[index] = select_button_list_[fit.index];
                    }

                    // The target slot takes the dragged data, so both lists stay in step at both
                    // indices.
                    fit.SetData(work_data, false, false);
                    fit.CheckPickupEffect(pickup_suits);
                    select_button_list_[fit.index] = work_button;
                }
            }
            WarMembersWeekEffectUpdate();
            ArcanaWeekEffectUpdate();
        }
        #endregion

        //--------------------------------------------------
        /// <summary>
        /// generation of ArcanaDetile
        /// </summary>
        //--------------------------------------------------
        public void CreateArcanaDetail(Academy.Arcana.ArcanaData data, Action end = null)
        {
            // Only one detail view can be open. The list is locked while it is shown, and
            // CloseArcanaDetail unlocks it.
            if (detail_count_ <= 0)
            {
                ++detail_count_;
                setActiveColliders(false);
                Transform detail = GameSystem.scene_controller.PoolObjectCreate(arcana_detail_prefab_);
                detail.parent = GameSystem.ui_root;
                detail.localScale = Vector3.one;
                detail.localPosition = Vector3.zero;
                arcana_detail_ = detail.GetComponent<ArcanaBook.ArcanaDetileView>();
                arcana_detail_.ArcanaDetileViewActve(data, CloseArcanaDetail, 100, 16, end, 17);
                scroll_view_.Press(false);
            }
        }

        private void CloseArcanaDetail(int flag)
        {
            // Closes and pools the view, then unlocks the arrows, list and scroll view.
            arcana_detail_.Exit();
            GameSystem.scene_controller.PoolDespown(arcana_detail_.transform);
            --detail_count_;
            setActiveColliders(true);
        }

        private void DestoryArcanaDetail()
        {
            Destroy(arcana_detail_.gameObject);
            arcana_detail_ = null;
        }


        //--------------------------------------------------
        /// <summary>
        /// Decision an arcana
        /// </summary>
        //--------------------------------------------------
        private void Decision()
        {
            // Ignores repeat presses while a decision is under way.
            if (is_push) { return; }

            is_push = true;
            SelectButtonLock(true); //okボタン選択時

            // Builds the list from the slot buttons in slot order, using the current manager data
            // for each button's chara_id and null for empty slots.
            List<BattleArcanaData> arcana = new List<BattleArcanaData>();
            foreach (ArcanaBattleSelectButton _button in select_button_list_)
            {
                Academy.Arcana.BattleArcanaData data = null;
                if (_button != null)
                {
                    data = GameSystem.arcana_manager.arcana_data[_button.chara_id];
                }
                arcana.Add(data);
            }

            this.select_arcana_list = arcana;
            // With an empty slot a confirmation popup appears, whose yes and no run PushDecision
            // or PushCancel; the jackman enemy uses a different text. Both branches push a layer
            // that PushDecision or PushCancel pops.
            if (arcana.Exists(a => a == null))
            {
                is_push = false;

                GameSystem.button_controller.NextLayer();	//SelectOK押下時　通信中制御
                setActiveColliders( false );

                if(battle_ != null)
                {
                    int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                    GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_49");
                    string text = table.text;
                    if( GameSystem.arcana_manager.IsJackmanBattle( enemy_id ) )
                    {
                        GameTextBank.TextTable table_2 = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_TEXT_49_VISCONTI" );
                        text = table_2.text;
                    }
                    battle_.chara_popup.SetData(
                        text, true,
                        PushDecision, PushCancel, PushDecision, true, true, false, false);
                    battle_.chara_popup.Hide(HideStates.Display);
                }
				else
				{
					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Story", "BATTLE_TEXT_49");
					string text = table.text;
					grimoire_.chara_popup.SetData(
                        text, true,
                        PushDecision, PushCancel, PushDecision, true, true, false, false);
					grimoire_.chara_popup.Hide(HideStates.Display);
				}
            }
            else
            {
                GameSystem.button_controller.NextLayer();	//暗転がSelect押下時　通信中制御

                PushDecision();
            }
        }

        private void PushDecision()
        {
            // Pops the layer pushed in Decision before the recovery check starts.
            GameSystem.button_controller.BackLayer();	//SelectOK押下時　通信中制御解放


            if(battle_ != null)
			{
				battle_.player_command.PrintClearFlag(PlayerCommand.PrintID.ArcanaSelect);
			}
			else
			{
				grimoire_.chara_popup.Hide(HideStates.Hide);
				AppGameData.temporary.print_arcana_select_ = true;
			}

			// Ids follow slot order with -1 for empty slots, so they line up index by index with
			// select_button_list_, which is passed as the matching button list.
			List<int> ids = new List<int>();
			for (int i = 0; i < select_arcana_list.Count; ++i)
			{
				if (select_arcana_list[i] != null)
				{
					ids.Add(select_arcana_list[i].id);
				}
				else
				{
					ids.Add(-1);
				}
			}

			StartCoroutine(checkRinsenAndGo(ids, select_button_list_, 0, (int)API.DeckDecisionPost.Representative.MySelf, (int)API.DeckDecisionPost.Select.Auto, 0));
		}

		// キャンセルを押した時の処理
        private void PushCancel()
        {
            // Unlocks the list and buttons, hides the popup and pops the layer pushed in Decision.
            setActiveColliders( true );
            SelectButtonLock(false); //okボタン選択時
			if(battle_ != null)
			{
				battle_.chara_popup.Hide(HideStates.Hide);
			}
			else
			{
				grimoire_.chara_popup.Hide(HideStates.Hide);
			}
            GameSystem.button_controller.BackLayer();	//キャンセル時　通信中制御解放
        }

		// バトル出場アルカナを決定した際の処理
        private void SelectEnd(int flag)
        {
			// The OK flag goes to Decision, which starts the server flow. Any other flag releases
			// all buttons, locks the list and passes select_arcana_list to push_select_end.
			if (flag == (int)SelectEndFlag.SelectOk)
            {
                Decision();
            }
            else 
            {
                GameSystem.button_controller.OutButtonFlagAll();
                setActiveColliders(false);
                List<BattleArcanaData> nulls = select_arcana_list.Where(a => a == null).ToList();
                for (int i = 0; i < nulls.Count; ++i)
                {
                    nulls[i] = new BattleArcanaData();
                }

                if (push_select_end != null)
                {
                    push_select_end(select_arcana_list);
                }

			}
        }

        //--------------------------------------------------
        /// <summary>
        /// SetBuckButton
        /// </summary>
        /// <param name="active"></param>
        /// <param name="type"></param>
        //--------------------------------------------------
        private enum ButtonType
        {
            /// <summary>
            /// BACK and CANCEL match the type values 0 and 1 that SetBuckButton switches on.
            /// </summary>
            BACK = 0,		// 戻る
            CANCEL = 1,		// キャンセル
        }

        public void SetBuckButton(bool active, int type)
        {
            // Types 0 and 1 slide the back or the cancel button. When active, the Android back key
            // is pointed at that button's OnClick, the x is set to -200 and curve 0 plays. When
            // inactive, the x is set to 0 and curve 1 plays. Type 2 clears the back key target;
            // other values do nothing.
            switch (type)
            {
                case 0:
                    {
                        if (active)
                        {
                            android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
                        }

                        Vector3 work = back_curve_00_.transform.localPosition;
                        work.x = active ? -200.0f : 0.0f;
                        back_curve_00_.transform.localPosition = work;
                        back_curve_00_.StartAnimation(active ? 0 : 1);
                        break;
                    }

                case 1:
                    {
                        if (active)
                        {
                            android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
                        }

                        Vector3 work = back_curve_01_.transform.localPosition;
                        work.x = active ? -200.0f : 0.0f;
                        back_curve_01_.transform.localPosition = work;
                        back_curve_01_.StartAnimation(active ? 0 : 1);
                        break;
                    }

                case 2:
                    {
                        android_back_key_.SetSendMessageObject(null, "OnClick");
                        break;
                    }
            }
        }

        private void CancelSelect( int flag )
        {
            // Returns from the list to the slot row: back shown, cancel hidden, the list's action
            // buttons and backdrop hidden, and the list and page anchor turned off.
            SetBuckButton(true, (int)ButtonType.BACK);
            SetBuckButton(false, (int)ButtonType.CANCEL);

			ok_button_.ui_sprite.enabled = false;
			if( reset_button_ != null){ reset_button_.ui_sprite.enabled = false; }
            cancel_button_.ui_sprite.enabled = false;
            if (info_button_ != null) { info_button_.ui_sprite.enabled = false; }

            arcana_list_back_.enabled = false;

            select_list_parent_.SetActive(false);
            select_parent_.SetActive(true);

            arcana_list_.gameObject.SetActive(false);
            pageancher_script_.gameObject.SetActive(false);
		}

        private void InfoStart(int flag)
        {
            // Pushes a layer and darkens the background, stops the list scroll and the week
            // effects, and opens the recommend overlay; its callback undoes each of these steps in
            // turn.
            GameSystem.button_controller.NextLayer();
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 30, 0.7f, 0);
            arcana_list_.SetActiveScroll(false);
            weekeffect_update = false;
            recommendarcanalist_script_.gameObject.SetActive(true);
            StartCoroutine(recommendarcanalist_script_.start(pickup_suits,
                delegate()
                {
                    recommendarcanalist_script_.gameObject.SetActive(false);
                    weekeffect_update = true;
                    arcana_list_.SetActiveScroll(true);
                    GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                    GameSystem.button_controller.BackLayer();
                }
            ));
        }

        private void SelectOpen(int flag)
        {
            // Does nothing while card data loads or the back animation plays.
            if (is_card_loading) { return; }
            if (is_back) { return; }
            SetBuckButton(false, (int)ButtonType.BACK);
            SetBuckButton(true, (int)ButtonType.CANCEL);

            cancel_button_.ui_sprite.enabled = true;

            // In Major battles the info button is shown only if IsArcanaBookViewMajorArcana is
            // true for the enemy id.
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
            {
                int major_arcana_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                if (GameSystem.arcana_manager.IsArcanaBookViewMajorArcana(major_arcana_id) && info_button_ != null)
                {
                    info_button_.ui_sprite.enabled = true;
                }
            }
            select_list_parent_.SetActive(true);
            arcana_list_back_.enabled = true;
            
            select_parent_.SetActive(false);

            pageancher_script_.gameObject.SetActive(true);

            // The first opening builds the list and replays the user's earlier choice by calling
            // Select on each matching list button. Later openings show the existing list and
            // refresh OK; they stop early if the screen is hidden.
            if (!create_list_)
            {
                create_list_ = true;
                arcana_list_.SetArcanaList(pickup_suits, this);

                if (userselect != null)
                {
                    for (int i = 0; i < userselect.Count; ++i)
                    {
                        BattleArcana data = userselect[i];
                        var battle_id = GameSystem.arcana_manager.GetArcanaData((int)(data.arcanaId)).suit;
                        ArcanaBattleSelectButton button = null;
                        button = arcana_list_.getButton(battle_id);

                        if (button != null)
                        {
                            button.Select();
                        }
                    }
                }
            }
            else
            {
                if (hide_status_ == HideStates.Hide) { return; }
                HideOkButton();
                arcana_list_.gameObject.SetActive(true);
            }
        }

        #region poption

        private void TarotOpen(int flag)
        {
            // Locks the buttons and scroll view and pushes a layer before asking whether to use
            // tarot selection.
            SelectButtonLock(true);
            GameSystem.button_controller.NextLayer();
            scroll_view_.enabled = false;

			if (battle_ != null)
			{
				GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TAROTSELECT");
				string text = table.text;
				battle_.chara_popup.SetData( text, true,
				TarotOpen_ok, TarotOpen_no, TarotOpen_ok, true, true, false, false);
				battle_.chara_popup.Hide(HideStates.Display);
			}
			else
			{
				string text = GameTextBank.GameTextList.GetTable("Story", "BATTLE_TAROTSELECT").text;
				grimoire_.chara_popup.SetData( text, true,
				TarotOpen_ok, TarotOpen_no, TarotOpen_ok, true, true, false, false);
				grimoire_.chara_popup.Hide(HideStates.Display);
			}
        }

        private void TarotOpen_ok()
        {
		    // Hides the popup, pops the layer, locks the list and starts tarot selection on
		    // whichever controller is set.
		    SelectButtonLock(true);
		    if(battle_ != null)
			{
				battle_.chara_popup.Hide(HideStates.Hide);
			}
			else
			{
				grimoire_.chara_popup.Hide(HideStates.Hide);
			}

			GameSystem.button_controller.BackLayer();
            setActiveColliders(false);
            if (battle_ != null)
            {
                battle_.TarotSelect();
            }
			if(grimoire_ != null)
			{
				grimoire_.TarotSelect();
			}
        }

        private void TarotOpen_no()
        {
		    // Hides the popup, pops the layer and unlocks the arrows, list and scroll view.
		    SelectButtonLock(true);
		    if(battle_ != null)
			{
				battle_.chara_popup.Hide(HideStates.Hide);
			}
			else
			{
				grimoire_.chara_popup.Hide(HideStates.Hide);
			}
            GameSystem.button_controller.BackLayer();
            setActiveColliders(true);
        }

        public IEnumerator getTarotMember()
        {
			// Requests the tarot deck. The result is stored as tarot_members, which
			// UpdateUserArcanaData later uses in place of the best deck.
			API.DeckTarotAPI api = new API.DeckTarotAPI(this);
			API.DeckTarotPost post = new API.DeckTarotPost();
            error_code = -1;

			GameSystem.button_controller.NextLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			// The type follows the battle type, and story battles add a story id using the same
			// 100000 threshold and lookup as DeckDecision.
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			if (ABC.battle_environment.battle_type == (int)BattleType.Major)
			{
				post.type = (int)API.DeckDecisionPost.Type.MajorArcanaBigArcana;
			}
			else if (ABC.battle_environment.battle_type == (int)BattleType.Story)
			{
				post.type = (int)API.DeckDecisionPost.Type.MajorArcanaStory;
				if (0 < ABC.battle_environment.storyId)
				{
					if (100000 <= ABC.battle_environment.storyId)
					{
						post.story_id = ABC.battle_environment.storyId;
					}
				}
				else if (AppGameData.temporary.last_select_book_data_.adv_id != -1)
				{
					TemporaryLastBookData book_data = AppGameData.temporary.last_select_book_data_;
					try
					{
						var chapter_list = GameSystem.user.story_data.chapters_info_;
						var chapter = chapter_list.Find(p => p.chapterDisp == book_data.chapter);
						var episode = chapter.storys.Find(p => p.id == book_data.adv_id);
						if (100000 <= episode.storyId)
						{
							post.story_id = episode.storyId;
						}
					}
					catch
					{
						Debug.LogError("====> story_id don`t send.");
					}
				}
			}
            api.SetPostParam(post);
            api.timeout_time = api_timeout_time;

            yield return StartCoroutine(api.RequestToPost());

            if (api == null)
            {
                error_code = -1;
            }
            else if (api.data != null)
            {
                error_code = api.data.code;
            }
            else if (api.error_data != null)
            {
                error_code = api.error_data.code;
            }
            else
            {
                error_code = -1;
            }

            GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.ActiveLoadingIcon(false);

            if (error_code == 0)
            {
                API.DeckTarotRecv data = api.data;
				AppGameData.temporary.arcana_battle_container.battle_environment.tarot_members = data.deck;
            }
            else
            {
				// For 60001 the request runs again after 2 s. Any other failure shows a popup
				// whose retry starts this coroutine again.
				if(error_code == 60001)
				{
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					// タイムスタンプが一致しない場合、
					yield return new WaitForSeconds(2f);
					StartCoroutine(getTarotMember());
					yield break;
				}

                ButtonTemplate.DelegateFlag retry = delegate(int flag) {
                    StartCoroutine(getTarotMember());
                };

                API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, retry);
            }
        }
        #endregion poption

        #region select arcana list

        private void OnCenterObject(GameObject center_obj)
        {
            // Finds the centred page. Page 0 gets one title sprite and every other page gets the
            // other; the page index, the arrows and the page anchor then follow.
            for (int i = 0; i < scroll_list_.Count; ++i)
            {
                if (scroll_list_[i].gameObject == center_obj)
                {
                    if (i == 0)
                        manual_select_.title.spriteName = "diversion_arcanalist_titele_00";
					else
                        manual_select_.title.spriteName = "diversion_arcanalist_titele_01";
                    manual_select_.title.MakePixelPerfect();
                    manual_select_.page = i;
					PageChange();

					if(pageancher_script_ != null)
					{
						pageancher_script_.active(i);	
					}
                    break;
                }
            }
        }

        private void OnClickLeftArrow(int flag)
        {
            // The page is stepped before PageChange clamps it, so CenterOn never gets an index
            // outside 0 to max_page_. For example, with max_page_ 3 and page 0, a left press gives
            // -1, which is clamped back to 0.
            --manual_select_.page;
			PageChange();
			center_on_child_.CenterOn(scroll_list_[manual_select_.page]);
        }

        private void OnClickRightArrow(int flag)
        {
            ++manual_select_.page;
			PageChange();
			center_on_child_.CenterOn(scroll_list_[manual_select_.page]);
        }

        private void PageChange()
        {
            // With max_page_ 0 both arrows hide. At or below 0 only the right arrow shows, at or
            // above max_page_ only the left one shows, and in between both show. For example, with
            // max_page_ 3 a page of 5 is set to 3 and only the left arrow stays.
            if (max_page_ == 0 )
            {
                manual_select_.page = max_page_;
                manual_select_.arrow_left.gameObject.SetActive(false);
                manual_select_.arrow_right.gameObject.SetActive(false);
            }
            else if(manual_select_.page <= 0)
            {
                manual_select_.page = 0;
                manual_select_.arrow_left.gameObject.SetActive(false);
                manual_select_.arrow_right.gameObject.SetActive(true);
            }
            else if(manual_select_.page >= max_page_)
            {
                manual_select_.page = max_page_;
                manual_select_.arrow_left.gameObject.SetActive(true);
                manual_select_.arrow_right.gameObject.SetActive(false);
            }
            else
            {
                manual_select_.arrow_left.gameObject.SetActive(true);
                manual_select_.arrow_right.gameObject.SetActive(true);
            }
        }

        #endregion select arcana list

        void HideOkButton()
        {
            // OK and reset are shown as long as at least one slot is filled.
            if (select_button_list_.Exists(a => a != null))
            {
                ok_button_.ui_sprite.enabled = true;
                if (null != reset_button_) { reset_button_.ui_sprite.enabled = true; }
            }
            else
            {
                ok_button_.ui_sprite.enabled = false;
                if (null != reset_button_) { reset_button_.ui_sprite.enabled = false; }
            }
        }

        void ResetSelect(int flag)
        {
            // Empties every slot and tells each list button it was removed, then hides OK and
            // reset.
            for (int i = 0; i < select_arcana_list_.Count; ++i)
            {
                if (null != select_arcana_list_[i])
                {
                    select_arcana_list_[i].SetData(null, false, false);
                }
            }
            for (int i = 0; i < select_button_list_.Count; ++i)
            {
                if (null != select_button_list_[i])
                {
                    select_button_list_[i].SerectRemove();
                    select_button_list_[i] = null;
                }
            }
            HideOkButton();
        }
        
        public HideStates GetHideStatus(){ return hide_status_; }

        public void StartLoadDeckSelect(Action on_success)
        {
            // Stores a callback that the full load runs once after success.
            on_success_load_deck_ = on_success;
            StartCoroutine(LoadDeckSelect());
        }

        public IEnumerator LoadDeckSelect(bool is_error = false)
        {
            // Full load: stats, team pages, auto picks and guide; a failed attempt retries through
            // OnErrorLoadDeckSelect.
            return UpdateUserArcanaData(false, is_error, OnErrorLoadDeckSelect);
        }
        
        public IEnumerator UpdateUserArcanaData(bool is_error = false)
        {
            // Refresh-only load of user arcana stats and rest timers; a failed attempt retries
            // through OnErrorUpdateUserArcanaData.
            return UpdateUserArcanaData(true, is_error, OnErrorUpdateUserArcanaData);
        }

		#region ?

		//--------------------------------------------------
		/// <summary>
		/// プレイヤーデータ更新
		/// </summary>
		/// <returns></returns>
		//--------------------------------------------------
		private IEnumerator UpdateUserArcanaData( bool only_reflesh_user_arcana_param, bool is_error, ButtonTemplate.DelegateFlag err_callback )
        {
            // Both the refresh-only and the full path run through here. The code is reset to -1
            // and loading is marked until a successful response comes back.
            error_code = -1;
            is_card_loading_ = true;

            GameSystem.scene_manager.ActiveLoadingIcon( true );


            API.DeckSelectAPI api = new API.DeckSelectAPI( this );
            API.DeckSelectPostData post_data = new API.DeckSelectPostData();

			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			// The request type follows the battle type, story battles add a story id with the same
			// 100000 threshold and lookup as DeckDecision, and a friend Major battle overrides the
			// type.
			if (ABC.battle_environment.battle_type == (int)BattleType.Major)
			{
				post_data.type = (int)API.DeckDecisionPost.Type.MajorArcanaBigArcana;
			}
			else if (ABC.battle_environment.battle_type == (int)BattleType.Story)
			{
				post_data.type = (int)API.DeckDecisionPost.Type.MajorArcanaStory;
				if (0 < ABC.battle_environment.storyId)
				{
					if (100000 <= ABC.battle_environment.storyId)
					{
						post_data.story_id = ABC.battle_environment.storyId;
					}
				}
				else if (AppGameData.temporary.last_select_book_data_.adv_id != -1)
				{
					TemporaryLastBookData book_data = AppGameData.temporary.last_select_book_data_;
					try
					{
						var chapter_list = GameSystem.user.story_data.chapters_info_;
						var chapter = chapter_list.Find(p => p.chapterDisp == book_data.chapter);
						var episode = chapter.storys.Find(p => p.id == book_data.adv_id);
						if (100000 <= episode.storyId)
						{
							post_data.story_id = episode.storyId;
						}
					}
					catch
					{
						Debug.LogError("====> story_id don`t send.");
					}
				}
			}

            if( AppGameData.temporary.battle_friendMajorBattle == 1 )
            {
                post_data.type = (int)API.DeckDecisionPost.Type.FriendMajorArcana;
            }
            // A retry after an error posts battle id 0 instead of the current battle's id.
            if (!is_error)
            {
                post_data.battleId = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
            }
            else
            {
                post_data.battleId = 0;
            }

            api.SetPostParam(post_data);
            api.timeout_time = api_timeout_time;

            yield return StartCoroutine(api.RequestToPost());

            if (api == null)
            {
                error_code = -1;
            }
            else if (api.data != null)
            {
                error_code = api.data.code;
            }
            else if (api.error_data != null)
            {
                error_code = api.error_data.code;
            }
            else
            {
                error_code = -1;
            }
            // For 60001 this waits 2 s, resets ResponseCode and calls the error callback, which
            // starts a new load with is_error true.
            if (error_code == 60001)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                yield return new WaitForSeconds(2f);
                AppGameData.temporary.arcana_battle_container.ResponseCode = -1;
                err_callback.Invoke(0);
                yield break;
            }

            // Codes 30035 and 30036 fade to black and show a popup whose button runs Back.
            if( error_code == 30035 )
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameSystem.fade_controller.FadeOff();
                GameSystem.fade_controller.BackOn( FadeController.BackType.kBlack, 0, 0, 1.0f, 1 );

                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Story", "BATTLE_TEXT_70");
                string text = table.text;
                GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2( 600, 300 )
                                                 , true, false, text
                                                 , delegate( int flag ){ Back( 0 ); }, null, null, true, 100 );
            }
            else if (error_code == 30036)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                GameSystem.fade_controller.FadeOff();
                GameSystem.fade_controller.BackOn( FadeController.BackType.kBlack, 0, 0, 1.0f, 1 );

                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Story", "BATTLE_TEXT_71");
                string text = table.text;
                GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2( 600, 300 )
                                                 , true, false, text
                                                 , delegate( int flag ){ Back( 0 ); }, null, null, true, 100 );
            }
            else if (error_code == 0)
            {
                API.DeckSelectData api_data = api.data;
				AppGameData.SetWeekId(api.data.weekId);

                List<RestData> rest_list = new List<RestData>();
                List<int> week_up_list = new List<int>();
                // For each own arcana the data and final stats are stored. The rest time comes
                // from restRecoverTime in the grimoire flow and restTime in a battle. A positive
                // value becomes a rest entry: for 90 seconds, time and default_time are 90 and
                // recover_time is now plus 90 seconds.
                for (int i = 0; i < api_data.deck.self.Count; ++i)
                {
                    int id = (int)api_data.deck.self[i].arcanaId;
                    int exp = (int)api_data.deck.self[i].exp;
                    int evp = (int)api_data.deck.self[i].evp;
                    int disp_arcanaId = api_data.deck.self[i].dispRank;
                    string all_disp_arcana = api_data.deck.self[i].appearanceIds;
                    List<int> garments = api_data.deck.self[i].garmentList;
                    GameSystem.arcana_manager.SetUserArcanaData(id, exp, evp, api_data.deck.self[i].isNew, api_data.deck.self[i].isEvolve, disp_arcanaId, all_disp_arcana, -1, garments);
                    GameSystem.arcana_manager.SetUserArcanaParameter(id, (int)api_data.deck.self[i].hp, (int)api_data.deck.self[i].pow, (int)api_data.deck.self[i].def, (int)api_data.deck.self[i].beauty, (int)api_data.deck.self[i].speed, (int)api_data.deck.self[i].evalPoint);

                    int rest_time = (int)api_data.deck.self[i].restTime;
                    if (grimoire_ != null)
                    {
                        rest_time = (int)api_data.deck.self[i].restRecoverTime;
                    }
                    if (0 < rest_time)
                    {
                        RestData rest_data = new RestData();
                        DateTime date_time = DateTime.Now.AddSeconds(rest_time);
                        rest_data.time = rest_time;
                        rest_data.default_time = rest_time;
                        rest_data.id = id;
                        rest_data.recover_time = date_time;
                        rest_list.Add(rest_data);
                    }
                    // Arcana with a positive weekFlag are collected into the week-up list.
                    if (0 < (int)api_data.deck.self[i].weekFlag)
                    {
                        week_up_list.Add(id);
                    }
                }
                GameSystem.arcana_manager.SetRestDataList(rest_list);
                GameSystem.arcana_manager.SetWeekUpList(week_up_list);
                AppGameData.temporary.arcana_battle_container.battle_environment.rest_list = rest_list;
                // Loading is cleared before the refresh-only exit, which is what DeckDecision
                // waits for.
                is_card_loading_ = false;

                if (only_reflesh_user_arcana_param) { yield break; }

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                // The full path builds the team pages from the response's selections.
                members_setup(api_data);

                List<int> best_arcanas = new List<int>();
				// In tarot battles and tarot selection the best deck is replaced by the stored
				// tarot members.
				if (AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle() || AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect())
				{
					api_data.deck.best = AppGameData.temporary.arcana_battle_container.battle_environment.tarot_members;
				}				
                for (int i = 0; i < api_data.deck.best.Count; ++i)
                {
                    int arcana_id = (int)api_data.deck.best[i].arcanaId;
                    int suit = GameSystem.arcana_manager.GetSuit(arcana_id);
                    best_arcanas.Add(suit);
                }

                // Both auto buttons get suits and call SelectEnd with flag 0, which hands the list
                // straight to push_select_end.
                auto_button1_.SetData(this, best_arcanas, pickup_suits, false);
                auto_button1_.SetDelegate(SelectEnd);
                auto_button1_.return_flag = 0;

                List<int> just_arcanas = new List<int>();
                for (int i = 0; i < api_data.deck.recommend.Count; ++i)
                {
                    int arcana_id = (int)api_data.deck.recommend[i].arcanaId;
                    int suit = GameSystem.arcana_manager.GetSuit(arcana_id);
                    just_arcanas.Add(suit);
                }

                auto_button0_.SetData(this, just_arcanas, pickup_suits, false);
                auto_button0_.SetDelegate(SelectEnd);
				auto_button0_.return_flag = 0;

                // The recommend button hides when every best suit is also in the recommend list.
                // For example, best [1, 2] and recommend [1, 2, 3] hides it, and an empty best
                // list hides it too.
                if (best_arcanas.TrueForAll( p => just_arcanas.Contains( p ) ) )
                {
                    auto_button0_.transform.parent.gameObject.SetActive( false );
                }

				// Battles against canon or jackman enemies hide both auto buttons, but tarot
				// selection shows the best button again.
				if (battle_ != null)
				{
					int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
					if (GameSystem.arcana_manager.IsCanonBattle(enemy_id) || GameSystem.arcana_manager.IsJackmanBattle(enemy_id))
					{
						auto_button0_.transform.parent.gameObject.SetActive(false);
						auto_button1_.transform.parent.gameObject.SetActive(false);
					}
					if (AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect())
					{
						auto_button1_.transform.parent.gameObject.SetActive(true);
					}
				}

                userselect = api_data.deck.userselect;
                // 新米.
                int beginner_rest = (int)api_data.restBeginnerCnt;
                // The beginner label shows the remaining count when it is positive and hides
                // otherwise.
                if (0 < beginner_rest)
                {
                    biginer_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_56").text, beginner_rest);
                    biginer_obj_.SetActive(true);
                }
                else
                {
                    biginer_obj_.SetActive(false);
                }

                // In a battle the guide is built by visconti_make for jackman enemies and by
                // jackman_make for any other enemy; the grimoire flow uses melty_make and then
                // fades back in.
                if( battle_ != null )
                {
                    int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                    if( GameSystem.arcana_manager.IsJackmanBattle( enemy_id ) )
                    {
                        yield return StartCoroutine(visconti_make(api_data));
                    }
                    else
                    {
                        yield return StartCoroutine(jackman_make(api_data));
                    }
                }
                else
                {
                    yield return StartCoroutine(melty_make(api_data));
                    GameSystem.fade_controller.BackOff( FadeController.BackType.kBlack );
                    GameSystem.fade_controller.FadeIn( true, 0.3f );
                }

                // The stored callback runs once and is then cleared.
                if( on_success_load_deck_ != null ){ on_success_load_deck_(); on_success_load_deck_ = null; }
            }
            else
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // Any other code shows a popup whose retry runs the given error callback.
                ButtonTemplate.DelegateFlag retry = err_callback;
                API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, retry, 500);
            }
        }

		#endregion

		#region memeber

		private IEnumerator melty_make( API.DeckSelectData api_data )
		{
			// Waits a frame, starts the texture load without waiting for it, sets the name sprite
			// and picks the guide text from the Story table using the summed evalPoint of the best
			// deck.
			yield return new WaitForEndOfFrame();
			StartCoroutine(melty_LoadTexture());
			jack_name_.spriteName = "story_melty_name";
			jack_name_.MakePixelPerfect();


			int best_eval = api_data.deck.best.ConvertAll(p => (int)p.evalPoint).Sum();
			int enemy_eval = api_data.evalPoint;

			string text = getText("Story", (int)api_data.restBeginnerCnt, best_eval, enemy_eval);
			SetJackText(text);

		}
		private IEnumerator melty_LoadTexture()
		{
			// Stops any running load. The file for a fixed arcana id is loaded through the binder,
			// and the coroutine logs and stops if the file is not in load_files afterwards.
			if (loading_ != null)
			{
				StopCoroutine(loading_);
				loading_ = null;
			}

			int arcana_id = 22;
			string name = GameSystem.arcana_manager.GetArcanaUpSpriteName(arcana_id, false);
			yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, name));
			if (!GameSystem.binder.load_files.ContainsKey(name))
			{
				Debug.LogError(string.Format("Failed to load file({0})", name));
				yield break;
			}

			// The texture is drawn at 1024 by 1024 and scaled 1.2, and the move curve runs from x
			// 930 to x 140 before the entry animation plays.
			loading_ = jack_binder_.LoadTexture(name, delegate (SetBinderTexture p) {
				p.Apply();
				p.ui_tex.SetDimensions(1024, 1024);
				p.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
				p.transform.localPosition = new Vector3(155, 150, 0);

				MoveCurveAnimation jack_move = jack_move_;
				if (jack_move != null)
				{
					jack_move.SetPoint(0, new Vector3(930, -22, 0));
					jack_move.SetPoint(1, new Vector3(140, -22, 0));
				}
				jack_move_.StartAnimation(1);
			});

			yield return StartCoroutine(loading_);
			loading_ = null;
		}

		private IEnumerator visconti_make( API.DeckSelectData api_data )
        {
            // Like melty_make, but with the Battle text table and the name sprite moved back to
            // its local origin.
            yield return new WaitForEndOfFrame();

            StartCoroutine( visconti_LoadTexture() );

			jack_name_.spriteName = "name_visconti";
            jack_name_.MakePixelPerfect();


			jack_name_.transform.localPosition = Vector3.zero;

            int best_eval = api_data.deck.best.ConvertAll( p => (int)(p.evalPoint) ).Sum();
            int enemy_eval = api_data.evalPoint;

            string text = getText("Battle", (int)api_data.restBeginnerCnt, best_eval, enemy_eval );
            SetJackText(text);        
        }

        private IEnumerator visconti_LoadTexture()
        {
            // Loads a fixed picture file through the binder, logs and stops if it is missing, then
            // places it scaled 0.88 with a curve from x 930 to x 180.
            if (loading_ != null)
            {
                StopCoroutine(loading_);
                loading_ = null;
            }

            string name = "classroom_visconti.png";
            yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, name));
            if (!GameSystem.binder.load_files.ContainsKey(name))
            {
                Debug.LogError(string.Format("Failed to load file({0})", name));
                yield break;
            }

            loading_ = jack_binder_.LoadTexture(name, delegate (SetBinderTexture p)
            {
                p.Apply( );
                p.ui_tex.MakePixelPerfect();
                p.transform.localScale = new Vector3( 0.88f, 0.88f, 1.0f );
                p.transform.localPosition = new Vector3( 180.0f, -16.0f, 0.0f );

                MoveCurveAnimation jack_move = jack_move_;
                if (jack_move != null)
                {
                    jack_move.SetPoint(0, new Vector3(930, 0, 0));
                    jack_move.SetPoint(1, new Vector3(180, -16, 0));
                }
                jack_move_.StartAnimation(1);
            });

            yield return StartCoroutine(loading_);
            loading_ = null;
        }

		private IEnumerator jackman_make( API.DeckSelectData api_data )
		{
			// Sets the name sprite and picks the text. The best total is replaced by 1 when it is
			// 0 because IsEvalOver divides by it. Outside Quest mode the enemy value comes from
			// the battle environment. Tarot battles read from the Tarot table.
			yield return new WaitForEndOfFrame();
			jack_name_.spriteName = "battlebefore_jackman_name";
			jack_name_.MakePixelPerfect();

			int best_eval = api_data.deck.best.ConvertAll(p => (int)(p.evalPoint)).Sum();
			if (0 == best_eval)
			{
				best_eval = 1;
			}
			int enemy_eval = api_data.evalPoint;

			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			if (ABC.battle_environment.battle_mode != (int)BattleMode.Quest)
			{
				enemy_eval = ABC.battle_environment.enemy_evol;
			}

			string tag = "Battle";
			if( ABC.battle_environment.isTarotBattle() )
			{
				tag = "Tarot";
			}

			string text = getText(tag, (int)api_data.restBeginnerCnt, best_eval, enemy_eval);

			StartCoroutine(LoadTexture());

			SetJackText(text);
		}

        private string getText(string scene_name, int cnt_beginner, int best_eval, int enemy_eval)
        {
            string text = string.Empty;
            int beginner_rest_cnt = cnt_beginner;
            ArcanaBattleContainer.BattleEnvironment battle_environment = AppGameData.temporary.arcana_battle_container.battle_environment;

            // Story battles in Normal mode always use the story text and hide the beginner box.
            // Otherwise the first matching rule wins: over 100%, over 50%, over 0%, a remaining
            // beginner count, else the default. For example, best 200 and enemy 260 gives 30%,
            // which matches only the over-0% rule.
            if (battle_environment.battle_type == (int)BattleType.Story
              && battle_environment.battle_mode == (int)BattleMode.Normal)
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_STORY_TEXT");
                text = table.text;
                biginer_obj_.SetActive(false);
            }
            else if (IsEvalOver(best_eval, enemy_eval, 100))
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_63");
                text = table.text;
            }
            else if (IsEvalOver(best_eval, enemy_eval, 50))
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_62");
                text = table.text;
            }
            else if (IsEvalOver(best_eval, enemy_eval, 0))
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_61");
                text = table.text;
            }
            else if (0 < beginner_rest_cnt)
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_34");
                text = string.Format(table.text, beginner_rest_cnt);

            }
            else
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_35");
                text = table.text;
            }
            /// 大アルカナのターンによる選択文系
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)BattleType.Major)
            {
				int id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
				if (AppGameData.temporary.battle_friendMajorBattle == 1)
				{
					int major_turn = AppGameData.temporary.arcana_battle_container.battle_environment.major_turn;
					GameTextBank.TextTable table2 = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_68_FRIENDMAJOR");
					text = string.Format(table2.text, major_turn);
				}
				else if (GameSystem.arcana_manager.IsMutationMajorArcana(id))
				{
					int major_mallock = AppGameData.temporary.arcana_battle_container.battle_environment.major_turn;
					GameTextBank.TextTable table2 = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_68_HENI");
					text = string.Format(table2.text, major_mallock);
				}
				else
				{
					int major_mallock = AppGameData.temporary.arcana_battle_container.battle_environment.major_turn;
					GameTextBank.TextTable table2 = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_68");
					text = string.Format(table2.text, major_mallock);
				}
            }
            else if (AppGameData.temporary.arcana_battle_container.battle_enemy != null)
            {
				int id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
				int turn = AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn;
				if( 0 < turn )
				{
					string enemy_name = GameSystem.arcana_manager.CreateArcanaData( id ).name;


					GameTextBank.TextTable major_arcana_text = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_69");
					text = string.Format(major_arcana_text.text, enemy_name, turn);
				}
				if( GameSystem.arcana_manager.IsCanonBattle( id ) )
				{
					GameTextBank.TextTable major_arcana_text = GameTextBank.GameTextList.GetTable(scene_name, "BATTLE_TEXT_69_CANON");
					text = major_arcana_text.text;
				}
				if( GameSystem.arcana_manager.IsJackmanBattle( id ) )
				{
					text = GameTextBank.GameTextList.GetTable( scene_name, "BATTLE_TEXT_69_JACKMAN" ).text;
					text = string.Format( text, turn );
				}
            }
            return text;
        }
        #endregion memeber

        private bool IsEvalOver(int best_eval, int enemy_eval, int limit)
        {
            // The enemy value's excess over the player's best, as a percentage rounded up, must be
            // greater than the limit. For example, enemy 300 and best 200 give 50, which is not
            // over 50 but is over 0. Each call also logs a warning.
            int eval = Mathf.CeilToInt(((enemy_eval - best_eval)) / (float)best_eval * 100.0f);
            bool over_flag = eval > limit;
            Debug.LogWarningFormat("EnemyEval:{0}, PlayerBestEval:{1}, percentage:{2} is more than {3}% ? -> {4}", enemy_eval, best_eval, eval, limit, over_flag);
            return over_flag;
        }

        private void ArrowAnimation()
        {
            // Each arrow gets a 0.5 s ping-pong tween from where it stands now, the left one
            // moving right and the right one moving left by arrow_move_pos; a second call starts
            // from wherever the arrows are at that moment.
            manual_select_.left_pos_tween = UITweener.Begin<TweenPosition>(manual_select_.arrow_left_obj, 0.5f);
            manual_select_.left_pos_tween.from = new Vector3(manual_select_.arrow_left_obj.transform.localPosition.x, manual_select_.arrow_left_obj.transform.localPosition.y, manual_select_.arrow_left_obj.transform.localPosition.z);
            manual_select_.left_pos_tween.to = new Vector3(manual_select_.arrow_left_obj.transform.localPosition.x + manual_select_.arrow_move_pos, manual_select_.arrow_left_obj.transform.localPosition.y, manual_select_.arrow_left_obj.transform.localPosition.z);
            manual_select_.left_pos_tween.style = UITweener.Style.PingPong;
            manual_select_.left_pos_tween.animationCurve = manual_select_.arrow_curve;

            manual_select_.right_pos_tween = UITweener.Begin<TweenPosition>(manual_select_.arrow_right_obj, 0.5f);
            manual_select_.right_pos_tween.from = new Vector3(manual_select_.arrow_right_obj.transform.localPosition.x, manual_select_.arrow_right_obj.transform.localPosition.y, manual_select_.arrow_right_obj.transform.localPosition.z);
            manual_select_.right_pos_tween.to = new Vector3(manual_select_.arrow_right_obj.transform.localPosition.x - manual_select_.arrow_move_pos, manual_select_.arrow_right_obj.transform.localPosition.y, manual_select_.arrow_right_obj.transform.localPosition.z);
            manual_select_.right_pos_tween.style = UITweener.Style.PingPong;
            manual_select_.right_pos_tween.animationCurve = manual_select_.arrow_curve;
        }

        private void SelectButtonLock(bool is_lock)
        {
            // Locks or unlocks both auto buttons and every select button in the list together.
            auto_button0_.SelectButtonLock(is_lock);
            auto_button1_.SelectButtonLock(is_lock);
            arcana_list_.AllSelectButtonLock(is_lock);
        }

        private void OnErrorLoadDeckSelect(int flag)
        {
            // Retries the full load as an error retry, which posts battle id 0.
            StartCoroutine(LoadDeckSelect(true));
        }

        private void OnErrorUpdateUserArcanaData(int flag)
        {
            // Retries the refresh-only load as an error retry, which posts battle id 0.
            StartCoroutine(UpdateUserArcanaData(true));
        }

        private void Back(int flag)
        {
            // is_back blocks SelectOpen and DeckDecision until the guide's exit animation ends;
            // then it is cleared and the back handler runs.
            is_back = true;

                jack_move_.StartAnimation(0, () => {
                    is_back = false;

                    if( push_select_back != null )
                    {
                        push_select_back();
                    }
                });
            
        }
        #endregion  public method

        private void ArcanaWeekEffectUpdate()
		{
			// Shows each list arcana's attribute effect only inside a fixed window. x is the
			// negated translation of the button's worldToLocalMatrix, and y is its page parent's y
			// plus its local y. Buttons outside the window or showing the batch icon have it off,
			// and buttons inside show it only while weekeffect_update is set.
			float MAX_POSY = 265.0f;
			float MIN_POSY = -137.0f;
			float MIN_POSX = -297.0f;
			float MAX_POSX = 224.0f;
			foreach( ArcanaBattleSelectButton button in arcana_list_.select_arcana_list )
			{
				float parent_y = arcana_list_.GetParentY( button.page_num );
				float now_x = -1 * button.transform.worldToLocalMatrix.m03;
				float now_y = parent_y + button.transform.localPosition.y;

				bool isMultipleWeek = false;
				if( MAX_POSY < now_y || now_y < MIN_POSY || button.IsBatchIconActive())
				{
					isMultipleWeek = true;
				}
				if( now_x < MIN_POSX || MAX_POSX < now_x )
				{
					isMultipleWeek = true;
				}

				if( isMultipleWeek )
				{
					button.SetDisplayAttributeEffect(false);
				}
				else
				{
					button.SetDisplayAttributeEffect(false);
					if(weekeffect_update ){ button.SetDisplayAttributeEffect(button.IsWeekEffectActive()); }
				}
			}
		}
		private void members_WeekEffectUpdate()
		{
			float MIN_POSX = -297.0f;	// カードが使用する数値　スクロールビューからはみ出す前にカット
			float MAX_POSX = 224.0f;
			// Only the centred team page can show effects: every button on other pages and on a
			// closed centred page is turned off, and buttons on an open centred page show it when
			// their x is inside the window.
			for( int i = 0; i < members_info.data.Count; ++i )
			{
				if( i == now_page_ )
				{
					if( !members_info.data[i].is_use )
					{
						for( int j = 0; j < members_info.data[i].button.Count; ++j )
						{
							ArcanaBattleSelectButton button = members_info.data[i].button[j];
							button.SetDisplayAttributeEffect(false);
						}
						continue;
					}
					for( int j = 0; j < members_info.data[i].button.Count; ++j )
					{
						ArcanaBattleSelectButton button = members_info.data[i].button[j];
						float now_x = -1 * button.transform.worldToLocalMatrix.m03;

						bool isMultipleWeek = false;
						if( now_x < MIN_POSX || MAX_POSX < now_x )
						{
							isMultipleWeek = true;
						}

						if( isMultipleWeek )
						{
							button.SetDisplayAttributeEffect(false);
						}
						else
						{
							button.SetDisplayAttributeEffect(button.IsWeekEffectActive());
						}
					}
					continue;
				}
				for( int j = 0; j < members_info.data[i].button.Count; ++j )
				{
					ArcanaBattleSelectButton button = members_info.data[i].button[j];
					button.SetDisplayAttributeEffect(false);
				}
			}
		}
		private void WarMembersWeekEffectUpdate()
		{
			// Each slot's week effect is recomputed and the display follows it.
			foreach( ArcanaBattleSelectButton button in select_arcana_list_ )
			{
				button.SetWeekEffectActive(false);
				button.SetWeekEffectActive( button.IsWeekEffectActive() );
				button.SetDisplayAttributeEffect( button.IsWeekEffectActive() );
			}
		}

		#region update

		void Update()
        {
			// The effect updates run every frame even while hidden; rest timers and rest displays
			// update only while the screen is not hidden.
			ArcanaWeekEffectUpdate();
			members_WeekEffectUpdate();

            if( hide_status_ == HideStates.Hide ){ return; }
            GameSystem.arcana_manager.RestTimeUpdate();
            members_update();
            foreach (ArcanaBattleSelectButton now_data in select_arcana_list_)
            {
                now_data.SetRest();
            }
        }

        // visibleBack
        public void visibleBack( bool visible )
        {
            // Shows or hides the back button's object.
            back_button_.gameObject.SetActive(visible);
        }
        #endregion update

        #region member window

        /// <summary>
        /// Inspector-set parts of the manual list: arrows and their objects, the tween curve and
        /// the move distance, the title sprite and the current page.
        /// </summary>
        [Serializable] class ManualSelect
        {
            public GameObject main_obj;
            public AnimationCurve arrow_curve;
            public ButtonTemplate arrow_left;
            public ButtonTemplate arrow_right;
            public GameObject arrow_left_obj;
            public GameObject arrow_right_obj;
            public float arrow_move_pos = 8.0f;
            public TweenPosition left_pos_tween;
            public TweenPosition right_pos_tween;
            public UISprite title;
            public int page;
            public UIGrid page_grid;
        }

        /// <summary>
        /// Team page data. waku_max starts at 5, but members_setup sets it to the number of
        /// selections the server returns.
        /// </summary>
        sealed class MembersInfo
        {
            public List<MembersData> data = new List<MembersData>();
            public List<API.SelectionDeck> selection = new List<API.SelectionDeck>();
            public int waku_max = 5;
            public bool is_spStudent;
            /// <summary>
            /// Clears each page's data and then both lists, without destroying any objects.
            /// </summary>
            public void destroy()
            {
                for( int i = 0 ; i < data.Count ; i++ )
                {
                    data[ i ].destroy();
                }
                data.Clear();
                selection.Clear();
            }
        }
        /// <summary>
        /// Replaced by members_init and set to null by members_close, so a close must be followed
        /// by an init before anything reads it.
        /// </summary>
        MembersInfo members_info = new MembersInfo();

        /// <summary>
        /// One team page: its pooled page object, the BattleMember component on it, the arcana ids
        /// it holds, its buttons and whether the page is open.
        /// </summary>
        sealed class MembersData
        {
            public Transform selectArcanaList;
            public BattleMember member;
            public List<int> arcana_id = new List<int>();
            public List<ArcanaBattleSelectButton> button = new List<ArcanaBattleSelectButton>();
            public bool is_use;
            public void destroy()
            {
                selectArcanaList = null;
                member = null;
                arcana_id.Clear();
                button.Clear();
                is_use = false;
            }
        }

        private void members_init()
        {
            // Starts a fresh, empty team page store.
            members_info = new MembersInfo();
        }

        private void members_setup( API.DeckSelectData data )
        {
            // Each server selection gets a pooled page, with its first four child buttons used.
            // Filled buttons load their arcana and get return_flag page * 10000 + slot, so page 2
            // slot 3 gives 20003. The remaining buttons up to four are emptied.
            members_info.selection = data.deck.selection;
            members_info.is_spStudent = data.favour;
            members_info.waku_max = members_info.selection.Count;
            for( int i = 0 ; i < data.deck.selection.Count ; i++ )
            {
                MembersData m_data = new MembersData();
                Transform parent = GameSystem.scene_controller.PoolObjectCreate( members_prefab_selectArcanaList_ );
                m_data.selectArcanaList = parent;
                m_data.member = parent.GetComponent<BattleMember>();

                int max = data.deck.selection[i].arcanas.Count;
                ArcanaBattleSelectButton[] buttons = parent.GetComponentsInChildren<ArcanaBattleSelectButton>();
                for( int j = 0 ; j < max ; j++ )
                {
                    ArcanaBattleSelectButton button = buttons[ j ];

                    int arcana_id = (int)data.deck.selection[i].arcanas[j].arcanaId;
                    m_data.arcana_id.Add( arcana_id );

                    button.SetData(null, false, false);
                    button.return_flag = ( i * 10000) + j; // unique number
                    if(battle_ != null) {
                        button.SetData((int)ArcanaBattleSelectButton.Type.Select);
                    }
                    else
                    {
                        button.SetData((int)ArcanaBattleSelectButton.Type.TeamList);
                    }
                    button.index = j;
                    button.is_tracking = false;
                    Transform arcana = button.transform;
                    button.loadCard( arcana_id, arcana, pickup_suits );
                    button.on_click_sound = false;
                    m_data.button.Add( button );
                }
                for( int j = 0 ; j < (4 - max) ; j++ )
                {
                    ArcanaBattleSelectButton button = buttons[ max + j ];
                    button.SetData(null, false, false);
                    button.is_tracking = false;
                    m_data.button.Add( button );
                }
                members_info.data.Add( m_data );
            }
            // Pages are laid out itemSize apart in the wrap. A selection with is_open 1 has its
            // shutter open and is usable; every other page is shuttered.
            for( int i = 0 ; i < members_info.waku_max ; i++ )
            {
                MembersData m_data = members_info.data[ i ];
                Transform parent = m_data.selectArcanaList;

                parent.SetParent( members_wrap_.transform, false );
                parent.localPosition = new Vector3( (members_wrap_.itemSize * i), 0.0f, 0.0f );
                parent.localScale = Vector3.one;

                if( members_info.selection[i].is_open == 1 )
                {
                    m_data.member.shutter_set( false );
                    m_data.is_use = true;
                }
                else
                {
                    m_data.member.shutter_set( true );
                    m_data.is_use = false;
                }

                m_data.member.title_set( i );
            }
            members_wrap_.SortBasedOnScrollMovement();
            members_wrap_.WrapContent();
			page_num_.SetArrowDelegate(members_arrow_left, members_arrow_right);
			page_num_.Initialize(members_info.waku_max);
			page_num_.IconSpriteSet(2);
            page_num_.SetPageNum( 0, true );
            now_page_ = 0;
            UICenterOnChild wrap = members_wrap_.GetComponent<UICenterOnChild>();
            // Starts on the page whose deck_no matches the saved deck number and falls back to
            // page 0; the title uses the page number plus one as two digits, so page 0 gives
            // "my_battle_title_01".
            int deck_no = GameConfig.BattleDeckNo;
            now_page_ = 0;
            for( int i = 0 ; i < members_info.selection.Count ; i++ )
            {
                if( deck_no != members_info.selection[i].deck_no ){ continue; }
                now_page_ = i;
                break;
            }
            wrap.onCenter = members_onCenter;
            wrap.CenterOn( members_info.data[ now_page_ ].selectArcanaList );
            page_num_.SetPageNum( now_page_, true );
            members_title_spr_.spriteName = string.Format( "my_battle_title_{0:D2}",( now_page_ + 1 ) );
        }

        private void members_update()
        {
            // Refreshes the rest display of every button on every team page.
            for( int i = 0 ; i < members_info.data.Count ; i++ )
            {
                MembersData data = members_info.data[ i ];
                for( int j = 0 ; j < data.button.Count ; j++ )
                {
                    data.button[ j ].SetRest();
                }
            }
        }

        private void UpdateMembersButton()
        {            
            // Re-centres the wrap on the current team page.
            UICenterOnChild wrap = members_wrap_.GetComponent<UICenterOnChild>();
            wrap.CenterOn(members_info.data[now_page_].selectArcanaList);
        }

        private void members_onCenter( GameObject center_obj )
        {
            Debug.LogWarning( "center_obj : " + center_obj.name );
            // Finds the centred page and makes it current. The members button is enabled only when
            // the page is open and holds at least one arcana, and its sprite changes with that
            // state.
            for( int i = 0 ; i < members_info.data.Count ; i++ )
            {
                if( members_info.data[ i ].selectArcanaList != center_obj.transform ){ continue; }
                now_page_ = i;
                page_num_.SetPageNum( now_page_, true );
                if( !members_info.data[ now_page_ ].is_use 
                    || (0 == members_info.data[ now_page_ ].arcana_id.Count) )
                {
                    members_button_.collider.enabled = false;
                    members_button_.enabled = false;
                    members_button_.SetSprite( "btlst_memberbtn_05" );
                }
                else
                {
                    members_button_.collider.enabled = true;
                    members_button_.enabled = true;
                    members_button_.SetSprite( "btlst_memberbtn_04" );
                }
                break;
            }
        }

        private void members_arrow_left(int flag)
        {
            // Wraps around: with five pages, left from page 0 goes to page 4.
            now_page_--;
            if( 0 > now_page_ ){ now_page_ = members_info.waku_max - 1; }
            page_num_.SetPageNum( now_page_, true );
            UICenterOnChild wrap = members_wrap_.GetComponent<UICenterOnChild>();
            wrap.CenterOn( members_info.data[ now_page_ ].selectArcanaList );
        }

        private void members_arrow_right(int flag)
        {
            // Wraps around: with five pages, right from page 4 goes to page 0.
            now_page_++;
            if( members_info.waku_max <= now_page_ ){ now_page_ = 0; }
            page_num_.SetPageNum( now_page_, true );
            UICenterOnChild wrap = members_wrap_.GetComponent<UICenterOnChild>();
            wrap.CenterOn( members_info.data[ now_page_ ].selectArcanaList );
        }

        private void members_ok( int flag )
        {
            // A closed page or an empty page shows a popup whose close resets is_push; neither one
            // starts a request.
            int index = now_page_;
            if( is_push ){ return; }
            is_push = true;
            if( !members_info.data[ index ].is_use )
            {
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_TEXT_84" );
                string text = table.text;

                GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2( 600, 300 ), true, false, text
                                                 , null
                                                 , null, null, true, 100
                                                 , delegate( int in_code ){ is_push = false; } );
            }
            else if( 0 >= members_info.data[ index ].arcana_id.Count )
            {
                string text = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_TEXT_82" ).text;
                GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 300), true, false, text
                                                 , null
                                                 , null, null, true, 100
                                                 , delegate( int in_code ){ is_push = false; } );
            }
            else
            {
                // The page's ids become select_arcana_list, padded with nulls to four entries, so
                // three arcana give three entries and one null. The deck number is saved, and the
                // flow goes to the recovery check with page index plus one, self_select 1 and
                // panel control 1.
                List<int> arcana_id = new List<int>();
                for( int i = 0 ; i < members_info.data[ index ].arcana_id.Count; i++ )
                {
                    arcana_id.Add( members_info.data[ index ].arcana_id[ i ] );
                }
                List<int> suit = new List<int>();
                for( int i = 0 ; i < members_info.data[ index ].arcana_id.Count ; i++ )
                {
                    suit.Add( GameSystem.arcana_manager.GetSuit( members_info.data[ index ].arcana_id[ i ] ) );
                }
                select_arcana_list = new List<BattleArcanaData>();

                for( int i = 0 ; i < suit.Count ; i++ )
                {
                    select_arcana_list.Add( GameSystem.arcana_manager.arcana_data[ suit[ i ] ] );
                }

                for( int i = (4 - members_info.data[ index ].arcana_id.Count), j = 0 ; j < i ; j++ )
                {
                    select_arcana_list.Add( null );
                }
                GameConfig.BattleDeckNo = members_info.selection[ index ].deck_no;
                GameConfig.SaveGameData();
                StartCoroutine(checkRinsenAndGo(arcana_id, members_info.data[index].button, 1 + index, 0, 1, 1));
            }
        }

        private IEnumerator members_reSelection()
        {
            // Fades out and to black, throws away the old pages, reloads everything with full-load
            // retry, then fades back in.
            GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f);
            yield return new WaitForSeconds(0.3f);
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 500, 0, 0.7f, 0);
            members_close();
            members_init();
            yield return StartCoroutine(UpdateUserArcanaData(false, false, OnErrorLoadDeckSelect));
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            GameSystem.fade_controller.FadeIn(0, 0.0f, 0.3f, default(Color), false);
            yield return new WaitForSeconds(0.3f);
        }

        private void members_close()
        {
            // Destroys every page object and button, clears the lists and drops members_info;
            // members_init has to run before the pages are used again.
            for( int i = 0 ; i < members_info.data.Count ; i++ )
            {
                members_info.data[ i ].selectArcanaList.parent = null;
                members_info.data[ i ].selectArcanaList.gameObject.SetActive( false );
                Destroy( members_info.data[ i ].selectArcanaList.gameObject );

                for( int j = 0 ; j < members_info.data[i].button.Count ; j++ )
                {
                    members_info.data[ i ].button[ j ].transform.parent = null;
                    Destroy( members_info.data[ i ].button[ j ].gameObject );
                }
                members_info.data[ i ].button.Clear();
                members_info.data[ i ].arcana_id.Clear();
            }
            members_info.data.Clear();
            members_info = null;
        }

        public void ShowJackMan()
        {
            // Plays the guide's entry animation and shows the speech balloon when it ends.
            jack_move_.StartAnimation( 1, () => { jack_balloon_.SetActive( true ); } );
        }

        public void SetEnabledBattleMemberCollider( bool in_enabled )
        {
            // Every direct child of the wrap is expected to carry a BoxCollider.
            foreach( Transform child in members_wrap_.transform )
            {
                BoxCollider child_col = child.GetComponent<BoxCollider>();
                child_col.enabled = in_enabled;
            }
        }

        public IEnumerator checkRinsenAndGo(List<int> arcanas, List<ArcanaBattleSelectButton> buttns, int index=0, int myself=0, int self_select=0 ,int panel_ctrl = 1)
        {
            // Keeps the arguments in fields because the popup callbacks below need them. The cost
            // is 30 amethyst per resting arcana. If it is positive, a confirmation appears after
            // 0.3 s; if not, the decision request starts at once.
            rinsen_list = arcanas;
            rinsen_buttons = buttns;
            checkRinsen_index = index;
            checkRinsen_myself = myself;
            checkRinsen_selfSelect = self_select;
            checkRinsen_panelctrl = panel_ctrl;

            int use_amethyst = getRinsenRecoveryAmethyst(rinsen_list);
            if (0 < use_amethyst)
            {
                //  リンセンが１枚以上　ポップアップ
                GameSystem.button_controller.NextLayer();
                setActiveColliders(false);

                yield return new WaitForSeconds(0.3f);
                if(battle_ != null)
				{
					battle_.chara_popup.Hide(HideStates.Hide);
				}
				else
				{
					grimoire_.chara_popup.Hide(HideStates.Hide);
				}
				
				if(battle_ != null)
				{
                    GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_83");
				    string text = table.text;
                    int enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                    if( GameSystem.arcana_manager.IsJackmanBattle( enemy_id ) )
                    {
                        GameTextBank.TextTable table_2 = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_TEXT_83_VISCONTI" );
                        text = table_2.text;
                    }
					text = string.Format(text, use_amethyst );
					battle_.chara_popup.SetDataPopup(
											text, true,
											checkRinsen_ok, checkRinsen_no, null, true, true, false, true, use_amethyst);
					battle_.chara_popup.Hide( HideStates.Display );
				}
				else
				{
					SetEnabledBattleMemberCollider( false );
					string text = GameTextBank.GameTextList.GetTable( "Story", "BATTLE_TEXT_83" ).text;
					text = string.Format(text, use_amethyst );
					grimoire_.chara_popup.SetDataPopup(
										text, true,
										checkRinsen_ok, checkRinsen_no, null, true, true, false, true, use_amethyst);
					grimoire_.chara_popup.Hide( HideStates.Display );
				}
            }
            else
            {
                int myselfs = checkRinsen_myself;
                yield return StartCoroutine(DeckDecision(checkRinsen_index, true, myselfs, self_select));
            }
        }

        List<int> rinsen_list;
        List<ArcanaBattleSelectButton> rinsen_buttons;

        int checkRinsen_index;
        int checkRinsen_myself;
        int checkRinsen_selfSelect;
		int checkRinsen_panelctrl;

        private int getRinsenRecoveryAmethyst(List<int> arcanas)
        {
            // For example, ids [a, b, -1] with only a resting cost 30.
            int amethyst = 0;
            bool flag;
            for (int i = 0; i < arcanas.Count; i++)
            {
                flag = GameSystem.arcana_manager.IsRest((int)(arcanas[i]));
                if (flag)
                {
                    amethyst += 30;
                }
            }

            return amethyst;
        }


        private void checkRinsen_ok()
        {
            // Pops the confirmation layer, then compares the cost with the user's amethyst. If
            // there is too little, a popup offers to buy, and its other button runs
            // checkRinsen_cancel, which still posts the decision. Otherwise resting arcana are
            // recovered one at a time.
            GameSystem.button_controller.BackLayer();
            int ayamet = getRinsenRecoveryAmethyst(rinsen_list);

            if (GameSystem.user.item_data.amethyst < ayamet)
            {
                // 宝石が足りません。ポップアップ
                GameSystem.button_controller.NextLayer();
                setActiveColliders(false);
                if(battle_ != null)
				{
					battle_.chara_popup.Hide( HideStates.Hide );
				}
				else
				{
					grimoire_.chara_popup.Hide( HideStates.Hide );
				}

                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 100, 0, 0.7f, 50);
                GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_36");
                string text = table.text;
                GameSystem.popup_manager.SetPopup((int)PopupManager.PopupID.Default, new Vector2(600, 300), true, true, text
                                                 , delegate( int flag ){
                                                                            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                                                                            GameSystem.button_controller.BackLayer();
                                                                            setActiveColliders(true);
                                                                            is_push = false;
                                                                            BuyAmethystInButton(flag);
                                                                         }
                                                 , checkRinsen_cancel, null, false, 100 );
            }
            else
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                if(battle_ != null)
				{
					battle_.chara_popup.Hide( HideStates.Hide );
				}
				else
				{
					SetEnabledBattleMemberCollider( true );
					grimoire_.chara_popup.Hide( HideStates.Hide );
				}
                
                StartCoroutine(checkRinsen_resting());
            }            
        }

        private IEnumerator checkRinsen_resting()
        {
            GameSystem.button_controller.NextLayer();
            // Recovers resting arcana one at a time, skipping empty ids, and waits on the
            // RestRecover handshake after each. On success or 30020 the button at the same index
            // is marked, so the button list must be parallel to rinsen_list. Any other code stops
            // the loop and clears is_push.
            for (int i = 0; i < rinsen_list.Count; i++)
            {
                var arcana_id = rinsen_list[i];
				if (arcana_id < 0){ continue; }
                if (GameSystem.arcana_manager.IsRest(arcana_id))
                {
                    members_rest_wait_flag = true;
                    yield return StartCoroutine(RestRecover(arcana_id));
                    do{ yield return 0; }
                    while (members_rest_wait_flag);
                    if (members_rest_code == 0
                        || members_rest_code == 30020)//回復期間外でも通常動作
                    {
						if(checkRinsen_panelctrl == 1)
						{
							rinsen_buttons[i].SetBatchDepth( 0 );
						}
						
						rinsen_buttons[i].SetBatch(true);
                    }
                    else
                    {
                        is_push = false;
                        break;
                    }
                }
            }
            GameSystem.button_controller.BackLayer();
            // The decision request starts only if no chosen arcana is still resting after the
            // loop.
            int cnt = 0;
            for (int i = 0; i < rinsen_list.Count; i++)
            {
                var arcana_id = rinsen_list[i];
				if (arcana_id < 0){ continue; }
                if (GameSystem.arcana_manager.IsRest(arcana_id))
                {
                    cnt++;
                }
            }

            if (cnt == 0)
            {
                setActiveColliders(false);
                var myselfs = checkRinsen_myself;
                yield return StartCoroutine(DeckDecision(checkRinsen_index, true, myselfs, checkRinsen_selfSelect));
            }
        }

        private void checkRinsen_no()
        {
            // Declining recovery still posts the decision with the stored arguments.
            GameSystem.button_controller.BackLayer();
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            if(battle_ != null)
			{
				battle_.chara_popup.Hide( HideStates.Hide );
			}
            var myselfs = checkRinsen_myself;
            StartCoroutine(DeckDecision(checkRinsen_index, true, myselfs, checkRinsen_selfSelect));
        }

        private void checkRinsen_cancel(int flag)
        {
            // Closing the not-enough-amethyst popup this way removes the dark background and still
            // posts the decision.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            var myselfs = checkRinsen_myself;
            StartCoroutine(DeckDecision(checkRinsen_index, true, myselfs, checkRinsen_selfSelect));
        }

        #endregion member window

        protected override void OnDestroy()
        {
            // Destroys the list and clears the arrow handlers, team data, page anchor and overlay,
            // then drops references so destroyed objects are not held.
            base.OnDestroy();

            if( null != arcana_list_ )
            {
                arcana_list_.DestroyStanby();
                Destroy( arcana_list_.gameObject );
            }

            manual_select_.arrow_left.DelegateClear();
            manual_select_.arrow_right.DelegateClear();
            manual_select_.arrow_left = null;
            manual_select_.arrow_right = null;

            members_info.destroy();

			if(pageancher_script_ != null)
			{
				pageancher_script_.destroy();	
			}

            if( null != recommendarcanalist_script_ ){ recommendarcanalist_script_.destroy(); }

			arcana_list_ = null;
			select_parent_ = null;
			select_list_parent_ = null;
			auto_button0_ = null;
			auto_button1_ = null;
			select_button_ = null;
			select_button_area_ = null;
			tarot_button_ = null;
			ok_button_ = null;
			cancel_button_ = null;
			members_button_ = null;
			back_button_ = null;
			arcana_list_back_ = null;
			jack_label_ = null;
			jack_binder_ = null;
			jack_name_ = null;
			select_grid_ = null;
			biginer_obj_ = null;
			biginer_label_ = null;
			members_close();

            for( int i = 0 ; i < select_arcana_list_.Count ; ++i )
            {
                if( select_arcana_list_[ i ] != null ){ select_arcana_list_[ i ].OnDestroy(); }
                select_arcana_list_[ i ] = null;
            }
			select_arcana_list_.Clear();
			select_arcana_list_ = null;
			push_select_end = null;
			button_panels_.Clear();
			button_panels_ = null;
			arcana_detail_prefab_ = null;
			enemy_eval_ = null;
			manual_select_ = null;
			back_curve_00_ = null;
            back_curve_01_ = null;
            select_button_list_.Clear();
			select_button_list_ = null;
			arcana_detail_ = null;
			android_back_key_ = null;
			buy_amethyst_prefab_ = null;
			jack_move_ = null;
			scroll_list_ = null;
			center_on_child_ = null;
			members_prefab_selectArcanaList_ = null;
			members_wrap_ = null;
			members_title_spr_ = null;
			members_title_spr_ = null;
			page_num_ = null;
			scroll_view_ = null;
			amethyst_buy_ = null;
			on_success_load_deck_ = null;
			members_info = null;
            userselect = null;
            rinsen_list = null;
            rinsen_buttons = null;
			recommendarcanalist_script_ = null;
            pickup_suits = null;
        }
    }
}
