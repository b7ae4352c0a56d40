/*
 * Plays the summon result sequence for a gacha draw. Initialize starts TextureLoad, which loads
 * the binder textures and effect assets, creates every effect instance through EffectDataSet and
 * sets texture_load_flag; only after that can SummonStart take the server result, derive the
 * rarity flags and sprite name lists, start decoding textures and show the tap-wait frame with the
 * Marseille popup. From then on state_ drives a single state machine: Update calls eight per-state
 * methods each frame, most of which return unless state_ matches, while button taps, coroutines
 * and iTween callbacks named by string move state_ forward. Card textures are held in two-slot
 * arrays indexed by arcana_view_count_ % 2, and the sequence finishes in EndSummonEffect, which
 * restores the header, launcher and BGM volume, destroys the decoded textures and shows the summon
 * list view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Common;
using Academy.UI;
using PathologicalGames;
using CRI;
using Academy.Arcana;


namespace Academy.Summon
{
    using GameData = Academy.Common.GameData;

    /// <summary>
    /// 召喚演出ビュー.
    /// </summary>
    public class SummonEffectView : MonoBehaviour
    {
        /// <summary>
        /// ステート
        /// </summary>
        private enum SummonState
        {
            /// <summary>
            /// タップ待ち.
            /// </summary>
            TapWait = 0,
            /// <summary>
            /// フェードインの終了を待つ.
            /// </summary>
            FadeInWait,
            /// <summary>
            /// 演出切替中.
            /// </summary>
            SquareChange,
            /// <summary>
            /// アルカナ入手のポップ演出.
            /// </summary>
            ArcanaPopEffect,
            /// <summary>
            /// アルカナ入手の演出
            /// </summary>
            ArcanaArrivalEffect,
            /// <summary>
            /// アルカナ入手画像表示
            /// </summary>
            ArcanaTextureView,
            /// <summary>
            /// 召喚演出終了
            /// </summary>
            EndSummon,
            /// <summary>
            /// 召喚前のアルカナ.
            /// </summary>
            ConfrimAnima,
            /// <summary>
            /// SSランク入手まち.
            /// </summary>
            SsRareWait,
            /// <summary>
            /// SP召喚. SPアルカナカットイン
            /// </summary>
            SPArcanaCutIn,
            /// <summary>
            /// SP召喚. SPアルカナ進化アニメーション
            /// </summary>
            SPArcanaEvolutionAnima,
            /// <summary>
            /// SP召喚. SPアルカナ拡大アニメーション.
            /// </summary>
            SPArcanaScaleAnima,
            /// <summary>
            /// SP召喚. SPアルカナ解放ポップアップ.
            /// </summary>
            SPArcanaPopup,
        }

        /// <summary>
        /// 週効果表記.
        /// </summary>
        private const string week_name_ = "week_";     // 週のスプライト名.

        /// <summary>
        /// アルカナのパラメーターオブジェクト
        /// </summary>
        [System.Serializable]
        private class ArcanaParamObj
        {
            /// <summary>
            /// アルカナのパラメーターオブジェクト
            /// </summary>
            public GameObject arcana_param_obj_ = null;
            /// <summary>
            /// アルカナのそれぞれわかれているスートラベル.
            /// </summary>
            public UILabel arcana_suit_label_ = null;
            /// <summary>
            /// アルカナのそれぞれわかれている名前ラベル.
            /// </summary>
            public UILabel arcana_name_label_ = null;
            /// <summary>
            /// アルカナのそれぞれわかれている方位ラベル.
            /// </summary>
            public UISprite arcana_rank_sprite_ = null;
            /// <summary>
            /// アルカナのそれぞれわかれている方位結果ラベル.
            /// </summary>
            public UILabel arcana_degree_label_ = null;
            /// <summary>
            /// アルカナのそれぞれわかれている説明ラベル.
            /// </summary>
            public UILabel arcana_description_label_ = null;
            /// <summary>
            /// アルカナの週.
            /// </summary>
            public UISprite week_sprite_ = null;
            /// <summary>
            /// アルカナの週ベース.
            /// </summary>
            public UISprite week_base_sprite_ = null;
        }
        /// <summary>
        /// マルセイユのポップアップ表示オブジェクト
        /// </summary>
        [System.Serializable]
        private class MarseilleParamObj
        {
            /// <summary>
            /// マルセイユのポップアップ
            /// </summary>
            public GameObject marseille_popup_ = null;
            /// <summary>
            /// マルセイユのラベル
            /// </summary>
            public UILabel marseille_label_ = null;
            /// <summary>
            /// マルセイユのテクスチャー
            /// </summary>
            public UITexture marseille_texture_ = null;
            /// <summary>
            /// タップテキストのオブジェクト
            /// </summary>
            public GameObject tap_text_obj_ = null;
            /// <summary>
            /// バルーンのオブジェクト
            /// </summary>
            public GameObject balloon_obj_ = null;
            /// <summary>
            /// マルセイユの移動アニメーション
            /// </summary>
            public MoveCurveAnimation curve_anima_ = null;
            /// <summary>
            /// バルーンの拡大アニメーション
            /// </summary>
            public ScaleCurveAnimation curve_scale_ = null;
        }
        /// <summary>
        /// Runtime references to the effect instances that EffectDataSet creates. Each "object"
        /// field is the instance root and each "anima" field is the Animator on its child named
        /// "body". The fields are filled only once TextureLoad has finished, and EffectDespown
        /// clears them again.
        /// </summary>
        private class EffectData
        {
            /// <summary>
            /// Animator of the tap-wait frame; StartArcanaPopEffect polls it for the "SummonLoop"
            /// tag, and the "LoopEnd" trigger is set on it when the frame animation should finish.
            /// </summary>
            public Animator square_effect_anima_ = null;
            /// <summary>
            /// The tap-wait frame shown by SquareEffectSet; it stays visible through the pop phase
            /// unless it is swapped for the rare or Artemis frame.
            /// </summary>
            public GameObject square_effect_object_ = null;
            /// <summary>
            /// Collider of the tap-wait frame. SquareEffectSet disables it, and only
            /// LoadTextureList enables it after the first textures are decoded, so SquareTap cannot
            /// start the sequence before card 0 has a texture.
            /// </summary>
            public Collider square_collider_ = null;
            /// <summary>
            /// Depth setter whose queue value is switched between 3001 and 3002 by SummonStartData,
            /// SquareMoveEnd and FadeInArcanaChange.
            /// </summary>
            public EffectDepthSet square_effect_depth_ = null;
            /// <summary>
            /// Button component on the tap-wait frame; TextureLoad wires it to SquareTap and
            /// EffectDespown clears its delegate.
            /// </summary>
            public ButtonTemplate square_button_ = null;
            /// <summary>
            /// Rare version of the frame; SquareChangeUpdate swaps it in when get_rare_ is set for
            /// Normal and Accounting summons.
            /// </summary>
            public Animator rare_square_effect_anima_ = null;
            public GameObject rare_square_effect_object_ = null;
            public EffectDepthSet rare_square_effect_depth_ = null;
            /// <summary>
            /// Frame used only for Artemis summons; SquareChangeUpdate swaps it in for that type
            /// whatever the rarity.
            /// </summary>
            public GameObject art_square_effect_object_ = null;
            public Animator art_square_effect_anima_ = null;
            public EffectDepthSet art_square_effect_depth_ = null;
            /// <summary>
            /// Arrival cut shown after the pops when neither rare nor SS applies;
            /// ArcanaArrivalFadeCheckUpdate waits for it to deactivate before showing the first
            /// card.
            /// </summary>
            public GameObject arcana_arrival_object_ = null;
            public Animator arcana_arrival_anima_ = null;
            /// <summary>
            /// Arrival cut used when get_rare_ is set and get_ss_rare_ is not.
            /// </summary>
            public GameObject rare_arcana_arrival_object_ = null;
            public Animator rare_arcana_arrival_anima_ = null;
            /// <summary>
            /// Change effect played by SquareMoveEnd for Accounting summons without a rare result;
            /// the rare variant below replaces it when get_rare_ is set.
            /// </summary>
            public GameObject square_change_eff_obj_ = null;
            public Animator square_change_anima_ = null;
            public GameObject rare_square_change_eff_obj_ = null;
            public Animator rare_square_change_anima_ = null;
            /// <summary>
            /// Arrival cut used for Artemis summons in place of the normal, rare and SS cuts.
            /// </summary>
            public GameObject art_arcana_arrival_object_ = null;
            public Animator art_arcana_arrival_anima_ = null;
            /// <summary>
            /// Change effect played in the ConfrimAnima state for cards that have a before-arcana;
            /// ArcanaConfirmUpdate swaps the card texture at 61 % of its animation.
            /// </summary>
            public GameObject s_from_effet_object_ = null;
            public Animator s_from_effet_anima_ = null;
            /// <summary>
            /// Cut-in that starts the SP card sequence; at 61 % of its animation
            /// SPArcanaCutInUpdate starts the evolution effect.
            /// </summary>
            public GameObject sp_cutin_effect_object_ = null;
            public Animator sp_cutin_effect_anima_ = null;
            /// <summary>
            /// Full-screen evolution effect of the SP sequence; once it deactivates and the fade
            /// has ended, the SP card is shown.
            /// </summary>
            public GameObject sp_evolution_anima_effect_object_ = null;
            public Animator sp_evolution_anima_effect_anima_ = null;
            /// <summary>
            /// Change effect played by SquareMoveEnd for Artemis summons.
            /// </summary>
            public GameObject moon_change_effet_object_ = null;
            public Animator moon_change_effet_anima_ = null;
            /// <summary>
            /// Change effect played by SquareMoveEnd for Normal summons.
            /// </summary>
            public GameObject ticket_change_effet_object_ = null;
            public Animator ticket_change_effet_anima_ = null;
            /// <summary>
            /// SS cut-in that SsRareEffectWait plays in place of the arrival cut when get_ss_rare_
            /// is set.
            /// </summary>
            public GameObject ss_get_eff_obj_ = null;
            public Animator ss_get_eff_anima_ = null;
        }
        /// <summary>
        /// Pairs a tag, resolved to a file name by TextureList.GetFileName, with the binder that
        /// loads and applies that texture in TextureLoad.
        /// </summary>
        [System.Serializable]
        private struct BinderFile
        {
            public string tag_;
            public SetBinderTexture binder_;
        }

        /// <summary>
        /// ベースパネル.
        /// </summary>
        [SerializeField]
        private UIPanel base_panel_ = null;
        /// <summary>
        /// Reassigned in EffectDataSet to a newly created effect, then used as the pool prefab for
        /// pops of rank below 3.
        /// </summary>
        [SerializeField]
        private Transform arcana_pop_trans_ = null;
        /// <summary>
        /// Reassigned in EffectDataSet, then used as the pool prefab for pops whose rank, or the
        /// rank of their before-arcana, is 3 or higher.
        /// </summary>
        [SerializeField]
        private Transform rare_arcana_pop_trans_ = null;
        /// <summary>
        /// アルカナの表示テクスチャー.
        /// </summary>
        [SerializeField]
        private UITexture arcana_texture_ = null;
        /// <summary>
        /// エフェクトベース.
        /// </summary>
        [SerializeField]
        private Transform effect_base_trans_ = null;
        /// <summary>
        /// アルカナベースのオブジェクト.
        /// </summary>
        [SerializeField]
        private GameObject arcana_base_object_ = null;
        /// <summary>
        /// アルカナ召喚の演出終了までのタップボタン.
        /// </summary>
        [SerializeField]
        private ButtonTemplate all_tap_button_ = null;
        /// <summary>
        /// アルカナをスキップできるボタン
        /// </summary>
        [SerializeField]
        private ButtonTemplate skip_button_ = null;
        /// <summary>
        /// 背景スプライト.
        /// </summary>
        [SerializeField]
        private UISprite back_sprite_ = null;
        /// <summary>
        /// アルカナのパラメーターオブジェクト
        /// </summary>
        [SerializeField]
        private ArcanaParamObj arcana_param_ = new ArcanaParamObj();
        /// <summary>
        /// 初回獲得のアルカナエフェクトオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject new_get_obj_ = null;
        /// <summary>
        /// 白く光る演出のエフェクトオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject back_flash_eff_obj_ = null;
        /// <summary>
        /// マルセイユのステートアニメーション
        /// </summary>
        [SerializeField]
        private MarseilleParamObj marseille_param_ = new MarseilleParamObj();
        /// <summary>
        /// エフェクトのトランスフォームリスト
        /// </summary>
        [SerializeField]
        private List<Transform> effect_trans_list_ = new List<Transform>();
        /// <summary>
        /// 再生に必要なバインダーの管理リスト
        /// </summary>
        [SerializeField]
        private List<BinderFile> binders_ = null;
        /// <summary>
        /// エフェクトマネージャー
        /// </summary>
        [SerializeField]
        private SummonEffectManager effect_manager_ = null;
        /// <summary>
        /// エフェクト深度セット
        /// </summary>
        [SerializeField]
        private EffectDepthSet effect_depth_set_ = null;
        /// <summary>
        /// Number of arcana in the server result; bounds the pop count, the card view count and the
        /// per-card loops.
        /// </summary>
        private int get_arcana_num_ = 0;
        /// <summary>
        /// Set only at the end of TextureLoad, so SummonStart and the tap handlers must not run
        /// before texture_load_flag is true.
        /// </summary>
        private SummonManager manager_ = null;
        /// <summary>
        /// Raised and consumed in the same SquareChangeUpdate call once the change animation passes
        /// its threshold.
        /// </summary>
        private bool square_fade_flag_ = false;
        /// <summary>
        /// Number of pops activated so far; when it reaches get_arcana_num_, GetArcanaEffectPop
        /// switches from activating pops to waiting for them to finish.
        /// </summary>
        private int pop_effect_count_ = 0;
        /// <summary>
        /// Seconds since the last pop was activated; reset to 0 every frame outside ArcanaPopEffect
        /// so the first pop waits the full delay.
        /// </summary>
        private float pop_now_time_ = 0f;
        /// <summary>
        /// Index of the card about to be shown. FadeInArcanaChange and ArcanaFileReset increment it
        /// right after ArcanaTextureChange, so while a card is on screen its index is
        /// arcana_view_count_ - 1.
        /// </summary>
        private int arcana_view_count_ = 0;
        /// <summary>
        /// Current phase; Update's per-state methods and the button handlers branch on it.
        /// </summary>
        private SummonState state_ = SummonState.TapWait;
        /// <summary>
        /// Set when a white fade-out toward the next card starts; ArcanaTextureViewUpdate clears it
        /// and loads that card once the fade has ended.
        /// </summary>
        private bool change_arcana_flag_ = false;
        /// <summary>
        /// エフェクトの時間
        /// </summary>
        private float square_effect_time_ = 0.8f;
        /// <summary>
        /// pop演出の開始までの時間
        /// </summary>
        private float pop_effect_delay_time_ = 0.2f;
        /// <summary>
        /// While true, SummonEffectSkip returns at once. SquareMoveEnd clears it when the frame
        /// changes, SP and confirm phases clear it again, and SPArcanaScaleAnimaEnd and
        /// EndSummonEffect set it.
        /// </summary>
        private bool skip_flag_ = true;
        /// <summary>
        /// True when any summoned card has rank 3 or higher; it selects the rare frame, change
        /// effect and arrival cut.
        /// </summary>
        private bool get_rare_ = false;
        /// <summary>
        /// True when a non-Artemis card reaches rank 4 either itself (with no before-arcana) or
        /// through its before-arcana; it routes the arrival through SsRareEffectWait.
        /// </summary>
        private bool get_ss_rare_ = false;
        /// <summary>
        /// Ranks and ids of the summoned cards, filled in server order in SummonStartData alongside
        /// arcana_data_list_.
        /// </summary>
        private List<int> get_arcana_rank_list_ = new List<int>();
        private List<int> get_arcana_id_list_ = new List<int>();
        /// <summary>
        /// SSランク演出アニメーションステート
        /// </summary>
        private AnimatorStateInfo square_change_state_;
        /// <summary>
        /// アニメーションステート
        /// </summary>
        private AnimatorStateInfo anima_state_;
        /// <summary>
        /// Sランクからの演出のアニメーション.
        /// </summary>
        private AnimatorStateInfo s_from_state_;
        /// <summary>
        /// アルカナ入手演出アニメーション.
        /// </summary>
        private AnimatorStateInfo arrival_anima_state_;
        /// <summary>
        /// SPアルカナカットインアニメーションステート.
        /// </summary>
        private AnimatorStateInfo sp_arcana_cutin_state_;
        /// <summary>
        /// SPアルカナの進化アニメーション.
        /// </summary>
        private AnimatorStateInfo sp_arcana_evolution_anima_state_;
        /// <summary>
        /// Server summon result; get_arcana[i] gives the id and newFlag of card i.
        /// </summary>
        private API.RareGachaData api_summon_data_ = new API.RareGachaData();
        /// <summary>
        /// Per-card summon data from the manager, indexed in parallel with get_arcana; holds
        /// beforeArcanaId, new_flag and the user's mixable arcana list.
        /// </summary>
        private SummonArcanaData summon_data_ = new SummonArcanaData();
        /// <summary>
        /// Suit of the card on screen, compared in AllTapButton with the suit of the first mixable
        /// arcana.
        /// </summary>
        private int search_num_ = -1;
        private List<int> search_list_ = new List<int>();
        /// <summary>
        /// BGM volume captured in SquareTap before muting, and restored by EndSummonEffect.
        /// </summary>
        private float bgm_volume_ = 1f;
        /// <summary>
        /// Summon type; Normal, Accounting and Artemis each pick their own sounds and effects in
        /// every switch below.
        /// </summary>
        private GameData.SummonType summon_type_;
        //最後の２つのカード用のローカル変数
        private float confirm_timer_ = 0f;
        /// <summary>
        /// 召喚前のアルカナのデータ.
        /// </summary>
        private ArcanaData confirm_arcana_data_ = new ArcanaData();
        /// <summary>
        /// SP召喚で獲得した、SPアルカナの情報.
        /// </summary>
        private API.ArcanaData sp_summon_arcana_data_ = null;
        /// <summary>
        /// SPアルカナのデータ.
        /// </summary>
        private ArcanaData sp_arcana_data_ = null;
        /// <summary>
        /// SP演出で使用するSランクアルカナのデータ.
        /// </summary>
        private ArcanaData s_from_sp_arcana_data_ = null;
        /// <summary>
        /// SPアルカナが初回獲得か.
        /// </summary>
        private bool is_new_sp_arcana_ = false;
        /// <summary>
        /// Holds the effect references; EffectDespown replaces it with null.
        /// </summary>
        private EffectData effect_data_ = new EffectData();
        /// <summary>
        /// テクスチャ表示演出の、A or Sランクテクスチャ選択用.(0 or 1)
        /// </summary>
        private Texture2D[] divide_arcana_texture_list_ = new Texture2D[2];
        /// <summary>
        /// Sランクからの演出で、S判定のアルカナ用textureのDictionary.
        /// 各Sアルカナの、Sランクtextureが格納される.
        /// </summary>
        private Dictionary<int, Texture2D> s_from_sp_texture_dict_ = new Dictionary<int, Texture2D>();
        /// <summary>
        /// Sランクからの演出で、変更前のアルカナ用texture.(0 or 1)
        /// </summary>
        private Texture2D[] confirm_texture_ = new Texture2D[2];
        /// <summary>
        /// One pooled pop transform per card, in server order; ArcanaPopEffectTimer activates them
        /// in sequence.
        /// </summary>
        private List<Transform> arcana_pop_list_ = new List<Transform>();
        /// <summary>
        /// ArcanaData for each summoned card, in server order.
        /// </summary>
        private List<ArcanaData> arcana_data_list_ = new List<ArcanaData>();
        /// <summary>
        /// アルカナスプライト名リスト
        /// </summary>
        private List<string> sprite_name_list_ = new List<string>();
        /// <summary>
        /// S判定のアルカナの名前リスト.
        /// S変化演出のテクスチャのロードに使用.
        /// </summary>
        private List<string> s_from_sp_sprite_name_list_ = new List<string>();
        /// <summary>
        /// 召喚前のアルカナ画像名リスト.
        /// </summary>
        private List<string> confirm_sprite_name_list_ = new List<string>();
        /// <summary>
        /// 週エフェクトのサウンド
        /// </summary>
        private CriAtomExPlayback square_loop_se_ = new CriAtomExPlayback();
        /// <summary>
        /// テクスチャロードフラグ
        /// </summary>
        private bool texture_load_flag_ = false;

        /// <summary>
        /// テクスチャロードの終了
        /// </summary>
        public bool texture_load_flag
        {
            get { return texture_load_flag_; }
        }

        /// <summary>
        /// フェードイン後に来ます.
        /// </summary>
        /// <param name="manager">召喚画面の管理クラス.</param>
        public void Initialize( SummonManager manager )
        {
            // Returns immediately; the loading runs as a coroutine and the caller should wait for
            // texture_load_flag before calling SummonStart.
            StartCoroutine(TextureLoad(manager));
        }


        /// <summary>
        /// Returns every effect instance and both pop prefabs to the scene pool and drops the
        /// references and lists that the other methods use, so it belongs after the last summon
        /// sequence has finished.
        /// </summary>
        public void EffectDespown()
        {
            manager_.scene_controller_.PoolDespown(effect_data_.square_effect_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.rare_square_effect_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.art_square_effect_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.arcana_arrival_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.rare_arcana_arrival_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.square_change_eff_obj_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.rare_square_change_eff_obj_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.art_arcana_arrival_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.s_from_effet_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.sp_cutin_effect_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.sp_evolution_anima_effect_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.moon_change_effet_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.ticket_change_effet_object_.transform);
            manager_.scene_controller_.PoolDespown(effect_data_.ss_get_eff_obj_.transform);
            // The pop prefabs created in EffectDataSet are returned to the pool as well.
            manager_.scene_controller_.PoolDespown(arcana_pop_trans_);
            manager_.scene_controller_.PoolDespown(rare_arcana_pop_trans_);
            effect_data_.square_effect_anima_ = null;
            effect_data_.square_effect_object_ = null;
            effect_data_.square_collider_ = null;
            effect_data_.square_effect_depth_ = null;
            // The delegate is cleared before the reference is dropped so the pooled frame no
            // longer calls SquareTap.
            effect_data_.square_button_.DelegateClear();
            effect_data_.square_button_ = null;
            effect_data_.rare_square_effect_anima_ = null;
            effect_data_.rare_square_effect_object_ = null;
            effect_data_.rare_square_effect_depth_ = null;
            effect_data_.art_square_effect_object_ = null;
            effect_data_.art_square_effect_anima_ = null;
            effect_data_.art_square_effect_depth_ = null;
            effect_data_.arcana_arrival_object_ = null;
            effect_data_.arcana_arrival_anima_ = null;
            effect_data_.rare_arcana_arrival_object_ = null;
            effect_data_.rare_arcana_arrival_anima_ = null;
            effect_data_.square_change_eff_obj_ = null;
            effect_data_.square_change_anima_ = null;
            effect_data_.rare_square_change_eff_obj_ = null;
            effect_data_.rare_square_change_anima_ = null;
            effect_data_.art_arcana_arrival_object_ = null;
            effect_data_.art_arcana_arrival_anima_ = null;
            effect_data_.s_from_effet_object_ = null;
            effect_data_.s_from_effet_anima_ = null;
            effect_data_.sp_cutin_effect_object_ = null;
            effect_data_.sp_cutin_effect_anima_ = null;
            effect_data_.sp_evolution_anima_effect_object_ = null;
            effect_data_.sp_evolution_anima_effect_anima_ = null;
            effect_data_.moon_change_effet_object_ = null;
            effect_data_.moon_change_effet_anima_ = null;
            effect_data_.ticket_change_effet_object_ = null;
            effect_data_.ticket_change_effet_anima_ = null;
            effect_data_.ss_get_eff_obj_ = null;
            effect_data_.ss_get_eff_anima_ = null;
            s_from_sp_texture_dict_ = null;
            divide_arcana_texture_list_ = null;
            manager_ = null;
            arcana_pop_list_ = null;
            arcana_data_list_ = null;
            get_arcana_rank_list_ = null;
            get_arcana_id_list_ = null;
            api_summon_data_ = null;
            summon_data_ = null;
            effect_data_ = null;
            sprite_name_list_ = null;
            confirm_arcana_data_ = null;
            confirm_texture_ = null;
            sp_summon_arcana_data_ = null;
            sp_arcana_data_ = null;
            s_from_sp_arcana_data_ = null;
            is_new_sp_arcana_ = false;
        }
        
        private IEnumerator TextureLoad(SummonManager manager)
        {
            // The panel stays invisible until all textures and effects are ready, and alpha
            // returns to 1 once setup is done.
            base_panel_.alpha = 0f;
            
            // Each binder texture is loaded one at a time, and the callback applies it to its
            // binder.
            foreach (BinderFile file in binders_)
            {
                string filename = TextureList.GetFileName(file.tag_);
                yield return StartCoroutine(file.binder_.LoadTexture(
                    filename,
                    (SetBinderTexture p) => { p.Apply(); }));
            }
            // EffectDataSet runs only after this effect-asset load has finished.
            yield return StartCoroutine(effect_manager_.LoadEffectCri());
            // manager_ becomes available from here, so the effect and pool calls that follow, and
            // every later use, depend on this coroutine having reached this point.
            manager_ = manager;
            
            EffectDataSet();
            // The tap-wait frame's button starts the sequence through SquareTap.
            effect_data_.square_button_.SetDelegate(SquareTap);
            transform.localScale = Vector3.one;
            state_ = SummonState.TapWait;
            // The skip button stays wired for the life of the view; skip_flag_ decides whether it
            // does anything.
            skip_button_.SetDelegate(SummonEffectSkip);

            base_panel_.alpha = 1f;

            marseille_param_.marseille_popup_.SetActive(false);
            
            // Set last, so a true flag means manager_, the effects and the delegates are all
            // ready.
            texture_load_flag_ = true;

        }

        /// <summary>
        /// 召喚演出の開始の初期設定.
        /// </summary>
        /// <param name="summon_data">通信の結果の召喚データ</param>
        /// <param name="summon_type">召喚のタイプ</param>
        public void SummonStart(API.RareGachaData summon_data, GameData.SummonType summon_type)
        {
            // Requires the Initialize coroutine to have finished. SummonStartData must run before
            // CreateSummonEffect, because it fills arcana_data_list_ and summon_data_, which the
            // pop creation reads by index.
            get_arcana_num_ = (int)summon_data.get_arcana.Count;
            api_summon_data_ = summon_data;
            summon_type_ = summon_type;
            // The week effect is hidden both here and in the mix view until a card is shown.
            ActiveWeekEffect(false);
            manager_.arcana_mixid.ActiveWeekEffect(false);
            SummonStartData();
            SummonStartObject();
            SquareEffectSet();
            CreateSummonEffect();
            MarseillePopupSet();

        }

        #region 各更新
        /// <summary>
        /// The per-state methods run in this order, so a state changed by one can be handled by a
        /// later one in the same frame; for example, SquareChangeUpdate setting FadeInWait lets
        /// StartArcanaPopEffect check the loop animation in that same frame.
        /// </summary>
        private void Update()
        {
            SquareChangeUpdate();
            GetArcanaEffectPopUpdate();
            ArcanaArrivalFadeCheckUpdate();
            ArcanaTextureViewUpdate();
            ArcanaConfirmUpdate();
            SPArcanaCutInUpdate();
            SPArcanaEvolutionAnimaUpdate();
            SPArcanaPopupUpdate();
        }

        /// <summary>
        /// 演出開始時の必要なデータの初期設定.
        /// </summary>
        private void SummonStartData()
        {
            // Resets the per-draw counters and flags so a second summon on the same view starts
            // from TapWait with no cards shown.
            pop_effect_count_ = 0;
            arcana_view_count_ = 0;
            //最後の２つの演出用のタイマー
            confirm_timer_ = 0f;
            get_rare_ = false;
            get_ss_rare_ = false;
            state_ = SummonState.TapWait;
            arcana_texture_.mainTexture = null;
            // The back sprite is shown only during the SP evolution animation.
            back_sprite_.cachedGameObject.SetActive(false);
            //通常の召喚演出とSPアルカナ演出で使用
            confirm_arcana_data_ = null;
            // A fresh dictionary replaces the old one; the textures in the previous one were
            // destroyed by EndSummonEffect.
            s_from_sp_texture_dict_ = new Dictionary<int, Texture2D>();
            //SP召喚演出用クリア
            sp_summon_arcana_data_ = null;
            sp_arcana_data_ = null;
            s_from_sp_arcana_data_ = null;
            is_new_sp_arcana_ = false;
            

            get_arcana_rank_list_.Clear();
            get_arcana_id_list_.Clear();
            arcana_data_list_.Clear();
            // Queues go back to 3001; SquareMoveEnd raises them to 3002 during the frame change,
            // and FadeInArcanaChange lowers them again.
            effect_data_.square_effect_depth_.ReSetQueue(3001);
            effect_data_.rare_square_effect_depth_.ReSetQueue(3001);
            effect_data_.art_square_effect_depth_.ReSetQueue(3001);
            effect_data_.square_effect_depth_.enabled = true;
            effect_data_.rare_square_effect_depth_.enabled = true;
            arcana_param_.arcana_param_obj_.SetActive(false);
            // Change and arrival effects start at zero scale; the Update methods set them to one
            // once their Animator reports progress, so they appear only after their animation has
            // started.
            effect_data_.square_change_anima_.transform.localScale = Vector3.zero;
            effect_data_.rare_square_change_anima_.transform.localScale = Vector3.zero;
            effect_data_.rare_arcana_arrival_anima_.transform.localScale = Vector3.zero;
            effect_data_.arcana_arrival_anima_.transform.localScale = Vector3.zero;
            // Unused assets are released and a collection is forced before this draw's card
            // textures are loaded.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            // Builds the three lists in server order, so index i refers to the same card in
            // get_arcana, arcana_data_list_, get_arcana_rank_list_ and get_arcana_id_list_.
            for (int i = 0; i < (int)api_summon_data_.get_arcana.Count; i++)
            {
                arcana_data_list_.Add(GameSystem.arcana_manager.GetArcanaData((int)api_summon_data_.get_arcana[i].arcanaId));
                get_arcana_rank_list_.Add(arcana_data_list_[i].rank);
                get_arcana_id_list_.Add(arcana_data_list_[i].id);
            }
            // summon_data_ is expected to hold at least as many entries as get_arcana, because the
            // loops below index both with the same i.
            summon_data_ = manager_.summon_arcana_data.GetSummonData();

            for (int i = 0; i < get_arcana_rank_list_.Count; i++)
            {
                // One card of rank 3 or higher makes the whole draw rare.
                if (get_arcana_rank_list_[i] >= 3)
                {
                    get_rare_ = true;
                }
                //アルテミスは進化系アルカナが出現する事はないのでSSランクは存在しません
                if (summon_type_ == GameData.SummonType.Artemis)
                {
                    continue;
                }
                // Because && binds tighter than ||, SS applies when the card is rank 4+ and has no
                // before-arcana, or when its before-arcana is rank 4+. Example: a rank 4 card
                // whose before-arcana is rank 3 does not set the flag.
                var arcana = GameSystem.arcana_manager.GetDictionaryArcana(summon_data_.get_summon_arcana_data[i].beforeArcanaId);
                if(get_arcana_rank_list_[i] >= 4 && arcana == null || arcana != null && arcana.rank >= 4)
                {
                    get_ss_rare_ = true;
                }
            }
            //テクスチャ表示演出用.SPアルカナの場合は、Aランクのテクスチャ.
            ArcanaSpriteNameList(sprite_name_list_);

            //アルカナスプライト名称取得
            SetSFromSPSpriteNameList(s_from_sp_sprite_name_list_);

            //演出前のアルカナスプライト名称取得
            SetConfirmSpriteNameList(confirm_sprite_name_list_);

            // Loading continues asynchronously; the frame collider is enabled when it finishes.
            StartCoroutine(GetSummonArcanaTexture());
        }

        /// <summary>
        /// オブジェクトの初期設定.
        /// ガチャ用.
        /// </summary>
        private void SummonStartObject()
        {
            // The header and launcher are hidden for the whole sequence and restored in
            // EndSummonEffect.
            GameSystem.header.HeaderActiveNonDisable(false);
            GameSystem.launcher.LauncherActive(false);
            //スキップ用アルカナオブジェクトの非表示
            arcana_base_object_.SetActive(false);
            //全体を暗転にするボタンの指定
            all_tap_button_.gameObject.SetActive(false);
            //召喚演出の表示
            gameObject.SetActive(true);
            manager_.summon_marseille_popup.MarseillePopupActive(false);
        }

        /// <summary>
        /// 召喚画面に出現させるアルカナのオブジェクトを作成する.
        /// </summary>
        private void CreateSummonEffect()
        {
            // Creates a pool for each pop prefab, then pulls one inactive pop per card in server
            // order.
            arcana_pop_list_.Clear();
            {
                PrefabPool summon_pool = new PrefabPool(arcana_pop_trans_);
                manager_.scene_controller_.PrefabPoolCreate(summon_pool);
            }
            {
                PrefabPool summon_pool = new PrefabPool(rare_arcana_pop_trans_);
                manager_.scene_controller_.PrefabPoolCreate(summon_pool);
            }
            for (int i = 0; i < get_arcana_num_; i++)
            {
                SetPopEffectData(arcana_data_list_[i], summon_data_.get_summon_arcana_data[i]);
            }
        }

        /// <summary>
        /// 召喚したアルカナの情報を取得してテクスチャを取得する
        /// </summary>
        private IEnumerator GetSummonArcanaTexture()
        {
            // Wraps LoadTextureList so SummonStartData can start it without waiting.
            yield return StartCoroutine(LoadTextureList());
        }

        /// <summary>
        /// テクスチャリストの読み込み
        /// </summary>
        /// <returns></returns>
        private IEnumerator LoadTextureList()
        {
            //Sランクの時のみ、Sに進化する前のアルカナをAランクの画像にしている.
            //別アルカナ、同アルカナいずれの場合でもです.
            if (confirm_sprite_name_list_ != null && 0 < confirm_sprite_name_list_.Count)
            {
                // Loads each non-empty before-arcana file into the binder one at a time; null
                // entries for cards without a before-arcana are skipped.
                for (int i = 0; i < confirm_sprite_name_list_.Count; i++)
                {
                    if (string.IsNullOrEmpty(confirm_sprite_name_list_[i]) == true)
                    {
                        continue;
                    }
                    yield return StartCoroutine(GameSystem.binder.LoadFile(this, confirm_sprite_name_list_[i]));
                }

                //最初に1枚評価.
                if (string.IsNullOrEmpty(confirm_sprite_name_list_[0]) == true
                    ||  GameSystem.binder.load_files.ContainsKey(confirm_sprite_name_list_[0]) == false)
                {
                    Debug.LogWarning(string.Format("Failed to load file({0})", confirm_sprite_name_list_[0]));
                }
                else
                {
                    // A 0 by 0 texture is created and LoadImage replaces its size and contents
                    // with the decoded file bytes.
                    Texture2D arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                    (arcana_tex_).name = string.Format("Summon_Confirm_Arcana{0}", 0);
                    confirm_texture_[0] = null;
                    confirm_texture_[0] = arcana_tex_;
                    confirm_texture_[0].LoadImage(GameSystem.binder.load_files[confirm_sprite_name_list_[0]]);
                }
            }

            //召喚アルカナスプライト名称リストに表示に必要なテクスチャ名を格納.
            for (int i = 0; i < sprite_name_list_.Count; i++)
            {
                // All main textures, then the S-rank textures for SP cards, are loaded into the
                // binder before any is decoded.
                yield return StartCoroutine(GameSystem.binder.LoadFile(this, sprite_name_list_[i]));
            }

            for (int i = 0; i < s_from_sp_sprite_name_list_.Count; i++)
            {
                yield return StartCoroutine(GameSystem.binder.LoadFile(this, s_from_sp_sprite_name_list_[i]));
            }

            // Only card 0's main texture is decoded now, into slot 0, because ArcanaTextureChange
            // decodes card n only when n is at least 1.
            if (sprite_name_list_ != null && 0 < sprite_name_list_.Count)
            {
                if (GameSystem.binder.load_files.ContainsKey(sprite_name_list_[0]) == false)
                {
                    Debug.LogError(string.Format("Failed to load file({0})", sprite_name_list_[0]));
                }
                else
                {

                    Texture2D arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                    (arcana_tex_).name = string.Format("Summon_Arcana_List{0}", 0);
                    divide_arcana_texture_list_[0] = null;
                    divide_arcana_texture_list_[0] = arcana_tex_;
                    divide_arcana_texture_list_[0].LoadImage(GameSystem.binder.load_files[sprite_name_list_[0]]);
                }
            }

            // Enabling the collider lets SquareTap receive the tap that starts the sequence.
            effect_data_.square_collider_.enabled = true;

        }

        /// <summary>
        /// 召喚したアルカナのテクスチャを二分割したうち、二番目に表示するテクスチャのロード
        /// </summary>
        private void DivideLoadTexture()
        {
            {
                // Decodes the textures of card arcana_view_count_ into slot count % 2 and frees
                // the other slot, which held the previous card. Example: for count 1, slot 1 is
                // filled and slot 0 (card 0) is destroyed; for count 2, slot 0 is filled and slot
                // 1 is freed.
                confirm_texture_[arcana_view_count_ % 2] = null;

                // When the card has no before-arcana sprite, or it was not loaded, the before slot
                // stays null.
                if (string.IsNullOrEmpty(confirm_sprite_name_list_[arcana_view_count_]) == true
                    || GameSystem.binder.load_files.ContainsKey(confirm_sprite_name_list_[arcana_view_count_]) == false)
                {
                }
                else
                {
                    Texture2D arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                    (arcana_tex_).name = string.Format("Summon_Arcana_Load{0}", arcana_view_count_);
                    confirm_texture_[arcana_view_count_ % 2] = arcana_tex_;
                    confirm_texture_[arcana_view_count_ % 2].LoadImage(GameSystem.binder.load_files[confirm_sprite_name_list_[arcana_view_count_]]);
                }
            }

            // The previous card's main texture is destroyed before the new one is decoded, so at
            // most one main texture stays alive.
            if (null != divide_arcana_texture_list_[(arcana_view_count_ + 1) % 2])
            {
                GameObject.Destroy(divide_arcana_texture_list_[(arcana_view_count_ + 1) % 2]);
                divide_arcana_texture_list_[(arcana_view_count_ + 1) % 2] = null;
            }

            divide_arcana_texture_list_[arcana_view_count_ % 2] = null;
            // A missing main file leaves the slot null and logs an error; ArcanaTextureChange then
            // shows no texture.
            if (GameSystem.binder.load_files.ContainsKey(sprite_name_list_[arcana_view_count_]) == false)
            {
                Debug.LogError(string.Format("Failed to load file({0})", sprite_name_list_[arcana_view_count_]));
            }
            else
            {

                Texture2D arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                (arcana_tex_).name = string.Format("Summon_Arcana_Load{0}", arcana_view_count_);
                divide_arcana_texture_list_[arcana_view_count_ % 2] = arcana_tex_;
                divide_arcana_texture_list_[arcana_view_count_ % 2].LoadImage(GameSystem.binder.load_files[sprite_name_list_[arcana_view_count_]]);
            }
            GameObject.Destroy(divide_arcana_texture_list_[(arcana_view_count_ + 1) % 2]);
        }

        /// <summary>
        /// S変化演出用のAランクアルカナのデータを取得.
        /// </summary>
        /// <param name="sp_arcana_data">アルカナのデータ</param>
        /// <returns>Sランクのアルカナデータ.</returns>
        private ArcanaData GetSRankArcanaDataFromSP(ArcanaData sp_arcana_data)
        {

            // The same-suit arcana of rank 3 is used as the intermediate card of the SP sequence;
            // the lookup may return null, which SetSFromSPSpriteNameList checks.
            ArcanaData s_from_sp_arcana_data = GameSystem.arcana_manager.GetArcanaData(sp_arcana_data.suit, 3);
            return s_from_sp_arcana_data;
        }

        /// <summary>
        /// Decodes the intermediate card's texture once per arcana id; a repeated SP card reuses
        /// the cached entry.
        /// </summary>
        private void SetSRankArcanaTextureFromSP(ArcanaData s_from_sp_arcana_data)
        {
            if (s_from_sp_texture_dict_.ContainsKey(s_from_sp_arcana_data.id) == true)
            {
                return;
            }

            // The entry is added before the file check, so a missing file still leaves an empty
            // texture in the dictionary and the ContainsKey check in ArcanaTextureChange succeeds.
            s_from_sp_texture_dict_[s_from_sp_arcana_data.id] 
                = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            s_from_sp_texture_dict_[s_from_sp_arcana_data.id].name
                = string.Format("Summon_Arcana_S_from_SP{0}", arcana_view_count_);

            string sprite_name = GameSystem.arcana_manager.GetArcanaUpSpriteName(s_from_sp_arcana_data.id, false);

            if (GameSystem.binder.load_files.ContainsKey(sprite_name) == false)
            {
                Debug.LogError(string.Format("Failed to load file({0})", sprite_name));
            }
            else
            {
                s_from_sp_texture_dict_[s_from_sp_arcana_data.id].
                    LoadImage(GameSystem.binder.load_files[sprite_name]);
            }
        }

        /// <summary>
        /// 今回のSP演出で獲得したSPアルカナが初回獲得かを判定する.
        /// </summary>
        /// <param name="api_summon_data">今回の召喚で得られたデータ.</param>
        /// <param name="view_count">今回の召喚で、何番目のアルカナを演出中か.</param>
        /// <returns>初回獲得ならTrue, 既存アルカナならFalse.</returns>
        private bool IsNewSPArcana(API.RareGachaData api_summon_data, int view_count)
        {
            // Decides whether the SP popup is shown. Non-SP ids return false, and a server newFlag
            // of 1 returns true.
            int api_index_id = (int)api_summon_data.get_arcana[view_count].arcanaId;
            int arcana_id = api_index_id;

            if (GameSystem.arcana_manager.IsSPArcana(arcana_id) == false)
            {
                return false;
            }
            if (api_summon_data.get_arcana[view_count].newFlag == 1)
            {
                return true;
            }
            //今回のSP召喚の１つ目とかぶっていないか
            for (int i = view_count - 1; i >= 0; i--)
            {
                if (api_summon_data.get_arcana[i].arcanaId == api_summon_data.get_arcana[view_count].arcanaId)
                {
                    return false;
                }
            }
           
            //本データ
            BattleArcanaData main_data = GameSystem.arcana_manager.GetHasArcanaData((int)api_summon_data.get_arcana[view_count].arcanaId);
            if (main_data == null || main_data.allDispArcana == null)
            {
                return false;
            }
            // If the id already appears in the owned arcana's display list, the card is not new;
            // otherwise it counts as newly obtained.
            foreach (int disp_arcana in main_data.allDispArcana)
            {
                if (disp_arcana == api_index_id)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// アルカナスプライト名称リストの作成
        /// </summary>
        /// <param name="in_list">アルカナスプライト名リスト.</param>
        private void ArcanaSpriteNameList(List<string> in_list)
        {
            // One sprite name per card in server order, so DivideLoadTexture and ArcanaFileReset
            // can index it with arcana_view_count_.
            in_list.Clear();

            string sprite_name = string.Empty;
            for(int i = 0; i < get_arcana_num_; i++)
            {
                sprite_name = GameSystem.arcana_manager.GetArcanaUpSpriteName(arcana_data_list_[i].id,false);
                in_list.Add(sprite_name);
            }
        }

        /// <summary>
        /// S判定アルカナ名リストの作成
        /// <para>※この処理は召喚のSに対する条件です.</para>
        /// </summary>
        /// <param name="in_list">S判定のアルカナ名リスト.</param>
        private void SetSFromSPSpriteNameList(List<string> in_list)
        {
            in_list.Clear();
            string sprite_name = string.Empty;
            for (int i = 0; i < get_arcana_num_; i++)
            {
                // Only SP cards add a name, so the list length equals the number of SP cards and
                // has no link to card indexes.
                if (GameSystem.arcana_manager.IsSPArcana(arcana_data_list_[i].id) == false)
                {
                    continue;
                }
                //今回はSPアルカナしかここにいない
                //そのアルカナのSランク版を探して、Sランクアルカナの名前かってくる
                ArcanaData s_from_sp_arcana_data = GetSRankArcanaDataFromSP(arcana_data_list_[i]);
                // A missing same-suit rank 3 arcana is logged and skipped, leaving no texture for
                // that card.
                if (s_from_sp_arcana_data == null)
                {
                    Debug.LogWarningFormat("Failed to get S rank arcana data. id : {0}.", arcana_data_list_[i].id);
                    continue;
                }

                sprite_name  = GameSystem.arcana_manager.GetArcanaUpSpriteName(s_from_sp_arcana_data.id, false);
                in_list.Add(sprite_name);
            }
        }

        /// <summary>
        /// 演出前の、アルカナ名リストの作成
        /// </summary>
        /// <param name="o_list">演出前アルカナ名リスト.</param>
        private void SetConfirmSpriteNameList(List<string> o_list)
        {
            o_list.Clear();
            string sprite_name = string.Empty;
            // Adds one entry per summon data row, null when there is no before-arcana, so
            // confirm_sprite_name_list_[i] matches card i.
            for (int i = 0; i < summon_data_.get_summon_arcana_data.Count; i++)
            {
                
                var confirm_arcana_data = GameSystem.arcana_manager.GetDictionaryArcana(summon_data_.get_summon_arcana_data[i].beforeArcanaId);
                if(confirm_arcana_data == null)
                {
                    o_list.Add(null);
                }
                else
                {
                    sprite_name = GameSystem.arcana_manager.GetArcanaUpSpriteName(confirm_arcana_data.id,false);
                    o_list.Add(sprite_name);
                }
            }
        }

        /// <summary>
        /// ポップ演出用のデータセット
        /// </summary>
        /// <param name="data">アルカナの情報</param>
        /// <param name="summon_data">召喚の情報</param>
        private void SetPopEffectData(ArcanaData data, GetSummonArcanaData summon_data)
        {
            // The pop's rarity comes from the before-arcana when there is one, otherwise from the
            // card itself. Example: a rank 4 card whose before-arcana is rank 2 gets the normal
            // pop, while a rank 3 card with no before-arcana gets the rare pop.
            Transform pop_transform = null;
            int rank = data.rank;
            //進化前のアルカナランク
            ArcanaData confirm_arcana_data = GameSystem.arcana_manager.GetDictionaryArcana(summon_data.beforeArcanaId);
            //進化前のアルカナがあるなら覚醒
            if(confirm_arcana_data != null)
            {
                rank = confirm_arcana_data.rank;
            }

            if (rank >= 3)
            {
                pop_transform = manager_.scene_controller_.PoolObjectCreate(rare_arcana_pop_trans_);
            }
            else
            {
                pop_transform = manager_.scene_controller_.PoolObjectCreate(arcana_pop_trans_);
            }
            // Pops are parented under the effect base and kept inactive until ArcanaPopEffectTimer
            // activates them one by one.
            pop_transform.parent = effect_base_trans_;
            pop_transform.localScale = Vector3.one;
            pop_transform.gameObject.SetActive(false);
            arcana_pop_list_.Add(pop_transform);
        }

        /// <summary>
        /// ポップ演出のオブジェクトの削除
        /// </summary>
        private void DespownSummonEffect()
        {
            // Each pop is reactivated before it is returned to the pool.
            for (int i = 0; i < arcana_pop_list_.Count; i++)
            {
                arcana_pop_list_[i].gameObject.SetActive(true);
                manager_.scene_controller_.PoolDespown(arcana_pop_list_[i]);
            }
        }

        /// <summary>
        /// 枠のエフェクトの設置
        /// </summary>
        private void SquareEffectSet()
        {
            // The looping tap-wait sound is kept so SquareTap can stop it.
            square_loop_se_ = CRI.AtomAudioPlayer.Play("SUMMON_TAP_WAIT");
            effect_data_.square_effect_object_.transform.localPosition = new Vector3(0f, 0f, 0f);   // Init position.
            effect_data_.square_effect_object_.SetActive(true);
            // The collider stays off until LoadTextureList enables it.
            effect_data_.square_collider_.enabled = false;
        }

        /// <summary>
        /// マルセイユのポップアップ
        /// </summary>
        private void MarseillePopupSet()
        {
            // Shows the Marseille popup. The movement curve's completion callback opens the
            // balloon through MarseilleBallonView, while the texture alpha fades from 0 to 1 over
            // 0.25 s.
            var table = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "SUMMON_MARSEILLE_TEXT_01");
            string text = table.text;
            marseille_param_.marseille_label_.text = text;
            marseille_param_.marseille_texture_.transform.localPosition = new Vector3(910, -185f, 0f);
            marseille_param_.marseille_popup_.SetActive(true);
            marseille_param_.tap_text_obj_.SetActive(true);
            marseille_param_.balloon_obj_.SetActive(false);
            marseille_param_.balloon_obj_.transform.localScale = Vector3.zero;
            // MarseilleBallonView runs when the appear movement ends, so the balloon opens only
            // after the character has moved in.
            marseille_param_.curve_anima_.StartAnimation(
                (int)MoveCurveAnimation.MoveProcessType.Appear,
                MarseilleBallonView);
            marseille_param_.marseille_texture_.alpha = 0f;

            Hashtable fade_anim_ = new Hashtable();
            fade_anim_.Add("from", 0f);
            fade_anim_.Add("to", 1f);
            fade_anim_.Add("time", 0.25f);
            // iTween calls MarseilleFade by name with SendMessage on this object, so renaming that
            // method breaks the fade.
            fade_anim_.Add("onupdate", "MarseilleFade");
            fade_anim_.Add("onupdatetarget", gameObject);
            iTween.ValueTo(marseille_param_.marseille_texture_.gameObject, fade_anim_);
            // A background layer is shown behind the popup; EndSummonEffect removes it with
            // BackOff.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, -1, 0, 0.7f);
        }

        /// <summary>
        /// マルセイユのバルーンの表示
        /// </summary>
        private void MarseilleBallonView()
        {
            // Called as the completion callback of the appear movement.
            marseille_param_.balloon_obj_.SetActive(true);
            marseille_param_.curve_scale_.PlayScaleAimation(
                (int)ScaleCurveAnimation.ScaleProcessType.Appear);
        }

        /// <summary>
        /// マルセイユのポップアップを押した時に
        /// 演出前に戻ってください
        /// </summary>
        /// <param name="flag">フラグ</param>
        private void SquareTap(int flag)
        {
            // Starts the sequence: it stops the loop sound, mutes the BGM, hides the popup parts,
            // plays the start sound for the type and fades Marseille out. The fade's completion
            // calls WaitBgmFade, which then waits another 0.5 s, so about 0.75 s passes before the
            // frame change.
            square_loop_se_.Stop();
            //一様ストックした後、ボリュームを０に
            bgm_volume_ = CRI.AtomAudioPlayer.GetVolume("bgm");
            CRI.AtomAudioPlayer.SetVolume("bgm", 0f);
            effect_data_.square_change_eff_obj_.SetActive(false);
            effect_data_.rare_square_change_eff_obj_.SetActive(false);
            // The collider is turned off so repeated taps cannot start the sequence twice.
            effect_data_.square_collider_.enabled = false;
            marseille_param_.tap_text_obj_.SetActive(false);
            marseille_param_.balloon_obj_.SetActive(false);
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    CRI.AtomAudioPlayer.Play("SUMMON_START_1_1");
                    break;
                case GameData.SummonType.Accounting:
                    CRI.AtomAudioPlayer.Play("SUMMON_START_1_1");
                    break;
                case GameData.SummonType.Artemis:
                    CRI.AtomAudioPlayer.Play("SUMMON_START_2_1");
                    break;
            }
            marseille_param_.marseille_texture_.transform.localPosition = new Vector3(224f, -185f, 0f);
            marseille_param_.curve_anima_.StartAnimation(
                        (int)MoveCurveAnimation.MoveProcessType.End, null);

            Hashtable fade_anim_ = new Hashtable();
            fade_anim_.Add("from", 1f);
            fade_anim_.Add("to", 0f);
            fade_anim_.Add("time", 0.25f);
            fade_anim_.Add("onupdate", "MarseilleFade");
            fade_anim_.Add("onupdatetarget", gameObject);
            // WaitBgmFade is called by name when the 0.25 s fade ends; the tween runs on the frame
            // object but its callbacks target this view.
            fade_anim_.Add("oncomplete", "WaitBgmFade");
            fade_anim_.Add("oncompletetarget", gameObject);
            iTween.ValueTo(effect_data_.square_effect_object_, fade_anim_);
        }

        /// <summary>
        /// マルセイユのフェーズアニメーション
        /// </summary>
        /// <param name="value">アルファ値.</param>
        private void MarseilleFade(float value)
        {
            // Called by name from the iTween value tweens in MarseillePopupSet and SquareTap.
            marseille_param_.marseille_texture_.alpha = value;
        }

        /// <summary>
        /// BGMのフェードアウトを待つ
        /// </summary>
        private void WaitBgmFade()
        {
            // iTween callbacks cannot yield, so the wait runs as a coroutine.
            StartCoroutine(SquareMoveEnd());
        }

        /// <summary>
        /// 演出が終了するまで
        /// </summary>
        /// <returns></returns>
        private IEnumerator SquareMoveEnd()
        {
            // After 0.5 s it switches to SquareChange, enables skip and tap-through, hides the
            // popup, raises the frame queues to 3002 and starts the change effect for the type at
            // zero scale.
            yield return new WaitForSeconds(0.5f);
            square_fade_flag_ = false;
            state_ = SummonState.SquareChange;
            // From here the skip button is active until a later phase sets skip_flag_ again.
            skip_flag_ = false;
            skip_button_.gameObject.SetActive(true);
            all_tap_button_.gameObject.SetActive(true);
            all_tap_button_.SetDelegate(AllTapButton);
            marseille_param_.marseille_popup_.SetActive(false);
            effect_data_.square_effect_depth_.ReSetQueue(3002);
            effect_data_.rare_square_effect_depth_.ReSetQueue(3002);
            effect_data_.art_square_effect_depth_.ReSetQueue(3002);
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    CRI.AtomAudioPlayer.Play("SUMMON_TICKET_PLAY");
                    effect_data_.ticket_change_effet_object_.SetActive(true);
                    effect_data_.ticket_change_effet_anima_.transform.localScale = Vector3.zero;
                    break;
                case GameData.SummonType.Accounting:
                    CRI.AtomAudioPlayer.Play("SUMMON_AMETHYST_PLAY");
                    // Accounting picks its change effect by rarity, while Normal and Artemis each
                    // use one effect whatever the rarity.
                    if (get_rare_ == false)
                    {
                        effect_data_.square_change_eff_obj_.SetActive(true);
                        effect_data_.square_change_anima_.transform.localScale = Vector3.zero;
                    }
                    else
                    {
                        effect_data_.rare_square_change_eff_obj_.SetActive(true);
                        effect_data_.rare_square_change_anima_.transform.localScale = Vector3.zero;
                    }
                    break;
                case GameData.SummonType.Artemis:
                    CRI.AtomAudioPlayer.Play("SUMMON_MOON_PLAY");
                    effect_data_.moon_change_effet_object_.SetActive(true);
                    effect_data_.moon_change_effet_anima_.transform.localScale = Vector3.zero;
                    break;
            }
        }

        /// <summary>
        /// 枠のエフェクトのフェードインのアニメーションの終了を待つ
        /// </summary>
        private void SquareChangeUpdate()
        {
            if (state_ != SummonState.SquareChange)
            {
                return;
            }
            // Every branch uses 0.57. At that point in the change animation the frame is swapped
            // to the rare or Artemis version and told to end its loop, after which the state
            // becomes FadeInWait.
            float timer = 0f;
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    timer = 0.57f;
                    square_change_state_ = effect_data_.ticket_change_effet_anima_.GetCurrentAnimatorStateInfo(0);
                    break;
                case GameData.SummonType.Accounting:
                    if (get_rare_ == false)
                    {
                        timer = 0.57f;
                        square_change_state_ = effect_data_.square_change_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else
                    {
                        timer = 0.57f;
                        square_change_state_ = effect_data_.rare_square_change_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    break;
                case GameData.SummonType.Artemis:
                    timer = 0.57f;
                    square_change_state_ = effect_data_.moon_change_effet_anima_.GetCurrentAnimatorStateInfo(0);
                    break;
            }
            // Once the animation has advanced past 0, the change effect is scaled from zero to one
            // so it becomes visible.
            if (square_change_state_.normalizedTime > 0f)
            {
                switch (summon_type_)
                {
                    case GameData.SummonType.Normal:
                        effect_data_.ticket_change_effet_anima_.transform.localScale = Vector3.one;
                        break;
                    case GameData.SummonType.Accounting:
                        if (get_rare_ == false)
                        {
                            effect_data_.square_change_anima_.transform.localScale = Vector3.one;
                        }
                        else
                        {
                            effect_data_.rare_square_change_anima_.transform.localScale = Vector3.one;
                        }
                        break;
                    case GameData.SummonType.Artemis:
                        effect_data_.moon_change_effet_anima_.transform.localScale = Vector3.one;
                        break;
                }
            }
            // For Normal and Accounting the frame is swapped only when the draw is rare; Artemis
            // always swaps to its own frame.
            if (square_change_state_.normalizedTime >= timer)
            {
                square_fade_flag_ = true;

                switch (summon_type_)
                {
                    case GameData.SummonType.Normal:
                        if (get_rare_ == true)
                        {
                            effect_data_.square_effect_object_.SetActive(false);
                            effect_data_.rare_square_effect_object_.SetActive(true);
                        }
                        break;
                    case GameData.SummonType.Accounting:
                        if (get_rare_ == true)
                        {
                            effect_data_.square_effect_object_.SetActive(false);
                            effect_data_.rare_square_effect_object_.SetActive(true);
                        }
                        break;
                    case GameData.SummonType.Artemis:
                        effect_data_.square_effect_object_.SetActive(false);
                        effect_data_.art_square_effect_object_.SetActive(true);
                        break;
                }

                effect_data_.square_collider_.enabled = false;
            }

            // The flag was just set above in the same call, so the LoopEnd trigger and the move to
            // FadeInWait happen in the same frame as the swap.
            if (square_fade_flag_ == true)
            {
                switch (summon_type_)
                {
                    case GameData.SummonType.Normal:
                        if (get_rare_ == true)
                        {
                            effect_data_.rare_square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        else
                        {
                            effect_data_.square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        break;
                    case GameData.SummonType.Accounting:
                        if (get_rare_ == true)
                        {
                            effect_data_.rare_square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        else
                        {
                            effect_data_.square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        break;
                    case GameData.SummonType.Artemis:
                        effect_data_.art_square_effect_anima_.SetTrigger("LoopEnd");
                        break;
                }

                square_fade_flag_ = false;
                state_ = SummonState.FadeInWait;
                effect_data_.square_collider_.enabled = false;
            }
        }

        /// <summary>
        /// アルカナのポップ演出を開始する
        /// </summary>
        private void StartArcanaPopEffect()
        {
            // Called every frame from GetArcanaEffectPopUpdate while not popping; it does work
            // only in FadeInWait.
            if (state_ == SummonState.FadeInWait)
            {
                if (GameSystem.fade_controller.IsFade() == false)
                {
                    effect_data_.square_collider_.enabled = false;
                }
            }
            else
            {
                return;
            }

            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    if (get_rare_ == true)
                    {
                        anima_state_ = effect_data_.rare_square_effect_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else
                    {
                        anima_state_ = effect_data_.square_effect_anima_.GetCurrentAnimatorStateInfo(0);
                    } break;
                case GameData.SummonType.Accounting:
                    if (get_rare_ == true)
                    {
                        anima_state_ = effect_data_.rare_square_effect_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else
                    {
                        anima_state_ = effect_data_.square_effect_anima_.GetCurrentAnimatorStateInfo(0);
                    } break;
                case GameData.SummonType.Artemis:
                    anima_state_ = effect_data_.art_square_effect_anima_.GetCurrentAnimatorStateInfo(0);
                    break;
            }
            // Pops start once the current frame animator is in a state tagged "SummonLoop" and 80
            // % of it (square_effect_time_ 0.8) has elapsed.
            if (anima_state_.IsTag("SummonLoop"))
            {
                effect_data_.square_collider_.enabled = false;
                if (anima_state_.normalizedTime >= square_effect_time_)
                {
                    state_ = SummonState.ArcanaPopEffect;
                }
            }
         }

        /// <summary>
        /// アルカナのポップ演出
        /// </summary>
        private void GetArcanaEffectPopUpdate()
        {
            if (state_ != SummonState.ArcanaPopEffect)
            {
                // Outside ArcanaPopEffect the pop timer is reset and the start condition is
                // checked instead.
                pop_now_time_ = 0f;
                StartArcanaPopEffect();
                return;
            }

            GetArcanaEffectPop();
        }

        /// <summary>
        /// ポップとフェードの演出
        /// </summary>
        private void GetArcanaEffectPop()
        {
            // Activates pops while any are left, then waits for all of them to turn inactive.
            if (pop_effect_count_ < get_arcana_num_)
            {
                ArcanaPopEffectTimer();
            }
            else if (pop_effect_count_ >= get_arcana_num_)
            {
                ArcanaEffectPopEndCheck();
            }
        }

        /// <summary>
        /// ポップ演出の一体ずつアクティブにして行く
        /// </summary>
        private void ArcanaPopEffectTimer()
        {
            // Artemis uses a 1.2 s gap between pops, the others 0.2 s. Example: with 10 cards in a
            // Normal draw the first pop appears after about 0.2 s and the last after about 2.0 s;
            // with Artemis after about 12 s.
            if(summon_type_ != GameData.SummonType.Artemis)
            {
                pop_effect_delay_time_ = 0.2f;
            }
            else if (summon_type_ == GameData.SummonType.Artemis)
            {
                pop_effect_delay_time_ = 1.2f;
            }

            pop_now_time_ += Time.deltaTime;
            if (pop_now_time_ >= pop_effect_delay_time_)
            {

                CRI.AtomAudioPlayer.Play("SUMMON_BALL_POP");
                arcana_pop_list_[pop_effect_count_].gameObject.SetActive(true);
                pop_effect_count_++;
                // The timer resets to 0 instead of subtracting the delay, so one pop at most is
                // activated per frame.
                pop_now_time_ = 0f;
            }
        }

        /// <summary>
        /// ポップ演出が終わるまで待つ
        /// </summary>
        private void ArcanaEffectPopEndCheck()
        {
            // Waits while any pop object is still active; once none is, the frame ends its loop
            // and the arrival starts.
            for (int i = 0; i < arcana_pop_list_.Count; i++)
            {
                if (arcana_pop_list_[i].gameObject.activeSelf == true)
                {
                    return;
                }
            }

            GetArcanaEffectPopEnd();
        }

        /// <summary>
        /// ポップ演出が終わったらモードを変更する
        /// </summary>
        private void GetArcanaEffectPopEnd()
        {
            // The LoopEnd trigger goes to whichever frame is visible, then the arrival cut is
            // chosen.
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    if (get_rare_ == true)
                    {
                        effect_data_.rare_square_effect_anima_.SetTrigger("LoopEnd");
                    }
                    else
                    {
                        effect_data_.square_effect_anima_.SetTrigger("LoopEnd");
                    }
                    break;
                case GameData.SummonType.Accounting:
                    if (get_rare_ == true)
                    {
                        effect_data_.rare_square_effect_anima_.SetTrigger("LoopEnd");
                    }
                    else
                    {
                        effect_data_.square_effect_anima_.SetTrigger("LoopEnd");
                    }
                    break;
                case GameData.SummonType.Artemis:
                    effect_data_.art_square_effect_anima_.SetTrigger("LoopEnd");
                    break;
            }
            ArcanaArrivalEffectStart();
        }

        /// <summary>
        /// アルカナのカット演出時にSSランクが出ていた時にウエイトをかける
        /// </summary>
        private void ArcanaArrivalEffectStart()
        {
            // SS draws wait in SsRareEffectWait before the SS cut-in; otherwise the normal or rare
            // arrival cut starts at zero scale and the state becomes ArcanaArrivalEffect. Artemis
            // always uses its own arrival cut.
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    if (get_ss_rare_ == true)
                    {
                        StartCoroutine(SsRareEffectWait());
                    }
                    else
                    {
                        CRI.AtomAudioPlayer.Play("SUMMON_START_1_2");
                        if (get_rare_ == false)
                        {
                            effect_data_.arcana_arrival_object_.SetActive(true);
                            effect_data_.arcana_arrival_anima_.transform.localScale = Vector3.zero;
                        }
                        else
                        {
                            effect_data_.rare_arcana_arrival_object_.SetActive(true);
                            effect_data_.rare_arcana_arrival_anima_.transform.localScale = Vector3.zero;
                        }
                        state_ = SummonState.ArcanaArrivalEffect;
                    }
                    break;
                case GameData.SummonType.Accounting:
                    if (get_ss_rare_ == true)
                    {
                        StartCoroutine(SsRareEffectWait());
                    }
                    else
                    {
                        CRI.AtomAudioPlayer.Play("SUMMON_START_1_2");
                        if (get_rare_ == false)
                        {
                            effect_data_.arcana_arrival_object_.SetActive(true);
                            effect_data_.arcana_arrival_anima_.transform.localScale = Vector3.zero;
                        }
                        else
                        {
                            effect_data_.rare_arcana_arrival_object_.SetActive(true);
                            effect_data_.rare_arcana_arrival_anima_.transform.localScale = Vector3.zero;
                        }
                        state_ = SummonState.ArcanaArrivalEffect;
                    }
                    break;
                case GameData.SummonType.Artemis:
                    CRI.AtomAudioPlayer.Play("SUMMON_START_2_2");
                    effect_data_.art_arcana_arrival_object_.SetActive(true);
                    effect_data_.art_arcana_arrival_anima_.transform.localScale = Vector3.zero;
                    state_ = SummonState.ArcanaArrivalEffect;
                    break;
            }
        }

        /// <summary>
        /// SSランクが出現しているのでそのウエイト
        /// </summary>
        /// <returns></returns>
        private IEnumerator SsRareEffectWait()
        {
            // The SsRareWait state keeps ArcanaArrivalFadeCheckUpdate and AllTapButton idle during
            // the 0.5 s pause.
            state_ = SummonState.SsRareWait;
            yield return new WaitForSeconds(0.5f);
            CRI.AtomAudioPlayer.Play("SUMMON_GET_SS_RARE");
            effect_data_.ss_get_eff_obj_.SetActive(true);
            effect_data_.ss_get_eff_anima_.transform.localScale = Vector3.zero;
            state_ = SummonState.ArcanaArrivalEffect;
        }

        /// <summary>
        /// アルカナ入手演出アニメーションと、何枚目かによって
        /// フェードインやステートの演出モードの変更
        /// </summary>
        private void ArcanaArrivalFadeCheckUpdate()
        {
            // Reads the animator of the active arrival cut, scales the cut up once it has started,
            // begins a white fade-out at 95 % for non-SS cuts, and shows the first card once the
            // cut object has turned inactive.
            if (state_ != SummonState.ArcanaArrivalEffect)
            {
                return;
            }
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    if (get_ss_rare_ == true)
                    {
                        arrival_anima_state_ = effect_data_.ss_get_eff_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else if (get_rare_ == true)
                    {
                        arrival_anima_state_ = effect_data_.rare_arcana_arrival_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else
                    {
                        arrival_anima_state_ = effect_data_.arcana_arrival_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    break;
                case GameData.SummonType.Accounting:
                    if (get_ss_rare_ == true)
                    {
                        arrival_anima_state_ = effect_data_.ss_get_eff_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else if (get_rare_ == true)
                    {
                        arrival_anima_state_ = effect_data_.rare_arcana_arrival_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    else
                    {
                        arrival_anima_state_ = effect_data_.arcana_arrival_anima_.GetCurrentAnimatorStateInfo(0);
                    }
                    break;
                case GameData.SummonType.Artemis:
                    arrival_anima_state_ = effect_data_.art_arcana_arrival_anima_.GetCurrentAnimatorStateInfo(0);
                    break;
            }

            if (arrival_anima_state_.normalizedTime > 0f)
            {
                switch (summon_type_)
                {
                    case GameData.SummonType.Normal:
                        if (get_ss_rare_ == true)
                        {
                            effect_data_.ss_get_eff_anima_.transform.localScale = Vector3.one;
                        }
                        else if (get_rare_ == true)
                        {
                            effect_data_.rare_arcana_arrival_anima_.transform.localScale = Vector3.one;
                        }
                        else
                        {
                            effect_data_.arcana_arrival_anima_.transform.localScale = Vector3.one;
                        }
                        break;
                    case GameData.SummonType.Accounting:
                        if (get_ss_rare_ == true)
                        {
                            effect_data_.ss_get_eff_anima_.transform.localScale = Vector3.one;
                        }
                        else if (get_rare_ == true)
                        {
                            effect_data_.rare_arcana_arrival_anima_.transform.localScale = Vector3.one;
                        }
                        else
                        {
                            effect_data_.arcana_arrival_anima_.transform.localScale = Vector3.one;
                        }
                        break;
                    case GameData.SummonType.Artemis:
                        effect_data_.art_arcana_arrival_anima_.transform.localScale = Vector3.one;
                        break;
                }
            }

            // The SS cut-in does not trigger this fade; FadeOn is called again each frame while
            // the condition holds.
            if (arrival_anima_state_.normalizedTime >= 0.95f && get_ss_rare_ == false)
            {
                back_flash_eff_obj_.SetActive(false);
                GameSystem.fade_controller.FadeOn(0, 1f, Color.white);
            }
            // The cut object turning inactive marks the end of the arrival, which leads to
            // FadeInArcanaChange.
            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    if (get_ss_rare_ == true)
                    {
                        if (effect_data_.ss_get_eff_obj_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    }
                    else if (get_rare_ == true)
                    {
                        if (effect_data_.rare_arcana_arrival_object_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    }
                    else
                    {
                        if (effect_data_.arcana_arrival_object_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    }
                    break;
                case GameData.SummonType.Accounting:
                    if (get_ss_rare_ == true)
                    {
                        if (effect_data_.ss_get_eff_obj_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    }
                    else if (get_rare_ == true)
                    {
                        if (effect_data_.rare_arcana_arrival_object_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    }
                    else 
                    {
                        if (effect_data_.arcana_arrival_object_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    }
                    break;
                case GameData.SummonType.Artemis:
                        if (effect_data_.art_arcana_arrival_object_.activeSelf == false)
                        {
                            FadeInArcanaChange();
                        }
                    break;
            }

        }

        /// <summary>
        /// アルカナが変わるタイミングでフェードインする
        /// </summary>
        private void FadeInArcanaChange()
        {
            // Fades in from white over 0.3 s, shows the card panel and tap-through, lowers the
            // frame queues back to 3001, then shows card arcana_view_count_ and increments the
            // count; the increment must follow ArcanaTextureChange because that method reads the
            // count as the index of the card to show.
            GameSystem.fade_controller.FadeIn(0, 0f, 0.3f, Color.white);
            arcana_param_.arcana_param_obj_.SetActive(true);
            state_ = SummonState.ArcanaTextureView;
            effect_data_.square_effect_depth_.ReSetQueue(3001);
            effect_data_.rare_square_effect_depth_.ReSetQueue(3001);
            effect_data_.art_square_effect_depth_.ReSetQueue(3001);
            effect_data_.square_effect_depth_.enabled = true;
            effect_data_.rare_square_effect_depth_.enabled = true;
            arcana_base_object_.SetActive(true);
            all_tap_button_.gameObject.SetActive(true);
            all_tap_button_.SetDelegate(AllTapButton);
            ArcanaTextureChange();
            arcana_view_count_++;
        }


        /// <summary>
        /// フェードの時間やタイミングに当たるとアルカナテクスチャを動的ロードする
        /// </summary>
        private void ArcanaTextureViewUpdate()
        {
            // In the card view state it waits for the fade-out started by AllTapButton or
            // ReturnMixidTap to finish, then loads the next card.
            if (state_ != SummonState.ArcanaTextureView)
            {
                return;
            }

            effect_data_.square_collider_.enabled = false;

            // Clearing the flag first ensures the coroutine is started only once per tap.
            if (change_arcana_flag_ == true && GameSystem.fade_controller.IsFade() == false)
            {
                change_arcana_flag_ = false;
                StartCoroutine(ArcanaFileReset());

            }
        }

        private IEnumerator ArcanaFileReset()
        {
            // Frees unused assets, reloads the next card's file into the binder, then fades in and
            // shows it, incrementing the count just like FadeInArcanaChange.
            yield return Resources.UnloadUnusedAssets();
                    System.GC.Collect();
             yield return StartCoroutine(GameSystem.binder.LoadFile(this, sprite_name_list_[arcana_view_count_]));
                    GameSystem.fade_controller.FadeIn(0, 0f, 0.3f, Color.white);
                    ArcanaTextureChange();
                    arcana_view_count_++;
        }

        /// <summary>
        /// ロードしたアルカナテクスチャを画面に表示する
        /// </summary>
        private void ArcanaTextureChange()
        {
            // Card 0 was decoded in LoadTextureList, so DivideLoadTexture runs only for later
            // cards; the card is then shown from slot count % 2.
            arcana_texture_.gameObject.SetActive(true);
            if (arcana_view_count_ >= 1)
            {
                DivideLoadTexture();
            }
            arcana_texture_.mainTexture = null;
            arcana_texture_.mainTexture = divide_arcana_texture_list_[arcana_view_count_ % 2];
            //テクスチャをフェードインさせる演出
            ArcanaTexFadeInAnima();
            //火か金のとき曜日を出現させる
            ActiveWeekEffect(true, GameSystem.arcana_manager.GetArcanaData((int)api_summon_data_.get_arcana[arcana_view_count_].arcanaId));
            ArcanaStatusLabelSet(false);
            arcana_param_.arcana_param_obj_.SetActive(true);

            //SPアルカナの場合は、Sランクのアルカナに変化.
            confirm_arcana_data_ = null;
            // A before-arcana marks a card that changes on screen: it starts showing the before
            // texture and goes to ConfrimAnima.
            confirm_arcana_data_ = GameSystem.arcana_manager.GetDictionaryArcana(summon_data_.get_summon_arcana_data[arcana_view_count_].beforeArcanaId);
            // The flash is shown for new cards only when there is no before-arcana;
            // ArcanaConfirmUpdate handles the flash for changing cards.
            if (api_summon_data_.get_arcana[arcana_view_count_].newFlag == 1 && confirm_arcana_data_ == null)
            {
                back_flash_eff_obj_.SetActive(true);
            }
            else
            {
                back_flash_eff_obj_.SetActive(false);
            }

            //前のデータがある場合(進化するカード)
            if (confirm_arcana_data_ != null)
            {
                // The labels show the before-arcana, and tap-through is hidden until the change
                // effect finishes.
                ArcanaStatusLabelSet(true);
                all_tap_button_.gameObject.SetActive(false);
                arcana_texture_.mainTexture = confirm_texture_[arcana_view_count_ % 2];
                skip_flag_ = false;
                state_ = SummonState.ConfrimAnima;
            }
            else
            {
                // An SP card with no before-arcana is first shown as its same-suit rank 3 card,
                // and the SP sequence then changes it into the SP card.
                if (GameSystem.arcana_manager.IsSPArcana(get_arcana_id_list_[arcana_view_count_]) == true)
                {
                    sp_summon_arcana_data_ = api_summon_data_.get_arcana[arcana_view_count_];
                    sp_arcana_data_ = arcana_data_list_[arcana_view_count_];
                    s_from_sp_arcana_data_ = GetSRankArcanaDataFromSP(arcana_data_list_[arcana_view_count_]);
                    // Computed now so that SPArcanaScaleAnimaEnd can choose between the popup and
                    // the normal card view.
                    is_new_sp_arcana_ = IsNewSPArcana(api_summon_data_, arcana_view_count_);
                    SetSRankArcanaTextureFromSP(s_from_sp_arcana_data_);

                    ArcanaData label_data = s_from_sp_arcana_data_;
                    
                    // The labels show the intermediate card, while the new badge follows the SP
                    // card's own server newFlag.
                    ArcanaStatusLabelSet(false, -1, label_data, sp_summon_arcana_data_);
                    all_tap_button_.gameObject.SetActive(false);
                    skip_button_.gameObject.SetActive(true);
                    if (s_from_sp_texture_dict_.ContainsKey(s_from_sp_arcana_data_.id) == true)
                    {
                        arcana_texture_.mainTexture = s_from_sp_texture_dict_[s_from_sp_arcana_data_.id];
                    }
                    else
                    {
                        Debug.LogWarningFormat("Failed to set texture. id : {0}.", s_from_sp_arcana_data_.id);
                        arcana_texture_.mainTexture = null;
                    }

                    skip_flag_ = false;
                    state_ = SummonState.SPArcanaCutIn;
                }
            }
        }

        /// <summary>
        /// The changing-card sequence: after 1 s the change effect starts; at 61 % the card is
        /// hidden and its texture swapped to the final one; at 100 % the card fades back in with
        /// the final labels and the state returns to ArcanaTextureView.
        /// </summary>
        private void ArcanaConfirmUpdate()
        {
            if (state_ != SummonState.ConfrimAnima)
            {
                return;
            }
            float wait_timer = 1f;
            confirm_timer_ += Time.deltaTime;
            // The activeSelf check ensures the effect and its sound start once per card.
            if (confirm_timer_ >= wait_timer && effect_data_.s_from_effet_object_.activeSelf == false)
            {
                CRI.AtomAudioPlayer.Play("SUMMON_CHANGE_A_S_RANK");
                effect_data_.s_from_effet_object_.SetActive(true);
                effect_data_.s_from_effet_object_.transform.localScale = Vector3.zero;
            }
            if (effect_data_.s_from_effet_object_.activeSelf == true)
            {
                //変化が終わったタイミングでSのテクスチャを載せる
                s_from_state_ = effect_data_.s_from_effet_anima_.GetCurrentAnimatorStateInfo(0);

                if (s_from_state_.normalizedTime >= 0.01f && effect_data_.s_from_effet_object_.transform.localScale == Vector3.zero)
                {
                    effect_data_.s_from_effet_object_.transform.localScale = Vector3.one;
                }
                if (s_from_state_.normalizedTime >= 0.61f)
                {

                    // The count was already incremented, so (count + 1) % 2 equals (count - 1) %
                    // 2, the slot of the card on screen. Example: showing card 2 means count 3,
                    // and (3 + 1) % 2 = 0 = 2 % 2.
                    arcana_texture_.mainTexture = divide_arcana_texture_list_[(arcana_view_count_ + 1) % 2];
                    arcana_texture_.gameObject.SetActive(false);
                    arcana_param_.arcana_param_obj_.SetActive(false);
                    // count - 1 is the card on screen; its flash is hidden while the card is
                    // swapped.
                    if (api_summon_data_.get_arcana[arcana_view_count_ - 1].newFlag == 1)
                    {
                        back_flash_eff_obj_.SetActive(false);
                    }
                }

                if (s_from_state_.normalizedTime >= 1f)
                {
                    arcana_texture_.gameObject.SetActive(true);
                    if (api_summon_data_.get_arcana[arcana_view_count_ - 1].newFlag == 1)
                    {
                        back_flash_eff_obj_.SetActive(true);
                    }
                    ArcanaTexFadeInAnima("ArcanaPopWait");
                    arcana_param_.arcana_param_obj_.SetActive(true);
                    state_ = SummonState.ArcanaTextureView;
                    // Labels now show the card's own data at index count - 1 instead of the
                    // before-arcana.
                    ArcanaStatusLabelSet(false, arcana_view_count_ - 1);
                    all_tap_button_.gameObject.SetActive(true);
                    effect_data_.s_from_effet_object_.SetActive(false);
                    confirm_timer_ = 0f;
                }
            }

        }

        /// <summary>
        /// SPアルカナ表示演出アニメーションのカットインを再生
        /// </summary>
        private void SPArcanaCutInUpdate()
        {
            if(state_ != SummonState.SPArcanaCutIn)
            {
                return;
            }

            // After 1 s the cut-in starts; at 61 % of it the evolution effect starts at a fixed
            // offset with the back sprite behind it, and the state becomes SPArcanaEvolutionAnima.
            float wait_timer = 1f;
            confirm_timer_ += Time.deltaTime;

            //単なるカットインの演出のアニメーションの再生
            if (confirm_timer_ >= wait_timer && effect_data_.sp_cutin_effect_object_.activeSelf == false)
            {
                CRI.AtomAudioPlayer.Play("SUMMON_CHANGE_A_S_RANK");
                effect_data_.sp_cutin_effect_object_.SetActive(true);
                effect_data_.sp_cutin_effect_object_.transform.localScale = Vector3.zero;
            }
            if (effect_data_.sp_cutin_effect_object_.activeSelf == true)
            {
                sp_arcana_cutin_state_ = effect_data_.sp_cutin_effect_anima_.GetCurrentAnimatorStateInfo(0);

                if (sp_arcana_cutin_state_.normalizedTime >= 0.01f && effect_data_.sp_cutin_effect_object_.transform.localScale == Vector3.zero)
                {
                    effect_data_.sp_cutin_effect_object_.transform.localScale = Vector3.one;
                }
                if (sp_arcana_cutin_state_.normalizedTime >= 0.61f)
                {
                    CRI.AtomAudioPlayer.Play("MIXID_RANKUP_START");
                    effect_data_.sp_evolution_anima_effect_object_.SetActive(true);
                    effect_data_.sp_evolution_anima_effect_object_.transform.localPosition = new Vector3(0f, -2.200704f, 0f);
                    back_sprite_.cachedGameObject.SetActive(true);
                    state_ = SummonState.SPArcanaEvolutionAnima;
                }
            }
        }

        /// <summary>
        /// SPアルカナ表示演出アニメーションの、進化のアニメーションを再生
        /// </summary>
        private void SPArcanaEvolutionAnimaUpdate()
        {
            if(state_ != SummonState.SPArcanaEvolutionAnima)
            {
                return;
            }

            // The card panel is hidden during the evolution. At 70 % the screen fades to white and
            // the card's texture is switched to its main slot; at 100 % the effect is closed and
            // the fade reversed.
            sp_arcana_evolution_anima_state_ = effect_data_.sp_evolution_anima_effect_anima_.GetCurrentAnimatorStateInfo(0);
            
            arcana_param_.arcana_param_obj_.SetActive(false);
            if (sp_arcana_evolution_anima_state_.normalizedTime >= 0.7f)
            {
                GameSystem.fade_controller.FadeOn(0, 1f, Color.white);
                // As in ArcanaConfirmUpdate, (count + 1) % 2 is the slot of the card on screen,
                // here the SP card's own texture.
                arcana_texture_.mainTexture = divide_arcana_texture_list_[(arcana_view_count_ + 1) % 2];
                arcana_texture_.gameObject.SetActive(false);
                if (sp_summon_arcana_data_.newFlag == 1)
                {
                    back_flash_eff_obj_.SetActive(false);
                }
            }

            if (sp_arcana_evolution_anima_state_.normalizedTime >= 1f)
            {               
                back_sprite_.cachedGameObject.SetActive(false);
                GameSystem.fade_controller.FadeIn(0, 0f, 0.3f, Color.white, true);
                GameSystem.button_controller.BackLayer();
                effect_data_.sp_evolution_anima_effect_object_.SetActive(false);
            }
            
            //フルスクリーンアニメが終了 && 発光終わったタイミングでSPテクスチャを載せる
            if (GameSystem.fade_controller.IsFade() == false
                && effect_data_.sp_evolution_anima_effect_object_.activeSelf == false)
            {
                state_ = SummonState.SPArcanaScaleAnima;
                if (sp_summon_arcana_data_.newFlag == 1)
                {
                    back_flash_eff_obj_.SetActive(true);
                }
                arcana_param_.arcana_param_obj_.SetActive(true);
                ArcanaData label_data = sp_arcana_data_;
                ArcanaStatusLabelSet(false, -1, label_data, sp_summon_arcana_data_);
                // SPArcanaScaleAnimaEnd is called by name from the iTween completion once the card
                // has scaled in.
                ArcanaTexFadeInAnima("SPArcanaScaleAnimaEnd");
            }
        }

        /// <summary>
        /// SPアルカナ表示演出アニメーションの拡大のアニメーションの終了から、再度のウエイト
        /// </summary>
        private void SPArcanaScaleAnimaEnd()
        {
            //Sランクから変化するアルカナに戻らないように修正　少量
            skip_flag_ = true;

            // Restores tap-through after the SP sequence and sends the state either to the
            // first-get popup or back to the normal card view.
            all_tap_button_.gameObject.SetActive(true);

            confirm_timer_ = 0f;
            //カットインエフェクトはもういらないので削除
            effect_data_.sp_cutin_effect_object_.SetActive(false);

            if (is_new_sp_arcana_ == true)
            {
                state_ = SummonState.SPArcanaPopup;
            }
            else
            {
                state_ = SummonState.ArcanaTextureView;
            }
        }

        /// <summary>
        /// SPアルカナの初回獲得ポップアップ表示
        /// </summary>
        private void SPArcanaPopupUpdate()
        {
            if(state_ != SummonState.SPArcanaPopup)
            {
                return;
            }
            // The popup opens 1 s after the SP card settles, with a black background layer;
            // ClosePopup removes the layer and restores the week effect.
            float wait_timer = 1f;
            confirm_timer_ += Time.deltaTime;
            if (confirm_timer_ >= wait_timer)
            {
                state_ = SummonState.ArcanaTextureView;
                confirm_timer_ = 0f;
                // The popup text comes from the "Summon" text table.
                var table = GameTextBank.GameTextList.GetTable("Summon", "SUMMON_GET_SP_ARCANA");
                string popup_text = string.Format(table.text, "アルカナ名");
                //週アルカナ表示演出をオフ.
                ActiveWeekEffect(false);

                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 400f),
                    true, false, popup_text, null, null, null, true,
                    300, ClosePopup);
            }
        }

        #endregion
        /// <summary>
        /// アルカナのテクスチャをフェードインさせると共に拡大する
        /// </summary>
        private void ArcanaTexFadeInAnima(string oncomplete="ArcanaPopWait")
        {
            // The card starts at alpha 0.3 and scale 0.98, is scaled down from 4x over 0.199 s,
            // then settled to 1x over the remaining 0.001 s, while alpha rises to 1 over 0.2 s.
            // The oncomplete name is called on this view by SendMessage, so it must match a method
            // name exactly.
            arcana_texture_.alpha = 0.3f;
            arcana_texture_.gameObject.transform.localScale = new Vector3(0.98f, 0.98f, 1f);
            arcana_texture_.gameObject.SetActive(true);
            float time = 0.2f;
            float tex_time = 0.199f;
            CRI.AtomAudioPlayer.Play("ANSWER_HIT_TEXT");
            Hashtable anim_hash = new Hashtable();
            anim_hash.Add("scale", new Vector3(4f, 4f, 1f));
            anim_hash.Add("time", tex_time);
            anim_hash.Add("easetype", iTween.EaseType.easeOutQuart);
            iTween.ScaleFrom(arcana_texture_.gameObject, anim_hash);
            anim_hash.Clear();
            anim_hash.Add("scale", new Vector3(1f, 1f, 1f));
            anim_hash.Add("time", time - tex_time);
            anim_hash.Add("delay", tex_time);
            anim_hash.Add("easetype", iTween.EaseType.easeInExpo);
            iTween.ScaleTo(arcana_texture_.gameObject, anim_hash);
            anim_hash.Clear();
            anim_hash.Add("from", 0.3f);
            anim_hash.Add("to", 1f);
            anim_hash.Add("time", time);
            anim_hash.Add("oncomplete", oncomplete);
            anim_hash.Add("oncompletetarget", gameObject);
            anim_hash.Add("onupdate", "ArcanaAlphaUpdate");
            anim_hash.Add("onupdatetarget", gameObject);
            anim_hash.Add("easetype", iTween.EaseType.easeOutQuart);
            iTween.ValueTo(arcana_texture_.gameObject, anim_hash);
        }

        /// <summary>
        /// アルカナの変化でアルファ値変更用
        /// </summary>
        /// <param name="value"></param>
        private void ArcanaAlphaUpdate(float value)
        {
            // Called by name from the alpha tween in ArcanaTexFadeInAnima.
            arcana_texture_.alpha = value;
        }

        /// <summary>
        /// 演出側のボタンを押した時の挙動
        /// </summary>
        /// <param name="flag"></param>
        private void AllTapButton(int flag)
        {
            // Hides the week effect first; the branches that show a card turn it on again.
            effect_depth_set_.gameObject.SetActive(false);
            Debug.LogWarning("AllTapButton : " + state_);

            // SP, arrival and SS-wait phases ignore the tap. The frame phases jump straight to the
            // first card. Every other state, including EndSummon, advances to the next card, a
            // mix, or the end.
            switch (state_)
            {
                // SP召喚中は、演出ごとの管理を行うので、全体用ボタンに関しては何も処理を行わない.
                case SummonState.SPArcanaCutIn:
                case SummonState.SPArcanaEvolutionAnima:
                case SummonState.SPArcanaScaleAnima:
                case SummonState.SPArcanaPopup:
                case SummonState.ArcanaArrivalEffect:
                case SummonState.SsRareWait:
                    break;

                // Jumping ahead stops the sounds, hides every change and cut effect, leaves only
                // the base frame for the type visible, hides the pops and shows card
                // arcana_view_count_, which is 0 at this point.
                case SummonState.FadeInWait:
                case SummonState.SquareChange:
                case SummonState.ArcanaPopEffect:
                    {
                        //SEの停止
                        CRI.AtomAudioPlayer.StopSe();
                        arcana_param_.arcana_param_obj_.SetActive(true);
                        effect_data_.square_change_eff_obj_.SetActive(false);
                        effect_data_.moon_change_effet_object_.SetActive(false);
                        effect_data_.rare_square_change_eff_obj_.SetActive(false);
                        effect_data_.rare_square_effect_object_.SetActive(false);
                        effect_data_.square_effect_object_.SetActive(false);
                        effect_data_.art_square_effect_object_.SetActive(false);
                        effect_data_.ticket_change_effet_object_.SetActive(false);
                        effect_data_.ss_get_eff_obj_.SetActive(false);
                        switch (summon_type_)
                        {
                            case GameData.SummonType.Normal:
                                if (get_rare_ == true)
                                {
                                    effect_data_.rare_arcana_arrival_object_.SetActive(false);
                                    effect_data_.rare_square_effect_object_.SetActive(true);
                                }
                                else
                                {
                                    effect_data_.arcana_arrival_object_.SetActive(false);
                                    effect_data_.square_effect_object_.SetActive(true);
                                }
                                break;
                            case GameData.SummonType.Accounting:
                                if (get_rare_ == true)
                                {
                                    effect_data_.rare_arcana_arrival_object_.SetActive(false);
                                    effect_data_.rare_square_effect_object_.SetActive(true);
                                }
                                else
                                {
                                    effect_data_.arcana_arrival_object_.SetActive(false);
                                    effect_data_.square_effect_object_.SetActive(true);
                                }
                                break;
                            case GameData.SummonType.Artemis:
                                effect_data_.art_arcana_arrival_object_.SetActive(false);
                                effect_data_.art_square_effect_object_.SetActive(true);
                                break;
                        }
                        for (int i = 0; i < arcana_pop_list_.Count; i++)
                        {
                            arcana_pop_list_[i].gameObject.SetActive(false);
                        }

                        //週アルカナ表示演出.
                        ActiveWeekEffect(true, GameSystem.arcana_manager.GetArcanaData((int)api_summon_data_.get_arcana[arcana_view_count_].arcanaId));

                        FadeInArcanaChange();
                    } break;

                // TapWait and ConfrimAnima also land here; tap-through is hidden in both.
                case SummonState.EndSummon:
                default:
                    {
                        //週アルカナ表示演出.
                        ActiveWeekEffect(false);
                        arcana_param_.arcana_param_obj_.SetActive(true);
                        arcana_texture_.gameObject.SetActive(true);
                        // A mix starts when the card on screen (count - 1) has the same suit as
                        // the first mixable arcana and its summon new_flag is 0; the next card
                        // then waits for ReturnMixidTap.
                        if (summon_data_.user_summon_arcana_data != null
                            && summon_data_.user_summon_arcana_data.Count > 0)
                        {
                            search_num_ = GameSystem.arcana_manager.GetSuit(arcana_data_list_[arcana_view_count_ - 1].id);

                            //同じスートのアルカナが混合用のアルカナがあるので合成に行く
                            int num = GameSystem.arcana_manager.GetSuit(summon_data_.user_summon_arcana_data[0].arcana_id);
                            if (search_num_ == num
                                && summon_data_.get_summon_arcana_data[arcana_view_count_-1].new_flag == 0)
                            {
                                ArcanaMixid(arcana_view_count_-1);
                                break;
                            }
                        }
                        // Once all cards have been shown the sequence ends; otherwise a 0.3 s
                        // white fade-out starts and ArcanaTextureViewUpdate loads the next card
                        // when it ends.
                        if (arcana_view_count_ >= get_arcana_num_)
                        {
                            EndSummonEffect();
                            break;
                        }
                        //ここには来ないはずだけど、万が一IsFadeがおかしくなったら２重起動等が起こる可能性あるので
                        if (change_arcana_flag_ == true && GameSystem.fade_controller.IsFade() == true)
                        {
                            break;
                        }
                        GameSystem.fade_controller.FadeOut(0, 1f, 0.3f, Color.white);
                        change_arcana_flag_ = true;
                    } break;
            }
        }

        /// <summary>
        /// 混合演出からの戻す
        /// </summary>
        /// <param name="flag">フラグ</param>
        private void ReturnMixidTap(int flag)
        {
            // Return callback from the mix view; it hides the card and goes to the next card or
            // the end, without checking for another mix.
            arcana_param_.arcana_param_obj_.SetActive(false);
            arcana_texture_.gameObject.SetActive(false);
            if (arcana_view_count_ >= get_arcana_num_)
            {
                EndSummonEffect();
                return;
            }
            if (change_arcana_flag_ == true && GameSystem.fade_controller.IsFade() == true)
            {
                return;
            }
            GameSystem.fade_controller.FadeOut(0, 1f, 0.3f, Color.white);
            change_arcana_flag_ = true;
        }

        /// <summary>
        /// アルカナ混合演出.
        /// </summary>
        /// <param name="view_num">演出してるアルカナの数.</param>
        private void ArcanaMixid(int view_num)
        {
            // The first mixable entry is used and then removed, so each later matching card is
            // compared against the next entry. Example: with two entries, the first matching card
            // consumes entry 0, and the next match uses what was entry 1.
            int arcana_id = summon_data_.user_summon_arcana_data[0].arcana_id;
            search_list_.Clear();
            search_list_.Add(arcana_data_list_[view_num].id);
            arcana_texture_.gameObject.SetActive(false);
            arcana_param_.arcana_param_obj_.SetActive(false);

            // ReturnMixidTap resumes this view when the mix view is closed, and the lambda resets
            // the skip button's layer.
            manager_.arcana_mixid.ArcanaMixedStart(arcana_id, search_list_, summon_data_.user_summon_arcana_data[0], 10, ReturnMixidTap,() => skip_button_.ResetLayer());
            summon_data_.user_summon_arcana_data.Remove(summon_data_.user_summon_arcana_data[0]);
        }

        /// <summary>
        /// 召喚演出終了.
        /// </summary>
        private void EndSummonEffect()
        {
            // Restores the UI hidden at the start, hides the frame and tap-through, returns the
            // pops to the pool, restores the BGM volume, removes the background layer and destroys
            // every decoded texture, then shows the summon list.
            state_ = SummonState.EndSummon;
            skip_flag_ = true;
            skip_button_.gameObject.SetActive(false);
            marseille_param_.marseille_popup_.SetActive(false);
            arcana_base_object_.SetActive(false);
            GameSystem.header.HeaderActiveNonDisable(true);
            GameSystem.launcher.LauncherActive(true);

            switch (summon_type_)
            {
                case GameData.SummonType.Normal:
                    if (get_rare_ == true)
                    {
                        effect_data_.rare_square_effect_object_.SetActive(false);
                    }
                    else
                    {
                        effect_data_.square_effect_object_.SetActive(false);
                    }
                    break;

                case GameData.SummonType.Accounting:
                    if (get_rare_ == true)
                    {
                        effect_data_.rare_square_effect_object_.SetActive(false);
                    }
                    else
                    {
                        effect_data_.square_effect_object_.SetActive(false);
                    }
                    break;

                case GameData.SummonType.Artemis:
                    effect_data_.art_square_effect_object_.SetActive(false);
                    break;
            }

            all_tap_button_.gameObject.SetActive(false);
            DespownSummonEffect();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            manager_.summon_list_view.SummonListView();
            arcana_param_.arcana_param_obj_.SetActive(false);
            back_flash_eff_obj_.SetActive(false);
            CRI.AtomAudioPlayer.SetVolume("bgm", bgm_volume_);

            GameSystem.fade_controller.BackOff(FadeController.BackType.kNonePanel);

            // The textures decoded in SetSRankArcanaTextureFromSP, DivideLoadTexture and
            // LoadTextureList are destroyed here.
            foreach (KeyValuePair<int, Texture2D> pair in s_from_sp_texture_dict_)
            {
                GameObject.Destroy(pair.Value);
            }
            for (int i = 0; i < divide_arcana_texture_list_.Length; i++)
            {
                GameObject.Destroy(divide_arcana_texture_list_[i]);
            }
            for (int i = 0; i < confirm_texture_.Length; i++)
            {
                if (confirm_texture_[i] == null)
                {
                    continue;
                }
                GameObject.Destroy(confirm_texture_[i]);
            }
            arcana_texture_.mainTexture = null;
            // A fade that is still running is turned off so the summon list is not left behind
            // white.
            if (GameSystem.fade_controller.IsFade() == true)
            {
                Debug.LogWarningFormat("Fade off.");
                GameSystem.fade_controller.FadeOff();
            }
        }

        /// <summary>
        /// 本データを指定したい場合は、対象データのIdを入れてください。
        /// </summary>
        /// <param name="confirm_status">演出前のデータの指定.</param>
        /// <param name="index">本データのIdなら、このindexは指定しても指定しなくてもいい.</param>
        /// <param name="use_arcana_data">SPアルカナ演出用の代用データ.</param>
        /// <param name="use_api_arcana_data">SPアルカナ演出用の代用新規フラグのデータ.</param>
        private void ArcanaStatusLabelSet(bool confirm_status, int index = -1, ArcanaData use_arcana_data = null, API.ArcanaData use_api_arcana_data = null)
        {
            // An index of -1 means the card about to be shown (arcana_view_count_). An index past
            // the end is stepped back by one. Example: with 3 cards and a count of 3 the labels
            // use card 2.
            int get_index = index;
            if(get_index == -1)
            {
                get_index = arcana_view_count_;
            }

            if(get_index >= get_arcana_num_)
            {
                get_index--;
            }
            ArcanaData data = new ArcanaData();
            // Priority for the data shown: the override passed in, then the before-arcana when
            // confirm_status is true, otherwise the card at the resolved index.
            if (use_arcana_data != null)
            {
                data = use_arcana_data;
            }
            else
            {
                if (confirm_status == true)
                {
                    data = confirm_arcana_data_;
                }
                else
                {
                    data = arcana_data_list_[get_index];
                }
            }

            // Builds the week sprite name from "week_" and the week type padded to two digits.
            // Example: week_type 5 gives "week_05".
            arcana_param_.week_sprite_.spriteName = string.Format("{0}{1,0:D2}",week_name_, data.week_type);
            arcana_param_.arcana_suit_label_.text = GameSystem.arcana_manager.GetSuitData(data.suit).name;
            arcana_param_.arcana_name_label_.text = data.name;
            arcana_param_.arcana_rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameBattleBeforeRank(data);
            arcana_param_.arcana_degree_label_.text = data.degree;
            arcana_param_.arcana_description_label_.text = GameSystem.arcana_manager.GetDescription(data.id);
            SetCenterPosition(arcana_param_.week_base_sprite_, arcana_param_.arcana_suit_label_);
            // The new badge follows the override server data when given; otherwise it follows the
            // card's newFlag, and it is never shown for before-arcana labels.
            if (use_api_arcana_data != null)
            {
                if (use_api_arcana_data.newFlag == 1)
                {
                    new_get_obj_.SetActive(true);
                }
                else
                {
                    new_get_obj_.SetActive(false);
                }
            }
            else if (api_summon_data_.get_arcana[get_index].newFlag == 1 && confirm_status == false)
            {
                new_get_obj_.SetActive(true);
            }
            else
            {
                new_get_obj_.SetActive(false);
            }

            //レアリティ表示をウィークベースの下に
            SetRankPosition();
        }

        /// <summary>
        /// スートやアルカナが変わる毎にウィークベースの位置調整
        /// </summary>
        /// <param name="sprite">位置調整したいスプライト</param>
        /// <param name="label">位置調整したいラベル</param>
        private void SetCenterPosition(UISprite sprite, UILabel label)
        {
            // The label width is estimated as character count times font size. Example: 4
            // characters at size 20 give 80, so the sprite goes to x = -40 and the label to x =
            // half the sprite's width.
            float sprite_width = sprite.width;
            float label_width = label.text.Length * label.fontSize;
            Vector3 result_pos = Vector3.zero;
            result_pos.x = ((-label_width) -0) / 2;
            sprite.transform.localPosition = result_pos;
            result_pos.x = sprite_width / 2;
            label.transform.localPosition = result_pos;
        }

        /// <summary>
        /// 方角とレアリティの表示の位置調整
        /// </summary>
        private void SetRankPosition()
        {
            // Simplifies to rank x = -degree_width / 2 and degree x = (rank width + 10) / 2.
            // Example: a 50-wide rank sprite and 3 characters at size 24 (72) place the rank at
            // -36 and the degree label at 30.
            float sprite_width = 0f;
            float sprite_width_ = 0f;
            float degree_width = 0f;
            sprite_width_ = arcana_param_.arcana_rank_sprite_.width + 10;
            degree_width = arcana_param_.arcana_degree_label_.text.Length * arcana_param_.arcana_degree_label_.fontSize;
            sprite_width = sprite_width_ + degree_width;
            Vector3 result_pos = new Vector3(0f, arcana_param_.arcana_rank_sprite_.transform.localPosition.y, arcana_param_.arcana_rank_sprite_.transform.localPosition.z);
            result_pos.x = ((sprite_width_-degree_width) - sprite_width) / 4;
            arcana_param_.arcana_rank_sprite_.transform.localPosition = result_pos;
            result_pos.x = ((sprite_width_ - degree_width) + sprite_width) / 4;
            arcana_param_.arcana_degree_label_.transform.localPosition = result_pos;
        }

        /// <summary>
        /// スキップして一回１回の演出モードに戻ります.
        /// </summary>
        /// <param name="flag"></param>
        private void SummonEffectSkip(int flag)
        {
            // Ignored while skip_flag_ is set; it then sets the flag and hides the button so the
            // skip runs once.
            if(skip_flag_ == true)
            {
                return;
            }

            skip_flag_ = true;
            skip_button_.gameObject.SetActive(false);
            switch (state_)
            {
                // The confirm and SP phases skip the jump to the first card; every state then
                // falls through to the shared cleanup and EndSummonEffect below.
                case SummonState.ConfrimAnima:
                case SummonState.SPArcanaCutIn:
                case SummonState.SPArcanaEvolutionAnima:
                case SummonState.SPArcanaScaleAnima:
                case SummonState.SPArcanaPopup:
                    break;

                default:
                    {
                        //SEの停止
                        CRI.AtomAudioPlayer.StopSe();
                        arcana_param_.arcana_param_obj_.SetActive(true);
                        effect_data_.square_change_eff_obj_.SetActive(false);
                        effect_data_.moon_change_effet_object_.SetActive(false);
                        effect_data_.rare_square_change_eff_obj_.SetActive(false);
                        effect_data_.rare_square_effect_object_.SetActive(false);
                        effect_data_.square_effect_object_.SetActive(false);
                        effect_data_.art_square_effect_object_.SetActive(false);
                        effect_data_.ticket_change_effet_object_.SetActive(false);
                        effect_data_.ss_get_eff_obj_.SetActive(false);
                        switch (summon_type_)
                        {
                            case GameData.SummonType.Normal:
                                if (get_rare_ == true)
                                {
                                    effect_data_.rare_arcana_arrival_object_.SetActive(false);
                                    effect_data_.rare_square_effect_object_.SetActive(true);
                                }
                                else
                                {
                                    effect_data_.arcana_arrival_object_.SetActive(false);
                                    effect_data_.square_effect_object_.SetActive(true);
                                }
                                break;
                            case GameData.SummonType.Accounting:
                                if (get_rare_ == true)
                                {
                                    effect_data_.rare_arcana_arrival_object_.SetActive(false);
                                    effect_data_.rare_square_effect_object_.SetActive(true);
                                }
                                else
                                {
                                    effect_data_.arcana_arrival_object_.SetActive(false);
                                    effect_data_.square_effect_object_.SetActive(true);
                                }
                                break;
                            case GameData.SummonType.Artemis:
                                effect_data_.art_arcana_arrival_object_.SetActive(false);
                                effect_data_.art_square_effect_object_.SetActive(true);
                                break;
                        }
                        for (int i = 0; i < arcana_pop_list_.Count; i++)
                        {
                            arcana_pop_list_[i].gameObject.SetActive(false);

                        }
                        //インデックスのオーバーフローを回避.
                        arcana_view_count_ = Mathf.Min(arcana_view_count_, api_summon_data_.get_arcana.Count - 1);

                        //週アルカナ表示演出.
                        ActiveWeekEffect(true, GameSystem.arcana_manager.GetArcanaData((int)api_summon_data_.get_arcana[arcana_view_count_].arcanaId));

                        FadeInArcanaChange();
                    } break;
            }
            // Closes every one-shot effect, skips any running mix, then ends the whole summon, so
            // skipping finishes the sequence from any state that reaches here.
            effect_data_.s_from_effet_object_.SetActive(false);
            effect_data_.sp_cutin_effect_object_.SetActive(false);
            effect_data_.sp_evolution_anima_effect_object_.SetActive(false);
            effect_data_.moon_change_effet_object_.SetActive(false);
            effect_data_.ticket_change_effet_object_.SetActive(false);
            effect_data_.ss_get_eff_obj_.SetActive(false);
            manager_.arcana_mixid.Skip();
            EndSummonEffect();
        }

        #region エフェクトのデータをセットする
        /// <summary>
        /// 効果データセット.
        /// </summary>
        private void EffectDataSet()
        {
            // Creates each effect under the effect base, inactive at scale one, and stores its
            // root and the Animator on its "body" child. The first frame also supplies the
            // collider, depth setter and button used for the tap.
            Transform create_effect = effect_manager_.Create("ef_summons_01");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.square_effect_anima_ = create_effect.FindChild("body").GetComponent<Animator>();
            effect_data_.square_effect_object_ = create_effect.gameObject;
            effect_data_.square_collider_ = create_effect.GetComponent<Collider>();
            effect_data_.square_effect_depth_ = create_effect.GetComponent<EffectDepthSet>();
            effect_data_.square_button_ = create_effect.GetComponent<ButtonTemplate>();

            create_effect = effect_manager_.Create("ef_summons_01_rare");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.rare_square_effect_anima_ = create_effect.FindChild("body").GetComponent<Animator>();
            effect_data_.rare_square_effect_object_ = create_effect.gameObject;
            effect_data_.rare_square_effect_depth_ = create_effect.GetComponent<EffectDepthSet>();

            create_effect = effect_manager_.Create("ef_summons_01_art");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.art_square_effect_object_ = create_effect.gameObject;
            effect_data_.art_square_effect_anima_ = create_effect.FindChild("body").GetComponent<Animator>();
            effect_data_.art_square_effect_depth_ = create_effect.GetComponent<EffectDepthSet>();

            create_effect = effect_manager_.Create("ef_summons_03");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.arcana_arrival_object_ = create_effect.gameObject;
            effect_data_.arcana_arrival_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_03 rare");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.rare_arcana_arrival_object_ = create_effect.gameObject;
            effect_data_.rare_arcana_arrival_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_03_art");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.art_arcana_arrival_object_ = create_effect.gameObject;
            effect_data_.art_arcana_arrival_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_04");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.square_change_eff_obj_ = create_effect.gameObject;
            effect_data_.square_change_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_04 rare");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.rare_square_change_eff_obj_ = create_effect.gameObject;
            effect_data_.rare_square_change_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_s_from_a");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.s_from_effet_object_ = create_effect.gameObject;
            effect_data_.s_from_effet_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_sp_from_s");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.sp_cutin_effect_object_ = create_effect.gameObject;
            effect_data_.sp_cutin_effect_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_evolution_01");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.sp_evolution_anima_effect_object_ = create_effect.gameObject;
            effect_data_.sp_evolution_anima_effect_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_moon");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.moon_change_effet_object_ = create_effect.gameObject;
            effect_data_.moon_change_effet_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_ticket");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.ticket_change_effet_object_ = create_effect.gameObject;
            effect_data_.ticket_change_effet_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            create_effect = effect_manager_.Create("ef_summons_ss_cutin");
            create_effect.parent = effect_base_trans_;
            create_effect.localScale = Vector3.one;
            create_effect.gameObject.SetActive(false);
            effect_data_.ss_get_eff_obj_ = create_effect.gameObject;
            effect_data_.ss_get_eff_anima_ = create_effect.FindChild("body").GetComponent<Animator>();

            // The pop effects are kept unparented and inactive because CreateSummonEffect uses
            // them as pool prefabs.
            arcana_pop_trans_ = effect_manager_.Create("ef_summons_02");
            arcana_pop_trans_.gameObject.SetActive(false);

            rare_arcana_pop_trans_ = effect_manager_.Create("ef_summons_02 rare");
            rare_arcana_pop_trans_.gameObject.SetActive(false);
            create_effect = null;
        }
        #endregion

        /// <summary>
        /// SP演出 → 通常演出への切り替え時の、ポップアップ.
        /// ポップアップのクローズ後、黒幕を隠してWeekアルカナ表示演出をオンにします.
        /// </summary>
        /// <param name="flag"></param>
        private void ClosePopup(int flag)
        {
            // The week effect is restored for the card on screen (arcana_view_count_ - 1) after
            // the black layer used for the SP popup is removed.
            GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
            ActiveWeekEffect(true, GameSystem.arcana_manager.GetArcanaData((int)api_summon_data_.get_arcana[arcana_view_count_ - 1].arcanaId));
        }

        /// <summary>
        /// 週アルカナのエフェクト表示制御.
        /// </summary>
        /// <param name="in_active">アクティブ状態.</param>
        private void ActiveWeekEffect(bool in_active, ArcanaData in_arcana_data = null)
        {
            // When activating, the effect is shown only if AppGameData.IsWeekEffectActiveDay
            // accepts the card's data; deactivating ignores the card.
            if (in_active == true)
            {
                effect_depth_set_.gameObject.SetActive(AppGameData.IsWeekEffectActiveDay(in_arcana_data));
            }
            else
            {
                effect_depth_set_.gameObject.SetActive(in_active);
            }
        }

        /// <summary>
        /// 削除.
        /// </summary>
        private void OnDestroy()
        {
            // Drops the serialized UI references when the view is destroyed.
            all_tap_button_ = null;
            skip_button_ = null;
            back_sprite_ = null;
            arcana_pop_trans_ = null;
            rare_arcana_pop_trans_ = null;

            marseille_param_.marseille_popup_ = null;
            marseille_param_.marseille_label_ = null;
            marseille_param_.marseille_texture_ = null;
            marseille_param_.tap_text_obj_ = null;
            marseille_param_.balloon_obj_ = null;
            marseille_param_.curve_anima_ = null;
            marseille_param_.curve_scale_ = null;

            arcana_param_.arcana_param_obj_ = null;
            arcana_param_.arcana_suit_label_ = null;
            arcana_param_.arcana_name_label_ = null;
            arcana_param_.arcana_rank_sprite_ = null;
            arcana_param_.arcana_degree_label_ = null;
            arcana_param_.arcana_description_label_ = null;
            arcana_param_.week_sprite_ = null;
            arcana_param_.week_base_sprite_ = null;
        }
    }
}
