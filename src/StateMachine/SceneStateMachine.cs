using Academy.Common;

namespace StateMachine
{
	/// <summary>
	/// シーンステートマシンを生成するクラス
	/// シーンステートマシンで動作させるStateModuleを作る時は、
	/// controllerを継承して、データを渡せるようにする
	/// こんな感じ
	/// public class SceneStateModule< TController > : SceneStateMachine< TController >.SceneStateModule where TController : SceneControllerMachine
	/// 
	/// ゲーム内のステートマシンで動作させるStateModuleを作る時は、
	/// 普通のStateMachineを使ってください
	/// こんな感じ
	/// public class BaseModule : StateMachine<InFieldStateMachine>.StateModule
	/// </summary>
	/// <typeparam name="TController">Controllerクラス</typeparam>
	public class SceneStateMachine< TController > : UniStateMachine where TController : SceneControllerBase
	{
		/// <summary>
		/// Static, so each closed generic type shares one controller across all its instances.
		/// </summary>
		protected static TController controller_;
		public static TController controller{ get{ return controller_; } }
	}
}
