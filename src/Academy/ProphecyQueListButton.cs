/*
 * A button for one entry in the Que prophecy list. SetProphecyData stores the API entry with its
 * chat rank and count and converts it into a ProphecyData. Reload shows the question end date as
 * the time-limit label, and Click starts the move to the Prophecy scene while handing the data
 * over through AppGameData.temporary, tagged as QUE.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
	namespace ProphecyList
	{
		// Que一覧の予言内容.
		public class ProphecyQueListButton : ProphecyListButtonBase
		{
			[SerializeField] private UILabel time_limit_num_ = null;	// 残り時間の数値を表示するLabel.

			private API.QueAnswerDataList que_data_ = null;


			/// <summary>
			/// 予言のAPIデータを入れて予言をセットする.
			/// </summary>
			/// <param name="in_data">予言のデータ.</param>
			public void SetProphecyData( API.QueAnswerDataList in_data, long server_time, int chat_rank, int chat_count )
			{
				// Must run before Reload or Click, since both read que_data_ or prophecy_data_.
				que_data_ = in_data;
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

				// Shows the end date string exactly as the API sent it.
				time_limit_num_.text	= que_data_.questionEndDate;
				time_limit_num_.color	= Color.white;
			}


			/// <summary>
			/// ボタンを押した際に発生するやつ.
			/// </summary>
			public override void Click()
			{
				GameSystem.scene_manager.NextScene( (int)Academy.Common.SceneName.Prophecy );

				// Tags the data with its source list before it goes into the shared temporary
				// store.
				prophecy_data_.answer_list_type = ( int )GameData.ProphecyData.AnswerListType.QUE;
				AppGameData.temporary.select_prophecy_data		= prophecy_data_;
				AppGameData.temporary.prophecy_chat_ranking	= chat_rank_;
			}


			private void ApiDataParse( long server_time )
			{
				// Created once and reused on later SetProphecyData calls, so answer_id_list keeps
				// its contents between calls.
				if( prophecy_data_ == null ){
					prophecy_data_											= new GameData.ProphecyData();
					prophecy_data_.detail_data								= new GameData.ProphecyDetailData();
					prophecy_data_.detail_data.prophecy_answer_data_list	= new System.Collections.Generic.List<GameData.ProphecyAnswerData>();
					prophecy_data_.answer_id_list							= new List<API.OldAnswerId>();
				}
				prophecy_data_.release_date			= que_data_.releaseDate;
				prophecy_data_.category				= que_data_.type;
				// Always zero for Que entries.
				prophecy_data_.hit_enemy_id			= 0;  //	Queでは敵を表示しない.
				prophecy_data_.index					= que_data_.id;
				prophecy_data_.new_prohecy			= false;
				// Turns literal backslash-n sequences into line breaks, so the text "A\nB" from
				// the server becomes two lines.
				prophecy_data_.test_title				= que_data_.detail.Replace( "\\n", "\n" );
				prophecy_data_.questionResultDisp	= que_data_.questionResultDisp;
				// アンケート系の予言カテゴリのみ抽出条件を適用する.
				if ( Academy.Prophecy.ProphecyUtil.IsQuestionnaireProphecyCategory( que_data_.type ) )
				{
					prophecy_data_.open_answer_data	= que_data_.questionEndDate; 
				}
				else
				{
					prophecy_data_.open_answer_data = string.Empty; 
				}
				prophecy_data_.prediction_possible_cnt	= que_data_.predictionPossibleCnt;
				prophecy_data_.prediction_overlap_cnt	= que_data_.predictionOverlapCnt;
				// Replaced on each parse, so repeated calls never pile up answers.
				prophecy_data_.detail_data.prophecy_answer_data_list = new List<GameData.ProphecyAnswerData>();
				prophecy_data_.predictCnt				= que_data_.predictCnt;
				prophecy_data_.confidenceFlag			= 0;
				// True while the server timestamp is later than server_time. For example, 1000
				// against 900 gives true, and equal values give false. The raw value is kept on
				// the next line.
				prophecy_data_.isEditJan				= (que_data_.isEditJan > server_time ) ;
				prophecy_data_.add_jan_time_			= que_data_.isEditJan;
				// The int flag counts as true only when it equals 1.
				prophecy_data_.isComic					= ( que_data_.isComic == 1 );
				prophecy_data_.showBoard				= que_data_.showBoard;
				// 予言の回答を格納.
				if( que_data_.answerList != null )
				{
					for( int i=0; i<que_data_.answerList.Count; i++ )
					{
						GameData.ProphecyAnswerData data = new GameData.ProphecyAnswerData();
						data.answer_word = que_data_.answerList[i].text.Replace( "\\n", "\n" );
						data.already_answer_word = false;
						prophecy_data_.detail_data.prophecy_answer_data_list.Add( data );
					}
				}
			}


			public override void OnEnable()
			{
				//	処理なし.
			}
		}
	}	//	ProphecyList
}	//	Academy
