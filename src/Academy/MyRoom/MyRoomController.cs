/*
 * Sets up the room scene. It creates the pooled room manager, loads the panel binder textures, and
 * builds ranking lines for the launcher timeline from the home info and board ranking data that
 * callers set through properties. Initialize must run before the room manager is used, and
 * home_info_data and board_rank_list should be assigned before the timeline builders are called.
 * OnDisable returns the manager to the pool.
 */
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using static API.PredictionChatBoardRanking;
using Academy.Common;
using Academy.ArcanaBattle.BattleSelect;
using Academy.DailyDivination;
using Academy.GameData;
using Academy.Launcher;
using Academy.Tutorial;
using UnityEngine;
using Academy.Header;

namespace Academy.MyRoom
{
	public class MyRoomController : SceneControllerBase
	{
		/// <summary>
		/// Pairs a texture-list tag with the binder that receives that texture.
		/// </summary>
		[System.Serializable]
		struct BinderFile
		{
			public string tag_;
			public SetBinderTexture binder_;
		}

		private const string SCENE_TAG = "MyRoom";

		/// <summary>
		/// Text-table keys in the room scene's table. Each format takes the graduating class and a
		/// rank.
		/// </summary>
		private const string PERIOD_TAG = "MYROOM_PERIOD_RANKING_TIMELINE";
		private const string PRIVATE_TAG = "MYROOM_PRIVATE_RANKING_TIMELINE";
		private const string CLASS_TAG = "MYROOM_CLASS_RANKING_TIMELINE";


		#region member
		//! マイルーム管理オブジェクト
		[SerializeField]
		GameObject manager_object_;
		//! 背景位置管理
		[SerializeField]
		Transform back_trans_;
		//! 背景ジャイロ管理
		[SerializeField]
		BackGyro back_gyro_;
		//! アルカナ書物用背景
		[SerializeField]
		GameObject arcana_book_bg_;
		[SerializeField]
		Transform daily_divination_obj_;
		//! バインダー用
		[SerializeField]
		List<BinderFile> binders_;
		//! マイルーム状態管理
		[SerializeField]
		MyRoomState myroom_state_;
		//! 友達専用ポップアップ
		[SerializeField]
		public FriendMajorPresentPopup friendmajor_present_popup_;

		MyRoomManager myroom_manager_script_;
		int view_obj_id_;
		MyRoomState.EventFlag next_state_;
		bool answer_data_flag_;
		Texture2D texture_myroom;
		Texture2D texture_arcana_book;
		Texture2D texture_arcana_list;
		Texture2D texture_battle;
		int saved_api_error_code_;

		// ホーム画面の情報を持つデータ
		HomeInformationData home_info_data_;
		// 日課占い
		DailyDivination.DailyDivination daily_divination_ = new DailyDivination.DailyDivination();
		// 今週のボードランキング
		List<BoardRank> board_rank_list_ = new List<BoardRank>();

		public MyRoomManager myroom_manager_
		{
			get {return myroom_manager_script_;}
		}
		public Transform back_trans { get { return back_trans_; } }
		public int view_obj_id { get { return view_obj_id_; } }
		public MyRoomState.EventFlag next_state
		{
			get{ return next_state_; }
			set{ next_state_ = value; }
		}
		public BackGyro back_gyro { get { return back_gyro_; } }
		public GameObject arcana_book_bg { get { return arcana_book_bg_; } }
		public DailyDivination.DailyDivination daily_divination { get { return daily_divination_; } }

		public MyRoomState myroom_state { get { return myroom_state_; } }
		public HomeInformationData home_info_data { get { return home_info_data_; } set { home_info_data_ = value; } }
		public List<BoardRank> board_rank_list { set { board_rank_list_ = value; } }

		#endregion
		#region mono
		public override void Initialize()
		{
			GameSystem.header.Initialize();

	   		// マイルーム管理オブジェクトを生成して管理
			PoolCreate( "MyRoomManager", this.gameObject );
			// Registers a prefab pool for the manager prefab before taking an instance from it.
			PrefabPool pool = new PrefabPool( manager_object_.transform );
			PrefabPoolCreate( pool);
			myroom_manager_script_ = PoolObjectCreate( manager_object_.transform ).GetComponent< MyRoomManager >();
			// Hands this controller to the new manager.
			myroom_manager_script_.Initialize( this.GetComponent<MyRoomController>() );
            GameSystem.header.PageTitleIdSet (Header.Header.PageTitle.MyRoom);

			// The daily divination creates its prefab under this transform.
			daily_divination_.create_prefab_ = daily_divination_obj_;
		}

		/**
		 * パネルバインダーに使用するテクスチャをロードする
		 */
		public IEnumerator BinderTextureLoad()
		{
			// Loads the textures one at a time, each binder waiting for the previous load to
			// finish.
			foreach ( BinderFile file in binders_ )
			{
				string filename = TextureList.GetFileName( file.tag_ );
				// p.Apply() is called on each loaded texture.
				yield return StartCoroutine( file.binder_.LoadTexture( filename, p => p.Apply() ) );
			}
		}

		public int GetResaveBattleApiErrorCode() { return saved_api_error_code_; }
		public bool AnswerDataCheck() { return answer_data_flag_; }

		/**
		 * ランキング情報をタイムライン情報用に変換する
		 */
		public List<string> AddRankingInfoTimeLine()
		{
			bool ranking_info_exist = false;
			HomeInformationData.RankingInfo ranking_info = null;
			// A missing home info or ranking info gives an empty list, not null.
			if ( home_info_data_ != null )
			{
				ranking_info = home_info_data_.rankingInfo;
				ranking_info_exist = ( ranking_info != null );
			}

			List<string> timeline_info = new List<string>();
			if ( ranking_info_exist == true )
			{
				int grade = GameSystem.user.user_info.graduatingClass;
				// A rank of 0 or less gets no line, so only the kinds of ranking that have a rank
				// appear.
				if ( ranking_info.periodRank > 0 )
				{
					// "#,0" adds thousands separators: a rank of 12345 is shown as 12,345.
					timeline_info.Add( string.Format( GetGameText( PERIOD_TAG ), grade, ranking_info.periodRank.ToString( "#,0" ) ) );
				}
				if ( ranking_info.privateRank > 0 )
				{
					timeline_info.Add( string.Format( GetGameText( PRIVATE_TAG ), grade, ranking_info.privateRank.ToString( "#,0" ) ) );
				}
				if ( ranking_info.classRank > 0 )
				{
					timeline_info.Add( string.Format( GetGameText( CLASS_TAG ), grade, ranking_info.classRank.ToString( "#,0" ) ) );
				}
			}

			return timeline_info;
		}


		/**
		 * ボードランキング情報をタイムライン情報用に変換する
		 */
		public List<string> AddBoardRankingTimeLine()
		{
			List<string> timeline_info = new List<string>();
			// A null or empty list gives an empty list.
			if ( board_rank_list_ == null || board_rank_list_.Count <= 0 )
			{
				return timeline_info;
			}

			GameTextBank.TextTable timeline_format = GameTextBank.GameTextList.GetTable( "Chat", "CHAT_INFO_TEXT" );
			foreach ( BoardRank info in board_rank_list_ )
			{
				// Stops at the first entry ranked above 3, so entries after it are not added even
				// if their ranking is 3 or better.
				if ( info.ranking > 3 ) break;
				timeline_info.Add( string.Format( timeline_format.text, info.no, info.title ) );
			}

			return timeline_info;
		}


		private string GetGameText( string in_tag )
		{
			return GameTextBank.GameTextList.GetTable( SCENE_TAG, in_tag ).text;
		}



		void OnDisable()
		{
			// Returns the manager's room prefabs and the manager itself to the pool, only when a
			// manager was created.
			if ( myroom_manager_ != null )
			{
				myroom_manager_.DespownMyRoomPrefab();
				PoolDespown( myroom_manager_script_.transform );
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy ();
			{
				if (texture_myroom != null)
				{
					Destroy(texture_myroom);
				}
			}
			{
				if (texture_arcana_book != null)
				{
					Destroy(texture_arcana_book);
				}
			}
			{
				if (texture_arcana_list != null)
				{
					Destroy(texture_arcana_list);
				}
			}
			{
				if (texture_battle != null)
				{
					Destroy(texture_battle);
				}
			}

            GameSystem.header.CloseStudentIconBallon();
		}
		#endregion
	}
}
