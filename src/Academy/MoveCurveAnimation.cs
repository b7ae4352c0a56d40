/*
 * Moves an object from its current local position toward a stored point. An AnimationCurve's value
 * gives the fraction of the way travelled. StartAnimation picks the target, limits it to one axis
 * by move type, can adjust it for aspect ratio, resets the timers and enables the component;
 * Update then advances the move each frame. A one-shot move snaps to the target at the curve's
 * last key time, disables itself and fires its callback. A looping move keeps going until
 * StopLoopAnimation places the object at a given stop position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
    namespace Common
    {
        /// <summary>
        /// 移動カーブアニメーション
        /// </summary>
        public class MoveCurveAnimation : MonoBehaviour
        {
            /// <summary>
            /// 移動タイプ
            /// </summary>
            public enum MoveType : int
            {
                kNone = 0,      // 何もしない
                /// <summary>
                /// Vertical keeps the start x and takes y and z from the target. Horizontal keeps
                /// the start y and takes x and z from the target.
                /// </summary>
                kVertical,      // 垂直
                kHorizontal,    // 水平   
            }

            /// <summary>
            /// Point-list indexes of an appear/leave pair: the object comes in at point 0 and goes at point 1.
            /// </summary>
            public enum MoveProcessType : int
            {
                Appear = 0,
                End,
            }

            /// <summary>
            /// Point-list indexes of a panel that slides back and forth between two points.
            /// </summary>
            public enum DIRECTION : int
            {
                FORWARD = 0,
                BACKWARD,
            }

            #region メンバ変数
            [SerializeField]
            private AnimationCurve              animation_;         // アニメーションカーブ
            [SerializeField]
            private MoveCurveAnimation.MoveType move_type_;         // 移動タイプ
            [SerializeField]
            private bool                        is_auto_;           // オート再生フラグ
            [SerializeField]
            private bool                        is_loop_;           // ループ再生フラグ
            [SerializeField]
            private bool                        use_adjust_aspect_;    // アスペクト比対応を使用するか
            [SerializeField]
            private List<Vector3>               point_list_ = new List<Vector3>();
            /// <summary>
            /// Multiplies frame time, so at 2 a curve that ends at 1 s finishes in 0.5 s.
            /// </summary>
            [SerializeField]
            private float                       speed_ = 1.0f;         // 速度
            private Vector3                     from_position_ = Vector3.zero;
            private Vector3                     to_position_ = Vector3.zero; 
            private float                       timer_;             // 時間
            /// <summary>
            /// Time of the curve's last key, where a one-shot move ends.
            /// </summary>
            private float                       end_time_;          // 終了時間
            /// <summary>
            /// Curve output, used as the travelled fraction for x and y. current_timer returns this
            /// value, not elapsed time.
            /// </summary>
            private float                       bunshi_;            // 分子	
            private Action                      animation_end_;     // アニメーション終了コールバック
            #endregion

            #region プロパティ
            /// <summary>
            /// 現在タイマー
            /// </summary>
            public float current_timer { get { return bunshi_; } }

            /// <summary>
            /// 移動タイプ
            /// </summary>
            public MoveCurveAnimation.MoveType move_type { set { move_type_ = value; } }
            #endregion

            #region パブリック関数
            /// <summary>
            /// カーブアニメーション開始
            /// </summary>
            /// <param name="in_index">ポイントリストのインデックス</param>
            /// <param name="in_end">終了コールバック</param>
            public void StartAnimation( int in_index, Action in_end = null )
            {
                // An index past the end of point_list_ starts nothing.
                if ( point_list_.Count <= 0 || point_list_.Count <= in_index) return;

                from_position_ = this.transform.localPosition;
                // Reading the last key requires the curve to have at least one key.
                end_time_ = this.animation_[this.animation_.length - 1].time;

                Vector3 target = point_list_[in_index];

                if (use_adjust_aspect_)
                {
                    AdjustPositionByAspectRatio apbar = GetComponent<AdjustPositionByAspectRatio>();

                    if (apbar != null && apbar.enabled)
                    {
                        // The target goes through the aspect-ratio component only when it is
                        // present and enabled.
                        target = apbar.GetAdjustPosition(target);
                    }
                }

                switch (move_type_)
                {
                    case MoveType.kNone:
                        to_position_ = target;
                        break;
                    case MoveType.kVertical:
                        to_position_ = new Vector3(from_position_.x, target.y, target.z);
                        break;
                    case MoveType.kHorizontal:
                        to_position_ = new Vector3(target.x, from_position_.y, target.z);
                        break;
                }

                this.timer_ = 0.0f;
                this.bunshi_ = 0.0f;

                // A loop never finishes, so the end callback is stored only for one-shot moves.
                if ( this.is_loop_ == false )
                {
                    this.animation_end_ = null;
                    this.animation_end_ = in_end;
                }

                // Enabling the component is what lets Update drive the move.
                this.enabled = true;
            }

            /// <summary>
            /// カーブアニメーション開始（向き指定）
            /// </summary>
            public void StartAnimation( DIRECTION in_direction, Action in_end = null )
            {
                StartAnimation( (int)in_direction, in_end );
            }

            /// <summary>
            /// 指定地点までループ再生後に停止
            /// </summary>
            /// <param name="in_stop_position">指定の地点</param>
            public void StopLoopAnimation( Vector3 in_stop_position )
            {
                // Does nothing for one-shot components, which stop by reaching the end time.
                if ( this.is_loop_ == false ) return;

                if (use_adjust_aspect_)
                {
                    AdjustPositionByAspectRatio apbar = GetComponent<AdjustPositionByAspectRatio>();

                    if (apbar != null && apbar.enabled)
                    {
                        in_stop_position = apbar.GetAdjustPosition(in_stop_position);
                    }
                }

                this.SetPosition( in_stop_position );
                this.timer_ = 0.0f;
                this.bunshi_ = 0.0f;
                // Clearing the callback and disabling leaves no pending move.
                this.animation_end_ = null;
                this.enabled = false;
            }

            /// <summary>
            /// 指定地点を設定
            /// </summary>
            /// <param name="in_index">インデックス</param>
            /// <param name="in_position">指定地点</param>
            public void SetPoint( int in_index, Vector3 in_position )
            {
                // The index must already exist in point_list_, because List indexing throws
                // otherwise; this cannot add points.
                this.point_list_[in_index] = in_position;
            }
            #endregion

            #region プライベート関数
            /// <summary>
			/// 指定地点にカード座標補正を行いつつ設定する
			/// </summary>
			/// <param name="pos">指定地点</param>
            private void SetPosition( Vector3 pos )
            {
                this.transform.localPosition = pos;

				if (use_adjust_aspect_)
				{
					AdjustPositionByAspectRatio apbar = GetComponent<AdjustPositionByAspectRatio>();

					if (apbar != null && apbar.enabled)
					{
						// 本来カードの初期位置を基準地点にしているので、
						// カード座標補正の基準点をずらす
						apbar.SetupBasePosition();
					}
				}
            }

            /// <summary>
            /// アニメーションを更新
            /// </summary>
            private void UpdateAnimation()
            {
                timer_ += UnityEngine.Time.smoothDeltaTime * this.speed_;
                // Only x and y are interpolated: new Vector3(bunshi_, bunshi_) has z 0, so z stays
                // at the start value. From (0,0,5) to (100,50,9) at bunshi_ 0.5 gives (50,25,5).
                bunshi_ = animation_.Evaluate( timer_ );

                if( end_time_ <= timer_ )
                {
                    this.timer_ = 0.0f;
                    // Forcing 1 puts the object exactly on the target's x and y, whatever the
                    // curve's last value is.
                    this.bunshi_ = 1.0f;
                    SetPosition(from_position_ + Vector3.Scale( to_position_ - from_position_, new Vector3( bunshi_, bunshi_ ) ) );

                    // Disabling clears the callback, so it is kept first; it runs after disabling,
                    // so it may start another animation.
                    Action animation_end = this.animation_end_;
                    this.enabled = false;

                    if ( animation_end != null ) animation_end();
                }
                else
                {
                    SetPosition(from_position_ + Vector3.Scale( to_position_ - from_position_, new Vector3( bunshi_, bunshi_ ) ) );
                }
            }

            /// <summary>
            /// ループアニメーションを更新
            /// </summary>
            private void UpdateLoopAnimation()
            {
                timer_ += UnityEngine.Time.smoothDeltaTime * this.speed_;
                // timer_ is never reset here, so any repetition comes from how the curve wraps
                // when evaluated past its last key.
                bunshi_ = animation_.Evaluate( this.timer_ );

                SetPosition(from_position_ + Vector3.Scale( to_position_ - from_position_, new Vector3( this.bunshi_, this.bunshi_ ) ) );
            }
            #endregion

            #region MonoBehaviour
            /// <summary>
            /// アウェイク
            /// </summary>
            private void Awake()
            {
                // Starts disabled so Update does nothing until a move begins; auto play then
                // re-enables it through StartAnimation.
                this.enabled = false;

                if ( this.is_auto_ ) this.StartAnimation( 0 );
            }

            /// <summary>
            /// 更新
            /// </summary>
            private void Update()
            {
                if( this.is_loop_ == true )
                {
                    UpdateLoopAnimation();
                }
                else
                {
                    UpdateAnimation();
                }
            }

            /// <summary>
            /// 無効化
            /// </summary>
            private void OnDisable()
            {
                // Any disable drops the callback. UpdateAnimation copies it beforehand, so it
                // still fires at the end of a move.
                this.animation_end_ = null;
            }

            /// <summary>
            /// 破棄
            /// </summary>
            private void OnDestroy()
            {
                this.animation_end_ = null;
            }
            #endregion
        }
    }
}
