
/*
 * Fetches question board data from board/getQuestionBoard. The request calls AES with no builder,
 * and the reply goes to the base class unchanged. QuestionBoardPost carries a single questionId.
 */
namespace API
{
    public class BoardGetQuestionBoardAPI : APIBase<BoardGetQuestionBoardAPI.QuestionBoardPost, QuestionBoardResponse>
    {
        public const string RequestPoint = "board/getQuestionBoard";

        public BoardGetQuestionBoardAPI(UnityEngine.MonoBehaviour in_mono)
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

        public class QuestionBoardPost : BaseAPIRequest
        {
            public int questionId;
        }
    }
}
