/*
 * Ends an arcana battle when its animator state is entered. It sets the frame rate, clears the
 * friend major-battle id and fades as the mode requires, then runs Async. An unfinished quest is
 * restarted and sent back into the animator flow. Otherwise the battle's resources are released,
 * the resume save is dropped unless restarting, and user info is refreshed. Skill-use logs are
 * then sent, and the next scene is chosen from battle_type, the tutorial flag, the return point
 * and the previous scene.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

using Academy.GameData;
using StateMachine;
using Academy.Story;

using API;
using Academy.UI;




namespace Academy.ArcanaBattle
{
	public class ArcanaBattle_State_Finalize : SceneStateMachine<ArcanaBattleController> {

		public ArcanaBattle_State_Finalize(){}

		public override void OnStateEnter ( Animator animator, AnimatorStateInfo stateInfo, int layerIndex  ){
			base.OnStateEnter(animator, stateInfo, layerIndex);

			//--------------------------------
			// フレームレート
			Application.targetFrameRate = 30;
			//--------------------------------
			// フレンドランクと一緒に禁断魔冥した際のフレンドユーザーIDを削除
			AppGameData.temporary.battle_friendMajorBattle = 0;

			//--------------------------------
			// フェードを掛ける
			ArcanaBattleContainer abc = AppGameData.temporary.arcana_battle_container;
			// In a quest, the fade-out happens only once the quest has ended, because an
			// unfinished quest continues through QUEST_restart in Async.
			if(abc.battle_environment.battle_mode == (int)BattleMode.Quest){
				if (abc.battle_environment.is_questEnd){
					GameSystem.fade_controller.FadeOut( 1000, 1f, 0.3f, default(Color));
				}
				controller_.StartCoroutine(Async());
			}else{
				GameSystem.fade_controller.FadeOut( 1000, 1f, 0.3f, default(Color));
				controller_.StartCoroutine(Async());
			}
		}

		private IEnumerator Async(){
			ArcanaBattleContainer abc = AppGameData.temporary.arcana_battle_container;
			
			// idmの再発行エラー(コード:20112)が返ってきた場合、タイトルに戻る
			if (GameSystem.arcana_manager.error_code == 20112)
			{
				// This check comes before any cleanup, so none of the steps below run on this
				// path.
				GameSystem.scene_manager.NextScene(3, true);
				yield break;
			}

			if(abc.battle_environment.battle_mode == (int)BattleMode.Quest){
				if (!abc.battle_environment.is_questEnd){
					GameSystem.scene_manager.ActiveLoadingIcon(true);
					// After the restart, Exit is cleared, any pending Escape trigger is reset, and
					// Entry plus NextState move the animator out of Finalize. The yield break
					// skips all the cleanup below.
					yield return controller_.StartCoroutine(controller_.QUEST_restart());
					_animator.SetBool(	"Exit", false );
					_animator.ResetTrigger(	"Escape" );
					_animator.SetBool(	"Entry", true );
					_animator.SetTrigger(	"NextState");
					yield break;
				}else{
					yield return new WaitForSeconds(0.3f);
					controller_.UnLoadStartAtlasTexture();
				}
			}else{
				//--------------------------------
				// Binderが余っていたら除去しておく
				StateMachine.SceneStateMachine<ArcanaBattleController>.controller.effect_manager.DisposeBinder();
			}
			//--------------------------------
			// 終了状態にしておく
			AppGameData.temporary.arcana_battle_container.is_finalize = true;
			
			yield return new WaitForSeconds(0.3f);

			//--------------------------------
			// バトルの中断データISを削除して良い
			if (!AppGameData.temporary.arcana_battle_container.is_restart){
				// The resume save is kept whenever the battle is flagged to restart.
				ArcanaBattleResume.DeleteSave();
			}

			//--------------------------------
			// Userの情報を更新しておく
			GetUserInfoAPI api = new GetUserInfoAPI(controller_);
			yield return controller_.StartCoroutine(api.RequestToPost());

			GameSystem.launcher.BattleBadgeUpdate();

			// This snapshot of the environment is what the scene routing at the end uses.
			int			battle_type		= abc.battle_environment.battle_type;
			bool		is_tutorial		= abc.battle_environment.is_tutorial;
			bool		is_win			= abc.battle_environment.is_win;
			int			return_point	= abc.battle_environment.return_point;
			bool 		enabledWinOnly	= abc.battle_environment.enabledWinOnly;

			//--------------------------------
			// 新アトラスの読み込みを終了(リリース)しておく
			yield return  controller_.StartCoroutine( GameSystem.atlas_controller.LoadTexture(AtlasController.TextureType.DailyPrint) );
			yield return  controller_.StartCoroutine( GameSystem.atlas_controller.LoadTexture(AtlasController.TextureType.Divination) );

			// CriLogを送信
			yield return  controller_.StartCoroutine( AsyncCSLog(controller_) );

			//--------------------------------
			// 演出で使用しているメモリをClearしておく
			if (controller_.player_command){
				yield return  controller_.StartCoroutine( controller_.player_command.PrintClear(controller_) );
			}

			AppGameData.temporary.arcana_battle_container.is_finalize = false;

			//--------------------------------
			// 次の戦闘に持ち越さない
			if(!AppGameData.temporary.arcana_battle_container.is_restart){
				// Only a battle that is not restarting drops controller_. A restart stops here and
				// skips every scene change.
				StateMachine.SceneStateMachine<ArcanaBattleController>.controller_ = null;
			}else{
				yield break;
			}

			AppGameData.temporary.is_none_resume_event_battle = false;

			//--------------------------------
			bool enabled_fade = GameSystem.fade_controller.FadeAlpha() == 0f;
			if (battle_type == 4){
				if (is_tutorial){
					GameSystem.scene_manager.NextScene(9, enabled_fade);
				}else {
					// Started on GameSystem.instance because controller_ was just set to null.
					GameSystem.instance.StartCoroutine(NextStoryBattle(GameSystem.instance, is_win, enabledWinOnly));
				}
				yield break;
			}
				
			//--------------------------------
			// 戦闘から帰還
			if (is_tutorial){
				//--------------------------------
				// チュートリアルのフェード
				TutorialEnd(return_point, enabled_fade);
			}
			else{
				// The default is to return to the scene the battle came from. For example,
				// return_point 9 becomes scene 23 with return_point 1, and the check below then
				// stores 1 in battle_returnPoint.
				int		l_next_scene		= GameSystem.scene_manager.before_scene_id;
				object Scene_argment = null;

				//--------------------------------
				// 着陸点があったら、それぞれに対応したシーンへ
				if(return_point == 	 9 /* ArcanaHandbookScene */) {
					l_next_scene = 23;
					return_point = 	 1 /* BookShelfScene     */;

				
				}
				// A previous scene of 10 wins over return points 7, 3 and 10, but the return_point
				// 9 rewrite above has already run.
				if (GameSystem.scene_manager.before_scene_id == 10){
					//--------------------------------
					// ショップ戦闘始めるの実行した場合
					l_next_scene = 11;
				}
				else if (return_point == 7){
					//--------------------------------
					// 再戦到達地点ならガリモワ初期
					AppGameData.temporary.battle_returnPoint = 0;
					l_next_scene = 11;
				}
				else if(return_point == 3 /* OwnedGrimoireScene*/){
					//--------------------------------
					// 所持魔道書一覧であればターン開始位置を初期化
					AppGameData.temporary.battle_returnPoint = 0;
					l_next_scene = 9;
				}else if(return_point == 10 /* FriendRankScene */){
					AppGameData.temporary.battle_returnPoint = 0;
					l_next_scene = 18;
					Scene_argment = AppGameData.temporary.battle_friendMajor_friendId;
				}

				// The return point is stored only for scenes 23, 2 and 3, and then 2 and 3 are
				// redirected to 23. For example, a previous scene of 2 with return_point 0 stores
				// 0 and goes to 23.
				if (l_next_scene == 23
				||  l_next_scene == 2
				||  l_next_scene == 3){
					AppGameData.temporary.battle_returnPoint = return_point;
				}

				if (l_next_scene == 2
				||  l_next_scene == 3){
					l_next_scene = 23;
				}
				GameSystem.scene_manager.NextScene(l_next_scene, enabled_fade, true, Scene_argment);

			}


		}

		private void TutorialEnd(int in_return_point, bool in_enabled_fade){
			// Return point 3 goes to scene 9 and 7 goes to 11. Every other value, 1 included, goes
			// to 23.
			int next_scene = 23;
			switch(in_return_point){
			case 3:
				next_scene = 9;
				break;
			case 7:
				next_scene = 11;
				break;
			case 1:
				next_scene = 23;
				break;

			}
			GameSystem.scene_manager.NextScene(next_scene, in_enabled_fade, true);
		}





		/// <summary>
		/// バトル終了時に、CriLogを吐く
		/// </summary>
		private IEnumerator AsyncCSLog(MonoBehaviour mono){
			// Each use is posted as its own type-66 request, one after another. For example, an
			// entry with id 5 and count 3 sends three posts with param 5. The list is cleared
			// afterwards so the logs are not sent again.
			var used_skill_id_list = AppGameData.temporary.arcana_battle_container.used_skill_id_list;

			if (0 < used_skill_id_list.Count){
				foreach (var cnt in used_skill_id_list){
					for(var j=0; j<cnt.count; j++){
						API.CSLogAPI api = new API.CSLogAPI(controller_);
						API.CSLogPostData param = new API.CSLogPostData();
						param.csLogType = 66;
						param.param = cnt.id;
						api.SetPostParam(param);
						yield return mono.StartCoroutine(api.RequestToPost());
					}
				}
				used_skill_id_list.Clear();
			}
			else{
				yield return 0;
			}
		}




		private IEnumerator NextStoryBattle(MonoBehaviour mono, bool isWin, bool enabledWinOnly){
			bool enabled_fade = GameSystem.fade_controller.FadeAlpha() == 0f;

			var storyExt = Academy.Story.GurimoireExternalData.Instance;
			storyExt.Load(false);
			// The last book position is set from the loaded chapter and part before the result is
			// known.
			AppGameData.temporary.last_select_book_data_ = new BookShelf.TemporaryLastBookData(storyExt.data.chapter, storyExt.data.part);

			// A win records 1 and a loss records -1, and both then share the same routing: a
			// previous scene of 12, 2 or 3 goes to 14, and any other goes back. With
			// enabledWinOnly a loss records nothing, clears the story data and goes to 13.
			if (isWin){
				
				storyExt.data.battleResultList.Add(1);
				storyExt.data.inBattle = false;
				storyExt.Save();

				StoryManager.SetStoryNumber(storyExt.data.chapter, storyExt.data.part, true);
				int before_scene = GameSystem.scene_manager.before_scene_id;

				if (before_scene == 12){
					GameSystem.scene_manager.NextScene(14, enabled_fade);
				}else if (before_scene == 2 || before_scene == 3){
					GameSystem.scene_manager.NextScene(14, enabled_fade);
				}else{
					GameSystem.scene_manager.NextScene(before_scene, enabled_fade);
				}

			}else if(enabledWinOnly){
				StoryManager.SetStoryNumber(-1, -1);
				storyExt.ClearData();
				AppGameData.temporary.story_auto_speed_ = -1;
				GameSystem.scene_manager.NextScene(13, enabled_fade);
			}else{
				storyExt.data.battleResultList.Add(-1);
				storyExt.data.inBattle = false;
				storyExt.Save();

				StoryManager.SetStoryNumber(storyExt.data.chapter, storyExt.data.part, true);
				int before_scene = GameSystem.scene_manager.before_scene_id;

				if (before_scene == 12){
					GameSystem.scene_manager.NextScene(14, enabled_fade);
				}else if (before_scene == 2 || before_scene == 3){
					GameSystem.scene_manager.NextScene(14, enabled_fade);
				}else{
					GameSystem.scene_manager.NextScene(before_scene, enabled_fade);
				}
			}

			yield return 0;
		}


	}
}
