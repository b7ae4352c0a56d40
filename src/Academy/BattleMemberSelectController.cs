/*
 * Runs the member-selection scene: Start calls Initialize, which starts the load coroutine. That
 * coroutine creates a pool and loads an image file through GameSystem.binder into a runtime
 * texture shown by material_start. It then builds a hidden character popup under the center anchor
 * and runs member_select_'s Setup and then its Wait. On destruction, _dest closes the selector and
 * releases the texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
	namespace ArcanaBattle
	{
		[AddComponentMenu("ArcanaBattle/BattleMemberSelectController")]
		public class BattleMemberSelectController : Common.SceneControllerBase {	
			[SerializeField] BattleMemberSelect member_select_ = null;
			[SerializeField] SelectCharaPopup prefab_charapopup_ = null;
			[SerializeField] Material material_start;
			Texture2D start_tex_ = null;
			SelectCharaPopup chara_popup_ = null;

			public BattleMemberSelect member_select() { return member_select_; }
			public Academy.ArcanaBattle.SelectCharaPopup chara_popup {
				get{return chara_popup_;}
			}

			public void Start() {
				Initialize();
			}

			public override void Initialize() {
				base.Initialize();
				StartCoroutine(load());
			}

			public override void Final() {
				base.Final();
			}

			public override void ChangeScene() {
				base.ChangeScene();
			}

			public override void OnDestroy() {
				base.OnDestroy();
				_dest();
			}

			/// <summary>
			/// The texture made in load is destroyed here because Unity does not free textures
			/// created with new. The material's mainTexture is cleared so the asset no longer
			/// points at it.
			/// </summary>
			void _dest() {
				if (member_select_ != null) {
					member_select_.Close();
				}
				if (start_tex_ != null) {
					Destroy(start_tex_);
				}
				if (material_start != null) {
					material_start.mainTexture = null;
				}
				member_select_ = null;
				start_tex_ = null;
				material_start = null;
			}

			IEnumerator load() {
				PoolCreate("BattleMemberSelect", gameObject);
				// A 1x1 placeholder; LoadImage below resizes it and fills it from the decoded file
				// bytes.
				start_tex_ = new Texture2D(1,1,TextureFormat.ARGB32,false);	
				string file_name = TextureList.GetFileName("BATTLE_START");
				yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
				yield return (start_tex_.LoadImage(GameSystem.binder.load_files[file_name]));
				GameSystem.binder.RemoveFile(file_name);
				material_start.mainTexture = start_tex_;
				chara_popup_ = CreateObjcet<SelectCharaPopup>(prefab_charapopup_,GameSystem.center_anchor);
				chara_popup_.Preparation(null);
				chara_popup_.SetPanelDepth(22);
				chara_popup_.Hide(BattleObjectBase.HideStates.Hide);
				yield return StartCoroutine(member_select_.Setup(this));
				yield return StartCoroutine(member_select_.Wait());
			}

			/// <summary>
			/// Setting parent keeps the object's world scale, so the local scale is reset to one
			/// after reparenting under root.
			/// </summary>
			T CreateObjcet<T>(T prefab, Transform root) where T : BattleObjectBase {
				var obj = Instantiate(prefab);
				obj.transform.parent = root;
				obj.transform.localScale = Vector3.one;
				return obj;
			}
		}
	}
}
