/*
 * Scene controller for summoning. Initialize creates this scene's object pool, sets the header
 * title and spawns the SummonManager from its prefab, handing it this controller. The controller
 * also loads binder textures and start and end textures on request, and toggles a footer back
 * button that moves to scene id 4. It creates the special event print object on first use.
 * OnDisable returns the manager to the pool, and OnDestroy frees the textures and the print object
 * it created.
 */
using Academy;
using Academy.Common;
using Academy.Header;
using Academy.SpecialEvent;
using Academy.UI;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonController : SceneControllerBase
	{
		[Serializable]
		private struct BinderFile
		{
			public string tag_;

			public SetBinderTexture binder_;
		}

		[SerializeField]
		private Transform gacha_manager_trans_;

		[SerializeField]
		private List<BinderFile> binders_;

		[SerializeField]
		private Material material_start;

		[SerializeField]
		private Material material_end;

		[SerializeField]
		public AndroidBackKey android_back_key_;

		[SerializeField]
		public DecisionButton android_back_button_;

		[SerializeField]
		private SpecialEventPrintObject event_print_prefab_;

		private SummonManager gacha_manager_;

		private Texture2D texture_start;

		private Texture2D texture_end;

		private SpecialEventPrintObject event_print_obj_;

		private static ButtonTemplate.DelegateFlag dlm;

		public SummonManager manager
		{
			get
			{
				return gacha_manager_;
			}
		}

		public override void ChangeScene()
		{
		}

		public override void Initialize()
		{
			PoolCreate("ProphecyManager" + GameSystem.scene_manager.current_scene_id, base.gameObject, false);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.Gasha);
			CreateManagerPrefab();
		}

		/// <summary>
		/// Loads each binder's texture in list order, waiting for one to finish before starting the
		/// next, and applies each as it arrives.
		/// </summary>
		public IEnumerator BackLoadTexture()
		{
			foreach (BinderFile file in binders_)
			{
				string filename = TextureList.GetFileName(file.tag_);
				yield return StartCoroutine(file.binder_.LoadTexture(filename, delegate(SetBinderTexture p)
				{
					p.Apply();
				}, null));
			}
		}

		private void CreateManagerPrefab()
		{
			PrefabPool pool_object = new PrefabPool(gacha_manager_trans_);
            PrefabPoolCreate(pool_object);
            gacha_manager_ = this.PoolObjectCreate(gacha_manager_trans_).GetComponent<SummonManager>();
			gacha_manager_.Initialize(this);
		}

		/// <summary>
		/// Loads the end texture and then the start texture. Each file is read through the binder,
		/// decoded into a new texture and removed from the binder cache before it is assigned to
		/// its material. The material references are dropped at the end, while the textures stay in
		/// texture_start and texture_end for OnDestroy to destroy.
		/// </summary>
		public IEnumerator LoadAtlas()
		{
			texture_end = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			string file_name = TextureList.GetFileName("BATTLE_END");
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
			texture_end.LoadImage(GameSystem.binder.load_files[file_name]);
			GameSystem.binder.RemoveFile(file_name);
			material_end.mainTexture = texture_end;
			texture_start = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			file_name = TextureList.GetFileName("BATTLE_START");
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
			texture_start.LoadImage(GameSystem.binder.load_files[file_name]);
			GameSystem.binder.RemoveFile(file_name);
			material_start.mainTexture = texture_start;
			material_start = null;
			material_end = null;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// The fade backing is released except when the current scene id is 11.
			if (GameSystem.scene_manager.current_scene_id != 11)
			{
				GameSystem.fade_controller.BackOff(FadeController.BackType.kNonePanel);
			}
			if (texture_start != null)
			{
				UnityEngine.Object.Destroy(texture_start);
			}
			if (texture_end != null)
			{
				UnityEngine.Object.Destroy(texture_end);
			}
			gacha_manager_ = null;
			gacha_manager_trans_ = null;
			texture_start = null;
			texture_end = null;
			binders_ = null;
			event_print_prefab_ = null;
			if (event_print_obj_ != null)
			{
				UnityEngine.Object.Destroy(event_print_obj_.gameObject);
				event_print_obj_ = null;
			}
		}

		private void OnDisable()
		{
			if (gacha_manager_ != null)
			{
				PoolDespown(gacha_manager_.transform);
			}
		}

		/// <summary>
		/// Shows the footer back button, whose press moves to scene id 4, and routes the Android
		/// back key to it; endFooterAndroidBackKey undoes both.
		/// </summary>
		public void startFooterAndroidBackKey()
		{
			android_back_button_.gameObject.SetActive(true);
			android_back_button_.SetDelegate(delegate(int flag)
			{
				int current_scene_id = 4;
				GameSystem.scene_manager.NextScene(current_scene_id, true, true, null);
			});
			android_back_key_.SetSendMessageObject(android_back_button_.gameObject, "OnClick");
		}

		public void endFooterAndroidBackKey()
		{
			android_back_button_.DelegateClear();
			android_back_button_.gameObject.SetActive(false);
			android_back_key_.SetSendMessageObject(null, "OnClick");
		}

		/// <summary>
		/// Instantiates the print prefab on first access, parented under this controller with an
		/// identity local transform. Later accesses return the same instance until OnDestroy
		/// destroys it.
		/// </summary>
		public SpecialEventPrintObject EventPrintInstance
		{
			get
			{
				if (event_print_obj_ == null)
				{
					event_print_obj_ = UnityEngine.Object.Instantiate(event_print_prefab_);
					event_print_obj_.transform.parent = base.transform;
					event_print_obj_.transform.localPosition = Vector3.zero;
					event_print_obj_.transform.localRotation = Quaternion.identity;
					event_print_obj_.transform.localScale = Vector3.one;
				}
				return event_print_obj_;
			}
		}
	}
}
