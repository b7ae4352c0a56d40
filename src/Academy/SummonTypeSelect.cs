/*
 * Builds and runs the screen where the player picks a summon type. Initialize creates one carousel
 * banner for each non-normal gacha, sorted guardian, then limited, then rare. It gives each banner
 * a downloaded texture when summon banner info names its id, and a built-in sprite otherwise. It
 * then wires banner and normal-summon buttons to AccountingSummonButton, which routes to a popup
 * by the gacha's flags. It also deletes cached banner images no longer listed. The carousel
 * advances every ten seconds unless a banner is held down, and OnCenter and the arrow buttons keep
 * toggle_count_ and the page display in step. SummonUtility and CostData compute affordability and
 * counts from a gacha's cost list.
 */
using Academy;
using Academy.Common;
using API;
using GameTextBank;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Academy
{
  namespace Summon
  {
    /// <summary>
    /// 召喚の種類を選択
    /// </summary>
    public class SummonTypeSelect : MonoBehaviour
    {
      /// <summary>
      /// Groups the normal summon's inspector references.
      /// </summary>
      [Serializable]
      class NormalSummonParam
      {
        public GameObject summon_base_;             //!< 通常召喚のベース
        public UI.ButtonTemplate summon_button_;    //!< 通常召喚ボタン
      }

      /// <summary>
      /// Holds the carousel's parts and banners. The order of banner_list_ matches the grid order
      /// and is the index that toggle_count_ uses.
      /// </summary>
      [Serializable]
      class SpecialSummonParam
      {
        [SerializeField]
        SummonSpBanner banner_prefab_;                      //!< バナーのプレハブ
        public SummonDescriptions descriptions_;            //!< 説明
        public UISprite frame_sprite_;                      //!< バナーフレーム
        public UIScrollView scroll_view_;                   //!< バナー用のスクロールビュー
        public UIGrid grid_;                                //!< バナー格納用グリッド
        public UICenterOnChild center_child_;               //!< バナーどちらかがセンター
        public Common.PageNumList page_num_;                //!< ページ数

        /// <summary>
        /// This list is not serialized, so it starts empty and is filled only at run time by
        /// CreateSpBanner.
        /// </summary>
        [NonSerialized]
        public List<SummonSpBanner> banner_list_ = new List<SummonSpBanner>();     //!< スプ召喚のバナー

        /// <summary>
        /// 召喚バナーの生成
        /// </summary>
        /// <param name="data"></param>
        public SummonSpBanner CreateSpBanner(GachaListData data)
        {
          if (data == null)
          {
            return null;
          }
          // A banner that already exists for this id is returned as is, so repeated calls, such as
          // UpdateSpBanner on each OnEnable, do not add duplicates.
          if (banner_list_.Exists(p => p.summon_id == data.id))
          {
            return banner_list_.Find(p => p.summon_id == data.id);
          }
          var obj = GameObject.Instantiate(banner_prefab_);
          obj.name = "SummonSpBanner" + banner_list_.Count;
          var transform = obj.transform;
          transform.parent = grid_.transform;
          // The x offset of one unit per banner is provisional; Reposition below lays the children
          // out by cellWidth.
          transform.localPosition = (Vector3.right * banner_list_.Count);
          transform.localRotation = Quaternion.identity;
          transform.localScale = Vector3.one;
          obj.summon_id = data.id;
          var type = SummonUtility.GetType(data);
          switch (type)
          {
            case SummonSpBanner.SummonBannerType.kSummonKindOracle:
            case SummonSpBanner.SummonBannerType.kSummonKindLimited:
            case SummonSpBanner.SummonBannerType.kSummonKindArtemis:
            case SummonSpBanner.SummonBannerType.kSummonKindGuardian:
              obj.summon_type = type;
              break;
            // Normal is the only type GetType can return that is not listed above, so normal
            // gachas get no banner.
            default:
              return null;
          }
          obj.SetScrollView(scroll_view_);
          obj.InitializeBinder();
          grid_.cellWidth = 586.0f;
          grid_.AddChild(transform);
          grid_.Reposition();
          banner_list_.Add(obj);
          return obj;
        }
      }

      [Serializable]
      class BannerParam
      {
        public GameObject banner_obj_;              //!< オブジェクト
        public UISprite banner_sprite_;             //!< バナースプライト
        public UISprite frame_sprite_;              //!< フレームスプライト
        public UISprite summon_text_sprite_;        //!< バナーにある召喚テキスト
        public UITexture banner_texture_;           //!< バナーのテクスチャ
        public GameObject load_icon_;
      }

      #region Serialize_Fields
      [SerializeField]
      NormalSummonParam normal_summon_param_ = new NormalSummonParam();         //!< 通常召喚
      [SerializeField]
      SpecialSummonParam special_summon_param_ = new SpecialSummonParam();      //!< スプ召喚
      #endregion

      SummonManager manager_;                                                   //!< サモンのマネージャー
      /// <summary>
      /// This is the index in banner_list_ of the centered banner, used by the arrows,
      /// auto-rotation and the page display.
      /// </summary>
      int toggle_count_ = 0;                                                    //!< バナーが自動で変わる毎に＋
      float toggle_timer_ = 0.0f;                                               //!< バナーが自動で変わるタイマー
      bool toggle_flag_ = false;                                                //!< バナートグルをトグルさせるかのフラグ
      /// <summary>
      /// Entries of this type in the user's banner info are summon banners.
      /// </summary>
      const int BannerInfoTypeSummon = 5;   //お知らせ情報の召喚バナー

      public void Initialize(SummonManager manager)
      {
        // Only the first manager passed in is kept; later calls reuse it.
        if (manager_ == null)
        {
          manager_ = manager;
        }

        transform.localScale = Vector3.one;
        // Banners must exist before SummonButtonDelegate wires them and before page_num_ counts
        // them below.
        CreateSpBanner(manager_.gacha_list_api_data.gachaList);
        SummonButtonDelegate(manager_.gacha_list_api_data.gachaList);

        if (GameSystem.user.item_data.summon_ticket <= 0)
        {
          NormalSummonActive(false);
        }
        else
        {
          NormalSummonActive(true);
        }

        // OnCenter keeps toggle_count_ and the page display in step when the player drags the
        // carousel.
        special_summon_param_.center_child_.onCenter = OnCenter;
        special_summon_param_.page_num_.Initialize(special_summon_param_.banner_list_.Count);
        special_summon_param_.page_num_.SetPageCountSpriteActive(false); // ページの丸を非表示に
        special_summon_param_.page_num_.SetArrowDelegate(LeftArrowButton, RightArrowButton);
        special_summon_param_.descriptions_.SetSummonAmount(manager_.gacha_list_api_data.gachaList);

        SettingBannerInfo();

      }


      /// <summary>
      /// タイプ選択を表示する
      /// </summary>
      /// <param name="active"></param>
      public void TypeSelectActive(bool active)
      {
        gameObject.SetActive(active);
      }

      /// <summary>
      /// 通常召喚を無効にする
      /// </summary>
      /// <param name="active"></param>
      public void NormalSummonActive(bool active)
      {
        normal_summon_param_.summon_base_.SetActive(active);
      }

      private void UpdateSpBanner()
      {
        if (manager_ != null)
        {
          // Only the first rareGacha entry is refreshed. A null result means no such entry or a
          // non-banner type, and the banner is skipped.
          var data = manager_.gacha_list_api_data.gachaList.Find(p => p.rareGacha == 1);
          SummonSpBanner banner = null;
          banner = special_summon_param_.CreateSpBanner(data);
          if (banner != null)
          {
            banner.SetCampaignTexture(data.info);
            //オラクル召喚はスプライト表示として上げたのでTextureをRechするのみ
            banner.ResetTexture(null);
          }
        }
      }

      /// <summary>
      /// 召喚バナー生成
      /// </summary>
      void CreateSpBanner(List<GachaListData> gacha_list)
      {
        if (gacha_list == null)
        {
          return;
        }

        //ビナーの情報を取る
        List<BannerInformationData> banner_info = GameSystem.user.banner_info.FindAll(p => p.type == BannerInfoTypeSummon && string.IsNullOrEmpty(p.summon) == false);
        List<SummonBannerData> banner_info_summon_id = new List<SummonBannerData>();
        foreach (var data in banner_info)
        {
          var url = new Uri(data.url);
          // A query such as "?summon_id=12&tab=1" becomes the parts "summon_id=12" and "tab=1".
          // Each part containing "=" becomes a key and value. A repeated key makes Dictionary.Add
          // throw.
          var info = url.Query.Replace("?", string.Empty).Split('&');
          var query = new Dictionary<string, string>();
          foreach (var line in info)
          {
            if (line.Contains("=") == true)
            {
              var query_info = line.Split('=');
              query.Add(query_info[0], query_info[1]);
            }
          }

          int summon_id_int = 0;
          // Entries without a numeric summon_id are ignored.
          if (query.ContainsKey("summon_id") == true && int.TryParse(query["summon_id"], out summon_id_int) == true)
          {
            banner_info_summon_id.Add(new SummonBannerData(summon_id_int, data));//バナーのIDと召喚IDを入れる
          }
        }

        //バナーのソート
        gacha_list.Sort((a, b) =>
          {
            int diff = b.guardianGacha - a.guardianGacha;
            if (diff == 0 && b.guardianGacha == 0)
            {
              diff = b.limitedGacha - a.limitedGacha;
              if (diff == 0 && b.limitedGacha == 0)
              {
                diff = b.rareGacha - a.rareGacha;
              }
            }
            return diff;
          });

        //芸術の神は除外する
        for (int i = 0; i < gacha_list.Count; i++)
        {
          // Normal gachas are skipped because they use the separate normal summon button.
          if (gacha_list[i].normalGacha == 1)
          {
            continue;
          }

          // A banner whose summon id appears in the banner info gets that downloaded image;
          // otherwise it falls back to its built-in sprite.
          SummonBannerData summon_banner = banner_info_summon_id.Find(a => a.id_ == gacha_list[i].id);
          var banner = special_summon_param_.CreateSpBanner(gacha_list[i]);
          if (null == banner)
          {
            continue;
          }
          banner.SetCampaignTexture(gacha_list[i].info);
          if (summon_banner != null)
          {
            banner.SetTexture(summon_banner.data_, null);
          }
          else
          {
            banner.SetSprite();
          }
        }
      }

      void SummonButtonDelegate(List<GachaListData> gacha_list)
      {
        // The normal button's flag is its gacha id, so AccountingSummonButton looks it up the same
        // way as the banners.
        var normal = gacha_list.Find(a => 1 == a.normalGacha);
        if (normal != null)
        {
          normal_summon_param_.summon_button_.return_flag = normal.id;
          normal_summon_param_.summon_button_.SetDelegate(AccountingSummonButton);
        }

        for (int i = 0; i < special_summon_param_.banner_list_.Count; i++)
        {
          special_summon_param_.banner_list_[i].SetDelegate(special_summon_param_.banner_list_[i].summon_id, AccountingSummonButton);
          // Pressing a banner pauses auto-rotation and releasing it resumes it, through
          // toggle_flag_.
          special_summon_param_.banner_list_[i].SetPressDelegate(AccountingSummonPress);
          special_summon_param_.banner_list_[i].SetReleaseDelegate(AccountingSummonRelease);
        }
      }

      /// <summary>
      /// 召喚開始
      /// </summary>
      void AccountingSummonButton(int flag)
      {
        //概要決定ボタンを使用不可にする(二重召喚防止)
        manager_.scene_controller_.endFooterAndroidBackKey();
        // An unknown id returns here, after the back key has already been ended above.
        var data = manager_.gacha_list_api_data.gachaList.Find(a => a.id == flag);
        if (data == null)
        {
          return;
        }

        // Rare, limited and guardian gachas share one popup. This test comes before the Artemis
        // test, so a gacha with both kinds of flag goes here.
        if (data.rareGacha == 1 || data.limitedGacha == 1 || data.guardianGacha == 1)
        {
          manager_.SetHistoryButtonActive(false);
          manager_.summon_marseille_popup.AccountingSummonSelect(data);
        }
        else if (data.artemisGacha == 1)
        {
          // The cost is built from the gacha's cost list, and EnableSummon only checks that the
          // smallest cost is non-zero and owned.
          var cost = new CostData(0, data.cost);
          //１回しか引けない女神召喚はチケット数を見なくていい
          if (SummonUtility.EnableSummon(cost))
          {
            manager_.SetTopButtonActive(false);
            manager_.summon_marseille_popup.ArtemisSummonSelect();
          }
          else
          {
            // The message is filled with the smallest cost. The popup's callback,
            // NonArtemisSummon, removes the black backing shown here.
            string text = string.Format(GameTextList.GetTable("Summon", "ARTEMIS_TEXT_01").text
              , cost.min_amount_);
            GameSystem.fade_controller.BackOn(UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
            GameSystem.popup_manager.SetPopup(0, new Vector2(600, 300), true, false, text, null, null, null, true, 300, NonArtemisSummon);
          }
        }
        else if (data.normalGacha == 1)
        {
          manager_.SetTopButtonActive(false);
          manager_.summon_marseille_popup.NormalSummonSelect();
        }
      }
      void AccountingSummonPress()
      {
        toggle_timer_ = 0.0f;
        toggle_flag_ = true;
      }
      void AccountingSummonRelease()
      {
        toggle_flag_ = false;
      }

      void NonArtemisSummon(int flag)
      {
        GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kBlack);
      }

      void OnCenter(GameObject go)
      {
        SummonSpBanner banner = go.GetComponent<SummonSpBanner>();
        if (banner != null)
        {
          special_summon_param_.descriptions_.ChangeSummon(banner.summon_id);
          switch (banner.summon_type)
          {
            case SummonSpBanner.SummonBannerType.kSummonKindArtemis:
              special_summon_param_.frame_sprite_.spriteName = "summon_frame_7";     break;
            case SummonSpBanner.SummonBannerType.kSummonKindOracle:
              special_summon_param_.frame_sprite_.spriteName = "summon_frame_2";     break;
            case SummonSpBanner.SummonBannerType.kSummonKindLimited:
              special_summon_param_.frame_sprite_.spriteName = "summon_frame_3";     break;
            case SummonSpBanner.SummonBannerType.kSummonKindGuardian:
              special_summon_param_.frame_sprite_.spriteName = "summon_frame_14";    break;
          }
          // This syncs the index with the banner that is now centered, so the arrows and
          // auto-rotation continue from it.
          toggle_count_ = special_summon_param_.banner_list_.FindIndex(p => p == banner);
          special_summon_param_.page_num_.SetPageNum(toggle_count_, false);
        }
        // The timer restarts on any centering, so a manual or automatic move gives a full ten
        // seconds before the next one.
        toggle_timer_ = 0.0f;
      }

      void LeftArrowButton(int flag)
      {
        toggle_count_--;
        // The index wraps around: with 3 banners, stepping left from 0 gives 2.
        if (toggle_count_ < 0)
        {
          toggle_count_ = special_summon_param_.banner_list_.Count - 1; //皿はループする
        }
        special_summon_param_.center_child_.CenterOn(special_summon_param_.banner_list_[toggle_count_].transform);
      }

      void RightArrowButton(int flag)
      {
        toggle_count_++;
        // The index wraps around: with 3 banners, stepping right from 2 gives 0.
        if (toggle_count_ > special_summon_param_.banner_list_.Count - 1)
        {
          toggle_count_ = 0; //皿はループする
        }
        special_summon_param_.center_child_.CenterOn(special_summon_param_.banner_list_[toggle_count_].transform);
      }

      /// <summary>
      /// バナーの画像キャッシュをチェックする
      /// </summary>
      void SettingBannerInfo()
      {
        //お知らせから召喚バナーの情報一覧を取る
        List<string> banner_info_summon_id = new List<string>();
        List<BannerInformationData> banner_info = GameSystem.user.banner_info.FindAll(p => p.type == BannerInfoTypeSummon && string.IsNullOrEmpty(p.summon) == false);
        foreach (var data in banner_info)
        {
          // Names are built as LoadCacheTexture builds them, so kept files match the cache names
          // exactly.
          banner_info_summon_id.Add(FileUtility.GetValidFileName(Path.GetFileName(data.summon), "_"));//_があるけど特殊な文字列なので記号として使っている
        }

        //サモン以外の画像を消す。（ゴミの画像）
        FileUtility.DeleteFileNotInList(PathManager.BannerSummonDirPath, banner_info_summon_id);
      }
      void Update()
      {
        // While a banner is held, the timer does not advance.
        if (toggle_flag_ == true)
        {
          return;
        }
        toggle_timer_ += Time.deltaTime;
        //一定時間経ったらバナーが自動で切り替わる
        if (toggle_timer_ >= 10.0f)
        {
          toggle_timer_ = 0.0f;
          toggle_count_++;
          if (toggle_count_ > special_summon_param_.banner_list_.Count - 1)
          {
            toggle_count_ = 0; ////皿はループする
          }
          special_summon_param_.center_child_.CenterOn(special_summon_param_.banner_list_[toggle_count_].transform);
        }
      }

      void OnEnable()
      {
        // This runs each time the screen is shown: it clears a held press, refreshes normal-summon
        // visibility and refreshes the rare banner. Before Initialize, manager_ is null, so
        // UpdateSpBanner does nothing.
        toggle_timer_ = 0.0f;
        toggle_flag_ = false;
        NormalSummonActive(GameSystem.user.item_data.summon_ticket > 0);
        UpdateSpBanner();
      }

      void OnDestroy()
      {
        normal_summon_param_.summon_base_ = null;
        normal_summon_param_.summon_button_.DelegateClear();
        normal_summon_param_.summon_button_ = null;
        normal_summon_param_ = null;
        special_summon_param_ = null;
        manager_ = null;
      }
    }

    /// <summary>
    /// 召喚関連のユーティリティ
    /// </summary>
    public static class SummonUtility
    {
      /// <summary>
      /// 引ける回数を取得する
      /// </summary>
      /// <returns></returns>
      public static int GetSummonCount(CostData data)
      {
        // Example with a smallest cost of 5 for 1 draw and a largest cost of 50 for 10 draws.
        // Owning 60 gives 10 draws, owning 23 gives 23 / 5 = 4, and owning 3 gives 0. A zero
        // smallest cost below the maximum gives 0.
        var amount = GameSystem.user.item_data.GetItemAmount(data.item_type_, data.item_id_);
        int count = 0;
        if (amount >= data.max_amount_)
        {//大召喚以上だったら大召喚の回数を出す
          count = data.max_count_;
        }
        else if (0 < data.min_amount_)
        {
          count = (int)(amount / (uint)data.min_amount_);
        }
        return count;
      }

      /// <summary>
      /// 召喚する数
      /// </summary>
      /// <param name="cost_list"></param>
      public static int GetSummonAmount(CostData data)
      {
        // This is the affordable amount rounded down to a multiple of the smallest cost. With
        // costs 5 and 50, owning 23 gives 20 and owning 60 gives 50.
        var amount = GameSystem.user.item_data.GetItemAmount(data.item_type_, data.item_id_);
        int ret_amount = 0;
        if (amount >= data.max_amount_)
        {//大召喚以上だったら大召喚の回数を出す
          ret_amount = data.max_amount_;
        }
        else if (0 < data.min_amount_)
        {
          int tmp = (int)(amount / (uint)data.min_amount_);
          ret_amount = data.min_amount_ * tmp;
        }
        return ret_amount;
      }

      /// <summary>
      /// 複数回召喚の時に最低限必要なアイテム数
      /// </summary>
      /// <returns></returns>
      public static int GetMinimumMultiAmount(CostData data)
      {
        int amount = 0;
        // With a smallest count of 1 and a largest count of 2, the largest cost is needed. With 1
        // and 10, twice the smallest cost, such as 10, is enough.
        if ((data.min_count_ + 1) >= data.max_count_)
        {//最小コストに必要な回数 + 1 回（複数回召喚）よりも、大召喚の回数の方が小さいか同等の場合
          amount = data.max_amount_; //大召喚の値段
        }
        else
        {
          amount = data.min_amount_ * 2;
        }
        return amount;
      }

      /// <summary>
      /// 召喚が出来るかどうか
      /// </summary>
      /// <param name="cost_list"></param>
      /// <returns></returns>
      public static bool EnableSummon(CostData data)
      {
        var amount = GameSystem.user.item_data.GetItemAmount(data.item_type_, data.item_id_);
        // A zero smallest cost, as an empty cost list leaves it, never counts as summonable.
        return amount >= data.min_amount_ && 0 < data.min_amount_;
      }

      /// <summary>
      /// 複数回召喚が出来るかどうか
      /// </summary>
      /// <param name="cost_list"></param>
      /// <returns></returns>
      public static bool EnableMultiSummon(CostData data)
      {
        var amount = GetMinimumMultiAmount(data);
        var has_amount = GameSystem.user.item_data.GetItemAmount(data.item_type_, data.item_id_);
        // Multi-summon also needs a largest count above one draw.
        return has_amount >= amount && 0 < amount && 1 < data.max_count_;
      }

      public static bool IsOverMaxAmount(CostData data)
      {
        var amount = GameSystem.user.item_data.GetItemAmount(data.item_type_, data.item_id_);
        return amount >= data.max_amount_ && 0 < data.max_amount_;
      }

      /// <summary>
      /// The flags are checked in this order, rare first and normal last. A gacha with none of them
      /// set falls back to Oracle.
      /// </summary>
      public static SummonSpBanner.SummonBannerType GetType(GachaListData data)
      {
        if (data.rareGacha == 1)
        {
          return SummonSpBanner.SummonBannerType.kSummonKindOracle;
        }
        if (data.limitedGacha == 1)
        {
          return SummonSpBanner.SummonBannerType.kSummonKindLimited;
        }
        if (data.artemisGacha == 1)
        {
          return SummonSpBanner.SummonBannerType.kSummonKindArtemis;
        }
        if (data.guardianGacha == 1)
        {
          return SummonSpBanner.SummonBannerType.kSummonKindGuardian;
        }
        if (data.normalGacha == 1)
        {
          return SummonSpBanner.SummonBannerType.kSummonKindNormal;
        }
        return SummonSpBanner.SummonBannerType.kSummonKindOracle;
      }
    }

    /// <summary>
    /// コスト情報（小召喚、中召喚、大召喚）
    /// </summary>
    public struct CostData
    {
      public int id_;
      public int min_count_;       ///<最小コストの回数
      public int min_amount_;      ///<最小コストの値段
      public int max_count_;       ///<最大コストの回数
      public int max_amount_;      ///<最大コストの値段
      public int item_type_;       ///<アイテムの種類
      public int item_id_;         ///<アイテムのID
      /// <summary>
      /// Chaining to this() zeroes every field first, so a null or empty list leaves all counts and
      /// costs at 0.
      /// </summary>
      public CostData(int id, List<GachaCost> cost) : this()
      {
        id_ = id;
        //エラーハンドリング
        if (cost == null || cost.Count == 0)
        {
          return;
        }
        //cntでソート
        cost.Sort((a, b) => a.cnt - b.cnt);

        min_count_ = cost[0].cnt;
        min_amount_ = cost[0].itemAmount;
        max_count_ = cost[cost.Count - 1].cnt;
        max_amount_ = cost[cost.Count - 1].itemAmount;
        item_type_ = cost[0].itemType;
        item_id_ = cost[0].itemId;
      }
    }
  } // Summon
} // Academy
