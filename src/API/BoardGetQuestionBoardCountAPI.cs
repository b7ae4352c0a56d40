
/*
 * Requests board/getQuestionBoardCount, calling AES with no builder and leaving the reply to the
 * base class. Its PostData holds all question ids in one string field, questionIds.
 */
namespace API
{
    public class BoardGetQuestionBoardCountAPI : APIBase<BoardGetQuestionBoardCountAPI.PostData, QuestionBoardCountResponse>
    {
        public const string RequestPoint = "board/getQuestionBoardCount";

        public BoardGetQuestionBoardCountAPI(UnityEngine.MonoBehaviour in_mono)
            : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.error = new Error(this.OnError);
            this.complete = new Complete(this.OnComplete);
        }

        protected override byte[] GetRequestData()
        {
            this.AES(null);

            return form.data;
        }

        protected override void OnComplete(byte[] in_response)
        {
            base.OnComplete(in_response);
        }

        public class PostData : BaseAPIRequest
        {
            public string questionIds;
        }

    }
}
