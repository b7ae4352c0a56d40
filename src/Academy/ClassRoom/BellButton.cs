/*
 * Implements a bell toggle button. Each click flips on_flag, whose setter swaps the on and off
 * objects, then reports the new state to the optional delegate. Turning the bell on clears the
 * inherited on_click_sound and plays COMMON_ALERT_BELL, while turning it off sets on_click_sound
 * again.
 */
using UnityEngine;

namespace Academy.ClassRoom
{
	/// <summary>
	/// ベルのボタン.
	/// </summary>
	public class BellButton : Academy.UI.ButtonTemplate
	{
		/// <summary>クリック時のデリゲートメソッド型.</summary>
		public delegate	void	OnClickDelegate( bool	flag );

		/// <summary>ベルオン時のオブジェクト.</summary>
		[SerializeField]	private	GameObject	on_object_;
		/// <summary>ベルオフ時のオブジェクト.</summary>
		[SerializeField]	private	GameObject	off_object_;

		/// <summary>オン/オフフラグ.</summary>
		private	bool			on_flag_;
		/// <summary>クリック時のデリゲート.</summary>
		private	OnClickDelegate	on_click_;

		/// <summary>オン/オフフラグ [get][set].</summary>
		public bool	on_flag
		{
			get
			{
				return	this.on_flag_;
			}
			set
			{
				this.on_flag_	= value;
				// Exactly one of the two objects is active after each set, so both must be
				// assigned.
				if( this.on_flag_ ) {
					this.on_object_.SetActive( true );
					this.off_object_.SetActive( false );
				}
				else{
					this.on_object_.SetActive( false );
					this.off_object_.SetActive( true );
				}
			}
		}

		/// <summary>クリック.</summary>
		public override void Click()
		{
			// Goes through the property, not the field, so the on/off objects update with the
			// flag.
			this.on_flag	= !this.on_flag_;
			if( this.on_click_ != null ) {
				// The delegate receives the state after the flip, for example true when the bell
				// has just turned on.
				this.on_click_( this.on_flag_ );
			}

			if ( on_flag_ ) 
			{
				on_click_sound = false;
				CRI.AtomAudioPlayer.PlayOnce ("COMMON_ALERT_BELL");
			}
			else
				on_click_sound = true;
		}

		/// <summary>クリック時のデリゲートを設定.</summary>
		/// <param name="on_click">クリック時のデリゲート</param>
		public void	SetOnClickDelegate( OnClickDelegate on_click )
		{
			this.on_click_	= on_click;
		}
	}
}
