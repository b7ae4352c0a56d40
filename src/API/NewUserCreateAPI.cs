using UnityEngine;

namespace API
{
	/// <summary>
	/// 新しいユーザーを作る
	/// </summary>
	public class NewUserCreateAPI : APIBase<NewUserCreateAPI.PostData, LoginUserData>
	{
		public const string RequestPoint = "user/create";

		public NewUserCreateAPI(MonoBehaviour in_mono) : base(in_mono)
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
			// The sex and birthday go into "data" beside the post fields, only when they were set.
			AES(json =>
			{
				if (this.user_birthday_ != null)
				{
					json["data"]["sex"] = this.user_sex_;
					json["data"]["birthday"] = this.user_birthday_;
				}
			});

			return this.form.data;
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			base.OnComplete(in_response);
			GetUserInfoAPI.SetLoginUserData(data);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		private int user_sex_;
		private string user_birthday_ = null;

		/// <summary>
		/// 性別と誕生日を送信データに加える。SetPostParam の前でも後でもよい
		/// </summary>
		public void SetUserSexAndBirthday(int in_sex, string in_birthday)
		{
			this.user_sex_ = in_sex;
			this.user_birthday_ = in_birthday;
		}

		// 送信データ用クラス
		public class PostData : BaseAPIRequest
		{
			public string name;
			public string charaMakeData;
		}
	}
}
