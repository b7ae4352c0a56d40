/*
 * Drives one arcana card icon: the face or back, a locked preview, the level badge, NEW/evolve
 * markers, the weekday effect and optional vote UI. Initialize chooses the card face from the
 * passed data plus the owned copy held by arcana_manager and records the shown lock rank.
 * ArcanaCardSet later refreshes only the card face when that rank changes. Update reapplies the
 * collider flag every frame, along with the button and level-base state.
 */
using Academy.Arcana;
using Academy.UI;
using System;
using UnityEngine;

namespace Academy.ArcanaBook
{
    public class ArcanaIcon : ArcanaCard
    {
        #region フィールド

        [SerializeField]          private Transform          lv_trans_;               //!< レベル位置調整用
        [SerializeField]          private GameObject         status_base_object_;     //!< レベルベース
        [SerializeField]          private ButtonTemplate     icon_button_;            //!< アイコンボタン
        [SerializeField]          private BoxCollider        collider_;               //!< ボタンのコライダー
        [SerializeField]          private GameObject         new_obj_;                //!< NEW表示用ゲームオブジェクト
        [SerializeField]          private GameObject         evolve_obj_;             //!< 進化表示用ゲームオブジェクト
        [SerializeField] private UILabel            vote_suit_;              //!< 投票組織
        [SerializeField] private UILabel            vote_name_;              //!< 投票大アルカナ名称
        [SerializeField] private UILabel            vote_label_;             //!< 投票数
        [SerializeField] private UITexture          vote_bg_;                //!< 投票組織背景 
        [SerializeField] private UIButtonScale      button_scale_;           //!< ボタンスケールオブジェクト
        [SerializeField]          private CustomDragScrollView drag_;                   //!< ドラッグスクロール
        /// <summary>
        /// This is the data passed to Initialize. It can be null, and the card then shows its back.
        /// </summary>
        private          ArcanaData            arcana_data_;            //!< 設定するアルカナ
        /// <summary>
        /// This is the owned copy looked up from arcana_manager by suit. It stays untouched when
        /// Initialize is called with is_force_data, so a value from an earlier call can remain.
        /// </summary>
        private          ArcanaData            have_arcana_data_;       //!< アルカナリストから取得してきたアルカナ
        /// <summary>
        /// Holds 0 unless a locked card is shown. ArcanaCardSet compares it to decide whether to
        /// redraw.
        /// </summary>
        private          int                   disp_lock_rank_;         //!< どのランクの鍵付きカードを表示してるか
        /// <summary>
        /// Pixels the level badge moves left for each extra digit.
        /// </summary>
        private          float                 fill_width_ = 10;        //!< 数字1文字分送る
        private          bool                  active_collider_ = true; //!< 判定を取るか
        /// <summary>
        /// Filled on first use so that repeated Initialize calls shift from the original position
        /// rather than building on the last shift.
        /// </summary>
        private          Vector3?              lv_base_pos_;            //!< レベル位置の初期値
        #endregion

        #region メソッド

        //初期化
        public void Initialize(ArcanaData data, bool is_force_data = false, bool hide_ui = false, bool in_is_show_garment = false, UIScrollView scroll = null)
        {
            // The button scale starts enabled and is switched off only in the null-data branch
            // below.
            arcana_data_ = data;
            button_scale_.enabled = true;

            is_show_garment = in_is_show_garment;

            if (null != drag_)
            {
                drag_.SetParentScrollView(scroll);
            }

            // 適正データが無ければ裏面で初期化
            if (arcana_data_ == null)
            {
                // With no data the card shows its back and has no lock rank.
                ReverseArcanaCard();
                disp_lock_rank_ = 0;
                //null防止
                button_scale_.enabled = false;
            }
            else
            {
                //服投影(所持してなくても出す)
                UpdateMyArcanaGarmentNum(arcana_data_.suit);

                // 指定が無い場合はデータマネージャから取得し２回目以降はメモリアドレスをコピーする
                if (!is_force_data)
                {
                    // The owned copy is looked up by the passed card's suit. It can be null when
                    // the suit isn't owned, and the unowned branch below then applies.
                    have_arcana_data_ = GameSystem.arcana_manager.arcana_data[arcana_data_.suit];
                }

                // 新規か進化か
                ArcanaNewEvolveIcon();

                // 対象があるならロゴで初期化
                if (have_arcana_data_ != null)
                {
                    // 表面に見せたい鍵付きカードがあるなら表示する
                    if (have_arcana_data_.dispArcanaId > 0)
                    {
                        // A positive dispArcanaId asks for a locked card to be shown face up. The
                        // recorded lock rank is that card's rank.
                        int id = have_arcana_data_.dispArcanaId;
                        LockArcanaCard(id);
                        disp_lock_rank_ = GameSystem.arcana_manager.GetArcanaData(have_arcana_data_.dispArcanaId).rank;
                    }
                    else
                    {
                        PossessionArcanaCard(have_arcana_data_.id);
                        disp_lock_rank_ = 0;
                    }
                }
                else
                {
                    // The suit is not owned, so the passed data is drawn instead. The rank and
                    // week sprites are visible only when hide_ui is true.
                    PossessionArcanaCard(arcana_data_, true);
                    disp_lock_rank_ = 0;
                    rank_sprite_.gameObject.SetActive(hide_ui);
                    week_sprite_.gameObject.SetActive(hide_ui);
                }
            }

            //レベルベースの判定を作るため
            bool active = arcana_data_ != null;
            icon_button_.enabled = active;
            // The level base appears only when data was passed and the suit is owned.
            status_base_object_.SetActive(active == true && have_arcana_data_ != null);

            if (status_base_object_.activeSelf == true)
            {
                //レベル調整
                int num_length = arcana_data_.level.ToString().Length - 1;
                // num_length is the digit count minus one, so level 7 gives 0 and level 123 gives
                // 2.
                lv_number_.SetNum(arcana_data_.level);

                //文字数ごとに送る
                if (lv_base_pos_ == null)
                {
                    lv_base_pos_ = lv_trans_.localPosition;
                }
                // With fill_width_ 10, level 123 moves the badge 20 units left of its cached x,
                // while y and z stay the same.
                lv_trans_.localPosition = new Vector3(lv_base_pos_.Value.x - num_length * fill_width_, lv_trans_.localPosition.y, lv_trans_.localPosition.z);

                //レベルごとに色を分ける
                Color col = GameSystem.arcana_manager.GetLevelColor(arcana_data_);
                lv_trans_.GetComponent<UISprite>().color = col;
                lv_number_.SetColor(col);
            }

            // The weekday effect can appear only for owned suits.
            SetActiveWeekEffect(have_arcana_data_ != null);
        }

        // アルカナカードのみ再設定
        public void ArcanaCardSet()
        {
            if (arcana_data_ != null)
            {
                // 新規か進化か
                ArcanaNewEvolveIcon();

                // 服投影
                UpdateMyArcanaGarmentNum(arcana_data_.suit);
            }

            // Nothing is redrawn without data, without an owned copy, or when the recorded lock
            // value already equals dispArcanaId. The NEW/evolve markers and garment count above
            // still refresh in every case where data exists.
            if (arcana_data_ == null || have_arcana_data_ == null || disp_lock_rank_ == have_arcana_data_.dispArcanaId)
            {
                return;
            }

            // ロック付きのカードを表示できるならする
            if (have_arcana_data_.dispArcanaId > 0)
            {
                int id = have_arcana_data_.dispArcanaId;
                LockArcanaCard(id);
                disp_lock_rank_ = GameSystem.arcana_manager.GetArcanaData(have_arcana_data_.dispArcanaId).rank;
            }
            else
            {
                // マックスなら通常のカード表示
                ViewArcanaCard(arcana_data_.id);
                disp_lock_rank_ = 0;
            }
        }

        //曜日効果のオブジェクトを。
        public void SetActiveWeekEffect(bool active)
        {
            if (week_effect_ == null)
            {
                return;
            }

            // 曜日チェック
            string s_date = AppGameData.temporary.login_date_.Replace("-", "/");
            DateTime dt = DateTime.Parse( s_date );
            bool week_effect = false;
            if (active == true && arcana_data_ != null)
            {
                // week_type is compared with the DayOfWeek number, where Sunday is 0 and Saturday
                // is 6.
                week_effect = (arcana_data_.week_type == (int)dt.DayOfWeek);
            }

            //曜日効果
            if (week_effect_.activeSelf != week_effect)
            {
                week_effect_.SetActive(week_effect);
            }
        }

        public void SetActiveCollider(bool active)
        {
            // The flag is only stored here. Update applies it to the collider on the next frame.
            active_collider_ = active;
        }

        //アクティブ指定、指定ないなら下を使おーね
        public void SetActiveClickScale(bool active)
        {
            icon_button_.ActiveClickScale(active);
        }

        public void SetEventUI(bool active)
        {
            vote_suit_.transform.parent.gameObject.SetActive(active);
            // When inactive both labels are blanked. When active, arcana_data_ must be non-null
            // for the suit and name lookups.
            vote_suit_.text = active == false ? string.Empty : GameSystem.arcana_manager.GetSuitData(arcana_data_.suit).name;
            vote_name_.text = active == false ? string.Empty : arcana_data_.name;

            if (active == true)
            {
                // Activating enlarges the collider to 130×210 and moves its centre to y 23.
                // Deactivating leaves the collider as it was.
                Vector3 size = collider_.size;
                size.x = 130f;
                size.y = 210f;
                collider_.size = size;

                Vector3 center = collider_.center;
                center.y = 23f;
                collider_.center = center;
            }
        }

        // 投票背景
        public void SetVoteBackground(Texture tex)
        {
            vote_bg_.transform.parent.gameObject.SetActive(true);
            vote_bg_.mainTexture = tex;
            // The Clamp wrap mode is set on the Texture object that was passed in.
            vote_bg_.mainTexture.wrapMode = TextureWrapMode.Clamp;
            vote_bg_.width  = tex.width;
            vote_bg_.height = tex.height;
        }

        // 投票数
        public void SetVoteNum(int num)
        {
            vote_label_.text = num.ToString();
        }

        //アルカナの表示ステータスを見て、新規進化をアクティブ処理
        private void ArcanaNewEvolveIcon()
        {
            // Both markers are cleared first. NEW then takes priority, so an item flagged both new
            // and evolved shows only NEW.
            new_obj_.SetActive(false);
            evolve_obj_.SetActive(false);

            if (have_arcana_data_ != null)
            {
                if (have_arcana_data_.isNew == (int)ArcanaManagerHelper.New.ON)
                {
                    new_obj_.SetActive(true);
                }
                else if (have_arcana_data_.isEvolve == (int)ArcanaManagerHelper.Evolve.ON)
                {
                    evolve_obj_.SetActive(true);
                }
            }
        }

        private void Update()
        {
            // The collider is synced with the flag from SetActiveCollider every frame.
            if (collider_.enabled != active_collider_)
            {
                collider_.enabled = active_collider_;
            }

            if (arcana_data_ == null)
            {
                return;
            }

            //レベルベースの判定を作るため
            bool active = arcana_data_ != null;
            // Repeats the button and level-base visibility from Initialize each frame, but only
            // while data is set.
            icon_button_.enabled = active;
            status_base_object_.SetActive(active == true && have_arcana_data_ != null);
        }
        #endregion
    }
}
