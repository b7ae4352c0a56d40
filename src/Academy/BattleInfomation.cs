/*
 * Builds the one-line battle message shown in skill_info_label_ and fades its backdrop and label
 * in and out. Each public Set method fetches entries from the "Battle" text table with
 * GameTextList.GetTable and combines them with participant names and skill names. It passes the
 * result to SetInfomation, either directly or through a private wrapper that adds framing pieces
 * and a closing piece. Participant indices below 4 go through SetPlayerArcanaInfomation and other
 * entry indices through SetEnemyInfomation; index 5 uses the user's own name and index 6 a stored
 * classmate name. Hide controls visibility: it repositions for the board reversal, clears text on
 * the hiding states and tweens alpha through SetInfomationAlpha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameTextBank;

namespace Academy
{
	namespace ArcanaBattle
	{
		public class BattleInfomation
			: BattleObjectBase
		{
			/// <summary>
			/// Backdrop alpha, drawn at 0.8 times the label alpha by SetInfomationAlpha.
			/// </summary>
			[SerializeField]
			private AnimatedAlpha base_alpha_;
			[SerializeField]
			private	AnimatedAlpha label_alpha_;
			[SerializeField]
			private UILabel skill_info_label_;

			/// <summary>
			/// インフォメーションの初期化処理
			/// </summary>
			/// <param name="in_controller">In_controller.</param>
			public override void Preparation(ArcanaBattleController in_controller)
			{
				base.Preparation (in_controller);
				// Starts fully visible before the position is set for the current board
				// orientation.
				SetInfomationAlpha(1.0f);
				ReversePosition();
			}
			
			/// <summary>
			/// 盤の回転状態に合わせてポジションを置く
			/// </summary>
			public void ReversePosition()
			{
				// Reads the shared reverse flag. When it is set, the whole object is raised 80
				// units and the label and alpha children sit at y = 59.64; otherwise everything is
				// at zero. Preparation, Reset and every Hide call this, so the position always
				// follows the current flag.
				if(AppGameData.temporary.arcana_battle_container.battle_environment.reverse)
				{
					transform.localPosition = Vector3.up * 80.0f;
					Vector3 l_position = new Vector3(0.0f, 0.0f, 0.0f);
					l_position.y = 59.64f;
					skill_info_label_.transform.localPosition = l_position;
					base_alpha_.transform.localPosition = l_position;
					label_alpha_.transform.localPosition = l_position;
				}
				else
				{
					transform.localPosition = Vector3.up * 0.0f;
					Vector3 l_position = new Vector3(0.0f, 0.0f, 0.0f);
					skill_info_label_.transform.localPosition = l_position;
					base_alpha_.transform.localPosition = l_position;
					label_alpha_.transform.localPosition = l_position;
				}
			}

			/// <summary>
			/// ホーム画面に戻る始に呼ぶ
			/// </summary>
			public void Reset()
			{
				// Displays, repositions, then takes the Hide path, which clears the text and sets
				// both alphas to 0 with no tween.
				Hide(HideStates.Display);
				ReversePosition(); 
				Hide(HideStates.Hide);
			}

			/// <summary>
			/// Hides the state.
			/// </summary>
			/// <param name="hide_status">Hide status.</param>
			public override void Hide(HideStates hide_status)
			{
				// Repositions before the base class applies the state, so each state change uses
				// the current reverse flag.
				ReversePosition();
				base.Hide (hide_status);
				switch(hide_status)
				{
				// The current text is kept and fades in from alpha 0.
				case HideStates.MoveDisplay:
					HideInfomation(false);
					break;
				// The text is cleared before the fade-out starts.
				case HideStates.MoveHide:
					ResetInfomation();
					HideInfomation(true);
					break;
				// Immediate hide with no tween; the backdrop also goes to 0 instead of following
				// the 0.8 ratio.
				case HideStates.Hide:
					ResetInfomation();
					SetHideInformationAlpha(0.0f);
					break;
				// The fast flag makes the tween run from 0 to 0, so both alphas drop to 0 at once.
				case HideStates.MoveHideFast:
					ResetInfomation();
					HideInfomation(true,true);
					break;
				default:
					break;
				}
			}

			/// <summary>
			/// Sets the arcana skill infomation.
			/// </summary>
			/// <param name="index">Index.</param>
			public void SetArcanaSkillInfomation(int index , int skill_id)
			{
				// チェインは何も表示しない
				if(skill_id < 0 && skill_id != -4 && skill_id != -6)
				{
					// Negative ids other than -4 and -6 return here, leaving the label's current
					// text unchanged.
					return;
				}
				string l_player  = "";

				// スキル基本系
				string name  = Academy.Skill.SkillManager.GetSkillData(skill_id).name;
				// The index checks for 5 and 6 come before the skill_id checks, so a -4 or -6 at
				// those indices still takes the index branch.
				string l_comp;
				string l_1 	 = "";
				string l_2 	 = "";
				string l_3 	 = "";
				string l_4 	 = "";
				string l_5 	 = "";
				string l_6 	 = "";

				if (index == 5)
				{
					l_player = GameSystem.user.fix_data.name;
					GameTextBank.TextTable l_textTable17 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_17");{ l_1 = l_textTable17.text; }
					GameTextBank.TextTable l_textTable18 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");{ l_2 = l_textTable18.text; }
					// BATTLE_TEXT_07 receives the user name, the skill name and two table pieces
					// as arguments 0 to 3; their placement depends on the table entry.
					GameTextBank.TextTable l_textTable07 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_07");l_comp=string.Format(l_textTable07.text,l_player, name, l_1, l_2);
					SetInfomation(l_comp);
				}
				else if(index == 6)
				{
					l_player = AppGameData.temporary.arcana_battle_container.battle_environment.classmate_name;
					// The classmate name is cleared after it is read, so it is used once; a second
					// call at index 6 gets an empty name.
					AppGameData.temporary.arcana_battle_container.battle_environment.classmate_name = string.Empty;
					
					GameTextBank.TextTable l_textTable17 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_17");{ l_3 = l_textTable17.text; }
					GameTextBank.TextTable l_textTable18 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");{ l_4 = l_textTable18.text; }
					GameTextBank.TextTable l_textTable50 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_50");{ l_5 = l_textTable50.text; }
					// The order is BATTLE_TEXT_17, then the name, then BATTLE_TEXT_50, then
					// BATTLE_TEXT_18; the skill name is not used in this branch.
					l_comp = string.Format("{2}{0}{1}{3}" ,l_player ,l_5 ,l_3 ,l_4);

					SetInfomation(l_comp);
				}
				else if(skill_id == -4)
				{
					// For -4, the entry name is joined with BATTLE_TEXT_51 and no skill name is
					// used; index must be a valid position in battle_arcana_entry_list.
					l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[index].name;
					GameTextBank.TextTable l_textTable51 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_51");{ l_6 = l_textTable51.text; }
					l_comp = string.Format("{0}{1}" ,l_player , l_6);
					
					if (index < 4)
					{
						SetPlayerArcanaInfomation(l_comp);
					}
					else
					{
						SetEnemyInfomation(l_comp);
					}
				}
				else 
				{
					// Handles -6 and every non-negative skill id.
					l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[index].name;
					// 涙か奇跡は特殊表示
					if(skill_id == 36)
					{
						// Skill 36 uses BATTLE_TEXT_08 instead of BATTLE_TEXT_09; both formats
						// take the name and the skill name.
						GameTextBank.TextTable l_textTable08 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_08");l_comp=string.Format(l_textTable08.text, l_player, name);
					}
					else
					{
						GameTextBank.TextTable l_textTable09 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_09");l_comp=string.Format(l_textTable09.text, l_player, name);
					}
					
					if (index < 4)
					{
						SetPlayerArcanaInfomation(l_comp);
					}
					else
					{
						SetEnemyInfomation(l_comp);
					}
				}
			}

			/// <summary>
			/// Sets the arcana special skill infomation.
			/// </summary>
			/// <param name="index">Index.</param>
			public void SetArcanaSpecialSkillInfomation(int index)
			{
				string l_player  = "";
				string l_comp;
				string l_2 	 = "";
				// BATTLE_TEXT_10 is fetched once and becomes the second argument of BATTLE_TEXT_11
				// in both branches.
				GameTextBank.TextTable l_textTable10 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_10");{ l_2 = l_textTable10.text; }
				if (index == 5)
				{
					l_player = GameSystem.user.fix_data.name;
					// Index 5 sets the text directly, without either side wrapper.
					GameTextBank.TextTable l_textTable11 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_11");l_comp=string.Format(l_textTable11.text,l_player , l_2);
					
					SetInfomation(l_comp);
				}
				else 
				{
					l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[index].name;
					GameTextBank.TextTable l_textTable11 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_11");l_comp=string.Format(l_textTable11.text,l_player, l_2);
					
					if (index < 4)
					{
						SetPlayerArcanaInfomation(l_comp);
					}
					else
					{
						SetEnemyInfomation(l_comp);
					}
				}
			}

			/// <summary>
			/// 予言のインフォメーション
			/// </summary>
			/// <param name="index">Index.</param>
			public void SetProphecySkillInfomation(int index ,int skill_id)
			{
				string l_player = "";
				string l_name   = "";
				string l_sname  = "";
				if (skill_id == -4)
				{
					// For -4, the message always goes through the player-side wrapper whatever the
					// index, and the method returns before the skill lookup.
					l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[index].name;
					string l_2;
					GameTextBank.TextTable l_textTable51 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_51");{ l_2 = l_textTable51.text; }
					l_name = string.Format("{0}{1}" ,l_player , l_2);
					SetPlayerArcanaInfomation(l_name);
					return;
				}
				l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[index].name;
				l_sname = Academy.Skill.SkillManager.GetSkillData(skill_id).name;
				GameTextBank.TextTable l_textTable09 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_09");l_name=string.Format(l_textTable09.text ,l_player ,l_sname);
				// Every other skill goes through the prophecy wrapper whatever the index.
				SetProphecyInfomation(l_name);
			}
			
			/// <summary>
			/// 自分が死んだ場合、新たな予言スキルを定義
			/// </summary>
			/// <param name="index">Index.</param>
			public void SetProphecySkillInfomationOfDead(int index)
			{
				// The entry name is followed directly by BATTLE_TEXT_52 and shown through the
				// prophecy wrapper.
				string l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[index].name;
				string l_insert ; { GameTextBank.TextTable l_textTable52 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_52");l_insert=l_textTable52.text; }
				string l_name   = l_player + l_insert;
				SetProphecyInfomation(l_name);
			}

			/// <summary>
			/// 状態変化を起こしたインフォメーション
			/// </summary>
			/// <param name="status">Status.</param>
			public void SetAbnormalStatusInfomation(List<int> status , int in_arcana_id , int in_target_arcana = -1)
			{
				string l_18	 = "";
				string l_player = "";
				string l_target = "";
				string l_12 	= "";
				string l_16 	= "";
				string l_17 	= "";

				
				// Closing piece, passed as the last argument of BATTLE_TEXT_14.
				GameTextBank.TextTable l_textTable18 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");{ l_18 = l_textTable18.text; }
				l_player = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[in_arcana_id].name;
				
				l_target = string.Empty;
				if(in_target_arcana != -1)
				{
					// The target name is looked up only when a target index is given; otherwise it
					// stays empty.
					l_target = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[in_target_arcana].name;
				}
				
				GameTextBank.TextTable l_textTable12 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_12");{ l_12 = l_textTable12.text; }
				GameTextBank.TextTable l_textTable16 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_16");{ l_16 = l_textTable16.text; }
				// Actor index 4 swaps the leading pieces to BATTLE_TEXT_15 and BATTLE_TEXT_13, the
				// same pair SetEnemyInfomation uses.
				if (in_arcana_id == 4)
				{
					GameTextBank.TextTable l_textTable15 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_15");{ l_16 = l_textTable15.text; }
					GameTextBank.TextTable l_textTable13 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_13");{ l_12 = l_textTable13.text; }
				}
				
				// Default body is the actor name plus BATTLE_TEXT_19; the status checks below
				// append to it or replace it.
				GameTextBank.TextTable l_textTable19 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_19");{ l_17 = l_player + l_textTable19.text; }
				
				// Checks run in order and only the first match applies. For example, a list
				// holding both paralysis and poison gets only the paralysis text. A lock-escape
				// status empties l_12 and replaces the body with the target name and
				// BATTLE_TEXT_20.
				if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_LOCK_ESCAPE))
				{
					l_12 = string.Empty;
					l_17 = string.Empty + l_target + GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_20").text;	// NoEscape
				}

				// 回避より下の状態異常は変化を見れるように
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_PARALYSIS)) 			// 麻痺
				{
					l_17 += GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_21").text;
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_DARKNESS)) 			// 暗闇
				{
					l_17 += GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_22").text;
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_UP_ATTACK)) 			// ATK UP
				{
					l_17 += GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_24").text;
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_UP_DEFENCE)) 			// DEF UP
				{
					l_17 += GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_23").text;
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_NIGHTMARE)) 			// 悪夢
				{
					l_17 += GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_88").text;
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_SLEEP)
				  	 || status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_STUN))				// スタン又は睡眠
				{
					l_17 += " 何もできない！";
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_POISON)) 				// 毒
				{
					// Poison, plague and fire replace the whole body with table text, dropping the
					// actor name.
					GameTextBank.TextTable l_textTable25 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_25");{ l_17 = l_textTable25.text; }
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_PLAGUE))
				{
					GameTextBank.TextTable l_textTable26 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_26");{ l_17 = l_textTable26.text; }
				}
				else if(status.Exists(s => s == (int)StatusAilment.STATUS_AILMENT_ELEMENT_FIRE)) 		// 火属性が付与された
				{
					GameTextBank.TextTable l_textTable85 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_85");{ l_17 = l_textTable85.text; }
				}
				else
				{
					// With no matching status, the default body is kept and the message is still
					// shown.
					Debug.Log("none action none status");
				}
				
				string l_comp;
				// BATTLE_TEXT_14 takes the two leading pieces, the body and the closing piece as
				// arguments 0 to 3.
				GameTextBank.TextTable l_textTable14 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_14");l_comp=string.Format(l_textTable14.text, l_16 , l_12, l_17, l_18);

				SetInfomation(l_comp);
			}

			/// <summary>
			/// 敵のメッセージ(ギアスと予言の死代替え)
			/// </summary>
			/// <param name="text">Text.</param>
			public void SetEnemyMessage(string text)
			{
				string l_15;string l_18;
				GameTextBank.TextTable l_textTable15 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_15");{ l_15 = l_textTable15.text; }
				{ GameTextBank.TextTable l_textTable = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");l_18=l_textTable.text; }
				// Wraps the caller's text between BATTLE_TEXT_15 and BATTLE_TEXT_18 only, without
				// the BATTLE_TEXT_13 piece that SetEnemyInfomation adds.
				text = string.Format("{0}{1}{2}" , l_15, text, l_18);
				
				SetInfomation(text);
			}

			/// <summary>
			/// 相手を見るを使用したときのメッセージ
			/// </summary>
			public void SetPlayerWatchMessage()
			{
				string l_3;string l_4;string l_5;
				GameTextBank.TextTable l_textTable17 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_17");{ l_3 = l_textTable17.text; }
				GameTextBank.TextTable l_textTable37 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_37");{ l_4 = l_textTable37.text; }
				{ GameTextBank.TextTable l_textTable = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");l_5=l_textTable.text; }
				// BATTLE_TEXT_37 is itself the format, filled with BATTLE_TEXT_17, the user name,
				// the container's player_mp_recovery value and BATTLE_TEXT_18.
				l_4 = string.Format(l_4, l_3 , GameSystem.user.fix_data.name , AppGameData.temporary.arcana_battle_container.player_mp_recovery,l_5);
				
				SetInfomation(l_4);
			}
			
			/// <summary>
			/// 主従スキル破壊のメッセージ
			/// </summary>
			public void SetMajorBarrierBrokenMessage(int type)
			{
				// メッセージ引数
				string key = "BATTLE_TEXT_59";
				string l_3; string l_4; string l_comp;

				// Types 0 to 3 choose the key; any other value keeps the BATTLE_TEXT_59 default,
				// the same as type 0.
				switch(type)
				{
					case 0:		// 攻撃
						key = "BATTLE_TEXT_59";
						break;
					case 1:		// 属性
						key	= "BATTLE_TEXT_59_A";
						break;
					case 2:		// 状態異常突破
						key	= "BATTLE_TEXT_59_B";
						break;
					case 3:		// 火属性から氷結
						key	= "BATTLE_TEXT_59_C";
						break;
				}

				GameTextBank.TextTable l_textTable17 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_17");{ l_3 = l_textTable17.text; }
				GameTextBank.TextTable l_textTable18 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");{ l_4 = l_textTable18.text; }
				
				l_comp = l_3 + GameTextBank.GameTextList.GetTable("Battle", key).text + l_4;
				// The outline stays only until ResetInfomation resets it to None on the next
				// hiding state.
				skill_info_label_.effectStyle = UILabel.Effect.Outline;
				SetInfomation(l_comp);
			}

			/// <summary>
			/// 主従スキルが使用可能でない場合のメッセージ
			/// </summary>
			public void SetPlayerSkillItemNotAvalableMessage(int index, int skill_id)
			{
				// The skill name is looked up for any index, but only index 5 sets a message;
				// other indices leave the label as it was.
				string l_3; 
				string l_4;
				// 使用するスキルの名前取得
				string l_5 = Academy.Skill.SkillManager.GetSkillData(skill_id).name;
				
				// プレイヤーか使い魔か
				if (index == 5)
				{
					GameTextBank.TextTable l_textTable67 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_67");{ l_3 = l_textTable67.text; }					// 使用済み
					GameTextBank.TextTable l_textTable18 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");{ l_4 = l_textTable18.text; }					// [e-18,2,0](.)で締める
	
					string l_comp = l_5 + l_3 + l_4;
					SetInfomation(l_comp);
				}
			}
	
			/// <summary>
			/// エラーハンドリング時に使用するメッセージ
			/// </summary>
			/// <param name="text">Text.</param>
			public void SetInfomation(string text)
			{
				// Sets only the text; visibility is left to Hide, so a message stays invisible
				// until a display state fades it in.
				skill_info_label_.text = text;
			}

			/// <summary>
			/// 予言したインフォメーション
			/// </summary>
			/// <param name="text">Text.</param>
			private void SetProphecyInfomation(string text)
			{
				string l_15;string l_18;string l_13;string l_comp;
				GameTextBank.TextTable l_textTable15 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_15");{ l_15 = l_textTable15.text; }
				{ GameTextBank.TextTable l_textTable = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");l_18=l_textTable.text; }
				GameTextBank.TextTable l_textTable13 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_13");{ l_13 = l_textTable13.text; }
				// Uses the same BATTLE_TEXT_15 and BATTLE_TEXT_13 framing as SetEnemyInfomation.
				GameTextBank.TextTable l_textTable14 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_14");l_comp=string.Format(l_textTable14.text, l_15, l_13 , text, l_18);
				SetInfomation(l_comp);
			}
			
			/// <summary>
			/// プレイヤーのインフォメーション
			/// </summary>
			/// <param name="text">Text.</param>
			private void SetPlayerArcanaInfomation(string text)
			{
				string l_16;string l_18;string l_12;string l_comp;
				GameTextBank.TextTable l_textTable16 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_16");{ l_16 = l_textTable16.text; }
				{ GameTextBank.TextTable l_textTable = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");l_18=l_textTable.text; }
				GameTextBank.TextTable l_textTable12 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_12");{ l_12 = l_textTable12.text; }
				// Player-side framing uses BATTLE_TEXT_16 and BATTLE_TEXT_12 around the text.
				GameTextBank.TextTable l_textTable14 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_14");l_comp=string.Format(l_textTable14.text, l_16 , l_12 , text , l_18);
				SetInfomation(l_comp);
			}
			
			/// <summary>
			/// エネミーのインフォメーション
			/// </summary>
			/// <param name="text">Text.</param>
			private void SetEnemyInfomation(string text)
			{
				string l_15;string l_18;string l_13;string l_comp;
				GameTextBank.TextTable l_textTable15 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_15");{ l_15 = l_textTable15.text; }
				{ GameTextBank.TextTable l_textTable = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_18");l_18=l_textTable.text; }
				GameTextBank.TextTable l_textTable13 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_13");{ l_13 = l_textTable13.text; }
				GameTextBank.TextTable l_textTable14 = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_14");l_comp=string.Format(l_textTable14.text ,l_15 , l_13 , text , l_18);
				SetInfomation(l_comp);
			}

			/// <summary>
			/// インフォメーションの表示演出
			/// </summary>
			/// <param name="hide">If set to <c>true</c> hide.</param>
			private void HideInfomation(bool hide , bool fast = false)
			{
				// Hiding tweens alpha from 1 to 0. Showing first sets alpha to 0, then tweens from
				// 0 to 1. The fast flag forces the start to 0, so a fast hide goes from 0 to 0.
				// Each tween lasts 0.5 s.
				float to_time = 0.5f;
				int old_alpha = 0;
				int new_alpha = 0;
				if(hide)
				{
					old_alpha = 1;
				}
				else
				{
					SetInfomationAlpha(0.0f);
					new_alpha = 1;
				}

				if(fast) old_alpha = 0;

				Hashtable hash = new Hashtable();
				hash.Add ("from", old_alpha);
				hash.Add("to", new_alpha);
				hash.Add("time", to_time);
				// iTween calls SetInfomationAlpha by name on this object with each interpolated
				// value.
				hash.Add("onupdate", "SetInfomationAlpha");
				hash.Add("easetype", iTween.EaseType.easeInOutCubic);
				iTween.ValueTo (this.gameObject, hash);
			}

			/// <summary>
			/// 透明度の値を反映する
			/// </summary>
			/// <param name="value">Value.</param>
			private void SetInfomationAlpha(float value)
			{
				// The backdrop follows the label at 80%: a value of 0.5 gives the backdrop 0.4 and
				// the label 0.5.
				base_alpha_.alpha = value * 0.8f;
				label_alpha_.alpha = value;
			}
			
			private void SetHideInformationAlpha(float in_alpha)
			{
				// Sets both alphas to the same value, bypassing the 0.8 ratio; the Hide state
				// passes 0.
				base_alpha_.alpha = in_alpha;
				label_alpha_.alpha = in_alpha;
			}
			
			/// <summary>
			/// テキストをnullにする
			/// </summary>
			private void ResetInfomation()
			{
				// Clears the text and undoes the outline set by SetMajorBarrierBrokenMessage.
				skill_info_label_.text = string.Empty;
				if(skill_info_label_.effectStyle == UILabel.Effect.Outline)
				{
					skill_info_label_.effectStyle = UILabel.Effect.None;
				}
			}
			
			/// <summary>
			/// スタンバイの削除
			/// </summary>
			public override void DestroyStanby()
			{
				// Base standby cleanup runs first, then the serialized references are dropped.
				base.DestroyStanby();
				base_alpha_ = null;
				label_alpha_ = null;
				skill_info_label_ = null;
			}
		}
	}
}
