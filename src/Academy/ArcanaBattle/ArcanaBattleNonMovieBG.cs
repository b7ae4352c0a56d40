/*
 * Cross-fades battle backgrounds across a ring of texture slots. quest_bgMove advances current_ to
 * the next slot, loads the named background into it through that slot's binder, and then fades in
 * the new slot (when the previous slot held no texture) or fades out the old one. Initialize
 * clears and hides every slot, and Final destroys any textures still assigned. current_ indexes
 * bg_data_ directly, so the list needs at least one entry.
 */
namespace Academy.ArcanaBattle
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using Academy.Common;

	public class ArcanaBattleNonMovieBG : MonoBehaviour
	{
		[Serializable] public class BGData
		{
			public SetBinderTexture	binder_;
			public UITexture		tex_;
			public string	bg_name_ = string.Empty;
		}
		/// <summary>
		/// Slot holding the latest background; starts at 0 and wraps modulo the slot count, so two
		/// slots alternate 0, 1, 0.
		/// </summary>
		private int	current_;

		[SerializeField] private List<BGData>	bg_data_ = new List<BGData>();

		public void Initialize()
		{
			for ( int i = 0 ; i < this.bg_data_.Count ; i++ )
			{
				this.bg_data_[i].tex_.mainTexture = null;
				this.bg_data_[i].tex_.gameObject.SetActive( false );
			}
		}

		public void SetActive( bool active )
		{
			this.gameObject.SetActive( active );
		}

		public void Final()
		{
			for ( int i = 0 ; i < this.bg_data_.Count ; i++ )
			{
				if (null != this.bg_data_[i].tex_.mainTexture )
				{
					UnityEngine.Object.Destroy( this.bg_data_[i].tex_.mainTexture );
					this.bg_data_[i].tex_.mainTexture = null;
				}
			}
		}

		public void quest_bgMove( Academy.Arcana.BattleArcanaData data, float time = 1.0f, Action on_end = null )
		{
			// Only protection arcana change the background; for any other arcana on_end is never
			// called.
			if ( !GameSystem.arcana_manager.IsProtectionArcana( data ) ) { return; }

			string	bg_name = GameSystem.arcana_manager.GetArcanaBgName( data.id );

			// The requested background is already showing, so nothing loads and on_end runs at
			// once.
			if( this.bg_data_[this.current_].bg_name_ == bg_name )
			{
				if ( null != on_end ) { on_end(); }
				return;
			}

			int			pre = this.current_;
			this.current_ = (this.current_+1)%this.bg_data_.Count;
			this.bg_data_[this.current_].bg_name_ = bg_name;
			this.bg_data_[this.current_].tex_.gameObject.SetActive( true );
			// No texture in the previous slot means nothing is on screen to fade from, so the new
			// slot fades in from alpha 0.
			bool		is_first = null == this.bg_data_[pre].tex_.mainTexture;
			if ( is_first )
			{
				this.bg_data_[this.current_].tex_.alpha = 0.0f;
			}
			else
			{
				// The old slot is drawn above the fully opaque new slot, and the callback fades
				// the old one out to reveal it.
				this.bg_data_[pre].tex_.depth = -5;
				this.bg_data_[this.current_].tex_.depth = -6;
				this.bg_data_[this.current_].tex_.alpha = 1.0f;
			}
			base.StartCoroutine( this.bg_data_[this.current_].binder_.LoadTexture( bg_name , (p) =>
			{
				p.Apply();
				p.ui_tex.SetDimensions(938 , 1250);
				if ( is_first )
				{
					TweenAlpha.Begin( this.bg_data_[this.current_].tex_.gameObject, time, 1.0f );
				}
				else
				{
					TweenAlpha.Begin( this.bg_data_[pre].tex_.gameObject, time, 0.0f );
				}
				if ( null != on_end ) { on_end(); }
			} ));
		}

		public bool IsCurrentTextureNull()
		{
			return null == this.bg_data_[this.current_].tex_.mainTexture;
		}
	}
}
