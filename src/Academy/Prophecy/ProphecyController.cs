/*
 * Loads everything the prophecy question screen needs, then serves that data to the rest of the
 * screen. Initialize starts texture and effect loads and the GetOddsData coroutine. GetOddsData
 * calls the odds, friend-answer, tweet, optional board and detail APIs in that order, and stops at
 * the first error popup. It then copies the results into AppGameData.temporary, takes a
 * ProphecyManager from a pool, waits for its resources and fades in. Afterwards other objects read
 * the stored API results through the Get methods, refresh odds with ConnectOdds and set the next
 * state with FsmEvent. OnDisable and OnDestroy release the pooled manager, the special event
 * instance, and the header and fade state.
 */
namespace Academy.Prophecy
{
    using Academy.Common;
    using Academy.GameData;
    using FriendAnswerData = Academy.GameData.FriendAnswerData;
    using Academy.SpecialEvent;
    using Academy.UI;
    using API;
    using CRI;
    using PathologicalGames;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// お題画面コントローラ
    /// </summary>
    public class ProphecyController : SceneControllerBase
    {
        #region class
        /// <summary>
        /// Pairs a search tag with the SetBinderTexture that loads the file the tag names;
        /// LoadTexture resolves each tag through TextureList.GetFileName and starts one load per
        /// entry.
        /// </summary>
        [Serializable]
        struct BinderFile
        {
            public string tag_;     //!< ファイル検索タグ
            public SetBinderTexture binder_;    //!< ロードクラス
        }
        #endregion

        #region editable params
        [SerializeField]
        GameObject prophecy_manager_object_;    //!< お題マネージャープレハブ
        [SerializeField]
        GameObject prophecy_effect_object_;     //!< お題乱舞エフェクト
        [SerializeField]
        Animator effect_animator_;  //!< エフェクトアニメーター
        [SerializeField]
        CharacterIconBindLoad icon_binder_load_;    //!< キャラアイコン
        [SerializeField]
        List<BinderFile> binders_;      //!< CRI読み込みクラス
        [SerializeField]
        ProphecyEffectManager effect_manager_;  //!< お題マネージャー
        [SerializeField]
        UIPanel ui_panel_;  //!< 最上位パネル
        [SerializeField]
        Academy.CsLog.CsLogController cs_log_controller_;   //!< CSログ

        /// <summary>
        /// スキップ速度
        /// </summary>
        public static float SKIP_SPEED = 3f;

        [SerializeField]
        SpecialEventPrintObject event_print_prefab_;    //!< 特別盤面プレハブ
        #endregion


        #region private params
        /// <summary>
        /// Stays null until GetOddsData reaches its pooling step, which is why OnDisable checks it
        /// before despawning.
        /// </summary>
        ProphecyManager prophecy_manager_;  //!< 問題管理クラス

        /// <summary>
        /// Starts as an empty list and is replaced by the shared answer list when GetAnswerData
        /// runs; SaveAnswerData writes into whatever list this holds, so GetAnswerData must run
        /// first for saved values to reach AppGameData.
        /// </summary>
        List<ProphecyAnswerData> prophecy_list_data_ = new List<ProphecyAnswerData>(); //!< 問題データ

        /// <summary>
        /// 次のフェーズ
        /// </summary>
        ProphecyState.EventFlag next_state_;

        /// <summary>
        /// Remains null for questionnaire categories, because GetOddsData then skips the odds
        /// request; GetApiOddsData treats that null as zero odds for every answer.
        /// </summary>
        GetPredictionTestOdsAPI odds_api_;  //!< オッズAPI

        /// <summary>
        /// Recreated on every GetOddsData pass; GetFriendFreeNumData reads its data, so it is only
        /// usable after that request has finished.
        /// </summary>
        FreeRideFrendAPI friend_api_;   //!< 走り書きAPI

        PredictionTweetAPI tweet_api_;  //!< つぶやきAPI

        /// <summary>
        /// Holds the last non-null tweet response; a request that returns no data leaves the
        /// earlier value, or null, for GetTweetApiData.
        /// </summary>
        PredictionTweetData tweet_api_data_;    //!< つぶやきAPIデータ

        PredictionDetailAPI detail_api_;    //!< 予想初期ロードAPI

        BoardGetQuestionBoardAPI board_api_;    //!< 盤面情報API

        /// <summary>
        /// Filled only when the selected question has showBoard equal to 1 and the board request
        /// returns data; otherwise GetBoardApiData returns null or an earlier value.
        /// </summary>
        QuestionBoardResponse board_api_data_;  //!< 盤面情報APIレスポンス

        /// <summary>
        /// エフェクト読み込みコア
        /// </summary>
        Coroutine load_effect_;

        /// <summary>
        /// Created lazily by EventPrintInstance and destroyed in OnDestroy.
        /// </summary>
        SpecialEventPrintObject event_print_obj_;   //!< 特別盤面
        #endregion


        #region accessor
        /// <summary>
        /// 次のフェーズアクセサ
        /// </summary>
        public ProphecyState.EventFlag next_state
        {
            get { return next_state_; }
            set { next_state_ = value; }
        }

        /// <summary>
        /// マネージャーアクセサ
        /// </summary>
        public ProphecyManager prophecy_manager
        {
            get { return prophecy_manager_; }
        }

        /// <summary>
        /// エフェクトオブジェクトアクセサ
        /// </summary>
        public GameObject prophecy_effect_object
        {
            get { return prophecy_effect_object_; }
        }

        /// <summary>
        /// エフェクトアニメーターアクセサ
        /// </summary>
        public Animator effect_animator
        {
            get { return effect_animator_; }
        }

        /// <summary>
        /// エフェクトマネージャーアクセサ
        /// </summary>
        public ProphecyEffectManager effect_manager
        {
            get { return effect_manager_; }
        }

        /// <summary>
        /// CSログアクセサ
        /// </summary>
        public Academy.CsLog.CsLogController cs_log_controller
        {
            get { return cs_log_controller_; }
        }
        #endregion


        /// <summary>
        /// APIからデータをロードする
        /// </summary>
        void GetApiOddsData()
        {
            // Odds are copied by position: answer i takes the odds of the API's answer i. With no
            // odds request, every answer's odds_rate is set to 0.
            var data = AppGameData.temporary.select_prophecy_data;
            var answer_list = data.detail_data.prophecy_answer_data_list;

            //オッズ情報をデータ化
            for (int i = 0; i < answer_list.Count; i++)
            {
                if (odds_api_ != null)
                {
                    answer_list[i].odds_rate = odds_api_.data.ods.answerList[i].ods;
                }
                else
                {
                    answer_list[i].odds_rate = 0;
                }
            }

            //オッズ更新時間を設定
            if (odds_api_ != null && odds_api_.data.ods.odsUpdateTime > -1)
            {
                // Only an update time of 0 or more replaces the stored one, so a -1 from the API
                // keeps the previous time.
                data.odds_update_time = odds_api_.data.ods.odsUpdateTime;
            }
        }

        /// <summary>
        /// テクスチャロード
        /// </summary>
        void LoadTexture()
        {
            // Each binder load runs as its own coroutine and is not awaited here; the callback
            // applies each texture once its load completes.
            foreach (var binder in binders_)
            {
                var file_name = TextureList.GetFileName(binder.tag_);
                StartCoroutine(binder.binder_.LoadTexture(file_name, (tex) => { tex.Apply(); }));
            }
        }

        /// <summary>
        /// エフェクトロード
        /// </summary>
        IEnumerator LoadEffect()
        {
            // Wrapping the manager's load in a coroutine lets Initialize keep a Coroutine handle
            // in load_effect_, which GetOddsData later yields on.
            yield return StartCoroutine(effect_manager_.LoadEffectCri());
        }

        /// <summary>
        /// APIからデータを貰う
        /// </summary>
        IEnumerator GetOddsData()
        {
            //--- 初期化１
            base.Initialize();

            //--- プログレス終了待ち
            while (GameSystem.fade_controller.IsFade()) yield return null;

            //--- オッズロード開始
            GameSystem.button_controller.OutButtonFlagAll();
            // Shows the background panel during loading; the same call is repeated after all loads
            // finish, just before the fade-in.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, 0, 1, 0.7f);
            // Stays 0 for questionnaire categories, so ErrorOpen lets the flow continue without an
            // odds request.
            int error_code = 0;

            if (!ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data.category))   //アンケート時は通信を行わない
            {
                //オッズAPIは予想IDが必須
                odds_api_ = new GetPredictionTestOdsAPI(this);
                OddsPostData param = new OddsPostData();
                // The selected question's index is the prediction id; every request in this class
                // uses this same value.
                param.predictionId = AppGameData.temporary.select_prophecy_data.index;
                odds_api_.SetPostParam(param);

                //オッズ情報を取得
                yield return StartCoroutine(odds_api_.RequestToPost());
                error_code = odds_api_.GetErrorCode();
            }

            //--- ポップアップ表示
            if (ErrorOpen(error_code))
            {
                // Returning here leaves the buttons disabled. The popup's button either reruns
                // GetOddsData through CodeErrorPopButton or changes scene through ErrorPopButton.
                yield break;
            }


            //--- オッズ情報取得完了
            //お題切り返し枚数を取得
            int friend_error_code = 0;

            //フレンド回答データ取得
            yield return StartCoroutine(FriendAnsNumApi());
            // The friend-answer request runs for every category, unlike the odds and tweet
            // requests.
            friend_error_code = friend_api_.GetErrorCode();

            //--- ポップアップ表示
            if (ErrorOpen(friend_error_code))
            {
                yield break;
            }

            if (!ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data.category))   //アンケート時は通信を行わない
            {
                //ユーザーつぶやき取得
                yield return StartCoroutine(TweetTextApi());
                int tweet_error_code = tweet_api_.GetErrorCode();

                //--- ポップアップ表示
                if (ErrorOpen(tweet_error_code))
                {
                    yield break;
                }
            }

            //盤面情報告知取得
            if (AppGameData.temporary.select_prophecy_data.showBoard == 1)
            {
                // Runs only when showBoard is exactly 1. Its error code is never passed to
                // ErrorOpen, so the sequence continues whatever this request returns.
                yield return StartCoroutine(BoardTextApi());
            }

            //情報完了し描写

            //--- お題情報取得
            yield return StartCoroutine(ConnectPredictionDetailAPI());
            int detail_error_code = detail_api_.GetErrorCode();

            //--- ポップアップ表示
            if (ErrorOpen(detail_error_code))
            {
                yield break;
            }

            //--- N問合ったら、Nを消す
            if (AppGameData.temporary.select_prophecy_data.new_prohecy)
            {
                // The flag is cleared in memory first; the cached current-list file is then
                // updated so the cleared mark persists across loads.
                AppGameData.temporary.select_prophecy_data.new_prohecy = false;

                //--- 一旦読み込み
                ProphecyNowListCacheData now_cache = null;
                // If decryption or parsing fails, the exception is logged and now_cache stays
                // null, so the file is simply not rewritten.
                try
                {
                    now_cache = FileUtility.DecryptLoadJsonData<ProphecyNowListCacheData>(PathManager.DataProphecyListNowFilePath);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (now_cache != null)
                {
                    if (now_cache.data != null)
                    {
                        for (int i = 0; i < now_cache.data.Count; i++)
                        {
                            // Only the first entry whose id matches is changed; the file is saved
                            // once and the loop stops.
                            if (now_cache.data[i].id == AppGameData.temporary.select_prophecy_data.index)
                            {
                                now_cache.data[i].newFlag = 0;
                                //--- 保存

                                FileUtility.EncryptSaveJsonData<ProphecyNowListCacheData>(PathManager.DataProphecyListNowFilePath, now_cache);
                                break;
                            }
                        }
                    }
                }
            }

            //エフェクト＆オッズ
            //ダイレクトで行くと知らないうちに終わってる場合があり
            //フレームを待つと上手く表示されない
            //FadeOUTはフレームに依存しているので、フレームを待たずに動作させるために
            //ひとまずFadeOut直後にコアを起動しエフェクト完了のフラグを見る様に修正
            yield return load_effect_;

            //--- エフェクト終了次第オッズロード
            GetApiOddsData();

            // Answer history is rebuilt from scratch. Each answer's bet list is cleared, or
            // created if missing, and then every API entry is appended to the answer it refers to.
            if (detail_api_.data != null)
            {
                if (detail_api_.data.answerlist != null)
                {
                    //--- 一旦回答リストの履歴を消す
                    var ans_list = AppGameData.temporary.select_prophecy_data.detail_data.prophecy_answer_data_list;
                    foreach (var tmp in ans_list)
                    {
                        if (tmp.answer_data_ != null)
                        {
                            tmp.answer_data_.Clear();
                        }
                        else
                        {
                            tmp.answer_data_ = new List<ProphecyAnswerData.Data>();
                        }
                    }

                    //--- 回答履歴生成
                    int answer_number_index = 0;
                    for (int answer_count = 0; answer_count < detail_api_.data.answerlist.Count; answer_count++)
                    {
                        // The API number is 1-based; for example, number 3 maps to ans_list[2].
                        answer_number_index = detail_api_.data.answerlist[answer_count].number - 1;

                        // Numbers of 0 or below, or above the answer count, give an index outside
                        // the list and are skipped rather than added.
                        if (answer_number_index < 0 || answer_number_index >= ans_list.Count)
                        {
                            continue;
                        }

                        var answer = new ProphecyAnswerData.Data();

                        // Any entry marks its answer as already answered; several entries with the
                        // same number stack up as separate bets on that answer.
                        ans_list[answer_number_index].already_answer_word = true;

                        answer.bet_price = detail_api_.data.answerlist[answer_count].amount;
                        answer.bet_odds_rate = detail_api_.data.answerlist[answer_count].amountOds;
                        answer.confidence_flag = detail_api_.data.answerlist[answer_count].confidenceFlag;
                        answer.free_ride_id = detail_api_.data.answerlist[answer_count].freeRideTo;

                        ans_list[answer_number_index].answer_data_.Add(answer);
                    }
                }
            }

            //--- 一旦友達履歴を削除
            AppGameData.temporary.select_prophecy_friend_data.Clear();

            // Friend data is replaced rather than merged. The list was cleared above, and one
            // FriendProphecyData is built for each API friend, with an empty answer list when
            // friendAnswers is null.
            if (detail_api_.data != null)
            {
                if (detail_api_.data.friend != null)
                {
                    for (int friend_count = 0; friend_count < detail_api_.data.friend.Count; friend_count++)
                    {
                        var frienddata = new FriendProphecyData();
                        frienddata.friend_id = detail_api_.data.friend[friend_count].friendId;
                        frienddata.level = detail_api_.data.friend[friend_count].friendLevel;
                        frienddata.name = detail_api_.data.friend[friend_count].friendName;
                        // The percentages here and the odds below are cast to float when copied.
                        frienddata.all_percent = (float)detail_api_.data.friend[friend_count].friendAllPercent;
                        frienddata.genre_percent = (float)detail_api_.data.friend[friend_count].friendJanePercent;

                        frienddata.sex = detail_api_.data.friend[friend_count].sex;
                        frienddata.body = detail_api_.data.friend[friend_count].body;
                        frienddata.faceId = detail_api_.data.friend[friend_count].faceId;
                        frienddata.hairId = detail_api_.data.friend[friend_count].hairId;
                        frienddata.accessoryEyeId = detail_api_.data.friend[friend_count].accessoryEyeId;
                        frienddata.accessoryHairId = detail_api_.data.friend[friend_count].accessoryHairId;
                        frienddata.accessoryMouthId = detail_api_.data.friend[friend_count].accessoryMouthId;

                        frienddata.friend_pertner = detail_api_.data.friend[friend_count].friendPertner;

                        //--- 走り書きリストを作る
                        frienddata.friend_answer_data = new List<FriendAnswerData>();
                        if (detail_api_.data.friend[friend_count].friendAnswers != null)
                        {
                            for (int ans_count = 0; ans_count < detail_api_.data.friend[friend_count].friendAnswers.Count; ans_count++)
                            {
                                var ansdata = new FriendAnswerData();
                                ansdata.friend_anser_id = detail_api_.data.friend[friend_count].friendAnswers[ans_count].friendAnserId;
                                ansdata.friend_amount = detail_api_.data.friend[friend_count].friendAnswers[ans_count].friendAmount;
                                ansdata.friend_confident_flg = detail_api_.data.friend[friend_count].friendAnswers[ans_count].friendConfidentFlg;
                                ansdata.friend_free_ridden = detail_api_.data.friend[friend_count].friendAnswers[ans_count].friendFreeRidden;
                                ansdata.free_ride_to = detail_api_.data.friend[friend_count].friendAnswers[ans_count].freeRideTo;
                                ansdata.friend_amount_ods = (float)detail_api_.data.friend[friend_count].friendAnswers[ans_count].friendOds;


                                frienddata.friend_answer_data.Add(ansdata);
                            }
                        }


                        AppGameData.temporary.select_prophecy_friend_data.Add(frienddata);
                    }
                }
            }


            //--- Prefab生成
            PoolCreate("ProphecyManager", this.gameObject);
            // A pool is created under this object, the ProphecyManager prefab is registered in it,
            // and one instance is taken; OnDisable later returns that same transform to the pool.
            var prefab_pool = new PrefabPool(prophecy_manager_object_.transform);
            PrefabPoolCreate(prefab_pool);

            prophecy_manager_ = PoolObjectCreate(prophecy_manager_object_.transform).GetComponent<ProphecyManager>();
            // The manager is initialized with this controller before its popup and panel texture
            // loads are started.
            prophecy_manager_.Initialize(this);

            //--- ロード終了
            GameSystem.button_controller.OutButtonFlagAll();

            //--- 必要になるかもしれないのでリソース
            var load_popup_resource = StartCoroutine(prophecy_manager_.prophecy_popup.LoadResorce(this));

            //--- パネルの画像読み込み
            var load_panel_texture = StartCoroutine(prophecy_manager_.QuestionPanelLoadTexture());

            //--- アイコン読み込み
            var load_bustup = StartCoroutine(icon_binder_load_.SetCRI());

            // All three loads were started before any wait, so they run together; yielding on each
            // handle in turn resumes only once all three have finished.
            yield return load_popup_resource;
            yield return load_panel_texture;
            yield return load_bustup;


            //--- ヘッダーのタイトル設定
            if (AppGameData.temporary.select_prophecy_data.answer_list_type == 3)
            {
                // answer_list_type picks the header title: 3, 1 and 2 map to PropecyQue,
                // AnswerList and PastProblem, and any other value maps to PropecyList.
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.PropecyQue);
            }
            else if (AppGameData.temporary.select_prophecy_data.answer_list_type == 1)
            {
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.AnswerList);
            }
            else if (AppGameData.temporary.select_prophecy_data.answer_list_type == 2)
            {
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.PastProblem);
            }
            else
            {
                GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.PropecyList);
            }

            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, 0, 1, 0.7f);
            // The BGM starts while the screen is still covered, before the fade-in.
            AtomAudioPlayer.PlayBGM("BGM_PROPHECY", loop: true);

            //--- 再描上げ
            ui_panel_.SetDirty();
            // Waiting until the end of the frame lets the panel marked dirty above redraw before
            // the fade-in starts.
            yield return new WaitForEndOfFrame();

            //--- ロードアニメが終わるまで待つ
            GameSystem.fade_controller.FadeIn(0, 0, 0.3f);
            // The loading icon is hidden as the fade-in begins, and the loop below waits for the
            // fade to finish.
            GameSystem.scene_manager.ActiveLoadingIcon(false);
            while (GameSystem.fade_controller.IsFade()) yield return null;


            //--- ボタンイベント設定
            GameSystem.header.SetBackButton(BackButton);
            // From this point the header back button calls BackButton. The daily board check, then
            // the special event check, run before the buttons are re-enabled.
            GameSystem.header.BackButtonAnimation(true, null);

            //--- デイリー盤面判定
            yield return StartCoroutine(PrintCheck());

            //--- 特別盤面判定
            yield return StartCoroutine(SpecialEventPrintProsess.TaskCheck(this, EventPrintInstance));

            //--- 予想ボタン開始アニメション
            prophecy_manager_.prophecy_question.MoveButton(0);

            //--- ボタン処理許可
            GameSystem.button_controller.ResetButtonFlagAll();
        }

        /// <summary>
        /// エラーポップアップ表示
        /// </summary>
        /// <param name="error_code">エラーコード</param>
        /// <returns>エラーならtrueが返ります</returns>
        bool ErrorOpen(int error_code)
        {
            // Returns false only for 0. A code of -1 opens a popup wired to CodeErrorPopButton,
            // which restarts loading; any other nonzero code opens a popup wired to
            // ErrorPopButton, which changes scene.
            if (error_code == -1)
            {
                //--- 通信エラーポップアップ
                ErrorCodeList.ErrorCodePopup(error_code, 100, null,
                    CodeErrorPopButton, 100);

                return true;
            }
            else if (error_code != 0)
            {
                //--- エラーポップアップ
                ErrorCodeList.ErrorCodePopup(error_code, 100, ErrorPopButton,
                    null, 100);

                return true;
            }

            return false;
        }

        /// <summary>
        /// 予想情報初期APIコネクト
        /// </summary>
        IEnumerator ConnectPredictionDetailAPI()
        {
            //--- 予想情報
            detail_api_ = new PredictionDetailAPI(this);
            PredictionDetailPost detail_post = new PredictionDetailPost();
            detail_post.predictionId = AppGameData.temporary.select_prophecy_data.index;
            detail_api_.SetPostParam(detail_post);

            // Errors are not handled here; the caller reads detail_api_.GetErrorCode once this
            // finishes.
            yield return StartCoroutine(detail_api_.RequestToPost());
        }

        /// <summary>
        /// オッズ最新化
        /// </summary>
        /// <param name="on_end">終了時コールバック</param>
        public void ConnectOdds(Action on_end)
        {
            // Returns at once; on_end runs only after a successful refresh.
            StartCoroutine(ConnectOddsInner(on_end));
        }

        /// <summary>
        /// オッズAPIからデータを取得
        /// </summary>
        /// <param name="on_end">終了コールバック</param>
        IEnumerator ConnectOddsInner(Action on_end)
        {
            //ボタン処理を不可にする
            GameSystem.button_controller.OutButtonFlagAll();

            //ローディングアイコン表示
            GameSystem.scene_manager.ActiveLoadingIcon(true);

            //オッズの取得処理
            odds_api_ = new GetPredictionTestOdsAPI(this);
            OddsPostData param = new OddsPostData();
            param.predictionId = AppGameData.temporary.select_prophecy_data.index;
            odds_api_.SetPostParam(param);
            yield return StartCoroutine(odds_api_.RequestToPost());

            //ローディングアイコン非表示
            GameSystem.scene_manager.ActiveLoadingIcon(false);

            //ポップアップ表示
            var error_code = odds_api_.GetErrorCode();
            // On success the new odds are copied into the answer list, buttons are re-enabled and
            // on_end is called.
            if (error_code == 0)
            {
                //オッズ情報を保存する
                GetApiOddsData();

                //ボタン処理を可にする
                GameSystem.button_controller.ResetButtonFlagAll();

                //終了コールバック
                on_end();
            }
            else if (error_code == -1)
            { //通信処理エラー
                // On -1 the popup button restarts this coroutine with the same on_end, so buttons
                // stay disabled until a retry succeeds.
                ErrorCodeList.ErrorCodePopup(error_code, 100, null,
                    (int flag) =>
                    {
                        //初期化からやり直し
                        StartCoroutine(ConnectOddsInner(on_end));
                    }, 100);
            }
            else
            { //その他のエラー
                // Any other error leaves on_end uncalled and the buttons disabled, and hands
                // control to ErrorPopButton.
                ErrorCodeList.ErrorCodePopup(error_code, 100, ErrorPopButton,
                    null, 100);
                yield break;
            }
        }

        /// <summary>
        /// 走り書きAPIから取得
        /// </summary>
        IEnumerator FriendAnsNumApi()
        {
            friend_api_ = new FreeRideFrendAPI(this);
            var param = new FreeRideParam();
            // This request's parameter takes the id as uint, so the index is cast.
            param.predictionId = (uint)AppGameData.temporary.select_prophecy_data.index; //予想IDを入れる
            friend_api_.SetPostParam(param);

            //ロードから描写までを通す
            yield return StartCoroutine(friend_api_.RequestToPost());
        }

        /// <summary>
        /// ユーザー作成のつぶやきAPIを取る
        /// </summary>
        IEnumerator TweetTextApi()
        {
            tweet_api_ = new PredictionTweetAPI(this);
            var param = new PredictionTweetAPI.PostParam();
            param.predictionId = AppGameData.temporary.select_prophecy_data.index;
            tweet_api_.SetPostParam(param);

            yield return StartCoroutine(tweet_api_.RequestToPost());

            if (tweet_api_.data != null)
            {
                tweet_api_data_ = tweet_api_.data;
            }
        }

        /// <summary>
        /// 盤面情報告知APIを取る
        /// </summary>
        IEnumerator BoardTextApi()
        {
            board_api_ = new BoardGetQuestionBoardAPI(this);
            var param = new BoardGetQuestionBoardAPI.QuestionBoardPost();
            // The board request takes the same index, under a field named questionId.
            param.questionId = AppGameData.temporary.select_prophecy_data.index;
            board_api_.SetPostParam(param);

            yield return StartCoroutine(board_api_.RequestToPost());

            if (board_api_.data != null)
            {
                board_api_data_ = board_api_.data;
            }
        }


        /// <summary>
        /// エラーポップアップを押した時の処理
        /// </summary>
        /// <param name="flag">処理番号</param>
        void ErrorPopButton(int flag)
        {
            // The flag is not read; scene 11 is requested whatever button was pressed.
            GameSystem.scene_manager.NextScene(11);
        }

        /// <summary>
        /// 通信エラーポップアップを押したときの処理
        /// </summary>
        /// <param name="flag">処理番号</param>
        void CodeErrorPopButton(int flag)
        {
            // Reruns the whole GetOddsData sequence, including base.Initialize and every request,
            // not just the one that failed.
            GameSystem.fade_controller.FadeOut(0, 1, 0.3f);
            StartCoroutine(GetOddsData());
        }


        #region overrideMethod
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Texture and effect loads start before the API sequence. load_effect_ keeps the
            // effect coroutine so GetOddsData can wait for it after its requests, letting both
            // progress in parallel.
            prophecy_effect_object_.SetActive(false);

            //--- 上にキャラクターアイコンを移動させる
            GameSystem.launcher.SetTimeLineDepth(1);

            //テクスチャ読み込み処理
            LoadTexture();
            load_effect_ = StartCoroutine(LoadEffect());

            //--- APIでデータ取得
            StartCoroutine(GetOddsData());
        }

        /// <summary>
        /// オブジェクト非活性化時処理
        /// </summary>
        void OnDisable()
        {
            // The manager's own prefabs are despawned before the manager itself returns to the
            // pool.
            if (prophecy_manager_ != null)
            {
                prophecy_manager_.DespownProphecyPrefab();
                PoolDespown(prophecy_manager_.transform);
            }
        }
        #endregion


        /// <summary>
        /// 戻るボタンを押したときの処理
        /// </summary>
        /// <param name="flag">処理番号</param>
        public void BackButton(int flag)
        {
            GameSystem.header.BackButtonAnimation(false, null);

            // Plays the question button's exit move (argument 1) before the scene change;
            // GetOddsData used 0 for its entry move.
            prophecy_manager_.prophecy_question.MoveButton(1);

            //ホーム画面に戻る
            GameSystem.scene_manager.NextScene(11);
        }


        /// <summary>
        /// 走り書き情報取得
        /// </summary>
        /// <returns></returns>
        public List<FriendAnsNumsData> GetFriendFreeNumData()
        {
            var data = new List<FriendAnsNumsData>();
            // Returns the API's own list when it exists, otherwise a new empty list. friend_api_
            // and its data must already exist, since only nums is null-checked.
            if (friend_api_.data.tadanori.nums != null)
            {
                data = friend_api_.data.tadanori.nums;
            }
            return data;
        }

        /// <summary>
        /// アンケート結果データを返却する
        /// </summary>
        /// <returns>アンケート結果データ</returns>
        public List<QuestionnaireResult> GetQuestionnaireResultData()
        {
            // Any null level in the chain results in a new empty list rather than null.
            if (detail_api_ != null)
            {
                if (detail_api_.data != null)
                {
                    if (detail_api_.data.resultList != null)
                    {
                        return detail_api_.data.resultList;
                    }
                }
            }

            return new List<QuestionnaireResult>();
        }

        /// <summary>
        /// 次のフェーズへ
        /// </summary>
        /// <param name="event_name">次のイベントを指定</param>
        public void FsmEvent(ProphecyState.EventFlag event_name)
        {
            // Has the same effect as the next_state setter.
            next_state_ = event_name;
        }

        /// <summary>
        /// 回答情報取得
        /// </summary>
        public List<ProphecyAnswerData> GetAnswerData()
        {
            // Also points prophecy_list_data_ at the same list, which SaveAnswerData then writes
            // into.
            prophecy_list_data_ = AppGameData.temporary.select_prophecy_data.detail_data.prophecy_answer_data_list;
            return prophecy_list_data_;
        }

        /// <summary>
        /// 回答情報保存
        /// </summary>
        public void SaveAnswerData(List<ProphecyAnswerData> answer_data, int save_num)
        {
            // Copies three fields per index from answer_data into the held list, so answer_data
            // needs at least as many entries. answer_data_ is assigned by reference, so both
            // entries then share one bet list.
            for (int i = 0; i < prophecy_list_data_.Count; i++)
            {
                prophecy_list_data_[i].already_answer_word = answer_data[i].already_answer_word;
                prophecy_list_data_[i].odds_rate = answer_data[i].odds_rate;
                prophecy_list_data_[i].answer_data_ = answer_data[i].answer_data_;
            }
        }

        /// <summary>
        /// 問題文情報を取得
        /// </summary>
        public ProphecyData GetQuestionData()
        {
            var data = AppGameData.temporary.select_prophecy_data;
            return data;
        }

        /// <summary>
        /// 終了時通知( Destroyから実行 )
        /// </summary>
        public override void OnDestroy()
        {
            //--- prefab
            event_print_prefab_ = null;

            //--- instance
            if (event_print_obj_ != null)
            {
                // The special event instance is destroyed before resetting the back button,
                // timeline depth and background panel that Initialize and GetOddsData set.
                Destroy(event_print_obj_.gameObject);
                event_print_obj_ = null;
            }

            GameSystem.header.ResetBackButton();
            GameSystem.launcher.SetTimeLineDepth(100);
            GameSystem.fade_controller.BackOff(FadeController.BackType.kNonePanel);
        }

        /// <summary>
        /// アクセサ、ユーザーつぶやきAPI
        /// </summary>
        public PredictionTweetData GetTweetApiData()
        {
            return tweet_api_data_;
        }

        /// <summary>
        /// アクセサ、盤面情報
        /// </summary>
        public QuestionBoardResponse GetBoardApiData()
        {
            return board_api_data_;
        }

        /// <summary>
        /// デイリー盤面チェックスタート
        /// </summary>
        public void StartPrintCheck(Action on_end = null)
        {
            // A public wrapper that lets other objects run the daily board check with an optional
            // callback.
            StartCoroutine(PrintCheck(on_end));
        }

        /// <summary>
        /// 特別盤面チェックスタート（外部から呼べるように）
        /// </summary>
        public void StartSpecialEventPrintCheck(Action on_end = null)
        {
            // A public wrapper that lets other objects run the special event check with an
            // optional callback.
            StartCoroutine(SpecialEventPrintCheck(on_end));
        }

        /// <summary>
        /// 特別盤面チェックコア
        /// </summary>
        IEnumerator SpecialEventPrintCheck(Action on_end = null)
        {
            yield return StartCoroutine(SpecialEventPrintProsess.TaskCheck(this, EventPrintInstance));

            if (on_end != null)
            {

                on_end();
            }
        }

        /// <summary>
        /// デイリー盤面チェックコア
        /// </summary>
        IEnumerator PrintCheck(Action on_end = null)
        {
            // Buttons are disabled while the daily board is shown and re-enabled once is_end turns
            // true; on_end runs after that.
            GameSystem.button_controller.OutButtonFlagAll();
            GameSystem.daily_print.InScene();
            while (!GameSystem.daily_print.is_end) yield return null;
            GameSystem.button_controller.ResetButtonFlagAll();

            if (on_end != null)
            {

                on_end();
            }
        }

        /// <summary>
        /// 特別盤面インスタンスアクセサ
        /// </summary>
        SpecialEventPrintObject EventPrintInstance
        {
            get
            {
                // Created on first use and reused afterwards.
                if (event_print_obj_ == null)
                {
                    event_print_obj_ = Instantiate(event_print_prefab_);
                    // Setting parent keeps the world transform, so local position, rotation and
                    // scale are reset afterwards to sit exactly at this controller.
                    event_print_obj_.transform.parent = this.transform;

                    event_print_obj_.transform.localPosition = Vector3.zero;
                    event_print_obj_.transform.localRotation = Quaternion.identity;
                    event_print_obj_.transform.localScale = Vector3.one;
                }

                return event_print_obj_;
            }
        }
    }
}
