/*
 * Runs a small state machine that decides whether to warn the user about unanswered prophecies
 * before going to the answer scene. StartState enters CheckAnswerOpenState only when the machine
 * is idle. The open state either goes straight to the exit state or shows a two-button popup over
 * a black backdrop. OK leads to CheckAnswerConnectState, which starts a coroutine that changes
 * scene, and NO leads to the exit state. onUpdate forwards each frame to the current state's
 * OnProc.
 */
using UnityEngine;
using System.Collections;

namespace Academy.ProphecyList {
// 占い回答選択ボタン処理ステートマシン
public class CheckAnswerStateMachine : FSM.StateMachine<CheckAnswerStateMachine>
{
	public CheckAnswerStateMachine() : base(){}
	public class CheckAnswerOpenState : StateModule
	{
		/// <summary>
		/// Takes the exit path when answerWaitBadge is zero or less or when
		/// is_answer_matching_block_ is set; the flag is cleared there, so it suppresses only one
		/// check. A popup already on screen also sends it to exit instead of stacking a second one.
		/// </summary>
		public override void OnEnter()     
		{
			// 次へボタンを押したが回答ができていない場合
			if ( GameSystem.user.user_info.answerWaitBadge <= 0 || AppGameData.temporary.is_answer_matching_block_ )
			{
				// フラグが立っていた場合は戻す
				if ( AppGameData.temporary.is_answer_matching_block_ )
				{
					AppGameData.temporary.is_answer_matching_block_ = false;
				}
				// 回答エラーはないので次に進む
				this.state_machine.SetState<CheckAnswerExitState>();
			}
			else if ( GameSystem.popup_manager.PopupIsActive() == true )
			{
				Debug.LogWarning( "Already show popup." );
				// 多重ポップアップは防ぐ
				this.state_machine.SetState<CheckAnswerExitState>();
			}
			// 回答が残っているのでポップアップを表示
			else
			{
				ShowPopup();
			}
		}
		
		public override void OnProc()     { }
		public override void OnExit()     { }

		private void ShowPopup()
		{
			// The black backdrop goes on before the popup, and both button callbacks turn it off
			// before changing state, so either answer clears it.
			GameSystem.fade_controller.BackOn( UI.FadeController.BackType.kBlack, 0, 299 );
			GameSystem.popup_manager.SetPopup(
				0,
				new Vector2( 600.0f, 350.0f ),
				true,
				true,
				GameTextBank.GameTextList.GetTable( "ProphecyList", "PROPHECYLIST_TEXT_07" ).text,
				// OKボタンが押されたとき
				( int in_flag ) => {
					GameSystem.fade_controller.BackOff( UI.FadeController.BackType.kBlack );
					this.state_machine.SetState<CheckAnswerConnectState>();
				},
				// NOボタンが押されたとき
				( int in_flag ) => {
					GameSystem.fade_controller.BackOff( UI.FadeController.BackType.kBlack );
					this.state_machine.SetState<CheckAnswerExitState>();
				});
		}
	}
	// 遷移
	public class CheckAnswerConnectState : StateModule
	{
		public override void OnEnter()     
		{
			this.state_machine.StartCoroutine( NextScene() );
		}
		
		public override void OnExit()     { }

		private IEnumerator NextScene()
		{
			// Switches the button controller to the next layer for one frame and back before
			// requesting SceneName.AnswerOn.
			GameSystem.button_controller.NextLayer();
			yield return null;
			GameSystem.button_controller.BackLayer();
			GameSystem.scene_manager.NextScene( (int)Common.SceneName.AnswerOn, true, true );
		}
	}
	// 終了処理
	public class CheckAnswerExitState : StateModule
	{
		/// <summary>
		/// Terminal state with no behaviour; being in it is what makes IsEnd report idle so
		/// StartState can run the check again.
		/// </summary>
		public override void OnEnter()     { }
		public override void OnProc()      { }
		public override void OnExit()      { }
	}	
	public void StartState()
	{
		// 回答ボタンStateがUndefinedだったら
		if ( IsEnd() )
		{
			// CheckAnswerOpenStateに移行  
			SetState<CheckAnswerOpenState>();			
		}
	}
	/// <summary>
	/// Idle means never started (mainState null) or parked in CheckAnswerExitState. While the popup
	/// is open or the scene change is pending this returns false, so repeated StartState calls are
	/// ignored.
	/// </summary>
	public bool IsEnd()
	{
		// 初回起動
		if ( mainState == null )
		{
			return true;
		}
		// 回答ボタンStateがExitStateならTrue
		if ( mainState.GetType() == typeof(CheckAnswerExitState) )
		{
			return true;
		}
		return false;	
	}
	
	//---------------------------------------------
	// <summary>
	// プライベートメソッド
	// </summary>
	//---------------------------------------------
	protected override void onAwake()    
	{
		// オーナー登録
		this.SetOwner(this);
	}
	
	protected override void onStart()  {}
	
	protected override void onUpdate()
	{
		if ( mainState != null )
		{
			mainState.OnProc();
		}
	}
	
	protected override void onRelease()  {}
}
}
