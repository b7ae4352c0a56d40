using UnityEngine;

namespace API
{
	/// <summary>
	/// イベントバトルを始める
	/// </summary>
	public class StartEventBattleAPI : APIBase<EventBattlePost, EventBattleResponse>
	{
		public const string RequestPoint = "event/startBattle";

		public StartEventBattleAPI(MonoBehaviour in_mono) : base(in_mono)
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

			// The battle scene reads the enemy and the PP from the battle container, built as
			// BattleStartAPI builds it; a multi-stage event keeps the quest registered before the
			// request, as a stage start does.
			if (data.code != 0)		return;
			BattleStartPost post = null;
			if (post_data.stage_cnt > 0)
			{
				post = new BattleStartPost { storyId = -1, stage_id = post_data.stage_id, stage_cnt = post_data.stage_cnt };
			}
			BattleStartAPI.OnAPICompleteBattleSetting(data, post);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
