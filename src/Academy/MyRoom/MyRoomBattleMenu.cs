/*
 * Runs the battle menu of the my-room scene. Each menu button sends its index to PushButton, which
 * routes it to back, grimoire shelf, new battle, reserved battle or member select. Opening the
 * menu first posts a user info request, retrying after any error, then fills in the ticket and
 * grimoire key counts and picks the label text, BGM and alarm effect from whether the user holds a
 * big arcana. Starting a battle runs a chain of popups and callbacks: an optional ticket use, a PP
 * check and recovery, a stage data load through BattleStage, and a stage list, ending in
 * BattleLoad, which requests enemy data and switches to the ArcanaBattle scene. These steps pass
 * useTicket and stage_index between them, and they push and pop button layers on
 * GameSystem.button_controller. A separate major arcana sequence raises the panel above a black
 * backdrop and reports its end through major_info_finish and major_win_finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using API;
using Academy.UI;
using CRI;
using Academy.Arcana;
using ArcanaData = Academy.Arcana.ArcanaData;
using Academy.BookShelf;
using Academy.Common;
using Academy.ArcanaBattle;
using Academy.GameData;
using Academy.Header;


namespace Academy.MyRoom
{
    public class MyRoomBattleMenu : MonoBehaviour
    {
        /// <summary>
        /// Minimum PP for a battle search: stagelist_isExistPP fails for pp 7 and passes for pp 8.
        /// </summary>
        private const int Arcana_Search_PP_ = 8;

        // ----- Unity -----
        [SerializeField]
        UIPanel panel_ = null;
        /// <summary>
        /// Indexed by BattleButtonType, so the inspector order must match the enum. Initialize
        /// stores each index as the button's return_flag, and that is the value PushButton switches
        /// on.
        /// </summary>
        [SerializeField]
        ButtonTemplate[] battle_button_push_ = null;
        [SerializeField]
        UILabel jack_label_ = null;
        [SerializeField]
        ButtonTemplate ok_button_ = null;
        [SerializeField]
        AndroidBackKey android_back_key_;
        /// <summary>
        /// Prefab for the alarm effect shown while the user holds a big arcana. It is spawned from
        /// the scene controller's pool, and the live instance is kept in alarm_trans_.
        /// </summary>
        [SerializeField]
        Transform major_arcana_alarm_trans_ = null;

        /// <summary>
        /// StartAnimation(1) is started when the menu or a major arcana sequence appears, and
        /// StartAnimation(0) when it leaves. Back and PushOkButton wait for a completion callback
        /// before closing.
        /// </summary>
        [SerializeField]
        MoveCurveAnimation jack_move_ = null;
        [SerializeField]
        MoveCurveAnimation button_list_move_ = null;
        [SerializeField]
        MyRoomSpecialEventController spev_Ctrl_ = null;
        [SerializeField]
        DecisionButton grimoire_button_ = null;
        [SerializeField]
        DecisionButton memberselect_button_ = null;

        //戦闘
        [SerializeField]
        BattleStage stageselect_ = null;

        /// <summary>
        /// Holds only the label that shows the grimoire key count, which MyRoomBattleMenuActionOn
        /// fills in.
        /// </summary>
        [SerializeField]
        GrimoireManager grimoire_ = new GrimoireManager();

        // ----- Variable -----

        MyRoomManager manager_ = null;
        /// <summary>
        /// Live alarm instance. Creation is skipped while it is non-null, so repeated redisplays
        /// reuse it. Once it is destroyed, Unity's overloaded null check treats it as null, so the
        /// next check spawns a new one.
        /// </summary>
        Transform alarm_trans_ = null;

        /// <summary>
        /// Ticket count sent to LoadEnemyData by BattleLoad: 1 after the user accepts the ticket
        /// popup, 0 on the PP route, or the saved temporary value when the check is skipped.
        /// </summary>
        int useTicket;  // 0
        /// <summary>
        /// Stage picked from the stage list. -1 means no stage, either after a ticket battle or
        /// after the user declines, and then BattleLoad sends -1 for both the stage id and the
        /// count.
        /// </summary>
        int stage_index;

        /// <summary>
        /// True from the start of the opening coroutine until the menu has been filled in and
        /// shown.
        /// </summary>
        public bool is_battle_load = false;

        /// <summary>
        /// Set to true when the one-time major arcana message ends, either in PushOkButton or in
        /// the else branch of SetMajorInfo.
        /// </summary>
        public bool major_info_finish { get; set; }
        /// <summary>
        /// Cleared when MajorArcanaWinPopup(true) opens the win popup. Set to true by
        /// MajorArcanaWinPopup(false) or by pressing the OK button.
        /// </summary>
        public bool major_win_finish { get; set; }

        [SerializeField]
        private UILabel ticket_num_;

        public UILabel jack_label
        {
            get { return jack_label_; }
        }

        // ----- Unity -----


        public void Initialize(MyRoomManager manager)
        {
            // Must run before any other member is used, because manager_ supplies the text bank
            // scene name for every label change.
            major_info_finish = false;
            major_win_finish = false;

            for (int i = 0; i < battle_button_push_.Length; i++)
            {
                // Every button shares PushButton, and return_flag is the value that comes back.
                // For example, button 2 leads to BattleStart(false).
                battle_button_push_[i].SetDelegate(PushButton);
                battle_button_push_[i].return_flag = i;
            }

            manager_ = manager;



            // Default text. RedisplayBattleMenuInfo replaces it once the menu opens, based on the
            // big arcana state.
            var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_01");
            jack_label_.text = ttable.text; // メッセージ変更

        }

        void OnDestroy()
        {
            // Clears the button delegates so that no callback reaches this destroyed menu.
            if(battle_button_push_ != null)
            {
                for(var i = 0; i < battle_button_push_.Length; i++)
                {
                    if(battle_button_push_[i] != null)
                    {
                        battle_button_push_[i].DelegateClear();
                    }
                }
            }
            
            battle_button_push_ = null;
            jack_label_ = null;
            manager_ = null;

            // Lifts any black backdrop that this menu's BackOn calls left on screen.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

            panel_ = null;
            if(ok_button_!= null)
            {
                ok_button_.DelegateClear();
            }
            ok_button_ = null;
            battle_button_push_ = null;
            android_back_key_ = null;

            stageselect_.destroy();
            spev_Ctrl_ = null;
        }
        // ----- Unity -----

        //指定したボタンのデリゲート設定変更
        public void SetBattleButtonDelegate(ButtonTemplate.DelegateFlag in_action, BattleButtonType in_button_type)
        {
            // Replaces the PushButton routing for one button. The enum value is the array index,
            // so the array needs an entry at that position.
            battle_button_push_[(int)in_button_type].SetDelegate(in_action);
        }

        /// <summary>
        /// Values are the array indexes and return_flag numbers: kBack 0, kGrimoire 1, kBattle 2,
        /// kReserveBattle 3, kMemberSelect 4.
        /// </summary>
        public enum BattleButtonType
        {
            kBack,
            kGrimoire,
            kBattle,
            kReserveBattle,
            kMemberSelect,
        }

        public void PushButton(int flag)
        {
            // A flag outside the enum falls to default and does nothing.
            switch(flag)
            {
                case (int)BattleButtonType.kBack:
                    Back();
                    break;

                case (int)BattleButtonType.kGrimoire:
                    //アルカナ
                    Grimoire();
                    break;
                case (int)BattleButtonType.kBattle:
                    //新規戦闘
                    BattleStart(false);
                    break;
                case (int)BattleButtonType.kReserveBattle:
                    //予約戦闘
                    ReserveBattle();
                    break;
                case (int)BattleButtonType.kMemberSelect:
                    //編成
                    MemberSelect();
                    break;
                default:
                    break;
            }
        }

        //ボトムメニュー開始
        public void MyRoomBattleMenuActive(bool active)
        {
            if (active == true)
            {
                // The coroutine runs on the scene manager because this object may still be
                // inactive, and an inactive MonoBehaviour cannot start coroutines. The coroutine
                // activates this object itself once the request succeeds.
                GameSystem.scene_manager.StartCoroutine(MyRoomBattleMenuActionOn());

                return;
            }

            // Closing detaches the Android back key from the back button, hides the special event,
            // restores soft clipping and deactivates the menu.
            android_back_key_.SetSendMessageObject(null, "OnClick");

            spev_Ctrl_.Hide();

            panel_.clipping = UIDrawCall.Clipping.SoftClip;
            gameObject.SetActive(false);
        }

        void StartMyRoomBattleMenuActionOn()
        {
            GameSystem.launcher.ActiveLauncher(true);
        }

        /// <summary>
        /// Called when the user info request fails, turning the launcher off again.
        /// </summary>
        void EndMyRoomBattleMenuActionOn()
        {
            GameSystem.launcher.ActiveLauncher(false);
        }

        /// <summary>
        /// Opening sequence: request user info, activate the menu, wait for the special event load,
        /// fill in the counts, then show the panel with its animations.
        /// </summary>
        IEnumerator MyRoomBattleMenuActionOn(bool is_retry = false)
        {
            is_battle_load = true;

            if (is_retry)
            {
                // Retries come through UserInfoAPIErrorEnd and wait one second first, so a failure
                // is not re-requested in the same frame.
                yield return new WaitForSeconds(1f);
            }

            GameSystem.scene_manager.ActiveLoadingIcon(true);

            var user_info_api = new UserInfoAPI(GameSystem.scene_manager);
            yield return GameSystem.scene_manager.StartCoroutine(user_info_api.RequestToPost());

            // Derives the result: code from data when present (0 means success), otherwise code
            // from error_data, otherwise -1 when the response has neither. Any nonzero result goes
            // to the error popup.
            int error_code = 0;

            if (user_info_api != null)
            {
                if (user_info_api.data != null)
                {
                    error_code = user_info_api.data.code;
                }
                else if (user_info_api.error_data != null)
                {
                    error_code = user_info_api.error_data.code;
                }
                else
                {
                    error_code = -1;
                }
            }

            if (error_code != 0)
            {
                // The popup's callback, UserInfoAPIErrorEnd, restarts this coroutine with is_retry
                // true.
                ErrorCodeList.ErrorCodePopup(error_code, 100,
                    UserInfoAPIErrorEnd
                );

                EndMyRoomBattleMenuActionOn();
                yield break;
            }


            // The menu becomes active only after the request has succeeded.
            gameObject.SetActive(true);

            spev_Ctrl_.gameObject.SetActive(true);
            StartCoroutine(spev_Ctrl_.startEvent());
            // Waits one frame at a time until the special event controller stops reporting that it
            // is loading.
            while(spev_Ctrl_.is_load)
            {
                yield return null;
            }
            //帰還スクロールのテキスト
            var ttable = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_76");
            string text = ttable.text;

            // Counts above 999 are capped in the display: 1200 shows "999+", while 35 is formatted
            // into the placeholder as 35.
            int ticket_num = GameSystem.user.item_data.battle_right;
            
            if (999 < ticket_num)
            {
                text = string.Format(text, "999+");
            }
            else
            {
                text = string.Format(text, ticket_num);
            }

            ticket_num_.text = text;

            //魔術書の本棚のテキスト
            text = GameTextBank.GameTextList.GetTable("MyRoom","MYROOM_GRIMOIRE_NUM").text;

            // Reuses ticket_num for the grimoire key count, with the same 999+ cap.
            ticket_num = GameSystem.user.item_data.grimoire_key;

            if(999 < ticket_num)
            {
                text = string.Format(text, "999+");
            }
            else
            {
                text = string.Format(text, ticket_num);
            }

            grimoire_.ticket_num_.text = text;

            GameSystem.scene_manager.ActiveLoadingIcon(false);

            // Clipping is turned off while the menu is shown. Closing in
            // MyRoomBattleMenuActive(false) sets SoftClip again.
            panel_.clipping = UIDrawCall.Clipping.None;

            RedisplayBattleMenuInfo();

            // The hardware back key now sends OnClick to the back button, which reaches Back
            // through PushButton.
            android_back_key_.SetSendMessageObject(battle_button_push_[(int)BattleButtonType.kBack].gameObject, "OnClick");

            // Order 1 is used for normal display. The major arcana sequences raise it to 20, and
            // SetMajorInfo's else branch sets it to 0.
            panel_.sortingOrder = 1;
            is_battle_load = false;

            jack_move_.StartAnimation(1);
            button_list_move_.StartAnimation(1);
        }

        void UserInfoAPIErrorEnd(int flag)
        {
            GameSystem.scene_manager.StartCoroutine(MyRoomBattleMenuActionOn(true));
        }

        /// <summary>
        /// Cases: no big arcana gives TEXT_01, BGM_MYROOM and a destroyed alarm. A big arcana whose
        /// message has not been opened gives TEXT_03, and one already seen gives TEXT_04. Both held
        /// cases play the enemy view BGM and keep an alarm.
        /// </summary>
        void RedisplayBattleMenuInfo()
        {
            bool jack;

            jack = !string.IsNullOrEmpty(GameSystem.user.user_info.bigArcana);

            if (jack == false)
            {
                // Resetting the flag while no big arcana is held means the next acquired one shows
                // the TEXT_03 message again.
                GameSystem.user.user_info.opend_major_info = false;
            }

            if (GameSystem.user.user_info.opend_major_info == false && jack != false)
            {
                var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_03");
                jack_label_.text = ttable.text; // メッセージ変更
            }
            else if (jack == true)
            {
                var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_04");
                jack_label_.text = ttable.text; // メッセージ変更
            }
            else
            {
                var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_01");
                jack_label_.text = ttable.text; // メッセージ変更
            }

            //BGM
            if(jack == true)
            {
                CRI.AtomAudioPlayer.PlayBGM("BGM_BATTLE_ENEMY_VIEW", true);	// BGM の再生
            }
            else
            {
                CRI.AtomAudioPlayer.PlayBGM("BGM_MYROOM", true);	// BGM の再生
            }


            // 大アルカナを獲得しているなら生成
            if (jack == true)
            {
                if(alarm_trans_ == null)
                {
                    alarm_trans_ = manager_.scene_controller_.PoolObjectCreate(major_arcana_alarm_trans_);
                    // 21 matches the order SetMajorInfo gives the effect during the major
                    // sequence: panel order 20 plus 1.
                    alarm_trans_.GetComponent<EffectDepthSet>().ReSetSortingOrder(21);
                    // Parenting to this menu makes the effect inactive whenever the menu object is
                    // deactivated.
                    alarm_trans_.transform.parent = gameObject.transform;
                }
            }
            // 大アルカナを持っていないなら破壊
            else
            {
                if (alarm_trans_ != null && alarm_trans_.gameObject != null)
                {
                    Destroy(alarm_trans_.gameObject);
                }
            }
        }

        public IEnumerator OpenBattleList()
        {
            // Yields one frame before opening the reserved battle list, so callers can run this as
            // a coroutine.
            yield return true;
            ReserveBattle();
        }

        public void BattleStart(bool is_recovery, bool is_skipCheck = false)
        {
            // Pushes a button layer. Cancel paths later in the flow pop it with BackLayer.
            GameSystem.button_controller.NextLayer();

             if(!is_skipCheck)
            {
                // With at least one ticket, a popup asks whether to use one. Yes loads stage data
                // spending one ticket; no falls back to the PP check with useTicket 0.
                if (stagelist_isExistTicket())
                {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f,0);
                    string message = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_BATTLE_TEXT_01").text;

                    GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(600, 350),
                        true,
                        true,
                         message,
                        (flag) =>
                        {
                            StartCoroutine(stageselect_.loadStageData(1,false, stageselect_apiEnd));
                            useTicket = 1;
                        },
                        (flag) => {
                            useTicket = 0;
                            StartCoroutine(stageselect_checkPP());
                        }
                    );

                }
                else
                {
                    // 残り枚数なし
                    // PPをチェック
                    StartCoroutine(stageselect_checkPP());
                }
            }
            else
            {
                // Skip-check path: reuses the ticket count saved in AppGameData.temporary and
                // passes true as loadStageData's second argument, with no popup.
                int ticket = AppGameData.temporary.battle_useTicket;
                StartCoroutine(stageselect_.loadStageData(ticket, true, stageselect_apiEnd));
                useTicket = ticket;
            }

        }

        /// <summary>
        /// Confirmation popup. Its yes and no handlers only set decide_, and the close callback
        /// acts on it: yes continues to the PP step, while no pops the layer that BattleStart
        /// pushed.
        /// </summary>
        IEnumerator stageselect_checkPP()
        {
            yield return new WaitForSeconds(0.3f);

             GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f,0);
            bool decide_ = false;
            string message = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_BATTLE_TEXT_03").text;

            GameSystem.popup_manager.SetPopup(
                0,
                new Vector2(600, 350),
                true,
                true,
                 message,
                (flag) => {
                    decide_ = true;
                },
                (flag) => {
                    decide_ = false;
                },
                null,
                false,
                100,
                (flag) => {
                    if(decide_)
                    {
                        stageselect_checkPP_next_flow(true);
                    }
                    else
                    {
                        GameSystem.button_controller.BackLayer();
                    }
                }
            );


 
        }

        /// <summary>
        /// With at least 8 PP, loads stage data spending no ticket. Otherwise it offers PP recovery
        /// when recover is true, or pops the layer.
        /// </summary>
        void stageselect_checkPP_next_flow(bool recover)
        {
            if (stagelist_isExistPP())
            {
                GameSystem.scene_controller.StartCoroutine(stageselect_.loadStageData(0, false, stageselect_apiEnd));
            }
            else
            {
                if (recover)
                {
                    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 3, 0.7f);
                    GameSystem.header.PpRecoverPopupStart(
                        Header.Header.PpPopupType.ShortagePp,
                        stageselect_ppOk,
                        stageselect_ppCancel
                    );
                }
                else
                {
                    GameSystem.button_controller.BackLayer();
                }
            }
        }
        /// <summary>
        /// After recovery, loads stage data directly without checking PP again.
        /// </summary>
        void stageselect_ppOk(int flag)
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f);
            GameSystem.scene_controller.StartCoroutine(stageselect_.loadStageData(0, false, stageselect_apiEnd));
        }

        void stageselect_ppCancel(int flag)
        {
            // Cancelling recovery pops the layer that BattleStart pushed.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
            GameSystem.button_controller.BackLayer();
        }

        /// <summary>
        /// BattleLoad calls this with true when enemy loading fails for lack of PP. The recovery
        /// popup's OK, PopupPpRecoveryEnd, runs BattleLoad again.
        /// </summary>
        void battlestart_(bool is_recovery)
        {
            if (is_recovery)
            {
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 3, 0.7f);
                GameSystem.header.PpRecoverPopupStart(
                    Header.Header.PpPopupType.ShortagePp,
                    PopupPpRecoveryEnd,
                    PopupCancel
                );
                return;
            }
            StartCoroutine(BattleLoad());
        }

        //メジャーアルカナ済み
        public void SetMajorInfo(bool is_major)
        {
            // Normalises the flag first, so a user without a big arcana never counts as having
            // seen the message. That makes the first branch require both is_major and a held,
            // unseen big arcana.
            if(string.IsNullOrEmpty(GameSystem.user.user_info.bigArcana))
            {
                GameSystem.user.user_info.opend_major_info = false;
            }

            // 大アルカナを獲得し、戦闘メッセージをまだ見ていない
            if (is_major == true && GameSystem.user.user_info.opend_major_info == false
                && string.IsNullOrEmpty(GameSystem.user.user_info.bigArcana) == false)
            {
                // One-time sequence: the seen flag is set at once, the OK button is the only
                // choice, the battle buttons are hidden and the panel is raised.
                alarm_trans_ = manager_.scene_controller_.PoolObjectCreate(major_arcana_alarm_trans_);
                major_info_finish = false;

                // 一度限りの演出なので、選択肢はOKのみ
                GameSystem.user.user_info.opend_major_info = true;
                ok_button_.SetDelegate(PushOkButton);
                ok_button_.gameObject.SetActive(true);
                android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");

                gameObject.SetActive(true);
                ActiveBattleButton(false);

                jack_label_.text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_03").text; // メッセージ変更

                // The panel is put at order 20, the backdrop at 20 - 1 = 19 behind it, and the
                // alarm at 20 + 1 = 21 in front of it.
                panel_.sortingOrder = 20;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, panel_.sortingOrder - 1);

                // The clip offset is saved before the alarm is reparented and restored afterwards,
                // so the panel's clip offset stays as it was.
                var panel_clip_offset = panel_.clipOffset;
                alarm_trans_.GetComponent<EffectDepthSet>().ReSetSortingOrder(panel_.sortingOrder + 1);
                alarm_trans_.transform.parent = gameObject.transform;
                panel_.clipOffset = panel_clip_offset;

                jack_move_.StartAnimation(1);
                button_list_move_.StartAnimation(1);
            }
            // 大アルカナを獲得していない、または戦闘メッセージを既に見ている
            else
            {
                // Ends the sequence: hides the menu and the OK button and re-enables the battle
                // buttons for the next opening. It keeps or creates the alarm when a big arcana is
                // held, then resets the sorting order and the vertical clip offset.
                major_info_finish = true;
                ok_button_.DelegateClear();

                gameObject.SetActive(false);
                ok_button_.gameObject.SetActive(false);
                ActiveBattleButton(true);

                if (string.IsNullOrEmpty(GameSystem.user.user_info.bigArcana) == false)
                {
                    if (alarm_trans_ == null)
                    {
                        alarm_trans_ = manager_.scene_controller_.PoolObjectCreate(major_arcana_alarm_trans_);
                        alarm_trans_.GetComponent<EffectDepthSet>().ReSetSortingOrder(21);
                        alarm_trans_.transform.parent = gameObject.transform;
                    }

                    var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_04");
                    jack_label_.text = ttable.text; // メッセージ変更
                }
                else
                {
                    var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_01");
                    jack_label_.text = ttable.text; // メッセージ変更
                }

                panel_.sortingOrder = 0;
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

                var panel_clip_offset = panel_.clipOffset;
                // The major sequences shift the clip offset to y -200, and this resets it to 0.
                panel_clip_offset.y = 0;
                panel_.clipOffset = panel_clip_offset;
            }
        }

        //メジャー演出開始(ジャックマンを見るか)
        public void MajorArcanaPresentPopup(bool visible_jackman, System.Collections.Generic.List<SpecialBonusReward> presents)
        {
            // Lists each reward name on its own line, and the popup height grows 30 per line
            // split. Two rewards give "A\nB\n", which splits into 3 parts for a height of 350 + 90
            // = 440. An empty list gives 1 part and 380.
            ButtonTemplate.DelegateFlag push_ok_str = (i) => {
                var str = new System.Text.StringBuilder();
                foreach(var item in presents)
                {
                    str.AppendLine(item.rewardName);
                }
                var text = string.Format(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_EVENT_BIGARCANA_ENTRY_REWARDS").text,
                    str.ToString());

                GameSystem.fade_controller.BackOn(
                    FadeController.BackType.kBlack,
                    0,
                    499,
                    0.7f,
                    0
                );
                // The popup's close callback is PushOkButton, which ends the sequence.
                GameSystem.popup_manager.SetPopup(
                    0,
                    new Vector2(600,350 + 30 * str.ToString().Split('\n').Length),
                    true,
                    false,
                    text,
                    null,
                    null,
                    null,
                    true,
                    500,
                    PushOkButton
                );

            };

            // When true, the label shows TEXT_06 and the OK button opens the reward popup.
            // Otherwise the reward popup is opened at once, and the 0 passed to it is not read.
            if (visible_jackman)
            {
                //演出開始
                ok_button_.SetDelegate(push_ok_str);
                ok_button_.gameObject.SetActive(true);

                gameObject.SetActive(true);
                ActiveBattleButton(false);

                jack_label_.text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_06").text; // メッセージ変更

                panel_.sortingOrder = 20;
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, panel_.sortingOrder - 1);

                var panel_clip_offset = panel_.clipOffset;
                panel_clip_offset.y = -200;
                panel_.clipOffset = panel_clip_offset;

                jack_move_.StartAnimation(1);
                button_list_move_.StartAnimation(1);

            }
            else
            {
                //演出無し(次へ)
                push_ok_str(0);
            }
        }

        /// <summary>
        /// Passing false only marks the win sequence as finished. If no arcana data is found for
        /// bigArcanaId, the method logs a warning and returns, and major_win_finish stays false.
        /// </summary>
        public void MajorArcanaWinPopup(bool active)
        {
            if (active)
            {
                major_win_finish = false;
            }
            else
            {
                major_win_finish = true;
                return;
            }

            // MajorArcanaPopButton later saves the same call with the second argument 0.
            GameSystem.instance.SaveMajorArcanaPop(0, 1);

            ArcanaData majorArcana = GameSystem.arcana_manager.GetMajorArcanaData(GameSystem.user.user_info.bigArcanaId);

            if (majorArcana == null)
            {
                Debug.LogWarning("arcana data is null.");
                return;
            }

            var suit = GameSystem.arcana_manager.GetSuitData(majorArcana.suit);

            // Placeholders are filled in this order: suit name, degree, arcana name.
            var text = string.Format(GameTextBank.GameTextList.GetTable("MyRoom", "MAJOR_POP_TEXT_01").text,
                suit.name,
                majorArcana.degree,
                majorArcana.name
            );

            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, 0);

            GameSystem.popup_manager.SetPopup(
                0,
                new Vector2(600, 300 ),
                true,
                false,
                text,
                null,
                null,
                null,
                true,
                500,
                MajorArcanaPopButton
            );
        }

        /// <summary>
        /// Close callback of the win popup: shows TEXT_05 with an OK button wired to PushOkButton,
        /// using the same raised layout as the other major sequences.
        /// </summary>
        public void MajorArcanaPopButton(int flag)
        {
            GameSystem.instance.SaveMajorArcanaPop(0, 0);

            ok_button_.SetDelegate(PushOkButton);
            ok_button_.gameObject.SetActive(true);

            gameObject.SetActive(true);
            ActiveBattleButton(false);

            jack_label_.text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_05").text; // メッセージ変更

            panel_.sortingOrder = 20;
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, panel_.sortingOrder - 1);

            var panel_clip_offset = panel_.clipOffset;
            panel_clip_offset.y = -200;
            panel_.clipOffset = panel_clip_offset;

            jack_move_.StartAnimation(1);
            button_list_move_.StartAnimation(1);
        }

        void PushOkButton(int flag)
        {
            // The label animation starts hiding at once, but the rest waits for the button list
            // animation to finish.
            jack_move_.StartAnimation(0);

            button_list_move_.StartAnimation(0, () =>
            {
                android_back_key_.SetSendMessageObject(null, "OnClick");

                major_info_finish = true;
                major_win_finish = true;
                // With false, SetMajorInfo always takes its else branch, which hides the menu and
                // restores the normal layout.
                SetMajorInfo(false);
            });
        }



        // ----- Unity -----
        void Back()
        {
            // 存在しない戦闘開始から戻る処理
            AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 0;

            // Both animations start together. Closing waits for the label animation's completion
            // callback, which resets the button flags, closes the menu and removes the backdrop.
            button_list_move_.StartAnimation(0);
            jack_move_.StartAnimation(0, () =>
            {
                GameSystem.button_controller.ResetButtonFlagAll();
                MyRoomBattleMenuActive(false);

                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            });
        }

        /// <summary>
        /// Pushes its own button layer, builds the stage arguments, requests enemy data, then
        /// branches on arcana_manager.error_code.
        /// </summary>
        IEnumerator BattleLoad()
        {
            // 存在しない戦闘開始から帰ってくる処理
            AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 1;
            GameSystem.button_controller.NextLayer();
            int stage_id = -1;
            int stage_cnt = -1;

            // With a chosen stage, copies its id and count and starts at count 1. A stage with
            // stage_num 3 gives cnt_max 3 and cnt_now 1.
            if (0 <= stage_index)
            {
                var info = stageselect_.getStageInfo(stage_index);

                stage_id = info.stage_id;
                var container = AppGameData.temporary.arcana_battle_container;
                var battle_quest_info = container.battle_environment.quest_info;
                battle_quest_info.stage_id = info.stage_id;
                battle_quest_info.cnt_max = info.stage_num;
                int a = 1;
                battle_quest_info.cnt_now = a;
                stage_cnt = a;
            }

            yield return StartCoroutine(GameSystem.arcana_manager.LoadEnemyData(
                true,
                -1,
                -1,
                -1,
                true,
                false,
                stage_id,
                stage_cnt,
                useTicket
                )
            );

            // Pops this method's layer before handing over to the PP recovery popup, whose OK
            // starts BattleLoad again with a new layer.
            if (GameSystem.arcana_manager.error_code == 30014)
            {
                //PPが足りない
                GameSystem.button_controller.BackLayer();
                battlestart_(true);
                
                yield break;
            }
            else if(GameSystem.arcana_manager.error_code == 20139)
            {
                // 戦闘開始出来ない
                string message = GameTextBank.GameTextList.GetTable("MyRoom", "MYROOM_BATTLE_TEXT_05").text;

                // The OK handler pops two layers: this method's own and the one pushed before it
                // by the flow that led here.
                GameSystem.popup_manager.SetPopup(
                        0,
                        new Vector2(600, 350),
                        true,
                        false,
                        message,
                        (flag) => {
                            GameSystem.button_controller.BackLayer();
                            GameSystem.button_controller.BackLayer();
                        },
                        null
                );
            }
            else if (GameSystem.arcana_manager.error_code == 0)
            {
                // Success: detaches the back key, clears the button flags, sets up the launcher
                // and switches to the battle scene.
                android_back_key_.SetSendMessageObject(null, "OnClick");

                GameSystem.button_controller.OutButtonFlagAll();
                GameSystem.launcher.Setup();

                GameSystem.scene_manager.NextScene((int)SceneName.ArcanaBattle, true, true);
            }
            else if(GameSystem.arcana_manager.error_code != 0)
            {
                // A -2 result is rewritten to -1 before the popup, so the popup is shown for -1.
                // The popup's second callback then runs BattleLoad again.
                if (GameSystem.arcana_manager.error_code == -2)
                {
                    GameSystem.arcana_manager.error_code = -1;
                }

                GameSystem.button_controller.BackLayer();
                ErrorCodeList.ErrorCodePopup(GameSystem.arcana_manager.error_code, 500,
                    null,
                    (in_flag) =>
                    {
                        StartCoroutine(BattleLoad());
                    }
                );
                yield break;
            }
        }

        //回復
        void PopupPpRecoveryEnd(int flag)
        {
            // Updates the stage select's local PP and its display before retrying the load.
            GameSystem.button_controller.NextLayer();
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f);
            stageselect_.SetBattleStageLocalPp();
            stageselect_.setPP();
            StartCoroutine(BattleLoad());
        }
        void PopupCancel(int flag)
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
            GameSystem.button_controller.BackLayer();
        }

        /// <summary>
        /// Opens the reserved battle list through the manager without pushing a button layer, and
        /// changes the label to TEXT_02.
        /// </summary>
        void ReserveBattle()
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
            manager_.ReserveBattleButtonCreate();
            manager_.reserve_battle_.OpenList();
            jack_label_.text = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_02").text;
        }

        /// <summary>
        /// Shows or hides every battle button together. The major sequences use it to leave only
        /// the OK button.
        /// </summary>
        void ActiveBattleButton(bool in_active)
        {
            foreach (ButtonTemplate button in battle_button_push_)
            {
                button.gameObject.SetActive(in_active);
            }
        }

        [System.Serializable]
        class GrimoireManager
        {
            public UILabel ticket_num_;
        }


        void Grimoire()
        {
            // Stores the book selection and the scroll flag in AppGameData.temporary for the shelf
            // scene, then switches to it.
            AppGameData.temporary.last_select_book_data_ = new TemporaryLastBookData(1000, 1);
            AppGameData.temporary.fix_book_shelf_scroll_ = true;
            GameSystem.scene_manager.NextScene((int)SceneName.BookShelf, true, true);

        }

        void MemberSelect()
        {
            GameSystem.scene_manager.NextScene((int)SceneName.BattleMemberSelect, true, true);
        }

        // ----- Unity -----
        [System.Serializable]
        class BattleStageSelect
        {
            public GameObject parent_;
            public UIGrid grid_;
            public DecisionButton back_;
            public Transform info_prefab_;
            public bool is_recovery = false;
            public GameObject yesno_obj_;
            public DecisionButton yes_button_;
            public DecisionButton no_button_;
            public UILabel ticket_num_;
            public List<GameObject> list_ = new List<GameObject>();

        }

        //戦闘関係
        bool stagelist_isExistTicket()
        {
            // True only when battle_right is positive, so 0 or a negative count goes to the PP
            // route.
            bool result = false;

            int ticket = GameSystem.user.item_data.battle_right;

            if (0 < ticket)
            {
                result = true;
            }

            return result;
        }

        bool stagelist_isExistPP()
        {
            if (GameSystem.user.parameter.pp < Arcana_Search_PP_)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Callback of loadStageData, read through getErrorCode. Result 1 starts the battle with no
        /// stage chosen. Result 0 opens the stage list, and at level 5 or higher it also hides the
        /// button list, shows TEXT_07 and destroys the alarm. 30014 offers PP recovery, and any
        /// other value does nothing here.
        /// </summary>
        void stageselect_apiEnd(int flag)
        {
            int result = stageselect_.getErrorCode();

            if (result == 1)
            {
                //チケット消費時
                stage_index = -1;

                // The layer is popped before BattleLoad, which pushes its own, so the layer count
                // stays the same.
                GameSystem.button_controller.BackLayer();
                StartCoroutine(BattleLoad());
            }
            else if (result == 0)
            {
                int lv = GameSystem.user.parameter.level;

                // Level 4 opens the list with the buttons still shown, while level 5 takes the
                // branch below.
                if (lv <= 4)
                {
                    stageselect_.open(true, false, flag,
                        stageselect_choice,
                        stageselect_yes,
                        stageselect_no,
                        stageselect_back
                    );

                }

                //Level5以上→メニューを隠して、「何が始まる」を出す
                else
                {
                    button_list_move_.StartAnimation(0);

                    stageselect_.open(true, false, flag,
                        stageselect_choice,
                        stageselect_yes,
                        stageselect_no,
                        stageselect_back
                    );


                    var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_07");
                    jack_label_.text = ttable.text; // メッセージ変更

                    //大アルカナは掃除しておく
                    if (alarm_trans_ != null && alarm_trans_.gameObject != null)
                    {
                        Destroy(alarm_trans_.gameObject);
                    }
                }
            }
            else if (result == 30014)
            {
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 3, 0.7f);
                GameSystem.header.PpRecoverPopupStart(
                    Header.Header.PpPopupType.ShortagePp,
                    PopupPpRecoveryEnd,
                    PopupCancel
                );
            }
        }

        /// <summary>
        /// Records the highlighted stage and previews it in the label. Stage 0 formats the name
        /// only; any other index formats the name and stage_num, for example the name and 5.
        /// </summary>
        void stageselect_choice(int index)
        {
            stage_index = index;
            var info = stageselect_.getStageInfo(index);

            //01 is firstBattle
            string text;
            if (index == 0) {
                const string TEXT_BANK = "Battle";
                const string TEXT_ID = "BATTLE_TEXT_75_1";
                var ttable = GameTextBank.GameTextList.GetTable(TEXT_BANK, TEXT_ID);
                text = ttable.text;
                text = string.Format(text, info.stage_name);
            } else {
                const string TEXT_BANK = "Battle";
                const string TEXT_ID = "BATTLE_TEXT_75";
                var ttable = GameTextBank.GameTextList.GetTable(TEXT_BANK, TEXT_ID);
                text = ttable.text;
                text = string.Format(text, info.stage_name, info.stage_num);
            }

            jack_label_.text = text;
        }

        void stageselect_yes(int index)
        {
            // Confirms the index and starts BattleLoad with that stage.
            stage_index = index;
            StartCoroutine(BattleLoad());
        }

        void stageselect_no(int index)
        {
            // Clears the selection and restores the TEXT_07 prompt while the list stays open.
            stage_index = -1;
            var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_07");
            jack_label_.text = ttable.text;
        }

        void stageselect_back(int index)
        {
            // Brings back the button list hidden at level 5 and above, restores the default text
            // and pops the layer that BattleStart pushed.
            button_list_move_.StartAnimation(1);

            var ttable = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "MYROOM_JACK_TEXT_01");
            jack_label_.text = ttable.text;
            GameSystem.button_controller.BackLayer();
        }
    }
}
