/*
 * Opens popups from a SpawnPool and tracks them. Each Set* or ListPopup call pushes a button
 * layer, marks a popup active, spawns the prefab at spawn_obj_[PopupID] under this object, keeps a
 * typed reference and passes the data on. Despawn reverses this: it pops the layer, returns the
 * object to the pool, clears the active flag and that kind's reference, then runs the stored close
 * method once with the code from SetCode. One active flag and one close-method slot are shared by
 * all kinds, so each open overwrites them. Release closes every tracked popup, and DespawnAllPopup
 * despawns every Popup found under this object.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

namespace Academy
{
	namespace Popup
	{
		public class PopupManager : MonoBehaviour
		{
			// Keep these in this order.
			public enum PopupID
			{
				/// <summary>
				/// Each value is the index into spawn_obj_ used by Create, so the serialized list
				/// must hold the prefabs in this order.
				/// </summary>
				Default,
				Jan,
				PpPopup,
				TitlePopup,
				ListPopup,
				Chat,
			}

			/// <summary>
			/// The look a caller asks of a general popup; every kind opens the default popup.
			/// </summary>
			public enum PopupType
			{
				/// <summary>
				/// SetPopup(PopupType) casts the value to int and forwards it.
				/// </summary>
				kDecision,
				kChraracterMakeOneButton,
				kInformationPopup,
			}
	
			[SerializeField]
			private SpawnPool pool_ = null;
			public SpawnPool spawn_pool { get { return pool_; } }

			/// <summary>
			/// Prefabs indexed by PopupID. Both pool lookups and spawns use these entries.
			/// </summary>
			[SerializeField]
			List<Transform> spawn_obj_ = new List<Transform>();

			/// <summary>
			/// Single slot set by SetPopup, SetTitlePopup and ListPopup. It is taken and cleared by
			/// the next Despawn.
			/// </summary>
			private Academy.UI.ButtonTemplate.DelegateFlag close_method_ = null;

			private bool active_popup_ = false;

			/// <summary>
			/// Passed to the close method. It keeps its value across popups until SetCode is called
			/// again.
			/// </summary>
			private int response_code_ = 0;

			private const float width_size_ = 600;
			public float width_size { get { return width_size_; } }

			private CaraPopup cara_popup_ = null;
			private Popup popup_ = null;
			private PpPopup pp_popup_ = null;
			private ListPopup list_popup_ = null;
			private TitlePopup title_popup_ = null;
			private ChatPopup chat_popup_ = null;
			/* ----------------------------------------------------------------------
			 * 
			 * ポップアップメソッド
			 * 
			 * スポーンプール
			 * 
			 * 引数 : int popup_id ポップアップの種類
			 * 引数 : string prefab_name プレハブの名前
			 * 引数 : Vector2 window_size ウィンドウサイズ
			 * 引数 : bool use_ok Okボタンを使用するか
			 * 引数 : bool use_cancel Cancelボタンを使用するか
			 * 引数 : string text 表示するテキスト
			 * 引数 : ButtonTemplate.Flag ok_method Okを押した場合に呼ぶメソッド
			 * 引数 : ButtonTemplate.Flag cancel_method Cancelを押した場合に呼ぶメソッド
			 * 引数 : Object prefab 表示したいプレハブ
			 * 引数 : bool ok_button_text Okボタンの画像をOKにするか
			 * 引数 : int penel_depth 深度
			 * 戻り値 : ポップアップのTransform
			 * ----------------------------------------------------------------------*/
			public Transform SetCaraPopup(string text, Academy.UI.ButtonTemplate.DelegateFlag method, 
				int panel_depth, Camera scene_camera, bool auto_fade)
			{
				// Each open pushes one button layer, and each Despawn pops one.
				GameSystem.button_controller.NextLayer();
				
				active_popup_ = true;
				
				Transform t = Create((int)PopupID.Jan);

				cara_popup_ = t.GetComponent<CaraPopup>();
				// Unlike SetPopup, this call leaves close_method_ as it is.
				cara_popup_.SetData(text, method, panel_depth, scene_camera, auto_fade, "TEACHER_JEAN");
				return t;
			}
			
			public Transform SetPopup(int popup_id, Vector2 window_size, bool use_ok, bool use_cancel,
			                          string text = null, Academy.UI.ButtonTemplate.DelegateFlag ok_method = null,
			                          Academy.UI.ButtonTemplate.DelegateFlag cancel_method = null, Object prefab = null, bool ok_button_text = false,
			                          int panel_depth = 100, Academy.UI.ButtonTemplate.DelegateFlag close_method = null, 
									  Color font_color = default(Color), Vector3 in_position = default(Vector3), bool in_is_error_popup = false)
			{
				GameSystem.button_controller.NextLayer();

				active_popup_ = true;
				// Replaces any close method still stored from an earlier popup.
				close_method_ = close_method;

				popup_ = Create((int)PopupID.Default).GetComponent<Popup>();
				popup_.SetData( window_size, use_ok, use_cancel, text, ok_method, cancel_method, prefab, ok_button_text, panel_depth , font_color, in_position, in_is_error_popup);
				return popup_.transform;
			}
			
			public Transform SetPopup(PopupType popup_type, Vector2 window_size, bool use_ok, bool use_cancel,
			                          string text = null, Academy.UI.ButtonTemplate.DelegateFlag ok_method = null,
			                          Academy.UI.ButtonTemplate.DelegateFlag cancel_method = null, Object prefab = null, bool ok_button_text = false,
			                          int panel_depth = 100, Academy.UI.ButtonTemplate.DelegateFlag close_method = null,
									  Color font_color = default(Color), Vector3 in_position = default(Vector3), bool in_is_error_popup = false)
			{
				return SetPopup((int)popup_type, window_size, use_ok, use_cancel, text, ok_method, cancel_method, prefab, ok_button_text, panel_depth, close_method, font_color, in_position, in_is_error_popup);
			}
			
			public Transform SetPpPopup(Vector2 window_size, bool use_ok, bool use_cancel, bool ok_button_text,
			                            bool pp_excess, string text = null, Academy.UI.ButtonTemplate.DelegateFlag ok_method = null,
			                            Academy.UI.ButtonTemplate.DelegateFlag cancel_method = null, Object prefab = null, int penel_depth = 300, string outline_text = null)
			{
				GameSystem.button_controller.NextLayer();

				active_popup_ = true;
				pp_popup_ = Create((int)PopupID.PpPopup).GetComponent<PpPopup>();
				pp_popup_.SetData(window_size, use_ok, use_cancel, ok_button_text, pp_excess, text, ok_method, cancel_method, prefab, penel_depth, outline_text);
				return pp_popup_.transform;
			}
			
			public Transform SetTitlePopup(Vector2 window_size, bool use_ok, bool use_cancel,
			                               string title_text = null, string text = null,
			                               Academy.UI.ButtonTemplate.DelegateFlag ok_method = null, Academy.UI.ButtonTemplate.DelegateFlag cancel_method = null,
			                               Object prefab = null, bool ok_button_text = false,
			                               int panel_depth = 100, Academy.UI.ButtonTemplate.DelegateFlag close_method = null)
			{
				GameSystem.button_controller.NextLayer();

				active_popup_ = true;
				close_method_ = close_method;

				title_popup_ = Create((int)PopupID.TitlePopup).GetComponent<TitlePopup>();
				title_popup_.SetData(window_size, use_ok, use_cancel, title_text, text, ok_method, cancel_method, prefab, ok_button_text, panel_depth);
				return title_popup_.transform;
			}
			
			public Transform ListPopup(string title_text = null, string list_text = null, string footer_text = null,
			                                Academy.UI.ButtonTemplate.DelegateFlag ok_method = null, Academy.UI.ButtonTemplate.DelegateFlag close_method = null)
			{
				GameSystem.button_controller.NextLayer();

				active_popup_ = true;
				close_method_ = close_method;
				
				list_popup_ = Create((int)PopupID.ListPopup).GetComponent<ListPopup>();
				list_popup_.PopupSetData(title_text, list_text, footer_text, ok_method);

				return list_popup_.transform;
			}

			public Transform SetChatPopup(Academy.UI.ButtonTemplate.DelegateFlag on_end, int panel_depth, Camera scene_camera, ChatPopup.ChatKind chat_kind, int question_index = -1)
			{
				// Chat opens only when no popup is flagged active. Otherwise it returns null, so
				// callers must check.
				if (PopupIsActive()) {
					Debug.LogWarning("Already popup is active.");
					return null;
				}

				GameSystem.button_controller.NextLayer();
				
				active_popup_ = true;

				// Forces a fresh instance, then sets the chat pool to cull despawned instances
				// above one, one per pass, with no delay.
				Transform t = Create((int)PopupID.Chat, true);
				pool_.GetPrefabPool(spawn_obj_[(int)PopupID.Chat]).cullDespawned = true;
				pool_.GetPrefabPool(spawn_obj_[(int)PopupID.Chat]).cullAbove = 1;
				pool_.GetPrefabPool(spawn_obj_[(int)PopupID.Chat]).cullMaxPerPass = 1;
				pool_.GetPrefabPool(spawn_obj_[(int)PopupID.Chat]).cullDelay = 0;

				chat_popup_ = t.GetComponent<ChatPopup>();
				chat_popup_.SetData(on_end, panel_depth, scene_camera, chat_kind, question_index);
				return t;
			}

			/* ----------------------------------------------------------------------
			 * 
			 * ポップアップを消す
			 * 
			 * スポーンプール
			 * 
			 * 引数 : Transform popup 消したいポップアップ
			 * 
			 * ----------------------------------------------------------------------*/
			public void Despawn(Transform popup, PopupID pop_type)
			{
				// ボタンレイヤーを削除する
				GameSystem.button_controller.BackLayer();

				// Despawn runs BackLayer first, then returns the object to the pool, and only then
				// runs the close method.
				pool_.Despawn(popup);
				// The flag is cleared even if another popup is still open.
				active_popup_ = false;

				switch (pop_type) {
				case PopupID.Default:
					popup_ = null;
					break;
				case PopupID.Jan:
					cara_popup_ = null;
					break;
				case PopupID.ListPopup:
					list_popup_ = null;
					break;
				case PopupID.PpPopup:
					pp_popup_ = null;
					break;
				case PopupID.TitlePopup:
					title_popup_ = null;
					break;
				case PopupID.Chat:
					chat_popup_ = null;
					break;
				}
				if(close_method_ != null)
				{
					// Copying and clearing before the call makes it run once. It also means a
					// close method that opens a new popup with its own close method is not wiped
					// afterwards.
					Academy.UI.ButtonTemplate.DelegateFlag temp = close_method_;
					close_method_ = null;
					temp(response_code_);
				}
			}

			/// <summary>
			/// ポップアップが開いているかを調べる(開けられる事もできるかもしれないので、ちゃんと開いている状態かを調べる) 
			/// </summary>
			public bool PopupIsActive() {
				return active_popup_;
			}

			/// <summary>
			/// 何かしらのポップアップが開いているかを調べる
			/// </summary>
			public bool AnyPopupIsActive() {
				// Falls back to scanning child objects when the flag is off.
				if(active_popup_) {
					return true;
				}
				
				return CheckAllPopupActive();
			}

            public bool CheckAllPopupActive()
            {
                // Only Popup components are checked here. The result is true if any of them has
                // its GameObject active.
                Popup[] popups = gameObject.GetComponentsInChildren<Popup>();

                if (popups == null)
                {
                    return false;
                }

                bool active = false;

                foreach (Popup popup in popups)
                {
                    if (popup != null
                        && popup.gameObject != null)
                    {
                        if (popup.gameObject.activeSelf)
                        {
                            active = true;
                        }
                    }
                }

                return active;
            }
			
			/// <summary>
			/// ポップアップを作る
			/// </summary>
			/// <returns>The <see cref="UnityEngine.Transform"/>.</returns>
			/// <param name="popup_type">Popup_type.</param>
			private Transform Create(int popup_type, bool is_new = false)
			{
				Transform popup;
				// Uses SpawnNew only when the prefab pool already exists. On the first request the
				// pool does not exist yet, so the normal Spawn path is used.
				if (is_new && pool_.GetPrefabPool(spawn_obj_[popup_type]) != null)	popup = pool_.GetPrefabPool(spawn_obj_[popup_type]).SpawnNew();
				else																popup = pool_.Spawn(spawn_obj_[popup_type]);

				// Parenting under the manager is what lets CheckAllPopupActive and DespawnAllPopup
				// find the popup.
				popup.parent = transform;
				popup.localScale = Vector3.one;
				
				return popup;
			}

			public void SetCode(int in_code)
			{
				response_code_ = in_code;
			}

			/// <summary>
			/// For Popup and ListPopup, Close goes through Despawn, which may already run
			/// close_method_. The assignments below reset whatever is left.
			/// </summary>
			public void Release() {
				if(cara_popup_ != null) {
					cara_popup_.Close();
				}
				if (popup_ != null) {
					popup_.Close();
				}
				if(pp_popup_ != null){
					pp_popup_.Close();
				}
				if(list_popup_ != null){
					list_popup_.Close();
				}
				if(title_popup_ != null){
					title_popup_.Close();
				}
				if(chat_popup_ != null) {
					chat_popup_.Close();
				}

				cara_popup_ = null;
				popup_ = null;
				pp_popup_ = null;
				list_popup_ = null;
				title_popup_ = null;
				chat_popup_ = null;
				active_popup_ = false;
				close_method_ = null;
			}
			
			public void DespawnAllPopup()
			{
				// Each Popup found is despawned as Default. That pops one button layer per popup
				// and may run the stored close method on the first pass.
				Popup[] popups = gameObject.GetComponentsInChildren<Popup>();
				
				if (popups == null)
				{
					return;
				}
				
				foreach (Popup popup in popups)
				{
					if (popup == null
					    || popup.transform == null)
					{
						continue;
					}
					
					Despawn(popup.transform, PopupID.Default);
				}
			}
		}
	}
	
}
