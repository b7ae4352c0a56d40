/*
 * Drives the class and personal ranking lists with incremental loading. Preparation creates the
 * filter pulldown, initializes the list, starts the listed texture loads and disables Update. A
 * caller picks the list kind with SetListType and fills it through CreateRankingList, which
 * re-enables Update. When list_root_ is pulled 50 units past the top or bottom, Update sets
 * is_ranking_data_load_ and starts a coroutine that requests up to 10 ranks above the first row or
 * 30 below the last. Replies are converted by ConversionRankingData and prepended or appended,
 * which clears the flag so the next fetch can start.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Academy.ClassRoom
{
    [UnityEngine.AddComponentMenu("ClassRoom/ClassRoomRanking")]
    public class ClassRoomRanking : ClassRoomObjectBase
    {
        [Serializable]
        class CreateObj
        {
            public UnityEngine.Transform rank_pbj;
        }

        //  リストのTOPになっているか判定するスクロール量の許容値
        private const float UPDATE_LIST_SCROLL_POS = 50.0f;
        //  リストの下部に達したとき、次に受信するデータの数
        private const int UPDATE_LOWER_ITEM_MAX = 30;
        //  リストの上でTOPの表示を検出したとき、次に受信するデータの数
        private const int UPDATE_TOP_ITEM_MAX = 10;
        //  ソート表示の数
        private const int SORT_ITEM_MAX = 4;

        //  自分の順位に戻るボタン
        [UnityEngine.SerializeField]
        private Academy.UI.ButtonTemplate one_button_;
        [UnityEngine.SerializeField]
        private Academy.UI.ButtonTemplate my_button_;
        //  最上位のラベル
        [UnityEngine.SerializeField]
        private UILabel top_label_;

        //  上スクロールのアロー表示
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject arrow_up_;
        //  下スクロールのアロー表示
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject arrow_down_;
        //  ランキングリスト
        [UnityEngine.SerializeField]
        private ClassRankingList ranking_list_;
        //  リストに積むアイテム
        [UnityEngine.SerializeField]
        private ClassRankingItem class_ranking_item_prefab_;
        //  ランキングのスライダー
        [UnityEngine.SerializeField]
        private UISlider ui_slider_;
        //  移動させるリストの親
        [UnityEngine.SerializeField]
        private UnityEngine.Transform list_root_;
        //  結果が無かったとき、表示されるラベル
        [UnityEngine.SerializeField]
        private UILabel warning_label_;
        //  報酬ボタン
        [UnityEngine.SerializeField]
        private Academy.UI.DecisionButton reward_button_;

        //  ランキング表示を切り分けるプルダウンボタン
        [UnityEngine.SerializeField]
        private Academy.Common.PulldownButton pulldown_button_prefab_;

        //  リストの取得表示開始順位
        private int begin_rank_ = 1;
        //  リストの取得表示数
        private int request_rank_count_ = 100;

        #region public_methods

        //  リストの種類を判定するための列挙型
        public enum ListType : int
        {
            ClassRanking = 0,   //  クラスランキング
            PrivateRanking,     //  個人ランキング
        };

        public Academy.UI.ButtonTemplate my_button
        {
            get
            {
                return my_button_;
            }
        }

        public Academy.UI.ButtonTemplate firest_button
        {
            get
            {
                return one_button_;
            }
        }

        public Academy.UI.DecisionButton reward_button
        {
            get
            {
                return reward_button_;
            }
        }

        /// <summary>
        /// The setter writes straight to the label; both ConversionRankingData overloads also
        /// overwrite it with CLASS_ROOM_TEXT_14 whenever a reply carries a ranks list.
        /// </summary>
        public string top_label
        {
            get
            {
                return top_label_.text;
            }
            set
            {
                top_label_.text = value;
            }
        }

        /// <summary>
        /// begin_rank_ (default 1) and request_rank_count_ (default 100) are only stored and
        /// returned here; paging in this class computes its ranges from the rows already in the
        /// list.
        /// </summary>
        public int begin_rank
        {
            get
            {
                return begin_rank_;
            }
            set
            {
                begin_rank_ = value;
            }
        }

        public int request_rank_count
        {
            get
            {
                return request_rank_count_;
            }
            set
            {
                request_rank_count_ = value;
            }
        }

        public bool is_friend_info_state
        {
            get
            {
                return is_friend_info_state_;
            }
            set
            {
                is_friend_info_state_ = value;
            }
        }

        /// <summary>
        /// Sent as param.type in every ranking request. A value of 0 also marks converted rows as
        /// isAllRanking, which makes paging use rank and dispRank use the overall display rank
        /// instead of classRankIdRank.
        /// </summary>
        public int ranking_filter_type
        {      //公開、非公開、全員の状態
            get;
            set;
        }

        /// <summary>
        /// Assigned once, by CreateFilterButton during Preparation.
        /// </summary>
        public Academy.Common.PulldownButton pulldown_button
        {
            get;
            private set;
        }

        /// <summary>
        /// 準備。初期化処理を行います。
        /// </summary>
        public override void Preparation(ClassRoomController in_controller)
        {
            base.Preparation(in_controller);

            // The filter button is created before the list is initialized.
            CreateFilterButton();

            //リストの初期化
            ranking_list_.Init<ClassRankingItem>(class_ranking_item_prefab_);

            // Each entry's tag_name_ is resolved to a file name through TextureList. The loads run
            // as parallel coroutines that are not waited on, and each texture is applied when its
            // own load completes.
            foreach (BinderTextureData binder_data in binder_list_)
            {
                StartCoroutine(binder_data.binder_.LoadTexture(
                    TextureList.GetFileName(binder_data.tag_name_),
                    delegate (Academy.Common.SetBinderTexture p) { p.Apply(); }, null));
            }

            //ユーザがいない時のメッセージを設定
            warning_label_.text = GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_16").text;

            //  更新処理をストップ
            base.enabled = false;
        }

        /// <summary>
        /// フィルターボタンを生成し、初期化する
        /// </summary>
        private void CreateFilterButton()
        {
            // 生成
            pulldown_button = UnityEngine.Object.Instantiate(pulldown_button_prefab_) as Academy.Common.PulldownButton;

            // The instance is parented under this component at a fixed local position. localScale
            // is reset because assigning transform.parent keeps the world scale.
            UnityEngine.Transform t = pulldown_button.transform;
            t.parent = this.transform;
            t.localPosition = new UnityEngine.Vector3(242, 367, 0);
            t.localScale = UnityEngine.Vector3.one;

            // 表示情報の設定
            // ボタンの情報
            Academy.Common.PulldownButton.ImageInfo cImageInfo = new Academy.Common.PulldownButton.ImageInfo();
            // The closed button starts on sprite classroom_sort_00 with id 0, matching the first
            // list entry.
            cImageInfo.atlas_ = "ClassRoom";
            cImageInfo.sprite_name_ = "classroom_sort_00";
            cImageInfo.id_ = 0;
            pulldown_button.setButtonLabelImage(cImageInfo);

            //  リストの情報
            Academy.Common.PulldownButton.ItemInfo l_info = new Academy.Common.PulldownButton.ItemInfo();
            l_info.width = 98;
            l_info.height = 40;
            pulldown_button.setItemInfo(l_info);

            // リストの画像を設定
            List<Academy.Common.PulldownButton.ImageInfo> imageList = new List<Academy.Common.PulldownButton.ImageInfo>();
            // SORT_ITEM_MAX is 4, so the list gets ids 0 to 3 with sprites classroom_sort_00 to
            // classroom_sort_03 through the D2 format.
            for (int i = 0; i < SORT_ITEM_MAX; i++)
            {
                imageList.Add(new Academy.Common.PulldownButton.ImageInfo());
            }
            for (int i = 0; i < imageList.Count; i++)
            {
                imageList[i].atlas_ = "ClassRoom";
                imageList[i].sprite_name_ = "classroom_sort_" + i.ToString("D2");
                imageList[i].id_ = i;
            }
            // Both callbacks given to init are empty, so choosing an entry changes nothing in this
            // class; ranking_filter_type changes only through its property.
            pulldown_button.setListImages(imageList.ToArray());

            // 必要な情報が揃ったのでプルダウンボタンの初期化
            pulldown_button.init(delegate (int in_index)
            {
            }, delegate (int in_index)
            {
            });
        }

        /// <summary>
        /// ランキングリストをクリアする
        /// </summary>
        public void ClearRankingList()
        {
            // Unlike Close, this does not call ItemListClear: only the shown rows are despawned
            // and the scroll returns to its top state.
            ranking_list_.AllDespown();
            ranking_list_.transform.localPosition = UnityEngine.Vector2.zero;

            ranking_list_.ui_panel.clipOffset = new UnityEngine.Vector2(0.0f, 20.0f);
        }

        /// <summary>
        /// ランキングリストのセットアップ
        /// 具体的に、リストの種類を指定する。
        /// </summary>
        public void SetListType(ListType type)
        {
            // list_type_ is stored before the switch, so a value outside the enum is still kept
            // after the error is logged. Both known kinds show my_button_ and one_button_.
            list_type_ = type;

            switch (type)
            {
                case ListType.ClassRanking:     //  クラスランキング
                    my_button_.gameObject.SetActive(true);
                    one_button_.gameObject.SetActive(true);
                    break;
                case ListType.PrivateRanking:   //  個人ランキング
                    my_button_.gameObject.SetActive(true);
                    one_button_.gameObject.SetActive(true);
                    break;
                default:
                    UnityEngine.Debug.LogError("type mismatch error");
                    break;
            }
        }

        /// <summary>
        /// ランキングリストを作成する
        /// </summary>
        public void CreateRankingList(List<Academy.GameData.PersonRankingData> in_data_list)
        {
            // Both kinds build the list the same way; any other list_type_ creates no rows. The
            // warning label then shows only for a non-null empty list, and a null list hides it.
            switch (list_type_)
            {
                case ListType.ClassRanking:
                    ranking_list_.CreateList(in_data_list);
                    break;
                case ListType.PrivateRanking:
                    ranking_list_.CreateList(in_data_list);
                    break;
            }

            //  ランキング結果が０人の時は検索ラベルを表示
            warning_label_.gameObject.SetActive(in_data_list != null && !(in_data_list.Count > 0));

            //  ランキングリストの位置を初期位置で表示する
            ranking_list_.transform.localPosition = UnityEngine.Vector2.zero;

            // Same top state that Close and ClearRankingList restore: root at zero and clip offset
            // (0, 20).
            ranking_list_.ui_panel.clipOffset = new UnityEngine.Vector2(0.0f, 20.0f);

            //  更新処理再開
            base.enabled = true;
        }

        public override void Close()
        {
            // Despawns rows, clears the item data and resets the scroll to its top state.
            ranking_list_.AllDespown();
            ranking_list_.ItemListClear();
            ranking_list_.transform.localPosition = UnityEngine.Vector2.zero;

            ranking_list_.ui_panel.clipOffset = new UnityEngine.Vector2(0.0f, 20.0f);
        }

        /// <summary>
        /// 前のランキングリストを取得する
        /// </summary>
        private IEnumerator LoadUpperRankList()
        {
            // The loading icon brackets the request, and execution resumes here only after
            // RequestToPost completes.
            GameSystem.scene_manager.ActiveLoadingIcon(true);      //読みこみ中アイコンを表示

            switch (list_type_)
            {
                case ListType.ClassRanking:     //  クラスランキング

                    API.ClassClassRankingAPI l_clsss_api = null;
                    // The isAllRanking flag is read off the last row; it was set from
                    // ranking_filter_type at conversion. It selects rank when the filter was 0 and
                    // classRankIdRank otherwise.
                    if (ranking_list_.item_list[ranking_list_.item_list.Count - 1].isAllRanking)
                    {
                        // Asks for up to 10 ranks just above the top row, from rank 1 at the
                        // lowest, e.g. top row rank 15 requests 5 to 14 and rank 5 requests 1 to 4.
                        l_clsss_api = ClassRankingConnection(Math.Max(1, ranking_list_.item_list[0].rank - UPDATE_TOP_ITEM_MAX),
                                Math.Min(UPDATE_TOP_ITEM_MAX, ranking_list_.item_list[0].rank - 1));
                    }
                    else
                    {
                        // Same range as the overall case, computed from the first row's
                        // classRankIdRank.
                        l_clsss_api = ClassRankingConnection(Math.Max(1, ranking_list_.item_list[0].classRankIdRank - UPDATE_TOP_ITEM_MAX),
                                Math.Min(UPDATE_TOP_ITEM_MAX, ranking_list_.item_list[0].classRankIdRank - 1));
                    }

                    yield return StartCoroutine(l_clsss_api.RequestToPost());

                    // The reply is prepended; CreateInsertRecodeList also clears
                    // is_ranking_data_load_.
                    CreateInsertRecodeList(ConversionRankingData(l_clsss_api.data));
                    break;
                case ListType.PrivateRanking:   //  個人ランキング

                    API.ClassPrivateRankingAPI l_private_api = null;
                    if (ranking_list_.item_list[ranking_list_.item_list.Count - 1].isAllRanking)
                    {
                        l_private_api = PrivateRankingConnection(Math.Max(1, ranking_list_.item_list[0].rank - UPDATE_TOP_ITEM_MAX),
                                Math.Min(UPDATE_TOP_ITEM_MAX, ranking_list_.item_list[0].rank - 1));
                    }
                    else
                    {
                        l_private_api = PrivateRankingConnection(Math.Max(1, ranking_list_.item_list[0].classRankIdRank - UPDATE_TOP_ITEM_MAX),
                                Math.Min(UPDATE_TOP_ITEM_MAX, ranking_list_.item_list[0].classRankIdRank - 1));
                    }

                    yield return StartCoroutine(l_private_api.RequestToPost());

                    // Passing class_room_.user_id lets the conversion mark the player's own row
                    // with is_self.
                    CreateInsertRecodeList(ConversionRankingData(class_room_.user_id, l_private_api.data));
                    break;
            }

            GameSystem.scene_manager.ActiveLoadingIcon(false);      //読みこみ中アイコンを消去
        }

        /// <summary>
        /// 後のランキングリストを取得する
        /// </summary>
        private IEnumerator LoadLowerRankList()
        {
            GameSystem.scene_manager.ActiveLoadingIcon(true);      //読みこみ中アイコンを表示

            switch (list_type_)
            {
                case ListType.ClassRanking:     //  クラスランキング

                    API.ClassClassRankingAPI l_class_api = null;
                    // Lower paging starts one past the last row: a last rank of 100 asks for ranks
                    // 101 to 130, since UPDATE_LOWER_ITEM_MAX is 30.
                    if (ranking_list_.item_list[ranking_list_.item_list.Count - 1].isAllRanking)
                    {
                        l_class_api = ClassRankingConnection(ranking_list_.item_list[ranking_list_.item_list.Count - 1].rank + 1,
                                UPDATE_LOWER_ITEM_MAX);
                    }
                    else
                    {
                        l_class_api = ClassRankingConnection(
                                ranking_list_.item_list[ranking_list_.item_list.Count - 1].classRankIdRank + 1,
                                UPDATE_LOWER_ITEM_MAX);
                    }

                    yield return StartCoroutine(l_class_api.RequestToPost());

                    // Appended at the end, so the list root does not need moving.
                    CreateAddRecodeList(ConversionRankingData(l_class_api.data));
                    break;
                case ListType.PrivateRanking:   //  個人ランキング

                    API.ClassPrivateRankingAPI l_private_api = null;
                    if (ranking_list_.item_list[ranking_list_.item_list.Count - 1].isAllRanking)
                    {
                        l_private_api = PrivateRankingConnection(ranking_list_.item_list[ranking_list_.item_list.Count - 1].rank + 1,
                                UPDATE_LOWER_ITEM_MAX);
                    }
                    else
                    {
                        l_private_api = PrivateRankingConnection(
                                ranking_list_.item_list[ranking_list_.item_list.Count - 1].classRankIdRank + 1,
                                UPDATE_LOWER_ITEM_MAX);
                    }

                    yield return StartCoroutine(l_private_api.RequestToPost());

                    CreateAddRecodeList(ConversionRankingData(class_room_.user_id, l_private_api.data));
                    break;
            }

            GameSystem.scene_manager.ActiveLoadingIcon(false);      //読みこみ中アイコンを消去
        }

        /// <summary>
        /// 個人ランキング情報取得のAPI通信
        /// </summary>
        private API.ClassPrivateRankingAPI PrivateRankingConnection(int in_begin, int in_count)
        {
            // Only builds the request: beginRanking, rankingCount and the current
            // ranking_filter_type go into PostParam. The caller sends it with RequestToPost.
            API.ClassPrivateRankingAPI api = new API.ClassPrivateRankingAPI(this);
            API.ClassPrivateRankingAPI.PostParam param = new API.ClassPrivateRankingAPI.PostParam();

            param.beginRanking = in_begin;
            param.rankingCount = in_count;
            param.type = ranking_filter_type;
            api.SetPostParam(param);

            return api;
        }

        /// <summary>
        /// クラス情報取得のAPI通信
        /// </summary>
        private API.ClassClassRankingAPI ClassRankingConnection(int in_begin, int in_count)
        {
            // Same as PrivateRankingConnection, but for the class ranking API.
            API.ClassClassRankingAPI api = new API.ClassClassRankingAPI(this);
            API.ClassClassRankingAPI.PostParam param = new API.ClassClassRankingAPI.PostParam();

            param.beginRanking = in_begin;
            param.rankingCount = in_count;
            param.type = ranking_filter_type;
            api.SetPostParam(param);

            return api;
        }

        public List<Academy.GameData.PersonRankingData> ConversionRankingData(API.ClassClassRnakingData in_ranking_data)
        {
            List<Academy.GameData.PersonRankingData> l_ranking_list = new List<Academy.GameData.PersonRankingData>();
            // A missing reply or ranks list yields an empty list and leaves top_label_ untouched.
            if (in_ranking_data == null || in_ranking_data.ranks == null)
            {
                return l_ranking_list;
            }

            foreach (API.ClassClassRnakingData.ClassRankingData l_data in in_ranking_data.ranks)
            {
                Academy.GameData.PersonRankingData l_add_data = new Academy.GameData.PersonRankingData();

                // isAllRanking follows the current filter, and dispRank takes dispRank or
                // dispClassRankIdRank to match it.
                l_add_data.isAllRanking = ranking_filter_type == 0;
                l_add_data.rank = l_data.rank;
                l_add_data.applicable = l_data.isMyClass;
                l_add_data.classId = l_data.classId;
                l_add_data.class_rank = l_data.classRankId;
                l_add_data.point = l_data.bigArcanaPoint;
                l_add_data.class_color = l_data.colorId;
                l_add_data.percent = l_data.percent;
                l_add_data.dispRank = l_add_data.isAllRanking ? l_data.dispRank : l_data.dispClassRankIdRank;
                // list_type is fixed per overload: ClassRanking here, PrivateRanking in the
                // user-id overload.
                l_add_data.list_type = ListType.ClassRanking;
                l_add_data.classRankIdRank = l_data.classRankIdRank;

                l_ranking_list.Add(l_add_data);
            }

            top_label_.text = GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_14").text;

            return l_ranking_list;
        }

        public List<Academy.GameData.PersonRankingData> ConversionRankingData(int in_user_id, API.ClassPrivateRankingData in_ranking_data)
        {
            List<Academy.GameData.PersonRankingData> l_ranking_list = new List<Academy.GameData.PersonRankingData>();
            if (in_ranking_data == null || in_ranking_data.ranks == null)
            {
                return l_ranking_list;
            }

            foreach (API.ClassPrivateRankingData.PrivateRankingData l_data in in_ranking_data.ranks)
            {
                Academy.GameData.PersonRankingData l_add_data = new Academy.GameData.PersonRankingData();

                l_add_data.isAllRanking = ranking_filter_type == 0;
                l_add_data.rank = l_data.rank;
                l_add_data.name = l_data.userName;
                l_add_data.level = l_data.level;
                l_add_data.applicable = l_data.isMySelf;
                l_add_data.classId = l_data.classId;
                l_add_data.class_rank = l_data.classRankId;
                l_add_data.classRankIdRank = l_data.classRankIdRank;
                // Personal rows take point from contribution, where class rows use bigArcanaPoint.
                l_add_data.point = l_data.contribution;
                l_add_data.class_color = l_data.colorId;
                l_add_data.list_type = ListType.PrivateRanking;
                l_add_data.userId = l_data.userId;
                l_add_data.percent = l_data.percent;
                // is_self compares against the passed user id, while applicable copies the
                // server's isMySelf flag.
                l_add_data.is_self = in_user_id == l_data.userId;
                l_add_data.dispRank = l_add_data.isAllRanking ? l_data.dispRank : l_data.dispClassRankIdRank;
                l_add_data.isFriend = l_data.isFriend;
                l_add_data.partner = l_data.partner;

                l_ranking_list.Add(l_add_data);
            }

            top_label_.text = GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_14").text;

            return l_ranking_list;
        }

        /// <summary>
        /// ランキングリストを指定の数だけ挿入する
        /// </summary>
        private void CreateInsertRecodeList(List<Academy.GameData.PersonRankingData> in_data_list)
        {
            //リストの位置をアイテム＊取得個数で移動させ、見た目上見えない位置まで移動する
            UnityEngine.Vector3 l_move_pos = list_root_.localPosition;
            // Each prepended row is offset by 150 units. Moving the root up by 150 × count and the
            // clip offset down by the same amount keeps the view on the rows that were showing.
            // Example: 10 rows raise the root by 1500 and turn a clip offset y of 20 into -1480.
            // An empty reply moves nothing.
            list_root_.localPosition = new UnityEngine.Vector3(l_move_pos.x, l_move_pos.y + (150 * in_data_list.Count),
                    l_move_pos.z);
            ranking_list_.ui_panel.clipOffset = new UnityEngine.Vector2(0.0f, ranking_list_.ui_panel.clipOffset.y - (150 * in_data_list.Count));

            // Rows are despawned and rebuilt so that InsertList can place the new data at index 0,
            // ahead of the existing rows.
            ranking_list_.AllDespown();

            ranking_list_.InsertList(0, in_data_list);

            is_ranking_data_load_ = false;
        }

        /// <summary>
        /// ランキングリストを追加する
        /// </summary>
        private void CreateAddRecodeList(List<Academy.GameData.PersonRankingData> in_data_list)
        {
            // AddList appends after the current last row.
            ranking_list_.AddList(in_data_list);

            is_ranking_data_load_ = false;
        }

        /// <summary>
        /// 上下の矢印の表示を、スクロールしているかどうかによって切り替える
        /// </summary>
        private void ArrowChangeActive()
        {
            // Every branch sets both arrows. A value of 1 or more shows only the up arrow, 0 or
            // less only the down arrow, and anything between shows both.
            if (!ranking_list_.is_possible_to_scrolling)
            {
                UpArrowActive(false);
                DownArrowActive(false);
            }
            else if (ui_slider_.value >= 1.0f)
            {
                UpArrowActive(true);
                DownArrowActive(false);
            }
            else if (ui_slider_.value <= 0.0f)
            {
                UpArrowActive(false);
                DownArrowActive(true);
            }
            else
            {
                UpArrowActive(true);
                DownArrowActive(true);
            }
        }

        private void UpArrowActive(bool in_active)
        {
            // Skips SetActive when the state already matches, since this runs every frame.
            if (arrow_up_.activeSelf == in_active)
            {
                return;
            }
            arrow_up_.SetActive(in_active);
        }

        private void DownArrowActive(bool in_active)
        {
            if (arrow_down_.activeSelf == in_active)
            {
                return;
            }
            arrow_down_.SetActive(in_active);
        }


        void Update()
        {
            ArrowChangeActive();

            // While a fetch is running no new one starts; the flag is cleared when the reply is
            // inserted or appended.
            if (is_ranking_data_load_)
            {
                return;
            }

            // A negative scroll_max skips paging for that frame.
            if (ranking_list_.scroll_max < 0.0f)
            {
                return;
            }

            // Example: with scroll_max 600, a y at or below -50 counts as the top and a y at or
            // above 650 as the bottom.
            float l_pos_y = list_root_.localPosition.y;
            //リストのスクロールが上部に達したか
            if (l_pos_y <= -UPDATE_LIST_SCROLL_POS)
            {
                //先頭が1位でなければ前の順位を取得する
                if (ranking_list_.item_list[0].isAllRanking)
                {
                    // A list already starting at rank 1 (or at classRankIdRank 1 when not
                    // all-ranking) has nothing above it, so no request is made.
                    if (ranking_list_.item_list[0].rank != 1)
                    {
                        is_ranking_data_load_ = true;

                        StartCoroutine(LoadUpperRankList());
                    }
                }
                else if (ranking_list_.item_list[0].classRankIdRank != 1)
                {
                    is_ranking_data_load_ = true;

                    StartCoroutine(LoadUpperRankList());
                }
            }
            //リストのスクロールが下部に達したか
            else if (l_pos_y >= ranking_list_.scroll_max + UPDATE_LIST_SCROLL_POS)
            {
                // Unlike the top case, reaching the bottom always starts a fetch; a reply with no
                // rows adds nothing.
                is_ranking_data_load_ = true;

                StartCoroutine(LoadLowerRankList());
            }
            else
            {
                is_ranking_data_load_ = false;
            }
        }

        #region private_fields

        //  ランキングで表示する画像のデータ構造体クラス
        [Serializable]
        public class BinderTextureData
        {
            /// <summary>
            /// binder_ receives the texture whose file name TextureList returns for tag_name_
            /// during Preparation.
            /// </summary>
            public Academy.Common.SetBinderTexture binder_;
            public string tag_name_ = string.Empty;
        }

        //  ランキング画像を集めるリスト
        [UnityEngine.SerializeField]
        private List<BinderTextureData> binder_list_ = new List<BinderTextureData>();

        #endregion

        #endregion

        /// <summary>
        /// Defaults to ClassRanking (0) until SetListType stores a kind. CreateRankingList,
        /// LoadUpperRankList and LoadLowerRankList all branch on it.
        /// </summary>
        private ListType list_type_;        //  リストの種類を分ける

        /// <summary>
        /// Set true by Update just before a fetch coroutine starts, and also cleared by Update
        /// while the list sits inside both scroll thresholds.
        /// </summary>
        private bool is_ranking_data_load_; //  ランキングの情報を取得中かどうか

        /// <summary>
        /// Read and written only through is_friend_info_state.
        /// </summary>
        private bool is_friend_info_state_; //  フレンド情報のデータを取得しているかどうか
    }
}
