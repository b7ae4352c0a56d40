#pragma warning disable 649

using System;
using UnityEngine;

namespace API
{
    public class BRIDGEPeopleGetAPI : APIBase<BaseAPIRequest, BRIDGEUserInformation>
    {
        public const string RequestPoint = "/bridge/peopleGet";

        public BRIDGEPeopleGetAPI(MonoBehaviour in_mono) : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.complete = new APIBase<BaseAPIRequest, BRIDGEUserInformation>.Complete(OnComplete);
            this.error = new APIBase<BaseAPIRequest, BRIDGEUserInformation>.Error(OnError);
        }

        protected override byte[] GetRequestData()
        {
            AES();
            return this.form.data;
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
        }

        protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);
        }
    }


    [Serializable]
    public class BRIDGEUserInformation : BaseAPIResponse
    {
        /// <summary>
        /// Holds the nested user record; it is separate from APIBase.data, which holds this whole
        /// object.
        /// </summary>
        public BRIDGEUser data;

        [Serializable]
        public class BRIDGEUser
        {
            /// <summary>
            /// These two fields start with fixed values, which remain when the reply omits them.
            /// </summary>
            public int nativeUserId = 3207638;
            public int gameId = 242;

            public string mailaddressMobileCheckDate;
            public string hashTelNumber;
            public string androidRegistrationId;
            public int isInsiderUser;
            public string iosDeviceToken;
            public string daltalorIdUpdateAt;
            public string channel;
            public int deviceType;
            public string daltalorId;
            public string nativeTagName;
            public string mailaddressPc;
            public string mailaddressPcCheckDate;
            public int chargeMoneyThisMonth;
            public string mailaddressMobile;
            public string bridgeBirthYearMonth;
            public string nickName;
            public string lastChargeDate;
            public string inviteNativeUserId;
            public string thumbnailUrl;
            public int cesaLimitAge;
            public string userId;
            public string sex;
            public string tagName;
            public string birthYearMonth;
            public int chargeMoneyTotal;
            public string introduction;
            public int userRank;
        }
    }
}
