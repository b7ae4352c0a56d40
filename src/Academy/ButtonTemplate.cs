/*
 * Base class for a sprite button that adds itself to GameSystem.button_controller on Awake and
 * removes itself on destroy. Its int flag works as a layer bit. Only a flag of exactly 1 enables
 * the collider and lets press, release and click run, and even then nothing runs while the fade
 * controller reports a fade. OnPress switches between the press and release delegates. OnClick
 * calls the virtual Click and can play a sound picked by sound_id_. The flag delegate is stored
 * separately and fired by CallDelegate with return_flag.
 */
using UnityEngine;
using Academy;
using Academy.Sound;

namespace Academy
{
    namespace UI
    {
        public class ButtonTemplate : SpriteBase
        {
			public delegate void DelegateFlag(int flag);
			public delegate void PushDelegate();

			protected string defolt_sprite_name_;  // 常態のスプライト名(プッシュ無し or ボタン変更で使う)
            [SerializeField]
            protected SoundNameList.SoundList sound_id_;
			[SerializeField]
			bool on_click_sound_ = false;

			Collider collider_;
			DelegateFlag call_flag_;
            PushDelegate call_press_;   // タッチ・プッシュ時
            PushDelegate call_release_; // タッチ解除・プッシュを離した時
            
            bool press_;

			[SerializeField]
			UIButtonScale click_scale_ = null;
			[SerializeField]
			float scale_size_ = 0.9f;
			[SerializeField]
			bool on_scale_ = false;
			int flag_;

			protected Common.GameData.ButtonTag tag_;

			//---
			public int flag { get{ return flag_; } set{ flag_ = value; } }
			public int return_flag{ get; set; }
			public Collider collider { get { return collider_; } set { collider_ = value; } }
			public bool press { get { return press_; } }

			//---
			public virtual void Initialize() { }	//初期化
			/// <summary>
			/// Enabling always puts the button back at layer 1, even if the buttons around it have
			/// been shifted deeper.
			/// </summary>
			public virtual void OnEnable(){ ResetLayer(); }

			//---
			public virtual void OnDestroy()
			{
				// ボタンマネージャーから削除
				GameSystem.button_controller.RemoveButtonList(this);

				//	参照をクリア
				DelegateClear();
				collider_ = null;
				call_flag_ = null;
				call_press_ = null;
				call_release_ = null;
				defolt_sprite_name_ = null;
				ui_sprite_ = null;	//参照クリア
			}

            public virtual void Press() { if(call_press_ != null) { call_press_(); } }
            public virtual void Release() { if(call_release_ != null) { call_release_(); } }
            public virtual void Click() { }
            public void OnPress()
            {
                // press_ flips before the active check, so a call whose delegate is skipped still
                // changes which delegate the next call runs.
                press_ = !press_;
				// フラグがOFF
				if(IsActiveButton() == false) {
					return;
				}

                if(press_) { Press(); }
                else { Release(); }
            }

            protected void OnClick()
            {
				// フラグがOFF
				if(IsActiveButton() == false) {
					return;
				}

				Click();

				if (on_click_sound_)
				{
					// @@SE
					switch (sound_id_)
					{
						case SoundNameList.SoundList.Se_00:
							CRI.AtomAudioPlayer.Play("se_i_v1", "common_cansel");
							break;
						case SoundNameList.SoundList.Se_01:
							CRI.AtomAudioPlayer.Play("se_i_v1", "common_select");
							break;
						case SoundNameList.SoundList.Se_02:
							CRI.AtomAudioPlayer.Play("se_i_v1", "adv_ward");
							break;
						case SoundNameList.SoundList.Se_106:
							CRI.AtomAudioPlayer.Play(CRI.AtomAudioPlayer.GetSheetName("adv_ward"), "adv_ward");
							break;
					}
				}
			}

			//デリゲート登録用：flag用
			public void SetDelegate(DelegateFlag method) { call_flag_ = method; }

            public void SetPressDelegate(PushDelegate press_method)
            {
                call_press_ = press_method;
            }

            public void SetReleaseDelegate(PushDelegate release_method)
            {
                call_release_ = release_method;
            }

			//デリゲート取得用：flag用
			public DelegateFlag GetDelegate() { return call_flag_; }
			//デリゲート呼び出し用：flag用
			public void CallDelegate() { if(call_flag_ == null) { return; } call_flag_(return_flag); }
			//--デリゲートクリア
			public void DelegateClear()
			{
				call_flag_ = null;
                call_press_ = null;
                call_release_ = null;
			}

			public void ColliderActive()
			{
				if (collider == null)
				{
					return;
				}

				// Only layer 1 enables the collider. For example, 2 after one NextLayer or 0 after
				// OutLayer both disable it.
				if (flag == 1)
				{
					collider.enabled = true;
				}
				else
				{
					collider.enabled = false;
				}
			}

			//---
			public void ResetLayer()
			{
				flag = 1;
				ColliderActive();
			}
			//---
			public void NextLayer()
			{
				flag = flag << 1;
				ColliderActive();
			}
			//---
			public void BackLayer()
			{
				flag = flag >> 1;
				ColliderActive();
			}
			//---
			public void OutLayer()
			{
				flag = 0;
				ColliderActive();
			}

			public bool on_click_sound
			{
				get { return on_click_sound_; }
				set { on_click_sound_ = value; }
			}

			public void ActiveClickScale(bool active)
			{
				on_scale_ = active;
				// The UIButtonScale is created once, with pressed scale scale_size_ (0.9 by
				// default). Later calls only toggle it, so later changes to scale_size_ do not
				// reach it.
				if(click_scale_ == null)
				{
					click_scale_ = this.gameObject.AddComponent<UIButtonScale>();
					click_scale_.hover = new Vector3(1.0f, 1.0f, 1.0f);
					click_scale_.pressed = new Vector3(scale_size_, scale_size_, scale_size_);
					click_scale_.duration = 0.1f;
				}
				click_scale_.enabled = active;
			}
			bool IsActiveButton()
			{
				// Reads the field directly and also blocks input during any fade.
				if(flag_ != 1 || GameSystem.fade_controller.IsFade() == true) {
					return false;
				}
				return true;
			}

			/// <summary>
			/// Registers first and gets the collider before Initialize, so overrides can use
			/// collider.
			/// </summary>
			void Awake()
			{
				//---マネージャーに登録
				GameSystem.button_controller.AddButtonList(this);

				// 情報の取得
				collider_ = transform.GetComponent<Collider>();
				ActiveClickScale(on_scale_);
				//
				Initialize();
			}
        }
    }
}
