/*
 * Animates a loading curtain and its edge bar with iTween. CurtainCloseStart and CurtainOpenStart
 * each return at once while an animation plays or when the curtain is already in the target state;
 * otherwise they set status_ and is_playing_, play a sound, tween the curtain and the bar and
 * raise the button layer. One tween per run calls AnimationEnd, which clears is_playing_, lowers
 * the button layer and shows the explanation label only after a close. Start sets the label text
 * and widens the panel's clip rect.
 */
using UnityEngine;
using System.Collections;

namespace Academy.Common
{
	/// @class Curtain
	/// @brief カーテン.
	public class Curtain : MonoBehaviour
	{
		//===============================================================================
		//	カーテン動作用の定数群.
		//===============================================================================
		private const	float		to_time		= 0.5f;
		/// <summary>
		/// On close the bar moves over this duration, and the curtain's tween waits this long
		/// before starting.
		/// </summary>
		private const	float		bar_time	= 0.2f;
		
		/// <summary>
		/// Extra width added to the panel's clip rect in Start.
		/// </summary>
		private const	int			CURTAIN_VIEW_OFFSET = 60;


		private enum	Status
		{
			Open,
			Close,
		}

		[SerializeField]
		private UIPanel panel_;	//!< @brief 親のパネル.
		[SerializeField]
		private GameObject curtain_;	//!< @brief カーテン.
		[SerializeField]
		private GameObject bar_;	//!< @brief バー.
		[SerializeField]
		private UILabel load_label_;	//!< @brief 解説ラベル.

		//===============================================================================
		//Work
		//===============================================================================
		private bool			is_playing_;					// カーテン動作中か.
		private Status			status_;						// カーテン開閉状態.

		/// <summary>
		/// Opening moves the curtain to this local x, read from the game width when the component
		/// is created.
		/// </summary>
		private readonly float	tex_width		= GameSystem.GetGameWidth();	// テクスチャ 横 

		private readonly float	bar_width		= GameSystem.GetGameWidth();	// 縁取り 横

		/// <summary>
		/// Closing tweens the curtain to this local x.
		/// </summary>
		private float			to_open_curtain_position_;	// カーテンが開いたとき、見えるべき場所

		
		public UIPanel	panel	{ get {	return panel_; } }						// カーテンのパネル.
		public bool		is_playing { get { return is_playing_; } }				// カーテン動作中か.
		
		//-------------------------------------------------------------------------------
		//	初期化
		//-------------------------------------------------------------------------------
		private void Start()
		{
			this.load_label_.text = GameTextBank.GameTextList.GetTable( "Common", "LOAD_EQUIP_TEXT_01" ).text;
			
			// The rect is shifted left by half the view width and widened by CURTAIN_VIEW_OFFSET,
			// so a 1136 by 640 view gives (-568, 0, 1196, 640).
			this.panel_.SetRect( -(this.panel_.GetViewSize().x/2f), 0, this.panel_.GetViewSize().x+CURTAIN_VIEW_OFFSET, this.panel_.GetViewSize().y);
		}

		/// @brief ターゲットを変更.
		/// @param	(pos) ターゲット位置
		public void SetTargetPosition(Vector3 pos)
		{
			this.panel_.transform.localPosition = pos;
		}

		//-------------------------------------------------------------------------------
		//	カーテン展開開始.
		//-------------------------------------------------------------------------------
		public void CurtainMoveStart()
		{
				// Since status_ starts as Open, a close that begins sets is_playing_ and makes the
				// open call return; if the curtain is already closed, close returns and open runs,
				// so this acts as a toggle.
				CurtainCloseStart();
				CurtainOpenStart();
		}
		
		
		//-------------------------------------------------------------------------------
		/// @brief カーテン展開開始.
		public void CurtainCloseStart()
		{
			// Skips a second close and any request made while a tween is still running.
			if( status_ == Status.Close
			||	is_playing_	)
			{
				return;
			}
			
			this.load_label_.gameObject.SetActive( false );
			
			CRI.AtomAudioPlayer.Play( "MYROOM_CURTAIN" );
			status_		= Status.Close;
			is_playing_ = true;
			
			Hashtable args = new Hashtable();
			args.Add("x", to_open_curtain_position_ );
			args.Add("time",	to_time	);
			args.Add("delay",	bar_time	);
			args.Add("islocal",	true	);
			// Only the curtain tween has a completion callback, with true, so AnimationEnd runs
			// once and shows the label after a close.
			args.Add("oncompletetarget", gameObject );
			args.Add("oncomplete", "AnimationEnd" );
			args.Add("oncompleteparams", true );
			args.Add("easetype", iTween.EaseType.easeOutQuart);
			
			iTween.MoveTo( curtain_, args );
			
			args.Clear();
			args.Add("x", 0 );
			args.Add("time",	bar_time	);
			args.Add("islocal",	true	);
			args.Add("easetype", iTween.EaseType.easeOutQuart);
			
			iTween.MoveTo(	bar_, args );

			// Raises the button layer for the animation; AnimationEnd lowers it again.
			GameSystem.button_controller.NextLayer();
		}

		/// @brief カーテン展開開始
		public void CurtainOpenStart()
		{
			if( status_ == Status.Open
			||	is_playing_	)
			{
				return;
			}

			this.load_label_.gameObject.SetActive( false );
			
			CRI.AtomAudioPlayer.Play( "MYROOM_CURTAIN" );
			status_		= Status.Open;
			is_playing_	= true;
			
			Hashtable args = new Hashtable();
			args.Add("x", tex_width );
			args.Add("time",	to_time	);
			args.Add("islocal",	true	);
			args.Add("easetype",	iTween.EaseType.easeOutQuart );
			iTween.MoveTo(	curtain_, args	);
			
			args.Clear();
			args.Add("x", bar_width );
			// The bar starts after 0.125 seconds and lasts 0.6, ending at 0.725 seconds, after the
			// curtain's 0.5; its callback therefore fires once both tweens are done.
			args.Add("time",	to_time + 0.1f	);
			args.Add("delay",	to_time * 0.25f );
			args.Add("islocal",	true	);
			args.Add("oncompletetarget", gameObject );
			args.Add("oncomplete", "AnimationEnd" );
			args.Add("oncompleteparams", false );
			args.Add("easetype",	iTween.EaseType.easeOutQuart	);

			iTween.MoveTo(	bar_, args );

			GameSystem.button_controller.NextLayer();
		}

		/// @brief テクスチャ破棄.
		public void OnDestroyTexture()
		{	
			// Removes only the UITexture component; the curtain object itself stays.
			Destroy( curtain_.GetComponent< UITexture >() );
		}
		
		/// @brief カーテン挙動終了.
		/// @param	(equip_text) 解説部分を表示するか.
		private void AnimationEnd( bool equip_text )
		{
			load_label_.gameObject.SetActive( equip_text );
			
			is_playing_ = false;

			GameSystem.button_controller.BackLayer();
		}
	}

}
