
/*
 * Fetches class board data from board/getClassBoard. The request is built by calling AES with no
 * builder, so no data object is filled in here, and OnComplete only hands the reply to the base
 * class. ClassBoardPost carries a classId and a period.
 */
namespace API
{
    /**
     * 掲示板(クラス)情報を取得
     */
    public class BoardGetClassBoardAPI : APIBase<BoardGetClassBoardAPI.ClassBoardPost, ClassBoardResponse>
    {
        public const string RequestPoint = "board/getClassBoard";

        public BoardGetClassBoardAPI(UnityEngine.MonoBehaviour in_mono)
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

        /**
         * リクエスト用
         */
        public class ClassBoardPost : BaseAPIRequest
        {
            public int classId;
            public int period;
        }
    }
}
