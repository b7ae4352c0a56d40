/*
 * Shows the background texture for an arcana inside a clipped NGUI panel, loading it through a
 * SetBinderTexture. Create looks up the arcana data. CreateTexture then picks one of two panel and
 * texture size sets, depending on whether it is a protection arcana. If the texture name matches
 * the last one it finishes at once; otherwise it starts an asynchronous load whose callback
 * reveals the texture and calls the optional end action.
 */
using UnityEngine;
using Academy;
using Academy.Arcana;
using System;

namespace Academy
{
namespace Common
{
public class ArcanaBackGround : MonoBehaviour {
	[Serializable]
	class BackGroundSize{
		public Vector2			panel_size_ = Vector2.zero;
		public Vector2			panel_center_ = Vector2.zero;
		public Vector2			panel_soft_ = Vector2.zero;
		public Vector2			texture_size_ = Vector2.zero;
	}

	[SerializeField]
	UIPanel						ui_panel_;
	[SerializeField]
	SetBinderTexture			set_binder_texture_;
	[SerializeField]
	GameObject					texture_back_ground_object_;
	[SerializeField]
	BackGroundSize				texture_back_ground_size_;
	[SerializeField]
	BackGroundSize				texture_back_ground_size_gardian_;

	UITexture					ui_texture_;
	string						old_texture_name_ = string.Empty;

	public UIPanel ui_panel{
		get{return ui_panel_;}
	}

	public void TextureBackGroundActive(bool in_active){
		texture_back_ground_object_.SetActive(in_active);
	}

	public void Create(int in_arcana_id,Action in_end = null,MonoBehaviour in_mono = null){
		if (null == ui_texture_){
			ui_texture_ = texture_back_ground_object_.GetComponent<UITexture>();
		}
		BattleArcanaData arcana_data = GameSystem.arcana_manager.GetBattleArcanaData(in_arcana_id);
		CreateTexture(arcana_data,in_end,in_mono);
	}

	void CreateTexture(BattleArcanaData arcana_data,Action in_end,MonoBehaviour in_mono){
		set_binder_texture_.Initialize();
		String tex_name = GameSystem.arcana_manager.GetArcanaBgName(arcana_data.id);
		if (GameSystem.arcana_manager.IsProtectionArcana(arcana_data))
		{
			SetBackGroundSize(texture_back_ground_size_gardian_);
			TextureBackGroundActive(true);
		}
		else
		{
			SetBackGroundSize(texture_back_ground_size_);
		}

		// The name is recorded before the load finishes, so a repeat call with the same name, even
		// mid-load, just runs in_end and skips loading.
		if (tex_name == old_texture_name_)
		{
			if (null!=in_end) in_end();
			return;
		}
		set_binder_texture_.ui_tex.alpha = 0;
		old_texture_name_ = tex_name;
		TextureBackGroundActive(true);

		// The coroutine is started on the scene controller, so it is tied to that component's
		// lifetime rather than this one's.
		GameSystem.scene_controller.StartCoroutine(
			set_binder_texture_.LoadTexture(
				tex_name,
				(SetBinderTexture p) => {
					if (set_binder_texture_.Status == SetBinderTexture.LoadStatus.Error)
					{
						set_binder_texture_.ui_tex.alpha = 0;
					}else{
						set_binder_texture_.ui_tex.alpha = 1;
					}
					// テクスチャの適用
					p.Apply();

					if (GameSystem.arcana_manager.IsProtectionArcana(arcana_data))
					{
						p.ui_tex.transform.localPosition = new Vector3(0f, -80f, 0f);
					}
					else
					{
						p.ui_tex.transform.localPosition = new Vector3(0f, 0f, 0f);
					}
					
					ui_panel_.alpha = 1f;
					if (null!=in_end) in_end();
				},
				in_mono
			)
		);
	}

	void SetBackGroundSize(BackGroundSize bg_data){
		// Packs the center into x and y and the size into z and w, the layout baseClipRegion uses.
		Vector4 clip = Vector4.zero;
		clip.x = bg_data.panel_center_.x;
		clip.y = bg_data.panel_center_.y;
		clip.z = bg_data.panel_size_.x;
		clip.w = bg_data.panel_size_.y;
		ui_panel_.baseClipRegion = clip;
		ui_panel_.clipSoftness = bg_data.panel_soft_;
		// The texture reference is cached only once Create has run.
		if ( null != ui_texture_ ){
			ui_texture_.width =(int)bg_data.texture_size_.x;
			ui_texture_.height =(int)bg_data.texture_size_.y;
		}
	}
}
}//Common
}//Academy
