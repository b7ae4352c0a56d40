/*
 * Displays one card slot in the major arcana list: a suit sprite and a frame chosen by list type,
 * plus either a fixed card back or a card image loaded through the binder. Initialize returns the
 * load coroutine, or null for card-back slots, so the list can wait on every slot. is_ready
 * reports when loading has ended or failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Academy.Common;
using Academy.UI;
namespace Academy.ArcanaBook
{
	public class MajorArcanaIcon : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField]
		private UnityEngine.Texture2D card_back_tex_;

		[UnityEngine.SerializeField]
		private UITexture arcana_tex_;

		[UnityEngine.SerializeField]
		private UISprite arcana_suit_sprite_;

		[UnityEngine.SerializeField]
		private UISprite arcana_frame_;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject new_obj_;

		[UnityEngine.SerializeField]
		private DecisionButton icon_button_;

		[UnityEngine.SerializeField]
		private UIButtonScale button_scale_;

		private UnityEngine.Texture2D load_texture_;

		private SetBinderTexture.LoadStatus load_status_;

		public DecisionButton icon_button
		{
			get
			{
				return icon_button_;
			}
		}

		/// <summary>
		/// True after a load ends or fails, including card-back slots, which finish inside
		/// Initialize.
		/// </summary>
		public bool is_ready
		{
			get
			{
				return load_status_ == SetBinderTexture.LoadStatus.End || load_status_ == SetBinderTexture.LoadStatus.Error;
			}
		}

		public UnityEngine.Coroutine Initialize(API.BigArcanaData arcana_data, int suit_num, int type)
		{
			load_status_ = SetBinderTexture.LoadStatus.Init;
			if (type == 0)
			{
				// D2 pads the suit number to two digits, so 3 gives suit_a_03; types other than 0
				// and 1 leave both sprites unchanged.
				arcana_suit_sprite_.spriteName = string.Format("suit_a_{0,0:D2}", suit_num);
				arcana_frame_.spriteName = "arcana_majorcardf_00";
			}
			else if (type == 1)
			{
				arcana_suit_sprite_.spriteName = string.Format("suit_b_{0,0:D2}", suit_num);
				arcana_frame_.spriteName = "arcana_majorcardf_01";
			}
			arcana_suit_sprite_.MakePixelPerfect();
			// Id -1 or a minor arcana id shows the card back with no frame, no new badge and no
			// press scaling, and finishes at once.
			if (arcana_data.arcanaId == -1 || GameSystem.arcana_manager.IsMinorArcana(arcana_data.arcanaId))
			{
				arcana_frame_.gameObject.SetActive(false);
				new_obj_.SetActive(false);
				button_scale_.enabled = false;
				arcana_tex_.mainTexture = card_back_tex_;
				load_status_ = SetBinderTexture.LoadStatus.End;
				return null;
			}
			button_scale_.enabled = true;
			arcana_frame_.gameObject.SetActive(true);
			new_obj_.SetActive(arcana_data.isNew == 1);
			return GameSystem.scene_controller.StartCoroutine(LoadTexture(arcana_data.arcanaId));
		}

		/// <summary>
		/// Hides the texture while loading and shows it again even after a failure.
		/// </summary>
		private IEnumerator LoadTexture(int arcana_id)
		{
			load_status_ = SetBinderTexture.LoadStatus.Loading;
			arcana_tex_.gameObject.SetActive(false);
			string bind_name = GameSystem.arcana_manager.GetArcanaCardSpriteName(arcana_id, false);
			yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, bind_name));
			if (!GameSystem.binder.load_files.ContainsKey(bind_name))
			{
				UnityEngine.Debug.LogError(string.Format("Failed to load file({0})", bind_name));
				load_status_ = SetBinderTexture.LoadStatus.Error;
			}
			else
			{
				if (load_texture_ != null)
				{
					UnityEngine.Object.Destroy(load_texture_);
				}
				load_texture_ = new UnityEngine.Texture2D(0, 0, UnityEngine.TextureFormat.ARGB32, false);
				load_texture_.name = "ArcanaBookCard " + bind_name;
				load_texture_.LoadImage(GameSystem.binder.load_files[bind_name]);
				// Passing true as the second argument of Apply discards the CPU-side pixel copy,
				// and the binder's cached bytes are removed as well.
				load_texture_.Apply(false, true);
				arcana_tex_.mainTexture = load_texture_;
				arcana_tex_.mainTexture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
				GameSystem.binder.RemoveFile(bind_name);
				load_status_ = SetBinderTexture.LoadStatus.End;
			}
			arcana_tex_.gameObject.SetActive(true);
			yield return 0;
		}

		/// <summary>
		/// Destroys the loaded texture and returns the slot to Init.
		/// </summary>
		private void DestroyTexture()
		{
			if (load_texture_ != null)
			{
				UnityEngine.Object.Destroy(load_texture_);
				load_texture_ = null;
			}
			arcana_tex_.mainTexture = null;
			load_status_ = SetBinderTexture.LoadStatus.Init;
		}

		private void OnDestroy()
		{
			DestroyTexture();
		}
	}
}
