/*
 * A launcher button that knows its slot index and target scene, takes on/off sprites named after
 * its LauncherScene slot, and routes clicks to one of two handlers: push_event when its scene is
 * not the current one, push_off_event when it is. SetSprite compares the current scene id to set
 * both the sprite and that on/off state.
 */
using System;
using UnityEngine;
using Academy.UI;
using Academy.Common;

namespace Academy.Launcher
{
  public class LauncherButton : ButtonTemplate
  {
    public delegate void PushEvent(int id);

    public PushEvent push_event;
    public PushEvent push_off_event;

    [SerializeField]
    //　放り込まれている場合はバッジを使用
    private BadgeNum badg_ = null;

    public BadgeNum badg { get { return this.badg_; } }

    //　現在のシーンのボタンかどうか
    private Boolean on_button_ = false;

    //　ランチャーのボタン番号
    private Int32 button_id_ = 0;

    //　シーン番号
    private Int32 scene_id_ = 0;

    //　スプライト名
    private String on_sprite_name_;
    private String off_sprite_name_;

    public override void Click()
    {
      if (this.on_button_ == false)
      {
        // push_event is called without a null check, so it must be set (Launcher.SetButtonList
        // does this) before any click.
        this.push_event(this.scene_id_);
      }
      else if (this.push_off_event != null)
      {
        this.push_off_event(this.scene_id_);
      }
    }

    // ボタンを初期化
    public void Init(int id, int scene_id)
    {
      this.button_id_ = id;

      // Example: id 3 is Gacha, giving launcher_gacha and launcher_gacha_on.
      this.off_sprite_name_ = "launcher_" + ((Launcher.LauncherScene)this.button_id_).ToString().ToLower();
      this.on_sprite_name_ = this.off_sprite_name_ + "_on";
      this.scene_id_ = scene_id;

      this.SetSprite();
    }

    // スプライトをシーンに合わせて更新
    public void SetSprite()
    {
      if (GameSystem.scene_manager.current_scene_id == this.scene_id_)
      {
        this.SetSprite(this.on_sprite_name_);
        this.on_button_ = true;
      }
      else
      {
        this.SetSprite(this.off_sprite_name_);
        this.on_button_ = false;
      }
    }

    public void SetAtlasFromName()
    {
      this.ui_sprite.SetAtlasFromName();
    }

    // 初期化
    void Start()
    {
      // The badge starts hidden until the launcher sets it from user data.
      this.badg_.BadgeActiveSet(false);
    }
  }
}
