/*
 * A Unity button component for one arcana card, shared by three screens: the battle screen, the
 * member-select screen and the grimoire screen. Start finds the current scene controller by trying
 * casts, and SetData picks either an arcana-select UI or a member-select UI from an int type.
 * Clicks and the popup callbacks pass the button to that UI and show the batch icon according to
 * the returned flag. A resting card opens a recovery popup on a new button layer over a black
 * fade, and both popup callbacks undo that fade and layer. Update refreshes the label and effects,
 * moves the card with the pointer during a swipe, and opens a detail view after a steady long
 * press.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.ArcanaBattle
{
  /// <summary>
  /// アルカナ選択ボタン
  /// </summary>
  [AddComponentMenu("ArcanaBattle/ArcanaBattleSelectButton")]
  public class ArcanaBattleSelectButton :Academy.Arcana.ArcanaButton
  {
    /// <summary>
    /// Text-bank scene used by OpenRecoveryPop, except when the current scene id is 22, which reads
    /// from the "Story" table instead.
    /// </summary>
    private const  string TextBankSceneName = "Battle";
    /// <summary>
    /// Stored as an int in type_ by SetData. Select and TeamSelect read the battle controller,
    /// Grimoire reads the grimoire controller, and TeamList or any other value reads the
    /// member-select controller.
    /// </summary>
    public enum Type
    {
      Select = 0,
      TeamSelect,
      TeamList,
      Grimoire,
    }

    /// <summary>
    /// Optional label. Update rewrites it every frame with the card's eval point, or "0" when no
    /// card is set.
    /// </summary>
    [SerializeField]
    UILabel eval_point = null;

    /// <summary>
    /// バッチアイコン
    /// </summary>
    [SerializeField]
    UISprite batch_icon_ = null;


    /// <summary>
    /// 週間ブーストエフェクト
    /// </summary>
    [SerializeField]
    GameObject week_effect_ = null;

    /// <summary>
    /// 連続タップ用ドラッグビュー
    /// </summary>
    [SerializeField]
    Academy.UI.CustomDragScrollView drag_scroll_;

    /// <summary>
    /// ドラックビュー
    /// </summary>
    [SerializeField]
    UIDragScrollView scrl_view_  = null;
    public UIDragScrollView scrl_view { get{ return scrl_view_; } }

    /// <summary>
    /// 手動で選択(フリックなどで選択できるように)
    /// </summary>
    [SerializeField]
    bool is_manual_select_ = false;

    /// <summary>
    /// バトル用コントローラ
    /// </summary>
    ArcanaBattleController battle_ = null;

    /// <summary>
    /// バトルメンバー選択用コントローラ
    /// </summary>
    BattleMemberSelectController memsel_ = null;

    /// <summary>
    /// 書庫メンバー選択用コントローラ
    /// </summary>
    GrimoireMemberSelectController grimoire_ = null;

    /// <summary>
    /// バトル用アルカナ選択UI
    /// </summary>
    BattleArcanaSelect arcana_select_ = null;

    /// <summary>
    /// バトルメンバー選択用UI
    /// </summary>
    BattleMemberSelect member_select_ = null;

    /// <summary>
    /// オートか？
    /// </summary>
    bool is_auto_ = false;
    /// <summary>
    /// When true, Click only offers the recovery popup for a resting card and never selects it, and
    /// the popup callbacks skip reselecting. loadCard sets this on the buttons it prepares.
    /// </summary>
    public bool is_auto { get{ return is_auto_; } set{ is_auto_ = value;} }

    /// <summary>
    /// プレスして移動した時にカード入れ替えを行うかどうか
    /// </summary>
    bool is_press_move_ = false;

    /// <summary>
    /// プレスして移動してるか
    /// </summary>
    bool is_press_ = false;

    /// <summary>
    ///  指に追従させる親Transform
    /// </summary>
    Transform parent_obj_ = null;

    /// <summary>
    /// プレスした時間
    /// </summary>
    float press_time_ = 0;
    
    /// <summary>
    /// マウスポジション
    /// </summary>
    Vector3 old_mouse_pos = Vector3.zero;
    /// <summary>
    /// Sampled once a press has lasted over one second, then compared with old_mouse_pos to decide
    /// whether the finger stayed in place.
    /// </summary>
    Vector3 current_mouse_pos = Vector3.zero;

    /// <summary>
    /// When false, the card does not follow the pointer, even while a swipe press is active.
    /// </summary>
    public bool is_tracking = true;

    //スワイプできるかどうか
    bool is_swipe_ = false;

    //ボタンのインデックス
    public int index { get; set; }
    
    //親の座標
    public Vector3 local_pos { get {return parent_obj_.transform.localPosition; } }

    //一覧のオブジェクトか？
    bool list_ist_obj_ = false;
    public bool list_ist_obj { get{ return list_ist_obj_; } set{ list_ist_obj_ = value;} }

    // 一覧の大元
    public Transform list_parent { get; set; }

    //ボタンをロックしているかどうか
    bool button_lock_ = false;
    /// <summary>
    /// When true, Update returns at once, so the label, week effect, pointer tracking and
    /// long-press detail all stop updating.
    /// </summary>
    public bool button_lock { get{ return button_lock_; } set{ button_lock_ = value;} }

    /// <summary>
    /// 現在何ページ目か？
    /// </summary>
    public int page_num { get; set; }

    /// <summary>
    /// バトルアルカナ選択
    /// </summary>
    public BattleArcanaSelect _BattleArcanaSelect = null;

    /// <summary>
    /// データを設定
    /// </summary>
    /// <param name="type"></param>
    public void SetData( int type = 0 )
    {
      // The cast below assumes GameSystem.scene_controller matches the type given. A mismatched
      // controller makes the cast throw InvalidCastException.
      type_ = type;

      if( type_ == (int)Type.Select || type_ == (int)Type.TeamSelect )
      {
        var btl = (ArcanaBattleController)GameSystem.scene_controller;
        arcana_select_ = btl.arcana_select;
      }
      else if( type_ == (int)Type.Grimoire )
      {
        var mod = (GrimoireMemberSelectController)GameSystem.scene_controller;
        arcana_select_ = mod.arcanaSelect();
      }
      else
      {
        var mem = (BattleMemberSelectController)GameSystem.scene_controller;
        member_select_  = mem.member_select();
      }

    }

    /// <summary>
    /// クリック
    /// </summary>
    public override void Click()
    {
      // Taps on an empty slot are ignored, and so are all taps once SetSwipe has run.
      if( arcana_data == null ) return;

      // スワイプしてるのでクリック無効
      if( is_swipe_ ) return;

      // In auto mode a tap can only open the recovery popup. Otherwise the card is selected unless
      // _BattleArcanaSelect already reports it as selected.
      if( is_auto_ )
      {
        RestRecoveryOpen();
      }
      else if( (arcana_data != null) &&
               ( (_BattleArcanaSelect == null) || (_BattleArcanaSelect.isSelected(arcana_data) == false) ) )
      {
        Select();
      }
    }

    /// <summary>
    /// 押した
    /// </summary>
    public override void Press()
    {
      // Restarts the long-press timer and records where the press began, for the hold check in
      // Update.
      base.Press();
      is_press_      = true;
      press_time_    = 0;

      old_mouse_pos  = Input.mousePosition;
    }

    /// <summary>
    /// 離した
    /// </summary>
    public override void Release()
    {
      base.Release();
      // Clearing is_press_ stops the long-press timer in Update. press_time_ itself is reset on
      // the next Press.
      is_press_      = false;
      
      old_mouse_pos  = Vector3.zero;
    }

    /// <summary>
    /// スワイプ登録
    /// </summary>
    public void SetSwipe()
    {
      // Once these delegates are registered and is_swipe_ is set, Click ignores taps and presses
      // go through PushPress and PushRelease.
      SetPressDelegate( PushPress );
      SetReleaseDelegate( PushRelease );
      is_swipe_ = true;
      
      // The cached parent is what TrackingToMouse moves and what local_pos reads. Reading
      // local_pos before SetSwipe dereferences null.
      parent_obj_       = transform.parent;
    }

    /// <summary>
    /// 選択中を削除
    /// </summary>
    public void SerectRemove()
    {
      // Goes through SetBatch, so set_batch_ is also marked and Start will not touch the icon
      // afterwards.
      SetBatch( false );
    }

    /// <summary>
    /// 選択する
    /// </summary>
    public void Select()
    {
      var id = arcana_data.id;

      // The popup opens only for a resting card whose icon is off, on an arcana-select screen. For
      // example, a resting card that already shows the icon goes to the else branch and is toggled
      // directly.
      var is_rest = GameSystem.arcana_manager.IsRest( id );
      if( is_rest && (batch_icon_.enabled == false) && (member_select_ == null) && (arcana_select_ != null))
      {
        OpenRecoveryPop();
      }
      else
      {
        if( arcana_select_ != null )
        {
          // The UI's return value decides the icon, so the icon always mirrors that UI's selection
          // state for this button.
          var active = arcana_select_.Select( this );
          SetBatch( active );
        }
        else if( member_select_ != null )
        {
          var active = member_select_.Select( this );
          SetBatch( active );
        }
      }
    }

    /// <summary>
    /// スクロールビューを登録
    /// </summary>
    /// <param name="scroll_view"></param>
    public void SetParentScrollView( UIScrollView scroll_view )
    {
      // Forwards to the custom drag view, so repeated taps on the card can still drag the parent
      // list.
      drag_scroll_.SetParentScrollView( scroll_view );
    }

    /// <summary>
    /// Auto-mode path: the popup opens only for a resting card and only when no _BattleArcanaSelect
    /// is assigned.
    /// </summary>
    void RestRecoveryOpen()
    {
      var id = arcana_data.id;
      var is_rest = GameSystem.arcana_manager.IsRest( id );
      if( is_rest && (_BattleArcanaSelect == null) )
      {
        OpenRecoveryPop();
      }
    }


    /// <summary>
    /// 回復ポップアップ オープン
    /// </summary>
    void OpenRecoveryPop()
    {
      // Each NextLayer here is matched by BackLayer in RestSelect or CanselSelect, so every opened
      // popup must end in one of those callbacks.
      GameSystem.button_controller.NextLayer();
      GameSystem.fade_controller.BackOn( UI.FadeController.BackType.kBlack,
                                         14,
                                         14, 0.7f, 0 );
      // Start sets at most one of battle_, grimoire_ and memsel_, because its casts stop at the
      // first success. The first one that is non-null decides which popup is used.
      if( battle_ != null )
      {
        battle_.chara_popup.Hide( BattleObjectBase.HideStates.Display );
        battle_.arcana_select.setActiveColliders( false );
      }
      else if( grimoire_ != null )
      {
        grimoire_.chara_popup.Hide( BattleObjectBase.HideStates.Display );
        grimoire_.arcanaSelect().setActiveColliders( false );
      }
      else if( memsel_ != null )
      {
        memsel_.chara_popup.Hide( BattleObjectBase.HideStates.Display );
      }

      string text;

      /// シーン22かそうでないかでテキストの取得先を判定
      if (GameSystem.scene_manager.current_scene_id == 22) {
        GameTextBank.TextTable tbl = GameTextBank.GameTextList.GetTable ("Story", "BATTLE_TEXT_27");
        text = tbl.text;
      } else {
        GameTextBank.TextTable tbl = GameTextBank.GameTextList.GetTable(TextBankSceneName,"BATTLE_TEXT_27");
        text = tbl.text;

        var enemy_id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
        if( GameSystem.arcana_manager.IsJackmanBattle(enemy_id) ) {
          text = GameTextBank.GameTextList.GetTable( TextBankSceneName,"BATTLE_TEXT_27_VISCONTI" ).text;
        }
      }
      var text2 = 30;
      

      if( battle_ != null )
      {
        battle_.chara_popup.SetDataPopup( text,
                                          true,
                                          RestSelect,
                                          CanselSelect,
                                          null,
                                          true,
                                          true,
                                          false,
                                          true,
                                          text2
                                          );

      }
      else if( grimoire_ != null )
      {
        // The grimoire screen also disables its battle-member colliders while the popup is open.
        // Both callbacks turn them back on.
        grimoire_.arcanaSelect().SetEnabledBattleMemberCollider( false );
        grimoire_.chara_popup.SetDataPopup( text,
                                            true,
                                            RestSelect,
                                            CanselSelect,
                                            null,
                                            true,
                                            true,
                                            false,
                                            true,
                                            text2
                                            );
      }
      else if( memsel_ != null )
      {
        memsel_.chara_popup.SetDataPopup( text,
                                          true,
                                          RestSelect,
                                          CanselSelect,
                                          null,
                                          true,
                                          true,
                                          false,
                                          true,
                                          text2
                                          );
      }
    }
    
    /// <summary>
    /// 休息選択時
    /// </summary>
    void RestSelect()
    {
      // Tears down in reverse: removes the fade, hides the popup, restores colliders and returns
      // the button layer, and only then starts recovery.
      GameSystem.fade_controller.BackOff( UI.FadeController.BackType.kBlack );
      
      if( battle_ != null )
      {
        battle_.chara_popup.Hide( BattleObjectBase.HideStates.Hide );
        battle_.arcana_select.setActiveColliders( true );
      }
      else if( grimoire_ != null )
      {
        grimoire_.chara_popup.Hide( BattleObjectBase.HideStates.Hide );
        grimoire_.arcanaSelect().SetEnabledBattleMemberCollider( true );
        grimoire_.arcanaSelect().setActiveColliders( true );
      }
      else if( memsel_ != null )
      {
        memsel_.chara_popup.Hide( BattleObjectBase.HideStates.Hide );
      }
      GameSystem.button_controller.BackLayer();
      
      
      if( arcana_select_ != null )
      {
        // The coroutine runs on this component, so Unity stops it if this button is disabled or
        // destroyed.
        StartCoroutine( arcana_select_.RestRecover( arcana_data.id ) );
      }
      else
      {
        StartCoroutine( member_select_.RestRecover( arcana_data.id ) );
      }
      
      // 自動だったらそのまま。
      if( is_auto_ == false )
      {
        // Outside auto mode the card is reselected after recovery, and the returned flag sets the
        // batch icon.
        bool active;
        if( arcana_select_ != null )
        {
          active = arcana_select_.Select( this );
        }
        else
        {
          active = member_select_.Select( this );
        }
        
        SetBatch(active);
      }
    }
    
    /// <summary>
    /// キャンセル選択時
    /// </summary>
    void CanselSelect()
    {
      // Same teardown as RestSelect, but no recovery runs. In manual mode the card is still
      // selected through the UI.
      GameSystem.fade_controller.BackOff( UI.FadeController.BackType.kBlack );
      
      
      if( battle_ != null )
      {
        battle_.chara_popup.Hide( BattleObjectBase.HideStates.Hide );
        battle_.arcana_select.setActiveColliders( true );
      }
      else if( grimoire_ != null )
      {
        grimoire_.chara_popup.Hide( BattleObjectBase.HideStates.Hide );
        grimoire_.arcanaSelect().SetEnabledBattleMemberCollider( true );
        grimoire_.arcanaSelect().setActiveColliders( true );
      }
      else if( memsel_ != null )
      {
        memsel_.chara_popup.Hide( BattleObjectBase.HideStates.Hide );
      }
      GameSystem.button_controller.BackLayer();
      
      // 自動だったらそのまま。
      if( is_auto_ == false )
      {
        bool active;
        if( arcana_select_ != null )
        {
          active = arcana_select_.Select( this );
        }
        else
        {
          active = member_select_.Select( this );
        }
        
        SetBatch(active);
      }
    }

    
    /// <summary>
    /// バッチのセット
    /// </summary>
    public void SetBatch( bool active )
    {
      // Marks the icon as set explicitly, so a later Start does not hide it.
      set_batch_ = true;
      batch_icon_.enabled = active;
    }

    /// <summary>
    /// バッチの描画深度を設定
    /// </summary>
    public void SetBatchDepth( int depth )
    {
      // Sets the draw order of the batch icon only.
      batch_icon_.depth = depth;
    }

    /// <summary>
    /// 押した時
    /// </summary>
    private void PushPress()
    {
      // Only slots holding a card on screens with manual selection react. is_press_move_ then
      // makes Update move the card with the pointer.
      if( arcana_data == null ) return;
      // 手動選択でなければなにもしない
      if( is_manual_select_ == false ) return;
      
      is_press_move_ = true;
      if( arcana_select_ != null )
      {
        // Tells the UI which slot index is being dragged.
        arcana_select_.SwipeCard( index );
      }
      else
      {
        member_select_.SwipeCard( index );
      }
    }
    
    /// <summary>
    /// 離した時
    /// </summary>
    private void PushRelease()
    {
      if( arcana_data == null ) return;
      // 手動選択でなければなにもしない
      if( is_manual_select_ == false ) return;
      
      // Ending the press stops the tracking in Update and asks the UI to re-sort around this
      // index.
      is_press_move_ = false;
      if( arcana_select_ != null )
      {
        arcana_select_.Sort( index );
      }
      else if( member_select_ != null )
      {
        member_select_.Sort( index );
      }
    }

    /// <summary>
    /// 指に追従する
    /// </summary>
    void TrackingToMouse()
    {
      // Moves the parent transform rather than the button, so the whole card follows the pointer
      // in world space.
      var wpoint = GameSystem.scene_controller.main_camera.ScreenToWorldPoint(Input.mousePosition);
      parent_obj_.position = wpoint;
    }

    /// <summary>
    /// 開始
    /// </summary>
    void Start()
    {
      // Each cast that throws falls through to the next candidate. A null scene controller casts
      // without error, so battle_ simply stays null.
      try
      {
        battle_ = (ArcanaBattleController)GameSystem.scene_controller;
      }
      catch
      {
        try
        {
          memsel_ = (BattleMemberSelectController)GameSystem.scene_controller;
        }
        catch
        {
          try
          {
            grimoire_ = (GrimoireMemberSelectController)GameSystem.scene_controller;
          }
          catch
          {
          }
        }
      }

      // The icon starts hidden unless SetBatch ran before Start.
      if( true != set_batch_ ) batch_icon_.enabled = false;

      // Passing true includes inactive children, so renderers are found even while week_effect_ is
      // inactive.
      attribute_renderer_list_ = week_effect_.GetComponentsInChildren<ParticleSystemRenderer>(true);
    }

    /// <summary>
    /// 属性マークのエフェクト表示
    /// </summary>
    public void SetDisplayAttributeEffect(bool is_disp)
    {
      // Does nothing before Start has cached the renderers, or after OnDestroy has cleared them.
      if( null == attribute_renderer_list_ ) return;

      foreach( var particle in attribute_renderer_list_ )
      {
        // Writes only when the state differs, which avoids redundant renderer toggles.
        if( particle.enabled != is_disp ) particle.enabled = is_disp;
      }
    }
    
    /// <summary>
    /// Sets up the button on the given prefab, not this one: it resets the scale, turns on auto
    /// mode, sets the rest state, loads the data and checks the pickup effect against suits.
    /// </summary>
    public void loadCard( int arcana_id, Transform prefab, List<int> suits )
    {
      prefab.localScale = Vector3.one;
      
      var button = prefab.GetComponent<ArcanaBattleSelectButton>();
      button.is_auto = true;
      
      Academy.Arcana.BattleArcanaData data;
      
      
      // A card's data is looked up through its suit. For example, an id whose suit is 3 loads
      // arcana_data[3], while a negative id such as -1 gives null data and leaves the slot empty.
      if( 0 <= arcana_id )
      {
        var suit = GameSystem.arcana_manager.GetArcanaData(arcana_id).suit;
        data = GameSystem.arcana_manager.arcana_data[suit];
      }
      else
      {
        data = null;
      }
      
      button.SetRest();
      button.SetData (data, false, false);
      button.CheckPickupEffect( suits );
    }


    /// <summary>
    /// 毎フレームの更新
    /// </summary>
    void Update()
    {
      // ボタンがロックされている
      if( button_lock_ ) return;

      if (eval_point != null) {
        if (arcana_data != null) {
          eval_point.text = arcana_data.eval_point.ToString ();
        }
        else {
          eval_point.text = "0";
        }
      }

      // With no card the week effect is hidden, and tracking and long press are skipped.
      if( arcana_data == null )
      {
        week_effect_.SetActive(false);
        return;
      }


      // 押した時に移動させる
      if( (is_press_move_ == true) && (is_tracking == true) )
      {
        TrackingToMouse();
      }
      
      
      // 一定時間以上押していてマウスがずれていないなら詳細を表示
      if( is_press_ == true )
      {
        // 押している時間を加算
        press_time_ += Time.deltaTime;
        // After more than one second of holding, the detail view opens if the pointer is within 24
        // pixels of where the press began. For example, a press at (100,100) that is now at
        // (110,115) is about 18 away, so the view opens. A larger drift keeps the timer running
        // and the check repeats every frame.
        if( 1.0f < press_time_ )
        {
          // 押し時の位置と現在の位置を調べてズレていなければ詳細表示
          current_mouse_pos = Input.mousePosition;
          var sa = Vector3.Distance(old_mouse_pos, current_mouse_pos);
          if( Mathf.Abs(sa) < 24f )
          {
            // 押している時間リセット
            press_time_ = 0;
            is_press_   = false;
            // 詳細ウィンドウ表示
            if( arcana_select_ != null )
            {
              // The layer is pushed before the detail view opens and popped by its close callback.
              // PushRelease then ends any swipe drag.
              GameSystem.button_controller.NextLayer();
              arcana_select_.CreateArcanaDetail( arcana_data, ()=>{ GameSystem.button_controller.BackLayer(); } );
              PushRelease();
            }
            else if( member_select_ != null )
            {
              GameSystem.button_controller.NextLayer();
              member_select_.CreateArcanaDetail( arcana_data, ()=>{ GameSystem.button_controller.BackLayer(); } );
              PushRelease();
            }
          }
        }
      }

    }

    /// <summary>
    /// 週間ブーストエフェクトを表示
    /// </summary>
    public void SetWeekEffectActive(bool in_active)
    {
      // True shows the effect only when IsWeekEffectActive says so. False always hides it. Both
      // branches write only on a change.
      if (in_active) {
        var is_active = IsWeekEffectActive ();
        if (week_effect_.activeSelf != is_active) {
          week_effect_.SetActive (is_active);
        }
      } else {
        if (week_effect_.activeSelf) {
          week_effect_.SetActive (false);
        }
      }
    }

    /// <summary>
    /// バッチアイコンの表示状態を返す
    /// </summary>
    public bool IsBatchIconActive()
    {
      return batch_icon_.enabled;
    }

    /// <summary>
    /// 週間ブーストエフェクト表示状態を返す
    /// </summary>
    public bool IsWeekEffectActive()
    {
      // Without a card there is no boost, so this returns false without asking the manager.
      if (arcana_data == null)
        return false;
      return GameSystem.arcana_manager.IsWeekUp(arcana_data.id);
    }

    /// <summary>
    /// 破棄時 
    /// </summary>
    public override void OnDestroy()
    {
      // Base cleanup runs first, then all serialized and cached references are dropped.
      base.OnDestroy();

      eval_point = null;
      batch_icon_      = null;
      week_effect_     = null;
      drag_scroll_     = null;
      scrl_view_       = null;
      battle_          = null;
      memsel_          = null;
      grimoire_        = null;
      arcana_select_   = null;
      member_select_   = null;
      parent_obj_      = null;
      _BattleArcanaSelect   = null;

      attribute_renderer_list_ = null;
    }

    /// <summary>
    /// 選択タイプ
    /// </summary>
    int type_ = (int)Type.Select;
    
    /// <summary>
    /// Filled in Start from week_effect_'s children and read by SetDisplayAttributeEffect.
    /// </summary>
    ParticleSystemRenderer [] attribute_renderer_list_;

    ParticleSystem [] attribute_animator_list_;

    /// <summary>
    /// バッチ設定済みか
    /// </summary>
    bool set_batch_ = false;
  }
}
