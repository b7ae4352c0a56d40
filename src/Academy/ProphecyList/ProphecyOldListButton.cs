/*
 * List button for a past prophecy. SetProphecyData takes one API entry with its chat rank and
 * count and converts it into the shared ProphecyData model; Reload redraws the button with the
 * answer-open date; Click opens the prophecy scene with that model. SetProphecyData must come
 * before Reload, which reads the stored entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy.ProphecyList
{
    public class ProphecyOldListButton : ProphecyListButtonBase
    {
        [SerializeField]
        private UILabel time_limit_num_;
        /// <summary>
        /// Latest API entry bound by the scroll list; replaced on each rebind.
        /// </summary>
        private API.OldAnswerDataList old_data_;

        public void SetProphecyData(API.OldAnswerDataList in_data, long server_time, int chat_rank, int chat_count)
        {
            old_data_ = in_data;
            chat_rank_ = chat_rank;
            chat_count_ = chat_count;
            ApiDataParse(server_time);
        }

        public override void Reload()
        {
            base.Reload();

            // Shows the date string as received, always in white.
            time_limit_num_.text = old_data_.openAnswerDate;
            time_limit_num_.color = Color.white;
        }
        public override void Click()
        {
            GameSystem.scene_manager.NextScene( ( int )Common.SceneName.Prophecy, true, true );

            // Marks the model as coming from the old list and passes it and the chat rank to the
            // next scene through AppGameData.temporary.
            prophecy_data_.answer_list_type = ( int )GameData.ProphecyData.AnswerListType.OLD;
            AppGameData.temporary.select_prophecy_data = prophecy_data_;
            AppGameData.temporary.prophecy_chat_ranking = chat_rank_;
        }

        /// <summary>
        /// The model is built once and reused across rebinds of this pooled button. Every field is
        /// overwritten on each call and the answer list is replaced, so answers from a previous row
        /// never remain.
        /// </summary>
        void ApiDataParse(long server_time)
        {
            //アプリのモデルに置き換える
            if (prophecy_data_ == null)
            {
                prophecy_data_ = new Academy.GameData.ProphecyData();
                prophecy_data_.detail_data = new Academy.GameData.ProphecyDetailData();
                prophecy_data_.detail_data.prophecy_answer_data_list = new List<Academy.GameData.ProphecyAnswerData>();
                prophecy_data_.answer_id_list = new List<API.OldAnswerId>();
            }
            prophecy_data_.release_date = old_data_.releaseDate;
            prophecy_data_.category = old_data_.type;
            prophecy_data_.hit_enemy_id = 0;
            prophecy_data_.index = old_data_.id;
            prophecy_data_.new_prohecy = false;
            // Turns literal backslash-n sequences in the API text into real line breaks.
            prophecy_data_.test_title = old_data_.detail.Replace("\\n", "\n");
            // Questionnaire categories show the question end date instead of the answer-open date.
            if (Academy.Prophecy.ProphecyUtil.IsQuestionnaireProphecyCategory(old_data_.type))
            {
                prophecy_data_.open_answer_data = old_data_.questionEndDate;
            }
            else
            {
                prophecy_data_.open_answer_data = old_data_.openAnswerDate;
            }
			prophecy_data_.prediction_possible_cnt = old_data_.predictionPossibleCnt;
			prophecy_data_.prediction_overlap_cnt = old_data_.predictionOverlapCnt;
            prophecy_data_.detail_data.prophecy_answer_data_list = new List<Academy.GameData.ProphecyAnswerData>();
			prophecy_data_.predictCnt = old_data_.predictCnt;
            prophecy_data_.confidenceFlag = old_data_.confidenceFlag;  // 自信度フラグ
            // Stored as a bool meaning the entry was edited after the server time; the raw
            // timestamp is kept in add_jan_time_.
            prophecy_data_.isEditJan = old_data_.isEditJan > server_time;
            prophecy_data_.add_jan_time_ = old_data_.isEditJan;  // 加筆どころが変更された日時
            prophecy_data_.isComic = old_data_.isComic == 1;
            prophecy_data_.showBoard = old_data_.showBoard;

            if (old_data_.answerList != null)
            {
                for (int i = 0; i < old_data_.answerList.Count; i++)
                {
                    //アプリのモデルに置き換える
                    Academy.GameData.ProphecyAnswerData temp_answer = new Academy.GameData.ProphecyAnswerData();
                    temp_answer.answer_word = old_data_.answerList[i].text.Replace("\\n", "\n");
                    // Every answer starts unbet, so ProphecyListUtil.CountPredictionOverlap
                    // returns 0 for this model.
                    temp_answer.already_answer_word = false;

                    //データを入れる
                    prophecy_data_.detail_data.prophecy_answer_data_list.Add(temp_answer);
                }
            }

            prophecy_data_.answer_id_list = old_data_.answerId;

            return;
        }

        /// <summary>
        /// Overridden with an empty body, so no base enable logic runs for this button.
        /// </summary>
        public override void OnEnable()
        {
        }

    }

}
