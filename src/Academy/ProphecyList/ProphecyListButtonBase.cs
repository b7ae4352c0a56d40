/*
 * Shared display logic for a prophecy list row built on ButtonTemplate. Reload fills the title,
 * category sprites, number, chat button, count label and confidence sprite from prophecy_data_,
 * which a subclass must set first. SetDrawHead collects the visible header badges (new, added
 * information, comic) into head_draw_list_. When two or more are visible, StartDrawHead launches
 * DrawHead, which cross-fades through them one at a time and restarts itself indefinitely. The
 * scroll-view setters pass the same view to both the row and its chat button.
 */
namespace Academy.ProphecyList {
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.GameData;
using Academy.UI;
using Academy.Common;
using Academy.Prophecy;

public class ProphecyListButtonBase : ButtonTemplate
{
	[SerializeField]
	protected UILabel test_title_;
	[SerializeField]
	protected UISprite category_line_;
	[SerializeField]
	protected UISprite category_name_;
	[SerializeField]
	protected UISprite confidence_sprite_;
	[SerializeField]
	protected SpriteNumber index_sprite_num_;
	[SerializeField]
	protected UILabel prediction_possible_cnt_label_;
	[SerializeField]
	protected CustomDragScrollView drag_scroll_object_ = null;

	// 新着 or ジャン追加情報 or 漫画付
	[SerializeField]
	protected UISprite new_prophecy_;
	[SerializeField]
	protected UISprite add_information_;
	[SerializeField]
	protected UILabel add_info_date_;
	[SerializeField]
	protected UISprite comic_;

	// 見えている項目をリストに格納
	protected List<UISprite> head_draw_list_ = new List<UISprite>();

	/// <summary>
	/// Each badge holds at full alpha for kHeadDrawTime, and each fade takes kHeadFadeTime. The
	/// WaitForSeconds objects are created once and reused by every yield in DrawHead.
	/// </summary>
	protected const float kHeadDrawTime = 1f;
	protected const float kHeadFadeTime = 0.5f;
	protected WaitForSeconds head_draw_ = new WaitForSeconds( kHeadDrawTime );
	protected WaitForSeconds head_fade_ = new WaitForSeconds( kHeadFadeTime );
	
	[SerializeField]
	protected AnimationCurve label_curve_;
	
	/// <summary>
	/// Handle of the DrawHead pass currently running; each pass replaces it when it restarts
	/// itself, so StopCoroutine on it halts the live cycle.
	/// </summary>
	protected IEnumerator head_draw_coroutine_ = null;

	protected ProphecyData prophecy_data_ = null;

	[SerializeField]
	protected ProphecyChatButton chat_button_;
	protected int chat_rank_ = 0;
	protected int chat_count_ = 0;

	/// <summary>
	/// The title is wrapped in NGUI colour tags so it renders black. SetDrawHead has to run before
	/// StartDrawHead because it rebuilds the list that the coroutine walks.
	/// </summary>
	public virtual void Reload()
	{
		// 占いテストのタイトル
		test_title_.text = "[000000]" + prophecy_data_.test_title + "[-]";
		
		// Category k selects the sprite suffix k-1, so category 3 gives "prophecytest_bar2_02" and
		// "prophecytest_genre_02".
		category_line_.spriteName = "prophecytest_bar2_0" + ( prophecy_data_.category - 1 ).ToString();

		category_name_.spriteName = "prophecytest_genre_0" + ( prophecy_data_.category - 1 ).ToString();
		category_name_.MakePixelPerfect();

		// 占い番号表示
		index_sprite_num_.SetNum( prophecy_data_.index );

		chat_button_.Reload( prophecy_data_.index, chat_rank_, chat_count_, prophecy_data_.showBoard );

		// NEW！！や追加情報、漫画付きのスプライトを表示
		SetDrawHead();
		StartDrawHead();
		
		// 占いいいねカウントの表示
		ProphecyListUtil.SettingPredictionPossibleCntLabel( prophecy_data_, prediction_possible_cnt_label_  );
		
		// 確信度表示
		// アンケート系の場合は確信度なし
		if ( Academy.Prophecy.ProphecyUtil.IsQuestionnaireProphecyCategory( prophecy_data_ ) == true )
		{
			confidence_sprite_.gameObject.SetActive( false );
		}
		else
		{
			confidence_sprite_.gameObject.SetActive( true );
			ProphecyListUtil.SettingConfidenceSprite( prophecy_data_.confidenceFlag, confidence_sprite_ );
		}
	}

	/// <summary>
	/// Alphas are put back to 1 only when a cycle was running, since only DrawHead lowers them.
	/// new_prophecy_ is optional and null-checked, while the other two badges are used directly.
	/// </summary>
	public void ResetNewAndAddInfo()
	{
		// 描画Coroutine停止
		if ( head_draw_coroutine_ != null )
		{
			StopCoroutine( head_draw_coroutine_ );
			head_draw_coroutine_ = null;
			if ( null != new_prophecy_ )
			{
				new_prophecy_.alpha = 1f;
			}
			add_information_.alpha = 1f;
			comic_.alpha = 1f;
		}
		
		// 表示停止
		if ( null != new_prophecy_ )
		{
			new_prophecy_.gameObject.SetActive( false );
		}
		add_information_.gameObject.SetActive( false );
		comic_.gameObject.SetActive( false );
	}

	public void SetChatButton( Action<int> on_click_chat )
	{
		chat_button_.Init( on_click_chat );
	}
	
	/// <summary>
	/// ドラッグスクロールビューを設定
	/// </summary>
	public void SetScrollView( UIScrollView scroll_view )
	{
		drag_scroll_object_.scrollView = scroll_view;
		chat_button_.SetScrollView( scroll_view );
	}
	
	/// <summary>
	/// 親スクロールビューを設定
	/// </summary>
	public void SetParentScrollView( UIScrollView scroll_view )
	{
		drag_scroll_object_.SetParentScrollView( scroll_view );
		chat_button_.SetParentScrollView( scroll_view );
	}

	/// <summary>
	/// 描画するスプライトをリストに格納
	/// </summary>
	protected void SetDrawHead()
	{
		// 表示を止める
		if ( head_draw_coroutine_ != null )
		{
			StopCoroutine( head_draw_coroutine_ );
			if ( null != new_prophecy_ )
			{
				TweenAlpha.Begin( new_prophecy_.gameObject, -1f, 1f );
			}
			TweenAlpha.Begin( add_information_.gameObject, -1f, 1f );
			TweenAlpha.Begin( comic_.gameObject, -1f, 1f );
		}
		
		head_draw_list_.Clear();

		// 新着
		if ( null != new_prophecy_ )
		{
			new_prophecy_.gameObject.SetActive( prophecy_data_.new_prohecy );
			if ( prophecy_data_.new_prohecy )
			{
				head_draw_list_.Add( new_prophecy_ );
			}
		}

		// 追加情報
		add_information_.gameObject.SetActive( prophecy_data_.isEditJan );
		if ( add_information_.gameObject.activeSelf )
		{
			add_info_date_.text = ProphecyUtil.GetJanAddInfoDate( prophecy_data_.add_jan_time_ );
			head_draw_list_.Add( add_information_ );
		}
		
		// 漫画付
		comic_.gameObject.SetActive( prophecy_data_.isComic );
		if ( comic_.gameObject.activeSelf )
		{
			head_draw_list_.Add( comic_ );
		}
	}

	/// <summary>
	/// 描画処理の起動
	/// </summary>
	protected void StartDrawHead()
	{
		// With zero or one badge no cycle starts, and a single badge is simply shown.
		if ( 2 <= head_draw_list_.Count )
		{
			head_draw_coroutine_ = DrawHead();
			StartCoroutine( head_draw_coroutine_ );
		}
	}
	
	/// <summary>
	/// Headの表示切り替え処理
	/// </summary>
	protected IEnumerator DrawHead()
	{
		// One pass with three badges: the first shows for 1 s and fades out over 0.5 s. Each other
		// badge then fades in for 0.5 s, holds for 1 s and fades out for 0.5 s, and finally the
		// first fades back in. That is 1 + 0.5 + 2 × 2 + 0.5 = 6 s before the pass restarts as a
		// new coroutine.
		head_draw_list_[0].alpha = 1f;
		for ( int i = 1; i < head_draw_list_.Count; i++ )
		{
			head_draw_list_[i].alpha = 0f;
		}
		
		yield return head_draw_;
		
		// The target passed to Begin is replaced by the from/to set right after it, so those two
		// lines decide the fade direction.
		TweenAlpha tween_alpha = TweenAlpha.Begin( head_draw_list_[0].gameObject, kHeadFadeTime, 1f );
		tween_alpha.from = 1f;
		tween_alpha.to = 0f;
		tween_alpha.animationCurve = label_curve_;

		yield return head_fade_;
	
		for ( int i = 1; i < head_draw_list_.Count; i++ )
		{
			tween_alpha = TweenAlpha.Begin( head_draw_list_[i].gameObject, kHeadFadeTime, 0f );
			tween_alpha.from = 0f;
			tween_alpha.to = 1f;
			tween_alpha.animationCurve = label_curve_;

			yield return head_fade_;
			
			yield return head_draw_;

			tween_alpha = TweenAlpha.Begin( head_draw_list_[i].gameObject, kHeadFadeTime, 1f );
			tween_alpha.from = 1f;
			tween_alpha.to = 0f;
			tween_alpha.animationCurve = label_curve_;

			yield return head_fade_;
		}

		tween_alpha = TweenAlpha.Begin( head_draw_list_[0].gameObject, kHeadFadeTime, 0f );
		tween_alpha.from = 0f;
		tween_alpha.to = 1f;
		tween_alpha.animationCurve = label_curve_;

		yield return head_fade_;
		
		head_draw_coroutine_ = DrawHead();
		StartCoroutine( head_draw_coroutine_ );
	}
}
}
