/*
 * Shows one classmate's icon in the classroom. Init stores the member's UserData, binds the button
 * to pass that data to a PushMember callback, shrinks the speech balloon, fills every label
 * through UpdateParam and restarts the bust-up image load. Awake disables the component and
 * records the default friend sprite name, which UpdateParam restores for members without a partner
 * value, so Awake must run before UpdateParam. The balloon is opened and closed by scale tweens on
 * its background object.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using UnityEngine;
using Academy.CharacterMakeing;
using Academy.Common;
using Academy.UI;

namespace Academy.ClassRoom
{
	/// <summary>
	/// アイコンのオブジェクト.
	/// </summary>
	public class CharaIconObject : MonoBehaviour
	{
		// メンバ関数プロパティ
		/// <summary>クラスメイトのパラメータ [get].</summary>
		public ClassRoomInformationData.UserData member_param{ get; private set; }
		public System.Collections.IEnumerator enumerator_icon{get{ return enumerator_icon_ ;}}
		public System.Collections.IEnumerator enumerator_acce{get{ return enumerator_icon_ ;}}
		public ButtonTemplate button{ get{ return button_; } }

		/// <summary>クリックされた時のUserDataを渡すデリゲート.</summary>
		public delegate void PushMember( ClassRoomInformationData.UserData param );

		// インスペクタ接続予定
		[SerializeField]	private	UILabel	name_ = null;						///< 名前.
		[SerializeField]	private	UILabel	degree_ = null;						///< 称号名.
		[SerializeField]	private	UILabel	lv_= null;							///< レベル.
		[SerializeField]	private	UILabel	contribution_= null;				///< 貢献度.
		[SerializeField]	private	UILabel	contribution_title_= null;			///< 貢献度タイトル
		[SerializeField]	private	ButtonTemplate button_= null;				///< ボタン.
		[SerializeField]	private	GameObject	balloon_bg_ = null;				///< バルーンの背景オブジェクト.
		[SerializeField]	private	UILabel	balloon_ = null;					///< バルーン.
		[SerializeField]	private	UISprite	friend_sprite_= null;				///< フレンドの表示.
		[SerializeField]	private	UISprite	back_ground_sprite_= null;			///< クラスタイトルの背景.
		[SerializeField]	private	BustupMix	bustup_ = null;						///< バストアップ.

		// メンバ変数
		protected	TweenScale	tween_scale;										///< TweenScale.

		// メンバ変数
		private	System.Collections.IEnumerator enumerator_icon_;
		private	System.Collections.IEnumerator enumerator_acce_;
		/// <summary>
		/// NGUI color tags; each tagged text is closed with [-], and the red one marks the top
		/// contributor.
		/// </summary>
		private readonly string CONTRIBUTION_COLOR = "[000000]";
		private readonly string MAX_CONTRIBUTION_COLOR = "[ff0000]";
		private bool is_max_contribution;
		/// <summary>
		/// Captured in Awake from the inspector sprite so it can be restored when a reused icon
		/// shows a non-partner.
		/// </summary>
		private string default_friend_sprite_name_;

		public	void	CallButtonDelegate()
		{
			this.button_.CallDelegate();
		}
		/// <summary>初期化.</summary>
		/// <param name="in_max">最大貢献度かどうか.</param>
		/// <param name="param">クラスメイトのパラメーター.</param>
		/// <param name="push">吹き出しを開いた際のデリゲート</param>
		public	void	Init( bool in_max, ClassRoomInformationData.UserData param, PushMember push )
		{
			this.member_param				= param;
			is_max_contribution = in_max;

			// The button's return flag carries the user id, but the delegate ignores its argument
			// and passes the stored member_param.
			this.button_.return_flag = ( int )this.member_param.userId;
			this.button_.SetDelegate( (int value) => { push( this.member_param ); } );
			// A zero scale hides the balloon until OpneBalloon grows it.
			this.balloon_bg_.transform.localScale				= Vector3.zero;
			
			this.UpdateParam();

			// Stops any earlier bust-up load so that an icon reused for another member does not
			// keep running the old member's load.
			if ( this.enumerator_icon_ != null )
			{
				this.StopCoroutine( this.enumerator_icon_ );
				this.enumerator_icon_ = null;
			}
			this.bustup_.LoadingTex( 0.0f );
			this.enumerator_icon_ = this.bustup_.SetBustup( this.member_param );
			this.StartCoroutine( this.enumerator_icon_ );
			
			// Re-enables the component that Awake switched off.
			this.enabled = true;
		}
		
		/// <summary>パラメータを更新.</summary>
		public	void	UpdateParam()
		{
			this.name_.text = this.member_param.userName;
			Academy.Common.Utility.SetTextAndColor( degree_, this.member_param.degreeName, Color.white );
			this.lv_.text												= GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_02" ).text + this.member_param.level.ToString();
			this.contribution_title_.text								= CONTRIBUTION_COLOR + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_01" ).text + "[-]";
			this.contribution_title_.gameObject.SetActive( true );
			
			// The contribution comes as a string; a value of 0 or below hides the title and clears
			// the text.
			float contribution_value = Academy.Common.Utility.StringToFloat( this.member_param.degreeOfContribution );

			if ( contribution_value > 0 )
			{
				if( is_max_contribution )
				{
					contribution_title_.text = MAX_CONTRIBUTION_COLOR + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_01" ).text + "[-]";
					// ToString("0.0") always shows one decimal, so a value of 12.3 from
					// ToRoundDown becomes "[ff0000]12.3%[-]" here and "[000000]12.3%[-]" for other
					// members.
					contribution_.text = MAX_CONTRIBUTION_COLOR + Utility.ToRoundDown( contribution_value, 1).ToString( "0.0" ) + "%[-]";
				}
				else
				{
					contribution_.text = CONTRIBUTION_COLOR + Utility.ToRoundDown( contribution_value, 1).ToString( "0.0" ) + "%[-]";
				}
			}
			else
			{
				this.contribution_title_.gameObject.SetActive( false );
				this.contribution_.text = string.Empty;
			}
			this.balloon_.text											= Academy.Common.Utility.SevenCharsThreeLines( this.member_param.introduction );
			this.friend_sprite_.gameObject.SetActive( this.member_param.isFriend );
			// Partner values 1 and 2 both use classroom_friend_02; any other value gets the
			// default name saved in Awake.
			if ( ( member_param.pertner == 1 ) || ( member_param.pertner == 2 ) )
				this.friend_sprite_.spriteName							= "classroom_friend_02";
			else
				this.friend_sprite_.spriteName							= this.default_friend_sprite_name_;
			// The signed-in player's own icon gets the classroom_player_02 background and everyone
			// else gets classroom_player_00.
			if ( this.member_param.userId == GameSystem.user.parameter.user_id )
				this.back_ground_sprite_.spriteName						= "classroom_player_02";
			else
				this.back_ground_sprite_.spriteName						= "classroom_player_00";
				// These two lines run for every member; only the line above belongs to the else.
				this.back_ground_sprite_.width							= 141;
				this.back_ground_sprite_.height							= 212;
		}


		/// <summary>オープンバルーン.</summary>
		public	void	OpneBalloon()
		{
			// UITweener.Begin sets up a TweenScale on the balloon background with a 0.1 second
			// run, which is then set to play once from scale 0 to 1.
			this.tween_scale												= UITweener.Begin<TweenScale>( this.balloon_bg_, 0.1f );
			this.tween_scale.style											= UITweener.Style.Once;
			this.tween_scale.from.y											= 0.0f;
			this.tween_scale.from.x											= 0.0f;
			this.tween_scale.to.y											= 1.0f;
			this.tween_scale.to.x											= 1.0f;
			this.tween_scale.enabled										= true;
		}

		/// <summary>バルーンを閉める.</summary>
		public	void	CloseBalloon()
		{
			this.tween_scale												= UITweener.Begin<TweenScale>( this.balloon_bg_, 0.1f );
			this.tween_scale.style											= UITweener.Style.Once;
			this.tween_scale.from.y											= 1.0f;
			this.tween_scale.from.x											= 1.0f;
			this.tween_scale.to.y											= 0.0f;
			this.tween_scale.to.x											= 0.0f;
			this.tween_scale.enabled										= true;
		}

		/// <summary>ゼロバルーン.</summary>
		public	void	ResetBalloon()
		{
			// Snaps the balloon shut without a tween.
			this.balloon_bg_.transform.localScale							= Vector3.zero;
		}

		/// <summary>初期化.</summary>
		private void Awake ()
		{		
			this.enabled	= false;
			this.default_friend_sprite_name_	= this.friend_sprite_.spriteName;
		}

		private void OnDestory()
		{
			if ( button_ != null )
			{
				button_.DelegateClear ();
				button_ = null;
			}
			if ( tween_scale != null )
			{
				// Entries are set to null rather than removed, so the list keeps its count.
				for ( int i = 0; i < tween_scale.onFinished.Count; i++ )
					tween_scale.onFinished[ i ] = null;
				
				tween_scale = null;
			}
			if ( enumerator_icon_ != null )
			{
				StopCoroutine ( enumerator_icon_ );
				enumerator_icon_ = null;
			}
			if ( enumerator_acce_ != null )
			{
				StopCoroutine ( enumerator_acce_ );
				enumerator_acce_ = null;
			}
		}
	}
}
