/*
 * Drives a meter that runs from 0 to 100. MeterSet fixes the target, and when a curve is assigned
 * it plays a legacy clip that animates move_tween_. Each frame, DisplayMeter uses move_tween_ to
 * blend from the start value toward the target. Without a curve, the value steps toward the target
 * at a growing rate. Every frame, Update calls the OnProc hook and then redraws the fill, the
 * optional percentage label and the optional arrow from the current value.
 */
using UnityEngine;

namespace Academy.UI
{
	public class MeterBase : MonoBehaviour
	{
		public const float MaxValue					= 100.0f;  // メーターの最大値の定数

		[SerializeField] protected float		meter_speed_		= 30.0f;		//メーター・アニメーションの速さ
		[SerializeField] protected UISprite		meter_sprite_;                  // メーターのスプライト　(原則Fillまたはblack)
		[SerializeField] protected UISprite		meter_bg_sprite_;
		[SerializeField] protected Transform		meter_arrow_;                  // メーター円の巻数矢印　(省略可)
		[SerializeField] protected UILabel		percentage_label_;              //　メーター％表示用ラベル　(省略可)
		[SerializeField] protected AnimationCurve	anima_curve_;                   //　アニメーション・カーブ
		protected AnimationClip						anima_clip_;

		protected Animation							animation_			= new Animation();

		[SerializeField] private float				meter_value_;       //メーターのセット値
		[SerializeField] private bool				arrow_rotate_reverse_;  //　メター矢印回転方向が逆になる場合はtrue
	
		private float								before_valie_;          // 1フレーム前のメーターの値
		private float								temp_value_;                // メーター値(変動中)
		private float								course_time_;               //計算するためのフレーム経過時間のベース値
		private float								add_value_;             // メーターの増減値

		public float move_tween_ = 0.0f;

		public bool bigArcana;
		public int bigArcana_value;

		#region プロパティ宣言
		//----------------------------
		//　メーターのスプライトのプロパティ
		public UISprite meter_sprite{
			set{meter_sprite_ = value;	}
			get{return meter_sprite_;}
		}

		//------------------------------------
		//　メーターのセット値のプロパティ(参照のみ)
		public float meter_value{										// メーターのセット値（参照）
			get{ return meter_value_ ; }
		}

		//------------------------------------
		//　メーターの変動値のプロパティ(参照のみ)
		public float current_value{										// メーター変動値（参照)
			get { return temp_value_ ; }
		}
		
		//------------------------------------
		//　メーターの変動の状態を返すプロパティ(参照のみ)
		public bool is_move {
			// True while the shown value has not reached the target.
			get { return !( meter_value_ == temp_value_); }
		}
		#endregion

		/// <summary>
		/// メーターの値セット
		/// </summary>
		/// <param name="in_meter_value">In_meter_value.</param>
		public void MeterSet( float in_meter_value , float in_start_value = -1.0f){
			meter_value_ = Mathf.Clamp( in_meter_value , 0.0f , MaxValue );

			// A start value above -1 first snaps the shown value there and draws it once.
			if (-1.0f < in_start_value) {
				temp_value_ = in_start_value;
				before_valie_ = in_start_value;
				add_value_ = 0.0f;
				DisplayMeter ();
			}

			before_valie_	= temp_value_;								// 現在の値を保持する
			// Example with a curve: shown value 20 and target 80 give add_value_ 60. At
			// move_tween_ 0.5 the meter reads 50, with fill 0.5 and label 50.
			add_value_	= in_meter_value - before_valie_;		// 増減値を求める
			course_time_ = 0.0f;
			if (null != anima_curve_)
			{
				// An Animation component is added when animation_ fails Unity's object check.
				if( ! animation_) animation_ = this.gameObject.AddComponent<Animation>();
				move_tween_ = 0.0f;
				
				anima_clip_ = new AnimationClip();
				anima_clip_.legacy = true;
				// The clip binds anima_curve_ to the field move_tween_ by its name, so renaming
				// that field breaks the animation.
				anima_clip_.SetCurve(string.Empty, typeof(MeterBase), "move_tween_", anima_curve_);
				animation_.AddClip(anima_clip_, "Move");
				animation_.Play( "Move" );
			}
		}

		/// <summary>
		/// 変動待ち中のアニメーションを最新値まで移動させる
		/// </summary>
		public void ToNewest(){
			before_valie_ += add_value_;
			add_value_ = 0;
			// This sets temp_value_ straight to the target, on the same 0..100 scale as
			// everywhere else in this class.
			temp_value_ = meter_value_;
			
			DisplayMeter();
		}
		


		/// <summary>
		/// メーター処理最前列で処理するハンドラ　コンポジット用
		/// </summary>
		protected virtual void OnProc(){
		}

		private void DisplayMeter(){
			if (null != anima_curve_)
			{
				// Past 1.0 the tween counts as finished, and the value sits on the end point.
				if (move_tween_ > 1.0f)
				{
					temp_value_ = before_valie_ + add_value_;
				}
				else
				{
					temp_value_ = before_valie_ + add_value_ * move_tween_;
				}
			} else {

				// course_time_ grows by deltaTime/80 each frame, and the step is meter_speed_
				// times it, so the movement speeds up. At 60 fps with speed 30, the first step is
				// about 0.006 and the tenth about 0.06.
				course_time_	= course_time_ + Time.deltaTime/80.0f;
				temp_value_	= Mathf.MoveTowards( temp_value_, meter_value_, meter_speed_ * course_time_ );
			}
			temp_value_ = Mathf.Clamp( temp_value_ , 0.0f , MaxValue );

			// メーター円のFill値を更新
			meter_sprite_.fillAmount = temp_value_ / MaxValue;

			// メーターのパーセント値ラベルを更新
			if( percentage_label_ != null ){
				if(bigArcana){
					// With bigArcana, the label shows bigArcana_value and the value snaps to the
					// target.
					temp_value_ = meter_value_;
					percentage_label_.text = string.Empty + bigArcana_value;
				}else{
					percentage_label_.text = string.Empty + (int)temp_value_;
				}
			}

			// メーターの巻数矢印の回転を更新	
			if( meter_arrow_ != null){
				// One full turn covers 100. A value of 25 gives -90 degrees, or +90 when
				// arrow_rotate_reverse_ is set.
				float angle = -(temp_value_ * 360f / MaxValue);
				
				if(arrow_rotate_reverse_) {
					angle *= -1;
				}
				meter_arrow_.rotation = new Quaternion(0.0f , 0.0f , 0.0f , 0.0f);
				meter_arrow_.Rotate(0, 0,  angle);
			}
		}


		

		
		/// <summary>
		/// メーター・アニメーション毎フレーム処理
		/// </summary>
		private void Update () {
			OnProc();
			DisplayMeter();
		}


		public void fix() {
			// A tween above 1 with zero start and zero change makes the curve path show 0 from the
			// next frame.
			move_tween_ = 2.0f;
			temp_value_ = 0.0f;
			before_valie_ = 0.0f;
			add_value_ = 0.0f;
		}


		#region [参照解放]
		protected virtual void OnDestroy()
		{
			meter_sprite_ = null;
			meter_arrow_ = null;
			percentage_label_ = null;
			anima_curve_ = null;
			anima_clip_ = null;
			animation_ = null;
		}
		#endregion
	}
}
