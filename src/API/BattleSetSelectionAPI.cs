/*
 * Sends the "/deck/setselection" request, whose body carries a number and a list of arcana ids,
 * and receives a list of BattleArcana. The constructor sets the path and routes error and
 * completion to overrides that only pass on to the base class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API {
    public class BattleSetSelectionAPI : APIBase<BattleSetSelectionPostData,BattleSetSelectionData> {
        public const string RequestPoint = "/deck/setselection";

        public BattleSetSelectionAPI ( MonoBehaviour in_mono ) : base ( in_mono ) {
            SetAPIPath ( RequestPoint );
            error = OnError;
            complete = OnComplete;
        }

        protected override byte [] GetRequestData () {
            // AES() runs before form.data is read, so the bytes sent are whatever form holds after
            // that call.
            AES();
            return form.data;
        }

        //
        //通信エラー時の処理
        //
        protected override void OnError ( ErrorData in_error_data ) {
            base.OnError ( in_error_data );
        }

        //
        //取得成功時の処理
        //
        protected override void OnComplete ( byte [] in_response ) {
            base.OnComplete ( in_response );
        }
    }

    //
    //リクエストで利用する専用のクラス
    //リクエストしたいクラス名GetStage場合は GetStagePostを作る
    //
    public class BattleSetSelectionPostData : BaseAPIRequest {
        /// <summary>
        /// Sent with a default of 0 unless the caller sets it.
        /// </summary>
        public int number = 0; //不正防止用の乱数値まだ
        public List<int> arcanaId = new List<int> ();
    }

    //
    //データ受取専用BaseAPIResponseを継承クラスを作る
    //
    [System.Serializable]
    public class BattleSetSelectionData : BaseAPIResponse {
        public List<BattleArcana> arcanas;
    }
}
