/*
 * Plays the card-summon presentation as a state machine. SummonStart stores the API result, then
 * the states run in order: setup, a tap on the central square, the square change, one pop per card
 * and an arrival effect. After that, each card runs through fade-in, an optional change view
 * (Confirm or SP), an optional merge (Mix) and an advance (CheckEnd), until End tears everything
 * down. Initialize must finish first, because the Load state builds the effect objects into
 * effect_data_ and only then sets is_init. The nested states share the owner's private fields,
 * with arcana_view_count_ as the common index into the parallel card lists. Skips are polled each
 * frame: buttons set skip_ or all_skip_, and a state's OnProc stops cor_ and jumps ahead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using Academy.Common;
using Academy.Arcana;
using Academy.Popup;
using PathologicalGames;
using SummonType = Academy.Common.GameData.SummonType;

namespace Academy.Summon
{
    public class SummonEffect: FSM.StateMachine<SummonEffect>
    {
        /// <summary>
        /// Holds references to every effect built in EffectDataSet. Each pair is the instantiated
        /// root object, which the states switch on and off, and the Animator on its "body" child,
        /// whose progress the coroutines poll to time the sequence. Only the first square effect
        /// also keeps its collider, depth setter and button, because it is the tap target.
        /// </summary>
        [System.Serializable]
        private class EffectData
        {
            public Animator square_effect_anima_;                   //通常カード出現エフェクトアニメ
            public GameObject square_effect_object_;                //通常カード出現エフェクトオブジェクト
            public Collider square_collider_;                       //カード出現エフェクトBOXColl
            public EffectDepthSet square_effect_depth_;             //通常カード出現エフェクト深度
            public ButtonTemplate square_button_;                   //カード出現エフェクトボタン

            public Animator rare_square_effect_anima_;              //レア以上カード出現エフェクトアニメ
            public GameObject rare_square_effect_object_;           //レア以上カード出現エフェクトオブジェクト
            public EffectDepthSet rare_square_effect_depth_;        //レア以上カード出現エフェクト深度

            public GameObject art_square_effect_object_;            //アルテミス形状変更時のエフェクトオブジェクト
            public Animator art_square_effect_anima_;               //アルテミス形状変更時のエフェクトアニメ
            public EffectDepthSet art_square_effect_depth_;         //アルテミス形状変更時のエフェクト深度

            public GameObject arcana_arrival_object_;               //カード出現エフェクトオブジェクト
            public Animator arcana_arrival_anima_;                  //カード出現エフェクトアニメ

            public GameObject rare_arcana_arrival_object_;          //レア以上カード出現エフェクトオブジェクト
            public Animator rare_arcana_arrival_anima_;             //レア以上カード出現エフェクトアニメ

            public GameObject square_change_eff_obj_;               //形状変更時のエフェクトオブジェクト
            public Animator square_change_anima_;                   //形状変更時のエフェクトアニメ

            public GameObject rare_square_change_eff_obj_;          //レア以上形状変更時のエフェクトオブジェクト
            public Animator rare_square_change_anima_;              //レア以上形状変更時のエフェクトアニメ

            public GameObject art_arcana_arrival_object_;           //カード出現エフェクトオブジェクト
            public Animator art_arcana_arrival_anima_;              //カード出現エフェクトアニメ

            public GameObject s_from_effet_object_;               //Sからの進化を伝えるエフェクト
            public Animator s_from_effet_anima_;                  //Sからの進化を伝えるアニメ
            public GameObject sp_cutin_effect_object_;            //SP進化を伝えるエフェクト
            public Animator sp_cutin_effect_anima_;               //SP進化を伝えるアニメ
            public GameObject sp_evolution_anima_effect_object_;  //SP進化アニメ
            public Animator sp_evolution_anima_effect_anima_;     //SP進化アニメ

            public GameObject moon_change_effet_object_;            //月のエフェクトオブジェクト
            public Animator moon_change_effet_anima_;               //月のエフェクトアニメ
            public GameObject ticket_change_effet_object_;          //チケットのエフェクトオブジェクト
            public Animator ticket_change_effet_anima_;             //チケットのエフェクトアニメ

            public GameObject ss_get_eff_obj_;                      //SS級入手時のエフェクトオブジェクト
            public Animator ss_get_eff_anima_;                      //SS級入手時のエフェクトアニメ
        }

        /// <summary>
        /// Chooses which card ArcanaStatusLabelSet describes. kNormal shows the obtained card and
        /// is the only mode that can show the NEW mark. kSPRare shows the S-rank card derived from
        /// an SP card. kConfirm shows the card named by beforeArcanaId.
        /// </summary>
        private enum DirectionType
        {
            kNormal,
            kSPRare,
            kConfirm
        }

        /// <summary>
        /// Prefix for the week sprite name. ArcanaStatusLabelSet appends week_type as two digits,
        /// so week_type 5 gives "week_05".
        /// </summary>
        private const string week_name_ = "week_";

        [SerializeField] private SummonEffectManager ef_manager_;
        [SerializeField] private Transform ef_trans_;
        [SerializeField] private SummonEffectMarseille marseille_;              //マルセイユタロット

        [SerializeField] private ButtonTemplate all_tap_button_;                //全体スキップボタン
        [SerializeField] private ButtonTemplate skip_button_;                   //右上スキップボタン

        [SerializeField] private GameObject arcana_base_object_;                //カード本体オブジェクト
        [SerializeField] private GameObject arcana_param_obj_;                  //カード本体パラメータ
        [SerializeField] private UITexture arcana_texture_;                     //カード画像

        [SerializeField] private UISprite week_sprite_;                         //週スプライト
        [SerializeField] private UISprite week_base_sprite_;                    //週外側バススプライト

        [SerializeField] private UILabel arcana_suit_label_;                    //UI ラベル
        [SerializeField] private UILabel arcana_name_label_;                    //UI ラベル
        [SerializeField] private UISprite arcana_rank_sprite_;                  //UI ラベル
        [SerializeField] private UILabel arcana_degree_label_;                  //UI ラベル
        [SerializeField] private UILabel arcana_description_label_;             //UI ラベル

        [SerializeField] private UISprite back_sprite_;                         //UI 背景スプライト
        [SerializeField] private GameObject back_flash_eff_obj_;                //UI 背景Flashエフェクト
        [SerializeField] private GameObject new_get_obj_;                       //NEW

        [SerializeField] private EffectDepthSet effect_depth_set_;

        /// <summary>
        /// Filled once by EffectDataSet at the end of loading. Every state from Start onward reads
        /// these fields, so SummonStart must not run before is_init is true.
        /// </summary>
        private EffectData effect_data_ = new EffectData();     //エフェクトデータ
        private API.RareGachaData api_summon_data_;
        private SummonManager manager_;
        private SummonArcanaData summon_data_ = new SummonArcanaData();     //アルカナデータ

        /// <summary>
        /// These three lists are rebuilt together in CreateArcanaData and follow the order of
        /// api_summon_data_.get_arcana, so entry i of each describes the same obtained card.
        /// </summary>
        private List<ArcanaData> arcana_data_list_ = new List<ArcanaData>();
        private List<int> get_arcana_rank_list_ = new List<int>();
        private List<int> get_arcana_id_list_ = new List<int>();
        /// <summary>
        /// The sprite-name lists are also indexed by card position. s_from_sp and confirm entries
        /// are null when a card has no such image, and their users check with string.IsNullOrEmpty
        /// before loading or removing them.
        /// </summary>
        private List<string> sprite_name_list_ = new List<string>();
        private List<string> confirm_sprite_name_list_ = new List<string>();
        private List<string> s_from_sp_sprite_name_list_ = new List<string>();      //SからSPに変更時の画像名リスト
        /// <summary>
        /// One pooled pop effect per card, in get order. SetPopEffectData fills it and
        /// SummonEffectEnd returns each entry to the pool.
        /// </summary>
        private List<Transform> arcana_pop_list_ = new List<Transform>();

        private Transform arcana_pop_trans_;         //カードポップエフェクト
        private Transform rare_arcana_pop_trans_;    //レア以上カードポップエフェクト

        private SummonType summon_type_;             //表示タイプ

        private int get_arcana_num_;                 //今回取得したカード枚数
        /// <summary>
        /// Index of the card on screen. SummonEffectStart resets it to 0, and only
        /// SummonEffectCheckEnd advances it; that state ends the summon once the index reaches
        /// get_arcana_num_.
        /// </summary>
        private int arcana_view_count_;              //現在表示中のカードのインデックス
        /// <summary>
        /// Stored by ArcanaTexFadeInAnima and run once by OnCompleteArcanaAlphaUpdate, which then
        /// clears it so a later fade-in without a callback cannot fire it again.
        /// </summary>
        private System.Action on_complete_alpha_update_;          //カードのアルファ値ゲージ完了時のデリゲート

        /// <summary>
        /// get_rare_ is true when any card has rank 3 or more. SetGetRareFlag sets get_ss_rare_ and
        /// leaves it false for Artemis summons. Together the two flags pick the square, arrival and
        /// cut-in effects.
        /// </summary>
        private bool get_ss_rare_;
        private bool get_rare_;
        /// <summary>
        /// BGM volume saved in TapSquare just before it mutes the music, and written back in
        /// SummonEffectEnd.
        /// </summary>
        private float bgm_volume_;
        /// <summary>
        /// Playback handle of the waiting loop SE started in SquareEffectSet, kept so that
        /// TapSquare can stop exactly that sound.
        /// </summary>
        private CriAtomExPlayback square_loop_se_;                //真四角になった時のループSE

        /// <summary>
        /// Both textures are created per card in SummonEffectFadeInCange, which destroys the
        /// previous pair before building the next, so at most one of each exists at a time.
        /// </summary>
        private Texture2D before_texture_;              //表示するカードの変更前画像
        private Texture2D main_texture_;                //表示するカードの画像

        /// <summary>
        /// Set only at the very end of LoadResource, after every effect exists. Initialize returns
        /// early once it is true.
        /// </summary>
        public bool is_init
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts loading without waiting for it. The Init state moves straight to Load, which runs
        /// LoadResource as a coroutine, so this returns before resources are ready.
        /// </summary>
        public void Initialize(SummonManager manager)
        {
            if (is_init)
            {
                return;
            }

            manager_ = manager;

            SetState<SummonEffectInit>();
        }

        /// <summary>
        /// Entry point for one summon. It hides the header, launcher, full-screen tap, tarot popup
        /// and lineup button, and SummonEffectEnd restores them. It then records the card count and
        /// result and hands control to SummonEffectStart.
        /// </summary>
        public void SummonStart(API.RareGachaData summon_data, SummonType summon_type)
        {
            GameSystem.header.HeaderActiveNonDisable(false);
            GameSystem.launcher.LauncherActive(false);

            all_tap_button_.gameObject.SetActive(false);
            manager_.summon_marseille_popup.MarseillePopupActive(false);
            manager_.SetLineupButtonActive(false);

            // get_arcana_num_ bounds every per-card loop and the end test in CheckEnd. Those loops
            // index get_summon_arcana_data with the same values, so that list needs at least this
            // many entries.
            get_arcana_num_ = summon_data.get_arcana.Count;

            this.api_summon_data_ = summon_data;
            this.summon_type_ = summon_type;

            SetState<SummonEffectStart>();
        }

        protected override void onAwake()
        {
            // SetOwner lets the nested state classes reach this instance's private fields through
            // state_machine.owner.
            base.onAwake();
            SetOwner(this);
        }

        protected override void onUpdate()
        {
            // Forwards the frame update to the current state. The animation states use it to poll
            // IsSkip.
            if (mainState != null)
            {
                mainState.OnProc();
            }
        }

        #region プライベート

        //リソース読み込み
        private IEnumerator LoadResource()
        {
            // Waits for two loads in parallel. The tarot texture reports through its callback,
            // while the effect load runs as a nested coroutine. When that coroutine ends, the loop
            // waits any remaining frames for the callback, so both are done before EffectDataSet
            // runs.
            bool load_end = false;

            marseille_.LoadTexture(()=>
            {
                load_end = true;
            });

            yield return StartCoroutine(ef_manager_.LoadEffectCri());

            while (!load_end)
            {
                yield return null;
            }

            // is_init is set last, so a caller that checks it always finds the effects already
            // built.
            EffectDataSet();

            is_init = true;
        }

        //エフェクトのデータセット
        private void EffectDataSet()
        {
            //エフェクト作成
            Transform pop_trans = ef_manager_.Create("ef_summons_01");
            // Each block instantiates one effect by name through ef_manager_, parents it under
            // ef_trans_ at unit scale, deactivates it until a state switches it on, and caches the
            // Animator of its "body" child. Only this first block also caches the collider, depth
            // setter and button used for the tap.
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.square_effect_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();
            effect_data_.square_effect_object_ = pop_trans.gameObject;
            effect_data_.square_collider_ = pop_trans.GetComponent<Collider>();
            effect_data_.square_effect_depth_ = pop_trans.GetComponent<EffectDepthSet>();
            effect_data_.square_button_ = pop_trans.GetComponent<ButtonTemplate>();

            pop_trans = ef_manager_.Create("ef_summons_01_rare");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.rare_square_effect_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();
            effect_data_.rare_square_effect_object_ = pop_trans.gameObject;
            effect_data_.rare_square_effect_depth_ = pop_trans.GetComponent<EffectDepthSet>();

            pop_trans = ef_manager_.Create("ef_summons_01_art");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.art_square_effect_object_ = pop_trans.gameObject;
            effect_data_.art_square_effect_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();
            effect_data_.art_square_effect_depth_ = pop_trans.GetComponent<EffectDepthSet>();

            pop_trans = ef_manager_.Create("ef_summons_03");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.arcana_arrival_object_ = pop_trans.gameObject;
            effect_data_.arcana_arrival_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_03 rare");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.rare_arcana_arrival_object_ = pop_trans.gameObject;
            effect_data_.rare_arcana_arrival_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_03_art");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.art_arcana_arrival_object_ = pop_trans.gameObject;
            effect_data_.art_arcana_arrival_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_04");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.square_change_eff_obj_ = pop_trans.gameObject;
            effect_data_.square_change_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_04 rare");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.rare_square_change_eff_obj_ = pop_trans.gameObject;
            effect_data_.rare_square_change_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_s_from_a");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.s_from_effet_object_ = pop_trans.gameObject;
            effect_data_.s_from_effet_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_sp_from_s");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.sp_cutin_effect_object_ = pop_trans.gameObject;
            effect_data_.sp_cutin_effect_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_evolution_01");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.sp_evolution_anima_effect_object_ = pop_trans.gameObject;
            effect_data_.sp_evolution_anima_effect_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_moon");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.moon_change_effet_object_ = pop_trans.gameObject;
            effect_data_.moon_change_effet_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_ticket");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.ticket_change_effet_object_ = pop_trans.gameObject;
            effect_data_.ticket_change_effet_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            pop_trans = ef_manager_.Create("ef_summons_ss_cutin");
            pop_trans.parent = ef_trans_;
            pop_trans.localScale = Vector3.one;
            pop_trans.gameObject.SetActive(false);

            effect_data_.ss_get_eff_obj_ = pop_trans.gameObject;
            effect_data_.ss_get_eff_anima_ = pop_trans.FindChild("body").GetComponent<Animator>();

            // The two pop effects stay unparented and inactive. CreateSummonEffect uses them as
            // templates for its prefab pools; they are never shown themselves.
            arcana_pop_trans_ = ef_manager_.Create("ef_summons_02");
            arcana_pop_trans_.gameObject.SetActive(false);

            rare_arcana_pop_trans_ = ef_manager_.Create("ef_summons_02 rare");
            rare_arcana_pop_trans_.gameObject.SetActive(false);

            pop_trans = null;
        }

        //新規に入手したSPカードか
        private bool IsNewSPArcana()
        {
            // Returns true only for an SP card that counts as new in this summon. A newFlag of 1
            // returns true at once. Otherwise the card is new unless an earlier card in this
            // result has the same id, the owned data or its allDispArcana list is missing, or that
            // list already holds the id. Example: two copies of one unseen SP card with newFlag 0
            // give true for the first and false for the second.
            int arcana_id = (int)api_summon_data_.get_arcana[arcana_view_count_].arcanaId;
            if (!GameSystem.arcana_manager.IsSPArcana(arcana_id))
            {
                return false;
            }

            if (api_summon_data_.get_arcana[arcana_view_count_].newFlag == 1)
            {
                return true;
            }

            //今回の召喚で既に表示済みなら新規ではない
            for (int i = arcana_view_count_ - 1; i >= 0; i--)
            {
                if (api_summon_data_.get_arcana[i].arcanaId == arcana_id)
                {
                    return false;
                }
            }

            BattleArcanaData has_data = GameSystem.arcana_manager.GetHasArcanaData(arcana_id);
            // A missing record or display list counts as not new, so SummonEffectSP shows no popup
            // for it.
            if (has_data == null || has_data.allDispArcana == null)
            {
                return false;
            }

            foreach (int disp_id in has_data.allDispArcana)
            {
                if (disp_id == arcana_id)
                {
                    return false;
                }
            }

            return true;
        }

        public class SummonEffectInit : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // Init keeps no state of its own; it only resets the owner's scale and moves on to
                // Load.
                state_machine.owner.transform.localScale = Vector3.one;

                state_machine.SetState<SummonEffectLoad>();
            }

            public override void OnExit()
            {
            }
        }

        public class SummonEffectLoad : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // LoadResource sets is_init when it finishes. The Load state never changes state
                // itself, so the machine stays here until SummonStart selects SummonEffectStart.
                state_machine.StartCoroutine(state_machine.owner.LoadResource());
            }

            public override void OnExit()
            {
            }
        }

        public class SummonEffectStart : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // Per-summon state is reset before anything is built, because the same instance is
                // reused for every summon.
                state_machine.owner.arcana_view_count_ = 0;

                state_machine.owner.skip_ = false;
                state_machine.owner.all_skip_ = false;

                // The order matters: CreateArcanaData fills the lists that CreateSummonEffect,
                // SetGetRareFlag and LoadArcanaTexture then read.
                state_machine.owner.manager_.CreateArcanaMixidPrefab();

                CreateArcanaData();
                CreateSummonEffect();

                SquareEffectSet();
                SetGetRareFlag();

                // Only the first card's images are loaded before the tap is enabled.
                // SummonEffectCheckEnd loads the later cards one at a time.
                state_machine.StartCoroutine(LoadArcanaTexture(
                () =>
                {
                    state_machine.SetState<SummonEffectTap>();
                }));
            }

            public override void OnExit()
            {
            }

            /// <summary>
            /// アルカナデータ作成
            /// </summary>
            private void CreateArcanaData()
            {
                // Rebuilds every per-card list for this summon from the API result and the
                // manager's summon data. Old lists are cleared first, so a reused instance never
                // mixes two summons.
                state_machine.owner.summon_data_ = state_machine.owner.manager_.summon_arcana_data.GetSummonData();

                state_machine.owner.arcana_data_list_.Clear();
                state_machine.owner.get_arcana_rank_list_.Clear();
                state_machine.owner.get_arcana_id_list_.Clear();
                for (int i = 0; i < state_machine.owner.api_summon_data_.get_arcana.Count; i++)
                {
                    state_machine.owner.arcana_data_list_.Add(GameSystem.arcana_manager.GetArcanaData((int)state_machine.owner.api_summon_data_.get_arcana[i].arcanaId));
                    state_machine.owner.get_arcana_rank_list_.Add(state_machine.owner.arcana_data_list_[i].rank);
                    state_machine.owner.get_arcana_id_list_.Add(state_machine.owner.arcana_data_list_[i].id);
                }

                string sprite_name = string.Empty;
                state_machine.owner.sprite_name_list_.Clear();
                // Up sprite name of each obtained card. SummonEffectFadeInCange decodes it into
                // main_texture_.
                for (int i = 0; i < state_machine.owner.get_arcana_num_; i++)
                {
                    sprite_name = GameSystem.arcana_manager.GetDictionaryArcanaUpSpriteName(state_machine.owner.arcana_data_list_[i].id);
                    state_machine.owner.sprite_name_list_.Add(sprite_name);
                }
                //SPからSへの変身用

                state_machine.owner.s_from_sp_sprite_name_list_.Clear();
                // For an SP card, stores the sprite of the S-rank card that ConvertArcanaFromSP
                // maps it to; SummonEffectSP shows that image before the change. Other cards get
                // null so the indices stay aligned.
                for (int i = 0; i < state_machine.owner.get_arcana_num_; i++)
                {
                    if (false == GameSystem.arcana_manager.IsSPArcana(state_machine.owner.arcana_data_list_[i].id))
                    {
                        //SPカードではない場合は、グーテンベルグ図鑑に登録されていないので、画像なし
                        state_machine.owner.s_from_sp_sprite_name_list_.Add(null);
                        continue;
                    }
                    //SPカードからSカードが求まる
                    ArcanaData dic_data = state_machine.owner.GetSRankArcanaDataFromSP(state_machine.owner.arcana_data_list_[i]);
                    if (null == dic_data)
                    {
                        //ここには来ない
                        state_machine.owner.s_from_sp_sprite_name_list_.Add(null);
                        continue;
                    }
                    sprite_name = GameSystem.arcana_manager.GetDictionaryArcanaUpSpriteName(dic_data.id);

                    state_machine.owner.s_from_sp_sprite_name_list_.Add(sprite_name);
                }


                state_machine.owner.confirm_sprite_name_list_.Clear();
                sprite_name = string.Empty;
                // Confirm names come from beforeArcanaId. When the dictionary has no card for that
                // id the entry is null, and SummonEffectFadeInCange then falls back to the
                // s_from_sp name and does not enter the Confirm view.
                for (int i = 0; i < state_machine.owner.summon_data_.get_summon_arcana_data.Count; i++)
                {
                    ArcanaData get_arcana_data = GameSystem.arcana_manager.GetDictionaryArcana(state_machine.owner.summon_data_.get_summon_arcana_data[i].beforeArcanaId);

                    if (get_arcana_data == null)
                    {
                        state_machine.owner.confirm_sprite_name_list_.Add(null);
                    }
                    else
                    {
                        sprite_name = GameSystem.arcana_manager.GetDictionaryArcanaUpSpriteName(get_arcana_data.id);
                        state_machine.owner.confirm_sprite_name_list_.Add(sprite_name);
                    }
                }


            }

            /// <summary>
            /// エフェクト作成
            /// </summary>
            private void CreateSummonEffect()
            {
                // Registers a PrefabPool for each pop template with the scene controller, then
                // takes one pooled instance per card, so arcana_pop_list_[i] belongs to card i.
                state_machine.owner.arcana_pop_list_.Clear();

                PrefabPool p = new PrefabPool(state_machine.owner.arcana_pop_trans_);
                state_machine.owner.manager_.scene_controller_.PrefabPoolCreate(p);

                p = new PrefabPool(state_machine.owner.rare_arcana_pop_trans_);
                state_machine.owner.manager_.scene_controller_.PrefabPoolCreate(p);

                for (int i = 0; i < state_machine.owner.get_arcana_num_; i++)
                {
                    // get_summon_arcana_data is read with the same index i as arcana_data_list_,
                    // so both lists must line up card for card.
                    SetPopEffectData(state_machine.owner.arcana_data_list_[i], state_machine.owner.summon_data_.get_summon_arcana_data[i]);
                }
            }

            /// <summary>
            /// 中央エフェクトのセットアップ
            /// </summary>
            private void SquareEffectSet()
            {
                // Starts the waiting loop SE and shows the square at the centre. Its collider
                // stays off until SummonEffectTap enables it, which happens only after the first
                // images have loaded.
                state_machine.owner.square_loop_se_ = CRI.AtomAudioPlayer.Play("SUMMON_TAP_WAIT",false,false);	//SE

                state_machine.owner.effect_data_.square_effect_object_.transform.localPosition = new Vector3(0f, 0f, 0f);
                state_machine.owner.effect_data_.square_effect_object_.SetActive(true);
                state_machine.owner.effect_data_.square_collider_.enabled = false;
            }

            /// <summary>
            /// Rare以上かのフラグをセット
            /// </summary>
            private void SetGetRareFlag()
            {
                // Both flags are cleared, then any card can set them. A rank of 3 or more sets
                // get_rare_. For non-Artemis summons, get_ss_rare_ is set by a card whose before
                // card has rank 4 or more, or, when there is no before card, by the card's own
                // rank of 4 or more. Example: a rank 4 card whose before card has rank 3 does not
                // set it.
                state_machine.owner.get_rare_ = false;
                state_machine.owner.get_ss_rare_ = false;
                for (int i = 0; i < state_machine.owner.get_arcana_rank_list_.Count; i++)
                {
                    if (state_machine.owner.get_arcana_rank_list_[i] >= 3)
                    {
                        state_machine.owner.get_rare_ = true;
                    }

                    // Artemis summons skip the SS test, so get_ss_rare_ stays false for that type
                    // and the SS cut-in is never chosen.
                    if (state_machine.owner.summon_type_ == SummonType.Artemis)
                    {
                        continue;
                    }
                    
                    ArcanaData before_data = GameSystem.arcana_manager.GetDictionaryArcana(state_machine.owner.summon_data_.get_summon_arcana_data[i].beforeArcanaId);
                    if ((state_machine.owner.get_arcana_rank_list_[i] >= 4 && before_data == null) ||
                        (before_data != null && before_data.rank >= 4))
                    {
                        state_machine.owner.get_ss_rare_ = true;
                    }
                }
            }

            /// <summary>
            /// アルカナポップエフェクトデータセット
            /// </summary>
            private void SetPopEffectData(ArcanaData data , GetSummonArcanaData summon_data)
            {
                Transform pop_trans = null;

                // The pop follows the before card's rank when there is one, otherwise the obtained
                // card's rank, and rank 3 or more takes the rare template. Example: a rank 4 card
                // with a rank 2 before card gets the normal pop.
                int rank = data.rank;

                ArcanaData before_data = GameSystem.arcana_manager.GetDictionaryArcana(summon_data.beforeArcanaId);
                if (before_data != null)
                {
                    rank = before_data.rank;
                }

                if (rank >= 3)
                {
                    pop_trans = state_machine.owner.manager_.scene_controller_.PoolObjectCreate(state_machine.owner.rare_arcana_pop_trans_);
                }
                else
                {
                    pop_trans = state_machine.owner.manager_.scene_controller_.PoolObjectCreate(state_machine.owner.arcana_pop_trans_);
                }

                // Pooled instances are reparented under ef_trans_ and hidden; PopEffect later
                // shows them one by one.
                pop_trans.parent = state_machine.owner.ef_trans_;
                pop_trans.localScale = Vector3.one;
                pop_trans.gameObject.SetActive(false);

                state_machine.owner.arcana_pop_list_.Add(pop_trans);
            }

            private IEnumerator LoadArcanaTexture(System.Action callback)
            {
                // Each list is loaded only at index 0, and only when that name is present. The
                // callback then moves the machine to the tap state.
                if (0 < state_machine.owner.sprite_name_list_.Count &&
                    !string.IsNullOrEmpty(state_machine.owner.sprite_name_list_[0]))
                {
                    yield return state_machine.StartCoroutine(GameSystem.binder.LoadFile(state_machine, state_machine.owner.sprite_name_list_[0]));
                }

                if (0 < state_machine.owner.s_from_sp_sprite_name_list_.Count &&
                !string.IsNullOrEmpty(state_machine.owner.s_from_sp_sprite_name_list_[0]))
                {
                    yield return state_machine.StartCoroutine(GameSystem.binder.LoadFile(state_machine, state_machine.owner.s_from_sp_sprite_name_list_[0]));
                }

                if (0 < state_machine.owner.confirm_sprite_name_list_.Count &&
                    !string.IsNullOrEmpty(state_machine.owner.confirm_sprite_name_list_[0]))
                {
                    yield return state_machine.StartCoroutine(GameSystem.binder.LoadFile(state_machine, state_machine.owner.confirm_sprite_name_list_[0]));
                }

                callback();
            }
        }

        public class SummonEffectTap : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // Shows the tarot and makes the square tappable. TapSquare stays bound only while
                // this state is current, because OnExit clears the delegate.
                state_machine.owner.marseille_.Show();

                //タロットをタップできるようにする
                state_machine.owner.effect_data_.square_button_.SetDelegate(TapSquare);
                state_machine.owner.effect_data_.square_collider_.enabled = true;
            }

            public override void OnExit()
            {
                state_machine.owner.effect_data_.square_button_.DelegateClear();
            }

            private void TapSquare(int flag)
            {
                // Stops the loop SE and mutes the BGM for the presentation. The previous volume is
                // kept in bgm_volume_ for SummonEffectEnd.
                state_machine.owner.square_loop_se_.Stop();	//loop停止

                state_machine.owner.bgm_volume_ = CRI.AtomAudioPlayer.GetVolume("bgm");

                CRI.AtomAudioPlayer.SetVolume("bgm",0f);

                state_machine.owner.effect_data_.square_change_eff_obj_.SetActive(false);
                state_machine.owner.effect_data_.rare_square_change_eff_obj_.SetActive(false);

                // The collider is turned off at once, so further taps during the tarot hide cannot
                // call TapSquare again.
                state_machine.owner.effect_data_.square_collider_.enabled = false;

                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                        CRI.AtomAudioPlayer.Play("SUMMON_START_1_1",false,false);	//SE
                        break;

                    case SummonType.Accounting:
                        CRI.AtomAudioPlayer.Play("SUMMON_START_1_1", false, false);	//SE
                        break;

                    case SummonType.Artemis:
                        CRI.AtomAudioPlayer.Play("SUMMON_START_2_1",false,false);	//SE
                        break;
                }


                // The square change begins only when the tarot hide animation reports that it has
                // finished.
                state_machine.owner.marseille_.Hide(() =>
                {
                    state_machine.SetState<SummonEffectSquareChange>();
                });
            }
        }

        public class SummonEffectSquareChange : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // The skip buttons are wired from here on, but they stay hidden until ChangeSquare
                // shows them after its first wait.
                state_machine.owner.skip_ = false;

                state_machine.owner.all_tap_button_.SetDelegate(state_machine.owner.TapAllButton);
                state_machine.owner.skip_button_.SetDelegate(state_machine.owner.TapSkipButton);

                // cor_ records the running coroutine. IsSkip reports a skip only while cor_ is
                // set.
                state_machine.owner.cor_ = state_machine.StartCoroutine(ChangeSquare());
            }

            public override void OnProc()
            {
                // Skip pattern shared by the later states: stop the running coroutine, then let
                // NextState branch on all_skip_.
                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();
            }

            /// <summary>
            /// Normal completion goes on to the pops. A single skip jumps straight to the first
            /// card's fade-in and leaves the looping square on. A full skip hides everything and
            /// ends the summon.
            /// </summary>
            private void NextState(bool is_skip)
            {
                if (!is_skip)
                {
                    state_machine.SetState<SummonEffectPopEffect>();
                    return;
                }

                if (state_machine.owner.all_skip_)
                {
                    Skip(true);
                    state_machine.SetState<SummonEffectEnd>();
                }
                else
                {
                    Skip(false);
                    state_machine.SetState<SummonEffectFadeInCange>();
                }
            }

            /// <summary>
            /// Hides every change and square effect. Unless skipping all, it then re-shows the one
            /// looping square that fits the summon type and rarity, so the card view keeps its
            /// background.
            /// </summary>
            private void Skip(bool is_all)
            {
                EffectData effect_data = state_machine.owner.effect_data_;

                effect_data.ticket_change_effet_object_.SetActive(false);
                effect_data.square_change_eff_obj_.SetActive(false);
                effect_data.rare_square_change_eff_obj_.SetActive(false);
                effect_data.moon_change_effet_object_.SetActive(false);

                effect_data.square_effect_object_.SetActive(false);
                effect_data.rare_square_effect_object_.SetActive(false);
                effect_data.art_square_effect_object_.SetActive(false);

                if (is_all == false)
                {
                    switch (state_machine.owner.summon_type_)
                    {
                        case SummonType.Normal:
                        case SummonType.Accounting:
                            if (state_machine.owner.get_rare_)
                            {
                                effect_data.rare_square_effect_object_.SetActive(true);
                            }
                            else
                            {
                                effect_data.square_effect_object_.SetActive(true);
                            }
                            break;
                        case SummonType.Artemis:
                            effect_data.art_square_effect_object_.SetActive(true);
                            break;
                    }
                }
            }

            private IEnumerator ChangeSquare()
            {
                // The skip buttons stay hidden for this first half second, so the start of the
                // change cannot be skipped.
                yield return new WaitForSeconds(0.5f);

                state_machine.owner.all_tap_button_.gameObject.SetActive(true);
                state_machine.owner.skip_button_.gameObject.SetActive(true);
                state_machine.owner.enable_skip_ = true;

                //背景より重ならないように
                EffectData effect_data_ = state_machine.owner.effect_data_;
                // Moves the three square effects to render queue 3002 while the change effect
                // plays. SummonEffectFadeInCange later sets 3001.
                effect_data_.square_effect_depth_.ReSetQueue(3002);
                effect_data_.rare_square_effect_depth_.ReSetQueue(3002);
                effect_data_.art_square_effect_depth_.ReSetQueue(3002);

                Transform ef_anim_trans_ = null;
                Animator anim = null;

                // Picks the change effect from the summon type, and for Accounting also from
                // rarity. anim is the Animator whose progress drives the first wait below.
                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                        CRI.AtomAudioPlayer.Play("SUMMON_TICKET_PLAY", false, false);	//SE

                        effect_data_.ticket_change_effet_object_.SetActive(true);               //ticketエフェクト有効化
                        ef_anim_trans_ = effect_data_.ticket_change_effet_anima_.transform;     //アニメ大元のnormalizedTimeをみる
                        anim = effect_data_.ticket_change_effet_anima_;
                        break;
                    case SummonType.Accounting:
                        CRI.AtomAudioPlayer.Play("SUMMON_AMETHYST_PLAY", false, false);	//SE
                        if (state_machine.owner.get_rare_ == false)
                        {
                            effect_data_.square_change_eff_obj_.SetActive(true);                //通常の鏡エフェクト有効化
                            ef_anim_trans_ = effect_data_.square_change_anima_.transform;       //アニメ大元のnormalizedTimeをみる
                            anim = effect_data_.square_change_anima_;
                        }
                        else
                        {
                            effect_data_.rare_square_change_eff_obj_.SetActive(true);           //レア以上の鏡エフェクト有効化
                            ef_anim_trans_ = effect_data_.rare_square_change_anima_.transform;  //レア以上アニメ大元のnormalizedTimeをみる
                            anim = effect_data_.rare_square_change_anima_;
                        }
                        break;
                    case SummonType.Artemis:
                        CRI.AtomAudioPlayer.Play("SUMMON_MOON_PLAY", false, false);	//SE

                        effect_data_.moon_change_effet_object_.SetActive(true);                 //moonエフェクト有効化
                        ef_anim_trans_ = effect_data_.moon_change_effet_anima_.transform;       //アニメ大元のnormalizedTimeをみる
                        anim = effect_data_.moon_change_effet_anima_;
                        break;
                }

                //エフェクトが白くなる前にループエフェクトを出すため、エフェクトを呼び出してからもう一度リセット
                ef_anim_trans_.localPosition = new Vector3(2000f, 0f, 0f);
                yield return null;
                ef_anim_trans_.localPosition = new Vector3(0f, 0f, 0f);                         //このタイミングでエフェクトの大元白くする

                AnimatorStateInfo state_info = new AnimatorStateInfo();
                // Waits until the change animation passes 57% of its current state. It then
                // switches to the looping square that fits the type and fires LoopEnd on it.
                float flesh_end = 0.57f;
                do
                {
                    yield return null;
                    state_info = anim.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < flesh_end);
                //ループエフェクト
                //ループエフェクトはカードごとで消すのでここでよぶ

                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:
                        if (state_machine.owner.get_rare_ == true)
                        {
                            effect_data_.square_effect_object_.SetActive(false);
                            effect_data_.rare_square_effect_object_.SetActive(true);
                            effect_data_.rare_square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        else
                        {
                            effect_data_.square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        break;
                    case SummonType.Artemis:
                        effect_data_.square_effect_object_.SetActive(false);
                        effect_data_.art_square_effect_object_.SetActive(true);
                        effect_data_.art_square_effect_anima_.SetTrigger("LoopEnd");
                        break;
                }



                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:
                        if (state_machine.owner.get_rare_ == true)
                        {
                            anim = effect_data_.rare_square_effect_anima_;
                        }
                        else
                        {
                            anim = effect_data_.square_effect_anima_;
                        }
                        break;
                    case SummonType.Artemis:
                        anim = effect_data_.art_square_effect_anima_;
                        break;
                }

                // Next it waits for the square animator to enter a state tagged SummonLoop and
                // reach 80% of it, then moves on to the pops.
                float square_effect_time_ = 0.8f;
                do
                {
                    yield return null;
                    state_info = anim.GetCurrentAnimatorStateInfo(0);
                }
                while (!state_info.IsTag("SummonLoop"));
                do
                {
                    yield return null;
                    state_info = anim.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < square_effect_time_);

                // cor_ is cleared before the transition, so this finished coroutine is no longer
                // reported by IsSkip.
                state_machine.owner.cor_ = null;
                NextState(false);
            }
        }

        public class SummonEffectPopEffect : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // Re-arms skipping, which ClearSkip turned off when the previous state exited, so
                // the pops can be skipped.
                state_machine.owner.skip_ = false;
                state_machine.owner.enable_skip_ = true;

                state_machine.owner.cor_ = state_machine.StartCoroutine(PopEffect());
            }

            public override void OnProc()
            {
                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();
            }
            
            private void NextState(bool is_skip)
            {
                if (!is_skip)
                {
                    state_machine.SetState<SummonEffectArrivalFade>();
                    return;
                }

                if (state_machine.owner.all_skip_)
                {
                    Skip(true);
                    state_machine.SetState<SummonEffectEnd>();
                }
                else
                {
                    Skip(false);
                    state_machine.SetState<SummonEffectFadeInCange>();
                }
            }

            /// <summary>
            /// Hides the change, square, pop, arrival and SS objects. Like the square-change skip,
            /// it keeps the matching looping square on unless skipping all.
            /// </summary>
            private void Skip(bool is_all)
            {
                EffectData effect_data_ = state_machine.owner.effect_data_;

                effect_data_.ticket_change_effet_object_.SetActive(false);
                effect_data_.square_change_eff_obj_.SetActive(false);
                effect_data_.rare_square_change_eff_obj_.SetActive(false);
                effect_data_.moon_change_effet_object_.SetActive(false);

                effect_data_.square_effect_object_.SetActive(false);
                effect_data_.rare_square_effect_object_.SetActive(false);
                effect_data_.art_square_effect_object_.SetActive(false);

                if (is_all == false)
                {
                    switch (state_machine.owner.summon_type_)
                    {
                        case SummonType.Normal:
                        case SummonType.Accounting:
                            if (state_machine.owner.get_rare_)
                            {
                                effect_data_.rare_square_effect_object_.SetActive(true);
                            }
                            else
                            {
                                effect_data_.square_effect_object_.SetActive(true);
                            }
                            break;
                        case SummonType.Artemis:
                            effect_data_.art_square_effect_object_.SetActive(true);
                            break;
                        default:
                            break;
                    }
                }

                for (int i = 0; i < state_machine.owner.arcana_pop_list_.Count; i++)
                {
                    state_machine.owner.arcana_pop_list_[i].gameObject.SetActive(false);
                }

                effect_data_.rare_arcana_arrival_object_.SetActive(false);
                effect_data_.arcana_arrival_object_.SetActive(false);
                effect_data_.art_arcana_arrival_object_.SetActive(false);
                effect_data_.ss_get_eff_obj_.SetActive(false);
            }

            private IEnumerator PopEffect()
            {
                // Pops appear one per wait, 1.2 s apart for Artemis and 0.2 s apart otherwise. Ten
                // non-Artemis cards therefore take 2.0 s before the loop below starts waiting.
                float pop_effect_delay_time = state_machine.owner.summon_type_ == SummonType.Artemis ? 1.2f : 0.2f;
                WaitForSeconds wait = new WaitForSeconds(pop_effect_delay_time);
                for (int i = 0; i < state_machine.owner.get_arcana_num_; i++)
                {
                    yield return wait;

                    CRI.AtomAudioPlayer.Play("SUMMON_BALL_POP",false,false);	//SE

                    state_machine.owner.arcana_pop_list_[i].gameObject.SetActive(true);
                }
                // Then waits, in list order, until every pop object has become inactive.
                for (int i = 0; i < state_machine.owner.arcana_pop_list_.Count; i++)
                {
                    while (state_machine.owner.arcana_pop_list_[i].gameObject.activeSelf)
                    {
                        yield return null;
                    }
                }

                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:
                        if (state_machine.owner.get_rare_ == true)
                        {
                            state_machine.owner.effect_data_.rare_square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        else
                        {
                            state_machine.owner.effect_data_.square_effect_anima_.SetTrigger("LoopEnd");
                        }
                        break;
                    case SummonType.Artemis:
                        state_machine.owner.effect_data_.art_square_effect_anima_.SetTrigger("LoopEnd");
                        break;
                }

                // When an SS card is present, the normal arrival is not started; instead the SS
                // cut-in appears after 0.5 s. Otherwise the rare or normal arrival plays. Each
                // starts at zero scale so that SummonEffectArrivalFade can reveal it after
                // stepping its animator.
                bool ss_rare = false;
                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:
                        if (state_machine.owner.get_ss_rare_ == true)
                        {
                            ss_rare = true;
                        }
                        else
                        {
                            CRI.AtomAudioPlayer.Play("SUMMON_START_1_2", false, false);	//SE

                            if (state_machine.owner.get_rare_ == true)
                            {
                                state_machine.owner.effect_data_.rare_arcana_arrival_object_.SetActive(true);
                                state_machine.owner.effect_data_.rare_arcana_arrival_anima_.transform.localScale = Vector3.zero;
                            }
                            else
                            {
                                state_machine.owner.effect_data_.arcana_arrival_object_.SetActive(true);
                                state_machine.owner.effect_data_.arcana_arrival_anima_.transform.localScale = Vector3.zero;
                            }
                        }
                        break;
                    case SummonType.Artemis:
                        CRI.AtomAudioPlayer.Play("SUMMON_START_2_2", false, false);	//SE
                        state_machine.owner.effect_data_.art_arcana_arrival_object_.SetActive(true);
                        state_machine.owner.effect_data_.art_arcana_arrival_anima_.transform.localScale = Vector3.zero;
                        break;
                }
                if (ss_rare)
                {
                    yield return new WaitForSeconds(0.5f);
                    CRI.AtomAudioPlayer.Play("SUMMON_GET_SS_RARE", false, false);	//SE
                    state_machine.owner.effect_data_.ss_get_eff_obj_.SetActive(true);		//ss入手エフェクト(表示位置調整のためポップ後に呼び出し)
                    state_machine.owner.effect_data_.ss_get_eff_anima_.transform.localScale = Vector3.zero;
                }

                state_machine.owner.cor_ = null;
                NextState(false);
            }
        }

        public class SummonEffectArrivalFade : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.enable_skip_ = true;
                state_machine.owner.cor_ = state_machine.StartCoroutine(Proc());
            }

            public override void OnProc()
            {
                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();
            }

            /// <summary>
            /// Normal completion and a single skip both go to the first card's fade-in; only a full
            /// skip ends the summon.
            /// </summary>
            private void NextState(bool is_skip)
            {
                if (!is_skip)
                {
                    state_machine.SetState<SummonEffectFadeInCange>();
                    return;
                }

                if (state_machine.owner.all_skip_)
                {
                    Skip(true);

                    state_machine.SetState<SummonEffectEnd>();
                }
                else
                {
                    Skip(false);

                    state_machine.SetState<SummonEffectFadeInCange>();
                }
            }

            private void Skip(bool is_all)
            {
                EffectData effect_data_ = state_machine.owner.effect_data_;
                effect_data_.rare_arcana_arrival_object_.SetActive(false);
                effect_data_.arcana_arrival_object_.SetActive(false);
                effect_data_.art_arcana_arrival_object_.SetActive(false);
                effect_data_.ss_get_eff_obj_.SetActive(false);
            }

            /// <summary>
            /// カードエフェクト
            /// </summary>
            private IEnumerator Proc()
            {
                AnimatorStateInfo state_info = new AnimatorStateInfo();

                Animator anim = null;

                // Chooses the same animator that PopEffect activated: the SS cut-in, the rare or
                // normal arrival, or the Artemis arrival.
                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:

                        if (state_machine.owner.get_ss_rare_ == true)
                        {
                            anim = state_machine.owner.effect_data_.ss_get_eff_anima_;
                        }
                        else if (state_machine.owner.get_rare_)
                        {
                            anim = state_machine.owner.effect_data_.rare_arcana_arrival_anima_;
                        }
                        else
                        {
                            anim = state_machine.owner.effect_data_.arcana_arrival_anima_;
                        }
                        break;
                    case SummonType.Artemis:
                        anim = state_machine.owner.effect_data_.art_arcana_arrival_anima_;
                        break;
                }
                // The animator is stepped 0.03 s by hand while its object is at zero scale, then
                // set to full scale on the next frame, so the first visible frame is already
                // animated.
                anim.Update(0.03f);
                anim.transform.localScale = Vector3.zero;
                yield return null;
                anim.transform.localScale = Vector3.one;

                // Waits for more than 95% progress of the current animator state.
                do
                {
                    yield return null;
                    state_info = anim.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime <= 0.95);

                // Non-SS results hide the background flash and start a white fade-on here. The SS
                // path keeps both, and this always runs for Artemis because its SS flag stays
                // false.
                if (state_machine.owner.get_ss_rare_ == false)
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(false);
                    GameSystem.fade_controller.FadeOn(0, 1f, Color.white);
                }

                GameObject tmp_obj = null;
                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:

                        if (state_machine.owner.get_ss_rare_ == true)
                        {
                            tmp_obj = state_machine.owner.effect_data_.ss_get_eff_obj_;
                        }
                        else if (state_machine.owner.get_rare_)
                        {
                            tmp_obj = state_machine.owner.effect_data_.rare_arcana_arrival_object_;
                        }
                        else
                        {
                            tmp_obj = state_machine.owner.effect_data_.arcana_arrival_object_;
                        }
                        break;
                    case SummonType.Artemis:
                        tmp_obj = state_machine.owner.effect_data_.art_arcana_arrival_object_;
                        break;
                }

                // Moves on only once the chosen effect object has become inactive.
                while (tmp_obj.activeSelf)
                {
                    yield return null;
                }

                state_machine.owner.cor_ = null;

                NextState(false);
            }
        }

        public class SummonEffectSP : FSM.StateMachine<SummonEffect>.StateModule
        {
            /// <summary>
            /// Handshakes polled by Proc. on_complete_anim_ is set by the fade-in callback.
            /// close_popup_ is set by ClosePopup, or directly when no popup is needed.
            /// </summary>
            bool on_complete_anim_;
            bool close_popup_;
            public override void OnEnter()
            {
                // ClearSkip runs before cor_ is assigned, because it nulls cor_ and would
                // otherwise wipe out the new coroutine.
                state_machine.owner.ClearSkip();

                // The full-screen tap stays hidden and skipping stays off until the change, the
                // fade-in and any popup are done. Proc re-enables both at its end.
                state_machine.owner.all_tap_button_.gameObject.SetActive(false);
                state_machine.owner.enable_skip_ = false;

                state_machine.owner.cor_ = state_machine.owner.StartCoroutine(Proc());
            }

            public override void OnProc()
            {
                // Forces the square collider off on every frame while this state runs.
                state_machine.owner.effect_data_.square_collider_.enabled = false;

                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            private void NextState(bool is_skip)
            {
                // Stops the tweens that ArcanaTexFadeInAnima started on the texture before
                // leaving, so a skipped fade-in stops changing the card's scale and alpha.
                iTween.Stop(state_machine.owner.arcana_texture_.gameObject);

                if (!is_skip)
                {
                    state_machine.SetState<SummonEffectCheckMix>();
                    return;
                }

                if (state_machine.owner.all_skip_)
                {
                    state_machine.SetState<SummonEffectEnd>();
                }
                else
                {
                    state_machine.SetState<SummonEffectCheckMix>();
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();

                state_machine.owner.all_tap_button_.gameObject.SetActive(false);
            }

            /// <summary>
            /// カード変化
            /// </summary>
            private IEnumerator Proc()
            {
                // After 1 s the SP cut-in plays. At 61% of it, the evolution effect starts over
                // the card, the white backing is shown and the stats are hidden. At 70%, a white
                // fade covers the swap to main_texture_. At the end, the backing hides, the screen
                // fades back and the obtained card fades in.
                yield return new WaitForSeconds(1.0f);

                CRI.AtomAudioPlayer.Play("SUMMON_CHANGE_A_S_RANK", false, false);	//SE

                state_machine.owner.effect_data_.sp_cutin_effect_object_.SetActive(true);
                // Same reveal step as the arrival effect: zero scale, a manual 0.01 s animator
                // step, then full scale one frame later.
                state_machine.owner.effect_data_.sp_cutin_effect_object_.transform.localScale = Vector3.zero;
                state_machine.owner.effect_data_.sp_cutin_effect_anima_.Update(0.01f);
                yield return null;
                state_machine.owner.effect_data_.sp_cutin_effect_object_.transform.localScale = Vector3.one;

                AnimatorStateInfo state_info = new AnimatorStateInfo();
                do
                {
                    yield return null;
                    state_info = state_machine.owner.effect_data_.sp_cutin_effect_anima_.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < 0.61f); //0.6より30ms前。1フレーム描画遅延


                CRI.AtomAudioPlayer.Play("MIXID_RANKUP_START", false, false);	//SE

                state_machine.owner.effect_data_.sp_evolution_anima_effect_object_.SetActive(true);
                //メルセイユの位置にでるように
                state_machine.owner.effect_data_.sp_evolution_anima_effect_object_.transform.localPosition = new Vector3(0.0f, -2.200704f, 0.0f);
                state_machine.owner.back_sprite_.cachedGameObject.SetActive(true);//背景白枠表示
                state_machine.owner.arcana_param_obj_.SetActive(false);

                do
                {
                    yield return null;
                    state_info = state_machine.owner.effect_data_.sp_evolution_anima_effect_anima_.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < 0.7f);

                GameSystem.fade_controller.FadeOn(0, 1f, Color.white);
                //ここで画像を変更し、画像非表示に  カードのキーが黒いのでフラッシュでよめないようにする
                state_machine.owner.arcana_texture_.mainTexture = state_machine.owner.main_texture_;
                //ここにきたら画像非表示に
                state_machine.owner.arcana_texture_.gameObject.SetActive(false);
                // The NEW flash is hidden during the change and shown again afterwards only for a
                // card whose newFlag is 1.
                if (state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].newFlag == 1)
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(false);
                }

                do
                {
                    yield return null;
                    state_info = state_machine.owner.effect_data_.sp_evolution_anima_effect_anima_.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < 1.0f);

                state_machine.owner.back_sprite_.cachedGameObject.SetActive(false);//背景表示
                GameSystem.fade_controller.FadeIn(0, 0f, 0.3f, Color.white, true);
                GameSystem.button_controller.BackLayer();

                state_machine.owner.effect_data_.sp_evolution_anima_effect_object_.SetActive(false);
                if (state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].newFlag == 1)
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(true);
                }
                // Labels switch back to kNormal here, replacing the S-rank card shown on entry
                // with the obtained SP card.
                state_machine.owner.ArcanaStatusLabelSet();
                on_complete_anim_ = false;
                state_machine.owner.ArcanaTexFadeInAnima(OnCompleteAnimation);
                state_machine.owner.arcana_param_obj_.SetActive(true);

                // Waits for the alpha tween's completion callback before deciding on the popup.
                while (!on_complete_anim_)
                    yield return null;

                close_popup_ = false;
                // The popup appears only when IsNewSPArcana holds. ShowPopup returns once the
                // popup is open, so the loop below waits for ClosePopup.
                if (state_machine.owner.IsNewSPArcana())
                {
                    yield return state_machine.StartCoroutine(ShowPopup());
                }
                else
                {
                    close_popup_ = true;
                }
                while (!close_popup_)
                    yield return null;

                // Only now can the player advance: the full-screen tap and skipping are
                // re-enabled. The endless wait below keeps cor_ set, so OnProc sees the next tap.
                state_machine.owner.all_tap_button_.gameObject.SetActive(true);
                state_machine.owner.enable_skip_ = true;
                //あとは〇からポインタが消えるのを待つ

                while (true)
                {
                    yield return null;
                }
            }

            /// <summary>
            /// Completion callback of the fade-in. It also hides the cut-in object, which stays
            /// visible until this point.
            /// </summary>
            private void OnCompleteAnimation()
            {
                on_complete_anim_ = true;
                state_machine.owner.effect_data_.sp_cutin_effect_object_.SetActive(false);
            }


            private IEnumerator ShowPopup()
            {
                // After 1 s, hides the week panel, shows a black backing and opens a popup with
                // text from the Summon table. ClosePopup undoes the backing and the week panel.
                yield return new WaitForSeconds(1.0f);

                GameTextBank.TextTable text_data = GameTextBank.GameTextList.GetTable("Summon", "SUMMON_GET_SP_ARCANA");
                string text = text_data.text;

                state_machine.owner.ActiveWeekEffect(false, null);
                GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
                GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 400.0f), true, false, text, null, null, null, true, 300, ClosePopup, default(Color), default(Vector3), false);
            }

            private void ClosePopup(int flag)
            {
                GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
                // Restores the week panel for the current card, and close_popup_ releases the wait
                // in Proc.
                state_machine.owner.ActiveWeekEffect(true, GameSystem.arcana_manager.GetArcanaData((int)state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].arcanaId));
                close_popup_ = true;
            }
        }


        /// <summary>
        /// Change view for a card whose beforeArcanaId names a dictionary card.
        /// SummonEffectFadeInCange enters it showing the before card's image and labels, and Proc
        /// swaps to the obtained card partway through the effect. Skips behave as in
        /// SummonEffectSP.
        /// </summary>
        public class SummonEffectConfrim : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                state_machine.owner.ClearSkip();

                state_machine.owner.all_tap_button_.gameObject.SetActive(false);
                state_machine.owner.enable_skip_ = false;

                state_machine.owner.cor_ = state_machine.owner.StartCoroutine(Proc());
            }

            public override void OnProc()
            {
                state_machine.owner.effect_data_.square_collider_.enabled = false;

                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();

                state_machine.owner.all_tap_button_.gameObject.SetActive(false);
            }

            private void NextState(bool is_skip)
            {
                iTween.Stop(state_machine.owner.arcana_texture_.gameObject);

                if (!is_skip)
                {
                    state_machine.SetState<SummonEffectCheckMix>();
                    return;
                }

                if (state_machine.owner.all_skip_)
                {
                    state_machine.SetState<SummonEffectEnd>();
                }
                else
                {
                    state_machine.SetState<SummonEffectCheckMix>();
                }
            }

            /// <summary>
            /// カード変化
            /// </summary>
            private IEnumerator Proc()
            {
                // After 1 s the change effect starts. At 61% the texture is swapped to
                // main_texture_ and hidden along with the stats. At 100% the obtained card fades
                // in with its own labels, and the tap is enabled again.
                yield return new WaitForSeconds(1.0f);

                CRI.AtomAudioPlayer.Play("SUMMON_CHANGE_A_S_RANK", false, false);	//SE

                state_machine.owner.effect_data_.s_from_effet_object_.SetActive(true);
                state_machine.owner.effect_data_.s_from_effet_object_.transform.localScale = Vector3.zero;
                state_machine.owner.effect_data_.s_from_effet_anima_.Update(0.01f);
                yield return null;
                state_machine.owner.effect_data_.s_from_effet_object_.transform.localScale = Vector3.one;

                AnimatorStateInfo state_info = new AnimatorStateInfo();
                do
                {
                    yield return null;
                    state_info = state_machine.owner.effect_data_.s_from_effet_anima_.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < 0.61f);//次回描画先取り

                state_machine.owner.arcana_texture_.mainTexture = state_machine.owner.main_texture_;
                //ここにきたら画像非表示に
                state_machine.owner.arcana_texture_.gameObject.SetActive(false);
                state_machine.owner.arcana_param_obj_.SetActive(false);

                if (state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].newFlag == 1)
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(false);
                }

                do
                {
                    yield return null;
                    state_info = state_machine.owner.effect_data_.s_from_effet_anima_.GetCurrentAnimatorStateInfo(0);
                }
                while (state_info.normalizedTime < 1.0f);
                //画像表示する
                state_machine.owner.arcana_texture_.gameObject.SetActive(true);

                if (state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].newFlag == 1)
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(true);
                }
                state_machine.owner.ArcanaTexFadeInAnima();
                state_machine.owner.arcana_param_obj_.SetActive(true);
                state_machine.owner.ArcanaStatusLabelSet();

                state_machine.owner.effect_data_.s_from_effet_object_.SetActive(false);


                state_machine.owner.all_tap_button_.gameObject.SetActive(true);
                state_machine.owner.enable_skip_ = true;

                // The endless wait keeps cor_ set until a tap on the full-screen button lets
                // OnProc leave for CheckMix.
                while (true)
                {
                    yield return null;
                }
            }
        }

        public class SummonEffectCheckMix : FSM.StateMachine<SummonEffect>.StateModule
        {
            /// <summary>
            /// Sends the current card to the merge only while user_summon_arcana_data still has
            /// entries, the card's suit equals the suit of the first entry, and the card's new_flag
            /// in the summon data is 0. Every other case goes to CheckEnd.
            /// </summary>
            public override void OnEnter()
            {
                // Hides the week panel and shows the frame and texture again, since a skip out of
                // the SP or Confirm view can arrive with them hidden.
                state_machine.owner.ActiveWeekEffect(false, null);

                state_machine.owner.arcana_param_obj_.SetActive(true);      //アルカナの枠を出す
                state_machine.owner.arcana_texture_.gameObject.SetActive(true);

                int new_suit = 0;
                var summon_data = state_machine.owner.summon_data_;
                if (summon_data.user_summon_arcana_data != null &&
                    summon_data.user_summon_arcana_data.Count > 0)
                {
                    new_suit = GameSystem.arcana_manager.GetSuit(state_machine.owner.arcana_data_list_[state_machine.owner.arcana_view_count_].id);
                    int old_suit = GameSystem.arcana_manager.GetSuit(summon_data.user_summon_arcana_data[0].arcana_id);

                    if (new_suit == old_suit &&
                        summon_data.get_summon_arcana_data[state_machine.owner.arcana_view_count_].new_flag == 0)
                    {
                        state_machine.SetState<SummonEffectMix>();
                        return;
                    }
                }

                state_machine.SetState<SummonEffectCheckEnd>();
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();
            }
        }

        public class SummonEffectMix : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {

                // Skipping is off until the merge view calls back. Its completion callback
                // re-enables skipping and resets the skip button's layer.
                state_machine.owner.enable_skip_ = false;
                state_machine.owner.all_tap_button_.gameObject.SetActive(false);

                SummonArcanaData summon_data = state_machine.owner.summon_data_;
                // The merge target is the first pending user card; the material list holds only
                // the card just shown.
                int mixid_arcana_id = summon_data.user_summon_arcana_data[0].arcana_id;

                List<int> sozai_id_list = new List<int>();
                sozai_id_list.Add(state_machine.owner.arcana_data_list_[state_machine.owner.arcana_view_count_].id);

                state_machine.owner.arcana_texture_.gameObject.SetActive(false);
                state_machine.owner.arcana_param_obj_.SetActive(false);

                int l_suit = GameSystem.arcana_manager.GetSuit(mixid_arcana_id);

                // The rank tested is that of the first card in arcana_data with the target's suit,
                // or 0 when there is none. With a rank of 3 or less and a positive appearanceIds
                // that names an SP card, the target becomes appearanceIds and the pending entry is
                // updated to match.
                ArcanaData suit_data = GameSystem.arcana_manager.arcana_data.Find((data) => data != null && data.suit == l_suit);

                int rank = 0;
                if (suit_data != null)
                {
                    rank = suit_data.rank;
                }
                //ここでSPから進化できるかどうかを判定
                //いったんSS rankから進化させてはだめ 終わっても未獲得表示になってしまう
                int appearances_ids = summon_data.user_summon_arcana_data[0].appearanceIds;
                if (rank <= 3 && appearances_ids > 0)
                {
                    //しょうかん数の関係で SP進化が現実的であるのはSランクからなのでS以下
                    //スプライトをSP判定に切り替える
                    if (GameSystem.arcana_manager.IsSPArcana(appearances_ids))
                    {
                        mixid_arcana_id = appearances_ids;

                        summon_data.user_summon_arcana_data[0].arcana_id = appearances_ids;
                    }
                }

                // Starts the merge view. ReturnMixidTap is its tap callback, and the final lambda
                // re-enables skipping when the view calls it.
                state_machine.owner.manager_.arcana_mixid.ArcanaMixedStart(mixid_arcana_id, sozai_id_list, summon_data.user_summon_arcana_data[0], 10, ReturnMixidTap,
                    () =>
                    {
                        state_machine.owner.enable_skip_ = true;
                        state_machine.owner.skip_button_.ResetLayer();
                    }
                    );
                // Consumes the first pending entry, so the next CheckMix compares against the
                // following one.
                summon_data.user_summon_arcana_data.Remove(summon_data.user_summon_arcana_data[0]);

                // Proc only keeps cor_ set, so OnProc can react to the skip_ that ReturnMixidTap
                // raises.
                state_machine.owner.cor_ = state_machine.StartCoroutine(Proc());
            }

            public override void OnProc()
            {
                state_machine.owner.effect_data_.square_collider_.enabled = false;

                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();
            }

            private void NextState(bool is_skip)
            {
                // A full skip also skips and destroys the merge view before ending. Otherwise the
                // next card is taken through CheckEnd.
                if (state_machine.owner.all_skip_)
                {
                    state_machine.owner.manager_.arcana_mixid.Skip();
                    state_machine.owner.manager_.DestroyArcanaMixidPrefab();
                    state_machine.SetState<SummonEffectEnd>();
                    return;
                }

                state_machine.SetState<SummonEffectCheckEnd>();
            }

            private IEnumerator Proc()
            {
                while (true)
                {
                    yield return null;
                }
            }

            //MixTap コールバック
            private void ReturnMixidTap(int flag)
            {
                // Flag 1 starts a fade-on with a default Color. The tap is then routed through
                // TapAllButton, so the state leaves on its next OnProc.
                if (flag == 1)  //レアの時白くなる
                {
                    GameSystem.fade_controller.FadeOn(0, 1.0f, new Color());
                }

                state_machine.owner.TapAllButton(0);
            }
        }


        public class SummonEffectCheckEnd : FSM.StateMachine<SummonEffect>.StateModule
        {

            public override void OnEnter()
            {
                // Advances to the next card; once past the last card, the summon ends.
                state_machine.owner.arcana_view_count_++;

                if (state_machine.owner.arcana_view_count_ >= state_machine.owner.get_arcana_num_)
                {
                    state_machine.SetState<SummonEffectEnd>();
                    return;
                }

                state_machine.StartCoroutine(Proc());
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();
            }

            /// <summary>
            /// カード変化
            /// </summary>
            private IEnumerator Proc()
            {
                // During a 0.3 s white fade-out, frees unused assets, loads the next card's
                // images, then waits for whatever is left of the 0.3 s. Example: loading in 0.1 s
                // leaves a 0.2 s wait, while 0.5 s leaves none.
                float time = Time.realtimeSinceStartup;
                GameSystem.fade_controller.FadeOut(0, 1.0f, 0.3f, Color.white);

                yield return Resources.UnloadUnusedAssets();	//アセットの破棄
                System.GC.Collect();

                // The main sprite is loaded without a presence check; the s_from_sp and confirm
                // sprites are loaded only when their names are set.
                string sprite_name = state_machine.owner.sprite_name_list_[state_machine.owner.arcana_view_count_];
                yield return state_machine.StartCoroutine(GameSystem.binder.LoadFile(state_machine, sprite_name));
                sprite_name = state_machine.owner.s_from_sp_sprite_name_list_[state_machine.owner.arcana_view_count_];
                if (!string.IsNullOrEmpty(sprite_name))
                {
                    yield return state_machine.StartCoroutine(GameSystem.binder.LoadFile(state_machine, sprite_name));
                }
                sprite_name = state_machine.owner.confirm_sprite_name_list_[state_machine.owner.arcana_view_count_];
                if (!string.IsNullOrEmpty(sprite_name))
                {
                    //テクスチャの作成
                    yield return state_machine.StartCoroutine(GameSystem.binder.LoadFile(state_machine, sprite_name));
                }

                time = 0.3f - (Time.realtimeSinceStartup - time);
                if (0 < time)
                    yield return new WaitForSeconds(time);

                // The next card is built and revealed by the same fade-in state used for the first
                // card.
                state_machine.SetState<SummonEffectFadeInCange>();
            }
        }

        public class SummonEffectFadeInCange : FSM.StateMachine<SummonEffect>.StateModule
        {
            public override void OnEnter()
            {
                // Code up to the first yield in Proc runs inside StartCoroutine. Its ClearSkip
                // call therefore clears old flags before this assignment sets cor_, and skip
                // detection works for the rest of the state.
                state_machine.owner.cor_ = state_machine.StartCoroutine(Proc());
            }

            public override void OnProc()
            {
                // Keeps the square collider off on every frame while this state runs.
                state_machine.owner.effect_data_.square_collider_.enabled = false;

                if (state_machine.owner.IsSkip())
                {
                    state_machine.owner.StopProc();

                    NextState(true);
                }
            }

            public override void OnExit()
            {
                state_machine.owner.ClearSkip();

                state_machine.owner.all_tap_button_.gameObject.SetActive(false);
            }

            /// <summary>
            /// Normal completion and a single skip both go to CheckMix; a full skip ends the
            /// summon. Tweens on the texture are stopped first.
            /// </summary>
            private void NextState(bool is_skip)
            {
                iTween.Stop(state_machine.owner.arcana_texture_.gameObject);

                if (!is_skip)
                {
                    state_machine.SetState<SummonEffectCheckMix>();
                    return;
                }

                if (state_machine.owner.all_skip_)
                {
                    state_machine.SetState<SummonEffectEnd>();
                }
                else
                {
                    state_machine.SetState<SummonEffectCheckMix>();
                }
            }

            /// <summary>
            /// フェードインカード変化
            /// </summary>
            private IEnumerator Proc()
            {
                // Starts the fade back in, resets the stats, backing and depth queues, hides the
                // card base and week panel, and leaves the texture transparent and empty while the
                // new images are built.
                GameSystem.fade_controller.FadeIn(0, 0, 0.3f, Color.white, false);

                state_machine.owner.arcana_param_obj_.SetActive(true);
                state_machine.owner.back_sprite_.cachedGameObject.SetActive(false);

                //白前面させる
                state_machine.owner.effect_data_.square_effect_depth_.ReSetQueue(3001);
                state_machine.owner.effect_data_.rare_square_effect_depth_.ReSetQueue(3001);
                state_machine.owner.effect_data_.art_square_effect_depth_.ReSetQueue(3001);

                state_machine.owner.effect_data_.square_effect_depth_.enabled = true;
                state_machine.owner.effect_data_.rare_square_effect_depth_.enabled = true;

                state_machine.owner.arcana_base_object_.SetActive(false);

                state_machine.owner.ActiveWeekEffect(false, null);

                state_machine.owner.ClearSkip();

                state_machine.owner.arcana_texture_.alpha = 0f;
                state_machine.owner.arcana_texture_.gameObject.SetActive(true);
                state_machine.owner.arcana_texture_.mainTexture = null;

                state_machine.owner.back_flash_eff_obj_.SetActive(false);

                // The previous card's textures are destroyed before being replaced, so only the
                // current card's pair is kept.
                if (null != state_machine.owner.main_texture_)
                {
                    Destroy(state_machine.owner.main_texture_);
                    state_machine.owner.main_texture_ = null;
                }

                if (null != state_machine.owner.before_texture_)
                {
                    Destroy(state_machine.owner.before_texture_);
                    state_machine.owner.before_texture_ = null;
                }

                // The before image is the confirm sprite, or, when there is none, the S-rank
                // sprite of an SP card. Either one is decoded only if binder.load_files already
                // holds its bytes.
                string sprite_name = state_machine.owner.confirm_sprite_name_list_[state_machine.owner.arcana_view_count_];
                if (string.IsNullOrEmpty(sprite_name))
                {
                    //ここはSからSPに変えるときしか通らないので、グーテンベルグ登録チェック不要
                    sprite_name = state_machine.owner.s_from_sp_sprite_name_list_[state_machine.owner.arcana_view_count_];
                }
                

                if (string.IsNullOrEmpty(sprite_name) || !GameSystem.binder.load_files.ContainsKey(sprite_name))
                {
                    //（スプライト名がない場合、or グーテンベルグ登録されていない場合は処理を抜ける）
                }
                else
                {
                    // LoadImage resizes the 0x0 texture to the decoded image. The name embeds the
                    // card index, so the third card gets Summon_Arcana_Load2.
                    Texture2D arcana_tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                    arcana_tex.name = string.Format("Summon_Arcana_Load{0}", state_machine.owner.arcana_view_count_);
                    arcana_tex.LoadImage(GameSystem.binder.load_files[sprite_name]);
                    
                   
                    state_machine.owner.before_texture_ = arcana_tex;
                }
                // The main image goes straight onto the card texture. If its bytes are not loaded,
                // main_texture_ stays null.
                sprite_name = state_machine.owner.sprite_name_list_[state_machine.owner.arcana_view_count_];

                if (!GameSystem.binder.load_files.ContainsKey(sprite_name))
                {
                    //（グーテンベルグ登録されていない場合は処理を抜ける）
                }
                else
                {
                    Texture2D arcana_tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                    arcana_tex.name = string.Format("Summon_Arcana_Load{0}", state_machine.owner.arcana_view_count_);
                    arcana_tex.LoadImage(GameSystem.binder.load_files[sprite_name]);

                    state_machine.owner.main_texture_ = arcana_tex;
                    state_machine.owner.arcana_texture_.mainTexture = state_machine.owner.main_texture_;
                }
                
                // After 0.2 s the card becomes tappable and fades in with its week panel and
                // normal labels.
                yield return new WaitForSeconds(0.2f);



                state_machine.owner.all_tap_button_.gameObject.SetActive(true);
                state_machine.owner.enable_skip_ = true;

                state_machine.owner.arcana_base_object_.SetActive(true);

                state_machine.owner.ArcanaTexFadeInAnima();

                int arcana_id = (int)state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].arcanaId;

                state_machine.owner.ActiveWeekEffect(true, GameSystem.arcana_manager.GetArcanaData(arcana_id));

                state_machine.owner.ArcanaStatusLabelSet();

                // A before card decides the branch below. The NEW flash shows only for a card that
                // has no before card and a newFlag of 1.
                int id = state_machine.owner.summon_data_.get_summon_arcana_data[state_machine.owner.arcana_view_count_].beforeArcanaId;
                ArcanaData arcana_data = GameSystem.arcana_manager.GetDictionaryArcana(id);

                if (arcana_data == null && state_machine.owner.api_summon_data_.get_arcana[state_machine.owner.arcana_view_count_].newFlag == 1)
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(true);
                }
                else
                {
                    state_machine.owner.back_flash_eff_obj_.SetActive(false);
                }

                // A card with a before card switches to that card's labels and image and continues
                // in SummonEffectConfrim. An SP card switches to its S-rank card and continues in
                // SummonEffectSP. Any other card waits here for a tap.
                if (arcana_data != null)
                {
                    //所持してる場合は変化
                    //演出上has_newflagはないので初次番を見るNewFlagで排他
                    state_machine.owner.ArcanaStatusLabelSet(DirectionType.kConfirm);
                    state_machine.owner.arcana_texture_.mainTexture = state_machine.owner.before_texture_;

                    state_machine.SetState<SummonEffectConfrim>();
                    yield break;
                }

                if(GameSystem.arcana_manager.IsSPArcana(state_machine.owner.get_arcana_id_list_[state_machine.owner.arcana_view_count_]))
                {
                    state_machine.owner.ArcanaStatusLabelSet(DirectionType.kSPRare);
                    state_machine.owner.arcana_texture_.mainTexture = state_machine.owner.before_texture_;

                    state_machine.SetState<SummonEffectSP>();
                    yield break;
                }



                // Keeps cor_ set until a tap lets OnProc move on to CheckMix.
                while (true)
                {
                    yield return null;
                }
            }
        }

        public class SummonEffectEnd : FSM.StateMachine<SummonEffect>.StateModule
        {
            /// <summary>
            /// Teardown waits one frame after entry, then restores the UI and frees this summon's
            /// resources.
            /// </summary>
            public override void OnEnter()
            {
                state_machine.StartCoroutine(Proc());
            }

            public override void OnExit()
            {
            }

            /// <summary>
            /// 終了処理
            /// </summary>
            private IEnumerator Proc()
            {
                yield return null;

                GameSystem.button_controller.ResetButtonFlagAll();

                // Skipping is disabled and both button delegates cleared, so a late tap cannot
                // reach the next summon.
                state_machine.owner.enable_skip_ = false;
                state_machine.owner.skip_button_.gameObject.SetActive(false);
                state_machine.owner.skip_button_.DelegateClear();
                state_machine.owner.all_tap_button_.gameObject.SetActive(false);
                state_machine.owner.all_tap_button_.DelegateClear();

                state_machine.owner.arcana_base_object_.SetActive(false);

                GameSystem.header.HeaderActiveNonDisable(true);
                GameSystem.launcher.LauncherActive(true);
                GameSystem.launcher.Setup();

                switch (state_machine.owner.summon_type_)
                {
                    case SummonType.Normal:
                    case SummonType.Accounting:
                        if (state_machine.owner.get_rare_)
                        {
                            state_machine.owner.effect_data_.rare_square_effect_object_.SetActive(false);
                        }
                        else
                        {
                            state_machine.owner.effect_data_.square_effect_object_.SetActive(false);
                        }
                        break;
                    case SummonType.Artemis:
                        state_machine.owner.effect_data_.art_square_effect_object_.SetActive(false);
                        break;
                }

                //ポップエフェクトをプールに戻す
                for (int i = 0; i < state_machine.owner.arcana_pop_list_.Count; i++)
                {
                    // Each pop is reactivated before it is handed back to the pool with
                    // PoolDespown.
                    state_machine.owner.arcana_pop_list_[i].gameObject.SetActive(true);
                    state_machine.owner.manager_.scene_controller_.PoolDespown(state_machine.owner.arcana_pop_list_[i]);
                }

                //読み込んだ画像の破棄
                for (int i = 0; i < state_machine.owner.sprite_name_list_.Count; i++)
                {
                    // Removes every image this summon loaded. Null confirm and s_from_sp entries
                    // are skipped.
                    GameSystem.binder.RemoveFile(state_machine.owner.sprite_name_list_[i]);
                }

                for (int i = 0; i < state_machine.owner.confirm_sprite_name_list_.Count; i++)
                {
                    if (string.IsNullOrEmpty(state_machine.owner.confirm_sprite_name_list_[i]))
                    {
                        continue;
                    }
                    GameSystem.binder.RemoveFile(state_machine.owner.confirm_sprite_name_list_[i]);
                }

                for (int i = 0; i < state_machine.owner.s_from_sp_sprite_name_list_.Count; i++)
                {
                    if (string.IsNullOrEmpty(state_machine.owner.s_from_sp_sprite_name_list_[i]))
                    {
                        continue;
                    }
                    GameSystem.binder.RemoveFile(state_machine.owner.s_from_sp_sprite_name_list_[i]);
                }

                Resources.UnloadUnusedAssets();	//アセットの破棄
                System.GC.Collect();

                // Restores the BGM volume saved in TapSquare.
                CRI.AtomAudioPlayer.SetVolume("bgm", state_machine.owner.bgm_volume_);

                GameSystem.fade_controller.FadeOff();

                state_machine.owner.manager_.summon_list_view.SummonListView();

                state_machine.owner.arcana_param_obj_.SetActive(false);
                state_machine.owner.back_flash_eff_obj_.SetActive(false);

                GameSystem.fade_controller.BackOff(FadeController.BackType.kNonePanel);
            }
        }

        //=======================
        //.ボタンタッチ
        //=======================
        private void TapAllButton(int flag)
        {
            // Single-step skip. It does not check enable_skip_, so only the visibility of the
            // full-screen button and the cor_ test in IsSkip gate it.
            skip_ = true;
        }

        private void TapSkipButton(int flag)
        {
            // A full skip is accepted only while enable_skip_ is true.
            if (!enable_skip_)
            {
                return;
            }

            all_skip_ = true;
        }

        private void StopProc()
        {
            // Stops the state's running coroutine, if there is one, so its later steps do not run
            // after a skip.
            if (cor_ != null)
            {
                StopCoroutine(cor_);
                cor_ = null;
            }
        }

        private void ClearSkip()
        {
            // Resets all skip input. It runs on every state exit and in some OnEnter methods,
            // which is why skippable states assign cor_ after calling it.
            cor_ = null;
            skip_ = false;
            all_skip_ = false;
            enable_skip_ = false;
        }

        private bool IsSkip()
        {
            // A skip counts only while a skippable coroutine is registered, so a tap in a state
            // without cor_ has no effect there.
            return (cor_ != null && (skip_ || all_skip_));
        }

        private ArcanaData GetSRankArcanaDataFromSP(ArcanaData data)
        {
            // Maps an SP card to its S-rank card through the arcana manager. It is used for the SP
            // sprite list and the kSPRare labels.
            return GameSystem.arcana_manager.ConvertArcanaFromSP(data);
        }


        /// <summary>
        /// enable_skip_ gates only the skip button. skip_ asks to advance one step, all_skip_ asks
        /// to end the whole summon, and cor_ is the current state's skippable coroutine.
        /// </summary>
        private bool enable_skip_;
        private bool skip_;
        private bool all_skip_;
        private Coroutine cor_;

        private void ArcanaTexFadeInAnima(System.Action oncomplete = null)
        {
            // The card starts at 0.3 alpha and 0.98 scale. ScaleFrom grows it from 4x back to 0.98
            // over 0.199 s, ScaleTo then moves it to 1 in the remaining 0.001 s, and the alpha
            // tween runs from 0.3 to 1 over the full 0.2 s.
            arcana_texture_.alpha = 0.3f;
            arcana_texture_.gameObject.transform.localScale = new Vector3(0.98f, 0.98f, 1f);
            arcana_texture_.gameObject.SetActive(true);

            float total_time = 0.2f;
            float expand_time = 0.199f;

            CRI.AtomAudioPlayer.Play("ANSWER_HIT_TEXT",false,false);	//SE

            //拡大
            Hashtable table = new Hashtable();
            table.Add("scale", new Vector3(4f, 4f, 1f));
            table.Add("time", expand_time);
            table.Add("easetype", iTween.EaseType.easeOutQuart);
            iTween.ScaleFrom(arcana_texture_.gameObject, table);
            //ぎゅっよる
            table.Clear();
            table.Add("scale", new Vector3(1f, 1f, 1f));
            table.Add("time", total_time - expand_time);
            table.Add("delay", expand_time);
            table.Add("easetype", iTween.EaseType.easeInExpo);
            iTween.ScaleTo(arcana_texture_.gameObject, table);
            //アルファ
            table.Clear();
            table.Add("from", 0.3f);
            table.Add("to", 1f);
            table.Add("time", total_time);
            // iTween calls these methods by name on this GameObject, so renaming them breaks the
            // fade. The completion hook is added only when a callback is given.
            if (oncomplete != null)
            {
                on_complete_alpha_update_ = oncomplete;
                table.Add("oncomplete", "OnCompleteArcanaAlphaUpdate");
                table.Add("oncompletetarget", gameObject);
            }
            table.Add("onupdate", "ArcanaAlphaUpdate");
            table.Add("onupdatetarget", gameObject);
            table.Add("easetype", iTween.EaseType.easeOutQuart);
            iTween.ValueTo(arcana_texture_.gameObject, table);
        }

        private void OnCompleteArcanaAlphaUpdate()
        {
            // Runs the stored callback once, then clears it.
            if (on_complete_alpha_update_ != null)
            {
                on_complete_alpha_update_();
                on_complete_alpha_update_ = null;
            }
        }

        private void ArcanaAlphaUpdate(float value)
        {
            // Target of the iTween value tween; it copies each tweened value into the texture
            // alpha.
            arcana_texture_.alpha = value;
        }

        private void ArcanaStatusLabelSet(DirectionType direction_type = DirectionType.kNormal)
        {
            bool new_flag = false;

            ArcanaData arcana_data = new ArcanaData();

            // Selects the card to describe by mode. Only kNormal uses the obtained card and can
            // show the NEW mark.
            switch (direction_type)
            {
                case DirectionType.kConfirm:
                    arcana_data = GameSystem.arcana_manager.GetDictionaryArcana(summon_data_.get_summon_arcana_data[arcana_view_count_].beforeArcanaId);
                    break;
                case DirectionType.kSPRare:
                    arcana_data = GetSRankArcanaDataFromSP(arcana_data_list_[arcana_view_count_]);
                    break;
                default:
                    arcana_data = arcana_data_list_[arcana_view_count_];
                    new_flag = true;
                    break;
            }


            // D2 pads week_type to two digits, so 7 gives "week_07".
            week_sprite_.spriteName = string.Format("{0}{1,0:D2}", week_name_, arcana_data.week_type);

            arcana_suit_label_.text = GameSystem.arcana_manager.GetSuitData(arcana_data.suit).name;
            arcana_name_label_.text = arcana_data.name;
            arcana_rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameBattleBeforeRank(arcana_data);
            arcana_degree_label_.text = arcana_data.degree;
            arcana_description_label_.text = arcana_data.description;

            // Places the week sprite and suit label side by side around the centre, using the suit
            // text just set.
            SetCenterPosition(week_base_sprite_,
                arcana_suit_label_);

            if (new_flag)
            {
                // The NEW mark follows the newFlag of the current card in the API result.
                new_get_obj_.SetActive(api_summon_data_.get_arcana[arcana_view_count_].newFlag == 1);
            }
            else
            {
                new_get_obj_.SetActive(false);
            }
            SetRankPosition();
        }

        //中心に配置
        private void SetCenterPosition(UISprite sprite, UILabel label)
        {
            // Label width is estimated as character count times font size. The sprite moves left
            // by half that width and the label right by half the sprite width; y and z become 0.
            // Example: a sprite of width 40 and a 4-character label at size 20 put the sprite at x
            // -40 and the label at x 20.
            float sp_width = sprite.width;
            float label_width = label.text.Length * label.fontSize;

            Vector3 vec = Vector3.zero;
            vec.x = -label_width / 2;

            sprite.transform.localPosition = vec;

            vec.x = sp_width / 2;
            label.transform.localPosition = vec;

        }

        //rankとdegreeの相対的な位置を決める
        private void SetRankPosition()
        {
            float total_width = 0f;
            float rank_width = 0f;
            float degree_width = 0f;
            // rank_width adds a 10-unit gap to the sprite width. The formulas reduce to rank x =
            // -degree_width/2 and degree x = rank_width/2. Example: sprite width 50 gives
            // rank_width 60, and a 3-character degree at size 20 gives 60, so the rank lands at x
            // -30 and the degree at x 30, both at the rank sprite's y and z.
            rank_width = arcana_rank_sprite_.width + 10;
            degree_width = arcana_degree_label_.text.Length * arcana_degree_label_.fontSize;

            total_width = rank_width + degree_width;

            Vector3 vec = new Vector3(0f, arcana_rank_sprite_.transform.localPosition.y, arcana_rank_sprite_.transform.localPosition.z);
            vec.x = (rank_width - degree_width - total_width) / 4;
            arcana_rank_sprite_.transform.localPosition = vec;

            vec.x = (rank_width - degree_width + total_width) / 4;
            arcana_degree_label_.transform.localPosition = vec;
        }

        //週パネルの設定
        private void ActiveWeekEffect(bool in_active, ArcanaData in_arcana_data)
        {
            if (in_active == true)
            {
                // When turning on, visibility depends on IsWeekEffectActiveDay for the given card.
                // Turning off ignores the card argument.
                effect_depth_set_.gameObject.SetActive(AppGameData.IsWeekEffectActiveDay(in_arcana_data));
            }
            else
            {
                effect_depth_set_.gameObject.SetActive(in_active);
            }
        }

        #endregion
    }
}
