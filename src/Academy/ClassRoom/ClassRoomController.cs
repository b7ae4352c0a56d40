using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.Common;
using Academy.UI;
using Academy.CharacterDetail;

namespace Academy.ClassRoom
{
	/// <summary>
	/// The class room scene: builds its panels (member list, class detail, board, rankings,
	/// ranking log, event menu and open events) and the classmate detail view, switches between
	/// the class room and classmate room backgrounds, and owns the footer back key.
	/// </summary>
	public class ClassRoomController : SceneControllerBase
	{
		/// <summary>
		/// The footer back key returns to this scene.
		/// </summary>
		private const int HOME_SCENE = 4;

		[SerializeField]	private	ClassRoomState				state_ = null;
		[SerializeField]	private	ClassMemberList				member_list_prefab_ = null;
		[SerializeField]	private	ClassDetail					detail_prefab_ = null;
		[SerializeField]	private	ClassSNS					sns_prefab_ = null;
		[SerializeField]	private	ClassRoomRanking			ranking_prefab_ = null;
		[SerializeField]	private	ClassRoomLogRanking			log_prefab_ = null;
		[SerializeField]	private	ClassRoomRankingButton		event_menu_prefab_ = null;
		[SerializeField]	private	ClassRoomOpenEvent			open_event_prefab_ = null;
		[SerializeField]	private	CharacterDetailController	character_detail_controller_prefab_ = null;
		[SerializeField]	private	UITexture					bg_texture_ = null;
		[SerializeField]	private	SetBinderTexture			binder_texture_ = null;
		[SerializeField]	private	AndroidBackKey				android_back_key_ = null;
		[SerializeField]	private	DecisionButton				android_back_button_ = null;

		private List<ClassRoomObjectBase> object_list_ = new List<ClassRoomObjectBase>();

		/// <summary>
		/// The scene's state machine, for panels that change state themselves.
		/// </summary>
		public ClassRoomState state { get { return state_; } }
		public ClassMemberList member_list { get; private set; }
		public ClassDetail detail { get; private set; }
		public ClassSNS sns { get; private set; }
		public ClassRoomRanking ranking { get; private set; }
		public ClassRoomLogRanking log { get; private set; }
		public ClassRoomRankingButton event_menu { get; private set; }
		public ClassRoomOpenEvent open_event { get; private set; }
		public CharacterDetailController character_detail_controller { get; private set; }

		/// <summary>
		/// The user whose room or ranking is shown; the player unless a classmate was picked.
		/// </summary>
		public int user_id { get; set; }

		/// <summary>
		/// True while a classmate's room was opened from a ranking.
		/// </summary>
		public bool is_class_mate_room { get; set; }

		/// <summary>
		/// True while the class schedule window is open, which keeps the footer back key off.
		/// </summary>
		public bool is_schedulePop { get; set; }

		/// <summary>
		/// Builds every panel hidden, each with its own depth range from 3 up, and the
		/// classmate detail view.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			PoolCreate( GetType().ToString(), this.gameObject, true );

			user_id = GameSystem.user.parameter.user_id;

			member_list = CreateObject( member_list_prefab_ );
			detail = CreateObject( detail_prefab_ );
			sns = CreateObject( sns_prefab_ );
			ranking = CreateObject( ranking_prefab_ );
			log = CreateObject( log_prefab_ );
			event_menu = CreateObject( event_menu_prefab_ );
			open_event = CreateObject( open_event_prefab_ );

			int depth = 3;
			foreach( var obj in object_list_ )
			{
				obj.Preparation( this );
				obj.SetPanelDepth( depth );
				obj.Hide( ClassRoomObjectBase.HideStates.Hide );
				++depth;
			}

			character_detail_controller = Instantiate( character_detail_controller_prefab_ ) as CharacterDetailController;
			character_detail_controller.transform.parent = transform;
			character_detail_controller.transform.localScale = Vector3.one;
			character_detail_controller.Initialize();

			android_back_button_.gameObject.SetActive( false );
		}

		public override void Final()
		{
			endFooterAndroidBackKey();
			if( character_detail_controller != null )
			{
				character_detail_controller.Release();
			}
			object_list_.Clear();
		}

		/// <summary>
		/// Shows the class room background (true) or leaves the screen to the classmate room's
		/// own background (false).
		/// </summary>
		public void ChangeBgTexture( bool in_class_room )
		{
			bg_texture_.alpha = in_class_room ? 1f : 0f;
			character_detail_controller.ActiveBg( !in_class_room );
		}

		public IEnumerator LoadBgTexture()
		{
			yield return StartCoroutine( binder_texture_.LoadTexture( TextureList.GetFileName( "CLASS_ROOM_BG" ), p => { p.Apply(); bg_texture_ = p.ui_tex; }, this ) );
		}

		/// <summary>
		/// The footer back key leaves the class room for home.
		/// </summary>
		public void startFooterAndroidBackKey()
		{
			android_back_button_.SetDelegate( ( int flag ) =>
			{
				GameSystem.scene_manager.NextScene( HOME_SCENE, true, true );
			} );
			android_back_button_.gameObject.SetActive( true );
			android_back_key_.SetSendMessageObject( android_back_button_.gameObject, "OnClick" );
		}

		public void endFooterAndroidBackKey()
		{
			android_back_button_.DelegateClear();
			android_back_button_.gameObject.SetActive( false );
			android_back_key_.SetSendMessageObject( null, "OnClick" );
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			state_ = null;
			member_list = null;
			detail = null;
			sns = null;
			ranking = null;
			log = null;
			event_menu = null;
			open_event = null;
			character_detail_controller = null;
		}

		private T CreateObject<T>( T prefab ) where T : ClassRoomObjectBase
		{
			T obj = Instantiate( prefab ) as T;
			obj.transform.parent = transform;
			obj.transform.localScale = Vector3.one;
			object_list_.Add( obj );
			return obj;
		}
	}
}
