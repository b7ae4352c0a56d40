/*
 * Shows the class activity log as a scrolling list of ClassRankingLogItem rows. Preparation
 * initializes the list and disables the component, which keeps Update's arrow handling idle.
 * CreateRankingLogList first adds a synthesized crushing-time row (result type 5) ahead of every
 * defeat row (type 3). It then fills the list, resets the scroll and shows the warning label only
 * for an empty list. It also routes the Android back key to the close button's OnClick. Close
 * reverses that setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Academy.ClassRoom
{
    [UnityEngine.AddComponentMenu("ClassRoom/ClassRoomRanking")]
    public class ClassRoomLogRanking : ClassRoomObjectBase
    {
        //  結果のリスト
        [UnityEngine.SerializeField]
        private ClassLogRankingList log_list_;
        //  リストに積むアイテム
        [UnityEngine.SerializeField]
        private ClassRankingLogItem log_item_prefab_;
        //  ユーザーリストのスライダー
        [UnityEngine.SerializeField]
        private UISlider ui_slider_;
        //  上スクロールのアロー表示
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject arrow_up_;
        //  下スクロールのアロー表示
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject arrow_down_;

        [UnityEngine.SerializeField]
        private Academy.Common.SetBinderTexture binder_texture_;

        //  結果が無かったとき、表示されるラベル
        [UnityEngine.SerializeField]
        private UILabel warning_label_;

        //  閉じるボタン
        [UnityEngine.SerializeField]
        private Academy.UI.ButtonTemplate close_;
        [UnityEngine.SerializeField]
        private Academy.UI.ButtonTemplate close_area_;
        //  Android戻るボタン
        [UnityEngine.SerializeField]
        private AndroidBackKey back_key_;

        /// <summary>
        /// Disabling here keeps Update, and so the arrow checks, off until a list has been built.
        /// </summary>
        public override void Preparation(ClassRoomController in_controller)
        {
            base.Preparation(in_controller);
            //  リストの初期化
            log_list_.Init<ClassRankingLogItem>(log_item_prefab_);

            warning_label_.text = GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_17").text;

            base.enabled = false;
        }

        //  ランキングリストを作成する
        public void CreateRankingLogList(List<API.ClassRankingLogData.RankingLogData> in_log_list)
        {
            //  ビッグアルカナ撃破時間を計算し、リストを作り直す
            CalcBigArcanaCrushingTime(ref in_log_list);

            // Enabled again so Update runs ArrowChangeActive every frame while the log is open.
            base.enabled = true;
            log_list_.CreateList(in_log_list);
            // Root position zero and clip offset (0, 20) are the list's top-of-list state; Close
            // restores the same pair.
            log_list_.transform.localPosition = UnityEngine.Vector2.zero;
            log_list_.ui_panel.clipOffset = new UnityEngine.Vector2(0.0f, 20.0f);

            //  結果が無い時は検索ラベルを表示
            if (in_log_list.Count > 0)
            {
                warning_label_.gameObject.SetActive(false);
            }
            else
            {
                warning_label_.gameObject.SetActive(true);
            }

            GameSystem.header.SetBackButton(null, 0, 2);

            //  Android戻るボタンに戻る処理を登録
            back_key_.SetSendMessageObject(close_.gameObject, "OnClick");
        }

        /// <summary>
        /// Works on the list in place. Reversing first lets each new row be inserted at i + 1 and,
        /// after the final reverse, land just before its defeat row. Example: [A type 3, B type 1]
        /// reverses to [B, A], becomes [B, A, C] and reverses to [C, A, B]. Count is read on each
        /// pass, so the loop visits the inserted row next and skips it because its type is 5.
        /// </summary>
        private void CalcBigArcanaCrushingTime(ref List<API.ClassRankingLogData.RankingLogData> in_log_data)
        {
            if (in_log_data == null)
            {
                return;
            }

            System.DateTime l_action_time = new System.DateTime();
            System.DateTime l_appearance_time = new System.DateTime();

            //インサートの仕様上、一度リストを逆順に並び替える
            in_log_data.Reverse();

            for (int i = 0; i < in_log_data.Count; i++)
            {
                if (in_log_data[i].result.type == 3)
                {
                    API.ClassRankingLogData.RankingLogData l_add_log = new API.ClassRankingLogData.RankingLogData();
                    // If crushingTime is null on the new record, C# string concatenation treats it
                    // as empty, so this leaves just the TEXT_24 text.
                    l_add_log.crushingTime += GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_24").text;

                    // Both times are needed for the span; if either is null the row gets the
                    // TEXT_23 text instead of a duration.
                    if (in_log_data[i].actionTime != null && in_log_data[i].appearanceTime != null)
                    {
                        l_action_time = System.DateTime.ParseExact(in_log_data[i].actionTime, "yyyy-MM-dd HH:mm:ss", null);
                        l_appearance_time = System.DateTime.ParseExact(in_log_data[i].appearanceTime, "yyyy-MM-dd HH:mm:ss", null);

                        System.TimeSpan l_timeSpan = l_action_time - l_appearance_time;    //ビッグアルカナの出現から、撃破までの時間を計算する

                        //実際の処理。差分を算出して時間を表示
                        if (l_timeSpan.Hours > 0)
                        {
                            // Hours, Minutes and Seconds are TimeSpan components, not totals, so
                            // whole days are not shown. Example: appearance 10:00:00 and action
                            // 11:02:05 give 1 + TEXT_20, 2 + TEXT_21 and 5 + TEXT_22. A 45-second
                            // span gives only the seconds part.
                            l_add_log.crushingTime += string.Format("{0}" + GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_20").text, l_timeSpan.Hours);
                        }
                        if (l_timeSpan.Minutes > 0)
                        {
                            l_add_log.crushingTime += string.Format("{0}" + GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_21").text, l_timeSpan.Minutes);
                        }
                        // A span of exactly one minute still passes this test and shows 1 +
                        // TEXT_21 then 0 + TEXT_22. When the action time precedes the appearance
                        // time, all components are negative and none of the three parts is added.
                        if (l_timeSpan.Seconds >= 0)    //撃破にかかった時間が1分未満でも必ず「秒」を表示する
                        {
                            l_add_log.crushingTime += string.Format("{0}" + GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_22").text, l_timeSpan.Seconds);
                        }

                        l_add_log.crushingTime += GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_11").text;
                    }
                    else
                    {   //ビッグアルカナの出現、もしくは撃破時間が空だったとき
                        //データがありませんでした
                        l_add_log.crushingTime += GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_23").text;
                    }

                    l_add_log.level = -1;   //レベルの項目は表示しない
                    l_add_log.userName = string.Empty;  //ユーザー名の項目は表示しない
                    // Copying userId lets SetItem choose the same own-user prefix for this row as
                    // for its defeat row.
                    l_add_log.userId = in_log_data[i].userId;
                    l_add_log.actionTime = in_log_data[i].actionTime;
                    l_add_log.arcanaName = in_log_data[i].arcanaName;
                    l_add_log.appearanceTime = in_log_data[i].appearanceTime;
                    l_add_log.result = new API.ClassRankingLogData.RankingLogResultData();
                    l_add_log.result.type = 5;
                    in_log_data.Insert(i + 1, l_add_log);
                }
            }
            in_log_data.Reverse();
        }


        /// <summary>
        /// 非表示にする。主にオブジェクトを初期状態に戻す時に使う。
        /// </summary>
        /// <param name="hide_status">ヘッダーを非表示にするかどうか</param>
        public override void Hide(ClassRoomObjectBase.HideStates hide_status)
        {
            base.Hide(hide_status);
        }

        /// <summary>
        /// Mirrors CreateRankingLogList in reverse: the back key is unregistered, Update stops,
        /// rows are despawned, the item data is cleared and the scroll returns to the top state.
        /// </summary>
        public override void Close()
        {
            //Android戻るボタンの登録を解除
            back_key_.SetSendMessageObject(null, "OnClick");

            base.enabled = false;
            log_list_.AllDespown();
            log_list_.ItemListClear();
            log_list_.transform.localPosition = UnityEngine.Vector2.zero;
            log_list_.ui_panel.clipOffset = new UnityEngine.Vector2(0.0f, 20.0f);
        }

        /// <summary>
        /// ヘッダーの閉じるボタンを押した時の処理を設定する
        /// </summary>
        public void SetBackButton(Action<int> in_callback)
        {
            // Each wrapper calls the callback and then clears both buttons. Only the first tap on
            // either the close button or the close area reaches the callback, until SetBackButton
            // is called again.
            close_.SetDelegate(delegate (int p) { in_callback(p); close_.DelegateClear(); close_area_.DelegateClear(); });
            close_area_.SetDelegate(delegate (int p) { in_callback(p); close_.DelegateClear(); close_area_.DelegateClear(); });
        }

        /// <summary>
        /// Must be run as a coroutine and finishes when the texture load does. The callback applies
        /// the texture, and NGUI's MakePixelPerfect sizes the widget to it.
        /// </summary>
        public IEnumerator LoadParchmentTexture()
        {
            yield return StartCoroutine(binder_texture_.LoadTexture(TextureList.GetFileName("PARCHMENT_02"),
                delegate (Academy.Common.SetBinderTexture p) { p.Apply(); p.ui_tex.MakePixelPerfect(); }, null));
        }

        //  上下スライドのバーの値によってアロー表示を切り替える
        private void ArrowChangeActive()
        {
            // With no scrolling possible both arrows hide. At either slider end only one arrow is
            // switched off and the other keeps its current state; both are shown only between the
            // ends.
            if (!log_list_.is_possible_to_scrolling)
            {
                arrow_up_.SetActive(false);
                arrow_down_.SetActive(false);
            }
            else if (ui_slider_.value >= 1.0f)
            {
                arrow_down_.SetActive(false);
            }
            else if (ui_slider_.value <= 0.0f)
            {
                arrow_up_.SetActive(false);
            }
            else
            {
                arrow_up_.SetActive(true);
                arrow_down_.SetActive(true);
            }
        }

        /// <summary>
        /// Unity calls this only while the component is enabled, which CreateRankingLogList and
        /// Close toggle.
        /// </summary>
        void Update()
        {
            ArrowChangeActive();
        }
    }
}
