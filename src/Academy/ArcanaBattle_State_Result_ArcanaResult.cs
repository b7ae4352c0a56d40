/*
 * Runs the experience-result step. On enter it resets is_end, registers PushLevelUpEnd as the
 * panel's level-up callback and starts the exp result. PushLevelUpEnd advances only once all
 * level-ups are shown, and only the first time. In Quest mode it first appends each result
 * arcana's add_hp to the quest takeover data. The callback is removed on exit.
 */
using UnityEngine;
using System.Collections.Generic;

using Academy;
using Academy.ArcanaBattle;
using Academy.GameData;

namespace Academy
{
	namespace ArcanaBattle
	{
		/// <summary>
		/// ステート：魔法戦_結果
		/// </summary>
		public class ArcanaBattle_State_Result_ArcanaResult : StateMachine.SceneStateMachine<ArcanaBattleController>
		{
			//レベルアップのくだり2重回避
			private bool is_end = false;
			//----
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateEnter(animator, stateInfo, layerIndex);

				//レベルアップのくだり2重回避
				is_end = false;
				//----
				controller_.result.push_level_up_end = new BattleObjectBase.PushDelegate(PushLevelUpEnd);

				//戦闘結果処理開始
				controller_.result.ExpResultStart();
			}

			public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateExit(animator, stateInfo, layerIndex);
				controller_.result.push_level_up_end = null;
			}

			//レベルアップ演出終了後演出がタップされた
			private void PushLevelUpEnd()
			{
				//レベルが複数上がった時に対応
				if (!controller_.result.is_all_level_up)
				{
					return;
				}

				//レベルアップのくだり2重回避
				if (is_end)
				{
					return;
				}
				is_end = true;

				ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
				if (ABC.battle_environment.battle_mode == (int)BattleMode.Quest)
				{
					QuestTakeoverData takeover = ABC.battle_environment.quest_takeover;
					List<Arcana.ResultArcana> list = controller_.result.result_arcana;
					// The add_hp values are appended in result_arcana order, one per arcana.
					for (int i = 0; i < list.Count; i++)
					{
						takeover.add_hp.Add(list[i].add_hp);
					}
				}
				this._animator.SetTrigger("NextState");
			}
		}
	}
}
