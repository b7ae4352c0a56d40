/*
 * Restarts an event battle once the Animator enters this Result state. The coroutine first posts
 * the skill-use logs and waits for them to finish. It then lets the player command print its clear
 * output, if there is one. Next it rebuilds battle start data from the stored event battle arcana
 * and user PP. Finally it fades out and changes scene. SetEventBattleData runs before the fade
 * begins, so the container and the resume save are written before the scene changes.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.ArcanaBattle
{
    //  Animator . Resultステート にアタッチして使用する
    public class ArcanaBattle_State_Result_EventBattleRestart : StateMachine.SceneStateMachine<ArcanaBattleController>
    {
        public ArcanaBattle_State_Result_EventBattleRestart() : base() { }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            Debug.LogWarning("restart for event battle");
            // The work runs on the controller's coroutine runner, so it keeps going over many
            // frames after OnStateEnter returns.
            controller_.StartCoroutine(Async());
        }
        IEnumerator Async()
        {

            // The skill logs are awaited before anything else, so every post finishes before the
            // used-skill list is cleared and the battle data is rebuilt.
            yield return controller_.StartCoroutine(AsyncCSLog(controller_));
            if (controller_.player_command)
                yield return controller_.StartCoroutine(controller_.player_command.PrintClear(controller_));

            SetEventBattleData();
            GameSystem.fade_controller.FadeOut(100, 1f, 0.5f);
            // The loop waits until the fade has finished and the alpha has reached 1, so the
            // screen is fully covered before NextScene is called.
            while (GameSystem.fade_controller.IsFade() || GameSystem.fade_controller.FadeAlpha() < 1f)
                yield return 0;
            GameSystem.scene_manager.NextScene(12, true, true, null);
        }
        void SetEventBattleData()
        {
            var temp = AppGameData.temporary.arcana_battle_container;
            var arcana = temp.event_battle.arcana;
            // With no stored event arcana (null, or id -1 or lower), nothing is written. The fade
            // and the scene change still run.
            if (arcana != null && arcana.id > -1)
            {
                var data = new API.BattleStartData();
                data.arcana = new API.EnemyArcana();
                data.arcana.id = arcana.id;
                data.arcana.type = 5;
                data.arcana.maxHp = (int)arcana.maxHp;
                data.arcana.upsideDownFlag = arcana.upsideDownFlag;
                data.arcana.captureRate = arcana.captureRate;
                data.arcana.skills = arcana.skills;
                data.arcana.actionCount = arcana.actionCount;
                data.arcana.pow = arcana.pow;
                data.arcana.def = arcana.def;
                data.arcana.beauty = arcana.beauty;
                data.arcana.speed = arcana.speed;
                data.arcana.totalEval = arcana.totalEval;
                data.arcana.arcanaId = (int)arcana.arcanaId;
                data.arcana.rank = (uint)arcana.rank;
                data.arcana.suitId = (uint)arcana.suit;
                data.arcana.number = (uint)arcana.number;
                data.user_info = new API.UserInfoPpData();
                data.user_info.maxPp = GameSystem.user.parameter.max_pp;
                data.user_info.pp = GameSystem.user.parameter.pp;
                data.user_info.ppRecoveryTime = GameSystem.user.parameter.pp_recovery_time_;
                data.user_info.onePpRecoveryTime = GameSystem.user.parameter.one_pp_recovery_time_;
                data.message = string.Empty;
                data.barrier = null;
                data.majorTurn = 0;
                data.token = string.Empty;
                data.discovery = 0;
                // The container's skill items are copied into AppGameData.temporary.skillItem with
                // use reset to 0. If the container list is null or empty, the temporary list is
                // not cleared, and whatever it already held is what gets copied back after the
                // call.
                if (temp.skillItem != null && temp.skillItem.Count > 0)
                {
                    AppGameData.temporary.skillItem.Clear();
                    for (int i = 0; i < temp.skillItem.Count; i++)
                    {
                        var skill = new Academy.Common.GameData.SkillItem();
                        skill.itemId = temp.skillItem[i].itemId;
                        skill.quantity = temp.skillItem[i].quantity;
                        skill.skillId = temp.skillItem[i].skillId;
                        skill.use = 0;
                        AppGameData.temporary.skillItem.Add(skill);
                    }
                    Debug.Log("=====> SetEventBattleData Academy.AppGameData.temporary.skillItem : " + AppGameData.temporary.skillItem.Count);
                }
                // The return point and tutorial flag are captured before
                // OnAPICompleteBattleSetting and written back after it. This way the container
                // keeps the values it held before the call, whatever the call does to them.
                var boot_retunr_point = temp.battle_environment.return_point;
                var bool_is_toturial = temp.battle_environment.is_tutorial;
                API.BattleStartAPI.OnAPICompleteBattleSetting(data, null);
                //----------------------------------------------
                //  OnAPICompleteBattleSettingの中でスキルアイテムを初期化してしまうので
                //  データ再格納
                if (AppGameData.temporary.skillItem != null)
                {
                    // The container's list is cleared and refilled from the temporary list,
                    // keeping each item's use value. This round trip leaves both lists holding the
                    // same items.
                    AppGameData.temporary.arcana_battle_container.skillItem.Clear();
                    for (int i = 0; i < AppGameData.temporary.skillItem.Count; i++)
                    {
                        var skill = new Academy.GameData.ArcanaBattleContainer.SkillItem();
                        var temp_skill = AppGameData.temporary.skillItem[i];
                        skill.itemId = temp_skill.itemId;
                        skill.quantity = temp_skill.quantity;
                        skill.skillId = temp_skill.skillId;
                        skill.use = temp_skill.use;
                        AppGameData.temporary.arcana_battle_container.skillItem.Add(skill);
                    }

                }
                //----------------------------------------------

                AppGameData.temporary.is_none_resume_event_battle = true;
                AppGameData.temporary.arcana_battle_container.battle_environment.return_point = boot_retunr_point;
                AppGameData.temporary.arcana_battle_container.battle_environment.is_tutorial = bool_is_toturial;
                AppGameData.temporary.arcana_battle_container.is_none_resume = false;
                AppGameData.temporary.arcana_battle_container.is_event_battle = true;
                // The resume save is the last step, after the event battle flags, return point and
                // tutorial flag have all been set.
                ArcanaBattleResume.BattleSave(BattleResumeState.Start);
            }
        }

        /// <summary>
        /// Posts one skill log per recorded use, one request at a time, each carrying the entry's
        /// id. For example, entries {id 7, count 2} and {id 9, count 1} post 7, 7, then 9. The list
        /// is then cleared so a later pass does not post them again. An empty list only waits one
        /// frame.
        /// </summary>
        IEnumerator AsyncCSLog(MonoBehaviour mono)
        {
            var used_skill_id_list = AppGameData.temporary.arcana_battle_container.used_skill_id_list;
            if (used_skill_id_list.Count > 0)
            {
                foreach (var cnt in used_skill_id_list)
                {

                    for (int i = 0; i < cnt.count; i++)
                    {

                        var api = new API.CSLogAPI(controller_);
                        var param = new API.CSLogPostData();
                        param.csLogType = API.CsLog.Skill;
                        param.param = cnt.id;
                        api.SetPostParam(param);
                        yield return mono.StartCoroutine(api.RequestToPost());
                    }
                }
                used_skill_id_list.Clear();
            }
            else
            {
                yield return 0;
            }
        }
    }
}
