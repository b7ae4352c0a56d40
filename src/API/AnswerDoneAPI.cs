/*
 * Reports a finished prediction answer, with PostParam carrying the prediction id, and keeps only
 * the base reply fields.
 */
using UnityEngine;

namespace API
{
    public class AnswerDoneAPI : APIBase<BaseAPIRequest, BaseAPIResponse>
    {
        public class PostParam : BaseAPIRequest
        {
            public int predictionId;
        }

        public const string RequestPoint = "prediction/answerDone";

        public AnswerDoneAPI(MonoBehaviour in_mono) : base(in_mono)
        {
            SetAPIPath(RequestPoint);
            this.error = new APIBase<BaseAPIRequest, BaseAPIResponse>.Error(OnError);
            this.complete = new APIBase<BaseAPIRequest, BaseAPIResponse>.Complete(OnComplete);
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

        /// <summary>
        /// Empty; a failure still lands in data and error_data through RequestToPost.
        /// </summary>
        protected override void OnError(ErrorData in_error_data)
        {
        }
    }
}
