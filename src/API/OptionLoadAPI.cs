/*
 * Loads the user's settings from option/load. On a zero code, it stores the whole optionLoad
 * object in the temporary game data, together with its three push-notice flags as separate fields.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// 設定を読み込む
	/// </summary>
	public class OptionLoadAPI : APIBase<BaseAPIRequest, OptionData>
	{
		public const string RequestPoint = "option/load";

		public OptionLoadAPI(MonoBehaviour in_mono) : base(in_mono)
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
			// A nonzero code leaves the temporary settings and flags untouched.
			if (data.code != 0) return;
			Academy.AppGameData.temporary.option_setting_ = data.optionLoad;
			// The flags are copied as int values, so a later change to the stored option object
			// does not change these three fields.
			Academy.AppGameData.temporary.big_arcana_push_notice_flag_ = data.optionLoad.bigArcanaPushNoticeFlag;
			Academy.AppGameData.temporary.open_answer_push_notice_flag_ = data.optionLoad.openAnswerPushNoticeFlag;
			Academy.AppGameData.temporary.friend_big_arcana_push_notice_flag_ = data.optionLoad.friendBigArcanaPushNoticeFlag;
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
