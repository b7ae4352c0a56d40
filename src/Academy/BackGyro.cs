/*
 * Shifts background transforms sideways as the device tilts. Each frame the gravity x from the
 * gyroscope is smoothed by a low-pass filter, mapped through the animation curve, scaled by each
 * entry's width_ and signed by the tilt direction. The result is then clamped by limit_x_ and
 * applied around the entry's starting local position. Awake turns the gyroscope on, OnDestroy
 * turns it off, and other components read each entry's move and width through the public
 * accessors.
 */
using UnityEngine;
using Academy;

namespace Academy
{
namespace Common
{
	//クリーチャーのgyro計算用データ
	[System.Serializable]
	public class GyroData
	{
		public Transform	back_sprite_trans_;			//背景Transform
		public float		width_;						//gyro最大幅
		public float		move_x_;					//今の移動量
		public float		limit_x_;					//移動制限量
		public Vector3		defult_position_ = Vector3.zero;	//初期突き位置移動用

	}

	public class BackGyro : MonoBehaviour {
		[SerializeField]
		private GyroData[]			gyro_data_;
		[SerializeField]   
		private AnimationCurve		animation_;				//振幅計算グラフ

		private float				gyro_x_;				//現在の角度
		private float				lowpass_filter_;		//ローパスフィルタ係数
		//移動度計算用定数
		private float accele_update_interval_ = (float)1.0 / (float)60;        // サンプリング周期
		private float lowpass_width_seconds_ = (float)0.5;                     // 応答時間．この値を大きくするとより緩やかに応答する

		//ローパス値
		private Vector3				lowpass_value_ = Vector3.zero;			//ローパス分

		// Use this for initialization
		void Awake()
		{
			Input.gyro.enabled = true;
			Input.gyro.updateInterval = 1.0f / Application.targetFrameRate;
			for(int i = 0; i < gyro_data_.Length;i++)
			{
				if(gyro_data_[i].back_sprite_trans_ != null){
					gyro_data_[i].defult_position_ = gyro_data_[i].back_sprite_trans_.localPosition;
				}
				// Stored as a positive bound so that GetToX can clamp symmetrically to plus or
				// minus limit_x_.
				gyro_data_[i].limit_x_ = Mathf.Abs(gyro_data_[i].limit_x_);
			}
		}

		void OnDestroy(){
			Input.gyro.enabled = false;
		}
		
		// Update is called once per frame
		void Update()
		{
			//ローパスフィルタ
			lowpass_filter_ = accele_update_interval_ / lowpass_width_seconds_;// ローパスフィルタ係数計算
			// The factor is (1/60)/0.5 = 1/30, so each frame closes about 3.3% of the gap to the
			// new gravity reading.
			lowpass_value_.x = Mathf.Lerp(lowpass_value_.x, Input.gyro.gravity.x, lowpass_filter_);// ローパスフィルタ
			gyro_x_ = lowpass_value_.x;

			//計算
			foreach(var gyro_data in gyro_data_)
			{
				if(gyro_data.back_sprite_trans_ != null) {
					// The curve is sampled at twice the absolute filtered tilt, so a tilt of 0.25
					// samples it at 0.5.
					float curve = animation_.Evaluate(Mathf.Abs(gyro_x_*2.0f));
					float move_x = curve * gyro_data.width_ * Mathf.Sign(gyro_x_);
					gyro_data.move_x_ = move_x;
					// The clamp applies to the final local x, starting position included, not only
					// to the move.
					gyro_data.back_sprite_trans_.localPosition = 
					new Vector3(
						GetToX(gyro_data, gyro_data.defult_position_.x + move_x),
						gyro_data.defult_position_.y,
						gyro_data.defult_position_.z);
				}
			}
		}

		public void	SpriteSet(int num,Transform sprite_trans)
		{
			if(gyro_data_.Length <= num)
			{
				return;
			}
			gyro_data_[num].back_sprite_trans_ 	= sprite_trans;
			gyro_data_[num].defult_position_ 	= sprite_trans.localPosition;
		}

		public float	GyroMoveNum(int num)
		{
			if(gyro_data_.Length <= num){
				return 0.0f;
			}
			return gyro_data_[num].move_x_;
		}

		public float	GetToX(int num,float x)
		{
			if(this.CheckNan(x)){
				return 0.0f;
			}
			if(gyro_data_.Length <= num){
				return x;
			}
			return GetToX(gyro_data_[num],x);
		}

		public float	GetToX(GyroData data,float x)
		{
			if(this.CheckNan(x)){
				return 0.0f;
			}
			if(data.limit_x_ == 0.0f){
				return x;
			}
			if(0 > x){
				return Mathf.Max(x,-data.limit_x_);
			}else{
				return Mathf.Min(x,data.limit_x_);
			}
		}

		// Gyroデータの取得
		public GyroData GetGyroData(int in_index)
		{
			if(gyro_data_ != null && gyro_data_.Length > in_index)
			{
				return gyro_data_[in_index];
			}
			return null;
		}

		//ジャイロデータがNanの場合があるのでその対策
		private bool	CheckNan(float x)
		{
			if(float.IsNaN(x)){
				return true;
			}
			// Values within 0.001 of zero also count as invalid, so GetToX returns 0 for them just
			// as it does for NaN.
			if(Mathf.Abs(x) <= 0.001f){
				return true;
			}
			return false;
		}
	}
} // namespace Common
} // namespace Academy
