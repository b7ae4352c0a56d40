/*
 * Moves the room avatar and the room background each frame, combining the slide of the room menu
 * with the gyro offset from BackGyro. Initialize must run first: it stores the manager and the
 * starting positions that every later move is measured from.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.MyRoom
{
	public class MyRoomAvaterView : MonoBehaviour
	{
		#region serialize
		//! アバターのFBXを保持するオブジェクト
		[SerializeField]
		GameObject avater_object_;
		//! アバター着せ替えに使うアバターの基
		[SerializeField]
		CharacterCoordinator avatar_;
		//! ロード中のアイコン
		[SerializeField]
		GameObject load_icon_;
		//! テクスチャ初期値
		[SerializeField]
		UITexture base_avater_tex_;
		#endregion

		#region member
		//! アバター移動の初期値
		Vector3 default_avater_pos_ = Vector3.zero;
		//! 背景移動の初期値
		Vector3 default_back_pos_ = Vector3.zero;

		MyRoomManager manager_;

		public CharacterCoordinator avatar { get { return avatar_; } }
		public GameObject load_icon { get { return load_icon_; } }
		public UITexture avater_tex { get { return base_avater_tex_; } }
		#endregion

		#region mono
		//! 初期化
		public void Initialize(MyRoomManager manager)
		{
			manager_ = manager;
			default_avater_pos_ = avater_object_.transform.localPosition;
			// Registers the avatar transform with BackGyro as index 1; the background uses index
			// 0.
			manager_.scene_controller_.back_gyro.SpriteSet(1, avater_object_.transform);
			default_back_pos_ = manager_.scene_controller_.back_trans.localPosition;
			load_icon_.SetActive(false);
		}

		//! アバター移動
		private void AvaterMove()
		{
			float mask_per = 0;
			float avater_gyro = manager_.scene_controller_.back_gyro.GyroMoveNum(1);
			// Turns the menu's x position into a fraction of 640. Example: a menu at x 320 gives
			// 0.5, which shifts the avatar by 140 and the background by 30, each plus its own gyro
			// offset.
			mask_per = manager_.myroom_menu_.transform.localPosition.x / 640;
			Vector3 pos = new Vector3(default_avater_pos_.x + 280 * mask_per + avater_gyro, default_avater_pos_.y, 0);
			avater_object_.transform.localPosition = pos;

			// The background x passes through GetToX before use, and y and z are always set to 0.
			manager_.scene_controller_.back_trans.localPosition = new Vector3(manager_.scene_controller_.back_gyro.GetToX(0, default_back_pos_.x + mask_per * 60 + manager_.scene_controller_.back_gyro.GyroMoveNum(0)), 0, 0);

		}

		new void Update()
		{
			AvaterMove();
		}

		private void OnDestroy()
		{
			avater_object_ = null;
			if (null != avatar_)
			{
				// The avatar is disposed before its component is destroyed.
				avatar_.Dispose();
				Destroy(avatar_);
				avatar_ = null;
			}
			load_icon_ = null;
			base_avater_tex_ = null;
			manager_ = null;
		}
		#endregion
	}
}
