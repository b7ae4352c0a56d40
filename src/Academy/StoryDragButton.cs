/*
 * Tracks the drag direction and clamps the dragged target's position. The actual dragging is done
 * by the required UIDragObject. Press stores the pointer's world position. While the button is
 * pressed, each Update turns the frame-to-frame pointer movement into a direction of -1, 0 or 1
 * per axis and clamps the drag target's local position into the min/max box. Release clamps once
 * more and invalidates the stored position, so direction updates stop until the next Press.
 * Initialize must run before the drag_obj_ properties are used, because it fetches the
 * UIDragObject.
 */
using UnityEngine;

// ドラッグ可能なボタンオブジェクトの処理クラス(直接ドラッグを反映しない特殊な処理)
namespace Academy
{
	namespace Story
	{
		[RequireComponent(typeof(UIDragObject))]
		public class StoryDragButton : StoryButtonTemplate
		{
			[SerializeField] private bool use_drag_dir_;								// 方向取得切り替えフラグ
			[SerializeField] private Camera camera_;									// カメラ(方向取得時参照)

			/// <summary>
			/// A per-axis world-space change must exceed this magnitude to count as movement. With
			/// 0.0001, an x change of 0.00005 gives 0 and a change of 0.0002 gives 1.
			/// </summary>
			[SerializeField] private float permissible_range_ = 0.0001f;				// ドラッグ許容範囲

			[SerializeField] private bool use_drag_limit_;								// ドラッグ移動制限切り替えフラグ
			[SerializeField] private Vector3 drag_min_limit_position_;													// ドラッグ時の最小移動範囲(ワールド座標)
			[SerializeField] private Vector3 drag_max_limit_position_;								// ドラッグ時の最大移動範囲(ワールド座標)

			private UIDragObject drag_obj_;												// UIDragObject参照
			/// <summary>
			/// Sentinel meaning that no pointer position is recorded; UpdateDragDir does nothing
			/// while last_position_ equals it.
			/// </summary>
			private Vector3 invalid_position_ = new Vector3( -1000.0f , -1000.0f , -1000.0f );	// 無効な座標
			private Vector3 last_position_;												// ドラッグによる最終位置
			/// <summary>
			/// Release does not reset this, so it keeps the last computed direction after the drag
			/// ends.
			/// </summary>
			private Vector3 drag_dir_;													// ドラッグ方向	( -1 to 1 ) 
			public Vector3 drag_dir { get { return drag_dir_; } }						// ドラッグ方向取得

			// ドラッグ移動制限プロパティ
			public Vector3 drag_min_limit_position { get { return drag_min_limit_position_; } set { drag_min_limit_position_ = value; } }
			public Vector3 drag_max_limit_position { get { return drag_max_limit_position_; } set { drag_max_limit_position_ = value; } }

			// プロパティ
			public bool drag_obj_enabled { get { return drag_obj_.enabled; } set { drag_obj_.enabled = value; } }
			public bool drag_obj_keep_visible { get { return drag_obj_.restrictWithinPanel; } set { drag_obj_.restrictWithinPanel = value; } }
			public Transform drag_target { get { return drag_obj_.target; } set { drag_obj_.target = value; } }

			// 押下
			public override void Press()
			{
				base.Press();

				// ドラッグ中の位置を取得
				if ( use_drag_dir_ )
				{
					// camera_ must be assigned whenever use_drag_dir_ is on, because both Press
					// and UpdateDragDir convert through it.
					last_position_ = camera_.ScreenToWorldPoint( Input.mousePosition );
				}
			}
			// 解放
			public override void Release()
			{
				base.Release();

				// 移動制限
				UpdateMovementLimit();

				if ( use_drag_dir_ )
				{
					// Invalidating the position stops UpdateDragDir from comparing against a stale
					// point at the start of the next drag.
					last_position_ = invalid_position_;
				}
			}

			// 初期化
			public override void Initialize()
			{
				base.Initialize();

				// The drag_obj_ properties dereference this reference, so they cannot be used
				// before Initialize.
				drag_obj_ = GetComponent<UIDragObject>();
				
				last_position_ = invalid_position_;
				drag_dir_	   = Vector3.zero;
			}


			private void Update()
			{
				// ドラッグ方向取得
				UpdateDragDir();
				// ドラッグ移動範囲制限
				UpdateMovementLimit();
			}

			
			// ドラッグ方向更新
			private void UpdateDragDir()
			{
				if ( use_drag_dir_ && press && last_position_ != invalid_position_ )
				{
					Vector3 current_position = camera_.ScreenToWorldPoint( Input.mousePosition );

					float current_dif_x = ( current_position.x - last_position_.x );
					float current_dif_y = ( current_position.y - last_position_.y );
					float current_dif_z = ( current_position.z - last_position_.z );

					// Example: last x 1.0 and current x 0.9 give a difference of -0.1, which is
					// below -0.0001, so x becomes -1. A difference within ±permissible_range_
					// gives 0.
					drag_dir_.x = current_dif_x > permissible_range_ ? ( 1 ) : ( current_dif_x < -permissible_range_ ? ( -1 ) : ( 0 ) );
					drag_dir_.y = current_dif_y > permissible_range_ ? ( 1 ) : ( current_dif_y < -permissible_range_ ? ( -1 ) : ( 0 ) );
					drag_dir_.z = current_dif_z > permissible_range_ ? ( 1 ) : ( current_dif_z < -permissible_range_ ? ( -1 ) : ( 0 ) );

					// Direction is measured from the previous frame, not from the Press position.
					last_position_ = current_position;
				}
			}


			// ドラッグ移動範囲制限
			private void UpdateMovementLimit()
			{
				if ( use_drag_limit_ && press )
				{
					// Without a drag target there is nothing to clamp.
					if ( drag_target == null ) return;

					Vector3 after_position = drag_target.localPosition;
					// Each axis is clamped independently. With x limits -100 and 100, x 130
					// becomes 100 and x -150 becomes -100.
					if ( after_position.x < drag_min_limit_position_.x )		{ after_position.x = drag_min_limit_position_.x; }
					else if ( after_position.x > drag_max_limit_position_.x )	{ after_position.x = drag_max_limit_position_.x; }
					if ( after_position.y < drag_min_limit_position_.y )		{ after_position.y = drag_min_limit_position_.y; }
					else if ( after_position.y > drag_max_limit_position_.y )	{ after_position.y = drag_max_limit_position_.y; }
					if ( after_position.z < drag_min_limit_position_.z )		{ after_position.z = drag_min_limit_position_.z; }
					else if ( after_position.z > drag_max_limit_position_.z )	{ after_position.z = drag_max_limit_position_.z; }

					// This runs every frame while pressed, so the target is pulled back into the
					// box right after UIDragObject moves it.
					drag_target.localPosition = after_position;
				}
			}




			// 破棄
			public override void OnDestroy()
			{
				base.OnDestroy();

				camera_		= null;
				drag_obj_	= null;
			}
		}
	} // Story
} // Academy
