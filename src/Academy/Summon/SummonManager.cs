/*
 * Builds the summon screen's sub-views from serialized prefabs and holds them behind read-only
 * properties, so each view can reach the others through this manager. Initialize creates them in a
 * fixed order, then wires the history and lineup buttons. The type-select view is made only by the
 * public CreateTypeSelectPrefab, which must run before SummonReset or any code that reads
 * summon_type_select. The manager also keeps the API gacha list, which the popup searches to pick
 * the normal and Artemis gachas, and it switches the two top buttons together.
 */
using Academy;
using API;
using UnityEngine;
using Academy.UI;
using Academy.ArcanaMixed;
using GameTextBank;
using PathologicalGames;
using Academy.Common;
namespace Academy.Summon
{
    /// <summary>
    /// transform_ and scene_controller_ are not declared in this class; base.Initialize has to run
    /// before any of the Create methods use them.
    /// </summary>
    public class SummonManager : ManagerBase<SummonController>
    {
        /// <summary>
        /// Each prefab transform below is first registered as a PrefabPool with the scene
        /// controller and then spawned from it by the matching Create method.
        /// </summary>
        [SerializeField]
        private Transform summon_type_select_trans_;

        [SerializeField]
        private Transform summon_maeseille_popup_trasn_;

        [SerializeField]
        private Transform summon_effect_trans_;

        [SerializeField]
        private Transform summon_arcana_data_trans_;

        [SerializeField]
        private Transform summon_list_view_trans_;

        [SerializeField]
        private Transform arcana_mixid_trans_;
        
        [SerializeField]
        private Transform history_button_prefab_; //履歴ボタンのプレハブ
        [SerializeField]
        private Transform hisotry_prefab_;  //履歴画面のプレハブ
        [SerializeField]
        private Transform linup_button_prefab_; //ラインナップボタンのプレハブ

        //召喚対象アルカナのデータ
        [SerializeField]
        private API.GachaList gacha_list_api_data_ = new API.GachaList();

        /// <summary>
        /// These component references stay null until Initialize has run, and summon_type_select_
        /// until CreateTypeSelectPrefab has run.
        /// </summary>
        private SummonTypeSelect summon_type_select_ = null;

        private SummonMarseillePopup summon_marseille_popup_ = null;

        private SummonEffect summon_effect_view_ = null;

        private SummonArcanaDataSet summon_arcana_data_ = null;

        private SummonArcanaListView summon_list_view_ = null;

        private ArcanaMixedControl arcana_mixid_ = null;

        private GachaHistory gacha_history_ = null;  //履歴画面のスクリプト

        private GameObject gacha_history_button_ = null;  //履歴ボタン
        private ButtonTemplate history_button_ = null;  //履歴ボタンのボタンテンプレ

        private GameObject gacha_lineup_button_ = null; //ラインナップ
        private ButtonTemplate lineup_button_ = null;   //ラインナップのボタンテンプレ

        /// <summary>
        /// Passed as the scene key to GameTextList.GetTable whenever the popup looks up its balloon
        /// text.
        /// </summary>
        private const string TextBankSceneName_ = "Summon";


        public SummonTypeSelect summon_type_select
        {
            get
            {
                return summon_type_select_;
            }
        }

        public SummonMarseillePopup summon_marseille_popup
        {
            get
            {
                return summon_marseille_popup_;
            }
        }

        public SummonEffect summon_effect_view
        {
            get
            {
                return summon_effect_view_;
            }
        }

        public SummonArcanaDataSet summon_arcana_data
        {
            get
            {
                return summon_arcana_data_;
            }
        }

        public SummonArcanaListView summon_list_view
        {
            get
            {
                return summon_list_view_;
            }
        }
        
        public ArcanaMixedControl arcana_mixid
        {
            get
            {
                return arcana_mixid_;
            }
        }

        public string TextBankSceneName
        {
            get
            {
                return TextBankSceneName_;
            }
        }

        /// <summary>
        /// The setter replaces the whole list; the popup's Find calls read gachaList only when a
        /// summon is chosen, so they see whatever list is set by then.
        /// </summary>
        public API.GachaList gacha_list_api_data
        {
            get
            {
                return gacha_list_api_data_;
            }

            set
            {
                gacha_list_api_data_ = value;
            }
        }

        /// <summary>
        /// The order matters: the history screen and both buttons must exist before the delegates
        /// below are attached, because history_button_, lineup_button_ and gacha_history_ are null
        /// until their Create methods run. The history delegate turns off the footer Android back
        /// key while the history screen is open and turns it back on in the close callback.
        /// </summary>
        public override void Initialize(SummonController controller)
        {
            base.Initialize(controller);

            // Forces unit scale on the manager's own transform before any child view is created.
            this.transform_.localScale = Vector3.one;

            CreateMaeseillePrefab();

            CreateSummonEffectPrefab();

            CreateSummonArcanaDataPrefab();

            CreateSummonArcanaListPrefab();

            CreateArcanaMixidPrefab();

            CreateHistory();

            CreateHistoryButton(); //履歴ボタンを作成

            CreateLineupButton(); //ラインナップボタンを作成

            //履歴ボタンに履歴を開くメソッドを登録
            history_button_.SetDelegate((int flag) =>
            {
                //フッターのAndroidBackkeyのイベント削除
                controller.endFooterAndroidBackKey();

                //履歴画面を開く
                gacha_history_.StartState(this.summon_list_view.GetBinderTexture(), () =>
                {
                    //フッターのAndroidBackkeyのイベント再開
                    controller.startFooterAndroidBackKey();
                });
            });

            // The lineup button ignores its int flag and opens the lineup web page.
            lineup_button_.SetDelegate(PushLineupButton);
        }

        /// <summary>
        /// Returns the screen to its first state by raising the type-select window and resetting
        /// the popup, which also shows both top buttons again.
        /// </summary>
        public void SummonReset()
        {
            summon_type_select.TypeSelectActive(true);
            summon_marseille_popup.MarseillePopupReset();
        }

        /// <summary>
        /// Uses the same register-pool, spawn, GetComponent, Initialize(this) pattern as the
        /// private Create methods, but it is public and not called from Initialize.
        /// </summary>
        public void CreateTypeSelectPrefab()
        {
            var prefab_pool = new PrefabPool(this.summon_type_select_trans_);
            this.scene_controller_.PrefabPoolCreate(prefab_pool);
            this.summon_type_select_ = this.scene_controller_.PoolObjectCreate(this.summon_type_select_trans_).GetComponent<SummonTypeSelect>();
            summon_type_select_.Initialize(this);
        }

        private void CreateMaeseillePrefab()
        {
            var prefab_pool = new PrefabPool(this.summon_maeseille_popup_trasn_);
            this.scene_controller_.PrefabPoolCreate(prefab_pool);
            this.summon_marseille_popup_ = this.scene_controller_.PoolObjectCreate(this.summon_maeseille_popup_trasn_).GetComponent<SummonMarseillePopup>();
            summon_marseille_popup_.Initialize(this);
        }

        private void CreateSummonEffectPrefab()
        {
            var prefab_pool = new PrefabPool(this.summon_effect_trans_);
            this.scene_controller_.PrefabPoolCreate(prefab_pool);
            this.summon_effect_view_ = this.scene_controller_.PoolObjectCreate(this.summon_effect_trans_).GetComponent<SummonEffect>();
            summon_effect_view_.Initialize(this);
        }
        /// <summary>
        /// Unlike the other views, the data-set component is not given an Initialize(this) call
        /// here.
        /// </summary>
        private void CreateSummonArcanaDataPrefab()
        {
            var prefab_pool = new PrefabPool(this.summon_arcana_data_trans_);
            this.scene_controller_.PrefabPoolCreate(prefab_pool);
            this.summon_arcana_data_ = this.scene_controller_.PoolObjectCreate(this.summon_arcana_data_trans_).GetComponent<SummonArcanaDataSet>();

        }

        private void CreateSummonArcanaListPrefab()
        {
            var prefab_pool = new PrefabPool(this.summon_list_view_trans_);
            this.scene_controller_.PrefabPoolCreate(prefab_pool);
            this.summon_list_view_ = this.scene_controller_.PoolObjectCreate(this.summon_list_view_trans_).GetComponent<SummonArcanaListView>();
            summon_list_view_.Initialize(this);
        }

        /// <summary>
        /// Uses plain Instantiate rather than the pool and parents the copy under the scene
        /// controller. The null guard makes repeated calls do nothing until
        /// DestroyArcanaMixidPrefab clears the reference, so a destroy followed by a create gives a
        /// fresh copy.
        /// </summary>
        public void CreateArcanaMixidPrefab()
        {
            if (null == arcana_mixid_)
            {
                var arcana_mixed_obj = Instantiate(arcana_mixid_trans_) as Transform;
                this.arcana_mixid_ = arcana_mixed_obj.GetComponent<ArcanaMixedControl>();
                // Resetting position, rotation and scale after reparenting puts the object at the
                // scene controller's origin, whatever its prefab transform was.
                arcana_mixed_obj.parent = this.scene_controller_.transform;
                arcana_mixed_obj.localPosition = Vector3.zero;
                arcana_mixed_obj.localRotation = Quaternion.identity;
                arcana_mixed_obj.localScale = Vector3.one;
                arcana_mixid_.gameObject.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Setting the field to null after Destroy is what lets CreateArcanaMixidPrefab's null
        /// check pass again.
        /// </summary>
        public void DestroyArcanaMixidPrefab()
        {
            if (null != arcana_mixid_)
            {
                Destroy(arcana_mixid_.gameObject);
                arcana_mixid_ = null;
            }
        }
        /// <summary>
        /// Toggles both top buttons at once; the probability popup flow switches only the lineup
        /// button through SetLineupButtonActive.
        /// </summary>
        public void SetTopButtonActive(bool active)
        {
            SetHistoryButtonActive(active);
            SetLineupButtonActive(active);
        }

        public void SetHistoryButtonActive(bool active)
        {
            gacha_history_button_.SetActive(active);
        }

        public void SetLineupButtonActive(bool active)
        {
            gacha_lineup_button_.SetActive(active);
        }

        //履歴画面のオブジェクトを作成
        private void CreateHistory()
        {
            // The history screen is spawned from its prefab without a PrefabPoolCreate call in
            // this class.
            this.gacha_history_ = scene_controller_.PoolObjectCreate(hisotry_prefab_).GetComponent<GachaHistory>();
            this.gacha_history_.transform.localScale = Vector3.one;
        }

        //履歴ボタンを作成する
        private void CreateHistoryButton()
        {
            this.gacha_history_button_ = scene_controller_.PoolObjectCreate(history_button_prefab_).gameObject;
            this.gacha_history_button_.transform.localScale = Vector3.one;
            // The ButtonTemplate is looked up in children, so it may sit on a child of the spawned
            // button object rather than on its root.
            this.history_button_ = this.gacha_history_button_.GetComponentInChildren<ButtonTemplate>();
        }

        private void CreateLineupButton()
        {
            Transform lineup_button_trans = this.scene_controller_.PoolObjectCreate(linup_button_prefab_);
            lineup_button_trans.transform.localScale = Vector3.one;
            this.gacha_lineup_button_ = lineup_button_trans.gameObject;
            this.lineup_button_ = lineup_button_trans.GetComponentInChildren<ButtonTemplate>();
        }

        /// <summary>
        /// The flag argument is ignored; the URL comes from the "LimitedGachaLineUp" entry of
        /// URLList, and CloseLineup is passed so the web view is removed when it closes.
        /// </summary>
        private void PushLineupButton(int flag)
        {
            URL url_data = URLList.GetUrl("LimitedGachaLineUp");
            string url = url_data.GetURL();
            GameSystem.CreateOpenWebView(url, true, CloseLineup);
        }

        void CloseLineup()
        {
            GameSystem.DeleteWebView();
        }
    }
}
