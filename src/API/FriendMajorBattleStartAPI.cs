using UnityEngine;

namespace API
{
	/// <summary>
	/// フレンドの大アルカナとのバトルを始める
	/// </summary>
	public class FriendMajorBattleStartAPI : APIBase<BattleStartPost, BattleStartData>
	{
		public const string RequestPoint = "battle/friendMajorStart";

		public FriendMajorBattleStartAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint);
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES();

			return this.form.data;
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			base.OnComplete(in_response);

			// The battle is set up from the reply as a friend battle, so the flag is set first.
			if (data.code == 0)
			{
				Academy.AppGameData.temporary.battle_friendMajorBattle = 1;
				Academy.AppGameData.SetWeekId(data.weekId);
				BattleStartAPI.OnAPICompleteBattleSetting(data, post_data);
			}
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
