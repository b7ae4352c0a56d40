/*
 * Shows a confirmation popup with a character who slides in and out, up to three answer buttons
 * and an optional amethyst cost panel. SetData lays out the buttons, sets the back key and close
 * area, puts a black backdrop behind the popup and starts the entry animation. SetDataPopup fills
 * the cost panel first and then calls SetData. is_anime stays true while the animation plays.
 * PushButton ignores presses while an animation plays; otherwise it plays the exit animation,
 * removes the backdrop and calls the callback for the pressed button. The texture loaders swap the
 * character image and name plate and set the animation's start point to the new image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
	namespace ArcanaBattle
	{
		[AddComponentMenu("ArcanaBattle/SelectCharaPop")]
		public class SelectCharaPopup : BattleObjectBase
		{
			[SerializeField]
			private UILabel text_;
			[SerializeField]
			private UIGrid button_grid_;

			[SerializeField]
			private Academy.UI.ButtonTemplate ok_button_;
			[SerializeField]
			private Academy.UI.ButtonTemplate yes_button_;
			[SerializeField]
			private Academy.UI.ButtonTemplate cancel_button_;
			[SerializeField]
			private Academy.UI.ButtonTemplate close_button_;
			[SerializeField]
			private Academy.UI.ButtonTemplate close_area_;
			[SerializeField]
			private AndroidBackKey android_back_key_;
			[SerializeField]
			private GameObject button_base;

			[System.Serializable]
			private class PopupParam{
				public GameObject popup_obj_;
				public Academy.Common.SpriteNumber total_amethyst_num_;
				public Academy.Common.SpriteNumber cost_amethyst_num_;
			}

			[SerializeField]
			private PopupParam popup_param_ = new PopupParam();

			[SerializeField]
			private Academy.Common.MoveCurveAnimation chara_move_;
			[SerializeField]
			private UISprite jackman_name_;
			[SerializeField]
			private Academy.Common.SetBinderTexture jack_binder_;

			IEnumerator loading_ = null;

			public bool is_anime = false;

			private UISprite button_base_uisptite;
			private UIPanel uipanel;
			public BattleObjectBase.PushDelegate call_ok_method { set; get; }
			public BattleObjectBase.PushDelegate call_yes_method { set; get; }
			public BattleObjectBase.PushDelegate call_cancel_method { set; get; }

			#region override

			public override void Preparation(ArcanaBattleController in_controller)
			{
				base.Preparation(in_controller);

				is_anime = false;

				// These entries hold the callback values as they are at this call; later
				// assignments in SetData change the properties but not these entries.
				delegates_.Add(this.call_ok_method);
				delegates_.Add(this.call_cancel_method);
				delegates_.Add(this.call_yes_method);

				if(button_base){
					button_base_uisptite = button_base.transform.GetComponent<UISprite>();
				}
				uipanel = this.transform.GetComponent<UIPanel>();
			}

			public void SetDataPopup(string text, bool use_button, BattleObjectBase.PushDelegate yes_method, BattleObjectBase.PushDelegate cancel_method, BattleObjectBase.PushDelegate ok_method,
				bool use_yes = true, bool use_cansel = true, bool use_ok = true, bool popup = false, int Amethyst = 0)
			{
				if (popup)
				{
					// Shows the cost and the user's current amethyst total, hides the button base
					// sprite and refreshes the panel.
					this.popup_param_.cost_amethyst_num_.SetNum(Amethyst);
					this.popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);
					this.popup_param_.popup_obj_.SetActive(true);
					if(button_base_uisptite){
						button_base_uisptite.enabled = false;
					}
					if(uipanel){
						uipanel.Refresh();
					}
				}
				
				this.SetData(text, use_button, yes_method, cancel_method, ok_method, use_yes, use_cansel, use_ok, popup);
			}

			public void SetData(string text, bool use_button, BattleObjectBase.PushDelegate yes_method, BattleObjectBase.PushDelegate cancel_method, BattleObjectBase.PushDelegate ok_method,
			bool use_yes = true, bool use_cansel = true, bool use_ok = true, bool popup = false)
			{
				this.is_anime = true;
				this.chara_move_.StartAnimation(1, () => this.is_anime = false);

				if (!popup)
				{
					this.popup_param_.popup_obj_.SetActive(false);	
					if(button_base_uisptite){
						button_base_uisptite.enabled = true;
					}
					if(uipanel){
						uipanel.Refresh();
					}
				}

				// && binds tighter than ?:, so a button is shown only when its callback is
				// non-null, use_button is true and its own use flag is true.
				bool ok_flag = ok_method != null && use_button ? use_ok : false;
				bool yes_flag = yes_method != null && use_button ? use_yes : false;
				bool cancel_flag = cancel_method != null && use_button ? use_cansel : false;

				call_ok_method = ok_method;
				call_yes_method = yes_method;
				call_cancel_method = cancel_method;

				ok_button_.gameObject.SetActive(ok_flag);
				ok_button_.SetDelegate(this.PushButton);
				// return_flag is what PushButton receives: 0 for cancel, 1 for ok, 2 for yes; the
				// close button and close area reuse 1 or 2, so they act as ok or yes.
				ok_button_.return_flag = 1;
				yes_button_.gameObject.SetActive(yes_flag);
				yes_button_.SetDelegate(this.PushButton);
				yes_button_.return_flag = 2;
				cancel_button_.gameObject.SetActive(cancel_flag);
				cancel_button_.SetDelegate(this.PushButton);
				cancel_button_.return_flag = 0;
				close_button_.gameObject.SetActive(!use_button);
				close_button_.SetDelegate(this.PushButton);
				close_button_.return_flag = 1;
				
				/// アンドロイドバックキーが効かない
				if (!use_button)
				{
					// With no buttons, a tap on the close area acts as ok.
					close_area_.gameObject.SetActive(true);
					close_area_.SetDelegate(this.PushButton);
					close_area_.return_flag = 1;
				}
				else if (!use_cansel && use_yes != false)
				{
					// These branches check the raw use flags, not whether a callback exists: with
					// cancel unused, the close area answers yes here (ok in the next branch), and
					// the back key clicks the cancel button object here (the ok button in the next
					// branch).
					close_area_.gameObject.SetActive(true);
					close_area_.SetDelegate(this.PushButton);
					close_area_.return_flag = 2;
					android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
				}
				else if (!use_cansel && use_ok != false)
				{
					close_area_.gameObject.SetActive(true);
					close_area_.SetDelegate(this.PushButton);
					close_area_.return_flag = 1;
					android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");
				}
				else
				{
					// With cancel in use, the back key clicks cancel and the close area is hidden.
					android_back_key_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
					close_area_.gameObject.SetActive(false);
				}

				//ボタンの並び順を変える
				if (!cancel_flag)
				{
					// Hidden cancel and yes buttons are taken out of button_grid_, and shown ones
					// are put back under it; the ok button's parent never changes.
					cancel_button_.transform.parent = transform;
				}
				else
				{
					cancel_button_.transform.parent = button_grid_.transform;
				}

				if (!yes_flag)
				{
					yes_button_.transform.parent = transform;
				}
				else
				{
					yes_button_.transform.parent = button_grid_.transform;
				}
				

				button_grid_.enabled = true;

				//String.Replaceだと、\で\nとして使われている場所も動的な改行は行われるため、\\nという表記で改行を行う。
				this.text_.text = text.Replace("\\n", "\n");

				// The black backdrop gets one less than the first panel's depth and sorting order,
				// so it sits behind the popup.
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, this.ui_panels_[0].depth - 1, 0.7f, this.ui_panels_[0].sortingOrder - 1);
			}

			private void PushButton(int flag)
			{
				if (this.is_anime)
					return;

				// Clearing the back key target and setting is_anime first stops a second press or
				// the back key from starting another exit; is_anime is not cleared afterwards, so
				// presses are ignored until SetData runs again.
				android_back_key_.SetSendMessageObject(null, "OnClick");
				this.is_anime = true;

				this.chara_move_.StartAnimation(0, () =>
				{
					// After the exit animation, the backdrop is removed and only the callback
					// matching flag is called; a null callback is skipped.
					GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);

					//キャンセルボタン
					if (flag == 0 && this.call_cancel_method != null)
					{
						this.call_cancel_method();
					}
					//OKボタン
					else if (flag == 1 && this.call_ok_method != null)
					{
						this.call_ok_method();
					}
					//YESボタン
					if (flag == 2 && this.call_yes_method != null)
					{
						this.call_yes_method();
					}
				});
			}
			/// <summary>
			/// Loads the character image for arcana id 22 and changes the name plate's sprite,
			/// position and size.
			/// </summary>
			public void setMeltyTexture(){
				StartCoroutine(loadTexture(22));
				jackman_name_.spriteName = "story_melty_name";
				jackman_name_.cachedTransform.localPosition = new Vector3(-145,125,0);
				jackman_name_.SetDimensions(170,50);
			}

			IEnumerator loadTexture(int arcana_id){
				// Stops a texture load still running from an earlier call before this one starts.
				if(this.loading_ != null){
					StopCoroutine(this.loading_);
					this.loading_ = null;
				}

				string name = GameSystem.arcana_manager.GetArcanaUpSpriteName(arcana_id);
				// Waits for the binder to load the file on the scene controller; if the file is
				// then missing from load_files, the error is logged and the coroutine ends.
				yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, name));
				if(!GameSystem.binder.load_files.ContainsKey(name)){
					Debug.LogError(string.Format("Failed to load file({0})", name));
					yield break;
				}

				// The callback sizes and places the image, then sets the animation's point 0 to
				// the image's position and point 1 to (-760, 0, 0).
				this.loading_ = jack_binder_.LoadTexture(name,(p) =>{
					p.Apply();
					p.ui_tex.SetDimensions(1024,1024);
					p.transform.localScale = new Vector3(1.2f,1.2f,1.2f);
					p.transform.localPosition = new Vector3(875,175,0);
					Academy.Common.MoveCurveAnimation chara_move = this.chara_move_;
					if(chara_move != null)
					{
					chara_move.SetPoint(0,p.transform.localPosition);
					chara_move.SetPoint(1,new Vector3(-760,0,0));
					}
				});
				yield return StartCoroutine(this.loading_);
				this.loading_ = null;
			}

			public void setViscontiTexture(){
				StartCoroutine(this.loadVisconti());
				jackman_name_.spriteName = "name_visconti";
				jackman_name_.cachedTransform.localPosition = new Vector3(-90,125,0);
				jackman_name_.MakePixelPerfect();
				jackman_name_.SetDimensions(350,52);
			}
			/// <summary>
			/// Follows the same steps as loadTexture for a fixed file, with pixel-perfect sizing at
			/// 0.88 scale.
			/// </summary>
			IEnumerator loadVisconti(){
				if(this.loading_ != null){
					StopCoroutine(this.loading_);
					this.loading_ = null;
				}

				string name = "classroom_visconti.png";
				yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, name));
				if(!GameSystem.binder.load_files.ContainsKey(name)){
					Debug.LogError(string.Format("Failed to load file({0})", name));
					yield break;
				}

				this.loading_ = jack_binder_.LoadTexture(name,(p) =>{
					p.Apply();
					p.ui_tex.MakePixelPerfect();
					p.transform.localScale = new Vector3(0.88f,0.88f,1);
					p.transform.localPosition = new Vector3(940,16,0);
					Academy.Common.MoveCurveAnimation chara_move = this.chara_move_;
					if(chara_move != null)
					{
					chara_move.SetPoint(0,p.transform.localPosition);
					chara_move.SetPoint(1,new Vector3(-760,0,0));
					}
				});
				yield return StartCoroutine(this.loading_);
				this.loading_ = null;
			}

			protected override void OnDestroy()
			{
				base.OnDestroy();
				this.text_ = null;
				this.button_grid_ = null;
				this.ok_button_ = null;
				this.yes_button_ = null;
				this.cancel_button_ = null;
				this.close_button_ = null;
				this.close_area_ = null;
				this.android_back_key_ = null;

				this.is_anime = false;
			}
			#endregion
		}
	}
}
