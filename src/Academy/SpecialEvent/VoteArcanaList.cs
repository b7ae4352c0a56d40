/*
 * Runs an event's voting screen, a card list where each tap spends one ticket on that card, with a
 * ticket counter and decision, cancel, reset and index buttons. Initialize binds the buttons and
 * hides the screen. Setup then takes the ticket count from the controller and starts loading the
 * screen's textures on the controller's coroutine runner. ActiveArcanaList shows or hides the list
 * in either vote mode or a select mode. Votes are kept as one ArcanaVoteData per card in a
 * temporary list, which callers get as a copy; ResetVote empties it and restores the full ticket
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using Academy.Arcana;
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy.SpecialEvent {
    /// <summary>
    /// イベント公開用上位10件のカード一覧
    /// </summary>
    public class VoteArcanaList : MonoBehaviour {

        [System.Serializable]                                               // 外部ファイルのテクスチャバインダー
        private struct BinderFile {
            /// <summary>
            /// When filename_ is empty, LoadTexture looks the file name up from this tag instead.
            /// </summary>
            public string tag_;                                             // タグ名(Binder_TextureList.bytes名)
            public string filename_;                                        // 読み込むテクスチャ名
            public SetBinderTexture binder_;                                // 背景のテクスチャ
        }
        [SerializeField] private UIPanel panel_;                            // このクラスの Panel
        [SerializeField] private GameObject contents_;                      // このクラスのオブジェクト
        [SerializeField] private CardList vote_arcana_list_;                // カード一覧
        [SerializeField] private UILabel label_ticket_;                     // チケット残数
        [SerializeField] private DecisionButton decision_button_;           // 決定ボタン
        [SerializeField] private DecisionButton cancel_button_;             // キャンセルボタン
        [SerializeField] private DecisionButton reset_button_;              // リセットボタン
        [SerializeField] private SetBinderTexture reset_binder_;            // リセットボタン
        [SerializeField] private SetBinderTexture card_binder_;             // カード部分
        [SerializeField] private SetBinderTexture title_binder_;            // 修飾テクスチャバインダー。
        [SerializeField] private List<BinderFile> binders_;                 // 外部ファイルのテクスチャバインダー
        [SerializeField] private SpecialEventCurrentBanner current_banner_; // 現在開催中バナーのUI
        [SerializeField] private SpecialEventTexButtonObject index_button_; // 投票順位ボタン
        // フィルタリング種別
        private enum FilterType {
            kMale,      // 男性
            kFemale,    // 女性
        }

        // コントローラクラス
        private SpecialEventController controller_;

        // 投票中の一時保存
        private List<ArcanaVoteData> vote_temp_list_ = new List<ArcanaVoteData>();

        // 残りチケット数
        private int rest_ticket_num_;

        // 選んだカードのアルカナID
        private int select_arcana_id_;

        public CardList vote_arcana_list { get { return vote_arcana_list_; } }
        /// <summary>
        /// True while any binder is still loading, so it turns false once all of them have ended or
        /// failed. On an empty list, Exists returns false.
        /// </summary>
        public bool    is_busy           { get { return binders_.Exists(p => p.binder_.Status != SetBinderTexture.LoadStatus.End && p.binder_.Status != SetBinderTexture.LoadStatus.Error); } }
        public int     select_arcana_id  { get { return select_arcana_id_; } }
        public int     rest_ticket_num   {
            get {
                return rest_ticket_num_;
            }
            set {
                // Setting the count does not redraw the counter label; the next RefreshTicket
                // shows the new value.
                rest_ticket_num_ = value;
            }
        }

        public int vote_temp_list_count {
            get {
                return vote_temp_list_.Count;
            }
        }

        // 投票中の一時保存
        public List<ArcanaVoteData> vote_temp_list {
            get {
                // Returns a shallow copy: callers can change the list without touching the votes,
                // but the ArcanaVoteData entries themselves are shared.
                return new List<ArcanaVoteData>(vote_temp_list_);
            }
        }
        

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(SpecialEventController controller) {
            controller_ = controller;

            // 決定ボタンを押したときのデリゲートの設定
            decision_button_.SetDelegate(controller.OnVoteDicisionButton);
            cancel_button_.SetDelegate(controller.OnVoteBackButton);
            reset_button_.SetDelegate(OnResetButton);

            // アルカナ書ボタンを押したときのデリゲートの設定
            index_button_.button.SetDelegate(controller.contest_obj.OnArcanaIndexButton);

            // このオブジェクトの非表示
            contents_.SetActive(false);
        }

        /// <summary>
        /// 選挙結果エリアの表示
        /// </summary>
        public void Setup() {
            // Remaining tickets start at the controller's full ticket total.
            rest_ticket_num_ = controller_.contest_ticket;
            RefreshTicket();

            // Re-applying the panel's own depth also moves the card list to one level above the
            // panel.
            SetDepth(panel_.depth);

            // イベント用テクスチャ
            controller_.StartCoroutine(LoadTexture());
        }

        /// <summary>
        /// 投票画面の表示処理
        /// </summary>
        /// <param name="active"></param>
        /// <param name="vote_list"></param>
        public void ActiveArcanaList(List<Academy.Arcana.ArcanaData> vote_list, bool visible_vote = true) {
            // A null vote_list hides the screen; any list, even an empty one, shows it.
            bool active = vote_list != null;

            // Votes are reset only when the voting view goes from hidden to shown, so showing an
            // already visible list keeps the tickets already spent.
            if (visible_vote && contents_.activeSelf != active) {
                if (active) {
                    ResetVote();
                }
            }

            // このオブジェクトの設定
            contents_.SetActive(active);
            
            // カードのデリゲートを決める。
            ButtonTemplate.DelegateFlag  arcana_del = null;
            if (visible_vote) {
                arcana_del = OnVote;

                // The card list gets api_call set only for event numbers 12 and 16.
                bool   api_call = false;
                api_call |= controller_.event_number == 12;
                api_call |= controller_.event_number == 16;
                vote_arcana_list_.CardListActive(vote_list, card_binder_.ui_tex.mainTexture, visible_vote, api_call);
                label_ticket_.gameObject.SetActive(true);
                decision_button_.gameObject.SetActive(true);
                cancel_button_.gameObject.SetActive(true);
                reset_button_.gameObject.SetActive(true);
                index_button_.gameObject.SetActive(true);
                current_banner_.gameObject.SetActive(true);
            }
            else {
                arcana_del = OnSelect;
                // Select mode shows the cards without the card texture, the ticket counter or the
                // buttons, and a tap selects a card instead of voting.
                vote_arcana_list_.CardListActive(vote_list, null, visible_vote, false);
                label_ticket_.gameObject.SetActive(false);
                decision_button_.gameObject.SetActive(false);
                cancel_button_.gameObject.SetActive(false);
                reset_button_.gameObject.SetActive(false);
                index_button_.gameObject.SetActive(false);
                current_banner_.gameObject.SetActive(false);
            }
            title_binder_.gameObject.SetActive(visible_vote);

            // 投票中表示
            vote_arcana_list_.SetEventUI(active);

            // テーブルの表示。
            if (active) {
                // While the list is shown, the back key points at the cancel button; when it is
                // hidden, the cards lose their delegate.
                vote_arcana_list_.ArcanaSetDelegate(arcana_del);
                controller_.contest_obj.SetAndroidBackKey(cancel_button_);
            }
            else {
                vote_arcana_list_.ArcanaSetDelegate(null);
            }
        }


        public void SetActiveListCollider(bool active) {
            vote_arcana_list_.SetActiveCollider(active);
        }

        /// <summary>
        /// 描画優先順位を設定
        /// </summary>
        public void SetDepth(int depth) {
            panel_.depth = depth;
            vote_arcana_list_.SetDepth(depth + 1);
        }

        /// <summary>
        /// 残りのチケットと投票数をリセット
        /// </summary>
        public void ResetVote() {
            // Tickets, the temporary list and the card list's vote marks are reset together so
            // they stay in step.
            rest_ticket_num_ = controller_.contest_ticket;

            vote_temp_list_.Clear();

            RefreshTicket();

            vote_arcana_list_.ResetVote();
        }


        /// <summary>
        /// チケット表示の更新
        /// </summary>
        private void RefreshTicket() {
            string text_id     = "EVENT_VOTE_TICKET_NUM2";
            string fmt         = controller_.GetEventTextBack(text_id);
            int    have_ticket = controller_.contest_ticket;
            int    rest_ticket = rest_ticket_num_;
            // The format gets total tickets as {0} and remaining tickets as {1}; for example, 10
            // tickets with 3 spent gives 10 and 7.
            label_ticket_.text = string.Format(fmt, have_ticket, rest_ticket);
        }


        /// <summary>
        /// アルカナカードをクリックしたときの処理
        /// </summary>
        /// <param name="arcana_id"></param>
        private void OnVote(int arcana_id) {
            // With no ticket left the tap is ignored, so taps never push the count below zero.
            if (rest_ticket_num_ <= 0) {
                return;
            }

            // 押されたカードのアルカナデータ検索
            ArcanaData data = controller_.vote_list.Find(p => p.id == arcana_id);
            // Cards that are not in the controller's vote list are ignored and spend no ticket.
            if (data == null) {
                return;
            }

            // 一時保存リストチェック
            ArcanaVoteData vote_data = vote_temp_list_.Find(p => p.arcana_id == data.id);

            // The first vote on a card creates its entry at 0, so the increment below makes it 1.
            // Later taps add to the same entry; for example, three taps on one card leave one
            // entry with number 3 and three fewer tickets.
            if (vote_data == null) {
                // 一時保存リストに無いので、追加。
                vote_data           = new ArcanaVoteData();
                vote_data.arcana_id = data.id;
                vote_data.number    = 0;
                vote_data.name      = data.name;
                vote_temp_list_.Add(vote_data);
            }

            vote_data.number++;
            rest_ticket_num_--;

            RefreshTicket();

            // 投票のカードの更新。
            vote_arcana_list_.SetVote(vote_data.arcana_id, vote_data.number);
        }
        
        /// <summary>
        /// アルカナカードをクリックしたときの処理
        /// </summary>
        /// <param name="arcana_id"></param>
        private void OnSelect(int arcana_id) {
            // 押されたカードのアルカナデータ検索
            ArcanaData data = vote_arcana_list_.arcana_data_list.Find(p => p.id == arcana_id);
            // If the card is not found, the previous selection is kept, but the controller is
            // still notified below.
            if (data != null) {
                select_arcana_id_ = data.id;
            }

            controller_.OnVoteTotalRewardDicisionIcon(0);
        }

        /// <summary>
        /// リセットボタンを押下した時の処理
        /// </summary>
        private void OnResetButton(int f) {
            ResetVote();
        }

        /// <summary>
        /// イベント用テクスチャの読み込み
        /// </summary>
        private IEnumerator LoadTexture() {
            // The list and contents are switched on but made invisible with alpha 0 while loading
            // runs. After one frame's wait, loading starts; at the end they are hidden again and
            // alpha goes back to 1.
            vote_arcana_list_.gameObject.SetActive(true);
            contents_.SetActive(true);
            panel_.alpha = 0.0f;
            yield return 0;


            List <Coroutine> col_list = new List<Coroutine>();
            foreach (var file in binders_) {
                string filename = !string.IsNullOrEmpty(file.filename_) ? file.filename_ : TextureList.GetFileName(file.tag_);
                // Every load is started on the controller before any is awaited, so they run
                // concurrently and are then waited for in start order.
                col_list.Add(controller_.StartCoroutine(file.binder_.LoadTexture(filename, p => {
                    p.Apply();
                }, controller_)));
            }
            // リセットボタン
            col_list.Add(controller_.StartCoroutine(reset_binder_.LoadTexture("Events_btn_reset.png", p => {
                p.Apply();
                // The reset button and card text images are resized to their loaded textures' own
                // pixel size.
                p.ui_tex.width  = p.ui_tex.mainTexture.width;
                p.ui_tex.height = p.ui_tex.mainTexture.height;
            }, controller_)));
            // カードと書かれている部分の読み込み。
            col_list.Add(controller_.StartCoroutine(card_binder_.LoadTexture("Events_txt_01.png", p => {
                p.Apply();
                p.ui_tex.width = p.ui_tex.mainTexture.width;
                p.ui_tex.height = p.ui_tex.mainTexture.height;
            }, controller_)));

            foreach (Coroutine col in col_list) {
                yield return col;
            }
            // After the textures, the banner is loaded from the controller's URL. The loop then
            // waits frame by frame until the controller reports the index button's texture as
            // loaded.
            yield return controller_.StartCoroutine(current_banner_.SetBanner(controller_.banner_url));

            while(!controller_.IsMatchLoadEnd(index_button_.tex)) yield return 0;

            // このオブジェクトの非表示
            vote_arcana_list_.gameObject.SetActive(false);
            contents_.SetActive(false);
            panel_.alpha = 1.0f;
        }

        void OnDestroy() {
            binders_.Clear();
            vote_temp_list_.Clear();
            // Button delegates are cleared so the buttons no longer call into the controller or
            // this object.
            decision_button_.DelegateClear();
            cancel_button_.DelegateClear();
            reset_button_.DelegateClear();
            index_button_.button.DelegateClear();

            panel_ = null ;
            contents_ = null ;
            vote_arcana_list_ = null;
            label_ticket_ = null;
            decision_button_ = null;
            cancel_button_ = null;
            reset_button_ = null;
            reset_binder_ = null;
            card_binder_ = null;
        }
    }
}
