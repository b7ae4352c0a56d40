/*
 * Builds and runs the prophecy screen from data supplied by the scene controller: a grid of answer
 * buttons, a question panel, a scrolling timeline, an answer popup and an arcana status header.
 * Initialize must run first, because it creates these pooled objects in an order where each step
 * depends on the one before. The question data loaded while building the panel sets the popup
 * category and decides whether the arcana header is shown. After setup, the controller and the
 * buttons call back into the public methods to refresh data, odds, friend balloons and the
 * remaining prediction count. DespownProphecyPrefab returns the pooled pieces to the controller's
 * pools.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Academy
{
    namespace Prophecy
    {
        public class ProphecyManager : Common.ManagerBase<ProphecyController>
        {
            // const
            private const string TextBankSceneName_ = "Prophecy";

            public const string OverlapIconConfident = "prophecytest_pre_02";
            public const string OverlapIconNormal = "prophecytest_pre_01";
            public const string OverlapIconNumber = "prophecytest_pre_00";

            // プロパティ
            public ProphecyPopup prophecy_popup { get { return prophecy_popup_; } }
            public string TextBankSceneName { get { return TextBankSceneName_; } }
            public ProphecyQuestion prophecy_question { get { return prophecy_question_; } }

            // インスペクタ作成パーツ
            [SerializeField]
            private GameObject answer_button_object_;

            [SerializeField]
            private GameObject prophecy_panel_object_;

            [SerializeField]
            private GameObject answer_popup_object_;

            [SerializeField]
            private GameObject timeline_object_;

            [SerializeField]
            private GameObject arcana_status_object_;

            [SerializeField]
            private UILabel possible_cnt_label_;


            // ゲーム処理
            [SerializeField]
            private Transform answer_button_root_;

            /// <summary>
            /// UIGrid on answer_button_root_, fetched in Initialize before AnswerButtonCreate lays
            /// the buttons out with it.
            /// </summary>
            private UIGrid ui_grid_;

            private ProphecyPopup prophecy_popup_;

            /// <summary>
            /// One button per answer entry, sized from the answer count at creation; later methods
            /// index it in parallel with answer_data_.
            /// </summary>
            private AnswerButton[] answer_button_;

            private Academy.UI.TimeLineScroll time_line_;

            private ProphecyQuestion prophecy_question_;

            private Academy.ArcanaBook.ArcanaStatusHed arcana_status_;

            /// <summary>
            /// Re-read from the controller by AnswerButtonDataReflection, SetOdds and
            /// AnswerButtonCreate, so it always holds the controller's latest list.
            /// </summary>
            private List<Academy.GameData.ProphecyAnswerData> answer_data_ = new List<Academy.GameData.ProphecyAnswerData>();

            /// <summary>
            /// Replaced in QuestionCreate; AnswerPopupCreate, CreateArcanaStatus, SetRestCount and
            /// ProphecyTypeDataSet all read it afterwards.
            /// </summary>
            private Academy.GameData.ProphecyData question_data_ = new Academy.GameData.ProphecyData();

            private API.PredictionTweetData tweet_api_data_;

            /// <summary>
            /// Grid cell size in UI units used when the answer buttons are laid out.
            /// </summary>
            private float cell_width_ = 280f;
            private float cell_height_ = 110f;

            /// <summary>
            /// Set once in CreateArcanaStatus; it stops SetArcanaWeekEffect from touching a header
            /// that was never initialized.
            /// </summary>
            private bool visible_arcana_;

            [SerializeField]
            private Academy.SpecialEvent.SpecialEventPrintObject event_print_prefab_ = default(Academy.SpecialEvent.SpecialEventPrintObject);
            private Academy.SpecialEvent.SpecialEventPrintObject event_print_obj_;

            /// <summary>
            /// Scratch list refilled for each answer button in AnswerButtonCreate.
            /// </summary>
            private List<Academy.GameData.FriendProphecyData> friend_data_list_ = new List<Academy.GameData.FriendProphecyData>();

            /// <summary>
            /// Order matters: the grid must be fetched before the buttons are positioned, and
            /// QuestionCreate must load question_data_ before the popup and arcana header read its
            /// category, type and enemy id.
            /// </summary>
            public override void Initialize(ProphecyController controller)
            {
                base.Initialize(controller);

                transform_.localScale = Vector3.one;

                ui_grid_ = answer_button_root_.GetComponent<UIGrid>();

                // 選択肢
                AnswerButtonCreate();

                // 質問生成
                QuestionCreate();

                // 回答ポップアップ
                AnswerPopupCreate();

                CreateArcanaStatus();
            }

            // 破棄
            public void DespownProphecyPrefab()
            {
                // Only the buttons, question panel, timeline and popup are returned to the pool,
                // each only if it exists and has a transform.
                if (scene_controller_ != null)
                {
                    // 選択肢解放
                    if (answer_button_ != null)
                    {
                        for (int i = 0; i < answer_button_.Length; ++i)
                        {
                            if (answer_button_[i] != null && answer_button_[i].transform != null)
                                scene_controller_.PoolDespown(answer_button_[i].transform);
                        }
                    }

                    // 質問にかんする項目
                    if (prophecy_question_ != null && prophecy_question_.transform != null)
                        scene_controller_.PoolDespown(prophecy_question_.transform);
                    if (time_line_ != null && time_line_.transform != null)
                        scene_controller_.PoolDespown(time_line_.transform);
                    if (prophecy_popup_ != null && prophecy_popup_.transform != null)
                        scene_controller_.PoolDespown(prophecy_popup_.transform);
                }
            }

            // ボタンに最新のデータと質問データを増やす
            public void AnswerButtonDataReflection()
            {
                // 回答項目の情報取得
                answer_data_ = scene_controller_.GetAnswerData();
                // Answer ids in these lists are 1-based, so button i is matched with id i + 1.
                // List.Find gives the type's default value when nothing matches, and that value is
                // passed on to the button.
                List<API.FriendAnsNumsData> friend_free_num_data = scene_controller_.GetFriendFreeNumData();
                List<API.QuestionnaireResult> questionnaire_result_data = scene_controller_.GetQuestionnaireResultData();

                // 回答項目の要素数分生成
                for (int i = 0; i < answer_button_.Length; ++i)
                {
                    // For example, button 0 looks for answerId 1 and questionnaire number 1.
                    var free_num_data = friend_free_num_data.Find(d => d.answerId == i + 1);
                    var questionnaire_data = questionnaire_result_data.Find(a => a.number == i+1);

                    // answer_data_ must have at least as many entries as there are buttons, or
                    // this index goes out of range.
                    answer_button_[i].Initialize(this, answer_data_[i], i, free_num_data, questionnaire_data);

                }
            }

            // ボタンを押した際
            public void PushAnswerButton(int button_num)
            {
                // The popup receives the whole answer list plus the index of the button that was
                // pressed.
                prophecy_popup_.ActivePopup(answer_data_, button_num);
            }

            // 回答の記憶と表示
            public void SaveAnswerData(List<Academy.GameData.ProphecyAnswerData> answer_data, int save_num)
            {
                scene_controller_.SaveAnswerData(answer_data, save_num);
            }

            /// <summary>
            /// With no friends selected, only the question panel animates. Otherwise every button
            /// toggles its friend balloon; the loop runs over answer_data_.Count, so that count
            /// must not exceed the number of buttons.
            /// </summary>
            public void AnswerFrendBalloonActive(bool active)
            {
                if(AppGameData.temporary.select_prophecy_friend_data.Count == 0)
                {
                    prophecy_question_.NonFriendPopAnima(active);
                }
                else if(AppGameData.temporary.select_prophecy_friend_data.Count > 0)
                {
                    for (int i = 0; i < answer_data_.Count; ++i)
                    {
                        answer_button_[i].BalloonActive(active);
                    }
                }
            }

            // テクスチャを取る
            public IEnumerator QuestionPanelLoadTexture()
            {
                // The caller can yield on this coroutine to wait until the question panel's
                // texture load has finished.
                yield return StartCoroutine(prophecy_question_.LoadTexture());
            }

            // オッズ取得
            public void SetOdds()
            {
                // The data is refreshed even when there are no buttons yet, for example when this
                // is called before Initialize.
                answer_data_ = scene_controller_.GetAnswerData();
                // なくていい時にリターン
                if (answer_button_ == null)
                    return;

                for (int i = 0; i < answer_button_.Length; ++i)
                {
                    answer_button_[i].SetOdds(answer_data_[i].odds_rate);
                }
            }


            // 選択肢生成
            private void AnswerButtonCreate()
            {
                // answer_data = ProphecyControllerのanswer_data
                answer_data_ = scene_controller_.GetAnswerData();
                // The button array and the pool limit both follow the answer count, so for 6
                // answers the pool allows exactly 6 button instances.
                answer_button_ = new AnswerButton[answer_data_.Count];

                var obj = new PathologicalGames.PrefabPool(answer_button_object_.transform);
                obj.limitAmount = answer_data_.Count;
                scene_controller_.PrefabPoolCreate(obj);

                List<API.FriendAnsNumsData> friend_free_num_data = scene_controller_.GetFriendFreeNumData();
                List<API.QuestionnaireResult> questionnaire_result_data = scene_controller_.GetQuestionnaireResultData();


                for (int i = 0; i < answer_data_.Count; ++i)
                {
                    var free_num_data = friend_free_num_data.Find(d => d.answerId == i + 1);
                    var questionnaire_data = questionnaire_result_data.Find(d => d.number == i + 1);

                    var pre_obj = scene_controller_.PoolObjectCreate(answer_button_object_.transform);
                    pre_obj.parent = answer_button_root_;
                    pre_obj.localScale = Vector3.one;

                    // Each pooled instance is expected to have an AnswerButton component.
                    answer_button_[i] = pre_obj.GetComponent<AnswerButton>();

                    answer_button_[i].Initialize(this, answer_data_[i], i, free_num_data, questionnaire_data);

                    // For answer id i + 1, this gathers each selected friend who chose that id.
                    // The break adds a friend only once per answer, even if the same id appears
                    // more than once in that friend's answers.
                    friend_data_list_.Clear();
                    List<Academy.GameData.FriendProphecyData> select_prophecy_friend_data = AppGameData.temporary.select_prophecy_friend_data;

                    for(int j = 0;j< select_prophecy_friend_data.Count;++j)
                    {
                        List<Academy.GameData.FriendAnswerData> friend_answer_data = select_prophecy_friend_data[j].friend_answer_data;

                        for(int k = 0;k < friend_answer_data.Count;++k)
                        {
                            if(i+1 == friend_answer_data[k].friend_anser_id)
                            {
                                friend_data_list_.Add(select_prophecy_friend_data[j]);
                                break;
                            }
                        }
                    }


                    answer_button_[i].BalloonNameSet(friend_data_list_, i);
                    // Answers whose id is in the player's saved selection get the highlight
                    // effect; with a null id list, no button is highlighted.
                    if (AppGameData.temporary.select_prophecy_data.answer_id_list != null)
                    {
                        for (int j = 0; j < AppGameData.temporary.select_prophecy_data.answer_id_list.Count; j++)
                        {
                            if (i + 1 == AppGameData.temporary.select_prophecy_data.answer_id_list[j].id)
                            {
                                answer_button_[i].AnswerHieEffectActive(true);
                            }
                        }
                    }
                }

                ui_grid_.cellWidth = cell_width_;
                ui_grid_.cellHeight = cell_height_;
                // Vertical arrangement with maxPerLine 4 fills columns of four. For 6 answers,
                // buttons 0–3 go in the first column 110 units apart, and buttons 4–5 start a
                // second column 280 units to the right.
                ui_grid_.arrangement = UIGrid.Arrangement.Vertical;
                ui_grid_.maxPerLine = 4;
                ui_grid_.Reposition();

                // Moves this manager's own transform; the panel, timeline and popup are created
                // from their own pools with their own local positions.
                transform_.localPosition = new Vector3(-135f, 85f, 0f);
            }


            // 質問生成
            private void QuestionCreate()
            {
                question_data_ = scene_controller_.GetQuestionData();

                // A prophecy flagged as new lowers the launcher badge count for the prophecy test
                // scene by one when it is opened.
                if(question_data_.new_prohecy)
                {
                    GameSystem.launcher.CalcBadgeNum(Academy.Launcher.Launcher.LauncherScene.ProphecyTest, -1);
                }

                // 質問築の箱
                var obj = new PathologicalGames.PrefabPool(prophecy_panel_object_.transform);
                obj.limitAmount = 1;
                scene_controller_.PrefabPoolCreate(obj);

                var pre_obj = scene_controller_.PoolObjectCreate(prophecy_panel_object_.transform);
                pre_obj.localScale = Vector3.one;
                pre_obj.localPosition = new Vector3(0f, -10f, 0f);

                prophecy_question_ = pre_obj.GetComponent<ProphecyQuestion>();
                prophecy_question_.Initialize(this, question_data_);

                // タイムライン
                obj = new PathologicalGames.PrefabPool(timeline_object_.transform);
                obj.limitAmount = 1;
                scene_controller_.PrefabPoolCreate(obj);

                pre_obj = scene_controller_.PoolObjectCreate(timeline_object_.transform);
                pre_obj.localScale = Vector3.one;
                pre_obj.localPosition = new Vector3(0f, -360f, 0f);

                time_line_ = pre_obj.GetComponent<Academy.UI.TimeLineScroll>();
                // The colour string is passed to the timeline as it is; ResizeFreely lets the
                // label grow to fit each entry.
                time_line_.SetCollar("[3d8cc8]");
                time_line_.SetOverflow(UILabel.Overflow.ResizeFreely);
                // time_line_ must already be assigned here, and possible_cnt_label_ must be set in
                // the inspector for the two calls after this.
                TimeLineTextSet();
                SetRestCount();
                ProphecyTypeDataSet();
	
            }

            // ポップアップ生成
            private void AnswerPopupCreate()
            {
                // 質問の箱
                var obj = new PathologicalGames.PrefabPool(answer_popup_object_.transform);
                obj.limitAmount = 1;
                scene_controller_.PrefabPoolCreate(obj);

                var pre_obj = scene_controller_.PoolObjectCreate(answer_popup_object_.transform);
                pre_obj.localScale = Vector3.one;

                prophecy_popup_ = pre_obj.GetComponent<ProphecyPopup>();
                // Uses the category of the question_data_ loaded in QuestionCreate, so that method
                // has to run first.
                prophecy_popup_.Initialize(this, question_data_.category);
            }

            private void CreateArcanaStatus()
            {
                // No pool is registered for this prefab in this method, unlike the other pooled
                // objects.
                var pre_obj = scene_controller_.PoolObjectCreate(arcana_status_object_.transform);
                pre_obj.localPosition = new Vector3(0f, 488f, 0f);
                
                pre_obj.localScale = Vector3.one;
                arcana_status_ = pre_obj.GetComponent<Academy.ArcanaBook.ArcanaStatusHed>();

                // The header appears only for non-questionnaire categories whose answer list is
                // not the questionnaire one. Otherwise it is created but deactivated.
                visible_arcana_ = !ProphecyUtil.IsQuestionnaireProphecyCategory(question_data_.category) && question_data_.answer_list_type != (int)GameData.ProphecyData.AnswerListType.QUE;
                if (visible_arcana_)
                {
                    // hit_enemy_id is used to look up the arcana data the header shows.
                    Academy.Arcana.ArcanaData arcana_data = GameSystem.arcana_manager.GetArcanaData(question_data_.hit_enemy_id);
                    arcana_status_.Initialize(arcana_data, false);
                }
                else
                {
                    arcana_status_.SetActive(false);
                }

            }

            public void SetArcanaWeekEffect(bool active)
            {
                if (visible_arcana_)
                {
                    arcana_status_.SetWeekEffect(active);
                }
            }

            // タイムラインにテキスト入力、空だったらあるいは0秒だったら"非表示"
            private void TimeLineTextSet()
            {
                // The tweets come first in the list and the board posts follow, so the timeline
                // shows them in that order.
                tweet_api_data_ = scene_controller_.GetTweetApiData();

                List<string> time_line_list = new List<string>();

                //↑のＴＷはテキストがあった場合
                if (tweet_api_data_ != null && tweet_api_data_.tweets != null)
                {
                    for (int i = 0; i < tweet_api_data_.tweets.Count; i++)
                    {
                        // Each tweet becomes one "account:text" entry.
                        var twitter_text = string.Format("{0}:{1}", tweet_api_data_.tweets[i].account, tweet_api_data_.tweets[i].text);
                        time_line_list.Add(twitter_text);
                    }
                }

                // 情報の収集
                API.QuestionBoardResponse questionBoard_data = scene_controller_.GetBoardApiData();


                // 掲示板情報の切り分け
                string messageFormat = string.Empty;
                // The format is looked up once in the Prophecy text bank before the loop and
                // reused for every post.
                GameTextBank.GameTextList.GetText(TextBankSceneName_, "PROPHECY_BOARD_TEXT_FORMAT", ref messageFormat);

                if (questionBoard_data != null && questionBoard_data.questionBoard != null)
                {

                    foreach (API.BoardData boardData_data in questionBoard_data.questionBoard)
                    {
                        // When the format text is empty, each post adds two entries: a blank line,
                        // then its content wrapped in a colour tag. With a format, each post adds
                        // one entry where {0} is the question id, {1} the user name and {2} the
                        // content.
                        if (string.IsNullOrEmpty(messageFormat))
                        {
                            time_line_list.Add(string.Empty);
                        }

                        if (string.IsNullOrEmpty(messageFormat))
                        {
                            time_line_list.Add("[000000]" + boardData_data.content + "[-]");
                        }
                        else
                        {
                            time_line_list.Add(string.Format(messageFormat, questionBoard_data.questionId, boardData_data.userName, boardData_data.content));
                        }
                    }
                }

                time_line_.SetTextList(time_line_list);
            }


            // 実現データ量の記入
            private void ProphecyTypeDataSet()
            {
                // 通常占い以外はインスペクタからdisactiveに
                if (question_data_.answer_list_type != (int)GameData.ProphecyData.AnswerListType.NORMAL)
                {
                    // Only the label is hidden; SetRestCount still writes its text.
                    possible_cnt_label_.cachedGameObject.SetActive(false);
                }
            }

            /// <summary>
            /// 通常予言の残り予想回数の表示
            /// </summary>
            public void SetRestCount()
            {

                string table_name = null;
                string patern_str = null;

                //return 回答できる数量の合計
                int rest_cnt = Academy.ProphecyList.ProphecyListUtil.GetRestPredictionCnt(question_data_);

                //単数と複数で表記が異なっている 
                if (rest_cnt == 0 || rest_cnt == 1)
                {
                    table_name = "PROPHECY_PREDICTION_POSSIBLE_CNT_" + rest_cnt;
                }
                else
                {
                    table_name = "PROPHECY_PREDICTION_POSSIBLE_CNT";
                }

                // The key must exist in the Prophecy table, because .text is read from the
                // returned entry with no check.
                patern_str = GameTextBank.GameTextList.GetTable(TextBankSceneName_, table_name).text;

                possible_cnt_label_.text = string.Format(patern_str, rest_cnt);
            }

            /// <summary>
            /// Destroys the print object that EventPrintInstance may have created lazily, so it
            /// does not outlive this manager.
            /// </summary>
            void OnDestroy()
            {
                event_print_prefab_ = null;

                if (event_print_obj_ != null)
                {
                    Destroy(event_print_obj_.gameObject);
                    event_print_obj_ = null;
                }
            }


            /// <summary>
            /// Creates the print object on first access and on any access after it has been
            /// destroyed, since Unity's null check counts destroyed objects as null. It parents the
            /// object to this manager and resets its local position, rotation and scale, so it sits
            /// exactly at the manager's origin.
            /// </summary>
            public Academy.SpecialEvent.SpecialEventPrintObject EventPrintInstance
            {
                get
                {
                    if (event_print_obj_ == null)
                    {
                        event_print_obj_ = Instantiate(event_print_prefab_);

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
}
