/*
 * Builds and animates one answer row on a prediction screen, plus the small balloon that lists the
 * friends who picked the same answer. Initialize must run first: it stores the manager, answer
 * data and friend-badge count, creates the hit and correct effects, fills the sprites and labels,
 * sets up the overlap icons and passes friend names to the balloon. After that, ListViewSet shows
 * or hides the row and starts or stops the ToggleLabel coroutine. That coroutine loops forever
 * through the stored bet entries, fading the label, flag, ticket and badge in and out. Spawned
 * effects stay in create_trans_list_ until DespownCreateEffect returns them to the effect manager.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Academy.UI;
using Academy.Prophecy;
using Academy.Common;
using Academy.GameData;

namespace Academy.Answer
{
    public class AnswerList : ButtonTemplate
    {
        private const int non_toglle_font_size_ = 24; // 非ラベル切り替え時のフォントサイズ
        private const int toglle_font_size_ = 28; // ラベル切り替え時のフォントサイズ
        private const float toglle_time_ = 1.5f; // 切り替えにかかる待機時間
        private const float fade_time_ = 0.5f; // 遷移にかかる時間

        [SerializeField]
        private UILabel ui_label_;  // 選択肢ラベル
        [SerializeField]
        private UILabel ods_label_; // オッズ表示
        [SerializeField]
        private UISprite answer_num_sprite_; // 解答番号表示
        [SerializeField]
        private UISprite flag_sprite_;  // 確信フラグ表示
        [SerializeField]
        private UISprite ticket_sprite_;  // 乗車券フラグ表示
        [SerializeField]
        private AnimationCurve label_curve_;    // アルファブレンド用アニメーションカーブ
        [SerializeField]
        private BadgeNum ride_badge_;   // 便乗者数バッジ
        [SerializeField]
        private UISprite ride_badge_sprite_; // 便乗者数アイコン
        [SerializeField]
        private UISprite overlap_sprite_;   // 他の人が選択している場合に表示するアイコン
        [SerializeField]
        private Transform overlap_root_;   // 親になるルートオブジェクト
        /// <summary>
        /// Holds the serialized template icon itself plus every clone made from it, in display
        /// order, so clones are reused across repeated Initialize calls.
        /// </summary>
        private List<UISprite> overlap_sprite_list_ = new List<UISprite>(); // 生成したアイコンをキャッシュ
        [SerializeField]
        private ButtonTemplate button_; // ボタン
        [SerializeField]
        private AnswerListFriendBalloon friend_balloon_; // 便乗しているフレンドの風船オブジェクト
        private GameObject answer_correct_loop_eff_;    // 確定通知を受信した時に回る
        private GameObject hit_object_; // 解答が確定したら回る
        private ProphecyAnswerData answer_data_; // 解答用のデータ
        /// <summary>
        /// Zero-based position of this row; every displayed number and answer id uses answer_num_ +
        /// 1.
        /// </summary>
        private int answer_num_;    // 作成順に数える用
        /// <summary>
        /// Number of friend answers on this row that name the current user as freeRideTo;
        /// ToggleLabel fades the badge in and out only when this is above zero.
        /// </summary>
        private int badge_num_; // 便乗しているフレンドの人数
        private AnswerManager manager_;
        private TweenAlpha teween_alpha_;
        /// <summary>
        /// Handle of the running ToggleLabel loop; ToggleLabel overwrites it each time it restarts
        /// itself, so ListViewSet(false) always stops the current pass.
        /// </summary>
        private Coroutine corutine_;
        /// <summary>
        /// Every effect Transform obtained from the effect manager, kept so DespownCreateEffect can
        /// hand each one back.
        /// </summary>
        private List<Transform> create_trans_list_ = new List<Transform>();

        /// <summary>
        /// ボタンクラスの参照を返す
        /// </summary>
        public ButtonTemplate button
        {
            get
            {
                return button_;
            }
        }

        /// <summary>
        /// フレンド風船クラスの参照を返す
        /// </summary>
        public AnswerListFriendBalloon friend_balloon
        {
            get
            {
                return friend_balloon_;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="manager">アンサーマネージャ</param>
        /// <param name="data">アンサーデータ</param>
        /// <param name="num">受け取った回数</param>
        /// <param name="catgory">カテゴリ</param>
        public void Initialize(AnswerManager manager, ProphecyAnswerData data, int num, int catgory)
        {
            answer_data_ = data;
            answer_num_ = num;

            int sum_badge_num = 0;
            API.PredictionAnswerList answer_table = AppGameData.temporary.prediction_answer_data;
            List<API.FriendData> friends = answer_table.prediction.friend;
            if(friends != null)
            {
                for(int id = 0; id < friends.Count; ++id)
                {
                    // Counts matching entries across all friends, not matching friends, so one
                    // friend with two qualifying answers adds 2; for row 0 only entries with
                    // friendAnserId 1 count.
                    sum_badge_num += friends[id].friendAnswers.Count(da => da.friendAnserId == (answer_num_ + 1) && da.freeRideTo == GameSystem.user.parameter.user_id);
                }
            }
            badge_num_ = sum_badge_num;
            
            // Overlap作成
            if(!overlap_sprite_list_.Exists(p => p.GetInstanceID() == overlap_sprite_.GetInstanceID()))
            {
                overlap_sprite_list_.Add(overlap_sprite_);
            }
            
            // 一度だけ入る
            if(manager_ == null)
            {
                manager_ = manager;
            }
            // アンケートの場合はオッズ表示を行わない
            if(ProphecyUtil.IsQuestionnaireProphecyCategory(catgory))
            {
                ods_label_.gameObject.SetActive(false);
            }
            else
            {
                ods_label_.gameObject.SetActive(true);
            }
            CreateEffectSet();
            // 通常非表示
            hit_object_.SetActive(false);
            ButtonDataSet();
            SetOverlapIcon();
            // Row index 0 gives return_flag 1, row 1 gives 2, and so on, so zero is never produced
            // by a row.
            button_.return_flag = 1 + num;

            // friend
            friend_balloon_.gameObject.SetActive(false); // しないと表示で軽くバグる

            List<string> friend_names = new List<string>();
            if (friends != null)
            {
                // 当たればラッキーなので「フレンドシャトル」は行わない！
                int user_id = GameSystem.user.parameter.user_id;
                int answer_id = answer_num_ + 1;
                List<FriendAnswerDataPair> friend_pair = new List<FriendAnswerDataPair>();
                foreach(API.FriendData one_friend in friends)
                {
                    // Picks one entry per friend from only the answers whose id matches this row;
                    // friends with no such entry give null and are skipped.
                    API.FriendAnswerData answer = AnswerUtil.GetLargestFriendAnswerData(one_friend.friendAnswers.Where(x => x.friendAnserId == answer_id));  // 自分と同じ解答がある場合のみ
                    if (answer != null)
                    {
                        // free_ride_me_ records whether this friend's chosen entry rides on the
                        // current user, for use by the sort below.
                        friend_pair.Add(new FriendAnswerDataPair { friend_ = one_friend, answer_ = answer, free_ride_me_ = (answer.freeRideTo == user_id) });
                    }
                }
                FriendAnswerDataPair[] sorted_friend_pair = AnswerUtil.SortFriendAnswerDataPair(friend_pair);   // 高速便優先でソート

                // The first name after sorting is the one the balloon shows in full.
                friend_names = sorted_friend_pair.Select(x => x.friend_.friendName).ToList(); // 名前をセットして
            }
            
            // 設定して 
            friend_balloon_.BalloonNameSet(friend_names);
        }

        /// <summary>
        /// リストのオンオフ
        /// </summary>
        /// <param name="active">リストオブジェクトの表示状態</param>
        public void ListViewSet(bool active)
        {
            gameObject.SetActive(active);
            // The loop is started only when there is at least one bet entry, because ToggleLabel
            // needs an entry to show.
            if (active && 0 < answer_data_.answer_data_.Count)
            {
                // パネルを表示しデータが1つ以上あったら起動
                corutine_ = StartCoroutine(ToggleLabel());
            }
            else if (!active && null != corutine_)
            {
                // パネルを非表示にしたら停止
                StopCoroutine(corutine_);
                // Clearing the handle stops a later ListViewSet(false) from stopping a coroutine
                // that has already ended.
                corutine_ = null;
            }
        }

        /// <summary>
        /// 解答エフェクトオンオフ処理
        /// ActiveでのOnとOffの切替え
        /// </summary>
        /// <param name="active">エフェクトの表示状態</param>
        public void AnswerHitEffect(bool active)
        {
            hit_object_.SetActive(active);
        }

        /// <summary>
        /// エフェクト取得
        /// </summary>
        /// <returns>エフェクトの表示状態</returns>
        public bool AnswerHitEffectGetActive()
        {
            // activeSelf reports the effect's own flag, ignoring whether its parents are active.
            return hit_object_.activeSelf;
        }

        /// <summary>
        /// 確定選択肢エフェクト
        /// </summary>
        /// <param name="active">エフェクトの表示状態</param>
        public void AnswerCorrectLoopEffectActive(bool active)
        {
            answer_correct_loop_eff_.SetActive(active);
        }

        /// <summary>
        /// 生成したエフェクトを削除
        /// </summary>
        public void DespownCreateEffect()
        {
            // 表示状態に戻してからデスポーン
            for(int ii = 0; ii < create_trans_list_.Count; ii++)
            {
                // Each effect is made active again before Despawn so the effect manager gets it
                // back in its active state.
                create_trans_list_[ii].gameObject.SetActive(true);
                manager_.scene_controller_.effect_manager.Despawn(create_trans_list_[ii]);
            }
            // The effect fields still point at the despawned objects after this, so
            // CreateEffectSet will not make new ones for this row.
            create_trans_list_.Clear();
        }

        /// <summary>
        /// エフェクト生成
        /// </summary>
        private void CreateEffectSet()
        {
            // エフェクトの作成
            if(null == hit_object_)
            {
                // Inactiveにして取得
                Transform obj = manager_.scene_controller_.effect_manager.Create("ef_answer_flameflash_00");
                // Spawned hidden and kept hidden until AnswerHitEffect turns it on.
                obj.gameObject.SetActive(false);
                // Parenting under the button sprite makes the effect follow the row; localScale is
                // reset after reparenting.
                obj.parent = ui_sprite.transform;
                obj.localScale = Vector3.one;
                hit_object_ = obj.gameObject;
                create_trans_list_.Add(obj);
            }
            // Re-centered on every Initialize, even when the effect was made earlier.
            hit_object_.transform.localPosition = Vector3.zero;
            if(null == answer_correct_loop_eff_)
            {
                // Inactiveにして取得
                Transform obj = manager_.scene_controller_.effect_manager.Create("ef_answer_flameflash_correct_00");
                obj.gameObject.SetActive(false);
                obj.parent = ui_sprite.transform;
                // This effect gets a uniform local scale of 568 instead of one, so its size in the
                // UI is set here.
                obj.localScale = new Vector3(568, 568, 568);
                obj.localPosition = Vector3.zero;
                answer_correct_loop_eff_ = obj.gameObject;
                create_trans_list_.Add(obj);
            }
            answer_correct_loop_eff_.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// ボタン上パネルのデータセット
        /// 解答番号、テキストのセット
        /// opデータ、確信度、で管理1度以上データが存在していたらpcにして
        /// </summary>
        private void ButtonDataSet()
        {
            // ラベルの色変更
            ui_label_.text = "[000000]" + answer_data_.answer_word + "[-]";
            // The two-digit format pads the number, so row 0 gives "number_question_01" and row 9
            // gives "number_question_10".
            answer_num_sprite_.spriteName = string.Format("number_question_{0:00}", answer_num_ + 1);
            ride_badge_.BadgeNumSet(badge_num_);

            SetOdsLabel();

            // The badge, flag and ticket start fully transparent so ToggleLabel can fade them in
            // from zero.
            ride_badge_sprite_.alpha = 0.0f;
            // データが無いとSP、0以上はpc、1以上はpc_sで変更
            if (0 < answer_data_.answer_data_.Count)
            {
                if (answer_data_.IsConfidence())
                {
                    SetSprite("prophecytest_choices_04");
                }
                else
                {
                    SetSprite("prophecytest_choices_00");
                }
            }
            else
            {
                SetSprite("prophecytest_choices_01");
            }
            flag_sprite_.alpha = 0.0f;
            ticket_sprite_.alpha = 0.0f;
        }

        /// <summary>
        /// オーバーラップ・アイコンのセット
        /// </summary>
        public void SetOverlapIcon()
        {
            // カテゴリ「参加型」以外は表示が別になるためそれ以外のみ実行
            if(!ProphecyUtil.IsQuestionnaireProphecyCategory(manager_.question_data))
            {
                // 参加型以外は表示する(ここだけやると明示的にActive化するまで表示されない)
                overlap_root_.gameObject.SetActive(true);
                
                // 子要素の管理
                if(manager_.question_data.onceAnswerFlag != 1)
                {
                    // 自分自身もオーバーラップに含まれているので予め調整しておく
                    int count = manager_.question_data.prediction_overlap_cnt;
                    // Clones the template until the list holds prediction_overlap_cnt icons; this
                    // runs only when onceAnswerFlag is not 1, and a larger list is never trimmed.
                    while(count > overlap_sprite_list_.Count)
                    {
                        UISprite sprite = UISprite.Instantiate(overlap_sprite_);
                        sprite.transform.parent = overlap_root_;
                        // Each clone is offset by 0.8 of its width times its index; with width 40
                        // the clone at index 2 sits at x = 64, overlapping the one before it.
                        sprite.transform.localPosition = Vector3.right * (sprite.width * 0.8f) * overlap_sprite_list_.Count; // 多少振っておく
                        sprite.transform.localRotation = Quaternion.identity;
                        sprite.transform.localScale = Vector3.one;
                        overlap_sprite_list_.Add(sprite);
                    }
                }
                
                // アイコンの表示調整
                int ods_count = ProphecyUtil.GetAnswerCount(answer_data_);
                // The first ods_count icons show this row's entries and the rest show the empty
                // sprite; answer_data_ is indexed by icon position, so ods_count must not exceed
                // its entry count.
                for(int count = 0; count < overlap_sprite_list_.Count; ++count)
                {
                    // 配当分とそうでないもののみ表示を行う
                    if(ods_count > count)
                    {
                        // 確信度
                        if(1 == answer_data_.answer_data_[count].confidence_flag)
                            overlap_sprite_list_[count].spriteName = "prophecytest_pre_02";
                        else
                            overlap_sprite_list_[count].spriteName = "prophecytest_pre_01";
                    }
                    else
                    {
                        // hit無し
                        overlap_sprite_list_[count].spriteName = "prophecytest_pre_00";
                    }
                }
            }
            else
            {
                // 参加型の場合は非表示
                overlap_root_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// コライダーオンオフセット
        /// ALL解答用に事前準備
        /// </summary>
        public void SetButtonCollider(bool enabled)
        {
            // BoxColliderを使う
            BoxCollider box_collider = button_.GetComponent<BoxCollider>();
            // Enabling adds a collider only when none exists, so an existing collider keeps its
            // size.
            if(true == enabled)
            {
                if(null == box_collider)
                {
                    box_collider = button_.gameObject.AddComponent<BoxCollider>();
                    // 画像サイズに合わせてコライダーを最適化
                    UISprite sprite = button_.GetComponent<UISprite>();
                    if(null != sprite)
                    {
                        // The collider matches the sprite's pixel size, for example 300×80, with a
                        // depth of 1.
                        box_collider.size = new Vector3(sprite.width, sprite.height, 1.0f);
                    }
                }
            }
            else
            {
                if(null != box_collider)
                {
                    // Unity's Destroy removes the component at the end of the frame, not at once.
                    Destroy(box_collider);
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Drops the effect references when the row object is destroyed; the effect objects
            // themselves are not despawned here.
            hit_object_ = null;
            answer_correct_loop_eff_ = null;
        }

        /// <summary>
        /// オッズ表示設定
        /// </summary>
        private void SetOdsLabel()
        {
            // The opening black tag is closed by the [-] appended at the end.
            ods_label_.text = "[000000]×";
            // 現在単一選択肢のみ想定しているのでオッズは必ず一つ
            string ods_string = answer_data_.odds_rate.ToString("f1");
            // 10倍以上の場合は赤文字で表示する
            if(10.0 <= answer_data_.odds_rate)
            {
                ods_string = "[ff0000]" + answer_data_.odds_rate.ToString("f1") + "[-]";
            }
            ods_label_.text += ods_string + "[-]";
        }

        /// <summary>
        /// ラベル切り替え
        /// 単体の答えを表示するか、複数存在する答えの情報を順に表示する
        /// 現在はOPの管理のみしかいないのでopのみでループ内の判定でりぶるしている
        /// 確信度、お試しフラグ、オッズorポイントを一つの塊で管理することに
        /// </summary>
        /// <returns></returns>
        private IEnumerator ToggleLabel()
        {
            // Table category used to look up the entry text format below.
            const string PROPHECY_CATEGORY = "Prophecy";

            ui_label_.fontSize = non_toglle_font_size_;
            // ラベルの色変更
            ui_label_.text = "[000000]" + answer_data_.answer_word + "[-]";

            // One pass with two entries lasts 1.5 + 0.5 + 2 × (0.5 + 1.5 + 0.5) + 0.5 = 7.5
            // seconds before it restarts.
            yield return new WaitForSeconds(toglle_time_);

            // 本体ラベル
            teween_alpha_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
            teween_alpha_.from = 1.0f;
            teween_alpha_.to = 0.0f;
            teween_alpha_.animationCurve = label_curve_;

            yield return new WaitForSeconds(fade_time_);

            if(0 < badge_num_)
            {
                // バッジ
                teween_alpha_ = TweenAlpha.Begin(ride_badge_.gameObject, fade_time_, 1.0f);
                teween_alpha_.from = 0.0f;
                teween_alpha_.to = 1.0f;
                teween_alpha_.animationCurve = label_curve_;
            }
            
            // The format receives the bet price, the bet odds and the one-based entry index as
            // arguments 0, 1 and 2.
            string text_format = GameTextBank.GameTextList.GetTable(PROPHECY_CATEGORY, "PROPHECY_ANSWER_01").text;
            // 切り替えループ
            ui_label_.fontSize = toglle_font_size_;
            for(int ii = 0; ii < answer_data_.answer_data_.Count; ii++)
            {
                // "#,0" groups thousands, so a bet of 12345 shows as "12,345"; the third argument
                // gives 1 for the first entry.
                ui_label_.text = string.Format(text_format
                                              ,answer_data_.answer_data_[ii].bet_price.ToString("#,0")
                                              ,answer_data_.answer_data_[ii].bet_odds_rate.ToString("f1")
                                              ,ii + 1 );
                // ポイント表示
                teween_alpha_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
                teween_alpha_.from = 0.0f;
                teween_alpha_.to = 1.0f;
                teween_alpha_.animationCurve = label_curve_;

                // 確信度
                if(1 == answer_data_.answer_data_[ii].confidence_flag)
                {
                    teween_alpha_ = TweenAlpha.Begin(flag_sprite_.gameObject, fade_time_, 1.0f);
                    teween_alpha_.from = 0.0f;
                    teween_alpha_.to = 1.0f;
                    teween_alpha_.animationCurve = label_curve_;
                }

                // 乗車券
                if(0 < answer_data_.answer_data_[ii].free_ride_id)
                {
                    teween_alpha_ = TweenAlpha.Begin(ticket_sprite_.gameObject, fade_time_, 1.0f);
                    teween_alpha_.from = 0.0f;
                    teween_alpha_.to = 1.0f;
                    teween_alpha_.animationCurve = label_curve_;
                }

                // 完了待ち
                yield return new WaitForSeconds(fade_time_);
                yield return new WaitForSeconds(toglle_time_);

                // ポイント非表示
                teween_alpha_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
                teween_alpha_.from = 1.0f;
                teween_alpha_.to = 0.0f;
                teween_alpha_.animationCurve = label_curve_;

                // 確信度
                if(1 == answer_data_.answer_data_[ii].confidence_flag)
                {
                    teween_alpha_ = TweenAlpha.Begin(flag_sprite_.gameObject, fade_time_, 1.0f);
                    teween_alpha_.from = 1.0f;
                    teween_alpha_.to = 0.0f;
                    teween_alpha_.animationCurve = label_curve_;
                }
                
                // 乗車券
                if(0 < answer_data_.answer_data_[ii].free_ride_id)
                {
                    teween_alpha_ = TweenAlpha.Begin(ticket_sprite_.gameObject, fade_time_, 1.0f);
                    teween_alpha_.from = 1.0f;
                    teween_alpha_.to = 0.0f;
                    teween_alpha_.animationCurve = label_curve_;
                }
                
                // バッジ上二つは必ず見えないので
                // 最後の場合は見えなくする
                if(0 < badge_num_)
                {
                    // The badge fades out only after the last entry, so it stays visible through
                    // every entry of the pass.
                    if(ii == (answer_data_.answer_data_.Count - 1))
                    {
                        teween_alpha_ = TweenAlpha.Begin(ride_badge_.gameObject, fade_time_, 1.0f);
                        teween_alpha_.from = 1.0f;
                        teween_alpha_.to = 0.0f;
                        teween_alpha_.animationCurve = label_curve_;
                    }
                }
                // This wait lets the fade-out finish before the next entry's text replaces the
                // label.
                yield return new WaitForSeconds(fade_time_);
            }

            ui_label_.fontSize = non_toglle_font_size_;
            // ラベルの色変更
            ui_label_.text = "[000000]" + answer_data_.answer_word + "[-]";

            // 本体ラベル
            teween_alpha_ = TweenAlpha.Begin(ui_label_.gameObject, fade_time_, 1.0f);
            teween_alpha_.from = 0.0f;
            teween_alpha_.to = 1.0f;
            teween_alpha_.animationCurve = label_curve_;

            yield return new WaitForSeconds(fade_time_);

            // Restarts by starting a fresh coroutine and storing its handle, so the loop runs
            // until ListViewSet(false) or the object being disabled stops it.
            corutine_ = StartCoroutine(ToggleLabel());
        }
    }
    // ---- friend 

    public class AnswerListFriendBalloon : MonoBehaviour
    {
        [SerializeField] private UILabel label_ = null;

        /// <summary>
        /// With no names the label is emptied, which later makes BalloonActive keep the balloon
        /// hidden.
        /// </summary>
        public void BalloonNameSet(List<string> friend_names)
        {
            if(null == friend_names || 0 == friend_names.Count)
            {
                label_.text = string.Empty;
                return;
            }

            string other_text = string.Empty;
            // With three names the label shows the first name followed by PROPHECY_FRIEND_01
            // formatted with 2; with one name only that name is shown.
            if(2 <= friend_names.Count)
            {
                other_text = string.Format(GameTextBank.GameTextList.GetTable("Prophecy", "PROPHECY_FRIEND_01").text
                                            , friend_names.Count - 1);
            }

            label_.text = string.Format("{0}{1}", friend_names[0], other_text);
        }

        public void BalloonActive(bool active)
        {
            // An empty label hides the balloon whatever value active has.
            if(0 >= label_.text.Length)
            {
                gameObject.SetActive(false);
                return;
            }

            if (true == active)
            {
                gameObject.SetActive(true);
                transform.localScale = Vector3.one;
                Hashtable param = new Hashtable();
                param.Clear();
                param.Add("islocal", true);
                param.Add("scale", Vector3.zero);
                param.Add("time", 0.2f);
                param.Add("easetype", iTween.EaseType.easeOutQuint);
                // iTween.ScaleFrom animates from the given zero scale back to the current scale of
                // one, so the balloon pops open.
                iTween.ScaleFrom(gameObject, param);

            }
            else
            {
                // The object is kept active during the closing animation, because iTween only runs
                // on active objects.
                gameObject.SetActive(true);
                transform.localScale = Vector3.zero;
                Hashtable param = new Hashtable();
                param.Clear();
                param.Add("islocal", true);
                param.Add("scale", Vector3.one);
                param.Add("time", 0.2f);
                param.Add("easetype", iTween.EaseType.easeOutQuint);
                param.Add("oncomplete", "BalloonActiveEnd");
                param.Add("oncompletetarget", gameObject);
                // Animates from scale one down to the current zero scale, and then calls
                // BalloonActiveEnd on this object.
                iTween.ScaleFrom(gameObject, param);
            }
        }

        private void BalloonActiveEnd()
        {
            // Scale is reset to one before hiding so the next opening animation starts from its
            // usual size.
            gameObject.transform.localScale = Vector3.one;
            gameObject.SetActive(false);
        }
    }
}
