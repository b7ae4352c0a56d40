/*
 * Drives the chat button on one prophecy list row. Reload shows or hides it according to
 * show_board and remembers the row id. For ranks 1 to kMaxRank it also shows an animated rank
 * sprite. Clicks reach it from ChatButton through the delegate hooked up in Awake and are passed
 * to the callback from Init together with the stored id.
 */
namespace Academy.ProphecyList {
using System;
using UnityEngine;
using Academy.UI;

public class ProphecyChatButton : MonoBehaviour
{
	[SerializeField]
	private ChatButton chat_button_;
	[SerializeField]
	private UISprite hot_;
	[SerializeField]
	private AnimationCurve curve_;
	[SerializeField]
	private AnimationCurve alpha_curve_;
	[SerializeField]
	private CustomDragScrollView drag_scroll_;
	[SerializeField]
	private ChatCount chat_count_;

	private Action<int> on_click_;
	// ChatButtonを押したときに必要な情報
	private int test_id_ = 0;
	private const int kMaxRank = 3;

	public void Init( Action<int> on_click )
	{
		on_click_ = on_click;
	}

	public void SetScrollView( UIScrollView scroll )
	{
		drag_scroll_.scrollView = scroll;
	}

	/// <summary>
	/// 親スクロールビューを設定
	/// </summary>
	public void SetParentScrollView( UIScrollView parent_scroll )
	{
		drag_scroll_.SetParentScrollView( parent_scroll );
	}



	/// <summary>
	/// The button is active only when show_board is exactly 1. Rank 2 picks sprite
	/// "prophecytest_hot_02" through the D2 format, and any rank outside 1..3, including 0, hides
	/// the sprite. The flag given to SetCount is true only when the rank sprite is shown.
	/// </summary>
	public void Reload( int id, int rank, int chat_count, int show_board )
	{
		gameObject.SetActive( show_board == 1 );
		test_id_ = id;
		bool is_under_hundred = false;
		if ( kMaxRank >= rank && 1 <= rank )
		{
			hot_.gameObject.SetActive( true );
			hot_.spriteName = "prophecytest_hot_" + rank.ToString( "D2" );
			hot_.MakePixelPerfect();
			PlayHotTween();
			is_under_hundred = true;
		}
		else
		{
			hot_.gameObject.SetActive( false );
		}
		chat_count_.SetCount( chat_count, is_under_hundred );
	}

	/// <summary>
	/// Starts two tweens on the rank sprite: a 5-second alpha fade from 1 to 0 that loops, and a
	/// 0.5-second ping-pong scale between 1 and 0.75. Both ignore Time.timeScale, so they keep
	/// running when the time scale is 0.
	/// </summary>
	private void PlayHotTween()
	{
		TweenAlpha alpha_tween = TweenAlpha.Begin( hot_.gameObject, 5.0f, 0.0f );
		alpha_tween.from = 1.0f;
		alpha_tween.to = 0.0f;
		alpha_tween.style = UITweener.Style.Loop;
		alpha_tween.ignoreTimeScale = true;
		alpha_tween.animationCurve = alpha_curve_;

		TweenScale scale_tween = TweenScale.Begin( hot_.gameObject, 0.5f, Vector3.one );
		scale_tween.from = Vector3.one;
		scale_tween.to = new Vector3( 0.75f, 0.75f, 0.75f );
		scale_tween.style = UITweener.Style.PingPong;
		scale_tween.ignoreTimeScale = true;
		scale_tween.animationCurve = curve_;
	}

	/// <summary>
	/// The flag passed by ChatButton is ignored, and nothing happens until Init has supplied a
	/// callback.
	/// </summary>
	private void OnClickButton( int flag )
	{
		if ( on_click_ != null )
		{
			on_click_( test_id_ );
		}
	}

	void Awake()
	{
		chat_button_.SetDelegate( OnClickButton );
	}
}
}
