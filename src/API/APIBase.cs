/*
 * Sends one game API call as a Unity coroutine and turns the reply into a typed response object. A
 * subclass sets its path, binds the Complete and Error delegates to its OnComplete and OnError,
 * and builds the body in GetRequestData, usually through AES. AES wraps the post data with session
 * fields and stores it in the form as one acaData field. RequestToPost posts that body with WWW
 * while TimerModule.Timer watches the time limit, then passes the raw bytes to the complete
 * delegate, or a code -1 response to the error delegate. The base OnComplete parses the bytes
 * through DeSerialize, flags maintenance and asks RequestToPost to resend on code 10006.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Empty base for every request type; APIBase requires IN_TYPE to derive from it and to have a
/// parameterless constructor, so the constructor can create default post data.
/// </summary>
public class BaseAPIRequest
{
    public BaseAPIRequest()
    {
    }
}
#pragma warning restore 414, 219


/// <summary>
/// Fields shared by every reply; each OUT_TYPE derives from this class, and the failure paths build
/// one of these and turn it into an OUT_TYPE through a JSON round trip.
/// </summary>
public class BaseAPIResponse
{
    /// <summary>
    /// Flag an error popup's close callback receives when the player chose to retry.
    /// </summary>
    public const int kCallBackCodeRetry = -1;

    public ErrorData error;

    /*
	0　：　問題なし		
	101　：　アプリがバージョンアップされたので、強制アプリアップデート通信へ
	-1　：　ネットワークエラー等	
	-2 ：　メンテナンスが終了した
	-3 : 　メンテナンス中
	-4～ : レスポンスの構文エラー等       
	*/
    public int code;
    /// <summary>
    /// Message texts; the failure responses built on the client put a single text here.
    /// </summary>
    public string[] messages;

    //	　0　:　メンテナンスなし		
    //	　1　:　メンテナンス中	
    public int maintenance;		//　0　:　メンテナンスなし
    public string maintenanceMsg;

    //アプリバージョン
    public string androidAppVer;
    public int androidAppVerCnt;

    //アセットバージョン
    public long androidResVer;

    public BaseAPIResponse()
    {
    }

    /// <summary>
    /// Empty in the base class; subclasses may override it to check their parsed fields.
    /// </summary>
    public virtual void DataCheck() { }
}

/// <summary>
/// コルーチン用のモジュール
/// </summary>
public class TimerModule
{
    public TimerModule()
    {
    }

    /// <summary>
    /// 時間を測る
    /// </summary>
    /// <param name="www">WWW</param>
    /// <param name="in_timelimit">制限時間</param>
    /// <param name="callback">コールバック</param>
    /// <returns>コルーチン</returns>
    public IEnumerator Timer(WWW www, float in_timelimit, Action<bool> callback)
    {
        // Polls once per frame until the request finishes or the limit passes; its only result is
        // the callback, true for a timeout and false for completion.
        UnityEngine.Debug.Log("Request Start");

        // Uses unscaled real time, so a changed Time.timeScale does not stretch the limit: with a
        // 60 second limit started at 100 s, the loop gives up once the clock reaches 160 s.
        var endTime = Time.realtimeSinceStartup + in_timelimit;

        while (Time.realtimeSinceStartup < endTime)
        {
            if (www.isDone)
            {
                UnityEngine.Debug.Log("Request isDone");
                callback(false);
                yield break;
            }

            yield return null;
        }

        UnityEngine.Debug.Log("Request TimeOut");
        // Reached only when the loop ran out of time without seeing isDone.
        callback(true);
    }
}

namespace API
{
    // APIクラスのベースになるクラス
    /**
	 * @brief APIの基底クラス
	 * @tparam IN_TYPE シリアライズされたPOST用データ
	 * @tparam OUT_TYPE 取得したデータをデシリアライズしたもの
	 */
    public abstract class APIBase<IN_TYPE, OUT_TYPE> : TimerModule, APIInterface where IN_TYPE : BaseAPIRequest, new()
                                                                                 where OUT_TYPE : BaseAPIResponse
    {
        /// <summary>
        /// Default for timeout_time, applied in the constructor; callers may change timeout_time
        /// before sending.
        /// </summary>
        private const float TIMEOUTWAITMAX = 60.0f;             /** タイムアウトの時間制限 */
        /// <summary>
        /// With OnComplete bound as the complete delegate, the counter rises once per code 10006
        /// reply and RequestToPost stops when it reaches this value, so at most ten requests go out
        /// in one call.
        /// </summary>
        private const int MAX_AUTO_RETRY_COUNT = 10;            /** 自動リトライの上限回数 */

        /// <summary>
        /// Filled by AES with the acaData field; subclasses return its data bytes as the request
        /// body.
        /// </summary>
        protected WWWForm form;                                 /** POSTデータ */
        protected bool isLocal;
        /// <summary>
        /// Called by RequestToPost when the device is offline, on a network error or on a timeout;
        /// subclass constructors bind it to OnError.
        /// </summary>
        protected Error error;                                  /** 異常時の処理用メソッド */
        /// <summary>
        /// Called with the raw reply bytes after a successful request; subclass constructors bind
        /// it to OnComplete, which does the parsing.
        /// </summary>
        protected Complete complete;                            /** 通信成功時の処理用メソッド */
        /// <summary>
        /// Holds the running Timer coroutine only while RequestToPost waits on it, and is reset to
        /// null afterwards.
        /// </summary>
        protected IEnumerator time_out_module;                  /** タイムアウト監視用のコルーチン */
        /// <summary>
        /// Passed to WWW as the request headers; this class never sets it.
        /// </summary>
        protected Dictionary<string, string> header;            /** ヘッダー */
        protected DateTime send_time;                           /** リクエストが送られた日時 */
        /// <summary>
        /// Controls both the encryption in AES and the decryption in DeSerialize, so one flag
        /// governs both directions of a call.
        /// </summary>
        protected bool isAES = true;					        /** AES暗号化を使うか */
        protected bool isAppVerChk = true;					    /** アプリバージョンをチェックするか */
        protected bool isResVerChk = true;					    /** リソースバージョンをチェックするか */

        /// <summary>
        /// Raw bytes of the last successful reply; the parameterless DeSerialize parses these.
        /// </summary>
        private byte[] response_data_;                          /** 通信先から帰ってきたバイナリ */
        private byte[] request_data_;                           /** 通信に渡すためのバイナリ変換されたデー */
        private System.Diagnostics.Stopwatch total_time = new System.Diagnostics.Stopwatch();
        private System.Diagnostics.Stopwatch prev_snap_time = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Set by OnComplete on a code 10006 reply and cleared on every other reply and on failure;
        /// RequestToPost loops while it is set.
        /// </summary>
        private bool auto_retry_;                               /** 自動リトライフラグ */
        private int auto_retry_count_;                          /** 自動リトライ回数カウンタ */

        /** 送信するリクエストデータを作成する */
        protected abstract byte[] GetRequestData();

        /// <summary>
        /// Keeps the MonoBehaviour that will host the timeout coroutine, creates default post data
        /// and an empty form, and applies the default time limit.
        /// </summary>
        public APIBase(MonoBehaviour in_mono)
        {
            this.mono_ = in_mono;
            this.post_data = new IN_TYPE();
            this.form = new WWWForm();
            this.timeout_time = TIMEOUTWAITMAX;
        }

        /** リクエストパスを返す */
        public string api_path
        {
            // Full URL, set only by SetAPIPath or SetBRIAPIPath; null until a subclass constructor
            // calls one of them.
            get;
            private set;
        }

        /** リクエストのPOSTデータを返す */
        public IN_TYPE post_data
        {
            // Created by the constructor and replaced through SetPostParam; AES sends it as the
            // data member of the request.
            get;
            private set;
        }

        /** 通信結果の取得 */
        public OUT_TYPE data
        {
            // Parsed reply, or a client-built response with code -1, 100 or 102 when sending,
            // decrypting or parsing failed; set to null at the start of each send.
            get;
            set;
        }

        /** タイムアウトしたかどうか */
        public bool isTimeout
        {
            // Reset at the start of RequestToPost and set from the Timer callback.
            get;
            private set;
        }

        public ErrorData error_data
        {
            // Set only on the failure paths of RequestToPost; nothing here resets it, so a later
            // call can still see it.
            get;
            private set;
        }

        /** タイムアウトの秒数を指定 */
        public float timeout_time
        {
            // Seconds the Timer waits before treating the request as timed out.
            get;
            set;
        }

        /** リクエスト */
        public IEnumerator RequestToPost()
        {
            // APIの通信部分
            {
                // Must run as a coroutine; each pass of the loop sends one request, and the loop
                // repeats only when OnComplete asks for an automatic retry.
                Academy.GameSystem.scene_manager.SetConnectingText();

				total_time.Reset();
				total_time.Start();
				prev_snap_time.Reset();
				prev_snap_time.Start();
				isTimeout = false;

                this.auto_retry_ = false;
                // Retry state starts fresh for each call, so a 10006 streak from an earlier call
                // does not carry over.
                this.auto_retry_count_ = 0;

                this.send_time = System.DateTime.Now;

                do
                {
                    // Cleared before each send because ErrorCheck parses the reply only when data
                    // is null; without this a retry would keep the previous reply.
                    this.data = null;

                    // When the device is offline no request is made: data becomes a code -1
                    // response, the error delegate gets matching ErrorData, and the coroutine
                    // ends.
                    if (Utility.IsNetworkConnecting() == false)
                    {
                        try
                        {
                            BaseAPIResponse response = new BaseAPIResponse();
                            response.code = -1;
                            response.messages = new[] { "Network offline" };

                            object myObject = response;

                            //C#のオブジェクトをJSON文字列に変換する。
                            string json = JsonMapper.ToJson( myObject );

                            //JSON文字列をC#のオブジェクトに変換する。
                            this.data = JsonMapper.ToObject<OUT_TYPE>( json );
                        }
                        catch( JsonException er )
                        {
                            UnityEngine.Debug.LogException( er );
                        }

                        if( error != null )
                        {
                            ErrorData errorData = new ErrorData();
                            errorData.code = -1;
                            errorData.messages = new[] { "Network offline" };
                            error_data = errorData;
                            error( error_data );
                        }

                        Academy.GameSystem.scene_manager.SetLoadingText();

                        yield break;
                    }

                    // Built on every pass, so each retry calls the subclass's GetRequestData
                    // again.
                    request_data_ = GetRequestData();

                    // wwwクラスの内部で非同期通信、結果を取得しイベント神エンキューする
                    StopwatchLog();

                    Debug.Log(api_path);

                    // Giving WWW a byte body makes it send a POST.
                    WWW www = new WWW( api_path , request_data_, header);
                    // The callback writes the Timer's result into isTimeout, which the checks
                    // below read after the coroutine finishes.
                    time_out_module = Timer( www, timeout_time, 
                                             delegate ( bool result )
                                             {
                                                 isTimeout = result;
                                             } );

                    yield return mono_.StartCoroutine( time_out_module );

                    time_out_module = null;

                    Academy.GameSystem.scene_manager.SetLoadingText();

                    StopwatchLog();

                    #region 異常処理
                    // 異常時
                    if( www.error != null || isTimeout )
                    {
                        // A failed pass never retries.
                        this.auto_retry_ = false;
                        string msg = string.Empty;

                        // タイムアウトだったら
                        if( isTimeout )
                        {
                            msg = "TimeOut";
                        }
                        // wwwクラスから通信エラーが見られた場合
                        else if( www.error != null )
                        {
                            UnityEngine.Debug.LogWarning( www.error );
                            if( string.IsNullOrEmpty( www.text ) == false )
                            {
                                UnityEngine.Debug.Log( www.text );
                            }

                            msg = www.error;
                        }

                        // エラーによって失われた新たなOUT_TYPEを作成
                        try
                        {
                            // The failure becomes a code -1 reply carrying the timeout or WWW
                            // error text, converted into OUT_TYPE through JSON because a
                            // BaseAPIResponse cannot be cast to it.
                            BaseAPIResponse responseData = new BaseAPIResponse();
                            responseData.code = -1;
                            responseData.messages = new[] { msg };

                            object myObject = responseData;

                            //C#のオブジェクトをJSON文字列に変換する。
                            string json = JsonMapper.ToJson( myObject );

                            //JSON文字列をC#のオブジェクトに変換する。
                            this.data = JsonMapper.ToObject<OUT_TYPE>( json );
                        }
                        catch ( JsonException er )
                        {
                            UnityEngine.Debug.LogException( er );
                        }

                        if ( error != null)
                        {
                            ErrorData errorData = new ErrorData();
                            errorData.code = -1;
                            errorData.messages = new[] { www.error };
                            error_data = errorData;
                            error( error_data );
                        }

                        // A request that ended with an error is finished and is disposed now; a
                        // timed-out one may still be running.
                        if( isTimeout == false )
                        {
                            www.Dispose();
                        }
                        else
                        {
                            // サーバー側がリクエストに反応しレスポンスを送ってくる事例が存在したため
                            // レスポンスクラスを初期化したとしてもWWWクラスは初期化しない
                            var gameSystem = Academy.GameSystem.instance;
                            // The abandoned request is waited on and disposed by AboutRequest,
                            // hosted by the game system instance rather than by mono_.
                            if( gameSystem != null )
                            {
                                www.InitWWW( "API About Request Finished : " + www.url, null, null );
                                gameSystem.StartCoroutine( AboutRequest( www ) );
                            }
                            else
                            {
                                // 想定外な場合は放っておくとメモリーリークを起こすのでリクエストクラスは破棄する
                                www.Dispose();
                            }
                        }
                    }
                    #endregion
                    #region 正常処理
                    else    // 正常
                    {
                        // On success the raw bytes go to the complete delegate unparsed; the
                        // subclass's OnComplete does the parsing.
                        UnityEngine.Debug.Log( www.text );
                        StopwatchLog();

                        // リクエスト先から帰ってきたバイナリを収納
                        response_data_ = www.bytes;

                        // 通信成功後の処理
                        complete( response_data_ );

                        www.Dispose();
                        StopwatchLog();
                    }
                    #endregion

                    StopwatchLog();
                } while( auto_retry_ && auto_retry_count_ < MAX_AUTO_RETRY_COUNT );
            }
		}

		/// <summary>
		/// Prefers the code in data, then the code in error_data, and returns -1 when neither
		/// exists; a parsed reply with code 0 gives 0 even if an earlier call left error_data set.
		/// </summary>
		public int GetErrorCode()
		{
			int result = 0;
			if( this.data != null )
			{
				result = this.data.code;
			}
            else if (error_data != null)
            {
                result = error_data.code;
            }
			else
			{
				result = -1;
			}

			return result;
		}

        /** Post用のProtocolクラスを外部からセットする */
        public void SetPostParam(IN_TYPE in_post_param )
        {
            // Must happen before RequestToPost, since AES reads post_data while the body is built.
            this.post_data = in_post_param;
        }

        // 返ってきた内容のデシリアライズ
        protected bool ErrorCheck(byte[] in_response)
        {
            // Parses only when no response is set yet, so a failure response built on the client
            // is not overwritten; the result is always true.
            if( this.data == null )
            {
                DeSerialize( in_response );
            }
            return true;
        }

        // エラー時の処理
        protected virtual void OnError(ErrorData in_error_data)
        { }

        // 通信成功時の処理
        protected virtual void OnComplete(byte[] in_response)
        {
            // Subclasses call this first so that data is parsed before they read it.
            ErrorCheck( in_response );

            // The flag is raised here but never cleared here, so one maintenance reply keeps it
            // set for later calls.
            Academy.AppGameData.temporary.is_maintenance |= (data.maintenance != 0);

            // Outside the title scene, which shows the maintenance screen, the code is forced to
            // -3, so callers treat the reply as maintenance in progress.
            if( Academy.AppGameData.temporary.is_maintenance && 
                Academy.GameSystem.scene_manager.current_scene_id != (int)Academy.Common.SceneName.Title )
            {
                this.data.code = -3;
            }

            // Each reply clears the retry flag; only code 10006 sets it again and counts the
            // attempt.
            this.auto_retry_ = false;

            if (this.data != null && this.data.code == 10006)
            {
                this.auto_retry_ = true;
                this.auto_retry_count_++;
            }
        }

        // ローカルに立てたサーバーから任意のデータを受け取る
        protected virtual byte[] LocalHostServer(byte[] in_request_data) { return null; }

        /** Request情報の作成 */
        public class Request
        {
            /// <summary>
            /// A missing session id or friend code becomes an empty string and commas are removed
            /// from the friend code, so the JSON always carries strings for both.
            /// </summary>
            public Request(bool isAppVerChk, bool isResVerChk)
            {
				this.sessionId = Academy.GameConfig.SessionID ?? string.Empty;
				this.userFriendId = Academy.GameConfig.game_config_data.friend_code ?? string.Empty;
                this.deviceType = (int)Academy.GameConfig.DeviceType;
                this.userFriendId = this.userFriendId.Replace(",", string.Empty);
			}

			public string sessionId { get; private set; }
			public string userFriendId { get; private set; }

            /// <summary>
            /// Sent as the integer value of the device type.
            /// </summary>
            public int deviceType;
            /// <summary>
            /// Holds post_data; AES may replace it with its encrypted form.
            /// </summary>
            public object data;
        }

        // AES暗号化して基盤サーバーへリクエスト
        /**
		 * @指定のAPIのリクエストクライアントを作成する
		 */
        protected void AES(Action<JsonData> mapping = null )
        {
            // Builds the request body: the session fields plus post_data go to JSON, are parsed
            // into a JsonData tree, optionally edited, tagged with version fields, have their data
            // member encrypted, and are stored in the form as acaData.
            Request request = new Request(isAppVerChk, isResVerChk);
			request.data = post_data;

            // JsonParserを使ってRequest情報をJsonデータへ変換
            string text = JsonMapper.ToJson(request);

            // スレッド分けによる重いJson変換を擬似別スレッド化している為 一旦前処理走らせる
            JsonData jsonData = null;
            try
            {
                System.Threading.Thread thread = new Thread( 
                    () =>
                    {
                        // Join blocks the caller until this parse ends, so jsonData is ready once
                        // the try block finishes.
                        jsonData = JsonMapper.ToObject(text);
                    } );
                thread.Start();
                thread.Join();
            }
            catch( ThreadStateException exception )
            {
                Debug.LogException( exception );
            }
            catch( JsonException exception )
            {
                Debug.LogException( exception );
            }

            // The mapping callback can change the tree before the version fields and encryption
            // are applied.
            if(mapping != null )
            {
                mapping( jsonData );
            }

            // The version fields go at the top level beside sessionId, never inside the encrypted
            // data.
            if ( isAppVerChk )
            {
                jsonData["androidAppVer"] = Academy.GameConfig.AppVer;
            }

            if ( isResVerChk )
            {
                jsonData["androidResVer"] = Academy.GameConfig.game_config_data.resVer;
            }

            Debug.Log( "acaData:" + api_path );

            // 通信データが設定されていたらのみ暗号化する
            if ( isAES && jsonData["data"].ToJson().Length > 2 )
            {
                // AES暗号化した物をリクエストとしてサーバーに送信
                string plainText = jsonData["data"].ToJson();
                // A post type with no serialized fields gives "{}", length 2, and stays plain
                // JSON, while one like {"dummy":0} is encrypted. The two AES values are the first
                // and second 16 characters of the shared key, with PKCS7 padding, matching
                // DeSerialize.
                var aes = new Encryption.AES();
				aes.defaultPaddingMode = PaddingMode.PKCS7;
                aes.SetAesKey( Academy.GameConfig.SharedSecurityKey.Substring( 0, 16 ),
                               Academy.GameConfig.SharedSecurityKey.Substring( 16, 16 ) );
                // The UTF-8 bytes of the data JSON are encrypted, and the result replaces the data
                // member.
                jsonData["data"] = aes.Encrypt( Encoding.UTF8.GetBytes( plainText ) );
            }

            Debug.Log( "acaData:" + api_path );
            // The whole tree is sent as one form field; subclasses return form.data, the
            // URL-encoded form body, from GetRequestData.
            form.AddField( "acaData", jsonData.ToJson() );
        }

		/**
		 * @指定クラスをバイナリ化する
		 */
		protected byte[] PackCode( object in_pack_data )
		{
			// Serializes any object to UTF-8 JSON bytes; UnpackedCode reverses it.
			Encoding enc = Encoding.GetEncoding ( "utf-8" );
			var textData = JsonMapper.ToJson ( in_pack_data );
			return enc.GetBytes( textData );
		}

		/**
		 * @バイナリを指定した型に復号化する
		 */
		protected TYPE UnpackedCode< TYPE >( byte[] in_byte_data ) where TYPE : class
		{
			Encoding enc = Encoding.GetEncoding ( "utf-8" );
			string textData = enc.GetString ( in_byte_data );
			return JsonMapper.ToObject<TYPE> ( textData );
		}

		/**
		 * @APIのパスを指定する
		 */
		protected void SetAPIPath(string in_path)
		{
			// Joins with one slash and trims nothing: "amulet/getList" gives
			// APIServerPath/amulet/getList, and a path that starts with a slash keeps it after the
			// added one.
			api_path = string.Format( "{0}/{1}", Academy.GameConfig.APIServerPath, in_path );
		}

        /**
		 * @APIのパスを指定する(BRIDGE)
		 */
        protected void SetBRIAPIPath(string in_path)
        {
            // Same joining as SetAPIPath, but on the BRIDGE gateway base.
            api_path = string.Format("{0}/{1}", Academy.GameConfig.BRIDGE_Gateway, in_path);
        }

        public void DeSerialize()
        {
            // Parses the bytes stored by the last successful request.
            DeSerialize( response_data_ );
        }

        /** 受け取ったバイナリデータからデータクラスを作る */
        public void DeSerialize(byte[] in_response_data)
        {
            // When isAES is set, the body is read as Base64 text, decoded and AES-decrypted; any
            // failure there leaves data as a code 102 response and stops before JSON parsing.
            byte[] unZipResponseData = in_response_data;
            string jsonText = null;

            StopwatchLog();

            if( isAES )
            {
                try
                {
                    jsonText = Encoding.UTF8.GetString( in_response_data );
                    in_response_data = System.Convert.FromBase64String( jsonText );

                    var aes = new Encryption.AES();
					aes.defaultPaddingMode = PaddingMode.PKCS7;
                    aes.SetAesKey( Academy.GameConfig.SharedSecurityKey.Substring( 0, 16 ),
                                   Academy.GameConfig.SharedSecurityKey.Substring( 16, 16 ) );
                    unZipResponseData = aes.Decrypt( in_response_data );
                    aes.Dispose();
                    aes = null;
                }
                catch( Exception e )
                {
                    // キャッチしたら成功時のコールバックを無視してエラー返す
                    ResponseError( 102 );
                    UnityEngine.Debug.LogException( e );
                    StopwatchLog();
                    return;
                }
            }
            // Every zero byte is dropped before the UTF-8 decode below, so none reaches the JSON
            // text.
            StopwatchLog();
            //==================
            //バイナリを文字列に変換
            //=================
            jsonText = Encoding.UTF8.GetString(unZipResponseData.Where( delegate ( byte p ) { return p != ( byte ) 0; } ).ToArray());
            StopwatchLog();

#pragma warning disable 219
            StopwatchLog();

            // レスポンスから不正な文字列を消す
            string name = this.GetType().ToString();
            // The switch keys on the runtime type's full name, which includes the namespace:
            // "API.AmuletGetListAPI" matches the class in this namespace, while entries without
            // the "API." prefix match only types declared outside any namespace. Listed types skip
            // Make; every other type runs it until it reports no change.
            switch( name)
            {
                // 括弧問題の防衛をしなくてよいAPI
                case "BattleEndResumeAPIv2":
                case "API.BattleStartResumeAPI":
				case "API.DeckDecisionAPI":
				case "API.BattleEndAPIv2":
				case "API.BattleContinueAPI":
                case "SavedBattleAllDeadAPI":
                case "API.BattleGetProphecy":
                case "API.GetStageListAPI":
                case "API.DeckSelectAPI":
                case "API.DeckTarotAPI":
                case "API.DeckGetSelectionAPI":
                case "API.DeckOrderselectionAPI":
                case "API.ClassMateInformationAPI":
                case "API.ClassRoomInformationAPI":
                case "API.BattleSetSelectionAPI":
                case "API.GetRecordRankingAPI":
				case "API.ClassPrivateRankingAPI":
                case "API.FriendInformationAPI":
                case "API.FriendSearchAPI":
                case "API.BoardGetClassBoardAPI":
                case "API.BoardGetQuestionBoardAPI":
                case "API.ClassTweetAPI":
                case "API.PredictionTweetAPI":
				case "API.LoginUserDataAPI":
                case "API.NewUserCreateAPI":
                case "API.MyRoomTweetAPI":
				case "API.GetEventTypeAPI":
                case "API.GetFriendMajorStatusAPI":
				case "API.GetFriendMajorLogAPI":
                case "API.AmuletGetListAPI":
                case "API.EventUserSortieRankingAPI":
                case "API.EventAllSortieRankingAPI":
                case "API.PredictionDetailAPI":
                    break;
                default:
                {
                    // Make removes one empty array per call, so this loop repeats until it returns
                    // false.
                    do{}while( Make( ref jsonText ) );
                    break;
                }
            }

            StopwatchLog();
            UnityEngine.Debug.Log( jsonText );
            StopwatchLog();

            // A reply that is not valid JSON for OUT_TYPE leaves data as a code 100 response.
            try
            {
                // jsonを取得したOUT_TYPEへ変換
                this.data = JsonMapper.ToObject<OUT_TYPE>(jsonText);
            }
            catch (JsonException e)
            {
                ResponseError(100);
                UnityEngine.Debug.LogException(e);
            }
			StopwatchLog();

#pragma warning restore 219
        }

        private void StopwatchLog()
        {
        }

        /**
		 * @brief リクエスト完了時に呼ばれるが無視されたリクエストに対応
		 */
        private System.Collections.IEnumerator AboutRequest( WWW www )
        {
            // 捨てたリクエストが完了するまで待つ
            while( www.isDone == false )
            {
                // Checks once per frame until the abandoned request finishes.
                yield return 0;
            }

            // Only the URL and the error, or the text when there is no error, are logged; the
            // reply is never parsed.
            UnityEngine.Debug.LogWarning( ( www.url + "\n" + ( www.error ?? www.text ) ) );

            // 返ってきたリクエストを処分
            www.Dispose();
            www = null;
        }

        /** エラーが帰ってきた場合の返答を行う */
        private void ResponseError(int in_error_code)      // in_error_codeはエラーコード
        {
            // Builds a failure reply with the given code and its message from ErrorCodeList, then
            // moves it into data through a JSON round trip, which fills only the fields OUT_TYPE
            // shares with BaseAPIResponse.
            BaseAPIResponse r = new BaseAPIResponse();
            r.code = in_error_code;
            r.messages = new[] { ErrorCodeList.ErrorCodeMessage( in_error_code ) };

            object myObject = r;

            //C#のオブジェクトをJSON文字列に変換する。
            string json = JsonMapper.ToJson(myObject);
            //JSON文字列をC#のオブジェクトに変換する。
            this.data = JsonMapper.ToObject<OUT_TYPE>(json);
        }

        /** [Debug]Jsonの崩れを直す */
        private bool Make( ref string out_text )
        {
            // Scans from the end for an adjacent "[]" pair, then walks left from it: at the first
            // comma it deletes everything from that comma through the "]" and returns true, and at
            // a "{" it gives up on that pair. So {"a":1,"b":[]} becomes {"a":1}, while {"b":[]} is
            // unchanged because the "{" comes first.
            char[] arrayChars = out_text.ToCharArray(); // 全文字を取得

            for( int i = arrayChars.Length - 1; i > 0; i-- )
            {
                if( arrayChars[i] == ']' && arrayChars[i - 1] == '[' )
                {
                    for( int j = i; j >= 0; j-- )
                    {
                        if( arrayChars[j] == ',' )
                        {
                            out_text = out_text.Remove( j, i - j + 1 );
                            return true;
                        }
                        if( arrayChars[j] == '{' )
                        {
                            break;
                        }
                    }
                }
            }

            // False means no removable empty array is left, which ends the caller's loop.
            return false;
        }

        /// <summary>
        /// Hosts the Timer coroutine that RequestToPost starts; set once by the constructor.
        /// </summary>
        private MonoBehaviour mono_
        {
            get;
            set;
        }

        /// <summary>
        /// Subclass constructors bind these to their OnError and OnComplete overrides.
        /// </summary>
        public delegate void Error(ErrorData in_error_data);
        public delegate void Complete(byte[] response_data);
    }
}
