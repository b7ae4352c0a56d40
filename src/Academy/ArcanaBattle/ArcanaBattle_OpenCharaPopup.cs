/*
 * Drives the battle's escape confirmation popup as an Animator state. OnStateEnter picks a message
 * by the serialized state value and the battle settings, locks the player's cards, and registers
 * PushYes, PushCansel and PushOK as the popup's handlers. OnStateEnter and OnStateExit pair up on
 * the button layer, the card colliders and the enemy name alpha. Yes runs the Escape coroutine,
 * which posts a battle-end request, through the v2 API for battle type 2 and the older API
 * otherwise, then moves the Animator on with the NextState trigger or the Exit bool. On some
 * failures Escape runs again through PushErrorEnd.
 */
namespace Academy.ArcanaBattle
{
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    using Academy;
    using Academy.UI;

    //逃走選択SubStateMachineのためのステート

    /// <summary> OpenCharaPopupのStateMachine </summary>
    public class ArcanaBattle_OpenCharaPopup : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        /// <summary>
        /// Values 0 to 3 each choose a popup message; any other value skips the popup and cancels
        /// at once.
        /// </summary>
        [SerializeField]
        int state = 0;                  //0:戦闘に戻る,1:乱入バトルから逃げる,2:スキップチケットで必ず逃げれるバトルから逃げる
        /// <summary>
        /// This flag and the three below are passed unchanged to the popup's SetData to choose
        /// which buttons it shows.
        /// </summary>
        [SerializeField]
        bool isButton = true;
        [SerializeField]
        bool isOkButton = true;
        [SerializeField]
        bool isYesButton = true;
        [SerializeField]
        bool isNoButton = true;

        /// <summary> ステートに入った時 </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {            
            // Pushes a button layer for the popup; OnStateExit pops it with BackLayer, so the two
            // must stay paired.
            GameSystem.button_controller.NextLayer();

            base.OnStateEnter(animator, stateInfo, layerIndex);
            Debug.Log ("==========> ArcanaBattle_OpenCharaPopup state:" + state);
            
            // Clears any NextState left set before entering, so the popup is not passed through at
            // once; states of 4 or more skip the reset and take the cancel path below.
            if (state < 4)
            {//トリガー初期化
                animator.ResetTrigger("NextState");
            }

            //プレイヤーパーティのボタン無効化
            if (controller_.player_party != null){
                // Disables every party card's collider while the popup is open; OnStateExit turns
                // them back on.
                foreach (ArcanaCardObject card in controller_.player_party.card_list){
                    card.SetColliderEnable(false);
                }
            }

            // Table name used for every text lookup below: "Battle" by default, "Story" when
            // battle_mode is 2.
            string msg = "Battle";

            // テキストテーブル名を設定
            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode == 2) msg = "Story";

            string str = string.Empty;

            if(state == 0)
            {
                // Default limit of 10; special students use the game parameter table's maximum
                // instead.
                int bonus_waku_count = 10; //ボーナス枠の数を定義しておくとこが多くなるので一旦初期値10で宣言しておく

                if(GameSystem.user.user_info.is_spStudent)
                {
                    bonus_waku_count = AppGameData.temporary.game_define_data.spstudent_battle_waku_max; //ゲーム内パラメーターテーブルのバトル時の表記最大限界値を参照
                }

                //戦闘に戻る
                if(controller.reserve_list.save_count >= bonus_waku_count)
                {
                    // Message 45 when the save count has reached the limit, for example 10 of 10,
                    // and message 44 below it.
                    GameTextBank.TextTable szMsg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_45");
                    str = szMsg.text;
                }
                else
                {
                    GameTextBank.TextTable szMsg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_44");
                    str = szMsg.text;
                }
            }
            else if(state == 1)
            {
                // Battle type 2 uses message 43; other types use message 42, which a Jackman
                // battle then replaces.
                if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                {
                    GameTextBank.TextTable szMsg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_43");
                    str = szMsg.text;
                }
                else
                {
                    //乱入バトルから逃げる
                    GameTextBank.TextTable szMsg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_42");
                    str = szMsg.text;

                    int arcana_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;

                    if(GameSystem.arcana_manager.IsJackmanBattle(arcana_id))
                    {
                        GameTextBank.TextTable sz_msg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_47_VISCONTI");
                        str = sz_msg.text;
                    }
                }
                
            }
            else if(state == 2)
            {
                GameTextBank.TextTable szMsg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_46");
                str = szMsg.text;
            }
            else if(state == 3)
            {
                GameTextBank.TextTable szMsg = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_47");
                str = szMsg.text;

                // For state 3 the default message 47 is likewise replaced by the VISCONTI text
                // when the enemy id is a Jackman battle.
                int arcana_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;

                if(GameSystem.arcana_manager.IsJackmanBattle(arcana_id))
                {
                    str = GameTextBank.GameTextList.GetTable(msg, "BATTLE_TEXT_47_VISCONTI").text;
                }
            }
            else
            {
                // No popup for other state values: the value is handed to the Animator as
                // BattleSelect, and PushCansel hides the popup and fires Cancel. The return skips
                // SetData, so no popup handlers are registered.
                _animator.SetInteger("BattleSelect", state);
                PushCansel();
                return;
            }

            // Battle type 2 dims the enemy name to half alpha while the popup is up; Yes, No and
            // OnStateExit restore it to 1.
            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
            {
                controller_.enemy_info.NameDisplayAlpha(0.5f);
            }

            // ポップアップに表示するデータを登録
            controller_.chara_popup.SetData(str,
                                            isButton,
                                            PushYes,
                                            PushCansel,
                                            PushOK,
                                            isYesButton,
                                            isNoButton,
                                            isOkButton,
                                            false);
            // Shows the popup after SetData has registered the text, the flags and the three
            // handlers.
            controller_.chara_popup.Hide(BattleObjectBase.HideStates.Display);
        }

        /// <summary> ステートから抜ける時 </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            if(controller != null)
            {
                // Drops the handlers set in OnStateEnter so a later press cannot call back into
                // this state.
                controller.chara_popup.AllDelegateClear();
            }

            //プレイヤーパーティのボタン無効化解除
            if (controller_.player_party != null && controller_.player_party.card_list != null){
                // Undoes the collider lock from OnStateEnter, with an added null check on
                // card_list.
                foreach (ArcanaCardObject card in controller_.player_party.card_list){
                    card.SetColliderEnable(true);
                }
            }

            // Restores full name alpha on exit for any battle type, not only type 2.
            controller_.enemy_info.NameDisplayAlpha(1.0f);

            GameSystem.button_controller.BackLayer();
        }

        /// <summary> ポップアップOKボタン押下処理 </summary>
        private void PushOK()
        {
            // OK only hides the popup and advances through NextState, with no server request.
            controller_.chara_popup.Hide(BattleObjectBase.HideStates.Hide);
            
            _animator.SetTrigger("NextState");
            
        }

        /// <summary> ポップアップYESボタン押下処理 </summary>
        private void PushYes()
        {
            //戦闘に戻るボタン無効
            foreach (ArcanaObject back_button in AppGameData.temporary.arcana_battle_container.arcana_objects)
            {
                // Clears every arcana object's push_click so no other battle button can react
                // during the escape request.
                back_button.push_click = null;
            }

            // Also deactivates the command and party buttons before the request starts.
            controller_.player_command.ActiveAllButton(false);
            controller_.player_party.ActiveAllButton(false);
            
            // Pushes one more button layer on top of the one pushed in OnStateEnter.
            GameSystem.button_controller.NextLayer();

            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
            {
                controller_.enemy_info.NameDisplayAlpha(1.0f);
            }

            // The coroutine is started on controller_ and runs there.
            controller_.StartCoroutine(Escape());
            
        }
        
        /// <summary> ポップアップNOボタン押下処理 </summary>
        private void PushCansel()
        {
            //戦闘に戻るボタン有効
            if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
            {
                // For battle type 2, sets the major info's battle flag back to true before leaving
                // the popup.
                controller_.major_info.setIsBattle(true);
                controller_.enemy_info.NameDisplayAlpha(1.0f);

            }
            
            controller_.chara_popup.Hide(BattleObjectBase.HideStates.Hide);
            
            // Cancel is the trigger the Animator leaves this state on when returning to battle.
            _animator.SetTrigger("Cancel");
        }
        
        /// <summary>
        /// バトルから逃げるAPI通信
        /// </summary>
        IEnumerator Escape()
        {            
            // The saved battle resume data is deleted first, so every run of Escape, retries
            // included, removes it.
            ArcanaBattleResume.DeleteSave();


            //メジャー
            if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 && AppGameData.temporary.arcana_battle_container.arcana_params.Count > 0)
            {
                // Shows the loading icon and calls OutButtonFlagAll for the length of the request.
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.OutButtonFlagAll();
			
                // The v2 branch runs for battle type 2 when arcana_params is not empty.
                API.BattleEndAPIv2 api = new API.BattleEndAPIv2(controller_);
                API.BattleEndRequestV2 post = new API.BattleEndRequestV2();
                post.type = AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;
                // A friend major battle sends type 8 in place of the battle type.
                if(AppGameData.temporary.battle_friendMajorBattle == 1)
                {
                    post.type = 8;
                }
			
                post.endFlag = 1;
                post.token = AppGameData.temporary.arcana_battle_container.battle_environment.token;

                post.bigArcanaBattleId = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;

                // スキルドリンク
                APIrequestSkillItem sp_skillitem = new APIrequestSkillItem();
                post.skillItemData.Clear();
                // Adds the used skill items to the request; UsedItemCountReset clears their counts
                // once the end is accepted.
                post.skillItemData = sp_skillitem.SetPostSkillItem(post.skillItemData);

                api.SetPostParam(post);

                //通信時刻タイプアウト
                api.timeout_time = controller_.api_timeout_time;

                // Waits for the request to finish on the controller's coroutine runner.
                yield return controller_.StartCoroutine(api.RequestToPost());

                // Result code comes from data first, then error_data, and is -1 when neither is
                // set.
                int error_code = 0;
                
                if (api == null){
                    error_code = -1;
                }
                else if (api.data != null){
                    error_code = api.data.code;
                }
                else if (api.error_data != null){
                    error_code = api.error_data.code;
                }
                else{
                    error_code = -1;
                }
			
                GameSystem.scene_manager.ActiveLoadingIcon(false);
			
                //多重通信 60001超過時
                if(error_code == 60001)
                {	
                    // Code 60001 keeps the loading icon up, waits RequestWaitTime, sets
                    // ResponseCode to -1, then restarts Escape through PushErrorEnd.
                    GameSystem.scene_manager.ActiveLoadingIcon(true);
                    yield return new WaitForSeconds(api.RequestWaitTime);
				
                    AppGameData.temporary.arcana_battle_container.ResponseCode = -1;
				
                    PushErrorEnd(0);
                    yield break;
                }

                // These codes count as success for the v2 request, 20051 and 30037 included, which
                // the older branch below does not accept.
                if(error_code == 0 || error_code == 10000 || error_code == 30019 || error_code == 30022 || error_code == 30024 || error_code == 20051 || error_code == 30037)
                {
                    API.BattleTokenBuffer buf = API.BattleEndAPIv2.getData(api.data.token);

                    // Cleanup and the NextState trigger run only when is_exec reports true for
                    // index 1 of this token; slot 1 of the token's buffer is then set to true.
                    if (API.BattleEndAPIv2.is_exec(api.data.token, 1)) 
                    {
                        buf.is_exec[1] = true;
                        sp_skillitem.UsedItemCountReset();
					
                        controller_.chara_popup.Hide(BattleObjectBase.HideStates.Hide);
                        controller_.DeleteLoseEff();
                        controller_.simulater.ResetUserSkill();
                        
                        _animator.SetTrigger("NextState");
                    }

                }else if (controller_.isBattleEndErrorCode(error_code))
                {
                    // Codes the controller treats as ending the battle get the same cleanup as a
                    // success, without the token check.
                    sp_skillitem.UsedItemCountReset();
					
                    controller_.chara_popup.Hide(BattleObjectBase.HideStates.Hide);
                    controller_.DeleteLoseEff();
                    controller_.simulater.ResetUserSkill();
                    
                    _animator.SetTrigger("NextState");
                    
                }else
                {
                    // Any other code shows an error popup; PushErrorEnd is passed as the fourth
                    // argument here but as the third in the older branch.
                    API.ErrorCodeList.ErrorCodePopup(error_code, 
                                                     100, 
                                                     null,
                                                     PushErrorEnd);
                }
            }
            else if (AppGameData.temporary.arcana_battle_container.arcana_params.Count > 0)
            {
                // Older endpoint for other battle types when arcana_params is not empty; no
                // timeout is set on this request.
                Academy.GameData.ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

                int damage = 0;
			
                GameSystem.scene_manager.ActiveLoadingIcon(true);
                GameSystem.button_controller.OutButtonFlagAll();
			
                API.BattleEndAPI api = new API.BattleEndAPI(controller_);
                API.BattleEndRequest post = new API.BattleEndRequest();

                post.id = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
                post.arcanaId = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
                post.predictId = AppGameData.temporary.arcana_battle_container.battle_environment.prophecy_id;

                if(GameSystem.arcana_manager.IsJackmanBattle(ABC.battle_enemy.id))
                {
                    // Jackman battles report the damage dealt to arcana_params entry 4 as max HP
                    // minus current HP, so 1000 and 650 send 350. This needs at least five
                    // entries; other battles send 0.
                    damage = ABC.arcana_params[4].max_hp_ - ABC.arcana_params[4].temp_hp_;
                }

                post.damage = damage;
                post.type = AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;
                post.storyId = AppGameData.temporary.arcana_battle_container.battle_environment.storyId;
                post.storyBattleCounter = AppGameData.temporary.arcana_battle_container.battle_environment.storyBattleCounter;
                // The request reports an escape: not a win, battle ended, escaped.
                post.winFlag = 0;
                post.endFlag = 1;
                post.escapedFlag = 1;
                post.token = AppGameData.temporary.arcana_battle_container.battle_environment.token;

                post.bigArcanaBattleId = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;

                // Quest battles, mode 1, also send the stage id and current count, and is_questEnd
                // is set before the request, whatever its result.
                if(ABC.battle_environment.battle_mode == 1)
                {
                    Academy.GameData.BattleQuestInfo info = ABC.battle_environment.quest_info;

                    post.stage_id = info.stage_id;
                    post.stage_cnt = info.cnt_now;
						
                    ABC.battle_environment.is_questEnd = true;
                }

                // スキルドリンク
                APIrequestSkillItem sp_skillitem = new APIrequestSkillItem();
                post.skillItemData.Clear();
                post.skillItemData = sp_skillitem.SetPostSkillItem(post.skillItemData);
                
                api.SetPostParam(post);
			
                // Sent without the 60001 wait-and-retry used in the v2 branch.
                yield return controller_.StartCoroutine(api.RequestToPost());
			
                int error_code = 0;
                
                if (api == null){
                    error_code = -1;
                }
                else if (api.data != null){
                    error_code = api.data.code;
                }
                else if (api.error_data != null){
                    error_code = api.error_data.code;
                }
                else{
                    error_code = -1;
                }
			
                GameSystem.scene_manager.ActiveLoadingIcon(false);

                // The success codes here exclude 20051 and 30037, which the v2 branch accepts.
                if(error_code == 0 || error_code == 10000 || error_code == 30019 || error_code == 30022 || error_code == 30024)
                {
                    sp_skillitem.UsedItemCountReset();
				
                    controller_.chara_popup.Hide(BattleObjectBase.HideStates.Hide);
                    controller_.DeleteLoseEff();
                    // Leaves through the Exit bool rather than the NextState trigger used by the
                    // v2 branch.
                    _animator.SetBool("Exit", true);
                    
                }else
                {
                    // On failure the error popup gets PushErrorEnd as its third argument, so the
                    // escape can be sent again.
                    API.ErrorCodeList.ErrorCodePopup(error_code, 
                                                     100, 
                                                     PushErrorEnd,
                                                     null);
                }

            }
            else
            {
                // Without arcana_params, no request is sent and the state advances at once.
                _animator.SetTrigger("NextState");
            }
			
			
        }

        /// <summary>
        /// バトルを逃げるエラー後の処理
        /// </summary>
        void PushErrorEnd(int flag)
        {
            // The flag is ignored; the whole Escape coroutine runs again from the start, deleting
            // the save and building a new request.
            controller_.StartCoroutine(Escape());
        }

    }
}
