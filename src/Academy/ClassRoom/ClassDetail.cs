/*
 * Shows the classroom's class details panel: rank icon, ranking, class id, arcana points, class
 * color and a schedule button. Preparation binds the detail and schedule buttons to handlers that
 * forward to the push_detail and pushschedule delegates when they are set. Each Display runs
 * UpdateDetailData, which rebuilds all labels and sprites from class_room_information_data_ and
 * then places the current-ranking label by the length of the total text. OpenSchedule advances the
 * button layer and opens the schedule list, and ScheduleWindowTextureLoad loads the schedule
 * window's parchment background.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Academy;
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy.ClassRoom
{
	/// <summary>
	/// クラス詳細
	/// </summary>
	public class ClassDetail : ClassRoomObjectBase
	{
		/// <summary>詳細プッシュメソッド.</summary>
		public		ClassRoomObjectBase.PushDelegate	push_detail;
		// インスペクタ接続予定---------------------
		/// <summary>クラスのランク.</summary>
		[SerializeField] private UISprite class_rank_;
		/// <summary>クラスのID.</summary>
		[SerializeField] private UILabel class_id_;
		/// <summary>アルカナポイント.</summary>
		[SerializeField] private UILabel arcana_point_;
		/// <summary>現在のランキング.</summary>
		[SerializeField] private UILabel now_ranking_;
		/// <summary>総合ランキング.</summary>
		[SerializeField] private UILabel total_ranking_;
		/// <summary>クラス詳細ボタン.</summary>
		[SerializeField] private ButtonTemplate detail_button;

		public	ClassRoomObjectBase.PushDelegate	pushschedule;
		
		[SerializeField] private Academy.UI.DecisionButton schedule_button_;

		[System.Serializable]
		public class ClassColorIconSpriteData
		{
			public	UISprite	frame_;
			public	UISprite	color_;
		}
		[SerializeField] private ClassDetail.ClassColorIconSpriteData class_color_icon_data_;
		
		[SerializeField] private ClassScheduleList class_schedule_list_;

		/// <summary> ランキングテキストのサイズ</summary>
		[SerializeField] private float rank_text_size_ = 1f;
		/// <summary>ビックアルカナ発見している時に表示するオブジェクト.</summary>
		[SerializeField] private List<GameObject> big_arcana_object_list_ = new List<GameObject>();
		[SerializeField] private GameObject class_color_obj_;
		[SerializeField]	private	Academy.Common.SetBinderTexture	binder_texture_;	///< バインダーテクスチャ

		[SerializeField] private UIPanel panel_;

		//------------------------------------------

		public	ClassScheduleList	class_schedule_list{ get { return class_schedule_list_; } }
		
		/// <summary>初期化.</summary>
		/// <param name="in_controller">コントローラー.</param>
		public override void Preparation( ClassRoomController in_controller )
		{
			base.Preparation( in_controller );

			this.detail_button.SetDelegate( this.PushDetailButton );
			this.schedule_button_.SetDelegate ( this.PushScheduleButton );		
		}
		
		/// <summary>オブジェクトを隠す(外部から制御する場合はこちらを使ってください).</summary>
		public override void Hide( HideStates hide_status ){
			base.Hide( hide_status );
			switch ( hide_status )
			{
			case HideStates.Display:
				// PostDetail更新処理.
				this.UpdateDetailData();
				break;
			}
		}

		/// <summary>
		/// スケジュール表示ウィンドウのテクスチャを読み込む
		/// </summary>
		public IEnumerator ScheduleWindowTextureLoad()
		{
			// The callback applies the texture and sizes it pixel-perfect; the coroutine runs on
			// this object.
			yield return StartCoroutine( binder_texture_.LoadTexture( TextureList.GetFileName ( "PARCHMENT_07" ), p => { p.Apply(); p.ui_tex.MakePixelPerfect();}, null ) );
		}
		
		/// <summary>
		/// ビックアルカナの情報を見つけているか
		/// </summary>
		private void ShowBigArcanaDataObject( bool in_active )
		{
			foreach ( var obj in big_arcana_object_list_ )
				obj.SetActive ( in_active );
		}

		/// <summary>PostData更新処理.</summary>
		private void UpdateDetailData()
		{
			// Hides the big-arcana objects first and shows them again only when bigArcanaFound is
			// set, so they track the current flag on each Display.
			ShowBigArcanaDataObject ( false );

			// The button is only hidden here; this method never turns it back on.
			if ( class_room_information_data_.schedules.Count == 0 )
				this.schedule_button_.gameObject.SetActive ( false );

			if ( GameSystem.user.user_info.bigArcanaFound ) 
				ShowBigArcanaDataObject ( true );
			else
			{
				// Without a big arcana found, the class color moves to x = -50 and the class id to
				// x = 50.
				this.class_color_obj_.transform.localPosition = new Vector3 ( -50.0f, 0.0f, 0.0f );
				this.class_id_.transform.localPosition = new Vector3 ( 50.0f, 0.0f, 0.0f );				
			}

			// classRankId is 1-based: rank 3 gives "classroom_rankIcon02", padded to two digits.
			this.class_rank_.spriteName = "classroom_rankIcon" + ( class_room_information_data_.classRankId - 1).ToString ("D2");
			this.class_rank_.MakePixelPerfect ();
			// A rank of 0 or below shows "-"; otherwise {0:#,0} groups digits, so 12345 becomes
			// "12,345" with a trailing \r.
			this.now_ranking_.text = class_room_information_data_.dispClassRank > 0 ?
				string.Format( "{0:#,0}\r",class_room_information_data_.dispClassRank ) : "-";
			this.total_ranking_.text = "/" + string.Format( "{0:#,0}\r",class_room_information_data_.classTotal );
			this.class_id_.text = string.Format( "{0:#,0}\r",class_room_information_data_.classId ) + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_03" ).text;
			this.arcana_point_.text = string.Format( "{0:#,0}\r",class_room_information_data_.bigArcanaPoint ) + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_04" ).text;
			this.class_color_icon_data_.frame_.spriteName	= "classroom_classcolor_frame_" + ( class_room_information_data_.classRankId - 1 ).ToString ( "D2" );
			// D3 pads the color id to three digits, so 7 gives "classcolor_007".
			this.class_color_icon_data_.color_.spriteName = "classcolor_" + class_room_information_data_.colorId.ToString ( "D3" );

			this.UpdateRankTextPosition ();
		}
		
		/// <summary>
		/// スケジュールを開く
		/// </summary>
		public void OpenSchedule ()
		{
			// The button layer is advanced before the schedule window opens.
			GameSystem.button_controller.NextLayer ();
			class_schedule_list_.OpenScheduleWindow ( class_room_information_data_.schedules );
		}

		public void SetDepth ( int depth )
		{
			// Sets the depth of this panel's UIPanel.
			panel_.depth = depth;
		}

		/// <summary>
		/// ランキングテキストの位置の調整
		/// </summary>
		private void UpdateRankTextPosition ()
		{
			// x = 80 + total text length × rank_text_size_; "/1,234\r" has 7 characters, so with
			// size 1 the label sits at x = 87 (the \r counts).
			now_ranking_.transform.localPosition = new Vector3 ( 80.0f + ( total_ranking_.text.Length * rank_text_size_ ), 12.0f, 0.0f );
		}

		private void PushDetailButton ( int value )
		{
			if ( push_detail != null )
			{
				push_detail ();
			}
		}

		private void PushScheduleButton ( int value )
		{
			if ( pushschedule != null )
			{
				pushschedule();
			}
		}
		
		private void OnDestory()
		{
			push_detail = null;
			pushschedule = null;

			if ( detail_button != null )
			{
				detail_button.DelegateClear();
				detail_button = null;
			}

			if ( schedule_button_ != null )
			{
				schedule_button_.DelegateClear();
				schedule_button_ = null;
			}
			
			class_rank_ = null;
			class_id_ = null;
			arcana_point_ = null;
			now_ranking_ = null;
			total_ranking_ = null;
			class_color_icon_data_ = null;
			class_schedule_list_ = null;
			
			// Clears the list before dropping it; the GameObjects it held are not destroyed.
			if ( this.big_arcana_object_list_ != null ){ this.big_arcana_object_list_.Clear(); big_arcana_object_list_ = null;}
			
			class_color_obj_ = null;
			binder_texture_ = null;
		}
	}
}
