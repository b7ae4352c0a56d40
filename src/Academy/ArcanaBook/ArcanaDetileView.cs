/*
 * Displays one arcana suit as a horizontally scrolling set of card pages, with a status panel,
 * paging arrows, a card zoom and a display-lock toggle. Initialize (called from the arcana book)
 * and ArcanaDetileViewActve (a standalone entry with caller-set depths and a back delegate) follow
 * the same sequence: grow the ArcanaDetileOne pool, build all_disp_arcanas in ArcanaPageNumSet,
 * set status via ArcanaDataSet, then start Load. The index-aligned lists all_disp_arcanas,
 * arcana_detile_list_ and arcana_texture_list_ are shared state. Every NextLayer on the button
 * controller is paired with a later BackLayer, so input is blocked while requests, prints and
 * animations run. Update re-evaluates the end arrows every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Academy.Arcana;
using Academy.UI;

namespace Academy.ArcanaBook
{
    public class ArcanaDetileView : MonoBehaviour
    {
        /// <summary>
        /// Serialized group of the panels whose depth and sortingOrder ArcanaDetileViewActve
        /// rewrites, so that the whole view can sit above any caller-chosen panel depth.
        /// </summary>
        [Serializable]
        class DepthPanel
        {
            public UIPanel detile_;
            public UIPanel arcana_header_;
            public UIPanel arcana_name_;
            public UIPanel detile_scroll_;
            public UIPanel text_back_;
            public UIPanel scroll_base_;
        }

        /// <summary>
        /// Serialized pair of jump-to-end arrows; EndArrowButtonSet shows or hides them to match
        /// the centred page.
        /// </summary>
        [Serializable]
        class EndArrowObj
        {
            public GameObject right_arrow_obj_;
            public ButtonTemplate right_arrow_button_;
            public GameObject left_arrow_obj_;
            public ButtonTemplate left_arrow_button_;
        }

        /// <summary>
        /// Serialized objects for the full-screen zoom; the zoom panel is placed 10 depth levels
        /// above the base depth so it covers the cards and the black fade.
        /// </summary>
        [Serializable]
        class ZoomObj
        {
            public UIPanel zoom_panel_;
            public UITexture zoom_texture_;
            public GameObject zoom_base_obj_;
            public ButtonTemplate zoom_close_button_;
            public UIScrollView zoom_scroll_view_;
        }

        /// <summary>
        /// Created lazily by CreateArcanaBackGround, and rebuilt for the centred arcana id on every
        /// OnCenter call.
        /// </summary>
        public Academy.Common.ArcanaBackGround arcana_back_ground { get ; private set; } // 背景表示用オブジェクト

        [SerializeField]
        ArcanaStatusHed arcana_status_hed_; // アルカナの情報(顕現時の表示と同じスタイル)
        [SerializeField]
        ArcanaDetileStatus arcana_status_detile_; // アルカナの情報
        [SerializeField]
        EndArrowObj end_arrow_obj_ = new EndArrowObj(); // 終端矢印
        [SerializeField]
        ZoomObj zoom_obj_ = new ZoomObj(); // カードズーム関係

        [SerializeField]
        Transform scroll_base_trans_; // scrollView内の表示物の親
        [SerializeField]
        Transform non_view_arcana_trans_; // 非表示物の親
        [SerializeField]
        ButtonTemplate back_button_; // 戻るボタン
        [SerializeField]
        Academy.Common.MoveCurveAnimation back_button_curve_; // 戻るボタン用のアニメーション
        [SerializeField]
        UICenterOnChild center_child_; // カード中央計算
        [SerializeField]
        UIGrid grid_; // カード配置間隔
        [SerializeField]
        UIScrollView scroll_view_;
        [SerializeField]
        Academy.Common.PageNumList page_num_list_; // ページの数表示オブジェクト
        [SerializeField]
        GameObject description_back_obj_; // 説明文背景
        [SerializeField]
        GameObject arcana_status_obj_; // アルカナステータス(左側にある丸いアレ)
        [SerializeField]
        BackRotation back_rotation_; // 背景用の光
        [SerializeField]
        DepthPanel depth_panel_; // アルカナ表示表示物の深度管理
        [SerializeField]
        ButtonTemplate lock_button_; // 存在顕現ボタン
        [SerializeField]
        UISprite lock_button_sprite_; // 存在顕現ボタンのSprite
        [SerializeField]
        AndroidBackKey android_back_key_; // アンドロイドバックキー
        [SerializeField]
        Academy.Common.ArcanaBackGround prefab_arcana_back_ground_;
        [SerializeField]
        ArcanaDetileOne detail_one_prefab_; // 表示物
        [SerializeField]
        HighQualityArcanaDownloader downloader_;
        /// <summary>
        /// Passed to the black fade in ArcanaZoomView; ArcanaDetileViewActve overwrites it, while
        /// Initialize leaves the serialized value in place.
        /// </summary>
        [SerializeField]
        int back_panel_sortorder_; // 引数で来る背景用のパネルのソート順

        [SerializeField]
        GameObject arcana_book_name_obj_;

        [SerializeField]
        Academy.UI.DecisionButton equip_button_;
        [SerializeField]
        MinorArcanaEquipList equip_garment_;

        ArcanaData arcana_data_; // アルカナ情表示用のデータ

        ArcanaBook arcana_book_; // 元であるアルカナブックのクラス

        /// <summary>
        /// One texture per entry of all_disp_arcanas, in the same order; entries whose load fails
        /// or has no sprite name remain blank 0x0 textures, so the indexes still match.
        /// </summary>
        List<Texture2D> arcana_texture_list_ = new List<Texture2D>();
        /// <summary>
        /// Page order: owned entries of the suit sorted by ascending rank, followed by the ids from
        /// arcana_data_.allDispArcana; page index i uses arcana_detile_list_[i].
        /// </summary>
        List<BattleArcanaData> all_disp_arcanas = new List<BattleArcanaData>();

        /// <summary>
        /// Initially the id of the last entry of all_disp_arcanas; after that, OnCenter sets it to
        /// the centred page, and it drives the lock sprite, degree, rank and end arrows.
        /// </summary>
        int view_arcana_id_; // 現在表示してるアルカナのID
        /// <summary>
        /// Initialize takes this from its caller; ArcanaDetileViewActve derives it from the suit
        /// number.
        /// </summary>
        ListSelect.SelectArcanaType arcana_type_; // 小アルカナ表示かを判断するもの
        int detile_depth_; // 詳細画面に来る前のdepth
        int sort_order_; // 引数で来るソート順
        int arcana_min_rank_; // 所持しているアルカナの最小ランク
        /// <summary>
        /// Only assigned in ArcanaDetileViewActve; BackButtonSaveDelegate calls it without checking
        /// for null.
        /// </summary>
        ButtonTemplate.DelegateFlag back_button_delegate_;

        bool in_arcana_book_; // アルカナブック内から表示されてるか
        // アルカナブック内じゃない場合(アルカナ情報からきた場合)は警告とかの印刷はしない。

        bool can_update_end_arrow_button; // 終端矢印の表示を更新してよいか
        /// <summary>
        /// Index of the centred card; OnCenter sets it, and the left/right arrow handlers step from
        /// it.
        /// </summary>
        int page_number_; // 現在のページ
        /// <summary>
        /// Called on back; Initialize clears it, so only the ArcanaDetileViewActve entry runs a
        /// callback.
        /// </summary>
        Action end_; // 戻る時に呼ぶ処理
        /// <summary>
        /// Held so that a new zoom or a zoom close can stop a high-quality download that is still
        /// running.
        /// </summary>
        IEnumerator high_quality_enumerator_; // 高画質画像のダウンロード処理
        /// <summary>
        /// Set false by BackButtonDelegate so that centring callbacks fired during the exit
        /// animation do not change the page or background.
        /// </summary>
        bool enable_on_center_; // 中央寄せ時の処理を行うか

        /// <summary>
        /// Pool of card views that only grows; entries past all_disp_arcanas.Count are parked
        /// inactive under non_view_arcana_trans_.
        /// </summary>
        List<ArcanaDetileOne> arcana_detile_list_ = new List<ArcanaDetileOne>(); // 実際に表示する一人一人用クラス

        /// <summary>
        /// Entry from the arcana book; suit indexes arcana_manager.arcana_data and also selects the
        /// card list. The NextLayer here is released in BackButtonDelegate.
        /// </summary>
        public void Initialize(int suit, ListSelect.SelectArcanaType arcana_type, ArcanaBook arcana_book, bool is_show_garment = false)
        {            
            GameSystem.button_controller.NextLayer();
            CreateArcanaBackGround();
            // Refreshes the header's garment count before anything else, so the header is correct
            // while the rest of the setup runs.
            arcana_status_hed_.UpdateArcanaGarmentNum(suit);

            arcana_type_ = arcana_type;
            arcana_book_ = arcana_book;

            detile_depth_ = depth_panel_.detile_.depth;
            lock_button_.gameObject.SetActive(true);
            lock_button_.SetDelegate(DispLockButton);
            in_arcana_book_ = true;
            // Held false until ClearNewEvolveApi finishes, so Update does not show end arrows
            // while the new/evolve request or the print is still pending.
            can_update_end_arrow_button = false;

            arcana_data_ = GameSystem.arcana_manager.arcana_data[suit];
            arcana_min_rank_ = GameSystem.arcana_manager.GetMinRank(arcana_data_.id);

            var temp_arcana_list = GameSystem.arcana_manager.GetDictionaryArcanaList(arcana_data_.suit);
            // Sized from the dictionary list for the suit, which must be at least as long as
            // all_disp_arcanas, because later loops index the pool by page.
            CreateDetailOne(temp_arcana_list.Count);
            
            ArcanaDetileActive(true);
            zoom_obj_.zoom_base_obj_.SetActive(false);

            // Must run before ArcanaDataSet, because ArcanaDataSet reads all_disp_arcanas.Last().
            ArcanaPageNumSet();
            ArcanaDataSet();
            enable_on_center_ = true;

            back_rotation_.RotationStart();

            StartCoroutine(Load());

            RegisterZoomButton(ArcanaZoomButton);

            zoom_obj_.zoom_close_button_.SetDelegate(ArcanaZoomClose);

            back_button_.SetDelegate(BackButtonDelegate);
            // Places the back button off to the left before curve 0 slides it in; the header's own
            // back button animates out at the same time.
            back_button_curve_.transform.localPosition = new Vector3(-390f, 1f, 0f);
            back_button_curve_.StartAnimation(0);
            // BackButtonAnimationEnd connects the Android back key to the back button only once
            // the header animation is done.
            GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);

            // Lights the lock icon when the suit's display lock equals the page just chosen; every
            // other case turns it off.
            if (arcana_data_.dispArcanaId == view_arcana_id_)
            {
                lock_button_sprite_.spriteName = "arcana_on";
            }
            else if ((arcana_data_.dispArcanaId == 0) || (arcana_data_.dispArcanaId != view_arcana_id_))
            {
                lock_button_sprite_.spriteName = "arcana_off";
            }

            ResizeUIPanel();

            // Equipment is offered only for Minor; return_flag hands the suit to OnEquipGarment as
            // its int argument.
            equip_button_.gameObject.SetActive(arcana_type == ListSelect.SelectArcanaType.Minor);
            equip_button_.SetDelegate(OnEquipGarment);
            equip_button_.return_flag = arcana_data_.suit;

            // First clears the new/evolve flags and runs the daily print; after that, zoom buttons
            // are reset and end arrows may update.
            StartCoroutine(ClearNewEvolveApi(() =>
            {
                ZoomButtonReset();
                can_update_end_arrow_button = true;
            }));

            end_ = null;
        }

        /// <summary>
        /// Entry used from outside the book: the caller supplies the back delegate, base panel
        /// depth and sort order, and no lock button or print is used. A suit of 56 or above counts
        /// as SpMinor; anything lower counts as Minor.
        /// </summary>
        public void ArcanaDetileViewActve(ArcanaData arcana_data, ButtonTemplate.DelegateFlag back_delegate, int panel_depth, int sort_order = 0, Action end = null, int in_back_panel_sortorder = 0)
        {
            CreateArcanaBackGround();
            arcana_data_ = arcana_data;
            arcana_min_rank_ = GameSystem.arcana_manager.GetMinRank(arcana_data.id);
            
            int suit = arcana_data_.suit;
            if (suit >= 56)
            {
                arcana_type_ = ListSelect.SelectArcanaType.SpMinor;
            }
            else
            {
                arcana_type_ = ListSelect.SelectArcanaType.Minor;
            }

            arcana_status_hed_.UpdateArcanaGarmentNum(suit);

            var temp_arcana_list = GameSystem.arcana_manager.GetDictionaryArcanaList(suit);
            CreateDetailOne(temp_arcana_list.Count);
            
            back_panel_sortorder_ = in_back_panel_sortorder;
            // Panels are stacked relative to panel_depth; with 100, background 101, scroll 102,
            // header and name 103, text back 104, cards 105, fade 107 and zoom 110.
            detile_depth_ = panel_depth;
            depth_panel_.detile_.depth = panel_depth;
            depth_panel_.arcana_header_.depth = panel_depth + 3;
            depth_panel_.arcana_name_.depth = panel_depth + 3;
            depth_panel_.detile_scroll_.depth = panel_depth + 2;
            depth_panel_.text_back_.depth = panel_depth + 4;
            depth_panel_.scroll_base_.depth = panel_depth + 2;
            sort_order_ = sort_order;
            depth_panel_.detile_.sortingOrder = sort_order;
            depth_panel_.arcana_header_.sortingOrder = sort_order;
            depth_panel_.arcana_name_.sortingOrder = sort_order;
            depth_panel_.detile_scroll_.sortingOrder = sort_order;
            depth_panel_.text_back_.sortingOrder = sort_order;
            depth_panel_.scroll_base_.sortingOrder = sort_order;
            lock_button_.gameObject.SetActive(false);
            in_arcana_book_ = false;
            // No new/evolve request runs on this path, so the end arrows may update at once.
            can_update_end_arrow_button = true;

            arcana_back_ground.ui_panel.depth = panel_depth + 1;
            arcana_back_ground.ui_panel.sortingOrder = sort_order;

            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].SetPanelParam(panel_depth + 5, sort_order);
            }

            zoom_obj_.zoom_panel_.depth = panel_depth + 10;
            // The zoom is placed one sorting order above the rest so that it draws over the fade.
            zoom_obj_.zoom_panel_.sortingOrder = sort_order + 1;

            ArcanaDetileActive(true);
            zoom_obj_.zoom_base_obj_.SetActive(false);

            ArcanaPageNumSet();
            ArcanaDataSet();
            enable_on_center_ = true;

            back_rotation_.RotationStart();

            StartCoroutine(Load());

            RegisterZoomButton(ArcanaZoomButton);

            back_button_delegate_ = back_delegate;

            zoom_obj_.zoom_close_button_.SetDelegate(ArcanaZoomClose);

            back_button_.SetDelegate(BackButtonSaveDelegate);
            // The Android back key is connected straight away here, unlike in Initialize, which
            // waits for the header animation.
            android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
            back_button_curve_.transform.localPosition = new Vector3(-390f, 1f, 0f);
            back_button_curve_.StartAnimation(0);
            GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);

            ResizeUIPanel();

            equip_button_.gameObject.SetActive(arcana_type_ == ListSelect.SelectArcanaType.Minor);
            equip_button_.SetDelegate(OnEquipGarment);
            equip_button_.return_flag = arcana_data.suit;

            // Kept for BackButtonSaveDelegate, which calls it after the caller's back delegate.
            end_ = end;
        }

        /// <summary>
        /// Setting arcana_data_ to null makes later OnCenter callbacks return early.
        /// </summary>
        public void Exit()
        {
            downloader_.Release();

            arcana_data_ = null;
        }

        /// <summary>
        /// Each card gets its pool index, so ArcanaZoomButton receives the page index to zoom.
        /// </summary>
        void RegisterZoomButton(ButtonTemplate.DelegateFlag in_push)
        {
            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].RegisterZoomButton(i, in_push);
            }
        }

        public void ArcanaDetileActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Created once and kept under this transform; later calls reuse it. ArcanaDetileViewActve
        /// overrides the default depth of 4.
        /// </summary>
        public void CreateArcanaBackGround()
        {
            if (arcana_back_ground != null)
            {
                return;
            }
            arcana_back_ground = Instantiate<Academy.Common.ArcanaBackGround>(prefab_arcana_back_ground_); // アルカナスクロールで見てると回転する背景
            arcana_back_ground.transform.parent = transform;
            arcana_back_ground.transform.localScale = Vector3.one;
            arcana_back_ground.transform.localPosition = new Vector3(0f, 80f, 0f);
            arcana_back_ground.ui_panel.depth = 4;
        }

        public void RegisterOnCenter(UICenterOnChild.OnCenterCallback in_on_center)
        {
            center_child_.onCenter = in_on_center;
        }

        /// <summary>
        /// Back handler for the ArcanaDetileViewActve entry: restores the page arrows, disconnects
        /// the Android back key so it cannot fire twice, then runs the caller's delegate and end_.
        /// </summary>
        void BackButtonSaveDelegate(int flag)
        {
            // アニメーション中に再度画面右上の戻るボタンを押したときのエラー対策
            Vector3 pos = Academy.Common.AdjustPositionByAspectRatio.GetAdjustPosition(Academy.Common.AdjustPositionByAspectRatio.AdjustType.kAdjustTypeLocalDiff, new Vector3(-216f, -400f, 0f));
            // Puts the page-number arrows back at their aspect-adjusted base positions (±216,
            // -400), so that they do not keep a mid-animation position.
            page_num_list_.left_arrow.transform.localPosition = pos;
            pos = Academy.Common.AdjustPositionByAspectRatio.GetAdjustPosition(Academy.Common.AdjustPositionByAspectRatio.AdjustType.kAdjustTypeLocalDiff, new Vector3(216f, -400f, 0f));
            page_num_list_.right_arrow.transform.localPosition = pos;
            page_num_list_.SetAnimeBasePosition();

            android_back_key_.SetSendMessageObject(null, "OnClick");
            

            back_button_delegate_(0);

            if (end_ != null)
            {
                end_();
            }
        }

        void BackButtonAnimationEnd()
        {
            android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
        }

        /// <summary>
        /// Runs only when the suit's entry has isNew or isEvolve set; the request is posted with
        /// the arcana id. After it, or straight away if neither flag is set, the daily print is
        /// shown with input blocked, and in_end runs once the print reports is_end.
        /// </summary>
        IEnumerator ClearNewEvolveApi(System.Action in_end)
        {
            if (GameSystem.arcana_manager.arcana_data[arcana_data_.suit].isEvolve != 0
                || GameSystem.arcana_manager.arcana_data[arcana_data_.suit].isNew != 0)
            {
                API.ClearNewEvolveAPI api = new API.ClearNewEvolveAPI(this);

                API.ClearNewEvolveAPI.PostParam post_param = new API.ClearNewEvolveAPI.PostParam();
                post_param.arcanaId = arcana_data_.id;

                api.SetPostParam(post_param);

                GameSystem.button_controller.NextLayer();

                yield return StartCoroutine(api.RequestToPost());
                
                GameSystem.button_controller.BackLayer();

                int error_code = api.GetErrorCode();

                // Clears the local flags only once the server has accepted the request.
                if (error_code == 0)
                {
                    GameSystem.arcana_manager.ClearNewOrEvolve(arcana_data_.suit);
                }
                else if (error_code == -1)
                {
                    // A -1 code gets a popup whose button starts this coroutine again; for any
                    // other error, the popup's button leaves the view.
                    API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, ClearNewErrorCodeButton);
                    yield break;
                }
                else
                {
                    API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, ClearNewErrorButton);
                    yield break;
                }
            }

            GameSystem.button_controller.NextLayer();

            // Polled every frame; the layer pushed above stays until the print ends.
            GameSystem.daily_print.InScene(null, null, 1);
            while (!GameSystem.daily_print.is_end)
            {
                yield return null;
            }

            GameSystem.button_controller.BackLayer();

            if (in_end != null)
            {
                in_end();
            }
        }

        /// <summary>
        /// Retry after a -1 response; unlike the first run, this completion only resets the zoom
        /// buttons.
        /// </summary>
        void ClearNewErrorCodeButton(int flag)
        {
            StartCoroutine(ClearNewEvolveApi(() =>
            {
                ZoomButtonReset();
            }));
        }

        void ClearNewErrorButton(int flag)
        {
            BackButtonDelegate(0);
        }

        /// <summary>
        /// Back handler for the book entry: pops the layer from Initialize, then pushes a new one
        /// that blocks input during curve 1 until WaitBackButton pops it.
        /// </summary>
        void BackButtonDelegate(int flag) // 戻るボタン
        {
            enable_on_center_ = false;
            GameSystem.button_controller.BackLayer();
            android_back_key_.SetSendMessageObject(null, "OnClick");
            GameSystem.button_controller.NextLayer();
            back_button_curve_.StartAnimation(1, WaitBackButton);

            if (end_ != null)
            {
                end_();
            }
        }

        /// <summary>
        /// The int is the suit, taken from equip_button_.return_flag.
        /// </summary>
        void OnEquipGarment(int arcana_suit)
        {
            ShowArcanaEquipList(arcana_suit);
        }

        /// <summary>
        /// Hides the book name, page list and end arrows while the equipment list is open, and
        /// blocks end-arrow updates from Update; the close callback restores everything and pops
        /// the layer pushed here.
        /// </summary>
        void ShowArcanaEquipList(int arcana_suit)
        {
            GameSystem.button_controller.NextLayer();

            arcana_book_name_obj_.SetActive(false);
            page_num_list_.gameObject.SetActive(false);

            // The flag's prior value is kept, so closing the list restores it and does not force
            // it to true; if the new/evolve step has not finished yet, the arrows stay blocked.
            bool last_update_end_arrow = can_update_end_arrow_button;

            can_update_end_arrow_button = false;

            end_arrow_obj_.left_arrow_obj_.SetActive(false);
            end_arrow_obj_.right_arrow_obj_.SetActive(false);

            // 装備変更後の表示を更新しておく
            equip_garment_.SetRefreshCallback(()=> {
                arcana_status_hed_.UpdateArcanaGarmentNum(arcana_suit);
            });

            // Setup runs only after the effect asset bundle has loaded; the lambda passed to Setup
            // is the close handler.
            StartCoroutine(equip_garment_.LoadEffectAssetBundle(this, () =>
            {
                equip_garment_.Setup(arcana_suit, () =>
                {
                    // バグ防止のためにクローズ時にアニメを止め、文字を非表示にする
                    equip_garment_.Hide();
                    equip_garment_.HideContents();

                    // クローズ時の表示を更新しておく
                    arcana_status_hed_.UpdateArcanaGarmentNum(arcana_suit);

                    GameSystem.button_controller.BackLayer();

                    arcana_book_name_obj_.SetActive(true);
                    page_num_list_.gameObject.SetActive(true);

                    can_update_end_arrow_button = last_update_end_arrow;
                });
            }));
        }

        /// <summary>
        /// Completion of the back button's exit curve: returns control to the book's list,
        /// re-enables header and launcher, and resets the card list that matches arcana_type_;
        /// other types skip the reset.
        /// </summary>
        void WaitBackButton()
        {
            arcana_book_.arcana_back_ground.TextureBackGroundActive(false);
            GameSystem.scene_manager.ActiveLoadingIcon(false);

            // アニメーション中に再度画面右上の戻るボタンを押したときのエラー対策
            Vector3 pos = Academy.Common.AdjustPositionByAspectRatio.GetAdjustPosition(Academy.Common.AdjustPositionByAspectRatio.AdjustType.kAdjustTypeLocalDiff, new Vector3(-216f, -400f, 0f));
            page_num_list_.left_arrow.transform.localPosition = pos;
            pos = Academy.Common.AdjustPositionByAspectRatio.GetAdjustPosition(Academy.Common.AdjustPositionByAspectRatio.AdjustType.kAdjustTypeLocalDiff, new Vector3(216f, -400f, 0f));
            page_num_list_.right_arrow.transform.localPosition = pos;
            page_num_list_.SetAnimeBasePosition();

            // Pops the layer pushed in BackButtonDelegate.
            GameSystem.button_controller.BackLayer();

            GameSystem.header.HeaderActiveNonDisable(true);
            GameSystem.launcher.LauncherActiveNonDisable(true);
            arcana_book_.ArcanaListActive(true);
            arcana_book_.arcana_detile_view.ArcanaDetileActive(false);
            GameSystem.header.BackButtonAnimation(true);

            switch (arcana_type_)
            {
                case ListSelect.SelectArcanaType.Minor:
                    arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.Minor);
                    arcana_book_.arcana_card_list.minor_arcana_list.ArcanaCardReset();
                    break;
                case ListSelect.SelectArcanaType.SpMinor:
                    arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.SpMinor);
                    arcana_book_.arcana_card_list.Reset(ListSelect.SelectArcanaType.SpMinor);
                    break;
            }
        }

        /// <summary>
        /// Total pages is the number of displayed entries, including the appended allDispArcana
        /// ids.
        /// </summary>
        int GetTotalPageNum()
        {
            return all_disp_arcanas.Count();
        }

        void ArcanaPageNumSet() // アルカナの合計枚数と、矢印表示
        {
            List<BattleArcanaData> temp_arcana_list = null;
            // Keeps owned entries of this suit with appearance_id 0 and rank no higher than the
            // current arcana's; for example, at rank 3 with owned ranks 1, 2, 3 and 4, only 1, 2
            // and 3 remain.
            temp_arcana_list = AppGameData.temporary.arcana_data.Where(p => p != null
                             && p.suit == arcana_data_.suit
                             && p.appearance_id == 0
                             && !(arcana_data_.rank < p.rank)).ToList();
            all_disp_arcanas.Clear();
            all_disp_arcanas.AddRange(temp_arcana_list);

            // Sorts by ascending rank; the comparer never returns 0, so entries of equal rank keep
            // no defined order.
            all_disp_arcanas.Sort((a, b) => a.rank >= b.rank ? 1 : -1);

            // Extra display ids are added after the ranked entries, so they become the last pages.
            foreach (int temp_id in arcana_data_.allDispArcana)
            {
                BattleArcanaData temp_data = GameSystem.arcana_manager.GetBattleArcanaData(temp_id);
                all_disp_arcanas.Add(temp_data);
            }

            int total_page = GetTotalPageNum();
            Vector3 pos = Academy.Common.AdjustPositionByAspectRatio.GetAdjustPosition(Academy.Common.AdjustPositionByAspectRatio.AdjustType.kAdjustTypeLocalDiff, new Vector3(-216f, -400f, 0f));
            page_num_list_.left_arrow.transform.localPosition = pos;
            pos = Academy.Common.AdjustPositionByAspectRatio.GetAdjustPosition(Academy.Common.AdjustPositionByAspectRatio.AdjustType.kAdjustTypeLocalDiff, new Vector3(216f, -400f, 0f));
            page_num_list_.right_arrow.transform.localPosition = pos;
            page_num_list_.SetAnimeBasePosition();
            page_num_list_.Initialize(total_page);

            // When the current rank is not above the lowest owned rank, every arrow is hidden, the
            // indicator shows page 0, and the method returns before the arrow delegates are bound.
            if (arcana_data_.rank <= arcana_min_rank_)
            {
                page_num_list_.SetArrowViewActive(false);
                end_arrow_obj_.left_arrow_obj_.SetActive(false);
                end_arrow_obj_.right_arrow_obj_.SetActive(false);
                page_num_list_.SetPageNum(0,false);
                return;
            }

            page_num_list_.SetArrowViewActive(true);

            page_num_list_.SetArrowDelegate(LeftArrowButton, RightArrowButton);

            // The view opens on the last page, to match view_arcana_id_ in ArcanaDataSet; for the
            // same reason only the left end arrow is shown at first.
            page_num_list_.SetPageNum(total_page - 1, false);

            end_arrow_obj_.left_arrow_obj_.SetActive(true);
            end_arrow_obj_.right_arrow_obj_.SetActive(false);
            end_arrow_obj_.left_arrow_button_.SetDelegate(EndLeftArrowButton);
            end_arrow_obj_.right_arrow_button_.SetDelegate(EndRightArrowButton);
        }

        /// <summary>
        /// Requires all_disp_arcanas to be non-empty, because Last() throws on an empty list.
        /// </summary>
        void ArcanaDataSet()
        {
            arcana_status_hed_.Initialize(arcana_data_, true);
            arcana_status_detile_.SetArcanaStatusData(arcana_data_);
            view_arcana_id_ = all_disp_arcanas.Last().id;
            RedisplayArcanaView();
            ArcanaViewSet();
        }

        /// <summary>
        /// Uses only the first all_disp_arcanas.Count pool entries; parked entries get no
        /// description.
        /// </summary>
        void ArcanaDescriptionSet()
        {
            for (int j = 0; j < all_disp_arcanas.Count; ++j)
            {
                arcana_detile_list_[j].SetPanelParam(detile_depth_ + 5, sort_order_);
                arcana_detile_list_[j].ArcanaDescriptionSet(all_disp_arcanas[j].description);
            }
        }

        /// <summary>
        /// Descriptions and textures go onto the cards only after every file has been attempted, so
        /// a card has no texture until Load completes; ArcanaZoomButton checks for that.
        /// </summary>
        IEnumerator Load()
        {
            arcana_texture_list_.Clear();

            yield return StartCoroutine(LoadTextureList());

            ArcanaDescriptionSet();

            ArcanaTextureSet();
        }

        /// <summary>
        /// One texture is added to arcana_texture_list_ per sprite name before any skip, so a
        /// missing or failed file leaves a blank texture at that index rather than moving later
        /// pages.
        /// </summary>
        IEnumerator LoadTextureList()
        {
            List<string> sprite_name_list = ArcanaSpriteNameList();

            for (int i = 0; i < sprite_name_list.Count; ++i)
            {
                // Re-centred on the last displayed card on each pass, which keeps the view on the
                // opening page while files load.
                center_child_.CenterOn(arcana_detile_list_[all_disp_arcanas.Count - 1].GetTransform());

                Texture2D arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                arcana_texture_list_.Add(arcana_tex_);
                if (string.IsNullOrEmpty(sprite_name_list[i]))
                {
                    continue;
                }

                yield return StartCoroutine(GameSystem.binder.LoadFile(this, sprite_name_list[i]));
                if (!GameSystem.binder.load_files.ContainsKey(sprite_name_list[i]))
                {
                    Debug.LogError(string.Format("Failed to load file({0})", sprite_name_list[i]));
                    continue;
                }

                // LoadImage replaces the 0x0 placeholder with the decoded file bytes, resizing it;
                // Apply(true, true) uploads the texture and drops its CPU-side copy.
                arcana_texture_list_[i].LoadImage(GameSystem.binder.load_files[sprite_name_list[i]]);
                arcana_texture_list_[i].name = sprite_name_list[i];
                arcana_texture_list_[i].Apply(true, true);
            }
        }

        /// <summary>
        /// Destroys every loaded texture and empties the list, so a later Load begins from an
        /// empty, index-aligned list.
        /// </summary>
        void DestroyTextures()
        {
            for (int i = 0; i < arcana_texture_list_.Count; ++i)
            {
                Destroy(arcana_texture_list_[i]);
                arcana_texture_list_[i] = null;
            }
            arcana_texture_list_.Clear();
        }

        /// <summary>
        /// Called from OnDisable. Textures are freed here through DestroyTextures.
        /// </summary>
        void OnDesableReset()
        {
            // Runs first, before this method's own textures are destroyed.
            Resources.UnloadUnusedAssets(); // tempに登録されてるものを削除
            scroll_view_.ResetPosition();
            page_num_list_.ResetPageCount();

            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].OnDesableReset();
            }

            // The zoom texture is detached before DestroyTextures, so the zoom does not point at a
            // texture that is about to be destroyed.
            zoom_obj_.zoom_texture_.mainTexture = null;

            DestroyTextures();
        }

        void OnDisable()
        {
            OnDesableReset();
        }

        /// <summary>
        /// Binds OnCenter once at start-up; the zoom download callbacks bind it again.
        /// </summary>
        void Start()
        {
            RegisterOnCenter(OnCenter);

            downloader_.Initialize();
        }

        /// <summary>
        /// Fired by UICenterOnChild after centring; it finds the pool index of the centred object.
        /// If no card matches, page_number_ keeps its previous value.
        /// </summary>
        void OnCenter(GameObject go)
        {
            if (arcana_data_ == null)
            {
                return;
            }
            if (enable_on_center_ == false)
            {
                return;
            }

            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                if (arcana_detile_list_[i].IsCenter(go))
                {
                    page_number_ = i;
                    break;
                }
            }

            // Page indicator and status are updated only when the page has changed; the background
            // below is recreated on every call.
            if (view_arcana_id_ != all_disp_arcanas[page_number_].id)
            {
                view_arcana_id_ = all_disp_arcanas[page_number_].id;
                page_num_list_.SetPageNum(page_number_, false);
                RedisplayArcanaView();
            }

            arcana_back_ground.Create(view_arcana_id_, () => { }, GameSystem.instance);
        }

        void ZoomButtonReset()
        {
            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].ZoomButtonReset();
            }
        }

        /// <summary>
        /// Refreshes degree, rank and lock icon for view_arcana_id_; it is called after each page
        /// change.
        /// </summary>
        void RedisplayArcanaView()
        {
            ArcanaViewDegreeSet();

            ArcanaViewRankSet();

            if (arcana_data_.dispArcanaId == view_arcana_id_)
            {
                lock_button_sprite_.spriteName = "arcana_on";
            }
            else if ((arcana_data_.dispArcanaId == 0) || (arcana_data_.dispArcanaId != view_arcana_id_))
            {
                lock_button_sprite_.spriteName = "arcana_off";
            }
        }

        void ArcanaViewDegreeSet()
        {
            string degree = GameSystem.arcana_manager.GetDegree(view_arcana_id_);
            arcana_status_detile_.ArcanaDegreeSet(degree);
        }

        /// <summary>
        /// The rank and appearance id come from the arcana data looked up by view id, not from
        /// arcana_data_, so each page shows its own rank.
        /// </summary>
        void ArcanaViewRankSet()
        {
            ArcanaData disp_arcana_data = GameSystem.arcana_manager.GetArcanaData(view_arcana_id_);

            int disp_rank = disp_arcana_data.rank;

            int disp_appearance_id = disp_arcana_data.appearance_id;

            arcana_status_detile_.ArcanaRankSet(disp_rank, disp_appearance_id);
        }

        /// <summary>
        /// Returns one name per displayed entry, in page order; the textures and the high-quality
        /// download use the same index.
        /// </summary>
        List<string> ArcanaSpriteNameList()
        {
            List<string> sprite_name_list = new List<string>();
            foreach (var temp_data in all_disp_arcanas)
            {
                string str = GameSystem.arcana_manager.GetArcanaUpSpriteName(temp_data.id, true);

                sprite_name_list.Add(str);
            }
            return sprite_name_list;
        }

        void ArcanaTextureSet()
        {
            for (int i = 0; i < all_disp_arcanas.Count; ++i)
            {
                arcana_detile_list_[i].ArcanaTextureSet(arcana_type_, arcana_texture_list_[i]);
            }
        }

        /// <summary>
        /// Parks every pooled card first, then moves only the first all_disp_arcanas.Count cards
        /// into the scroll; other type values keep the grid's serialized cell width.
        /// </summary>
        void ArcanaViewSet()
        {
            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].SetParent(non_view_arcana_trans_);
                arcana_detile_list_[i].SetActive(false);
            }

            for (int i = 0; i < all_disp_arcanas.Count; ++i)
            {
                arcana_detile_list_[i].SetParent(scroll_base_trans_);
                arcana_detile_list_[i].SetActive(true);
            }

            if (arcana_type_ == ListSelect.SelectArcanaType.Minor)
            {
                grid_.cellWidth = 1600.0f;
            }
            else if (arcana_type_ == ListSelect.SelectArcanaType.SpMinor)
            {
                grid_.cellWidth = 1600.0f;
            }

            // Reposition must come after the reparenting, so the grid lays out only the active
            // cards.
            grid_.Reposition();
        }

        /// <summary>
        /// Steps one page from page_number_; on page 0 nothing happens.
        /// </summary>
        void LeftArrowButton(int flag)
        {
            int temp_page = page_number_ - 1;
            if (temp_page >= 0)
            {
                center_child_.CenterOn(arcana_detile_list_[temp_page].GetTransform());
            }
        }

        /// <summary>
        /// Checks against the pool size, not the displayed count.
        /// </summary>
        void RightArrowButton(int flag)
        {
            int temp_page = page_number_ + 1;
            if (temp_page < arcana_detile_list_.Count)
            {
                center_child_.CenterOn(arcana_detile_list_[temp_page].GetTransform());
            }
        }

        void Center(int in_page)
        {
            if (in_page < arcana_detile_list_.Count)
            {
                center_child_.CenterOn(arcana_detile_list_[in_page].GetTransform());
            }
        }

        /// <summary>
        /// Hides the left end arrow at once, without waiting for the next Update.
        /// </summary>
        void EndLeftArrowButton(int flag)
        {
            center_child_.CenterOn(arcana_detile_list_[0].GetTransform());
            end_arrow_obj_.left_arrow_obj_.SetActive(false);
        }

        void EndRightArrowButton(int flag)
        {
            center_child_.CenterOn(arcana_detile_list_[all_disp_arcanas.Count - 1].GetTransform());
        }

        /// <summary>
        /// Ignores taps while the scroll is being dragged, and taps on cards whose texture is still
        /// missing; otherwise it centres the card, then opens the zoom.
        /// </summary>
        void ArcanaZoomButton(int in_index)
        {
            if (scroll_view_.isDragging)
            {
                return;
            }
            if (arcana_detile_list_[in_index].GetTexture() == null)
            {
                return;
            }
            Center(in_index);
            StartCoroutine(PrintClearZoom(in_index));
        }
        
        /// <summary>
        /// The layer pushed here is popped by ArcanaZoomClose. The already-loaded texture is shown
        /// at once, and the high-quality image replaces it once the download finishes.
        /// </summary>
        IEnumerator PrintClearZoom(int in_index)
        {
            GameSystem.button_controller.NextLayer();

            // The print request is sent only from inside the book and only when no daily print is
            // running.
            if (in_arcana_book_ && GameSystem.daily_print.is_end)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(true);

                yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(31));
            }

            GameSystem.scene_manager.ActiveLoadingIcon(false);

            zoom_obj_.zoom_texture_.mainTexture = arcana_detile_list_[in_index].GetTexture();
            ArcanaZoomView();

            GameSystem.scene_manager.ActiveLoadingIcon(true);

            List<string> sprite_name_list = ArcanaSpriteNameList();

            // A download still running from an earlier zoom is stopped before the new one starts.
            if(high_quality_enumerator_ != null)
            {
                StopCoroutine(high_quality_enumerator_);
                high_quality_enumerator_ = null;
            }

            high_quality_enumerator_ = downloader_.Download(sprite_name_list[in_index],
                (p)=>
                {
                    GameSystem.scene_manager.ActiveLoadingIcon(false);

                    zoom_obj_.zoom_texture_.mainTexture = p;
                    zoom_obj_.zoom_texture_.alpha = 1.0f;
                    zoom_obj_.zoom_texture_.MakePixelPerfect();
                    // Repeat wrap is set on the downloaded texture once it is shown in the zoom.
                    zoom_obj_.zoom_texture_.mainTexture.wrapMode = TextureWrapMode.Repeat;

                    RegisterOnCenter(OnCenter);
                },
                ()=> {
                    GameSystem.scene_manager.ActiveLoadingIcon(false);

                    // On failure, a further layer and a black fade at depth 299 cover the view
                    // until the popup's button pops that layer.
                    GameSystem.button_controller.NextLayer();

                    GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 299);

                    ButtonTemplate.DelegateFlag temp_button_back = ((int in_code) =>
                    {
                        GameSystem.button_controller.BackLayer();

                        RegisterOnCenter(OnCenter);
                    });
                    API.ErrorCodeList.ErrorCodePopup(-1,550, null, temp_button_back);
                });

            StartCoroutine(high_quality_enumerator_);
        }

        /// <summary>
        /// Resets the zoom to its centre (drag amount 0.5, 0.5), hides the displayed cards,
        /// description back and status, and draws a 0.7 black fade at detile_depth_ + 7, between
        /// the cards (+5) and the zoom (+10).
        /// </summary>
        void ArcanaZoomView()
        {
            zoom_obj_.zoom_base_obj_.transform.localPosition = Vector3.zero;
            zoom_obj_.zoom_panel_.clipOffset = Vector2.zero;
            zoom_obj_.zoom_scroll_view_.SetDragAmount(0.5f, 0.5f, false);

            for (int i = 0; i < all_disp_arcanas.Count; ++i)
            {
                arcana_detile_list_[i].SetActive(false);
            }
            description_back_obj_.SetActive(false);
            arcana_status_obj_.SetActive(false); // アルカナステータスを非表示
            GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, detile_depth_ + 7, 0.7f, back_panel_sortorder_);

            zoom_obj_.zoom_base_obj_.SetActive(true);

            // While the zoom is open, the Android back key closes it.
            android_back_key_.SetSendMessageObject(zoom_obj_.zoom_close_button_.gameObject, "OnClick");
        }

        /// <summary>
        /// Stops any running download, pops the layer from PrintClearZoom, removes the fade and
        /// brings back the cards and status; the zoom offsets are reset here too, so the next open
        /// starts centred.
        /// </summary>
        void ArcanaZoomClose(int flag)
        {
            android_back_key_.SetSendMessageObject(null, "OnClick");

            GameSystem.scene_manager.ActiveLoadingIcon(false);

            if (high_quality_enumerator_ != null)
            {
                StopCoroutine(high_quality_enumerator_);
                high_quality_enumerator_ = null;
            }

            scroll_view_.enabled = true;

            GameSystem.button_controller.BackLayer();
            GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
            zoom_obj_.zoom_base_obj_.SetActive(false);

            for (int i = 0; i < all_disp_arcanas.Count; ++i)
            {
                arcana_detile_list_[i].SetActive(true);
            }
            description_back_obj_.SetActive(true);
            arcana_status_obj_.SetActive(true);

            zoom_obj_.zoom_base_obj_.transform.localPosition = Vector3.zero;
            zoom_obj_.zoom_panel_.clipOffset = Vector2.zero;
            zoom_obj_.zoom_scroll_view_.SetDragAmount(0.5f, 0.5f, false);

            // If a print can run, the Android back key comes back only after ZoomPrintCheck;
            // otherwise it is reconnected at once.
            if (in_arcana_book_ && GameSystem.daily_print.is_end)
            {
                StartCoroutine(ZoomPrintCheck());
            }
            else
            {
                BackButtonAnimationEnd();
            }
        }

        // 印刷終了を確認。
        IEnumerator ZoomPrintCheck()
        {
            // Input stays blocked until the daily print reports is_end; after that the back button
            // is connected again.
            GameSystem.button_controller.NextLayer();

            GameSystem.daily_print.InScene(null, null, 1);
            while (!GameSystem.daily_print.is_end)
            {
                yield return null;
            }

            GameSystem.button_controller.BackLayer();

            BackButtonAnimationEnd();
        }

        /// <summary>
        /// Called every frame from Update. It finds the page of view_arcana_id_ (0 if not found)
        /// and shows the end arrows: first page shows only right, last page only left, any other
        /// page both. With one page it returns and leaves the arrows as they were.
        /// </summary>
        void EndArrowButtonSet()
        {
            if (!can_update_end_arrow_button)
            {
                return;
            }
            if (all_disp_arcanas.Count == 1)
            {
                return;
            }
            int temp_page = 0;
            for (int i = 0; i < all_disp_arcanas.Count; ++i)
            {
                if (all_disp_arcanas[i].id == view_arcana_id_)
                {
                    temp_page = i;
                    break;
                }
            }

            GameObject left_arrow = end_arrow_obj_.left_arrow_obj_;
            GameObject right_arrow = end_arrow_obj_.right_arrow_obj_;

            if (temp_page == 0)
            {
                // The activeSelf checks stop SetActive from being called again each frame when the
                // arrow is already in the right state.
                if (left_arrow.activeSelf == true)
                {
                    left_arrow.SetActive(false);
                }
                if (right_arrow.activeSelf == false)
                {
                    right_arrow.SetActive(true);
                }

                // The right button's layer is reset whenever the first page is centred.
                end_arrow_obj_.right_arrow_button_.ResetLayer();
            }
            else if (all_disp_arcanas.Count() - 1 <= temp_page)
            {
                if (left_arrow.activeSelf == false)
                {
                    left_arrow.SetActive(true);
                }
                if (right_arrow.activeSelf == true)
                {
                    right_arrow.SetActive(false);
                }

                end_arrow_obj_.left_arrow_button_.ResetLayer();
            }
            else
            {
                if (left_arrow.activeSelf == false)
                {
                    left_arrow.SetActive(true);
                }
                if (right_arrow.activeSelf == false)
                {
                    right_arrow.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Toggle: if the centred page is already the display lock, 0 is sent to clear it;
        /// otherwise the centred page's id is sent.
        /// </summary>
        void DispLockButton(int flag)
        {
            if (arcana_data_.dispArcanaId == view_arcana_id_)
            {
                StartCoroutine(DispLockApi(0));
            }
            else if ((arcana_data_.dispArcanaId == 0) || (arcana_data_.dispArcanaId != view_arcana_id_))
            {
                StartCoroutine(DispLockApi(view_arcana_id_));
            }
        }

        /// <summary>
        /// The arcana id of the chosen page goes in dispRank; 0 clears the lock. Local state
        /// changes only after a 0 error code, and the book entry then runs the print for this
        /// action.
        /// </summary>
        IEnumerator DispLockApi(int lock_arcanaid)
        {
            API.DispLockAPI api = new API.DispLockAPI(this);

            API.DispLockAPI.PostParam post_param = new API.DispLockAPI.PostParam();
            post_param.arcanaId = arcana_data_.id;
            post_param.dispRank = lock_arcanaid;

            api.SetPostParam(post_param);

            GameSystem.button_controller.NextLayer();

            yield return StartCoroutine(api.RequestToPost());

            GameSystem.button_controller.BackLayer();

            int error_code = api.GetErrorCode();

            if (error_code == 0) // 成功
            {
                GameSystem.arcana_manager.UpdateDispLock(arcana_data_.suit, lock_arcanaid);
                // The local copy is updated as well as the manager, so later toggles and
                // RedisplayArcanaView compare against the new value.
                arcana_data_.dispArcanaId = lock_arcanaid;

                if (lock_arcanaid > 0)
                {
                    lock_button_sprite_.spriteName = "arcana_on";
                }
                else if (lock_arcanaid == 0)
                {
                    lock_button_sprite_.spriteName = "arcana_off";
                }

                arcana_status_hed_.ArcanaCardSet();
            }
            else if (error_code == -1) // キャンセルコード
            {
                // After -1 the popup's button runs DispLockButton again, which recomputes the
                // target from the page centred at that moment.
                API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, DispLockCodeError);
                yield break;
            }
            else
            {
                API.ErrorCodeList.ErrorCodePopup(error_code, 100);
                yield break;
            }

            if (in_arcana_book_)
            {
                GameSystem.button_controller.NextLayer();
                yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(30)); // 30は存在顕現のログ
                GameSystem.button_controller.BackLayer();
                // This layer is popped by the InScene callback when the print finishes, so input
                // stays blocked while it plays.
                GameSystem.button_controller.NextLayer();

                GameSystem.daily_print.InScene(
                    (int code) =>
                    {
                        GameSystem.button_controller.BackLayer();
                    }, null, 1);
            }
        }

        void DispLockCodeError(int flag)
        {
            DispLockButton(0);
        }

        /// <summary>
        /// Fixes the scroll clip at 720x1136 around the origin, with 10 units of soft edge on the
        /// horizontal sides only.
        /// </summary>
        void ResizeUIPanel()
        {
            UIPanel scroll_panel = scroll_view_.panel;

            Vector4 baseClip = new Vector4(0.0f, 0.0f, 720.0f, 1136.0f);
            scroll_panel.baseClipRegion = baseClip;

            UnityEngine.Vector2 softness = new UnityEngine.Vector2(10.0f, 0.0f);
            scroll_panel.clipSoftness = softness;
        }

        /// <summary>
        /// Grows the pool to count and never shrinks it; for example, with 3 pooled and count 5,
        /// two copies are made with suffixes 3 and 4. Afterwards every card is repositioned by its
        /// index.
        /// </summary>
        void CreateDetailOne(int count)
        {
            if (count <= arcana_detile_list_.Count)
            {
                return;
            }

            int temp_count = count - arcana_detile_list_.Count;
            for (int i = 0; i < temp_count; ++i)
            {
                ArcanaDetileOne temp_one_list = Instantiate<ArcanaDetileOne>(detail_one_prefab_);
                // New cards are made under the scroll base; ArcanaViewSet later moves the surplus
                // cards to the hidden parent.
                temp_one_list.transform.parent = scroll_base_trans_;
                temp_one_list.transform.localPosition = Vector3.zero;
                temp_one_list.transform.localScale = Vector3.one;
                temp_one_list.name = temp_one_list.name + arcana_detile_list_.Count;
                arcana_detile_list_.Add(temp_one_list);
            }

            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].SetPosition(i);
            }
        }

        void Update()
        {
            EndArrowButtonSet();
        }

        /// <summary>
        /// Stops the background rotation, frees the textures and each card's data, then clears the
        /// references; after this call the view can't be initialized again.
        /// </summary>
        public void DestroyData()
        {
            if(back_rotation_ != null)
            {
                back_rotation_.OnDestroy();
                back_rotation_ = null;
            }

            DestroyTextures();

            for (int i = 0; i < arcana_detile_list_.Count; ++i)
            {
                arcana_detile_list_[i].DestroyData();
            }

            all_disp_arcanas.Clear();
            arcana_data_ = null;
            arcana_status_hed_ = null;
            arcana_status_detile_ = null;
            scroll_base_trans_ = null;
            non_view_arcana_trans_ = null;
            back_button_ = null;
            center_child_ = null;
            grid_ = null;
            scroll_view_ = null;
            page_num_list_ = null;
            end_arrow_obj_ = null;
            zoom_obj_ = null;
            description_back_obj_ = null;
            arcana_status_obj_ = null;
            depth_panel_ = null;
            lock_button_ = null;
            lock_button_sprite_ = null;
            arcana_book_ = null;
            all_disp_arcanas = null;
        }
    }
}
