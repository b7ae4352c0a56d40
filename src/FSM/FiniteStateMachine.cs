/*
 * Generic state machine component in which an owner type derives from StateMachine<Owner> and at
 * most one StateModule is current. SetState constructs the new module, calls OnExit on the old
 * one, then gives the new one a back-reference and calls its OnEnter. SetState<T, N> also queues a
 * second module, which NextState enters later. Unity lifecycle messages are forwarded to
 * overridable on* hooks. Modules can run an API request as a coroutine on the machine and have the
 * response routed to success or failure hooks.
 */
using UnityEngine;
using System.Collections;

namespace FSM
{		
	/// <summary>
	/// 汎用ステートマシンです。
	/// 
	/// オーナークラスの__StateMachine__から派生させて利用してください。
	/// (例：CharacterStateMachine<CharacterController> : StateMachine<CharacterStateMachine<CharacterController>>)
	/// 
	/// __ステートモジュールを設定__
	/// SetState_XXXメソッドを利用して、すぐに動きたいステートを設定してください。
	/// ようは最初に遷移したいステート用です。
	/// 
	/// __ステートモジュールを作る__
	/// StateModuleを継承したステートモジュールを作ってください。
	/// </p>
	/// StateModuleを利用して、アニメーション、エフェクト、サウンドの制御や、データの管理、
	/// オーナークラス内でのステート遷移の制御を行ってください。
	/// 
	/// 
	/// __コード例__
	/// ...StateMachineを行うためのコード
	/// public class YourOwnerMachine : StateMachine<YourOwnerMachine>{
	///     \./ 必要なメソッドを記述
	/// }
	/// ...ステートモジュール群
	/// public class YourOwnerState : StateMachine<YourOwnerMachine>.StateModule {
	///     public YourOwnerState() {}
	///     public override void OnEnter();
	///     public override void OnExit();
	///     public override void OnProc();
	/// }
	/// </summary>	
	/// <typeparam name="Owner">ステートマシンの所有者</typeparam>
	public class StateMachine<Owner> : MonoBehaviour where Owner : StateMachine<Owner>
	{
		/// <summary>
		/// ログのタイプ
		/// </summary>
		public enum LogType
		{
			LOG,
			WARNING,
			ERROR
		}

		/// <summary>
		/// ステートの基底モジュール
		/// </summary>
		public abstract class StateModule
		{	
			/// <summary>
			/// ステートマシンを取得します。
			/// </summary>
			/// <value>ステートマシン</value>
			public StateMachine<Owner> state_machine { get; set; }
			
			public StateModule()
            {
            }
			
			public abstract void OnEnter();
			public abstract void OnExit();
			public virtual void OnProc(){}
			
			// リクエスト用
			private IEnumerator request_;
			
			~StateModule()
			{
			}

		    /// <summary>
		    /// API_Base.RequestToPost の呼び出しとステートマシンの StartCoroutine 変換
		    /// </summary>
		    protected virtual IEnumerator Request<IN_TYPE, OUT_TYPE>(API.APIBase<IN_TYPE, OUT_TYPE> in_request) where IN_TYPE : BaseAPIRequest, new() where OUT_TYPE : BaseAPIResponse
			{

				// The enumerator is kept so RequestStop can stop it if the request has to be cut
				// short.
				request_ = in_request.RequestToPost();

				yield return state_machine.StartCoroutine(request_);

				// Runs after the coroutine ends; RequestCallBack also handles a null response
				// here.
				RequestCallBack((BaseAPIResponse)in_request.data);

			    in_request = null;
			}
			
			protected virtual void RequestSuccess(BaseAPIResponse in_response){}
			protected virtual void RequestFailure(BaseAPIResponse in_response){}
			protected virtual void RequestFailureIgone(BaseAPIResponse in_response){}
			/// <summary>
			/// Hides the loading icon and stops the stored request if there is one. Clearing
			/// request_ makes any later call do nothing.
			/// </summary>
			protected void RequestStop() {
		        // 動作中のリクエストがあれば kill する
				if(request_ != null) {
		            // 動作中のローディングを非表示
		            if(Academy.GameSystem.scene_manager != null) {
		                Academy.GameSystem.scene_manager.ActiveLoadingIcon(false);
		            }

					state_machine.StopCoroutine(request_);
					request_ = null;
				}
			}

		    private void RequestCallBack(BaseAPIResponse in_response)
		    {
		        // Clears the finished request first, which also hides the loading icon.
		        RequestStop();

		        // Code 0 means success; any other code, or a null response, takes the failure
		        // path.
		        if(in_response != null && in_response.code == 0) {
		            RequestSuccess(in_response);
		        } else {
		            if(in_response != null) {
		                Debug.LogWarning("***** RequestFailure *****");
		                Debug.LogWarning("***** ResCode : " + in_response.code);
		                if(in_response.messages != null) {
		                    foreach(string msg in in_response.messages) {
		                        Debug.LogWarning("***** ResMsg : " + msg);
		                    }
		                }
		                if(in_response.error != null) {
		                    Debug.LogWarning("***** ErrorCode : " + in_response.error.code);
		                    Debug.LogWarning("***** ErrorMessage : " + in_response.error.messages);
		                } else {
		                    // A failure with no error block gets an error with code -1 and a placeholder
		                    // message, so failure handlers always see a non-null error.
		                    in_response.error = new ErrorData();
		                    in_response.error.code = -1;
		                    in_response.error.messages = new string[]{ "***** RequestCallBack in_response.error null create! code -1 *****" };
		                }
		            } else {
		                // A null response is replaced by a new response with code -1, so the
		                // failure handler still receives an object.
		                in_response = new BaseAPIResponse();
		                in_response.code = -1;
		            }

		            // Both listed ignore types and every other value call RequestFailure.
		            switch(API.ErrorCodeList.GetIgnoreErrorType(in_response.code)) {
		                case API.ErrorCodeList.IgnoreErrorType.eNone:
		                default:
		                    RequestFailure(in_response);
		                    break;

		                case API.ErrorCodeList.IgnoreErrorType.eAutoReTry:
		                    RequestFailure(in_response);
		                    break;
		            }
		        }
		    }
		};
		
		/// <summary>
		/// 次のステート
		/// 
		/// ステート遷移で、明示的に次のステートがわかるようにしたい時に利用してください。
		/// 例：
		///   state_[A]->state_[B]->state_[C]||state_[X]->state_[C]
		///   →SetState<A,X>()</p>
		///   →state_[B]->state_[C]
		///   →state_[C]と状態がコロコロ変わる所で利用してください。
		/// </summary>
		StateMachine<Owner>.StateModule next_state_;
		
		/// <summary>
		/// Set only through SetOwner, from derived classes.
		/// </summary>
		public Owner owner { get; protected set; }
		public StateMachine<Owner>.StateModule mainState { get; private set; }

		/// <summary>
		/// These hide the inherited gameObject and transform. Awake fills them, so they are null
		/// before Awake runs.
		/// </summary>
		public new UnityEngine.GameObject gameObject { get; private set; }
		public new UnityEngine.Transform transform { get; private set; }

		/// <summary>
		/// 指定のステートを設定します。
		/// </summary>
		/// <typeparam name="T">設定したいステートタイプ</typeparam>
		public void SetState< T >() where T: StateModule, new()
		{
			// The old module's OnExit runs before the new module is created, so mainState is null
			// in between.
			if (mainState != null) {
				mainState.OnExit();
				mainState = null;
			}
			
			mainState = new T();
			// state_machine is set before OnEnter, so OnEnter can already start coroutines on the
			// machine.
			mainState.state_machine = this;
			mainState.OnEnter();
			
			DebugLog( LogType.LOG, "SetState::" + mainState);
		}

		/// <summary>
		/// 次に遷移したいステートを含んだ、指定のステートを設定します。
		/// </summary>
		public void SetState< T, N >() where T: StateModule, new() where N: StateModule, new()
		{
			// 次のステートを設定する
			next_state_ = new N();
			
			// N is constructed before the current module exits, and it replaces any state queued
			// earlier. Unlike SetState<T>, nothing is logged here.
			if (mainState != null) {
				mainState.OnExit();
				mainState = null;
			}
			
			mainState = new T();
			mainState.state_machine = this;
			mainState.OnEnter();
		}

		/// <summary>
		/// 次に遷移したいステートに遷移します。
		/// </summary>
		public void NextState()
		{
			// This needs an earlier SetState<T, N>; with next_state_ null, nothing changes.
			if (next_state_ == null) {
				DebugLog( LogType.WARNING, "NextState::next state is null");
				return;
			}

			if (mainState != null) {
				mainState.OnExit();
				mainState = null;
			}
			
			// The pending state is used once and then cleared.
			mainState = next_state_;
			next_state_ = null;
			mainState.state_machine = this;
			mainState.OnEnter();
		}
		
		protected virtual void onAwake(){}
		protected virtual void onStart(){}
		protected virtual void onUpdate(){}
		protected virtual void onFixedUpdate(){}
		protected virtual void onActive(){}
		protected virtual void onDeActive(){}
		protected virtual void onRelease(){}

		protected void SetOwner(Owner in_owner){
			owner = in_owner;
		}

		private void Awake()
		{
			gameObject = base.gameObject;
			transform = base.transform;

			DebugLog( LogType.LOG, this.GetType() + "::onAwake.");
			
			onAwake();
		}
		
		private void Start()
		{
			DebugLog( LogType.LOG, this.GetType() + "::onStart.");

			onStart();
		}
		
		private void Update()
		{
			DebugLog( LogType.LOG, this.GetType() + "::onUpdate.");

			onUpdate();
		}
		
		private void FixedUpdate()
		{
			DebugLog( LogType.LOG, this.GetType() + "::onFixedUpdate.");
			
			onFixedUpdate();
		}
		
		private void OnEnable()
		{
			DebugLog( LogType.LOG, this.GetType() + "::onActive.");

			onActive();
		}
		
		private void OnDisable()
		{
			DebugLog( LogType.LOG, this.GetType() + "::onDeActive.");

			onDeActive();
		}
		
		private void OnDestroy()
		{			
			DebugLog( LogType.LOG, this.GetType() + "::onRelease.");

			// Only the pending state is dropped; the current module gets no OnExit.
			next_state_ = null;
			
			onRelease();
		}
		
		/// <summary>
		/// The body is empty, so every DebugLog call has no effect.
		/// </summary>
		private void DebugLog(LogType in_type, object message, UnityEngine.Object content = null)
		{
		}
	}
}
