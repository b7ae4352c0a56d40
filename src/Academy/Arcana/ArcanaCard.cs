/*
 * Drives the look of one arcana card: its background, frame, rank and weekday sprites, an optional
 * level badge, a weekday particle effect, a pickup highlight and a card image loaded at runtime.
 * Each public entry point that shows a card calls SetFlame for the decoration and
 * SetActiveWeekEffect for the effect, then starts LoadTexture, so the image appears a frame or
 * more after the decoration. Coroutines are started on GameSystem.scene_controller, not on this
 * component. The Texture2D made by LoadTexture is held in load_texture_ and is destroyed by this
 * class when it is replaced, when the card is turned face down and in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy.Arcana
{
  public class ArcanaCard : MonoBehaviour
  {
    /// <summary>
    /// SetFlame adds a two-digit number to these prefixes: with "{1,0:D2}", rank 3 gives
    /// "arcana_cardbg_03" and rank 12 gives "arcana_cardbg_12".
    /// </summary>
    private const string bg_name_ = "arcana_cardbg_";
    private const string frame_name_ = "arcana_cardf_";
    private const string rank_name_ = "card_rank_";
    private const string week_name_ = "week_";
    [SerializeField]
    protected UITexture arcana_tex_;
    [SerializeField]
    protected UISprite bg_sprite_;
    [SerializeField]
    protected UISprite frame_sprite_;
    [SerializeField]
    protected UISprite rank_sprite_;
    [SerializeField]
    protected UISprite week_sprite_;
    [SerializeField]
    protected GameObject lv_obj_;
    [SerializeField]
    protected Academy.Common.SpriteNumber lv_number_;
    [SerializeField]
    protected GameObject week_effect_;
    [SerializeField]
    protected Academy.Common.EffectDepthSet effect_depth_set_;
    [SerializeField]
    protected GameObject help_obj_;
    [SerializeField]
    UILabel garment_num_label_;
    [SerializeField]
    GameObject PickupEffect_obj_;
    [SerializeField]
    TweenAlpha PickupEffect_tween_;

    /// <summary>
    /// LoadTexture sets this texture's name to the full sprite name, so a later load for the same
    /// name can skip the reload.
    /// </summary>
    protected Texture2D load_texture_ = null;
    /// <summary>
    /// Defaults to false, so UpdateArcanaGarmentNum does nothing until a caller sets
    /// is_show_garment to true.
    /// </summary>
    bool is_show_garment_;
    /// <summary>
    /// Set by SetArcanaCard so that CheckPickupEffect knows which suit the card shows; null means
    /// no card.
    /// </summary>
    private ArcanaData arcanaData_ = null;

    /// <summary>
    /// テクスチャ
    /// </summary>
    public UITexture arcana_tex { get { return arcana_tex_; } }

    /// <summary>
    /// エフェクトの表示順
    /// </summary>
    public Academy.Common.EffectDepthSet effect_depth_set { get { return effect_depth_set_; } }

    /// <summary>
    /// 曜日エフェクトのレンダラー
    /// </summary>
    private ParticleSystemRenderer[] week_effect_renderer_list_;
    /// <summary>
    /// Stays null until the first SetActiveWeekEffect call with active true and non-null data;
    /// until then SetWeekEffectSortOrder does nothing.
    /// </summary>
    public ParticleSystemRenderer[] week_effect_renderer_list { get { return week_effect_renderer_list_; } }

    /// <summary>
    /// 説明の表示用ボタンを取得
    /// </summary>
    public GameObject GetHelpObj()
    {
      return help_obj_;
    }

    /// <summary>
    /// カード装備数の表示
    /// </summary>
    public bool is_show_garment
    {
      set { is_show_garment_ = value; }
    }

    /// <summary>
    /// アルカナ取得時のカード作成
    /// </summary>
    public void PossessionArcanaCard(
      int arcana_id
      )
    {
      // The id only chooses a suit; the card is drawn from that suit's entry in arcana_data, and
      // its image is loaded with the lock flag false.
      int arcana_suit = GameSystem.arcana_manager.GetSuit(arcana_id);
      ArcanaData arcana_data = GameSystem.arcana_manager.arcana_data[arcana_suit];
      PossessionArcanaCard(
        arcana_data
        , false
        );
    }

    /// <summary>
    /// アルカナ取得時のカード作成
    /// </summary>
    public void PossessionArcanaCard(
      ArcanaData arcana_data
      , bool lock_arcana
      )
    {
      SetFlame(arcana_data);
      SetActiveWeekEffect(true, arcana_data);
      GameSystem.scene_controller.StartCoroutine(LoadTexture(arcana_data, lock_arcana));
    }

    /// <summary>
    /// アルカナ獲得時のロック
    /// </summary>
    public void LockArcanaCard(
      int lock_arcana_id
      )
    {
      int draw_arcana_suit = GameSystem.arcana_manager.GetSuit(lock_arcana_id);
      ArcanaData draw_arcana = GameSystem.arcana_manager.GetArcanaData(lock_arcana_id);
      // The frame and effect come from the suit's card data, while the image comes from the drawn
      // arcana's own data with the lock flag true.
      ArcanaData card_arcana = GameSystem.arcana_manager.arcana_data[draw_arcana_suit];
      SetFlame(card_arcana);
      SetActiveWeekEffect(true, card_arcana);

      // Clearing load_texture_ first means LoadTexture cannot match a stored name and skip the
      // load, so the image is always loaded again.
      DestroyTexture();
      GameSystem.scene_controller.StartCoroutine(LoadTexture(draw_arcana, true));
    }

    /// <summary>
    /// アルカナカード作成
    /// </summary>
    public void ViewArcanaCard(
      int arcana_id
      )
    {
      ArcanaData arcana_data = GameSystem.arcana_manager.CreateArcanaData(arcana_id);
      SetFlame(arcana_data);
      SetActiveWeekEffect(true, arcana_data);
      GameSystem.scene_controller.StartCoroutine(LoadTexture(arcana_data, false));
    }

    /// <summary>
    /// アルカナカード作成
    /// </summary>
    /// <param name="arcana_data"></param>
    /// <param name="isBattle">バトル中の表示な場合はtrue</param>
    /// <param name="isFriend">フレンドの表示がどうかな場合はtrue</param>
    public void SetArcanaCard(
      ArcanaData arcana_data
      , bool isBattle = false
      , bool isFriend = false
      )
    {
      // A null card shows the card back, stops the pickup highlight and forgets the data, so a
      // later CheckPickupEffect returns early.
      if (arcana_data == null)
      {
        ReverseArcanaCard();
        SetActivePickupEffect(false);
        arcanaData_ = null;
        return;
      }
      SetFlame(arcana_data, isBattle);
      SetActiveWeekEffect(true, arcana_data);
      
      SetActivePickupEffect(false);
      arcanaData_ = arcana_data;
      // A positive dispArcanaId shows another arcana's image, loaded with the lock flag true; in
      // that branch isFriend is ignored, and the frame still comes from arcana_data.
      if (0 < arcana_data.dispArcanaId)
      {
        int dispArcanaId = arcana_data.dispArcanaId;
        ArcanaData dispArcana = GameSystem.arcana_manager.GetArcanaData(dispArcanaId);
        GameSystem.scene_controller.StartCoroutine(LoadTexture(dispArcana, true));
      }
      else
      {
        GameSystem.scene_controller.StartCoroutine(LoadTexture(arcana_data, isFriend));
      }
    }

    /// <summary>
    /// アルカナカードを裏返す
    /// </summary>
    public void ReverseArcanaCard()
    {
      // The loaded image is released before the shared default back texture takes its place.
      DestroyTexture();
      {  // テクスチャ
        arcana_tex_.mainTexture = GameSystem.arcana_manager.GetCardDefaultTexture();
        arcana_tex_.mainTexture.wrapMode = TextureWrapMode.Clamp;
      }
      {  // 各スプライト
        bg_sprite_.gameObject.SetActive(false);
        frame_sprite_.gameObject.SetActive(false);
        rank_sprite_.gameObject.SetActive(false);
        week_sprite_.gameObject.SetActive(false);
      }
      if (lv_obj_ != null) {
        lv_obj_.SetActive(false);
      }
      // With active false the effect is hidden whatever the data is.
      SetActiveWeekEffect(false, null);
    }

    /// <summary>
    /// テクスチャを破棄
    /// </summary>
    public void DestroyTexture()
    {
      if (load_texture_ != null)
      {
        Destroy(load_texture_);
        load_texture_ = null;
      }
    }

    /// <summary>
    /// スプライト一覧を取得
    /// </summary>
    public List<UISprite> GetSprites()
    {
      List<UISprite> sprites = new List<UISprite>();
      sprites.Add(bg_sprite_);
      sprites.Add(frame_sprite_);
      sprites.Add(rank_sprite_);
      sprites.Add(week_sprite_);
      return sprites;
    }

    /// <summary>
    /// 曜日毎のエフェクトの表示・非表示
    /// </summary>
    public void SetActiveWeekEffect(
      bool active
      , ArcanaData arcana
      )
    {
      // The effect is shown only when the data is present and AppGameData.IsWeekEffectActiveDay
      // returns true for it; otherwise it is hidden.
      if(active && arcana != null)
      {
        WeekEffctActive(AppGameData.IsWeekEffectActiveDay(arcana));

        // 初回の場合
        if (null != week_effect_ && null == week_effect_renderer_list_)
        {
          // Passing true includes renderers on inactive children, which matters because the effect
          // object may be hidden at this point.
          week_effect_renderer_list_ = week_effect_.GetComponentsInChildren<ParticleSystemRenderer>(true);
        }
      }
      else
      {
        WeekEffctActive(false);
      }
    }
    public void WeekEffctActive(bool in_active)
    {
      if (week_effect_ == null) return;
      // Skips SetActive when the state would not change.
      if (week_effect_.activeSelf == in_active) return;
      week_effect_.SetActive(in_active);
    }
    /// <summary>
    /// Set active PickupEffect
    /// </summary>
    public void SetActivePickupEffect(bool active) {
      if (PickupEffect_obj_ == null) return;
      PickupEffect_obj_.SetActive(active);
      // Each call puts the effect back at the card's origin; on activation the tween restarts from
      // its first value.
      PickupEffect_obj_.transform.localPosition = Vector3.zero;
      PickupEffect_tween_.enabled = active;
      if (active) {
        PickupEffect_tween_.ResetToBeginning();
      }
    }
    /// <summary>
    /// Check PickupEffect
    /// </summary>
    public void CheckPickupEffect(List<int> suits) {
      if (PickupEffect_obj_ == null) return;
      if (arcanaData_ == null) return;
      GameData.SuitData suitData = GameSystem.arcana_manager.GetSuitData(arcanaData_.suit);
      // The highlight is shown only when the current card's suit id is in the given list, and is
      // hidden otherwise.
      if (suits.Exists(p => p == suitData.id)) {
        SetActivePickupEffect(true);
      } else {
        SetActivePickupEffect(false);
      }
    }

    /// <summary>
    /// アルカナテクスチャの透明度を設定
    /// </summary>
    public void ArcanaTextureAlpha(float alpha)
    {
      arcana_tex_.alpha = alpha;
    }
    /// <summary>
    /// 曜日エフェクトの描画順を設定
    /// </summary>
    public void SetWeekEffectSortOrder(int sort_order)
    {
      if (week_effect_renderer_list_ == null) return;
      // Sort order is set only while the effect is active; a hidden effect keeps its old order.
      if (null == week_effect_ || week_effect_.activeSelf == false) return;

      for (int i = 0; i < week_effect_renderer_list_.Length; ++i)
      {
        week_effect_renderer_list_[i].sortingOrder = sort_order;
      }
    }

    /// <summary>
    /// カード装備数の表示
    /// </summary>
    public void UpdateMyArcanaGarmentNum(int in_suit) {
      // 装備数を取得
      int garment_num = GameSystem.arcana_manager.GetArcanaEquipGarmentNum(in_suit);
      // 装備数を表示
      UpdateArcanaGarmentNum(garment_num);
    }
    /// <summary>
    /// カード装備数の表示
    /// </summary>
    public void UpdateArcanaGarmentNum(int in_garment_num) {
      if (garment_num_label_ == null) return;

      // When display is off, the label keeps whatever state it had before.
      if (!is_show_garment_) return;

      // A count of zero or less hides the label.
      garment_num_label_.gameObject.SetActive(0 < in_garment_num);
      string garment_txt = null;
      // Counts below 10 and from 10 up use different text entries; the label is hidden for zero or
      // less, but its text is still set.
      if (in_garment_num < 10) {
        // 装備数X枚
        GameTextBank.TextTable add_num_table = GameTextBank.GameTextList.GetTable("Common", "COMMON_TEXT_003");
        // The label text is the table text followed by the count, e.g. table text plus "7".
        garment_txt = add_num_table.text + in_garment_num.ToString();

      } else {
        // 装備数XX枚
        GameTextBank.TextTable add_num_table = GameTextBank.GameTextList.GetTable("Common", "COMMON_TEXT_004");
        garment_txt = add_num_table.text + in_garment_num.ToString();
      }
      garment_num_label_.text = garment_txt;
    }

    /// <summary>
    /// カードの装飾部分を表示する
    /// </summary>
    public void SetFlame(ArcanaData arcana_data, bool isBattle = false)
    {
      {
        bg_sprite_.gameObject.SetActive(true);
        frame_sprite_.gameObject.SetActive(true);
        rank_sprite_.gameObject.SetActive(true);
        week_sprite_.gameObject.SetActive(true);
      }

      // Outside battle, a special arcana uses fixed sprite numbers: 03 for background and frame,
      // and 09 for the rank sprite; in battle and for other cards its own rank is used.
      if (GameSystem.arcana_manager.IsSPArcana(arcana_data.id)) {
        // レアカードへ差替え
        if (isBattle) {
          // バトル中はカードランク表示
          bg_sprite_.spriteName = string.Format("{0}{1,0:D2}", bg_name_, arcana_data.rank);
          frame_sprite_.spriteName = string.Format("{0}{1,0:D2}", frame_name_, arcana_data.rank);
          rank_sprite_.spriteName = string.Format("{0}{1,0:D2}", rank_name_, arcana_data.rank);
        } else {
          bg_sprite_.spriteName = string.Format("{0}{1,0:D2}", bg_name_, 3);
          frame_sprite_.spriteName = string.Format("{0}{1,0:D2}", frame_name_, 3);
          rank_sprite_.spriteName = string.Format("{0}{1,0:D2}", rank_name_, 9);
        }
      } else {
        bg_sprite_.spriteName = string.Format("{0}{1,0:D2}", bg_name_, arcana_data.rank);
        frame_sprite_.spriteName = string.Format("{0}{1,0:D2}", frame_name_, arcana_data.rank);
        rank_sprite_.spriteName = string.Format("{0}{1,0:D2}", rank_name_, arcana_data.rank);
      }
      // The week sprite always follows week_type; for example, week_type 2 gives "week_02".
      week_sprite_.spriteName = string.Format("{0}{1,0:D2}", week_name_, arcana_data.week_type);
      // The level badge is optional; when present it is set up by the lv_setup coroutine.
      if (lv_obj_ != null) {
        GameSystem.scene_controller.StartCoroutine(
          lv_setup(arcana_data)
          );
      }
    }
    /// <summary>
    /// レベル設定
    /// </summary>
    private IEnumerator lv_setup(ArcanaData arcana_data)
    {
      // The badge stays hidden for one frame while its number, position and color are set, and is
      // then shown.
      lv_obj_.SetActive(false);
      lv_number_.SetNum(arcana_data.level);

      // Each extra digit moves the badge 10 units left: level 5 gives digit 0 and x 20, while
      // level 120 gives digit 2 and x 0.
      int digit = arcana_data.level.ToString().Length - 1;
      var pos = new Vector3(20f, 60f, 0);
      pos.x -= digit * 10f;
      lv_obj_.transform.localPosition = pos;
      var level_color = GameSystem.arcana_manager.GetLevelColor(arcana_data);
      lv_obj_.GetComponent<UISprite>().color = level_color;
      lv_number_.SetColor(level_color);
      yield return 0;

      lv_obj_.SetActive(true);
    }

    /// <summary>
    /// アルカナテクスチャロード
    /// </summary>
    private IEnumerator LoadTexture(ArcanaData arcana_data, bool lock_arcana)
    {
      // The file is looked up by name, and the texture name adds a prefix; only that prefixed name
      // is compared against load_texture_.
      string name = GameSystem.arcana_manager.GetArcanaCardSpriteName(arcana_data.id, lock_arcana);
      string sprite_name = "ArcanaBookCard " + name;

      // 既に読み込み済みのスプライトでなかった場合
      if (load_texture_ == null || !string.Equals(load_texture_.name, sprite_name))
      {
        // The image is hidden and the old texture destroyed before the load starts, so the old
        // image is not shown while loading.
        arcana_tex_.gameObject.SetActive(false);
        // 読み込み済みスプライトの破棄
        DestroyTexture();
        // Waits until the binder's LoadFile coroutine has finished before the result is checked.
        yield return GameSystem.scene_controller.StartCoroutine(
        GameSystem.binder.LoadFile(
          GameSystem.scene_controller,
          name
          ));

        // If the load fails, an error is logged and the coroutine stops; the image stays hidden
        // and load_texture_ stays null.
        if (! GameSystem.binder.load_files.ContainsKey(name)) {
          Debug.LogError(string.Format("Failed to load file({0})", name));
          yield break;
        }

        // A 0x0 texture with no mip chain is created, and LoadImage then resizes it to the decoded
        // image; Apply(true, true) uploads the data and makes the texture no longer readable.
        load_texture_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
        load_texture_.name = sprite_name;
        load_texture_.LoadImage(GameSystem.binder.load_files[name]);
        load_texture_.Apply(true, true);

        arcana_tex_.mainTexture = load_texture_;
        arcana_tex_.mainTexture.wrapMode = TextureWrapMode.Clamp;
        arcana_tex_.gameObject.SetActive(true);
        // Once the image is decoded, the binder's entry for the file is removed.
        GameSystem.binder.RemoveFile(name);
      } else {
        // When the same image is already loaded, the coroutine only waits one frame.
        yield return null;
      }
    }
    /// <summary>
    /// Releases the loaded image and clears the references to the serialized parts.
    /// </summary>
    public void OnDestroy()
    {
      // テクスチャを破棄
      DestroyTexture();
      arcana_tex_ = null;
      bg_sprite_ = null;
      frame_sprite_ = null;
      rank_sprite_ = null;
      week_sprite_ = null;
      lv_obj_ = null;
      lv_number_ = null;
    }
  }
}
