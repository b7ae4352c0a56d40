/*
 * Runs one scene: Initialize starts the loading icon and BGM, creates the buy history and special
 * present objects under this controller, and adds the buy history binder to binder_load_data_.
 * TextureLoad must come after Initialize so that the added binder is queued along with the
 * serialized entries and two atlas textures. When loading finishes, the caller's callback runs.
 * ChangeScene releases the buy history object and the spawn pool. OnDestroy detaches the binder
 * textures, destroys the atlas textures and clears the back-button and back-key handlers.
 */
using System;
using System.Collections.Generic;
using API;
using UnityEngine;
using CRI;
using Academy.UI;
using Academy.CsLog;
namespace Academy.Other {
  public class OtherController : Academy.Common.SceneControllerBase {
    [SerializeField]GameObject button_list_object_ = null;
    [SerializeField]UISlider button_list_slider_ = null;
    public GameObject button_list_object { 
      get{ return button_list_object_; }
    }
    public GameObject button_list_slider_object {
      get{ return button_list_slider_.gameObject; }
    }
    [SerializeField]List<Common.MoveCurveAnimation> move_animation_list_ = new List<Common.MoveCurveAnimation>();
    public List<Common.MoveCurveAnimation> move_animation_list {
      get{ return move_animation_list_; }
    }
    [SerializeField]OtherState state_ = null;
    /// <summary>
    /// Null until Initialize copies the serialized state_ into it; Final clears state_ but leaves
    /// this property set.
    /// </summary>
    public OtherState state { get; private set; }
    [SerializeField]Academy.WarningText.WarningTextContrller warning_text_ctr_ = null;
    public Academy.WarningText.WarningTextContrller warning_text_ctr {
      get{ return warning_text_ctr_;}
    }
    [SerializeField]UITexture bg_texture_ = null;
    [SerializeField]BuyHistoryObject buy_history_object_prefab_ = null;
    public BuyHistoryObject buy_history_object{ get; private set;}
    [SerializeField]Common.SetBinderTexture binder_texture_ = null;
    public Common.SetBinderTexture binder_texture{ get{ return binder_texture_;} }
    [SerializeField]List<BinderTextureLoadData> binder_load_data_ = new List<BinderTextureLoadData>();
    public UITexture bg_texture { get{ return bg_texture_;}}
    [SerializeField]CsLogController cs_log_controller_ = null;
    public CsLogController cs_log_controller { get{ return cs_log_controller_; }}

    public List<GetIDAmethystData> amethyst_data { get; set; }
    [SerializeField]public DecisionButton android_back_button_ = null;
    [SerializeField]public AndroidBackKey android_back_key_ = null;
    [SerializeField]BuySpecialPresentController buy_special_present_controller_prefab_ = null;
    [SerializeField]GameObject buy_special_present_balloon_ = null;
    public BuySpecialPresentController buy_special_present_controller{ get; private set; }
    public override void Initialize () {
      base.Initialize ();
      PoolCreate ("OtherController", gameObject, false);
      GameSystem.scene_manager.ActiveLoadingIcon(true);

      AtomAudioPlayer.PlayBGM ("BGM_OTHER",true);
      state = state_;
      // アイテム購入処理
      buy_history_object = CreateObject<BuyHistoryObject>(buy_history_object_prefab_, transform);
      buy_history_object.transform.localPosition = new Vector3(-660, 0, 0);

      buy_special_present_controller = CreateObject<BuySpecialPresentController>(buy_special_present_controller_prefab_, transform);
      buy_special_present_controller.transform.localPosition = new Vector3(-660, 0, 0);
      // Only the special present controller is initialized here; the buy history object is used as
      // instantiated.
      buy_special_present_controller.Initialize();

      // This entry is added at runtime to the serialized list, so TextureLoad only includes it
      // after Initialize has run. Each further Initialize call adds another entry.
      BinderTextureLoadData buy_history_data = new BinderTextureLoadData();
      buy_history_data.binder_texture_ = buy_history_object.binder_texture;
      buy_history_data.texture_tag_name_ = "PARCHMENT_00";
      binder_load_data_.Add(buy_history_data);

      GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.Othet);
    }

    /// <summary>
    /// Queues one load task per binder entry and one per atlas texture, then LoadStart runs the
    /// queue and calls in_complte when it is done.
    /// </summary>
    public void TextureLoad(Action in_complte)
    {
        foreach(BinderTextureLoadData load_data in binder_load_data_)
        {
            GameSystem.instance.resource_load_manager.AddTask(
                load_data.binder_texture_.LoadTexture(
                    TextureList.GetFileName(load_data.texture_tag_name_),
                    (p) => { p.Apply(); },
                    null),
                null);
        }
        // These two atlas textures are released again in OnDestroy.
        GameSystem.instance.resource_load_manager.AddTask(GameSystem.atlas_controller.LoadTexture(AtlasController.TextureType.BattleEnd), null);
        GameSystem.instance.resource_load_manager.AddTask(GameSystem.atlas_controller.LoadTexture(AtlasController.TextureType.BattleStart), null);
        GameSystem.instance.resource_load_manager.LoadStart(in_complte);
    }
    public void ActiveBuySpecialBallon(bool in_active)
    {
        buy_special_present_balloon_.SetActive(in_active);
    }
    /// <summary>
    /// Assigning transform.parent keeps the world transform, so the local scale is reset to one
    /// after reparenting.
    /// </summary>
    T CreateObject<T>(T prefab, Transform root) where T : MonoBehaviour {
      T temp = Instantiate(prefab);
      temp.transform.parent = root;
      temp.transform.localScale = Vector3.one;
      return temp;
    }

    /// <summary>
    /// Visibility changes through alpha only (1 or 0); the texture object stays active.
    /// </summary>
    public void ChangeBg(bool in_active) {
      if (in_active) {
        bg_texture_.alpha = 1.0f;
      }
      else {
        bg_texture_.alpha = 0.0f;
      }
    }

    /// <summary>
    /// Drops the references to serialized objects after the base cleanup.
    /// </summary>
    public override void Final () {
      base.Final ();
      button_list_object_ = null;
      move_animation_list_ = null;
      state_ = null;
    }

    public override void ChangeScene () {
      base.ChangeScene ();
      // The null check and reset keep a repeated ChangeScene from destroying it twice.
      if(buy_history_object != null)
      {
        Destroy(buy_history_object);
        buy_history_object = null;
      }
      // Clears the header back button before the pooled objects are despawned and the pool is
      // destroyed.
      GameSystem.header.SetBackButton(null, 0);
      AllDespown();
      GameObject.Destroy(spawn_pool_);
      spawn_pool_ = null;
    }

    void OtherIdleAndroidBackKey()
    {
        // Detaches the back key's message target before requesting the next scene.
        android_back_key_.SetSendMessageObject(null, "OnClick");
        int next_scene = 4;
        GameSystem.scene_manager.NextScene(next_scene, true, true);    
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // bodyのtexture消す
        for (int i = 0; i < binder_load_data_.Count; i++ )
        {
            if (binder_load_data_[i] != null)
            {
                if (binder_load_data_[i].texture_ != null)
                {
                    binder_load_data_[i].texture_.mainTexture = null;
                }
                if (binder_load_data_[i].binder_texture_.ui_tex != null)
                {
                    binder_load_data_[i].binder_texture_.ui_tex.mainTexture = null;
                }
            }
        }

        GameSystem.atlas_controller.DestroyTexture(AtlasController.TextureType.BattleEnd);
        GameSystem.atlas_controller.DestroyTexture(AtlasController.TextureType.BattleStart);

        // The header is null-checked here, unlike in ChangeScene.
        if (null != GameSystem.header)
        {
            GameSystem.header.SetBackButton(null, 0);
        }

        android_back_button_.DelegateClear();
        android_back_key_.SetSendMessageObject(null, "OnClick");
    }
  }
}
