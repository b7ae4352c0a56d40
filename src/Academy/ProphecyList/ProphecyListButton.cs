/*
 * Fills a prophecy list row from server prediction data and keeps its time label updating every
 * frame. SetProphecyData copies the API record into prophecy_data_, creating that object on first
 * use, and caches the scene's ProphecyListController for its text strings. Reload, inherited from
 * the base, then takes the deadline and resets the label. Each Update recomputes the time left to
 * the deadline and to the next odds update and writes one of them into the label. At the end of
 * each two-second window the label can cross-fade to the other value through a fade-out and
 * fade-in tween pair.
 */
namespace Academy.ProphecyList {
using System;
using UnityEngine;
using Academy.GameData;
using Academy.Common;
using Academy.UI;
using Academy.Prophecy;

public class ProphecyListButton : ProphecyListButtonBase
{
	[SerializeField]
	private UILabel time_limit_num_;

	private ProphecyListController list_ctrl_ = null;

	private API.PredictionData now_data_ = null;
	/// <summary>
	/// Absolute deadline copied from time_limit_second; CalcNowLimit subtracts TimeUtility.Now()
	/// from it.
	/// </summary>
	private long limit_count_time_;
	/// <summary>
	/// Time left until odds_update_time, clamped to 0 by CalcNextUpdateOddsTime.
	/// </summary>
	private long next_update_time_;
	private float now_time_;
	/// <summary>
	/// Last text written to the label, so unchanged values skip the label update. Clearing it
	/// forces the next frame to write the label again.
	/// </summary>
	private string show_limit_time_ = string.Empty;

	private const float ToggleFadeTime = 0.5f;
	private const float ToggleDisplayTime = 2f;

	/// <summary>
	/// Time.time at which the current two-second display window ends. A value of 0, set by Reload,
	/// means no window has been chosen yet.
	/// </summary>
	private float toggle_timer_;
	/// <summary>
	/// False shows the deadline, true shows the next odds update.
	/// </summary>
	private bool toggle_flag_;
	private bool fade_out_flag_;
	
	private TweenAlpha label_alpha_tween_;

	/// <summary>
	/// Reload reads the prophecy_data_ filled here, so this must be called first. The explicit cast
	/// throws if the active scene controller is not a ProphecyListController.
	/// </summary>
	public void SetProphecyData( API.PredictionData in_data, long server_time, int chat_rank, int chat_count )
	{
		list_ctrl_ = (ProphecyListController)GameSystem.scene_controller;
		now_data_ = in_data;
		chat_rank_ = chat_rank;
		chat_count_ = chat_count;
		show_limit_time_ = string.Empty;

		ApiDataParse( server_time );
	}
	
	public override void Reload()
	{
		base.Reload();
		limit_count_time_ = prophecy_data_.time_limit_second;
		now_time_ = CalcNowLimit();
		show_limit_time_ = string.Empty;
		toggle_timer_ = 0f;
	}
	
	void ApiDataParse( long server_time )
	{
		// API生成るで占い情報が無かったらまっさらな占いデータを生成
		if ( prophecy_data_ == null )
		{
			prophecy_data_ = new ProphecyData();
			prophecy_data_.detail_data = new ProphecyDetailData();
			prophecy_data_.answer_id_list = new System.Collections.Generic.List<API.OldAnswerId>();
		}
		prophecy_data_.release_date			= now_data_.releaseDate;
		prophecy_data_.category 			= now_data_.type;
		prophecy_data_.index 				= now_data_.id;
		prophecy_data_.new_prohecy 			= false;
		// Literal backslash-n sequences from the server become real line breaks; each answer text
		// below gets the same treatment.
		prophecy_data_.test_title 			= now_data_.detail.Replace( "\\n", "\n" );
		prophecy_data_.prediction_possible_cnt			= now_data_.predictionPossibleCnt;
		prophecy_data_.prediction_overlap_cnt			= now_data_.predictionOverlapCnt;
		prophecy_data_.tweetId				= now_data_.tweetId;
		prophecy_data_.detail_data.prophecy_answer_data_list = new System.Collections.Generic.List<ProphecyAnswerData>();
		
		// 占いデータの得意運格納
		prophecy_data_.predictCnt = now_data_.predictCnt;
		
		prophecy_data_.confidenceFlag = now_data_.confidenceFlag;
		
        // ジャン追加情報
        prophecy_data_.isEditJan = now_data_.isEditJan > server_time;
        // isEditJan is a timestamp. The flag above is true only while it is later than
        // server_time, and the raw value is kept here so the base class can show its date.
        prophecy_data_.add_jan_time_ = now_data_.isEditJan;
		
		//オッズ更新
		prophecy_data_.odds_fixing_time		= now_data_.odsFixingTime;
		prophecy_data_.time_limit_second	= now_data_.time;
		prophecy_data_.odds_update_time		= now_data_.odsUpdateTime;
		
		// 漫画付き？
		prophecy_data_.isComic = ( now_data_.isComic == 1 );
		// 受付終了フラグ
		prophecy_data_.showBoard = now_data_.showBoard;
		
        // 新着占いかどうか
		if ( now_data_.newFlag == 1 )
		{
			prophecy_data_.new_prohecy = true;
		}
		else
		{
			prophecy_data_.new_prohecy = false;
		}

        // 1回しか回答出来ない占い
        prophecy_data_.onceAnswerFlag = now_data_.onceAnswerFlag;
		
		// 敵カードの情報
		if ( now_data_.enemy != null )
		{
			// Suit, number and rank arrive 1-based and are shifted to 0-based for GetID. With no
			// enemy, hit_enemy_id keeps whatever value the reused object already had.
			prophecy_data_.hit_enemy_id = GameSystem.arcana_manager.GetID( now_data_.enemy.suit - 1, now_data_.enemy.number - 1, now_data_.enemy.rank - 1 );
		}
		
		// 回答の種類保存
		if ( now_data_.answerlist != null )
		{
			for ( int i = 0; i < now_data_.answerlist.Count; i++ )
			{
				// An entry is added even when its text is null, so the list always has
				// answerlist.Count items.
				ProphecyAnswerData in_data = new ProphecyAnswerData();
				if ( now_data_.answerlist[i].text != null )
				{
					in_data.answer_word = now_data_.answerlist[i].text.Replace( "\\n", "\n" );
					in_data.already_answer_word = false;
				}
				
				prophecy_data_.detail_data.prophecy_answer_data_list.Add( in_data );
			}
		}
	}
	
	/// <summary>
	/// Hands this row's own ProphecyData instance to the Prophecy scene, with answer_list_type
	/// reset to 0, along with its chat rank.
	/// </summary>
	public override void Click()
	{
		// シーン遷移
		GameSystem.scene_manager.NextScene( (int)Common.SceneName.Prophecy, true, true );
		// 占い詳細情報の格納
		prophecy_data_.answer_list_type = 0;
		AppGameData.temporary.select_prophecy_data = prophecy_data_;
		AppGameData.temporary.prophecy_chat_ranking = chat_rank_;
	}

	/// <summary>
	/// Picks the unit by size and truncates. 5400 left gives 5400/3600 = 1 hour in orange. Anything
	/// under 3600 counts minutes in red, so 59 left shows 0 minutes. 86400 or more counts days in
	/// white.
	/// </summary>
	private void TimeLimitCount()
	{
		string limit_unit = string.Empty;
		Color limit_color = Color.white;
		int limit_count = 0;
		if ( now_time_ < 3600f )
		{
			limit_color = new Color( 1f, 0.135f, 0.135f );
			limit_count = (int)now_time_ / 60;
			limit_unit = list_ctrl_.text_rest_unit_minute;
		}
		else if ( now_time_ >= 3600f && now_time_ < 86400f )
		{
			limit_color = new Color( 1f, 0.745f, 0.192f );
			limit_count = (int)now_time_ / 3600;
			limit_unit = list_ctrl_.text_rest_unit_hour;
		}
		else if ( now_time_ >= 86400f )
		{
			limit_color = Color.white;
			limit_count = (int)now_time_ / 86400;
			limit_unit = list_ctrl_.text_rest_unit_day;
		}
		if ( show_limit_time_ != limit_count + limit_unit )
		{
			show_limit_time_ = limit_count + limit_unit;
			time_limit_num_.text = list_ctrl_.text_limit_header + show_limit_time_;
			time_limit_num_.color = limit_color;
		}
	}

	/// <summary>
	/// Shows the time until the next odds update in cyan. Below 3600 it counts whole minutes, so
	/// anything under 60, including 0, shows 0 minutes; otherwise it counts whole hours, so 7300
	/// gives 2 hours.
	/// </summary>
	private void SetStartTime()
	{
		long display_time = 0;
		string limit_unit = string.Empty;

		if ( next_update_time_ == 0 )
		{
			display_time = 0;
			limit_unit = list_ctrl_.text_rest_unit_minute;
		}
		else if ( next_update_time_ < 60 )
		{
			display_time = next_update_time_ / 60;
			limit_unit = list_ctrl_.text_rest_unit_minute;
		}
		else if ( next_update_time_ >= 60 && next_update_time_ < 3600 )
		{
			display_time = next_update_time_ / 60;
			limit_unit = list_ctrl_.text_rest_unit_minute;
		}
		else if ( next_update_time_ >= 3600 )
		{
			display_time = next_update_time_ / 3600;
			limit_unit = list_ctrl_.text_rest_unit_hour;
		}
		
		if ( show_limit_time_ != display_time + limit_unit )
		{
			show_limit_time_ = display_time + limit_unit;
			time_limit_num_.text = string.Format( list_ctrl_.text_next_update_odds_fmt, show_limit_time_ );
			time_limit_num_.color = Color.cyan;
		}
	}
	
	/// <summary>
	/// Time left to the deadline; past the deadline this returns 0, never a negative value.
	/// </summary>
	float CalcNowLimit()
	{
		long left_limit = limit_count_time_ - TimeUtility.Now();
		if ( left_limit <= 0 )
		{
			return 0;
		}
		
		return left_limit;
	}
	
	void CalcNextUpdateOddsTime()
	{
		long next_update = 0;        
		next_update = prophecy_data_.odds_update_time - TimeUtility.Now();
        next_update = next_update <= 0 ? 0 : next_update;

        next_update_time_ = next_update;
	}

	/// <summary>
	/// Questionnaire categories never toggle. Otherwise both times are ranked by display unit
	/// (deadline: minute 1, hour 2, day 3; update: minute 1, hour 2) and the toggle is refused
	/// unless the deadline is shown in a larger unit, or in the same unit with a larger count.
	/// Example: deadline 7200 (2 hours) against update 5400 (1 hour) allows it, while deadline 30
	/// minutes against update 40 minutes refuses it.
	/// </summary>
	bool IsEnabledToggle()
	{
		// 締め切り
		if ( next_update_time_ < 0 )
		{
			return false;
		}

		if ( ProphecyUtil.IsQuestionnaireProphecyCategory( prophecy_data_ ) )
		{
			return false;
		}

		long time_limit_count = 0;
		int unit_check1 = 0;
		if ( now_time_ < 3600f)
		{
			time_limit_count = (int)now_time_ / 60;
			unit_check1 = 1;
		}
		else if ( now_time_ >= 3600f && now_time_ < 86400f )
		{
			time_limit_count = (int)now_time_ / 3600;
			unit_check1 = 2;
		}
		else if ( now_time_ >= 86400f )
		{
			time_limit_count = (int)now_time_ / 86400;
			unit_check1 = 3;
		}
		
		long show_next_count = 0;
		int unit_check2 = 0;
		if ( next_update_time_ < 3600)
		{
			show_next_count = next_update_time_ / 60;
			unit_check2 = 1;
		}
		else
		{
			show_next_count = next_update_time_ / 3600;
			unit_check2 = 2;
		}

		// 終了時間が近い
		if ( unit_check1 < unit_check2 || ( unit_check1 == unit_check2 && time_limit_count <= show_next_count ) )
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Runs every frame from Update. Within ToggleFadeTime of the window's end it starts a fade-out
	/// if toggling is allowed, and the fade callbacks then choose the next side. Right after
	/// Reload, when toggle_timer_ is 0, the side is chosen at once without a fade.
	/// </summary>
	void ToggleTimeCount()
	{
		now_time_ = CalcNowLimit();
		CalcNextUpdateOddsTime();
		// どちらか表示
		if ( !toggle_flag_ )
		{
			TimeLimitCount();
		}
		else
		{
			SetStartTime();
		}
		
		// 表示切り替え判定
		if ( !fade_out_flag_ && toggle_timer_ > 0f && Time.time >= toggle_timer_ - ToggleFadeTime )
		{
			if ( IsEnabledToggle() )
			{
				ToggleFadeOut();
			}
		}
		// 表示を決定
		else if ( toggle_timer_ == 0 )
		{
			RefreshToggle();
		}
	}
	
	/// <summary>
	/// Time.time modulo 4 picks the side: the first 2 seconds of each 4 show the odds update if
	/// allowed, the next 2 show the deadline. At 5.3, 5.3 % 4 = 1.3 gives the odds side, and the
	/// window ends at 5.3 - 1.3 + 2 = 6.
	/// </summary>
	void RefreshToggle()
	{
		// 表示を決定して再計算
		toggle_flag_ = Time.time % ( ToggleDisplayTime * 2 ) <= ToggleDisplayTime;
		toggle_flag_ &= IsEnabledToggle();
		toggle_timer_ = Time.time - Time.time % ToggleDisplayTime + ToggleDisplayTime;

		show_limit_time_ = string.Empty;
	}

	void ToggleFadeOut()
	{
		fade_out_flag_ = true;
		label_alpha_tween_ = TweenAlpha.Begin( time_limit_num_.gameObject, ToggleFadeTime, 1.0f );
		label_alpha_tween_.from = 1.0f;
		label_alpha_tween_.to = 0.0f;
		label_alpha_tween_.animationCurve = label_curve_;
		label_alpha_tween_.SetOnFinished( new EventDelegate.Callback( OnFinishedToggleFade ) );
	}

	void ToggleFadeIn()
	{
		label_alpha_tween_ = TweenAlpha.Begin( time_limit_num_.gameObject, ToggleFadeTime, 1.0f );
		label_alpha_tween_.from = 0.0f;
		label_alpha_tween_.to = 1.0f;
		label_alpha_tween_.animationCurve = label_curve_;
		label_alpha_tween_.SetOnFinished( new EventDelegate.Callback( OnFinishedToggleFade ) );
	}

	/// <summary>
	/// Tells the two fades apart by the tween's target alpha. After fading out it picks the side
	/// again and fades back in. After fading in it clears fade_out_flag_ so the next window end can
	/// fade again.
	/// </summary>
	void OnFinishedToggleFade()
	{
		// 再計算して消えた分表示
		if ( label_alpha_tween_.to == 0.0f )
		{
			RefreshToggle();
			ToggleFadeIn();
		}
		// アニメーション終了
		else if ( label_alpha_tween_.to == 1.0f )
		{
			fade_out_flag_ = false;
		}
	}

	public override void OnEnable(){}
	void Update()
	{
		ToggleTimeCount();
	}
}
}
