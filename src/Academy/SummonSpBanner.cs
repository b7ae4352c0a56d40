/*
 * Shows one summon banner in a scrolling list and forwards its button events. It can show a
 * built-in sprite chosen by summon type, or a texture named by the banner data. The texture is
 * read first from an encrypted local cache. If the cache has no usable copy, it is downloaded
 * through GameSystem.binder and saved encrypted for next time. A separate campaign overlay texture
 * is loaded by file name. ResetTexture redraws whichever of the sprite or texture views is active.
 */
using Academy;
using Academy.Common;
using API;
using GameTextBank;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace Academy
{
  namespace Summon
  {
    public class SummonSpBanner : MonoBehaviour
    {
      /// <summary>
      /// SetSprite picks the built-in sprite from this value, and SummonTypeSelect picks the
      /// carousel frame from it.
      /// </summary>
      public enum SummonBannerType
      {
        kSummonKindNormal,          //!< 通常召喚
        kSummonKindOracle,          //!< オラクル召喚
        kSummonKindArt,             //!< 芸術神ボックス（未使用）
        kSummonKindLimited,         //!< 限定召喚
        kSummonKindArtemis,         //!< 女神召喚
        kSummonKindGuardian,
      };

      [SerializeField]
      private Academy.UI.ButtonTemplate button_;
      [SerializeField]
      private UIDragScrollView scroll_;
      [SerializeField]
      private UISprite sprite_;
      [SerializeField]
      private UISprite frame_sprite_;
      [SerializeField]
      private UISprite banner_text_;
      [SerializeField]
      private GameObject load_icon_;
      [SerializeField]
      private Common.SetBinderTexture binder_;
      [SerializeField]
      private Common.SetBinderTexture campaign_;

      /// <summary>
      /// This holds the running download so that a new load, a retry or OnDestroy can stop it on
      /// the scene controller where it was started.
      /// </summary>
      private IEnumerator download_tex_enumerator_ = null;               ///< 画像DLのIEnumerator
      private SummonBannerType summon_type_ = SummonBannerType.kSummonKindOracle;
      private int summon_id_ = 0;                       ///< 召喚ID
      private BannerInformationData banner_data_;       ///< バナー情報
      private const string BannerBinderFormat = "summon_banner_{0}.png";

      public SummonBannerType summon_type
      {
        get { return summon_type_; }
        set { summon_type_ = value; }
      }

      public int summon_id
      {
        get { return summon_id_; }
        set { summon_id_ = value; }
      }

      //ボタン関連
      public void SetDelegate(int return_flag, Academy.UI.ButtonTemplate.DelegateFlag callback)
      {
        button_.return_flag = return_flag;
        button_.SetDelegate(callback);
      }

      /// <summary>
      /// バナープレス時のデリゲートを設定
      /// </summary>
      /// <param name="callback"></param>
      public void SetPressDelegate(Academy.UI.ButtonTemplate.PushDelegate callback)
      {
        button_.SetPressDelegate(callback);
      }

      /// <summary>
      /// バナーリリース時のデリゲートを設定
      /// </summary>
      /// <param name="callback"></param>
      public void SetReleaseDelegate(Academy.UI.ButtonTemplate.PushDelegate callback)
      {
        button_.SetReleaseDelegate(callback);
      }
      public void SetScrollView(UIScrollView scroll_view)
      {
        scroll_.scrollView = scroll_view;
      }
      public void InitializeBinder()
      {
        binder_.Initialize();
      }

      //テクスチャ関連
      /// <summary>
      /// テクスチャリソースをセットする
      /// </summary>
      public void SetSprite()
      {
        // The sprite view is shown and the texture view hidden. Only Oracle and Artemis have
        // built-in sprites, so for any other type both views end up hidden.
        sprite_.cachedGameObject.SetActive(true);
        binder_.ui_tex.cachedGameObject.SetActive(false);
        if (summon_type_ == SummonBannerType.kSummonKindOracle)
        {
          sprite_.spriteName = "summon_banner_00";
          banner_text_.spriteName = "summon_bannertxt_01";
        }
        else if (summon_type_ == SummonBannerType.kSummonKindArtemis)
        {
          sprite_.spriteName = "summon_banner_7";
          //フレームとテキストが邪魔な感じになるので非表示
          frame_sprite_.cachedGameObject.SetActive(false);
          banner_text_.cachedGameObject.SetActive(false);
        }
        else
        {
          sprite_.cachedGameObject.SetActive(false);
        }
        banner_text_.MakePixelPerfect();
      }

      /// <summary>
      /// テクスチャでロードできなかったからスプライトでリセットする
      /// </summary>
      public void ResetTexture(Academy.UI.ButtonTemplate.DelegateFlag callback)
      {
        // The path is chosen by whichever view is active. The sprite path redraws and reports 1 at
        // once. The texture path reloads banner_data_.summon, so SetTexture with banner data must
        // have run before. With neither view active, nothing happens and the callback is not
        // called.
        if (sprite_.cachedGameObject.activeSelf)
        {
          SetSprite();
          if (callback != null)
          {
            callback(1);
          }
        }
        else if (binder_.ui_tex.cachedGameObject.activeSelf)
        {
          SetTexture(banner_data_.summon, callback);
        }
      }

      public void SetTexture(BannerInformationData in_data, Academy.UI.ButtonTemplate.DelegateFlag callback)
      {
        banner_data_ = in_data;
        SetTexture(banner_data_.summon, callback);
      }

      private void SetTexture(string file_path, Academy.UI.ButtonTemplate.DelegateFlag callback)
      {
        // The load coroutine runs on this banner, but any download it needs runs on the scene
        // controller.
        sprite_.cachedGameObject.SetActive(false);
        StartCoroutine(LoadTexture(GameConfig.CDNServerPath, file_path, callback));
      }

      private IEnumerator LoadTexture(string root_path, string file_path, Academy.UI.ButtonTemplate.DelegateFlag callback)
      {
        // Each load creates a new Texture2D, so the previous one is destroyed rather than just
        // replaced.
        if (binder_.ui_tex.mainTexture != null)
        {
          UnityEngine.Object.Destroy(binder_.ui_tex.mainTexture);
          binder_.ui_tex.mainTexture = null;
        }
        binder_.ui_tex.cachedGameObject.SetActive(true);
        load_icon_.SetActive(true);
        // A usable cached copy skips the network.
        if (!LoadCacheTexture(file_path, binder_.ui_tex))
        {
          // Any download still running for this banner is stopped first, so two downloads never
          // race to fill the same texture.
          if (download_tex_enumerator_ != null)
          {
            GameSystem.scene_controller.StopCoroutine(download_tex_enumerator_);
            download_tex_enumerator_ = null;
          }
          // Passing no callback keeps the -2 error report silent. On error the retry runs as a
          // separate coroutine, so this wait ends, and the icon is hidden and callback(1) fires,
          // before that retry finishes.
          download_tex_enumerator_ = DownloadBannerTexture(root_path, file_path, null);
          yield return GameSystem.scene_controller.StartCoroutine(download_tex_enumerator_);
        }
        load_icon_.SetActive(false);
        if (callback != null)
        {
          callback(1);
        }
        Debug.LogFormat("Complete LoadTexture! SummonID:{0}\n{1}", summon_id_, file_path);
        yield return 0;
      }

      /// <summary>
      /// 画像をキャッシュから読み込む
      /// </summary>
      /// <param name="file_path"></param>
      /// <param name="tex"></param>
      /// <returns> true : 読み込み完了 / false : キャッシュが無い</returns>
      private bool LoadCacheTexture(string file_path, UITexture tex)
      {
        var ret = false;
        var file_name = Path.GetFileName(file_path);
        // Only the file name is kept and made valid with "_". This gives the same cache path that
        // DownloadBannerTexture saves to and that SettingBannerInfo keeps.
        string new_file_path = FileUtility.GetValidFilePath(PathManager.BannerSummonDirPath, file_name, "_");
        if (FileUtility.Exists(new_file_path) == true)
        {
          // The zero-sized texture is a placeholder; LoadImage resizes it to the decoded image.
          var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
          texture.name = file_name;
          try
          {
            // The cached file is stored encrypted, so it is decrypted to bytes before decoding. A
            // failed decode throws, so the catch destroys the texture and returns false, which
            // leads the caller to download again.
            if (!texture.LoadImage(FileUtility.DecryptLoadData(new_file_path)))
            {
              throw new Exception("Failed to load image.");
            }
            tex.mainTexture = texture;
            load_icon_.SetActive(false);
            ret = true;
          }
          catch (Exception e)
          {
            Debug.LogWarningFormat("Failed to load image. message : {0}, path : {1}", e.Message, new_file_path);
            Destroy(texture);
            ret = false;
          }
        }
        return ret;
      }

      private IEnumerator DownloadBannerTexture(string root_path, string file_path, Academy.UI.ButtonTemplate.DelegateFlag callback)
      {
        var filename = Path.GetFileName(file_path);
        // With no root path the binder loads by file name alone. Otherwise the root and the
        // directory part are joined with no separator added, for example root_path + "dir" for
        // "dir/x.png".
        if (root_path == string.Empty) //ルートパスが無い場合
        {
          yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, filename));
        }
        else
        {
          var filepath = Path.GetDirectoryName(file_path);
          var load_root_path = root_path + filepath;
          yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.scene_controller, load_root_path, filename));
        }
        // The raw downloaded bytes are kept, so that the success callback can save them to the
        // cache.
        var tex_data = GameSystem.binder.load_files[filename];
        // This callback runs only on success. It applies the texture and writes an encrypted copy
        // to the cache path that LoadCacheTexture checks.
        yield return GameSystem.scene_controller.StartCoroutine(binder_.LoadTexture(filename, (p) =>
        {
          p.Apply();
          var save_path = FileUtility.GetValidFilePath(PathManager.BannerSummonDirPath, filename, "_");
          FileUtility.EncryptSaveData(save_path, tex_data);
        }, null));
        // On error this reports -2, waits one second and starts itself again as a new coroutine.
        // It stores that coroutine so it can still be stopped, and retries until the binder status
        // is no longer Error or the coroutine is stopped.
        if (binder_.Status == Common.SetBinderTexture.LoadStatus.Error)
        {
          Debug.LogWarningFormat("Failed to load image. name : {0}", filename);
          if (callback != null)
          {
            callback(-2);
          }
          yield return new WaitForSeconds(1.0f);
          download_tex_enumerator_ = DownloadBannerTexture(root_path, file_path, callback);
          GameSystem.scene_controller.StartCoroutine(download_tex_enumerator_);
        }
      }

      /// <summary>
      /// キャンペーンのテクスチャをセットする
      /// </summary>
      public void SetCampaignTexture(string in_file_name, UnityAction<Common.SetBinderTexture> action = null)
      {
        //テクスチャファイル名がからだったら処理しないでreturn
        if (in_file_name == null || in_file_name == string.Empty)
        {
          // A null or empty name clears the overlay instead of loading one.
          campaign_.ClearTexture();
          return;
        }

        if (action == null)
        {
          // With no action given, the texture is applied and sized to its pixel dimensions.
          StartCoroutine(campaign_.LoadTexture(in_file_name, (p) =>
          {
            p.Apply();
            p.ui_tex.MakePixelPerfect();
          }));
        }
        else
        {
          StartCoroutine(campaign_.LoadTexture(in_file_name, action));
        }
      }

      void OnDestroy()
      {
        if (button_ != null)
        {
          button_.DelegateClear();
        }
        button_ = null;
        scroll_ = null;
        sprite_ = null;
        load_icon_ = null;
        binder_ = null;
        campaign_ = null;
        // The download runs on the scene controller and would outlive this banner, so it is
        // stopped here when that controller still exists.
        if (download_tex_enumerator_ != null && GameSystem.scene_controller != null)
        {
          GameSystem.scene_controller.StopCoroutine(download_tex_enumerator_);
          download_tex_enumerator_ = null;
        }
      }
    }
  } //Summon
} //Academy
