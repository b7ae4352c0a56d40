/*
 * Sends a profile update to /user/updateInfo. Callers first store either a sex and birthday or an
 * introduction in private fields, and GetRequestData then packs them into an encrypted JSON data
 * object. The reply is read as TodayFortuneData, and its fortune of the day, when present, is
 * copied into AppGameData.temporary.
 */
using UnityEngine;
using LitJson;

namespace API
{
	public class UserUpdateAPI : APIBase<BaseAPIRequest, TodayFortuneData>
    {

		public class PostParam : BaseAPIRequest
		{
			public int userSex;
			public string userBirthday;
			public string introduction;
		}
        public const string RequestPoint = "/user/updateInfo";

        private string userBirthday = string.Empty;
        private string introduction = string.Empty;

        private int userSex;

        public UserUpdateAPI(MonoBehaviour in_mono) : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.complete = OnComplete;
            this.error = OnError;
        }

        /// <summary>
        /// Must run after UpdateSexAndBirthday or UpdateIntroduction, since the private fields are
        /// read only while the request is built here.
        /// </summary>
        protected override byte[] GetRequestData()
        {
            //  暗号化する
            AES((p) =>
            {
                JsonData json_data = new JsonData();
                json_data.SetJsonType(JsonType.Object);
                // Sex 0 is treated as unset and left out; sex 2 with a birthday sends {userSex: 2,
                // userBirthday: ...} and no introduction.
                if (userSex != 0)
                {
                    json_data["userSex"] = userSex;
                }

                // A birthday turns this into a sex and birthday update; otherwise the introduction
                // is sent instead. The two kinds never go in one request.
                if (userBirthday != string.Empty)
                {
                    json_data["userBirthday"] = userBirthday;
                }

                else
                {
                    // Sent even when empty, so a request with neither update set posts an empty
                    // introduction.
                    json_data["introduction"] = introduction;
                    
                }

                p["data"] = json_data;
            });

            return form.data;
        }

        /// <summary>
        /// APIから結果が戻ってきたら行う処理
        /// </summary>
        /// <param name="in_response"></param>
        protected override void OnComplete(byte[] in_response)
        {

            base.OnComplete(in_response);

            SetDailyFortune(data.today_fortune);
        }

        /// <summary>
        /// Keeps a reply's fortune of the day for the fortune popup.
        /// </summary>
        public static void SetDailyFortune(TodayFortune today_fortune)
        {
            if (today_fortune != null )
            {
                // id, position and rewardRank are cast to int when copied; a null today_fortune
                // keeps the fortune stored earlier.
                var daily_fortune = new Academy.GameData.DailyFortuneData()
                {
                    id = (int)today_fortune.id,
                    number = today_fortune.number,
                    arcanaName = today_fortune.arcanaName,
                    position = (int)today_fortune.position,
                    keyword = today_fortune.keyword,
                    detail = today_fortune.detail,
                    rewardRank = (int)today_fortune.rewardRank,
                    poComment = today_fortune.poComment,

                };

                Academy.AppGameData.temporary.daily_fortune = daily_fortune;

            }
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }

        public void UpdateSexAndBirthday(int in_sex, string in_birthday)
        {
            userSex = in_sex;
            userBirthday = in_birthday;
        }

        public void UpdateIntroduction(string in_introduction)
        {
            introduction = in_introduction;
        }

       

    }
}
