using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text
  .RegularExpressions;
using UnityEngine;
using CRI;
using Academy.Shop;
using Academy.SpecialEvent;
using FSM;
using Academy.Story.BaseClass;
using Encryption;
using static Academy.ResourceManager;
using LitJson;
using Academy;
using Academy.Common;
using Academy.Header;
using Academy.Launcher;
using Academy.UI;
using Academy.Story;

namespace Academy.BookShelf
{
    /// <summary>
    /// Acts both as the Unity component and as the state machine itself. Its serialized fields
    /// point at the scene's UI, and its private fields carry what the nested states hand to each
    /// other about the selected book.
    /// </summary>
    public class BookShelfState : StateMachine<BookShelfState>
    {
        /// <summary>
        /// Scene key passed to GameTextBank.GameTextList.GetTable for every warning and
        /// confirmation text looked up in this class.
        /// </summary>
        public const string TextBankSceneName = "BookShelf";
        /// <summary>
        /// Besides being the amethyst threshold in OpenUseAmethystPopup, this value is passed as
        /// the last argument of every ErrorCodePopup call and as the first argument of FadeOn in
        /// OnCloseErrorPopup and of FadeOut in StartChangeSceneState, so changing it changes all of
        /// those calls too.
        /// </summary>
        public const int ConsumptionStoryAmethystAmount = 100;
        /// <summary>
        /// Minimum grimoire_key count checked in OpenUseItemPopup. With 1, a user holding 0 keys
        /// gets the can-not-read popup instead of the confirmation.
        /// </summary>
        private const int ConsumptionGurimoireItemAmount = 1;

        /// <summary>
        /// Names the four corner buttons. kButtonTypeNone maps to no transform in GetUITransform,
        /// which lets ActivateUIButton leave a corner empty.
        /// </summary>
        enum ButtonType
        {
            kButtonTypeNone = 0,
            kButtonTypeNewestReadStory,
            kButtonTypeStoryShelf,
            kButtonTypeTutorialShelf,
            kButtonTypeSpecialShelf,
        }

        /// <summary>
        /// Which chapter list is on screen. Each shelf state sets it on entry, and
        /// GetReadWarningText reads it to choose the warning texts.
        /// </summary>
        enum ShelfType
        {
            kShelfTypeStoryShelf = 0,
            kShelfTypeTutorialShelf,
            kShelfTypeSpecialShelf,
        }

        /// <summary>
        /// Supplies the chapter lists, unread counts, the clicked book and chapter, the atlas and
        /// pool, and the scene change requests used throughout.
        /// </summary>
        [SerializeField]
        private BookShelfController controller_ = null;

        /// <summary>
        /// Shelf view that is cleared and refilled by each shelf state and updated in place by
        /// OpenBook when the server opens a story.
        /// </summary>
        [SerializeField]
        private BookShelfList book_shelf_list = null;
        /// <summary>
        /// Popup for read rewards and newly opened characters; the check states poll its
        /// is_active_popup flag to show entries one at a time.
        /// </summary>
        [SerializeField]
        private StoryReadPopup popup = null;
        /// <summary>
        /// Anchor that ActivateUIButton re-parents the chosen left-hand button under; the
        /// right-hand anchor below works the same way.
        /// </summary>
        [SerializeField]
        private Transform button_left_top_position_trans = null;
        [SerializeField]
        private Transform button_right_top_position_trans = null;

        /// <summary>
        /// Pairs a shelf button with its unread badge so RefreshBadge and ActivateUIButton can
        /// treat each of the four buttons as one unit.
        /// </summary>
        [Serializable]
        class ButtonWithBadge
        {
            public BadgeNum badge_ = null;
            public Academy.UI.DecisionButton button_ = null;
        }

        [SerializeField]
        private ButtonWithBadge read_newest_story_ = null;
        [SerializeField]
        private ButtonWithBadge goto_story_page_ = null;
        [SerializeField]
        private ButtonWithBadge goto_tutorial_page_ = null;
        [SerializeField]
        private ButtonWithBadge goto_special_page_ = null;

        /// <summary>
        /// Shows the grimoire key count set in RefreshBadge; its parent object is shown only on the
        /// grimoire shelf.
        /// </summary>
        [SerializeField]
        private UILabel gurimoire_key_label = null;

        /// <summary>
        /// Background widget that LoadBackground deletes, recreates and fills for the current
        /// shelf.
        /// </summary>
        [SerializeField]
        private Academy.Common.SetBinderTexture background = null;

        /// <summary>
        /// Confirmation popup opened by CheckBuyStoryState, in item mode for grimoire books and in
        /// amethyst mode otherwise.
        /// </summary>
        [SerializeField]
        private BookShelfOpenStoryPopup open_story_popup = null;

        /// <summary>
        /// Written on entry to MainStoryState, TutorialState and MainSpStoryState; starts as the
        /// story shelf.
        /// </summary>
        private ShelfType current_shelf_type_ = ShelfType.kShelfTypeStoryShelf;
        /// <summary>
        /// Set by the bookmark and read-again popups in SetupReadState. GotoStoryScene passes it as
        /// the third argument of StoryManager.SetStoryNumber.
        /// </summary>
        private bool continue_story_ = false;

        /// <summary>
        /// Created once in InitSceneState and reused for every read start. MainState resets useType
        /// to 0, UseItemReadStart sets it to 1, and StoryReadStartAPIState fills chapter and story
        /// just before sending.
        /// </summary>
        private API.StoryReadStartAPI.Post read_post_param_ = null;

        /// <summary>
        /// Set by BookSelectState from the user's story data and cleared by MainState. IsBuyable
        /// and StoryReadStartAPIState dereference it, so they rely on a book having been selected
        /// first.
        /// </summary>
        private API.Chapter click_chapter_data_ = null;
        /// <summary>
        /// Read-only view of the selected episode for callers outside this class.
        /// </summary>
        public API.Episode click_story_data { get { return click_story_data_; } }
        private API.Episode click_story_data_ = null;

        /// <summary>
        /// Number of Adv:SetupEncounter calls found in the downloaded Lua script. Download resets
        /// it to 0 and IsCheckBattleCount compares it with the episode's enemy list.
        /// </summary>
        private int story_battle_count_for_lua_ = 0;

        /// <summary>
        /// Prefab cloned on first use by EventPrintInstance; the clone lives in event_print_obj_.
        /// </summary>
        [SerializeField]
        private SpecialEventPrintObject event_print_prefab_ = null;
        private SpecialEventPrintObject event_print_obj_ = null;

        /// <summary>
        /// StateManager名取得
        /// </summary>
        public string PoolName
        {
            // GetType().ToString() gives the namespace-qualified type name, for example
            // Academy.BookShelf.BookShelfState, which InitPoolAsync hands to
            // controller_.PoolCreate as the pool's name.
            get { return GetType().ToString(); }
        }
        public string StateName
        {
            get { return this.mainState.ToString(); }
        }

        protected override void onAwake()
        {
            // Registers this object as the owner the states read as state_machine.owner; this has
            // to happen before onStart enters the first state.
            SetOwner(this);
        }

        protected override void onStart()
        {
            // Every visit to the scene starts from InitSceneState, which in turn starts the chain
            // of loading states.
            this.SetState<InitSceneState>();
        }

        protected override void onUpdate()
        {
            // Forwards each update to the current state's OnProc; StartChangeSceneState depends on
            // this to poll the fade.
            mainState.OnProc();
        }

        /// <summary>
        /// The last selected book is kept only when leaving for the grimoire member select or story
        /// scene, so that returning reopens the same shelf. Any other exit resets it to (-1, -1).
        /// </summary>
        protected override void onRelease()
        {
            base.onRelease();

            switch (GameSystem.scene_manager.next_scene_id)
            {
                case (int)Common.SceneName.GrimoireMemberSelect:
                case (int)Common.SceneName.Story:
                    break;
                default:
                    AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(-1, -1);
                    break;
            }

            // Both scroll-fix flags are cleared on every exit, whichever scene comes next, so the
            // page handlers have to set them again on the next visit.
            AppGameData.temporary.fix_book_shelf_scroll_ = false;
            AppGameData.temporary.fix_book_shelf_header_scroll_ = false;

            // The object made by EventPrintInstance was parented under this transform, so it is
            // destroyed here and the reference cleared along with the prefab.
            event_print_prefab_ = null;
            if (event_print_obj_ != null)
            {
                GameObject.Destroy(event_print_obj_.gameObject);
                event_print_obj_ = null;
            }

            // Undoes the handler registered by SetBackButton in InitSceneState.
            GameSystem.header.ResetBackButton();
        }

        /// <summary>
        /// バックボタン
        /// </summary>
        private void OnBackButton(int flag)
        {
            // Slides the back button out and resets it once the animation ends, before the scene
            // change begins.
            GameSystem.header.BackButtonAnimation(false, () =>
            {
                GameSystem.header.ResetBackButton();
            });

            // Back returns to the battle select (random expedition) or special event top only when the screen was
            // entered from one of them; every other origin goes to MyRoom.
            int target = GameSystem.scene_manager.before_scene_id;
            int next_scene = (int)Common.SceneName.MyRoom;
            if( target == (int)Common.SceneName.BattleSelect || target == (int)Common.SceneName.SpecialEvent ) {
                next_scene = target;
            }

            // For example, entering from SpecialEvent returns there, while entering from the Story
            // scene leads to MyRoom.
            controller_.StartChangeScene((Common.SceneName)next_scene);
        }

        /// <summary>
        /// 物語のページに移行
        /// </summary>
        private void OnStoryPage(int flag)
        {
            // Clears both scroll flags, unlike the tutorial and grimoire handlers, which set
            // fix_book_shelf_scroll_. Then it fades out, blocks all buttons and hides the back
            // button so MainStoryState can rebuild the shelf behind the fade.
            AppGameData.temporary.fix_book_shelf_scroll_ = false;
            AppGameData.temporary.fix_book_shelf_header_scroll_ = false;
            GameSystem.fade_controller.FadeOut(1000, 1.0f, 0.3f);
            GameSystem.button_controller.OutButtonFlagAll();
            GameSystem.header.BackButtonAnimation(false, null);
            SetState<MainStoryState>();
        }
        /// <summary>
        /// 冒険の基礎のページに移行
        /// </summary>
        private void OnTutorialPage(int flag)
        {
            // Same sequence as OnStoryPage except that fix_book_shelf_scroll_ is set to true, and
            // the target is TutorialState.
            AppGameData.temporary.fix_book_shelf_scroll_ = true;
            AppGameData.temporary.fix_book_shelf_header_scroll_ = false;
            GameSystem.fade_controller.FadeOut(1000, 1.0f, 0.3f);
            GameSystem.button_controller.OutButtonFlagAll();
            GameSystem.header.BackButtonAnimation(false, null);
            SetState<TutorialState>();
        }
        /// <summary>
        /// グリモワールのページに移行
        /// </summary>
        private void OnSpecialPage(int flag)
        {
            // Same sequence as OnTutorialPage, targeting the grimoire shelf in MainSpStoryState.
            AppGameData.temporary.fix_book_shelf_scroll_ = true;
            AppGameData.temporary.fix_book_shelf_header_scroll_ = false;
            GameSystem.fade_controller.FadeOut(1000, 1.0f, 0.3f);
            GameSystem.button_controller.OutButtonFlagAll();
            GameSystem.header.BackButtonAnimation(false, null);
            SetState<MainSpStoryState>();
        }

        /// <summary>
        /// Rebuilds the background for a shelf. It deletes the old texture, waits a frame, creates
        /// a new one, and loads the file that TextureList.GetFileName maps bg_tag to, applying it
        /// in the load callback. The callers wait on this coroutine, so the shelf only moves on to
        /// SetupBookShelfState once the background is in place.
        /// </summary>
        private IEnumerator LoadBackground(string bg_tag)
        {
            background.DeleteTexture();
            yield return 0;

            background.CreateTexture();
            var load = background.LoadTexture(TextureList.GetFileName(bg_tag), (SetBinderTexture p) =>
            {
                p.Apply();
            });
            yield return StartCoroutine(load);

            // LoadTexture may return before the texture is ready, so wait until the status reaches
            // End.
            while (background.Status < SetBinderTexture.LoadStatus.End)

            {
                yield return true;
            }

            // After the texture is ready, the aspect-ratio resize component on the background is
            // switched off if it is enabled.
            var resize = background.GetComponent<AdjustWidgetSizeByAspectRatio>();
            if (resize != null && resize.enabled)
            {
                resize.enabled = false;
            }

            yield return 0;
        }

        /// <summary>
        /// Reads fresh unread counts from controller_ each time it is called. The newest-read and
        /// story buttons both show the story count, and the story and grimoire badges are visible
        /// only when their count is above 0. It also refreshes the grimoire key label from the
        /// user's item data.
        /// </summary>
        private void RefreshBadge(ButtonType type)
        {
            int story_unread = controller_.GetUnreadStoryCount();
            int tutorial_unread = controller_.GetUnreadTutorialCount();
            int special_unread = controller_.GetUnreadSpecialCount();

            read_newest_story_.badge_.BadgeActiveSet(story_unread > 0);
            read_newest_story_.badge_.BadgeNumSet(story_unread);

            goto_story_page_.badge_.BadgeActiveSet(story_unread > 0);
            goto_story_page_.badge_.BadgeNumSet(story_unread);

            goto_tutorial_page_.badge_.BadgeActiveSet(tutorial_unread > 0);
            goto_tutorial_page_.badge_.BadgeActiveSet(false);
            goto_tutorial_page_.badge_.BadgeNumSet(tutorial_unread);

            goto_special_page_.badge_.BadgeActiveSet(special_unread > 0);
            goto_special_page_.badge_.BadgeNumSet(special_unread);

            gurimoire_key_label.text = GameSystem.user.item_data.grimoire_key.ToString();
        }

        /// <summary>
        /// Decides whether a locked episode can still be opened by paying, which BookSelectState
        /// and SetupReadState use to allow or refuse reading. For an episode with skipReadEndFlag
        /// 1, it returns true if the episode's status is not 0 and it has an item cost or an
        /// amethyst cost. For other episodes, it returns true only when this episode is unopened
        /// and the episode before it is opened. Introductory episodes never qualify.
        /// </summary>
        private bool IsBuyable(API.Episode episode)
        {
            // Example: status 1, itemId 5, itemQuantity 1 gives true; the same episode with status
            // 0 gives false before the costs are looked at.
            if (episode.skipReadEndFlag == 1)
            {
                if (episode.status == 0)
                {
                    return false;
                }
                if (episode.itemId > 0 && episode.itemQuantity > 0)
                {
                    return true;
                }
                else if (episode.amethyst > 0)
                {
                    return true;
                }
            }
            else
            {
                if (episode.introductionFlag == 1)
                {
                    return false;
                }

                // The previous episode is looked up by id minus 1 in the clicked chapter first.
                // For the first episode of a chapter it falls back to the last entry of the
                // chapter whose id is one lower.
                API.Episode prev_episode = click_chapter_data_.storys.Find(p => p.id == episode.id - 1);
                if (prev_episode == null)
                {
                    List<API.Chapter> chapters = GameSystem.user.story_data.chapters_info_;
                    API.Chapter prev_chapter = chapters.Find(p => p.id == click_chapter_data_.id - 1);
                    if (prev_chapter != null)
                    {
                        prev_episode = prev_chapter.storys[prev_chapter.storys.Count - 1];
                    }
                }

                // Example: episode 3 with status 0 after episode 2 with status 1 gives true; if
                // episode 2 still has status 0, the result is false. With no previous episode at
                // all, an unopened episode counts as buyable.
                if (prev_episode != null)
                {
                    if (prev_episode.status != 0 && episode.status == 0)
                    {
                        return true;
                    }
                }
                else if (episode.status == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the Lua script holds as many encounter calls as the server lists enemies. For
        /// example, 3 calls and an enemyList of 3 entries pass; 2 against 3 makes Download show the
        /// inconsistency popup.
        /// </summary>
        private bool IsCheckBattleCount()
        {
            return this.story_battle_count_for_lua_ == this.click_story_data_.enemyList.Count;
        }

        /// <summary>
        /// Final step before leaving for the Story scene, reached from StoryReadStartAPIState or
        /// directly from the bookmark popup. In every branch it stores the chapter display number
        /// and episode as the last selected book, which onRelease keeps for the Story scene and
        /// SetupSceneState uses on return to reopen the same shelf.
        /// </summary>
        private void GotoStoryScene()
        {
            int chap = controller_.click_chapter_disp;
            BookData book_data = controller_.click_book_data;

            // The black backdrop is removed and the shelf music is stopped before the scene change
            // is requested.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            AtomAudioPlayer.StopBGM();

            if (book_data.is_introduce)
            {
                // Last Select Book Data.
                int chapter = chap;
                int episode = book_data.episode_id;
                AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(chapter, episode);

                // Introductory books are started by episode alone and ignore continue_story_. The
                // other two branches pass chapter, episode and the continue flag to SetStoryNumber
                // in the same way.
                StoryManager.SetIntroduceStory(episode);
                controller_.StartChangeScene(SceneName.Story, 0);
            }
            else if (book_data.is_grioire)
            {
                // Last Select Book Data.
                int chapter = chap;
                int episode = book_data.episode_id;
                AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(chapter, episode);

                StoryManager.SetStoryNumber(chapter, episode, continue_story_);
                controller_.StartChangeScene(SceneName.Story, 0);
            }
            else
            {
                // Last Select Book Data.
                int chapter = chap;
                int episode = book_data.episode_id;
                AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(chapter, episode);

                StoryManager.SetStoryNumber(chapter, episode, continue_story_);
                controller_.StartChangeScene(SceneName.Story, 0);
            }
        }

        /// <summary>
        /// First hides all four buttons and calls OutLayer on them, then re-parents only the two
        /// requested ones under the corner anchors and shows them. Passing kButtonTypeNone for a
        /// corner leaves it empty. For example, the tutorial shelf without grimoire stories passes
        /// None and the story button, so only the right corner shows a button.
        /// </summary>
        private void ActivateUIButton(ButtonType top_left, ButtonType top_right)
        {
            {
                Transform target = GetUITransform(ButtonType.kButtonTypeNewestReadStory);
                if(target) target.gameObject.SetActive(false);

                target = GetUITransform(ButtonType.kButtonTypeStoryShelf);
                if (target) target.gameObject.SetActive(false);

                target = GetUITransform(ButtonType.kButtonTypeTutorialShelf);
                if (target) target.gameObject.SetActive(false);

                target = GetUITransform(ButtonType.kButtonTypeSpecialShelf);
                if (target) target.gameObject.SetActive(false);

                read_newest_story_.button_.OutLayer();
                goto_story_page_.button_.OutLayer();
                goto_tutorial_page_.button_.OutLayer();
                goto_special_page_.button_.OutLayer();
            }

            {
                Transform target = null;
                Transform pos_trans = null;

                target = GetUITransform(top_left);
                if (target != null)
                {
                    pos_trans = button_left_top_position_trans;

                    // Re-parenting rather than moving lets the same button object appear in either
                    // corner; resetting position, rotation and scale keeps it exactly on the
                    // anchor whatever its previous parent was.
                    target.parent = pos_trans;
                    target.localPosition = Vector3.zero;
                    target.localRotation = Quaternion.identity;
                    target.localScale = Vector3.one;
                    target.gameObject.SetActive(true);
                }
                target = GetUITransform(top_right);
                if (target != null)
                {
                    pos_trans = button_right_top_position_trans;

                    target.parent = pos_trans;
                    target.localPosition = Vector3.zero;
                    target.localRotation = Quaternion.identity;
                    target.localScale = Vector3.one;
                    target.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Maps a ButtonType to its button's transform; kButtonTypeNone and any other value give
        /// null, which ActivateUIButton treats as nothing to show.
        /// </summary>
        private Transform GetUITransform(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.kButtonTypeNewestReadStory:
                    return read_newest_story_.button_.transform;
                case ButtonType.kButtonTypeStoryShelf:
                    return goto_story_page_.button_.transform;
                case ButtonType.kButtonTypeTutorialShelf:
                    return goto_tutorial_page_.button_.transform;
                case ButtonType.kButtonTypeSpecialShelf:
                    return goto_special_page_.button_.transform;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the print object on first access, parented under this object with an identity
        /// local transform, and returns the same instance afterwards. CheckPrintState is the
        /// caller, and onRelease destroys the instance.
        /// </summary>
        SpecialEventPrintObject EventPrintInstance
        {
            get
            {
                if (event_print_obj_ == null)
                {
                    event_print_obj_ = Instantiate(event_print_prefab_);
                    event_print_obj_.transform.parent = this.transform;
                    event_print_obj_.transform.localPosition = Vector3.zero;
                    event_print_obj_.transform.localRotation = Quaternion.identity;
                    event_print_obj_.transform.localScale = Vector3.one;
                }
                return event_print_obj_;
            }
        }

        /// <summary>
        /// 初期化状態
        /// </summary>
        public class InitSceneState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Wires the three page buttons to their handlers, creates the shared read-start
            /// request with useType 0, and starts InitPoolAsync, which moves the machine on once
            /// the pool exists. The coroutine only runs up to its first yield before OnEnter
            /// continues, so the BGM, header title, back button and launcher are set up while the
            /// atlas is still loading.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();

                // イベント登録
                BookShelfState owner = state_machine.owner;
                owner.goto_story_page_.button_.SetDelegate(owner.OnStoryPage);
                owner.goto_tutorial_page_.button_.SetDelegate(owner.OnTutorialPage);
                owner.goto_special_page_.button_.SetDelegate(owner.OnSpecialPage);
                owner.goto_story_page_.button_.OutLayer();
                owner.goto_tutorial_page_.button_.OutLayer();
                owner.goto_special_page_.button_.OutLayer();

                // POST生成
                owner.read_post_param_ = new API.StoryReadStartAPI.Post();
                owner.read_post_param_.useType = 0;

                // プールを生成
                state_machine.StartCoroutine(InitPoolAsync());

				// 本棚BGMを再生
                AtomAudioPlayer.PlayBGM("BGM_BOOKSHELF", true);

                // ヘッダーセット
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.BookShelf);

                // バックボタン、ホームボタン設定
                GameSystem.header.SetBackButton(owner.OnBackButton, 0, 2);

                // ランチャー設定
                GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.Story,null);
            }
            public override void OnProc() {}
            public override void OnExit(){}

            /// <summary>
            /// The order matters: the pool is created only after the atlas has loaded and the back
            /// button has stopped moving. The shelf list is initialised after the pool, and only
            /// then does the story info request start.
            /// </summary>
            private IEnumerator InitPoolAsync()
            {
                BookShelfState owner = state_machine.owner;

                GameSystem.header.BackButtonAnimation(false, null);

                // Atlasをロード.
                yield return state_machine.StartCoroutine(owner.controller_.LoadAtlas());

                // 戻るボタン移動開始待ち.
                while (GameSystem.header.BackButtonAnimaIsMove())
                {
                    yield return 0;
                }

                //プールを生成
                owner.controller_.PoolCreate(owner.PoolName, owner.controller_.gameObject, false);
                
                owner.book_shelf_list.Initialize();
                
                state_machine.SetState<LoadStoryInfoAPIState>();
            }
        }

        /// <summary>
        /// 物語API
        /// </summary>
        private class LoadStoryInfoAPIState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Blocks all buttons and fetches the story list; the result is handled by the
            /// RequestSuccess and RequestFailure overrides below.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();
                StoryInfoAPI();
            }
            public override void OnExit() { }

            /// <summary>
            /// Shared by the first attempt and each retry from OnCloseErrorPopup, so a failure can
            /// be retried any number of times.
            /// </summary>
            private void StoryInfoAPI()
            {
                //アクティブにするとこのモジュールが終了するときに非アクティブになる
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.StoryInfoAPI request = new API.StoryInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<BaseAPIRequest, API.StoryList>(request));
            }

            /// <summary>
            /// After a success the flow moves on to the user info request.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.SetState<MyRoomInfoConnectionState>();
            }

            /// <summary>
            /// Shows an error popup whose close handler, OnCloseErrorPopup, sends the same request
            /// again; there is no other way out of this state.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.FadeOn(0, GameSystem.fade_controller.FadeAlpha());
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 400, null, OnCloseErrorPopup, ConsumptionStoryAmethystAmount);
            }

            private void OnCloseErrorPopup(int f)
            {
                GameSystem.fade_controller.FadeOn(ConsumptionStoryAmethystAmount, GameSystem.fade_controller.FadeAlpha());

                StoryInfoAPI();
            }
        }

        /// <summary>
        /// マイルーム情報取得
        /// </summary>
        private class MyRoomInfoConnectionState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Pushes a button layer while the user info request runs. The layer is popped again on
            /// success and in the failure popup's handler, so both paths leave the layers balanced.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.NextLayer();

                API.UserInfoAPI request = new API.UserInfoAPI(state_machine);
                state_machine.StartCoroutine(Request<API.UserInfoAPI.PostParam, API.UserInfoDataList>(request));
            }
            public override void OnExit() { }

            /// <summary>
            /// On success the flow continues with opening grimoire chapters in
            /// StoryOpenBookAPIState.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.button_controller.BackLayer();
                state_machine.SetState<StoryOpenBookAPIState>();
            }

            /// <summary>
            /// Closing the error popup pops the layer pushed in OnEnter and asks for this same
            /// state again, which repeats the request.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);
                ButtonTemplate.DelegateFlag func = (int in_error_code) =>
                {
                    GameSystem.button_controller.BackLayer();
                    state_machine.SetState<MyRoomInfoConnectionState>();
                };
				API.ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, func, ConsumptionStoryAmethystAmount);
            }
        }

        #region OpenBook
        /// <summary>
        /// 本棚に並べる物語を開放
        /// </summary>
        private class StoryOpenBookAPIState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Chapters are scanned upward from id 1001, checking only episode 1 of each.
            /// </summary>
            private const int OpenChapterId = 1001;
            private const int OpenEpisodeId = 1;
            private int target_chapter_id = 0;
            private API.Chapter target_chapter_ = null;
            private API.Episode target_episode_ = null;
            /// <summary>
            /// Restarts the scan from the first grimoire chapter each time the state is entered.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("StoryOpenBookAPIState");
                target_chapter_id = OpenChapterId;

                CheckOpenGurimoireChapters();
            }

            public override void OnExit()
            {
                target_chapter_ = null;
                target_episode_ = null;
            }

            /// <summary>
            /// Walks grimoire chapters in id order. If episode 1 of a chapter is unopened, it asks
            /// the server to open it, and RequestSuccess continues with the next id; if it is
            /// already opened, it moves to the next id directly. The scan ends at the first id with
            /// no chapter or no episode 1. Example: 1001 opened, 1002 unopened, no 1003 gives one
            /// request for 1002 and then IntroduceOpenBookAPIState.
            /// </summary>
            private void CheckOpenGurimoireChapters()
            {
                List<API.Chapter> chapters = GameSystem.user.story_data.chapters_info_;
                target_chapter_ = chapters.Find(p => p.id == target_chapter_id);
                target_episode_ = target_chapter_ != null ? target_chapter_.storys.Find(p => p.id == OpenEpisodeId) : null;

                if (target_episode_ != null)
                {
                    if (target_episode_.status == 0)
                    {
                        GameSystem.button_controller.OutButtonFlagAll();
                        StoryOpenBookAPI();
                    }
                    else
                    {
                        target_chapter_id++;
                        CheckOpenGurimoireChapters();
                    }
                }
                else
                {
                    state_machine.SetState<IntroduceOpenBookAPIState>();
                }
            }

            /// <summary>
            /// The request names the chapter currently being scanned and episode 1.
            /// </summary>
            private void StoryOpenBookAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.StoryOpenBookAPI request = new API.StoryOpenBookAPI(state_machine);
                API.StoryOpenBookAPI.Post post = new API.StoryOpenBookAPI.Post();
                post.chapter = target_chapter_id; post.story = OpenEpisodeId;
                request.SetPostParam(post);

                state_machine.StartCoroutine(Request<API.StoryOpenBookAPI.Post, API.StoryOpenBookAPI.Response>(request));
            }

            /// <summary>
            /// The local status is set to 1 and the shelf updated in place so the rest of the scan
            /// and later IsBuyable checks see the chapter as opened without fetching the story list
            /// again.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                target_episode_.status = 1;
                state_machine.owner.book_shelf_list.OpenBook(target_chapter_.chapterDisp, target_episode_.id);

                target_chapter_id++;
                CheckOpenGurimoireChapters();
            }

            /// <summary>
            /// StoryApiNotOpenBook leaves the scene through OnBackToScene. Any other error retries
            /// from the same chapter id, because target_chapter_id has not been advanced yet.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                switch (in_response.code)
                {
                    case (int)Common.ErrorCode.StoryApiNotOpenBook:
                        {
                            GameSystem.fade_controller.FadeOn(0, GameSystem.fade_controller.FadeAlpha());
                            API.ErrorCodeList.ErrorCodePopup(in_response.code, 400, null, OnBackToScene, ConsumptionStoryAmethystAmount);
                            break;
                        }
                    default:
                        {
                            GameSystem.fade_controller.FadeOn(0, GameSystem.fade_controller.FadeAlpha());
                            API.ErrorCodeList.ErrorCodePopup(in_response.code, 400, null, OnReTry, ConsumptionStoryAmethystAmount);
                            break;
                        }
                }
            }

            /// <summary>
            /// Returns to the previous scene unless that scene was MyRoom or this scene itself, in
            /// which case it goes to MyRoom. For example, arriving from BattleSelect returns to
            /// BattleSelect.
            /// </summary>
            void OnBackToScene(int f)
            {
                int before_scene = GameSystem.scene_manager.before_scene_id;

                if (before_scene == (int)SceneName.MyRoom || before_scene == GameSystem.scene_manager.current_scene_id)
                {
                    state_machine.owner.controller_.StartChangeScene(SceneName.MyRoom);
                }
                else
                {
                    state_machine.owner.controller_.StartChangeScene((SceneName)before_scene);
                }
            }

            /// <summary>
            /// Resumes the scan at the chapter that failed.
            /// </summary>
            void OnReTry(int f)
            {
                CheckOpenGurimoireChapters();
            }
        }

        /// <summary>
        /// 入門の物語API
        /// </summary>
        private class IntroduceOpenBookAPIState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Introductory episodes live in the fixed chapter 1000, unlike the grimoire chapters
            /// scanned upward from 1001.
            /// </summary>
            private const int target_chapter_id_ = 1000;
            private API.Chapter target_chapter_ = null;
            private API.Episode target_episode_ = null;
            private List<int> temp_target_chapters_ = new List<int>();
            /// <summary>
            /// Hands straight over to SetupSceneState.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("IntroduceOpenBookAPIState");

                state_machine.SetState<SetupSceneState>();
            }

            public override void OnExit()
            {
                target_chapter_ = null;
                target_episode_ = null;
            }

            /// <summary>
            /// Takes episode ids one at a time from temp_target_chapters_, removing each before it
            /// is handled. Unopened ones are opened through the API, and the rest are skipped. An
            /// empty queue ends the loop in SetupSceneState.
            /// </summary>
            private void CheckOpenChapters()
            {
                if (temp_target_chapters_.Count == 0)
                {
                    state_machine.SetState<SetupSceneState>();
                    return;
                }

                List<API.Chapter> chapters = GameSystem.user.story_data.chapters_info_;
                target_chapter_ = chapters.Find(p => p.id == target_chapter_id_);
                target_episode_ = target_chapter_ != null ? target_chapter_.storys.Find(p => p.id == temp_target_chapters_[0]) : null;

                temp_target_chapters_.RemoveAt(0);

                if (target_episode_ != null && target_episode_.status == 0)
                {
                    GameSystem.button_controller.OutButtonFlagAll();
                    StoryOpenBookAPI();
                }
                else
                {
                    CheckOpenChapters();
                }
            }

            /// <summary>
            /// Posts chapter 1000 with the episode picked by CheckOpenChapters.
            /// </summary>
            private void StoryOpenBookAPI()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.StoryOpenBookAPI request = new API.StoryOpenBookAPI(state_machine);
                API.StoryOpenBookAPI.Post post = new API.StoryOpenBookAPI.Post();
                post.chapter = target_chapter_id_; post.story = target_episode_.id;
                request.SetPostParam(post);

                state_machine.StartCoroutine(Request<API.StoryOpenBookAPI.Post, API.StoryOpenBookAPI.Response>(request));
            }

            /// <summary>
            /// Marks the episode opened locally, updates the shelf, and continues with the next
            /// queued id.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                target_episode_.status = 1;
                state_machine.owner.book_shelf_list.OpenBook(target_chapter_.chapterDisp, target_episode_.id);

                CheckOpenChapters();
            }

            /// <summary>
            /// Unlike StoryOpenBookAPIState, a StoryApiNotOpenBook error here just skips to the
            /// next queued episode; other errors show a popup whose close handler calls OnReTry.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                switch (in_response.code)
                {
                    case (int)Common.ErrorCode.StoryApiNotOpenBook:
                        {
                            CheckOpenChapters();
                            break;
                        }
                    default:
                        {
                            GameSystem.fade_controller.FadeOn(0, GameSystem.fade_controller.FadeAlpha());
                            API.ErrorCodeList.ErrorCodePopup(in_response.code, 400, null, OnReTry, ConsumptionStoryAmethystAmount);
                            break;
                        }
                }
            }

            /// <summary>
            /// Same fallback as in StoryOpenBookAPIState: the previous scene, or MyRoom when the
            /// previous scene was MyRoom or this scene.
            /// </summary>
            private void OnBackToScene(int f)
            {
                int before_scene = GameSystem.scene_manager.before_scene_id;

                if (before_scene == (int)SceneName.MyRoom || before_scene == GameSystem.scene_manager.current_scene_id)
                {
                    state_machine.owner.controller_.StartChangeScene(SceneName.MyRoom);
                }
                else
                {
                    state_machine.owner.controller_.StartChangeScene((SceneName)before_scene);
                }
            }

            /// <summary>
            /// The failed episode was already removed from the queue, so the retry continues with
            /// the next one.
            /// </summary>
            private void OnReTry(int f)
            {
                CheckOpenChapters();
            }
        }
        #endregion OpenBook

        /// <summary>
        /// 本棚生成をする前に状態を判定する
        /// </summary>
        private class SetupSceneState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Chooses the first shelf to show from AppGameData.temporary.last_select_book_data_.
            /// </summary>
            public override void OnEnter()
            {
                NextState();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Chapter 0 or 999 opens the tutorial shelf, chapter 1000 or above opens the grimoire
            /// shelf, and anything else, or no data, opens the story shelf. For example, returning
            /// from a story in chapter 1002 reopens the grimoire shelf, while the (-1, -1) that
            /// onRelease stores for other exits falls through to the story shelf.
            /// </summary>
            void NextState()
            {
                TemporaryLastBookData lastData = AppGameData.temporary.last_select_book_data_;
                if (lastData != null)
                {
                    if (lastData.chapter == 0 || lastData.chapter == 999)
                    {
                        state_machine.SetState<TutorialState>();
                    }
                    else if (lastData.chapter >= 1000)
                    {
                        state_machine.SetState<MainSpStoryState>();
                    }
                    else
                    {
                        state_machine.SetState<MainStoryState>();
                    }
                }
                else
                {
                    state_machine.SetState<MainStoryState>();
                }
            }
        }

        /// <summary>
        /// 物語のページ
        /// </summary>
        public class MainStoryState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Blocks input and shows the loading icon while Count rebuilds the shelf. The shelf
            /// type is recorded before the rebuild so that GetReadWarningText sees the right shelf
            /// afterwards.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("Goto MainStoryState");
                GameSystem.button_controller.OutButtonFlagAll();
                state_machine.owner.goto_story_page_.button_.OutLayer();
                state_machine.owner.goto_tutorial_page_.button_.OutLayer();
                state_machine.owner.goto_special_page_.button_.OutLayer();

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                state_machine.owner.current_shelf_type_ = ShelfType.kShelfTypeStoryShelf;
				
				state_machine.StartCoroutine(Count());
            }
            
            public override void OnProc()
            {
                base.OnProc();
            }
            
            /// <summary>
            /// The loading icon shown on entry is hidden when the state is left, and the list's
            /// position is reset.
            /// </summary>
            public override void OnExit()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                state_machine.owner.book_shelf_list.ResetPosition();
            }
            
			/// <summary>
			/// Waits 0.3 seconds, sets the title and places buttons: tutorial and grimoire when
			/// grimoire stories are released, otherwise newest-read and tutorial. It then hides the
			/// key label, refreshes the badges, clears the list and fills it with a copy of the
			/// story chapters. Only after the background has loaded does it move on to
			/// SetupBookShelfState.
			/// </summary>
			private IEnumerator Count()
            {
                yield return new WaitForSeconds(0.3f);
        
                // ヘッダーセット
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.BookShelf);
        
                BookShelfState owner = state_machine.owner;
        
                // Button配置
                if (owner.controller_.IsReleaseSpStory)
                {
                    owner.ActivateUIButton(ButtonType.kButtonTypeTutorialShelf, ButtonType.kButtonTypeSpecialShelf);
                }
                else
                {
                    owner.ActivateUIButton(ButtonType.kButtonTypeNewestReadStory, ButtonType.kButtonTypeTutorialShelf);
                }
        
                owner.gurimoire_key_label.transform.parent.gameObject.SetActive(false);
        
                // One frame after ActivateUIButton shows the buttons, OutLayer is called again on
                // all four.
                yield return 0;
                owner.read_newest_story_.button_.OutLayer();
                owner.goto_story_page_.button_.OutLayer();
                owner.goto_tutorial_page_.button_.OutLayer();
                owner.goto_special_page_.button_.OutLayer();
        
                // バッチの設定
                owner.RefreshBadge(ButtonType.kButtonTypeStoryShelf);
        
                IEnumerator clear = owner.book_shelf_list.Clear();
                yield return state_machine.StartCoroutine(clear);
                owner.book_shelf_list.Setup(owner.controller_.story_chapters.ToList());
                yield return state_machine.StartCoroutine(owner.LoadBackground("BOOKSHELF_BG"));

                state_machine.SetState<SetupBookShelfState>();
            }
        }

        /// <summary>
        /// 冒険の基礎
        /// </summary>
        public class TutorialState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Same entry sequence as MainStoryState, recording the tutorial shelf as current.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("Goto TutorialState");
                GameSystem.button_controller.OutButtonFlagAll();
                state_machine.owner.goto_story_page_.button_.OutLayer();
                state_machine.owner.goto_tutorial_page_.button_.OutLayer();
                state_machine.owner.goto_special_page_.button_.OutLayer();

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                state_machine.owner.current_shelf_type_ = ShelfType.kShelfTypeTutorialShelf;

                state_machine.StartCoroutine(Count());
            }
            
            public override void OnProc()
            {
                base.OnProc();
            }
            public override void OnExit()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                state_machine.owner.book_shelf_list.ResetPosition();
            }
            
            /// <summary>
            /// Mirrors MainStoryState.Count with the tutorial title and chapter list. Buttons are
            /// grimoire and story when grimoire stories are released, otherwise only the story
            /// button on the right.
            /// </summary>
            private IEnumerator Count()
            {
                yield return new WaitForSeconds(0.3f);

                // ヘッダーセット
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Tutorial);

                BookShelfState owner = state_machine.owner;

                //ボタン配置
                if (owner.controller_.IsReleaseSpStory)
                {
                    owner.ActivateUIButton(ButtonType.kButtonTypeSpecialShelf, ButtonType.kButtonTypeStoryShelf);
                }
                else
                {
                    owner.ActivateUIButton(ButtonType.kButtonTypeNone, ButtonType.kButtonTypeStoryShelf);
                }

                owner.gurimoire_key_label.transform.parent.gameObject.SetActive(false);
                
                yield return 0;
                owner.read_newest_story_.button_.OutLayer();
                owner.goto_story_page_.button_.OutLayer();
                owner.goto_tutorial_page_.button_.OutLayer();
                owner.goto_special_page_.button_.OutLayer();

                // バッチの設定
                owner.RefreshBadge(ButtonType.kButtonTypeTutorialShelf);
                
                IEnumerator clear = owner.book_shelf_list.Clear();
                yield return state_machine.StartCoroutine(clear);
                
                owner.book_shelf_list.Setup(owner.controller_.tutorial_chapters.ToList());
                
                yield return state_machine.StartCoroutine(owner.LoadBackground("BOOKSHELF_BG"));
                
                state_machine.SetState<SetupBookShelfState>();
            }
        }

        /// <summary>
        /// グリモワールのページ
        /// </summary>
        public class MainSpStoryState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Same entry sequence as MainStoryState, recording the grimoire shelf as current.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("Goto MainSpStoryState");
                GameSystem.button_controller.OutButtonFlagAll();
                state_machine.owner.goto_story_page_.button_.OutLayer();
                state_machine.owner.goto_tutorial_page_.button_.OutLayer();
                state_machine.owner.goto_special_page_.button_.OutLayer();

                GameSystem.scene_manager.ActiveLoadingIcon(true);
                state_machine.owner.current_shelf_type_ = ShelfType.kShelfTypeSpecialShelf;

                state_machine.StartCoroutine(Count());
            }

            public override void OnProc()
            {
                base.OnProc();
            }

            public override void OnExit()
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                state_machine.owner.book_shelf_list.ResetPosition();
            }

            /// <summary>
            /// Mirrors the other shelf coroutines, but it always places the story and tutorial
            /// buttons, shows the grimoire key label and loads the BOOKSHELF_SP_BG background.
            /// Before moving on, it also waits for the daily print clear request tied to grimoire
            /// story opening.
            /// </summary>
            private IEnumerator Count()
            {
                yield return new WaitForSeconds(0.3f);

                // ヘッダーセット
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Gurimoire);

                BookShelfState owner = state_machine.owner;

                // Button配置
                owner.ActivateUIButton(ButtonType.kButtonTypeStoryShelf, ButtonType.kButtonTypeTutorialShelf);
                owner.gurimoire_key_label.transform.parent.gameObject.SetActive(true);

                yield return 0;
                owner.read_newest_story_.button_.OutLayer();
                owner.goto_story_page_.button_.OutLayer();
                owner.goto_tutorial_page_.button_.OutLayer();
                owner.goto_special_page_.button_.OutLayer();

                // バッチの設定
                owner.RefreshBadge(ButtonType.kButtonTypeSpecialShelf);

                IEnumerator clear = owner.book_shelf_list.Clear();
                yield return state_machine.StartCoroutine(clear);
                owner.book_shelf_list.Setup(owner.controller_.special_chapters.ToList());
                yield return state_machine.StartCoroutine(owner.LoadBackground("BOOKSHELF_SP_BG"));

                yield return state_machine.StartCoroutine(GameSystem.daily_print.PrintClearApi(DailyPrint.DailyPrint.DailyClearKey.Daily_Clear_SpEventStoryOpen)
);

                state_machine.SetState<SetupBookShelfState>();
            }
        }

        /// <summary>
        /// 本棚生成
        /// </summary>
        private class SetupBookShelfState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Starts the coroutine that reveals the finished shelf.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(LoadSync());
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Sets the scroll position first, so it is in place before the fade-in. Then it waits
            /// a frame, waits for any back-button movement to stop, fades in, waits for the fade to
            /// finish, slides the back button in, waits for that, and moves on to the reward check.
            /// </summary>
            private IEnumerator LoadSync()
            {
                state_machine.owner.book_shelf_list.InitScrollPosition();

                yield return 0;

                while (GameSystem.header.BackButtonAnimaIsMove())
                {
                    yield return null;
                }

                GameSystem.fade_controller.FadeIn();

                while (GameSystem.fade_controller.IsFade())
                {
                    yield return null;
                }

                GameSystem.header.BackButtonAnimation(true, null);

                while (GameSystem.header.BackButtonAnimaIsMove())
                {
                    yield return null;
                }

                NextState();
            }
            private void NextState()
            {
                state_machine.SetState<CheckReadRewardState>();
            }
        }

        #region 物語クリア後のポップアップ
        /// <summary>
        /// 物語読みきり報酬のチェック
        /// </summary>
        private class CheckReadRewardState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Starts the coroutine that shows any pending read-end rewards.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(LoadSync());
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Shows one popup per entry in the temporary reward list and waits for each to close
            /// before building the next. The list is cleared only after all of them have been
            /// shown. When at least one popup appeared, a 0.25 second loading pause follows before
            /// CheckOpenCharacterState.
            /// </summary>
            private IEnumerator LoadSync()
            {
                bool activated_popup = false;
                List<API.ReadEndReward> list = AppGameData.temporary.story_chapter_reward_temp_list_;

                if (list.Count > 0)
                {
                    activated_popup = true;
                    
                    foreach( API.ReadEndReward reward in list ) {
                        BookShelfData data = new BookShelfData();
                        data.chapterDisp = reward.chapter;
                        data.rewardName = reward.rewardName;
                        data.rewardQuantity = reward.rewardQuantity;
                        data.rewardType = reward.rewardType;
                        // The chapter title comes from the shelf list by display number, because
                        // the reward carries only the chapter number.
                        data.chapterTitle = state_machine.owner.book_shelf_list.GetCapterTitle(data.chapterDisp);

                        // The popup receives the negation of recompleted together with the
                        // reward's always_readend_reward and to_be_continued_ flags.
                        state_machine.owner.popup.ReadPopupActive(data, !reward.recompleted, reward.always_readend_reward, reward.to_be_continued_ );

                        while (state_machine.owner.popup.is_active_popup)
                        {
                            yield return 0;
                        }
                    }

                    AppGameData.temporary.story_chapter_reward_temp_list_.Clear();
                }

                if (activated_popup)
                {
                    GameSystem.scene_manager.ActiveLoadingIcon(true);
                    yield return new WaitForSeconds(0.25f);
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                }

                NextState();
            }

            private void NextState()
            {
                state_machine.SetState<CheckOpenCharacterState>();
            }
        }

        /// <summary>
        /// 新キャラ開放のポップアップ
        /// </summary>
        private class CheckOpenCharacterState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Starts the coroutine that announces newly opened characters.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(LoadSync());
            }
            public override void OnProc() { }
            public override void OnExit() { }
            
            /// <summary>
            /// Same pattern as the reward check: one popup per character id, each awaited until
            /// closed, then a 0.25 second pause if any was shown. The list is cleared in every
            /// case, even when it was already empty.
            /// </summary>
            private IEnumerator LoadSync()
            {
                bool activated_popup = false;
                
                foreach( int id in AppGameData.temporary.open_character_introduce_temp_list_ ) {
                    activated_popup = true;

                    state_machine.owner.popup.CharacterOpenActive(id);

                    while (state_machine.owner.popup.is_active_popup)
                    {
                        yield return 0;
                    };
                }

                AppGameData.temporary.open_character_introduce_temp_list_.Clear();

                if (activated_popup)
                {
                    GameSystem.scene_manager.ActiveLoadingIcon(true);
                    yield return new WaitForSeconds(0.25f);
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                }

                NextState();
            }

            private void NextState()
            {
                state_machine.SetState<CheckPrintState>();
            }
        }

        

        /// <summary>
        /// プリントの確認
        /// </summary>
        private class CheckPrintState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Starts the coroutine for the daily print and event print checks.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(LoadSync());
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Runs the daily print flow and waits until it reports is_end. If it ended with one of
            /// the listed token or expiry codes, or with -3, the coroutine stops here and the
            /// machine stays in CheckPrintState. Otherwise it runs the special event print task,
            /// then shows the major arcana window if needed, and that window's close callback moves
            /// on to MainState.
            /// </summary>
            private IEnumerator LoadSync()
            {
                GameSystem.daily_print.InScene();

                while (!GameSystem.daily_print.is_end)
                {
                    yield return true;
                }

                switch (GameSystem.daily_print.data_api_code)
                {
                    case (int)Common.ErrorCode.UserApiTokenEmpty: { yield break; }
                    case (int)Common.ErrorCode.UserApiTokenNothing: { yield break; }
                    case (int)Common.ErrorCode.UserApiTokenUnmatch: { yield break; }
                    case (int)Common.ErrorCode.UserApiDataExpired: { yield break; }
                    case -3: { yield break; }
                }

                yield return state_machine.StartCoroutine(SpecialEventPrintProsess.TaskCheck(state_machine.owner, state_machine.owner.EventPrintInstance));

                // 大アルカナの表示確認
                if (GameSystem.instance.major_arcana_arert.CheckAlert(true))
                {
                    GameSystem.instance.major_arcana_arert.OpenWindow(NextState);
                }
                else
                {
                    NextState();
                }
            }

            private void NextState()
            {
                state_machine.SetState<MainState>();
            }
        }
        #endregion 物語クリア後のポップアップ

        /// <summary>
        /// メイン
        /// </summary>
        private class MainState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Idle state in which the shelf takes input. It re-enables all buttons, removes the
            /// black backdrop and resets the page buttons' layers. It also sets useType back to 0
            /// and forgets the clicked chapter and episode, so every selection starts from clean
            /// shared data.
            /// </summary>
            public override void OnEnter()
            {
                Debug.Log("MainState");

                GameSystem.button_controller.ResetButtonFlagAll();
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                BookShelfState owner = state_machine.owner;
                owner.goto_story_page_.button_.ResetLayer();
                owner.goto_tutorial_page_.button_.ResetLayer();
                owner.goto_special_page_.button_.ResetLayer();

                owner.read_post_param_.useType = 0;

                owner.click_chapter_data_ = null;
                owner.click_story_data_ = null;
            }
            public override void OnProc() { }
            public override void OnExit() { }
        }

        /// <summary>
        /// シーン変更開始
        /// </summary>
        public class StartChangeSceneState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Guards OnProc so that the next scene is requested only once.
            /// </summary>
            private bool exit_state_ = false;
            /// <summary>
            /// Starts the fade-out that OnProc waits on; the guard is reset so the state can be
            /// used again.
            /// </summary>
            public override void OnEnter()
            {
                exit_state_ = false;
                GameSystem.fade_controller.FadeOut(ConsumptionStoryAmethystAmount);
            }
            /// <summary>
            /// OnProc runs on each update through onUpdate. Once the fade has finished, the guard
            /// stops NextScene from being called again on later updates. The target scene comes
            /// from controller_.to_scene.
            /// </summary>
            public override void OnProc()
            {
                if (!exit_state_ && !GameSystem.fade_controller.IsFade())
                {
                    GameSystem.scene_manager.NextScene((int)state_machine.owner.controller_.to_scene);
                    exit_state_ = true;
                }
            }
            public override void OnExit() { }
        }

        #region 本棚選択処理
        /// <summary>
        /// 本選択
        /// </summary>
        public class BookSelectState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Copied from the controller on entry so that GetReadWarningText works on the same
            /// book even if the controller's click data changes.
            /// </summary>
            private BookData book_data_ = null;
            private int chapter_id_ = -1;
            /// <summary>
            /// Resolves the clicked book into the user's chapter and episode records. Lookup uses
            /// the chapter id, not the display number, and the episode id. A book with a warning
            /// text that cannot be bought shows a popup and returns to MainState. Any other book
            /// goes on to downloading and then SetupReadState, so a locked book that IsBuyable
            /// accepts still reaches the purchase flow.
            /// </summary>
            public override void OnEnter()
            {
                BookShelfState owner = state_machine.owner;
                chapter_id_ = owner.controller_.click_chapter_id;
                book_data_ = owner.controller_.click_book_data;

                // ユーザーから探す.
                List<API.Chapter> chapters = GameSystem.user.story_data.chapters_info_;
                owner.click_chapter_data_ = chapters.Find(p => p.id == chapter_id_);
                owner.click_story_data_ = owner.click_chapter_data_.storys.Find(p => p.id == book_data_.episode_id);

                GameSystem.button_controller.NextLayer();

                string explanation_text = GetReadWarningText();

                // 読めない本を選択
                if (explanation_text.Length > 0 && !owner.IsBuyable(owner.click_story_data_))
                {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                    GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, OnCloseNotReadablePopup);
                    return;
                }
                
                state_machine.SetState<DownloadStoryResoucesState<SetupReadState>>();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            ///  選択した本が読めない場合、その警告テキストを取得.
            /// </summary>
            /// <returns></returns>
            private string GetReadWarningText()
            {
                // Returns an empty string for a readable book. On the grimoire shelf, only the
                // three lock types give a warning. On the tutorial shelf, only
                // TUTORIAL_NOT_READABLE gives one. On the story shelf, lock types and not-readable
                // types get different texts.
                string warning_text = string.Empty;

                if (state_machine.owner.current_shelf_type_ == BookShelfState.ShelfType.kShelfTypeSpecialShelf)
                {
                    switch (book_data_.book_sprite_type)
                    {
                        case BookSpriteType.ADV_LOCK:
                        case BookSpriteType.BATTLE_LOCK:
                        case BookSpriteType.GURIMOIRE_LOCK:
                            {
                                warning_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "BOOKSHELF_LOCK_BOOK_FOR_GRIMOIRE").text;
                                break;
                            }
                    }
                }
                else if ( state_machine.owner.current_shelf_type_ == BookShelfState.ShelfType.kShelfTypeTutorialShelf)
                {
                    BookSpriteType type = book_data_.book_sprite_type;
                    switch (type)
                    {
                        case BookSpriteType.TUTORIAL_NOT_READABLE:
                            {
                                warning_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "BOOKSHELF_LOCK_BOOK_FOR_INTRODUCE").text;
                                break;
                            }
                    }
                }
                else
                {
                    switch (book_data_.book_sprite_type)
                    {
                        case BookSpriteType.ADV_LOCK:
                        case BookSpriteType.BATTLE_LOCK:
                        case BookSpriteType.GURIMOIRE_LOCK:
                            {
                                warning_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "BOOKSHELF_LOCK_BOOK").text;
                                break;
                            }
                        case BookSpriteType.ADV_NOT_READABLE:
                        case BookSpriteType.BATTLE_NOT_READABLE:
                        case BookSpriteType.GURIMOIRE_NOT_READABLE:
                            warning_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "BOOKSHELF_NOT_READABLE_BOOK").text;
                            break;
                    }
                }

                // A null text from the table becomes a single space, which still has length 1, so
                // OnEnter treats it as a warning.
                return warning_text != null ? warning_text : " ";
            }

            /// <summary>
            /// 警告ポップアップを消した時のイベント
            /// </summary>
            /// <param name="flag"></param>
            private void OnCloseNotReadablePopup(int flag)
            {
                // Removes the backdrop added with the warning popup before going back to the idle
                // shelf.
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                state_machine.SetState<BookShelfState.MainState>();
            }
        }

        /// <summary>
        /// 準備
        /// </summary>
        private class SetupReadState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Display number of the clicked chapter, used for the bookmark lookup; BookSelectState
            /// used the chapter id instead.
            /// </summary>
            int chapter_disp_ = -1;
            private BookData book_data_ = null;
            private bool result_popup_new_read_;
            /// <summary>
            /// Decides how reading starts. An existing bookmark asks whether to continue. An
            /// episode already being read, with readingFlag 1, starts without charging, because
            /// useType is forced to 0. Otherwise a buyable episode goes to the purchase
            /// confirmation, and any other episode goes straight to the read-start request.
            /// </summary>
            public override void OnEnter()
            {
                BookShelfState owner = state_machine.owner;
                chapter_disp_ = owner.controller_.click_chapter_disp;
                book_data_ = owner.controller_.click_book_data;

                // ブックマークの確認
                if (StoryExternalData.Instance.IsExistBookmarkData(chapter_disp_, book_data_.episode_id))
                {
                    string exist_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "BOOKSHELF_EXIST_BOOK").text;
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                    GameSystem.popup_manager.SetPopup(0, new Vector2(500, 300), true, true, exist_text, OnOkContinuePopup, OnCancelContinuePopup, null, false, 300, OnCloseExistStoryPopup);
                }
                else
                {
                    if (owner.click_story_data_.readingFlag == 1)
                    {
                        // カウントしない.
                        state_machine.owner.read_post_param_.useType = 0;
                        state_machine.SetState<StoryReadStartAPIState>();
                    }
                    else
                    {
                        if (owner.IsBuyable(owner.click_story_data_))
                        {
                            state_machine.SetState<CheckBuyStoryState>();
                        }
                        else
                        {
                            state_machine.SetState<StoryReadStartAPIState>();
                        }
                    }
                }
            }
            public override void OnProc() { }
            public override void OnExit() { }
            /// <summary>
            /// The OK and cancel handlers only record the choice in continue_story_;
            /// OnCloseExistStoryPopup acts on it.
            /// </summary>
            private void OnOkContinuePopup(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                state_machine.owner.continue_story_ = true;
            }

            private void OnCancelContinuePopup(int flag)
            {
                state_machine.owner.continue_story_ = false;
            }

            /// <summary>
            /// Continuing goes straight to GotoStoryScene and skips the read-start request.
            /// Declining asks a second question about reading from the start, handled by the
            /// new-read callbacks below.
            /// </summary>
            private void OnCloseExistStoryPopup(int flag)
            {
                if (state_machine.owner.continue_story_)
                {
                    GameSystem.button_controller.OutButtonFlagAll();
                    state_machine.owner.GotoStoryScene();
                }
                else
                {
                    string exist_text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "READ_ALL_OVER_AGAIN").text;
                    GameSystem.popup_manager.SetPopup(0, new Vector2(500, 300), true, true, exist_text, OnOkNewReadPopup, OnCancelNewReadPopup, null, false, 300, OnCloseNewReadPopup);
                }
            }

            /// <summary>
            /// Records a yes; OnCloseNewReadPopup acts on it.
            /// </summary>
            private void OnOkNewReadPopup(int flag)
            {
                result_popup_new_read_ = true;
            }
            /// <summary>
            /// A no sends the shelf back to the idle state; the close handler then sees false and
            /// does the same.
            /// </summary>
            private void OnCancelNewReadPopup(int flag)
            {
                result_popup_new_read_ = false;
                state_machine.SetState<BookShelfState.MainState>();
            }

            /// <summary>
            /// Clears continue_story_ so a later GotoStoryScene starts from the beginning. After a
            /// yes it follows the same buyable check as OnEnter; after a no it returns to
            /// MainState.
            /// </summary>
            private void OnCloseNewReadPopup(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                GameSystem.button_controller.BackLayer();

                state_machine.owner.continue_story_ = false;

                if (result_popup_new_read_)
                {
                    if (state_machine.owner.IsBuyable(state_machine.owner.click_story_data_))
                    {
                        state_machine.SetState<CheckBuyStoryState>();
                    }
                    else
                    {
                        state_machine.SetState<StoryReadStartAPIState>();
                    }
                }
                else
                {
                    state_machine.SetState<BookShelfState.MainState>();
                }
            }

            private void OpenBuyPopup(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.owner.continue_story_ = true;
            }
        }

        /// <summary>
        /// 購入確認
        /// </summary>
        private class CheckBuyStoryState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Shared result of every confirmation in this state: OnDecision sets it true and
            /// OnCancel sets it false, and each close handler reads it afterwards.
            /// </summary>
            private bool popup_result_;
            /// <summary>
            /// Grimoire books are opened with a grimoire key; every other book is paid for with
            /// amethyst.
            /// </summary>
            public override void OnEnter()
            {
                BookData book_data = state_machine.owner.controller_.click_book_data;
                if (book_data.is_grioire)
                {
                    OpenUseItemPopup();
                }
                else
                {
                    OpenUseAmethystPopup();
                }
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// アイテムを使用して物語を読む
            /// </summary>
            private void UseItemReadStart()
            {
                // The sound is wrapped so a playback exception is only logged and does not stop
                // the read from starting.
                try
                {
                    AtomAudioPlayer.Play("BOOKSHELF_OPEN_STORY");
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }

                // useType 1 makes the read-start request carry the key use; the response's useType
                // 1 branch then updates the item count locally.
                state_machine.owner.read_post_param_.useType = 1;
                state_machine.SetState<StoryReadStartAPIState>();
            }

            /// <summary>
            /// アメジストを使用して物語を読む
            /// </summary>
            private void BuyStoryStart()
            {
                // Amethyst purchases use the buy request instead of the read-start request. After
                // it succeeds the shelf returns to MainState, so the book must be selected again
                // to read it.
                try
                {
                    AtomAudioPlayer.Play("BOOKSHELF_OPEN_STORY");
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }

                state_machine.SetState<StoryBuyBookAPIState>();
            }

            /// <summary>
            /// グリモア本のポップアップ
            /// </summary>
            private void OpenUseItemPopup()
            {
                // Example: with 1 key or more the confirmation opens; with 0 keys the
                // not-enough-item popup appears.
                if ( GameSystem.user.item_data.grimoire_key >= ConsumptionGurimoireItemAmount)
                {
                    state_machine.owner.open_story_popup.Open(
                        BookShelfOpenStoryPopup.PopupType.kPopupTypeItem,
                        OnDecision,
                        OnCancel,
                        OnCloseUseItemPopup);
                }
                else
                {
                    // 所持アイテムが足らない
                    OpenCanNotReadItemPopup();
                }
            }
            
            /// <summary>
            /// After a confirmation, and only when the grimoire reward is a plain item already
            /// held, it checks whether receiving the reward would exceed that item's maximum. For
            /// example, quantity 98 plus reward 5 against a maximum of 99 gives 103, which asks
            /// OpenLimitItemPopup first. Otherwise reading starts right away.
            /// </summary>
            private void OnCloseUseItemPopup(int flag)
            {
                if (popup_result_)
                {
                    API.ItemReward reward = state_machine.owner.click_story_data_.rewardGurimore;
                    if (reward.rewardType == (int)Shop.ItemStoreManager.DistributionItemType.kItem)
                    {
                        API.MyItemLists myitem = GameSystem.user.item_data.GetItem(reward.rewardId);
                        if (myitem != null && myitem.quantity + reward.rewardQuantity > myitem.quantityMax)
                        {
                            OpenLimitItemPopup();
                            return;
                        }
                    }

                    UseItemReadStart();
                }
                else
                {
                    state_machine.SetState<BookShelfState.MainState>();
                }
            }
            
            /// <summary>
            /// アメジストでポップアップ
            /// </summary>
            private void OpenUseAmethystPopup()
            {
                // Example: 100 or more amethyst opens the confirmation; 99 shows the
                // not-enough-amethyst popup.
                if (GameSystem.user.item_data.amethyst >= ConsumptionStoryAmethystAmount)
                {
                    state_machine.owner.open_story_popup.Open(
                        BookShelfOpenStoryPopup.PopupType.kPopupTypeAmethyst, 
                        OnDecision, 
                        OnCancel, 
                        OnCloseAmethystPopup);
                }
                else
                {
                    OpenCanNotReadAmethystPopup();
                }
            }
            
            /// <summary>
            /// A confirmed purchase starts the buy request; a cancel returns to the idle shelf.
            /// </summary>
            private void OnCloseAmethystPopup(int flag)
            {
                if (popup_result_)
                {
                    BuyStoryStart();
                }
                else
                {
                    state_machine.SetState<BookShelfState.MainState>();
                }
            }
            
            /// <summary>
            /// アイテム購入確認のポップアップ
            /// </summary>
            private void OpenLimitItemPopup()
            {
                // Asks whether to read even though the reward would go over the item limit; the
                // shared OnDecision and OnCancel handlers record the answer.
                string explanation_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOKSHELF_LIMIT_ITEM_QUESTION").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, true, explanation_text, OnDecision, OnCancel, null, false, 300, OnCloseLimitItemPopup);
            }

            /// <summary>
            /// Confirming starts reading with the key, and declining returns to MainState.
            /// </summary>
            private void OnCloseLimitItemPopup(int flag)
            {
                if (popup_result_)
                {
                    UseItemReadStart();
                }
                else
                {
                    state_machine.SetState<BookShelfState.MainState>();
                }
            }

            /// <summary>
            /// アイテムを所持していない場合
            /// </summary>
            private void OpenCanNotReadItemPopup()
            {
                // Single-button notice for a missing grimoire key; closing it returns to
                // MainState.
                string explanation_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_CAN_NOT_READ_ITEM").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, OnCloseCanNotReadItemPopup);
            }

            private void OnCloseCanNotReadItemPopup(int flag)
            {
                state_machine.SetState<BookShelfState.MainState>();
            }

            /// <summary>
            /// アメジストを所持していない場合
            /// </summary>
            private void OpenCanNotReadAmethystPopup()
            {
                // Single-button notice for missing amethyst. Unlike the key notice, closing it
                // opens the amethyst store.
                string explanation_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_CAN_NOT_READ_AMETHYST").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, OnCloseCanNotReadAmethystPopup);
            }

            /// <summary>
            /// Leads to BuyAmethystState, whose store close handler brings the shelf back to
            /// MainState.
            /// </summary>
            private void OnCloseCanNotReadAmethystPopup(int flag)
            {
                state_machine.SetState<BookShelfState.BuyAmethystState>();
            }

            private void OnDecision(int flag)
            {
                popup_result_ = true;
            }
            private void OnCancel(int flag)
            {
                popup_result_ = false;
            }
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        private class DownloadStoryResoucesState<NEXT_STATE> : StateMachine<BookShelfState>.StateModule
            where NEXT_STATE : StateMachine<BookShelfState>.StateModule, new()
        {

            /// <summary>
            /// List of files for the selected story, parsed from the downloaded list file; it stays
            /// null when the list entry is missing or cannot be parsed.
            /// </summary>
            List<ResourceCode> resource_list_;
            /// <summary>
            /// Only grimoire books download resources here; any other book goes straight to
            /// NEXT_STATE. The try block catches exceptions thrown while Download runs up to its
            /// first yield, and shows the inconsistency popup in that case.
            /// </summary>
            public override void OnEnter()
            {
                BookData book_data = state_machine.owner.controller_.click_book_data;
                if (book_data.is_grioire)
                {
                    try
                    {
                        state_machine.StartCoroutine(Download());
                    }
                    catch(Exception e)
                    {
                        Debug.LogError(e);
                        string exist_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_INCONSISTENCY_RESOURCE").text;
                        GameSystem.scene_manager.ActiveLoadingIcon(false);
                        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                        GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, exist_text, null, null, null, true, 300, BackState);
                    }
                }
                else
                {
                    state_machine.SetState<NEXT_STATE>();
                }
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// ダウンロード.
            /// </summary>
            private IEnumerator Download()
            {
                // Resets the encounter count, then downloads the story's file list and its Lua
                // script. It checks the script's encounter count against the server's enemy list.
                // Each failure shows the inconsistency popup, whose BackState returns to
                // MainState; success clears the backdrop and enters NEXT_STATE.
                BookShelfState owner = state_machine.owner;

                owner.story_battle_count_for_lua_ = 0;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                yield return owner.StartCoroutine(DownloadList());
                if (resource_list_ == null)
                {
                    GameTextBank.TextTable str_table = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_INCONSISTENCY_RESOURCE");
                    string exist_text = str_table.text;
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                    GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, exist_text, null, null, null, true, 300, BackState);
                    yield break;
                }
                yield return owner.StartCoroutine(DownloadLua());
                if (!state_machine.owner.IsCheckBattleCount())
                {
                    string exist_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_INCONSISTENCY_RESOURCE").text;
                    GameSystem.scene_manager.ActiveLoadingIcon(false);
                    GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, exist_text, null, null, null, true, 300, BackState);
                    yield break;
                }
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.SetState<NEXT_STATE>();
            }

            /// <summary>
            /// ダウンロードリストの作成.
            /// </summary>
            private IEnumerator DownloadList()
            {
                // Builds the list file name from the chapter display number and episode, each
                // padded to at least two digits. For example, chapter 3, episode 7 gives
                // story_03-07, and chapter 1001, episode 7 gives story_1001-07.
                BookShelfState owner = state_machine.owner;
                int chapter_disp = owner.controller_.click_chapter_disp;
                BookData book_data = owner.controller_.click_book_data;
                string list_name = string.Format("story_{0:00}-{1:00}", chapter_disp, book_data.episode_id);

                Debug.Log("DownloadList : " + list_name);

                List<ResourceCode> key_list_ = StoryManagerBase.GetKeyList().ToList<ResourceCode>();
                // The Find result is checked through its file_name rather than against null, so a
                // name missing from the key list skips the download and leaves resource_list_ as
                // it was.
                ResourceCode new_key_data = key_list_.Find(p => p.file_name == list_name);
                if (!string.IsNullOrEmpty(new_key_data.file_name))
                {
                    List<ResourceCode> target_list = new List<ResourceCode>();
                    target_list.Add(new_key_data);

                    yield return owner.StartCoroutine(DownloadBase(target_list));
                    using (SecureFile sf = new SecureFile())
                    {
                        // The file is read from the install path with backslashes turned into
                        // forward slashes. It is decrypted with the entry's own key and vector
                        // only when its security flag is set.
                        string path = string.Format("{0}/{1}", CRI.BindModule.installTargetPath, new_key_data.file_name).Replace("\\", "/");
                        byte[] data;
                        if (new_key_data.security)
                        {
                            AES aes = new AES();
                            aes.SetAesKey(new_key_data.init_vector, new_key_data.pass_key);
                            sf.Load(path, aes, out data);
                        }
                        else
                        {
                            sf.Load(path, null, out data);
                        }

                        try
                        {
                            Debug.Log(list_name);
                            // A JSON parse failure is logged and swallowed, leaving resource_list_
                            // unchanged, so Download sees a null list on a first failure.
                            resource_list_ = sf.GetJson<List<ResourceCode>>();
                        }
                        catch (JsonException ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }
                yield return 0;
            }

            /// <summary>
            /// Finds the first entry whose name contains .lua and downloads it. It then reads the
            /// script as text and counts how many times Adv:SetupEncounter appears once comments
            /// are removed; a missing Lua entry shows the inconsistency popup.
            /// </summary>
            private IEnumerator DownloadLua()
            {
                BookShelfState owner = state_machine.owner;

                ResourceCode lua_res_data = resource_list_.Find(p => p.file_name.Contains(".lua"));
                if (string.IsNullOrEmpty(lua_res_data.file_name))
                {
                    string exist_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_INCONSISTENCY_RESOURCE").text;
                    GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, exist_text, null, null, null, true, 300, BackState);
                    yield break;
                }

                List<ResourceCode> target_list = new List<ResourceCode>();
                target_list.Add(lua_res_data);
                yield return owner.StartCoroutine(DownloadBase(target_list));
                string lua_text = GetLuaText(lua_res_data);

                Regex regex_comment_single_ = new Regex("--.*");
                Regex regex_comment_multi_ = new Regex("--\\[\\[.+?--\\]\\]", RegexOptions.Singleline);

                // Block comments are removed before line comments. The line pattern would
                // otherwise strip only the opening and closing lines of a block and leave its body
                // to be counted.
                lua_text = regex_comment_multi_.Replace(lua_text, string.Empty);
                lua_text = regex_comment_single_.Replace(lua_text, string.Empty);

                string sepalete = "Adv:SetupEncounter";
                // The count comes from how much shorter the text gets when every separator is
                // removed. For example, two calls shrink the text by 36 characters, and 36 divided
                // by the separator's 18 characters gives 2.
                int sub_len = lua_text.Length - lua_text.Replace(sepalete, string.Empty).Length;
                owner.story_battle_count_for_lua_ = sub_len / sepalete.Length;
                Debug.LogFormat("battle count is [{0}] in lua script.\nbattle count is [{1}] in database."
                    , owner.story_battle_count_for_lua_, owner.click_story_data_.enemyList.Count);

                yield return 0;
            }

            /// <summary>
            /// ダウンロード.
            /// </summary>
            private IEnumerator DownloadBase(List<ResourceCode> target_list)
            {
                // Downloads the given entries through a Downloader using the story_cache_list
                // cache and polls every 0.2 seconds for the completion callback. After 90 seconds
                // without completion it shows a failure popup, waits for it to close and restarts
                // the 90-second timer, while the download keeps running. The loop ends only when
                // the download completes.
                BookShelfState owner = state_machine.owner;
                using (Downloader dl = new Downloader("story_cache_list"))
                {
                    dl.LoadResourceList();
                    yield return owner.StartCoroutine(dl.SetResourceList(target_list));

                    // ダウンロード開始.
                    bool completed = false;
                    owner.StartCoroutine(dl.Download(owner, () => { completed = true; }));

                    // ダウンロード完了
                    float load_time = Time.realtimeSinceStartup;
                    while (!completed)
                    {
                        if (Time.realtimeSinceStartup - load_time >= 90.0f)
                        {
                            // ダウンロードエラー
                            bool active_popup = true;
                            string common_enseure_text_ = GameTextBank.GameTextList.GetTable("Common", "FAILED_DOWNLOAD").text;
                            GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, common_enseure_text_, null, null, null,
                                                              true, 300, (int flag) =>
                                                              {
                                                                  active_popup = false;
                                                                  load_time = Time.realtimeSinceStartup;
                                                              });

                            while (active_popup) { yield return new WaitForSeconds(0.2f); }
                        }
                        else
                        {
                            yield return new WaitForSeconds(0.2f);
                        }
                    }                    
                }

                yield return 0;
            }

            /// <summary>
            /// Builds the same install path as DownloadList, decrypts the file when the entry's
            /// security flag is set, and decodes it as UTF-8. It returns an empty string when no
            /// data was loaded.
            /// </summary>
            string GetLuaText(ResourceCode code)
            {
                string file_path = System.IO.Path.Combine(CRI.BindModule.installTargetPath, code.file_name);
                file_path = file_path.Replace("\\", "/");
                using (SecureFile sf = new SecureFile())
                {
                    byte[] data;
                    if (code.security)
                    {
                        AES aes = new AES();
                        aes.SetAesKey(code.init_vector, code.pass_key);
                        sf.Load(file_path, aes, out data);
                        aes.Dispose();
                    }
                    else
                    {
                        sf.Load(file_path, null, out data);
                    }

                    if (data != null)
                    {
                        return Encoding.UTF8.GetString(data);
                    }
                }
                return string.Empty;
            }

            /// <summary>
            /// Shared exit for every failed download or check: it clears the loading icon and
            /// backdrop and returns to the idle shelf.
            /// </summary>
            void BackState(int flag)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.SetState<BookShelfState.MainState>();
            }

        }

        /// <summary>
        /// アメジスト購入ページに飛ぶ
        /// </summary>
        private class BuyAmethystState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Opens the amethyst store straight away; this state is entered only when a purchase
            /// fails for lack of amethyst.
            /// </summary>
            public override void OnEnter()
            {
                AmethystListOpen();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Pushes a button layer and a backdrop for the store. It registers the cancel-error
            /// callback before opening, so errors during a purchase are reported; AmethystBuyError
            /// reopens the list through this same method.
            /// </summary>
            void AmethystListOpen()
            {
                GameSystem.button_controller.NextLayer();
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.store_manager.end_product_ = AmethystBuyCancelError;
                GameSystem.store_manager.BirthCheckOpen(true, OnCloseStore, 600, 10, false, AmethystBuyError);
            }

            /// <summary>
            /// Closes the store, pops the layer pushed when it opened, and returns the shelf to
            /// MainState.
            /// </summary>
            void OnCloseStore(int f)
            {
                GameSystem.store_manager.Close();
                GameSystem.button_controller.BackLayer();
                state_machine.owner.SetState<BookShelfState.MainState>();
            }

            /// <summary>
            /// A null error is ignored. Any other error is logged and shown in a popup whose close
            /// handler also closes the store.
            /// </summary>
            void AmethystBuyCancelError(string error)
            {
                if (error != null)
                {
                    Debug.LogError(error);

                    API.ErrorCodeList.ErrorCodePopup(
                        (int)API.CodeType.kNone,
                        550,
                        null,
                        OnCloseStore,
						ConsumptionStoryAmethystAmount);
                }
            }

			void AmethystBuyError(int flag)
			{
				AmethystListOpen();
			}
        }
        #endregion 本棚選択処理

        #region Common
        /// <summary>
        /// 物語読み込み
        /// </summary>
        private class StoryReadStartAPIState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Fills the shared request with the chapter id and episode id of the current
            /// selection. useType stays as the previous states left it: 0 by default and 1 after a
            /// grimoire key confirmation.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();

                BookShelfState owner = state_machine.owner;
                owner.read_post_param_.chapter = owner.click_chapter_data_.id;
                owner.read_post_param_.story = owner.click_story_data_.id;

                StoryReadStartAPI();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Used for the first attempt and for retries, both sending the same shared
            /// read_post_param_.
            /// </summary>
            private void StoryReadStartAPI()
            {
                //アクティブにするとこのモジュールが終了するときに非アクティブになる
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.StoryReadStartAPI request = new API.StoryReadStartAPI(state_machine);
                request.SetPostParam(state_machine.owner.read_post_param_);
                state_machine.StartCoroutine(Request<API.StoryReadStartAPI.Post, API.StoryReadStartAPI.Response>(request));
            }

            /// <summary>
            /// Applies the spent resource the server reports: useType 1 sets the item count, and
            /// useType 2 sets amethyst and refreshes the header. It stores the battle enemy list
            /// for the coming story. Grimoire books record the last selected book and go to
            /// GrimoireMemberSelect; all other books go through GotoStoryScene.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                API.StoryReadStartAPI.Response response = in_response as API.StoryReadStartAPI.Response;
                API.StoryReadStartAPI.ReadStartResponse readStartResponse = response.readStartResponse;
                if (readStartResponse.useType == 1)
                {
                    GameSystem.user.item_data.SetItemQuantity(readStartResponse.itemId, readStartResponse.quantityAfter);
                }

                if (readStartResponse.useType == 2)
                {
                    GameSystem.user.item_data.amethyst = readStartResponse.quantityAfter;
                    GameSystem.header.SetData(false);
                }
                
                AppGameData.temporary.story_battle_enemy_list_ = readStartResponse.BatlleArcanas;

                GameSystem.button_controller.OutButtonFlagAll();
                BookData book_data = state_machine.owner.controller_.click_book_data;
                if (book_data.is_grioire)
                {
                    // Last Select Book Data.
                    int chapter = state_machine.owner.controller_.click_chapter_disp;
                    int episode = book_data.episode_id;
                    AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(chapter, episode);

                    state_machine.owner.controller_.StartChangeScene(SceneName.GrimoireMemberSelect, 1);
                }
                else
                {
                    state_machine.owner.GotoStoryScene();
                }
            }

            /// <summary>
            /// Not-readable, item-limit and not-playable errors return to MainState after their
            /// popup. A missing key or missing amethyst shows the matching notice, and the
            /// missing-amethyst notice leads to the store. Every other error retries the same
            /// request when its popup closes.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

				switch (in_response.code)
				{
					case (int)Common.ErrorCode.StoryApiNotReadable:
					case (int)Common.ErrorCode.LimitItemOver:
					case (int)ErrorCode.AdvApiNotPlayable:
					{
						GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
						API.ErrorCodeList.ErrorCodePopup(in_response.code, 300, null, OnClosePopupGotoMainState, ConsumptionStoryAmethystAmount);
						break;
					}
					case (int)ErrorCode.ShopNotEnoughGurimoireKey:
					{
						OpenCanNotReadItemPopup();
						break;
					}
					case (int)ErrorCode.ShopNotEnoughAmethyst:
					{
						OpenCanNotReadAmethystPopup();
						break;
					}
					default:
					{
						GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
						API.ErrorCodeList.ErrorCodePopup(in_response.code, 300, null, OnClosePopupRetry, ConsumptionStoryAmethystAmount);
						break;
					}
                }
            }

            /// <summary>
            /// Removes the backdrop added with the error popup, then returns to the idle shelf.
            /// </summary>
            private void OnClosePopupGotoMainState(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.owner.SetState<BookShelfState.MainState>();
            }
            /// <summary>
            /// Resends the read start unchanged, including its useType.
            /// </summary>
            private void OnClosePopupRetry(int flag)
            {
                StoryReadStartAPI();
            }


            /// <summary>
            /// アイテムを所持していない場合
            /// </summary>
            private void OpenCanNotReadItemPopup()
            {
                string explanation_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_CAN_NOT_READ_ITEM").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, OnCloseCanNotReadItemPopup);
            }

            /// <summary>
            /// Missing-key notice closes back to the idle shelf.
            /// </summary>
            private void OnCloseCanNotReadItemPopup(int flag)
            {
                state_machine.SetState<BookShelfState.MainState>();
            }

            /// <summary>
            /// アメジストを所持していない場合
            /// </summary>
            private void OpenCanNotReadAmethystPopup()
            {
                string explanation_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_CAN_NOT_READ_AMETHYST").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, OnCloseCanNotReadAmethystPopup);
            }

            /// <summary>
            /// Missing-amethyst notice closes into the amethyst store.
            /// </summary>
            private void OnCloseCanNotReadAmethystPopup(int flag)
            {
                state_machine.SetState<BookShelfState.BuyAmethystState>();
            }

        }

        /// <summary>
        /// 物語購入API
        /// </summary>
        private class StoryBuyBookAPIState : StateMachine<BookShelfState>.StateModule
        {
            /// <summary>
            /// Blocks all buttons while the purchase request runs.
            /// </summary>
            public override void OnEnter()
            {
                GameSystem.button_controller.OutButtonFlagAll();

                StoryBuyBookAPI();
            }
            public override void OnProc() { }
            public override void OnExit() { }

            /// <summary>
            /// Shared by the first attempt and by retries from OnClosePopupRetry.
            /// </summary>
            private void StoryBuyBookAPI()
            {
                //アクティブにするとこのモジュールが終了するときに非アクティブになる
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                API.StoryBuyBookAPI request = new API.StoryBuyBookAPI(state_machine);
                state_machine.StartCoroutine(Request<API.StoryBuyBookAPI.Post, API.StoryBuyBookAPI.Response>(request));
            }

            /// <summary>
            /// For each story the server reports as opened, it marks the matching local episode as
            /// opened and updates the shelf in place. Chapters are matched here by display number,
            /// not by id. The shelf is updated even when no local episode matched, and then the
            /// opened stories are listed in popups.
            /// </summary>
            protected override void RequestSuccess(BaseAPIResponse in_response)
            {
                base.RequestSuccess(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                API.StoryBuyBookAPI.Response res = in_response as API.StoryBuyBookAPI.Response;
                List<API.Chapter> chapters = GameSystem.user.story_data.chapters_info_;

                foreach (API.StoryBuyBookAPI.OpenStoryInfo story in res.story)
                {
                    API.Chapter chapter = chapters.Find(p => p.chapterDisp == story.chapterDisp);
                    API.Episode episode = chapter != null ? chapter.storys.Find(p => p.id == story.story) : null;
                    if (episode != null)
                    {
                        episode.status = 1;
                    }

                    state_machine.owner.book_shelf_list.OpenBook(story.chapterDisp, story.story);
                }

                OpenStoryInfoPopup(res.story);
            }

            /// <summary>
            /// Not-enough-amethyst leads to the store through its notice. Merged-user, item-limit
            /// and expired-data errors return to MainState. Any other error retries the purchase
            /// when its popup closes.
            /// </summary>
            protected override void RequestFailure(BaseAPIResponse in_response)
            {
                base.RequestFailure(in_response);

                GameSystem.scene_manager.ActiveLoadingIcon(false);

                switch (in_response.code)
                {
                    case (int)Common.ErrorCode.StoryApiNotEnoughAmethyst:
				        OpenCanNotReadAmethystPopup();
                        break;
                    case (int)Common.ErrorCode.UserApiMergeed:
                    case (int)Common.ErrorCode.LimitItemOver:
                    case (int)Common.ErrorCode.UserApiDataExpired:
                        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                        API.ErrorCodeList.ErrorCodePopup(in_response.code, 300, null, OnClosePopupGotoMainState, ConsumptionStoryAmethystAmount);
                        break;
                    default:
                        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                        API.ErrorCodeList.ErrorCodePopup(in_response.code, 300, null, OnClosePopupRetry, ConsumptionStoryAmethystAmount);
                        break;
                }
            }

            /// <summary>
            /// Clears the backdrop and returns to the idle shelf.
            /// </summary>
            private void OnClosePopupGotoMainState(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.owner.SetState<BookShelfState.MainState>();
            }

            /// <summary>
            /// Sends the purchase request again.
            /// </summary>
            private void OnClosePopupRetry(int flag)
            {
                StoryBuyBookAPI();
            }

            /// <summary>
            /// Same notice as in StoryReadStartAPIState; closing it opens the store.
            /// </summary>
            private void OpenCanNotReadAmethystPopup()
            {
                string explanation_text = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_CAN_NOT_READ_AMETHYST").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, OnCloseCanNotReadAmethystPopup);
            }

            /// <summary>
            /// Opens the amethyst store after the notice closes.
            /// </summary>
            private void OnCloseCanNotReadAmethystPopup(int flag)
            {
                state_machine.SetState<BookShelfState.BuyAmethystState>();
            }

            /// <summary>
            /// 物語のタイトルを一つずつポップアップで表示
            /// </summary>
            /// <param name="stories"></param>
            private void OpenStoryInfoPopup(List<API.StoryBuyBookAPI.OpenStoryInfo> stories)
            {
                // Runs the popups as a coroutine so each can be awaited before the next is shown.
                state_machine.StartCoroutine(OpenStoryInfoPopupCorutine(stories));
            }

            /// <summary>
            /// Shows one popup per opened story, formatting the text with chapter display number,
            /// chapter title and story number in that order. It waits while each popup's object
            /// stays active, and a null transform skips the wait. With an empty list it goes
            /// straight to the close handler.
            /// </summary>
            private IEnumerator OpenStoryInfoPopupCorutine(List<API.StoryBuyBookAPI.OpenStoryInfo> stories)
            {
                string fmt = GameTextBank.GameTextList.GetTable(BookShelfState.TextBankSceneName, "BOOK_SHELF_BUY_STORY").text;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);

                foreach (API.StoryBuyBookAPI.OpenStoryInfo story in stories)
                {
                    string explanation_text = string.Format(fmt, story.chapterDisp, story.chapterTitle, story.story);
                    Transform popup_trans = GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, explanation_text, null, null, null, true, 300, null);
                    while (popup_trans != null && popup_trans.gameObject.activeSelf)
                    {
                        // ポップアップがcloseするまでループ
                        yield return 0;
                    }
                }
                OnCloseStoryInfoPopup(0);
            }

            /// <summary>
            /// Called once after the last popup; it removes the backdrop and returns to MainState,
            /// where the newly opened book can be selected.
            /// </summary>
            private void OnCloseStoryInfoPopup(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                state_machine.SetState<BookShelfState.MainState>();
            }
        }
        #endregion Common
    }
}
