/*
 * Shows the event reward popup after a battle. On enter, Async fades to black and waits until the
 * fade is done and fully opaque, plus 0.5 s. ResultPopup then builds one line per reward name and
 * shows the popup. OnClosePopup clears the reward list and picks the next animator step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Academy;
using Academy.ArcanaBattle;
using Academy.UI;
using Academy.GameData;
using API;

namespace Academy
{
	namespace ArcanaBattle
	{
		/// <summary>
		/// ステート：魔法戦_結果
		/// </summary>
		public class ArcanaBattle_State_Result_EventBattlePresents : StateMachine.SceneStateMachine<ArcanaBattleController>
		{
			//----
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				base.OnStateEnter(animator, stateInfo, layerIndex);
				controller_.StartCoroutine(Async());
			}

			IEnumerator Async()
			{
				// 画面を真っ黒に
				GameSystem.fade_controller.FadeOut(0, 1.0f, 0.5f);
				while (GameSystem.fade_controller.IsFade() || GameSystem.fade_controller.FadeAlpha() < 1.0f)
				{
					yield return 0;
				}

				yield return new WaitForSeconds(0.5f);
				
				ResultPopup();
			}

			private void ResultPopup()
			{
				ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

				string atext = string.Empty;
				float po_y = 350;

				// Event battles and non-Major battles use the BATTLE_EVENT_REWARDS text, with the
				// reward list as the first argument and an empty second one. Major battles use
				// BATTLE_EVENT_BIGARCANA_REWARDS with the list only and keep the 350 height.
				if (ABC.is_event_battle)
				{
					string rewors = string.Empty;	//報酬名一覧

					List<SpecialBonusReward> list = ABC.event_present_list;
					for ( int i = 0; i < list.Count; ++i )
					{
						// Each reward name is followed by a newline, so the list ends with a line
						// break.
						rewors += list[i].rewardName + "\n";
					}

					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_EVENT_REWARDS");
					atext = table.text;
					atext = string.Format(atext, rewors, string.Empty);
					
					//x個以上なら、ポップアップのy座標を伸ばして調整
					if ( list.Count <= 2 ) {
						po_y = 350;
					}
					else {
						// Height grows by 22 per reward beyond two: 5 rewards give 350 + 22*3 =
						// 416.
						po_y = 350 + 22*(list.Count - 2);
					}
				}
				else if (ABC.battle_environment.battle_type != (int)BattleType.Major)
				{
					string rewors = string.Empty;	//報酬名一覧
					
					List<SpecialBonusReward> list = ABC.event_present_list;
					for ( int i = 0; i < list.Count; ++i )
					{
						rewors += list[i].rewardName + "\n";
					}
					
					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_EVENT_REWARDS");
					atext = table.text;
					atext = string.Format(atext, rewors, string.Empty);
					
					//x個以上なら、ポップアップのy座標を伸ばして調整
					if ( list.Count <= 2 ) {
						po_y = 350;
					}
					else {
						po_y = 350 + 22*(list.Count - 2);
					}
				}
				else
				{
					string rewors = string.Empty;	//報酬名一覧
					
					List<SpecialBonusReward> list = ABC.event_present_list;
					for ( int i = 0; i < list.Count; ++i )
					{
						rewors += list[i].rewardName + "\n";
					}
					
					atext = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_EVENT_BIGARCANA_REWARDS").text;
					atext = string.Format(atext, rewors);
				}

				//---
				
				CRI.AtomAudioPlayer.Play ("EVENT_REWARD_POPUP");
				// The popup has only a cancel button, wired to OnClosePopup.
				GameSystem.popup_manager.SetPopup(
					0,																		//ポップアップの種類
					new Vector2(600, po_y),													//ポップアップの幅,高さ
					true,																	//キャンセルボタン有無
					false,																	//OKボタン有無
					atext,																	//ポップアップに表示するテキスト
					null,																	//キャンセルボタンのテキスト
					null,																	//OKボタンのテキスト
					null,																	//キャンセルボタンのイメージ
					true,																	//Cボタンのフレーム用スプライト名
					400,																	//文字サイズ
					new ButtonTemplate.DelegateFlag(OnClosePopup)	//キャンセルボタンのデリゲートポインタ
				);
			}

			void OnClosePopup( int f )
			{
				ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
				
				// The reward list is cleared first, so it is empty whichever step follows.
				ABC.event_present_list.Clear();
				
				//倒しているアルカナが報酬の場合はドローはなし、バトル終了
				if ( ABC.is_event_battle == false )
				{
					ArcanaBattleContainer.BattleEnvironment environment = ABC.battle_environment;
					BattleEndEventBattle e_battle = ABC.event_battle;
					if ( e_battle.arcana != null )
					{
						// Outside event battles, a draw is set up only when event_battle has an
						// arcana whose id is above -1 and differs from battle_id; the animator
						// then gets ArcanaType 1 and EventBattleResult 1 instead of a trigger.
						// E.g. id 12 with battle_id 30 draws, while id -1 or id 30 fires
						// NextState.
						if ( e_battle.arcana.id > -1 && e_battle.arcana.id != environment.battle_id )
						{
							//ドロー
							this._animator.SetInteger("ArcanaType", 1);
							this._animator.SetInteger("EventBattleResult", 1);
							
						}
						else
						{
							this._animator.SetTrigger("NextState");
						}
					}
					else
					{
						this._animator.SetTrigger("NextState");
					}
				}
				else
				{
					this._animator.SetTrigger("NextState");
				}
			}
		}
	}
}
