/*
 * Requests user/getInfo and copies the LoginUserData reply into the shared user state through
 * SetLoginUserData. That method is public and static, so other LoginUserData replies can reuse it.
 * It returns at once on a nonzero code and copies each optional block only when it is present. It
 * always sets the fortune, the first-login flag, the solicitation value and the login date, and it
 * redraws the header last.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// ユーザー情報を取得する
	/// </summary>
	public class GetUserInfoAPI : APIBase<BaseAPIRequest, LoginUserData>
	{
		public const string RequestPoint = "user/getInfo";

		public GetUserInfoAPI(MonoBehaviour in_mono) : base(in_mono)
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
			// Called after base.OnComplete, and reads data as that call leaves it.
			SetLoginUserData(data);
		}

		/// <summary>
		/// Copies a user reply (user/getInfo, user/create) into the user data and redraws the
		/// header.
		/// </summary>
		public static void SetLoginUserData(LoginUserData in_data)
		{
			// A failed reply leaves the user state and the header unchanged.
			if (in_data.code != 0)		return;

			Academy.Common.UserParameter user = Academy.GameSystem.user;
			UserInformation info = in_data.user_info;
			// Without user_info, none of the parameter, item or user information fields are
			// touched.
			if (info != null)
			{
				user.parameter.user_id = (int)info.userId;
				user.parameter.user_name = info.name;
				user.parameter.friendId = info.friendId;
				user.parameter.sex = info.sex;
				user.parameter.level = (int)info.level;
				user.parameter.exp = info.exp;
				user.parameter.pp = (int)info.pp;
				user.parameter.max_pp = (int)info.maxPp;
				user.parameter.pp_recovery_time_ = (int)info.ppRecoveryTime;
				user.parameter.one_pp_recovery_time_ = (int)info.onePpRecoveryTime;
				user.parameter.class_name = info.className;
				user.parameter.class_rankId = (int)info.classRankId;
				// classRankId is written both to parameter and to user_info, so the two copies
				// stay equal.
				user.user_info.classRankId = (int)info.classRankId;
				user.user_info.graduatingClass = (int)info.graduatingClass;
				user.item_data.money = (int)info.gold;
				user.item_data.amethyst = (int)info.amethyst;
				// Garments and amulets go through the same UpdateArcanaItem call, one list after
				// the other.
				user.item_data.UpdateArcanaItem(info.garmentList);
				user.item_data.UpdateArcanaItem(info.amuletList);
				UserInfoAPI.SetUserInformation(info);
			}
			if (in_data.personal_info != null)
			{
				user.personal_info = in_data.personal_info;
			}
			if (in_data.banner_info != null)
			{
				user.banner_info = in_data.banner_info;
			}
			if (in_data.user_arcana != null)
			{
				// Each arcana is written by its own ID, with exp and evp cast to int.
				foreach (ArcanaData arcana in in_data.user_arcana)
				{
					Academy.GameSystem.arcana_manager.SetUserArcanaData(arcana.arcanaId, (int)arcana.exp, (int)arcana.evp, arcana.newFlag, arcana.evolutionFlag, -1, arcana.appearanceIds);
				}
			}
			if (in_data.user_ranking_log != null)
			{
				Academy.AppGameData.temporary.ranking_log_data = in_data.user_ranking_log;
			}
			// These four assignments run whether or not the optional blocks above were present.
			UserUpdateAPI.SetDailyFortune(in_data.today_fortune);
			user.is_first_login = in_data.firstLoginFlag;
			user.user_info.userSolicitation = in_data.user_solicitation;
			Academy.AppGameData.temporary.login_date_ = in_data.date;

			// Because of this check, the method can run before a header exists, with only the
			// redraw skipped.
			if (Academy.GameSystem.header != null)
			{
				Academy.GameSystem.header.SetData(false);
			}
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
