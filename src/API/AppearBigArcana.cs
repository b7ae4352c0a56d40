/*
 * Asks whether a big arcana has appeared and mirrors the answer into the user info. The found flag
 * is always copied; after that, a missing arcana resets the arcana fields to empty values, and a
 * present one sets its marker, end time, hp and id.
 */
using UnityEngine;

namespace API
{
    /** 大アルカナ登場 */
    public class AppearBigArcana : APIBase<BaseAPIRequest, IsAppearBigArcanaRes>
    {
        public const string RequestPoint = "/arcana/isAppearBigArcana";

        public AppearBigArcana(MonoBehaviour in_mono) : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.complete = new APIBase<BaseAPIRequest, IsAppearBigArcanaRes>.Complete(OnComplete);
            this.error = new APIBase<BaseAPIRequest, IsAppearBigArcanaRes>.Error(OnError);
        }

        protected override byte[] GetRequestData()
        {
            AES();
            return this.form.data;
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);

            // Copied before any check, so it is updated even when no arcana is returned.
            Academy.GameSystem.user.user_info.bigArcanaFound = data.bigArcanaFound;

            // 大アルカナが存在しない
            if (data.bigArcana == null)
            {
                // With no arcana, the fields take empty values: a null marker, hp -1, id 0 and end
                // time 0.
                Academy.GameSystem.user.user_info.bigArcana = null;
                Academy.GameSystem.user.user_info.bigArcanaHp = -1;
                Academy.GameSystem.user.user_info.bigArcanaId = 0;
                Academy.GameSystem.user.user_info.appearTimeEndUNIXTime = 0L;
                return;
            }

            // HPが残っていれば出現中として扱う
            if (data.bigArcana.hp != 0)
            {
                // Only whether the marker is null matters here: it is a fixed string while hp is
                // non-zero and null otherwise.
                Academy.GameSystem.user.user_info.bigArcana = "name";
                Academy.GameSystem.user.user_info.appearTimeEndUNIXTime = data.bigArcana.appearTimeEndUNIXTime;
            }
            else
            {
                Academy.GameSystem.user.user_info.bigArcana = null;
                Academy.GameSystem.user.user_info.appearTimeEndUNIXTime = 0L;
            }

            // Hp and id are stored in both branches, so an arcana with hp 0 still keeps its id.
            Academy.GameSystem.user.user_info.bigArcanaHp = data.bigArcana.hp;
            Academy.GameSystem.user.user_info.bigArcanaId = data.bigArcana.id;
        }
    }

    // 大アルカナ出現の通信レスポンスデータ
    public class IsAppearBigArcanaRes : BaseAPIResponse
    {
        // 攻略中の大アルカナ情報
        public UserInfoDataList.BigArcanaData bigArcana;
        public int bigArcanaHp;
        public int bigArcanaId;
        public bool bigArcanaFound;
    }
}
