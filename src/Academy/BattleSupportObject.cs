/*
 * Runs the support character's part of a battle: whether support may appear, the use-or-cancel
 * choice, the cut-in effect and the arcana effect after it. The state is kept in status_ and
 * copied as an int into battle_environment.support_status in AppGameData, so Preparation can
 * restore it when resume_state is 2 or more. The button handlers ReliefSelect and ReliefSelectBack
 * change the state and then notify the owner through the push_* delegates, so those delegates must
 * be assigned before the buttons can be pressed. Hide with Display starts the cut-in, and Update
 * waits for the cut-in object to switch off before it shows the support panel and the arcana
 * effect.
 */
using UnityEngine;
using System;
using System.Collections;
using CRI;
using Academy.ArcanaBattle;
using Academy.GameData;
using Academy.Arcana;

namespace Academy
{
    namespace ArcanaBattle
    {
        /// <summary>
        /// 協力者制御クラス
        /// </summary>
        [AddComponentMenu("ArcanaBattle/BattleSupportObject")]
        public class BattleSupportObject : BattleObjectBase
        {
            /// <summary>
            /// 協力者の状態
            /// </summary>
            public enum ReliefStatus
            {
                /// <summary>
                /// The numbers matter: each state is cast to int, stored in support_status and cast
                /// back on resume, so Cancel is -1, Noce 0, Await 1 and Called 2.
                /// </summary>
                Cancel = -1,
                Noce,
                Await,      // 何もまだしていない
                Called,     // 使用する
            }

            /// <summary>
            /// 協力者攻撃UIオブジェクト
            /// </summary>
            [System.Serializable]
            class ReliefObject
            {
                public ResultArcana relief_arcana;                      // アルカナUI
                public Academy.UI.ButtonTemplate arcana_select_cancel;  // アルカナ選択キャンセル
                public GameObject support_obj;                          // サポート親オブジェクト
                public GameObject support_select_obj;                   // サポート選択オブジェクト
                public Academy.UI.DecisionButton support_select_ok;     // サポート選択(カットインを見る)
                public Academy.UI.DecisionButton support_select_cancel; // サポート選択(キャンセル)
                public GameObject support_effect;                       // サポートエフェクト
                public GameObject support_arcana_obj_;                  // サポートアルカナ(バレ防止用)
                /// <summary>
                /// Removes the callbacks from all three buttons; OnDestroy calls it before dropping
                /// relief_.
                /// </summary>
                public void DelegateClear()
                {
                    arcana_select_cancel.DelegateClear();
                    support_select_ok.DelegateClear();
                    support_select_cancel.DelegateClear();
                }
            }

            /// <summary>
            /// フレンドオブジェクト
            /// </summary>
            [System.Serializable]
            class FriendObject
            {
                public UILabel name;                // フレンド名
                public Academy.Common.SpriteNumber level;   // フレンドレベル
                public UILabel degree;              // フレンド度
                public UISprite message;            // フレンド会話
            };

            [SerializeField]
            private ReliefObject relief_;               // 協力者オブジェクト
            [SerializeField]
            private UIPanel support_ui_panel_;          // 協力者親のオブジェクト

            [SerializeField]
            private FriendObject friend_ui_;            // フレンドデータオブジェクト
            [SerializeField]
            private CharacterIconBindLoad icon_bind_;
            [SerializeField]
            private AndroidBackKey android_back_key_;

            [SerializeField]
            private GameObject arcana_effect_prefab_;
            [SerializeField]
            private BustupMix bustup_;

            /// <summary>
            /// Only Await lets IsComeSupport succeed. Called is what is_called_support reports.
            /// Noce and Cancel both block support until the state is set back to Await.
            /// </summary>
            private ReliefStatus status_;               // 協力者の状態を格納
            /// <summary>
            /// 協力者の状態取得
            /// </summary>
            /// <value><c>true</c> if is called support; otherwise, <c>false</c>.</value>
            public bool is_called_support
            {
                get { return status_ == ReliefStatus.Called; }
            }

            /// <summary>
            /// Gates Update: PlayEffect sets it, and Update clears it once the arcana effect has
            /// been started.
            /// </summary>
            private bool is_update_ = false;
            private GameObject arcana_effect_;
            private IEnumerator enumerator_icon_;
            private IEnumerator enumerator_acce_;
            /// <summary>
            /// Records that the cut-in object has been seen active, so Update reacts only when the
            /// object goes from active to inactive, not while it is still inactive before the
            /// cut-in shows. Preparation resets it to false.
            /// </summary>
            private bool play_effect_ = true;

            /// <summary>
            /// 協力者ボタンが押されたときのデリゲート
            /// </summary>
            /// <returns>The support select.</returns>
            public PushDelegate push_support_select { get; set; }
            /// <summary>
            /// 協力者ボタンのキャンセルが押されたときのデリゲート
            /// </summary>
            /// <returns>The support cansel.</returns>
            public PushDelegate push_support_cansel { get; set; }
            /// <summary>
            /// アルカナ選択画面のキャンセルボタンが押されたときのデリゲート
            /// </summary>
            /// <returns>The support back.</returns>
            public PushDelegate push_support_back { get; set; }
            /// <summary>
            /// エフェクトを生成するタイミングを教えるデリゲート
            /// </summary>
            /// <returns>The effect end.</returns>
            public PushDelegate push_effect_end { get; set; }

            /// <summary>
            /// Sets the state back to Await in memory only; support_status in the container is not
            /// written here.
            /// </summary>
            public void reset_called_support(){
                status_ = ReliefStatus.Await;
            }

            // 初期化
            public override void Preparation (ArcanaBattleController in_controller)
            {
                // The OK and cancel buttons both call ReliefSelect. Their return_flag, 1 for OK
                // and 0 for cancel, is the flag ReliefSelect branches on.
                base.Preparation (in_controller);

                relief_.support_select_ok.SetDelegate(ReliefSelect);
                relief_.support_select_cancel.SetDelegate(ReliefSelect);
                relief_.support_select_ok.return_flag = 1;
                relief_.support_select_cancel.return_flag = 0;

                support_ui_panel_.sortingOrder = 10;
                // ReliefSelection loads or initialises status_ before ReliefArcanaSelect places
                // the selection panel and binds its cancel button.
                ReliefSelection();
                ReliefArcanaSelect();

                play_effect_ = false;
                relief_.support_effect.SetActive (false);
                // Starts the icon binder's loading coroutine with an empty completion callback.
                StartCoroutine (icon_bind_.SetCRI (() => { }));
                // On resume, status_ is read again from the stored support_status, so a saved
                // Called or Cancel survives a restart of the battle scene.
                if (AppGameData.temporary.arcana_battle_container.resume_state >= 2) {
                    status_ = (ReliefStatus)AppGameData.temporary.arcana_battle_container.battle_environment.support_status;
                }

                // The arcana effect is instantiated once per component. A later Preparation reuses
                // it, and it stays inactive until PlayAppearArcanaEffect turns it on.
                if (arcana_effect_ == null) {
                    arcana_effect_ = UnityEngine.Object.Instantiate(arcana_effect_prefab_) as GameObject;
                    arcana_effect_.SetActive (false);
                    arcana_effect_.transform.SetParent (transform);
                    arcana_effect_.transform.localPosition = new Vector3 (0f, 0f, -5f);
                    arcana_effect_.transform.localEulerAngles = new Vector3 (0f, 180f, 0f);
                    // ChangeLayer moves every descendant onto this object's layer; the root of the
                    // effect keeps its own layer.
                    ChangeLayer (arcana_effect_.transform, gameObject.layer);
                }

                // y 5680 is the position used whenever the support panel is put away (here, in
                // Call, restart and ArcanaSelectEnd). Update and ReliefSelectBack move it to y 213
                // instead.
                relief_.support_obj.transform.localPosition = new Vector3 (0, 5680, 0);
            }

            // アルカナの設定を変更して再度開始
            public void restart()
            {
                // Unlike Preparation, status_ is not reloaded from the container here; it is
                // forced to Await, and the selection panel is placed again for the current board
                // orientation.
                reset_called_support();
                ReliefArcanaSelect();

                relief_.support_obj.transform.localPosition = new Vector3(0, 5680, 0);
            }

            /// <summary>
            /// Hide(隠す)を担うアップデート
            /// </summary>
            /// <param name="hide_status">Hide status.</param>
            public override void Hide(HideStates hide_status)
            {
                base.Hide (hide_status);

                switch (hide_status)
                {
                    // 表示
                    case HideStates.Display:
                        // While the support UI is displayed, the Android back key sends OnClick to
                        // the cancel button, so back acts exactly like pressing cancel.
                        android_back_key_.SetSendMessageObject(relief_.support_select_cancel.gameObject, "OnClick");
                        // The black background goes one depth below the first UI panel so it
                        // covers the battle behind the support UI but not the UI itself.
                        GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, ui_panels_[0].depth-1);

                        // PlayEffect sets is_update_, which makes Update start watching the cut-in
                        // object.
                        PlayEffect();
                        break;
                    // 消す
                    case HideStates.Hide:
                        // Hiding also turns off the arcana effect and removes the back-key
                        // routing, so the back key no longer reaches the cancel button.
                        arcana_effect_.SetActive(false);
                        android_back_key_.SetSendMessageObject(null, "OnClick");
                        GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
                        break;
                }
            }

            /// <summary>
            /// フレンドデータ登録
            /// </summary>
            /// <param name="in_friend">フレンドクラス</param>
            public void SetFriendData(BattleFriendData in_friend)
            {
                friend_ui_.name.text = in_friend.name;
                // Fills the friend name, level and degree labels. The level sprite number is given
                // depth 13 before its value is set.
                friend_ui_.level.SetDepth(13);
                friend_ui_.level.SetNum(in_friend.level);
                Academy.Common.Utility.SetTextAndColor(friend_ui_.degree, in_friend.degree, Color.white);

                var msg_name = "";
                // Picks the talk sprite from the friend's connection. Any value other than Rival
                // or Friend, including unknown ones, gets the same sprite as Lover.
                switch (in_friend.connection)
                {
                    case (int)Academy.GameData.BattleFriendData.Connection.Rival:
                        msg_name = "btl_hlp_00";
                        break;
                    case (int)Academy.GameData.BattleFriendData.Connection.Friend:
                        msg_name = "btl_hlp_01";
                        break;
                    case (int)Academy.GameData.BattleFriendData.Connection.Lover:
                        msg_name = "btl_hlp_02";
                        break;
                    default:
                        msg_name = "btl_hlp_02";
                        break;
                }
                friend_ui_.message.spriteName = msg_name;

                // Stops any earlier bustup coroutine first, so a second call never leaves two
                // loads running on this component.
                if (enumerator_icon_ != null)
                {
                    StopCoroutine(enumerator_icon_);
                    enumerator_icon_ = null;
                }
                bustup_.LoadingTex(-15f);
                enumerator_icon_ = bustup_.SetBustup(this, in_friend);
                StartCoroutine(enumerator_icon_);
            }

            void TextureApply(Academy.Common.SetBinderTexture tex)
            {
                tex.Apply();
                tex.ui_tex.alpha = 1f;
                tex.ui_tex.MakePixelPerfect();
            }

            /// <summary>
            /// 協力者の登場判定
            /// </summary>
            /// <returns><c>true</c>, if come support was ised, <c>false</c> otherwise.</returns>
            public bool IsComeSupport()
            {
                // Support may appear only while status_ is Await, support and friend data both
                // exist, and is_support is set. On any failure, is_support is cleared, so this
                // check keeps returning false afterwards.
                if (status_ != ReliefStatus.Await 
                    || AppGameData.temporary.arcana_battle_container.battle_support == null
                    || AppGameData.temporary.arcana_battle_container.friend_data == null
                    || !AppGameData.temporary.arcana_battle_container.battle_environment.is_support)
                {
                    AppGameData.temporary.arcana_battle_container.battle_environment.is_support = false;
                    return false;
                }

                // 巻き戻しスキル保持している場合はサポート禁止
                bool rewind = false;
                // Checks the first entry of battle_stack with -1. A rewind skill blocks support,
                // but unlike the other checks this one leaves is_support unchanged.
                if (battle_.isRewindSkill(AppGameData.temporary.arcana_battle_container.battle_stack[0], -1))
                {
                    rewind = true;
                }
                if (rewind)
                {
                    return false;
                }

                // 強制ボスの最終ラウンドサポート禁止
                if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
                {
                    // For battle_type 2, support is refused on the round that equals the enemy's
                    // major_max_turn; for example, round 5 of a 5-turn limit returns false and
                    // clears is_support.
                    int round = AppGameData.temporary.arcana_battle_container.battle_environment.battle_round;
                    if (round == AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn)
                    {
                        AppGameData.temporary.arcana_battle_container.battle_environment.is_support = false;
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// 協力者を使用してよいか
            /// </summary>
            /// <returns><c>true</c> if this instance can call support; otherwise, <c>false</c>.</returns>
            public bool CallSupport()
            {
                // Call runs only when IsComeSupport passes, so status_ and support_status change
                // only in that case.
                return (IsComeSupport())? Call() : false;
            }

            private bool Call()
            {
                // Puts the support panel away, marks the state Called and stores it, so a resumed
                // battle will not offer support again.
                relief_.support_obj.transform.localPosition = new Vector3(0, 5680, 0);
                status_ = ReliefStatus.Called;

                AppGameData.temporary.arcana_battle_container.battle_environment.support_status = (int)status_;
                return true;
            }

            /// <summary>
            /// エフェクトの開始
            /// </summary>
            public void PlayEffect()
            {
                // Plays the cut-in sound and shows the cut-in object. Update then waits for that
                // object to become inactive.
                AtomAudioPlayer.Play ("BATTLE_SUPPORT_CUTIN");
                relief_.support_effect.SetActive (true);
                is_update_ = true;
            }

            /// <summary>
            /// 協力者アルカナの選択終了
            /// </summary>
            public void ArcanaSelectEnd()
            {
                relief_.support_obj.transform.localPosition = new Vector3(0, 5680, 0);
                relief_.support_select_obj.SetActive(false);
            }

            public void SetSupportArcanaData()
            {
                // Rebinds the OK and cancel buttons to ReliefSelect and resets the party's arcana
                // sort order to 0 before the support arcana is shown.
                relief_.relief_arcana.gameObject.SetActive(true);
                relief_.support_select_ok.SetDelegate(ReliefSelect);
                relief_.support_select_cancel.SetDelegate(ReliefSelect);
                battle_.player_party.SetArcanaSortOder(0);

                BattleArcanaData data = AppGameData.temporary.arcana_battle_container.battle_support;
                if (data != null)
                {
                    // The arcana UI is filled only when support data exists; otherwise it is shown
                    // with whatever it already held.
                    relief_.relief_arcana.SetParameter(data, true);
                    relief_.relief_arcana.SetFriendArcana(data);
                    relief_.relief_arcana.ChangeDisplay(-1);

                    // ベースの再生止める
                    relief_.relief_arcana.enabled = false;
                }
            }

            /// <summary>
            /// 選択画面からの戻り
            /// </summary>
            void ReliefSelectBack(int flag)
            {
                // Returning from arcana selection puts the panel back in front (sorting order 10,
                // y 213) and hides the selection object.
                support_ui_panel_.sortingOrder = 10;
                battle_.player_party.SetArcanaSortOder(0);
                relief_.support_obj.transform.localPosition = new Vector3 (0, 213, 0);
                relief_.support_select_obj.SetActive(false);

                // Noce is not Await, so IsComeSupport refuses support until restart or
                // reset_called_support sets Await again.
                status_ = ReliefStatus.Noce;
                AppGameData.temporary.arcana_battle_container.battle_environment.support_status = (int)status_;

                push_support_back();
            }

            /// <summary>
            /// 使うか使わないかの選択時
            /// </summary>
            void ReliefSelect(int flag)
            {
                // The selection object is hidden on both branches; only the OK branch turns it on
                // again.
                relief_.support_select_obj.SetActive(false);
                if (flag == 1)
                {
                    relief_.support_obj.transform.localPosition = new Vector3 (0, 5680, 0);

                    relief_.support_select_obj.SetActive(true);
                    // The state is stored before push_support_select runs, so the owner already
                    // sees Called during the callback.
                    status_ = ReliefStatus.Called;
                    AppGameData.temporary.arcana_battle_container.battle_environment.support_status = (int)status_;

                    push_support_select();
                }
                else
                {
                    // Cancel (-1) is stored as well, so a resumed battle also keeps support
                    // declined.
                    status_ = ReliefStatus.Cancel;
                    AppGameData.temporary.arcana_battle_container.battle_environment.support_status = (int)status_;

                    push_support_cansel();
                }
            }

            /// <summary>
            /// 協力者使用判定
            /// </summary>
            void ReliefSelection()
            {
                // A fresh battle (resume_state below 2) starts at Await and writes it to the
                // container; a resumed one takes the stored value.
                if (AppGameData.temporary.arcana_battle_container.resume_state >= 2) {
                    status_ = (ReliefStatus)AppGameData.temporary.arcana_battle_container.battle_environment.support_status;
                } else {
                    status_ = ReliefStatus.Await;
                    AppGameData.temporary.arcana_battle_container.battle_environment.support_status = (int)status_;
                }
            }

            /// <summary>
            /// 協力者アルカナ選択準備
            /// </summary>
            void ReliefArcanaSelect()
            {
                // The selection panel sits at y 200 on a normal board and at y 0 when the board is
                // reversed; x and z are kept.
                if (!AppGameData.temporary.arcana_battle_container.battle_environment.reverse)
                {
                    // 通常
                    var position = relief_.support_select_obj.transform.localPosition;
                    position.y = 200f;
                    relief_.support_select_obj.transform.localPosition = position;
                }
                else
                {
                    // リバース
                    var position = relief_.support_select_obj.transform.localPosition;
                    position.y = 0f;
                    relief_.support_select_obj.transform.localPosition = position;
                }

                // The arcana selection's cancel button leads to ReliefSelectBack, which sets Noce
                // and calls push_support_back.
                relief_.arcana_select_cancel.SetDelegate(ReliefSelectBack);
            }

            /// <summary>
            /// 協力者到着カットインのアルカナ生成
            /// </summary>
            private void PlayAppearArcanaEffect()
            {
                // The effect is drawn one render queue below the support panel's starting queue,
                // at the panel's sorting order, so it is ordered directly against that panel.
                Academy.Common.EffectDepthSet effectDepth = arcana_effect_.GetComponent<Academy.Common.EffectDepthSet>();
                effectDepth.ReSetQueue(support_ui_panel_.startingRenderQueue - 1);
                effectDepth.ReSetSortingOrder(support_ui_panel_.sortingOrder);

                // If the body/g_chara child is missing, no texture is copied, but the effect is
                // still shown.
                var g_chara = arcana_effect_.transform.FindChild("body/g_chara");
                if (null != g_chara)
                {
                    g_chara.localEulerAngles = new Vector3(0f, 180f, 0f);
                    // Inactive children are included. Each renderer's .material gives it its own
                    // material instance, which then gets the support arcana texture.
                    MeshRenderer[] meshList = g_chara.GetComponentsInChildren<MeshRenderer>(true);
                    Texture texture = relief_.support_arcana_obj_.GetComponent<UITexture>().mainTexture;
                    if (meshList != null)
                    {
                        for (int i = 0; i < meshList.Length; i++)
                        {
                            meshList[i].material.mainTexture = texture;
                        }
                    }
                }

                arcana_effect_.SetActive(true);
            }

            /// <summary>
            /// レイヤー変更
            /// </summary>
            /// <param name="trans"></param>
            /// <param name="layer"></param>
            private void ChangeLayer(Transform trans, int layer)
            {
                // Recurses through all descendants; the transform passed in keeps its own layer.
                foreach (Transform child in trans)
                {
                    child.gameObject.layer = layer;
                    ChangeLayer(child, layer);
                }
            }

            private void Update()
            {
                // Nothing runs until PlayEffect has set is_update_.
                if(!is_update_){ return; }

                // Fires once when the cut-in object turns off after having been seen on. Both
                // flags are cleared so the panel move and the effect start happen only once per
                // PlayEffect.
                if (play_effect_ && !relief_.support_effect.activeSelf)
                {
                    play_effect_ = false;
                    is_update_ = false;
                    relief_.support_obj.transform.localPosition = new Vector3(0, 213, 0);
                    PlayAppearArcanaEffect ();
                }
                else if(relief_.support_effect.activeSelf)
                {
                    // This branch runs on the frames while the cut-in is active and arms the
                    // transition check above.
                    play_effect_ = true;
                }
            }

            protected override void OnDestroy ()
            {
                // Stops both coroutines and clears the button delegates before the references are
                // dropped; DelegateClear must come before relief_ is set to null.
                base.OnDestroy ();

                if (enumerator_icon_ != null)
                {
                    StopCoroutine (enumerator_icon_);
                    enumerator_icon_ = null;
                }
                if (enumerator_acce_ != null)
                {
                    StopCoroutine (enumerator_acce_);
                    enumerator_acce_ = null;
                }

                relief_.DelegateClear ();
                relief_ = null;

                support_ui_panel_ = null;

                friend_ui_ = null;
            }
        }
    }
}
