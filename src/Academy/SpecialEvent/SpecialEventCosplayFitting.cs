/*
 * Drives the try-on panel for the cosplay item selected in the event shop. Init routes the cancel
 * and decision buttons to the controller and the zoom button to this panel, and LoadAvater builds
 * the first avatar texture. Open then fills in the item text and a before/after stat table, and
 * starts LoadAvaterTxture. That coroutine plays a curtain, regenerates the avatar texture with the
 * item, then plays the curtain again. State is shared through cosplay_main_obj_ (select_shop_item,
 * select_shop_index, coodinate_data) and through GameSystem.user.avatar.avatars, which this panel
 * reassigns; the other methods need Init first and must not run after Release nulls the fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Academy;
using Academy.MyRoom;
using Academy.UI;
using API;
using Academy.CharacterAvatar;
using Academy.Common;
namespace Academy.SpecialEvent
{

public class SpecialEventCosplayFitting : MonoBehaviour
{
    /// <summary>
    /// Its active state is is_open, and its depth places the black backdrop one below it and the
    /// curtain one above it.
    /// </summary>
    [SerializeField]
    private UIPanel root_panel_;
    /// <summary>
    /// Texture slots polled by is_ready and emptied in Release.
    /// </summary>
    [SerializeField]
    private List<SetBinderTexture> binders_ = new List<SetBinderTexture>();
    [SerializeField]
    private DecisionButton avater_zoom_button_;
    [SerializeField]
    private UITexture avater_tex_;
    [SerializeField]
    private CharacterCoordinator character_coordinator_;
    [SerializeField]
    private MyRoomZoomAvater zoom_avater_;
    /// <summary>
    /// Parent for the curtain clone, which is put at its origin with unit scale.
    /// </summary>
    [SerializeField]
    private Transform curtain_pos_;
    /// <summary>
    /// Prefab taken from the scene pool the first time LoadAvaterTxture runs.
    /// </summary>
    [SerializeField]
    private Transform curtain_trans_;
    [SerializeField]
    private UILabel product_item_name_;
    [SerializeField]
    private UILabel product_description_;
    [SerializeField]
    private UILabel product_ticket_label_;
    /// <summary>
    /// One row per stat, filled by index in SetCurrentItemName, which builds five rows, so this
    /// list may hold at most five.
    /// </summary>
    [SerializeField]
    private List<ParameterText> product_param_text_ = new List<ParameterText>();
    [SerializeField]
    private DecisionButton product_cancel_button_;
    [SerializeField]
    private DecisionButton product_ticket_button_;
    private SpecialEventController controller_;
    private SpecialEventCosplayObject cosplay_main_obj_;
    /// <summary>
    /// Texture-generation coroutine now running, if any; kept so it can be stopped when a new one
    /// starts or on Release, and cleared by MakeFinish.
    /// </summary>
    private IEnumerator quick_maik;
    /// <summary>
    /// Created on first use and reused for every later try-on.
    /// </summary>
    private Curtain curtain_;

    public bool is_ready
    {
        get
        {
            // A binder counts as settled on success or on error; with no binders this is true.
            return binders_.TrueForAll(p => p.Status == SetBinderTexture.LoadStatus.End || p.Status == SetBinderTexture.LoadStatus.Error);
        }
    }

    public bool is_open
    {
        get
        {
            return root_panel_.gameObject.activeInHierarchy;
        }
    }

    public void Init(SpecialEventCosplayObject main, SpecialEventController ctrl)
    {
        controller_ = ctrl;
        cosplay_main_obj_ = main;
        character_coordinator_.Init(false);
        character_coordinator_.CustomAvatar();
        zoom_avater_.Initialize(); 
        // Cancel and decision go straight to the controller; only the zoom button is handled here.
        product_cancel_button_.SetDelegate(ctrl.OnCosplayFittingCancel);
        product_ticket_button_.SetDelegate(controller_.OnCosplayFittingDecision);
        avater_zoom_button_.SetDelegate(OnAvaterZoomButton);
    }

    public void Release()
    {
        if (binders_ != null)
        {
            for (int i = 0; i < binders_.Count; i++)
            {
                binders_[i].DeleteTexture();
            }
        }
        if (character_coordinator_ != null)
        {
            character_coordinator_.Dispose();
            Destroy(character_coordinator_);
        }
        if (quick_maik != null)
        {
            // Stops an in-flight texture generation so it does not keep running after release.
            StopCoroutine(quick_maik);
        }
        this.product_cancel_button_.DelegateClear();
        this.product_ticket_button_.DelegateClear();
        root_panel_ = null;
        binders_ = null;
        avater_tex_ = null;
        character_coordinator_ = null;
        curtain_pos_ = null;
        product_param_text_ = null;
        product_item_name_ = null;
        product_description_ = null;
        product_ticket_label_ = null;
        product_cancel_button_ = null;
        product_ticket_button_ = null;
        controller_ = null;
        cosplay_main_obj_ = null;
        quick_maik = null;
        curtain_ = null;
    }
    //==============================================
    //
    //		 キャラ画面ロード
    //
    //==============================================

    //キャラクター画像のロード
    public IEnumerator LoadAvater()
    {
        // MakeTex starts only after LoadBind has finished; both coroutines are hosted on
        // cosplay_main_obj_, not on this component, and MakeTex gets no completion callback here.
        yield return cosplay_main_obj_.StartCoroutine(character_coordinator_.LoadBind());
        yield return cosplay_main_obj_.StartCoroutine(character_coordinator_.MakeTex(null));
    }

    public void Open()
    {
        if (!is_open)
        {
            // Puts the black backdrop one depth below the root panel.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, root_panel_.depth - 1, 0.7f, 0);
            root_panel_.gameObject.SetActive(true);
            // The Android back key now triggers the cancel button until Close clears it.
            cosplay_main_obj_.SetAndroidBackKey(product_cancel_button_);
            product_ticket_button_.return_flag = cosplay_main_obj_.select_shop_index;
            SetZoomAvater();
            // SetCoordinateData reads GameSystem.user.avatar.avatars for the "before" values, so
            // it has to run before SetFittingAvater reassigns that list through ReflectionAvatar.
            SetCoordinateData();
            SetFittingAvater();
        }
    }

    public void Close()
    {
        if (is_open)
        {
            root_panel_.gameObject.SetActive(false);
            cosplay_main_obj_.SetAndroidBackKey(null);
        }
    }

    private void SetZoomAvater()
    {
        zoom_avater_.gameObject.SetActive(true);
        avater_zoom_button_.gameObject.SetActive(true);
    }

    private void SetCoordinateData()
    {
        zoom_avater_.gameObject.SetActive(true);
        avater_zoom_button_.gameObject.SetActive(true);
        avater_zoom_button_.SetDelegate(OnAvaterZoomButton);
        SetCurrentItemName();

        EventCosplayInfoAPI.CosplayItem cosplay_item = cosplay_main_obj_.select_shop_item;
        product_item_name_.text = cosplay_item.name;
        product_description_.text = cosplay_item.description;
        // Price with thousands separators, e.g. buyTicket 1500 gives "1,500枚".
        product_ticket_label_.text = string.Format("{0}枚", cosplay_item.buyTicket.ToString("#,0"));
    }

    private void SetFittingAvater()
    {
        //初期化
        cosplay_main_obj_.coodinate_data.to_reflection_id_ = -1;
        // The defaults are id -1 and color 0, and they stay when select_shop_index is negative;
        // the category still comes from the converted item.
        cosplay_main_obj_.coodinate_data.to_reflection_color_ = 0;
        EventCosplayInfoAPI.CosplayItem item = cosplay_main_obj_.select_shop_item;
        Equipment.EquipmentData convert_item = cosplay_main_obj_.ConvertData(item, true);
        int category = convert_item.category;
        //選択中のアイテムが存在している場合は書き換えて
        if (cosplay_main_obj_.select_shop_index >= 0)
        {
            cosplay_main_obj_.coodinate_data.to_reflection_id_ 
                = convert_item.id;

            cosplay_main_obj_.coodinate_data.to_reflection_color_ 
                = convert_item.color;
        }
        // StartCoroutine runs LoadAvaterTxture synchronously up to its first yield, so
        // ReflectionAvatar below runs after input is blocked and the curtain starts, but before
        // the new texture exists.
        int reflection_id = cosplay_main_obj_.coodinate_data.to_reflection_id_;
        int reflection_color = cosplay_main_obj_.coodinate_data.to_reflection_color_;

        //そのアバター画像をロードして、同じ部位のアバターに替えしながら、非同期で画像生成と反映を行う
        StartCoroutine(LoadAvaterTxture(category, reflection_id, reflection_color));
        //仮反映後のアバターをセット
        ReflectionAvatar();
    }

    //仮反映のアバター(オブジェクトを複製した場合参照がずれる)
    private void ReflectionAvatar()
    {
        // Makes the user's avatar set the coordinate data's avatar_list_, so code reading
        // GameSystem.user.avatar.avatars sees the tried-on outfit.
        GameSystem.user.avatar.avatars = cosplay_main_obj_.coodinate_data.avatar_list_;
    }

    /// <summary>
    /// Input is blocked for the whole run: NextLayer here pairs with BackLayer at the end, and the
    /// zoom button leaves its layer until ResetLayer.
    /// </summary>
    private IEnumerator LoadAvaterTxture(int place, int id, int color)
    {
        //操作が出来なくなるようにレイヤーを増やす
        GameSystem.button_controller.NextLayer();
        avater_zoom_button_.OutLayer();
        // The curtain clone is parented under curtain_pos_ and drawn one depth above the root
        // panel so it sits over the avatar.
        if (curtain_ == null)
        {
            //マジックカーテンが生成されていない場合は生成する
            Transform curtain_clone = GameSystem.scene_controller.
                PoolObjectCreate(this.curtain_trans_);
            curtain_clone.parent = curtain_pos_;
            curtain_clone.localPosition = Vector3.zero;
            curtain_clone.localScale = Vector3.one;
            curtain_ = curtain_clone.GetComponent<Academy.Common.Curtain>();
            curtain_.panel.depth = root_panel_.depth + 1;
        }
        //マジックカーテンを開く
        curtain_.CurtainMoveStart();
        // yield return 0 waits one frame per check until the curtain animation ends.
        while (curtain_.is_playing)
        {
            yield return 0;
        }
        // Describes the tried-on piece: the user's sex, the item's category as place, and the
        // item's id and color.
        AvatarData avatar_data = new AvatarData();
        avatar_data.avatar_sex = GameSystem.user.parameter.sex;
        avatar_data.avatar_category_id = place;
        avatar_data.avatar_id = id;
        avatar_data.avatar_color_id = color;
        character_coordinator_.CustomAvatar();
        character_coordinator_.SetAvatarData(avatar_data);
        //キャラクター画像生成の開始
        if (quick_maik != null)
        {
            // A previous generation is stopped first so only one MakeTex runs at a time.
            StopCoroutine(quick_maik);
            quick_maik = null;
        }
        // MakeFinish is passed as the callback and clears quick_maik when generation completes.
        quick_maik = character_coordinator_.MakeTex(this.MakeFinish);
        yield return StartCoroutine(quick_maik);
        yield return 0;
        // The curtain runs a second time after one extra frame, then a half-second wait passes
        // before input is handed back.
        curtain_.CurtainMoveStart();
        while (curtain_.is_playing)
        {
            yield return 0;
        }
        yield return new WaitForSeconds(0.5f);
        GameSystem.button_controller.BackLayer();
        avater_zoom_button_.ResetLayer();
    }

    private void MakeFinish()
    {
        quick_maik = null;
    }

    /// <summary>
    /// Builds the stat comparison: "before" is the user's current total, and "after" swaps the stat
    /// of the piece now worn in the item's category for the item's stat.
    /// </summary>
    private void SetCurrentItemName()
    {
        Equipment.EquipmentData data = cosplay_main_obj_.ConvertData(cosplay_main_obj_.select_shop_item,true);
        AvatarData avater = GameSystem.user.avatar.avatars[data.category];
        // The worn piece is the first equipment entry whose category, id and color match the
        // user's avatar in that category; with no match, a new EquipmentData is compared instead.
        List<Equipment.EquipmentData> current_list = AppGameData.temporary.equipment_data_list
            .Where(d => d.category == avater.avatar_category_id)
            .Where(d => d.id == avater.avatar_id)
            .Where(d => d.color == avater.avatar_color_id)
            .ToList();
        Equipment.EquipmentData current_data;
        if (current_list.Count > 0)
        {
            current_data = current_list[0];
        }
        else
        {
            current_data = new Equipment.EquipmentData();
        }

        // Rows are built in a fixed order, type 0 to 4, and matched to product_param_text_ by
        // index.
        var list = new List<ParameterTextData>();
        list.Add(GetParameterText(current_data.mp, data.mp, 0));
        list.Add(GetParameterText(current_data.agi, data.agi, 1));
        list.Add(GetParameterText(current_data.propecy, data.propecy, 2));
        list.Add(GetParameterText(current_data.protection, data.protection, 3));
        list.Add(GetParameterText(current_data.addPp, data.addPp, 4));

        for (int i = 0; i < product_param_text_.Count; i++)
        {
            product_param_text_[i].name.text = list[i].name;
            product_param_text_[i].before.text = list[i].before;
            product_param_text_[i].after.text = list[i].after;
            // A positive line_pt turns on an eight-way outline of that width on both axes; zero
            // turns the effect off.
            if (list[i].line_pt > 0)
            {
                product_param_text_[i].after.effectStyle = UILabel.Effect.Outline8;
                product_param_text_[i].after.effectDistance = new Vector2(list[i].line_pt, list[i].line_pt);
                product_param_text_[i].after.effectColor = list[i].line_color;
            }
            else
            {
                product_param_text_[i].after.effectStyle = UILabel.Effect.None;
            }
        }
    }

    /// <summary>
    /// type picks the stat label and the user's total for it, and after = before - current_value +
    /// next_value; e.g. total speed 120, worn piece 10, item 15 gives after 125 and a difference of
    /// +5, so the after text gets the gain color and a 2-point outline.
    /// </summary>
    private ParameterTextData GetParameterText(int current_value, int next_value, int type)
    {
        var return_data = new ParameterTextData();
        var function_data = new ParameterTextData();
        string name = string.Empty;
        int before = 0;
        // NGUI color tags: name and before are black, and "[-]" closes the tag to restore the
        // previous color.
        string color_code_bf = "[000000]";
        string color_code_af = "[-]";
        switch (type)
        {
            case 0:
                name = "最大MP";
                before = GameSystem.user.GetTotalMP();
                break;
            case 1:
                name = "素早さ";
                before = GameSystem.user.GetTotalSpeed();
                break;
            case 2:
                name = "予知力";
                before = GameSystem.user.GetTotalProphecy();
                break;
            case 3:
                name = "神加護";
                before = GameSystem.user.GetTotalProtection();
                break;
        }
        int after = before - current_value + next_value;
        var color_code_af_fin = this.GetColorCode(next_value - current_value);
        function_data = this.GetColorData(next_value - current_value);
        return_data.name = string.Format("{0}{1}{2}",color_code_bf,name,color_code_af);
        return_data.before = string.Format("{0}{1}{2}", color_code_bf, before,color_code_af);
        return_data.after = string.Format("{0}{1}{2}",color_code_af_fin,after, color_code_af);
        return_data.line_color = function_data.line_color;
        return_data.line_pt = function_data.line_pt;
        return return_data;
    }

    /// <summary>
    /// Text color tag by the sign of the stat change: one for a gain, one for a loss, black when
    /// unchanged.
    /// </summary>
    private string GetColorCode(int value)
    {
        if(value > 0)
        {
            return "[00FFFF]";
        }
        if(value < 0)
        {
            return "[a00000]";
        }
        return "[000000]";
    }

    /// <summary>
    /// Outline by sign: a gain gets a dark 2-point outline, a loss a light 1-point one, and no
    /// change gets 0, which SetCurrentItemName treats as no outline.
    /// </summary>
    private ParameterTextData GetColorData(int value)
    {
        var data = new ParameterTextData();
        if (value > 0)
        {
            data.line_color = new Color(0.25f, 0.25f, 0.25f);
            data.line_pt = 2;
        }
        else if(value < 0)
        {
            data.line_color = new Color(0.749f, 0.705f, 0.705f);
            data.line_pt = 1;
        }
        else
        {
            data.line_color = default(Color);
            data.line_pt = 0;
        }
        return data;
    }

    /// <summary>
    /// Opens the zoom view on the avatar texture and moves the backdrop just below the zoom panel;
    /// OnAvaterZoomEnd moves it back below the root panel.
    /// </summary>
    private void OnAvaterZoomButton(int flag)
    {
        zoom_avater_.ZoomAvaterActive(this.avater_tex_,this.OnAvaterZoomEnd);
        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, zoom_avater_.zoom_panel.depth - 1, 0.7f, 0);
    }

    private void OnAvaterZoomEnd(int flag)
    {
        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, root_panel_.depth - 1, 0.7f, 0);
    }
    /// <summary>
    /// Display strings and outline style for one stat row; line_pt defaults to 1, but GetColorData
    /// always sets it.
    /// </summary>
    [Serializable]
    private class ParameterTextData
    {
        public string name;
        public string before;
        public string after;
        public Color line_color = default(Color);
        public int line_pt = 1;
    }

    /// <summary>
    /// Label trio for one stat row, wired in the inspector.
    /// </summary>
    [Serializable]
    private class ParameterText
    {
        public UILabel name;
        public UILabel before;
        public UILabel after;
    }
}
}
