//****************************************************************
// ステートマシーンに対して，APIアクセスのシンタックスシュガー追加
//****************************************************************
using FSM;
using API;

namespace StateMachine
{
	/// <summary>
	/// Adds no members; it only requires TAPI to be an APIInterface on top of UniStateMachine.
	/// </summary>
	public class APIStateMachine< TAPI > : UniStateMachine where TAPI : APIInterface
	{
	}
}
