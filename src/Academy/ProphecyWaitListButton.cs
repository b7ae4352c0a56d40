/*
 * A button for one entry in the Wait prophecy list. SetProphecyData stores the API entry with its
 * chat rank and count and converts it into a ProphecyData that includes the enemy's arcana id and
 * confidence flag. Reload clears the time-limit label, and Click starts the move to the Prophecy
 * scene while handing the data over through AppGameData.temporary, tagged as WAIT.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace ProphecyList
	{
		// Wait一覧の予言内容.
		public class ProphecyWaitListButton : ProphecyListButtonBase
		{
			[SerializeField] private UILabel time_limit_num_ = null;	// 残り時間の数値を表示するLabel.

			private API.AnswerWaitDataList wait_data_ = null;


			/// <summary>
			/// 予言のAPIデータを入れて予言をセットする.
			/// </summary>
			/// <param name="in_data">WAIT予言のデータ.</param>
			public void SetProphecyData( API.AnswerWaitDataList in_data, long server_time, int chat_rank, int chat_count )
			{
				// Must run before Reload or Click, since both read the parsed data.
				wait_data_ = in_data;
				chat_rank_ = chat_rank;
				chat_count_ = chat_count;
				ApiDataParse( server_time );
			}


			/// <summary>
			/// 表示の更新.
			/// </summary>
			public override void Reload()
			{
				base.Reload();

				// Wait entries show no time limit.
				time_limit_num_.text	= string.Empty;
				time_limit_num_.color	= Color.white;
			}


			/// <summary>
			/// ボタンを押した際に発生するやつ.
			/// </summary>
			public override void Click()
			{
				GameSystem.scene_manager.NextScene( (int)Academy.Common.SceneName.Prophecy );

				prophecy_data_.answer_list_type = ( int )GameData.ProphecyData.AnswerListType.WAIT;
				AppGameData.temporary.select_prophecy_data		= prophecy_data_;
				AppGameData.temporary.prophecy_chat_ranking	= chat_rank_;
			}


			private void ApiDataParse( long server_time )
			{
				// Created once and reused when the button is filled again.
				if (prophecy_data_ == null)
				{
					prophecy_data_											= new GameData.ProphecyData();
					prophecy_data_.detail_data								= new GameData.ProphecyDetailData();
					prophecy_data_.detail_data.prophecy_answer_data_list	= new System.Collections.Generic.List<GameData.ProphecyAnswerData>();
					prophecy_data_.answer_id_list							= new List<API.OldAnswerId>();
				}

				prophecy_data_.release_date				= wait_data_.releaseDate;
				prophecy_data_.category					= wait_data_.type;
				// The API sends 1-based suit, number and rank, and each is shifted to 0-based. For
				// example, suit 2, number 5, rank 1 calls GetID(1, 4, 0).
				prophecy_data_.hit_enemy_id				= GameSystem.arcana_manager.GetID( ( wait_data_.enemy.suit - 1 ), ( wait_data_.enemy.number - 1 ), ( wait_data_.enemy.rank - 1 ) );
				prophecy_data_.index					= wait_data_.id;
				prophecy_data_.new_prohecy				= false;
				prophecy_data_.test_title				= wait_data_.detail.Replace("\\n", "\n");
				prophecy_data_.prediction_possible_cnt	= wait_data_.predictionPossibleCnt;
				prophecy_data_.prediction_overlap_cnt	= wait_data_.predictionOverlapCnt;
				prophecy_data_.predictCnt				= wait_data_.predictCnt;
				prophecy_data_.confidenceFlag			= wait_data_.confidenceFlag;
				// True while the server timestamp is later than server_time; the raw value is kept
				// in add_jan_time_.
				prophecy_data_.isEditJan				= ( wait_data_.isEditJan > server_time ); 
				prophecy_data_.add_jan_time_			= wait_data_.isEditJan;
				// Counts as a comic only when the flag equals 1.
				prophecy_data_.isComic					= ( wait_data_.isComic == 1 );
				prophecy_data_.showBoard				= wait_data_.showBoard;

				// A new list on each parse, so repeated calls do not accumulate answers.
				prophecy_data_.detail_data.prophecy_answer_data_list = new System.Collections.Generic.List<GameData.ProphecyAnswerData>();
				// 予言の解答をを格納.
				for ( int i = 0; i < wait_data_.answerlist.Count; ++i )
				{
					GameData.ProphecyAnswerData data = new GameData.ProphecyAnswerData();
					// Literal backslash-n sequences become real line breaks.
					data.answer_word					= wait_data_.answerlist[ i ].text.Replace( "\\n", "\n" );
					data.already_answer_word			= false;
					prophecy_data_.detail_data.prophecy_answer_data_list.Add( data );
				}
			}


			public override void OnEnable()
			{
				//	処理なし.
			}
		}
	}	//	ProphecyList
}	//	Academy
