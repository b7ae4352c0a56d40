/*
 * Runs the player's result panel after an answer. It snapshots the user's level, exp within the
 * level, and stats, then adds the gained exp to the user data at once. The exp bar is then
 * animated from the snapshot, stepping over each level threshold and showing before→after stat
 * labels with arrows. Initialize must run first: it stores the manager, builds the level-up
 * effects and the popup value, and binds the skip button. PlayerResultStart starts a run and
 * enables Update, which calls IncreaseExp each frame until the pending exp is used up, then calls
 * LevelUpParameterView once.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.UI;
using Academy.Skill;
using CRI;

namespace Academy.Answer
{
    public class AnswerPlayerResult : MonoBehaviour
    {

        [SerializeField] UILabel exp_label_;

        [SerializeField] UIProgressBar progress_;

        [SerializeField] ButtonTemplate skip_button_object_;

        [SerializeField] UILabel mp_label_;

        [SerializeField] UILabel mp_up_label_;

        [SerializeField] UILabel pp_label_;

        [SerializeField] UILabel level_label_;

        [SerializeField] UILabel level_up_label_;

        [SerializeField] UILabel speed_label_;

        [SerializeField] UILabel speed_up_label_;

        [SerializeField] UILabel protection_label_;

        [SerializeField] UILabel protection_up_label_;

        [SerializeField] UILabel prophecy_label_;

        [SerializeField] UILabel prophecy_up_label_;

        /// <summary>
        /// Indices used by IncreaseExp: 0 level, 1 MP, 2 prophecy, 3 protection, 4 speed, so the
        /// list needs at least five entries.
        /// </summary>
        [SerializeField] List<GameObject> arrow_list_ = new List<GameObject>();

        [SerializeField] Transform effect_base_trans_;

        [SerializeField] Transform exp_value_trans_;

        [SerializeField] IncreaseValue prefab_pop_value_;

        AnswerManager manager_;

        int current_level_;

        int before_level_;

        /// <summary>
        /// Exp gained inside the current level, not the user's running total.
        /// </summary>
        int current_exp_;

        /// <summary>
        /// Exp still waiting to be animated; IncreaseExp drains it and puts back any overflow past
        /// a level threshold.
        /// </summary>
        int add_exp_;

        /// <summary>
        /// Exp added per second, set to one fifth of the current level's requirement, so one full
        /// level fills in about five seconds.
        /// </summary>
        int add_exp_speed_;

        /// <summary>
        /// Max MP taken at the latest level step; LevelUpParameterView writes it back to the user's
        /// battle parameters.
        /// </summary>
        int current_mp_;

        int before_mp_;

        GameObject levelup_text_eff_;

        GameObject levelup_flash_eff_;

        EffectDepthSet levelup_flash_depth_;

        IncreaseValue pop_value_;

        int before_speed_;

        int before_protection_;

        int before_prophecy_;

        /// <summary>
        /// Set by LevelUpParameterView so that Update calls it only once per run.
        /// </summary>
        bool is_levelup_end_;

        bool user_levelup_flag_;

        bool user_new_skill_flag_;

        /// <summary>
        /// Handle of the looping count sound; IncreaseExp stops it once no exp is left.
        /// </summary>
        CriAtomExPlayback loop_se_ = new CriAtomExPlayback();

        List<SkillData> skill_data_ = new List<SkillData>();

        /// <summary>
        /// Effects taken from the effect manager, kept so DespownCreateEffect can hand each of them
        /// back.
        /// </summary>
        List<Transform> create_trans_list_ = new List<Transform>();

        /// <summary>
        /// 初期化処理.
        /// </summary>
        public void Initialize(AnswerManager manager)
        {
            manager_ = manager;
            // The panel stays hidden until PlayerResultStart.
            gameObject.SetActive(false);

            CreateEffectSet();

            // The popup is created only once, so a repeated Initialize reuses the existing
            // instance.
            if (pop_value_ == null)
            {
                pop_value_ = Instantiate(prefab_pop_value_);
                pop_value_.transform.parent = exp_value_trans_;
                pop_value_.transform.localPosition = Vector3.zero;
                pop_value_.transform.localRotation = Quaternion.identity;
                pop_value_.transform.localScale = Vector3.one;
                pop_value_.SetFontSize(30);
                pop_value_.InitTweenPosition(20.0f);
            }

            // The delegate is cleared again in OnDestroy.
            skip_button_object_.SetDelegate(SkipLevelUp);
        }

        /// <summary>
        /// プレイヤーリザルト開始.
        /// </summary>
        public void PlayerResultStart()
        {
            if (manager_.scene_controller_.AnswerHitCheck())
            {
                levelup_flash_depth_.ReSetQueue(3014);
            }
            else
            {
                levelup_flash_depth_.ReSetQueue(3014);
            }

            gameObject.SetActive(true);
            skip_button_object_.gameObject.SetActive(true);

            loop_se_ = AtomAudioPlayer.Play("ANSWER_USER_EXP_COUNT", true, false);

            before_mp_ = GameSystem.user.battle_param.max_mp;

            current_mp_ = before_mp_;

            before_speed_ = GameSystem.user.parameter.speed;

            before_prophecy_ = GameSystem.user.parameter.prophecy;

            before_protection_ = GameSystem.user.parameter.protection;

            current_level_ = GameSystem.user.parameter.level;

            before_level_ = current_level_;

            // Row current_level_ - 1 holds the total exp needed to reach the current level.
            // Subtracting it gives progress within the level: total 1200 at a level reached at
            // 1000 gives 200.
            current_exp_ = GameSystem.user.parameter.exp - AppGameData.temporary.user_data_table[current_level_ - 1].total_exp;

            int add_exp = manager_.scene_controller_.GetAnswerExp();

            // The animation is started from the snapshot before the gain is added to the user's
            // exp, so the bar counts up from the old values.
            AddExp(add_exp);

            GameSystem.user.parameter.exp += add_exp;

            GameSystem.user.LevelReflection();

            for (int i = 0; i < arrow_list_.Count; i++)
            {
                arrow_list_[i].SetActive(false);
            }

            level_label_.text = "[000000]" + current_level_.ToString() + "[-]";
            mp_label_.text = "[000000]" + before_mp_.ToString() + "[-]";
            pp_label_.text = "[000000]" + GameSystem.user.parameter.max_pp.ToString() + "[-]";
            speed_label_.text = "[000000]" + before_speed_.ToString() + "[-]";
            protection_label_.text = "[000000]" + before_protection_.ToString() + "[-]";
            prophecy_label_.text = "[000000]" + before_prophecy_.ToString() + "[-]";

            mp_up_label_.text = string.Empty;
            level_up_label_.text = string.Empty;
            speed_up_label_.text = string.Empty;
            protection_up_label_.text = string.Empty;
            prophecy_up_label_.text = string.Empty;

            user_levelup_flag_ = false;
            user_new_skill_flag_ = false;
            skill_data_.Clear();
            // Collects the skills granted at every level above the current one, up to and
            // including the predicted level. From 4 to a predicted 6, levels 5 and 6 are checked.
            if (current_level_ < AppGameData.temporary.prediction_answer_data.prediction.user_info.level)
            {
                user_levelup_flag_ = true;
                for (int i = current_level_ + 1; i < AppGameData.temporary.prediction_answer_data.prediction.user_info.level + 1; i++)
                {
                    List<int> list_data_id = UserDataManager.GetSkill(i);
                    if (list_data_id.Count > 0)
                    {
                        user_new_skill_flag_ = true;
                        for (int j = 0; j < list_data_id.Count; j++)
                        {
                            skill_data_.Add(SkillManager.GetSkillData(list_data_id[j]));
                        }
                    }
                }
            }

            // Draws the starting bar before the first Update step.
            SetParameterBar();

            // Enabling the component lets Update drive the animation. Clearing is_levelup_end_
            // allows the finishing step to run again for this run.
            this.enabled = true;
            is_levelup_end_ = false;
        }

        public bool UserLevelUpCheck()
        {
            return user_levelup_flag_;
        }

        public bool UserNewSkillCheck()
        {
            return user_new_skill_flag_;
        }

        public List<SkillData> GetNewSkillData()
        {
            return skill_data_;
        }

        public void LevelUpEffectReset()
        {
            levelup_text_eff_.gameObject.SetActive(false);
            levelup_flash_eff_.gameObject.SetActive(false);
        }

        /// <summary>
        /// The list is emptied afterwards, but the two effect fields keep their references.
        /// </summary>
        public void DespownCreateEffect()
        {
            for (int i = 0; i < create_trans_list_.Count; i++)
            {
                create_trans_list_[i].gameObject.SetActive(true);
                manager_.scene_controller_.effect_manager.Despawn(create_trans_list_[i]);
            }
            create_trans_list_.Clear();
        }

        /// <summary>
        /// Each effect is created only while its field is still null. It is parented under
        /// effect_base_trans_ and starts hidden. The flash effect's EffectDepthSet is kept for the
        /// queue reset in PlayerResultStart.
        /// </summary>
        private void CreateEffectSet()
        {
            if (levelup_text_eff_ == null)
            {
                Transform e = manager_.scene_controller_.effect_manager.Create("ef_answer_levelup");
                e.gameObject.SetActive(false);
                e.parent = effect_base_trans_;
                e.localScale = Vector3.one;
                levelup_text_eff_ = e.gameObject;
                create_trans_list_.Add(e);
            }

            if (levelup_flash_eff_ == null)
            {
                Transform e = manager_.scene_controller_.effect_manager.Create("ef_answer_levelup_flash");
                e.gameObject.SetActive(false);
                e.parent = effect_base_trans_;
                e.localScale = Vector3.one;
                levelup_flash_eff_ = e.gameObject;
                levelup_flash_depth_ = e.GetComponent<EffectDepthSet>();
                create_trans_list_.Add(e);
            }
        }

        /// <summary>
        /// Returns the exp needed to leave current_level. The table is read at index current_level,
        /// the row after the level's own row at current_level - 1. Returns 0 at max level.
        /// </summary>
        private int GetUserDataTableExp(int current_level)
        {
            if (GameSystem.user.IsMaxLevel(current_level))
            {
                return 0;
            }

            return AppGameData.temporary.user_data_table[current_level].exp;
        }

        private void AddExp(int add_exp)
        {
            add_exp_ = add_exp;
            // For example, a requirement of 500 gives 100 exp per second.
            add_exp_speed_ = GetUserDataTableExp(current_level_) / 5;// 1秒の増加値
            pop_value_.StartMove((uint)add_exp);
        }

        /// <summary>
        /// The flag is ignored. The loop repeats IncreaseExp until it returns false, finishing the
        /// whole count at once. LevelUpParameterView is then left to the next Update because
        /// is_levelup_end_ is still false.
        /// </summary>
        private void SkipLevelUp(int flag)
        {
            pop_value_.Skip();
            while (IncreaseExp()) { }
        }

        public void SetActive(bool avtive)
        {
            gameObject.SetActive(avtive);
        }

        /// <summary>
        /// Advances one step and returns true, or returns false once add_exp_ is empty.
        /// </summary>
        bool IncreaseExp()
        {
            if (add_exp_ <= 0)
            {
                loop_se_.Stop();
                return false;
            }

            // Step size is the rate times the frame time: 100 per second at 0.016 s gives 1.6,
            // truncated to 1.
            int add_exp = (int)((float)add_exp_speed_ * Time.deltaTime);

            if (add_exp > GetUserDataTableExp(current_level_))
            {
                add_exp = GetUserDataTableExp(current_level_);
            }

            // At least 1 per step, so very small rates or frame times still make progress.
            if (add_exp <= 0)
            {
                add_exp = 1;
            }

            // Never takes more than what is left pending.
            if (add_exp_ < add_exp)
            {
                add_exp = add_exp_;
            }

            current_exp_ += add_exp;
            add_exp_ -= add_exp;

            // Once a level has been crossed, the effects are shown again on every later step.
            if (current_level_ > before_level_)
            {
                levelup_text_eff_.gameObject.SetActive(true);
                levelup_flash_eff_.gameObject.SetActive(true);
            }

            // At max level there is no requirement to fill, so any remaining exp is dropped.
            if (GameSystem.user.IsMaxLevel(current_level_))
            {
                add_exp_ = 0;
            }

            else if (current_exp_ >= GetUserDataTableExp(current_level_))
            {
                // The overflow goes back into the pending exp. With a requirement of 500, current
                // 480 and a step of 40, 20 is carried into the next level and current_exp_
                // restarts at 0.
                add_exp_ += current_exp_ - GetUserDataTableExp(current_level_);
                current_exp_ = 0;
                UserDataManager.ParameterUpdate();
                current_level_++;
                // On reaching max level, the displayed level is replaced by the user's stored
                // level and nothing more is animated.
                if (GameSystem.user.IsMaxLevel(current_level_))
                {
                    current_level_ = GameSystem.user.parameter.level;
                    add_exp_ = 0;
                }
                current_mp_ = GameSystem.user.battle_param.max_mp;
                // The speed is recomputed for the new level's requirement.
                add_exp_speed_ = GetUserDataTableExp(current_level_) / 5;
                SetParameterBar();

                // アローオン
                if (!arrow_list_[0].activeSelf)
                {
                    arrow_list_[0].SetActive(true);
                }

                // レベル更新
                level_label_.text = "[000000]" + before_level_ + "[-]";
                level_up_label_.text = "[00ffff]" + current_level_.ToString() + "[-]";

                // MP更新
                var user_data = AppGameData.temporary.user_data_table[current_level_ - 1];
                int after_mp =user_data.max_mp;
                if (before_mp_ < after_mp)
                {
                    if (!arrow_list_[1].activeSelf)
                    {
                        arrow_list_[1].SetActive(true);
                    }
                    mp_label_.text = "[000000]" + before_mp_ + "[-]";
                    mp_up_label_.text = "[00ffff]" + after_mp.ToString() + "[-]";
                }

                // すばやさ更新
                int after_speed = user_data.agi;
                if (before_speed_ < after_speed)
                {
                    if (!arrow_list_[4].activeSelf)
                    {
                        arrow_list_[4].SetActive(true);
                    }
                    speed_label_.text = "[000000]" + before_speed_ + "[-]";
                    speed_up_label_.text = "[00ffff]" + after_speed.ToString() + "[-]";
                }

                // 加護更新
                int after_protection = user_data.protection;
                if (before_protection_ < after_protection)
                {
                    if (!arrow_list_[3].activeSelf)
                    {
                        arrow_list_[3].SetActive(true);
                    }
                    protection_label_.text = "[000000]" + before_protection_ + "[-]";
                    protection_up_label_.text = "[00ffff]" + after_protection.ToString() + "[-]";
                }

                // 予言の力更新
                int after_prophecy = user_data.propecy_pow;
                if (before_prophecy_ < after_prophecy)
                {
                    if (!arrow_list_[2].activeSelf)
                    {
                        arrow_list_[2].SetActive(true);
                    }
                    prophecy_label_.text = "[000000]" + before_prophecy_ + "[-]";
                    prophecy_up_label_.text = "[00ffff]" + after_prophecy.ToString() + "[-]";
                }

                // The text effect is hidden after a level crossing unless this was the last exp.
                // In that case both effects are shown and the run finishes here, which sets
                // is_levelup_end_ so Update does not finish it again.
                levelup_text_eff_.gameObject.SetActive(false);
                if (add_exp_ == 0)
                {
                    levelup_text_eff_.gameObject.SetActive(true);
                    levelup_flash_eff_.gameObject.SetActive(true);
                    LevelUpParameterView();
                }
                AtomAudioPlayer.Play("ANSWER_USER_LEVEL_UP", false, false);
            }
            SetParameterBar();
            return true;
        }

        /// <summary>
        /// Below max level, shows "current/required" and the matching fill. At max level, shows
        /// "0/0" with a full bar.
        /// </summary>
        private void SetParameterBar()
        {
            if (!GameSystem.user.IsMaxLevel(current_level_))
            {
                exp_label_.text = string.Empty + current_exp_ + "/" + GetUserDataTableExp(current_level_);
                progress_.value = (float)current_exp_ / (float)GetUserDataTableExp(current_level_);
            }
            else
            {
                exp_label_.text = 0 + "/" + 0;
                progress_.value = 1;
            }
        }

        /// <summary>
        /// Ends the run: the level is taken back from the user data, the user's max MP is set from
        /// current_mp_, the skip button is hidden, and the manager's next-state button is enabled.
        /// </summary>
        private void LevelUpParameterView()
        {
            current_level_ = GameSystem.user.parameter.level;
            // 現在のMPを設定されたMAXのMPに設定しておく
            GameSystem.user.battle_param.max_mp = current_mp_;
            GameSystem.user.parameter.level = current_level_;
            skip_button_object_.gameObject.SetActive(false);
            manager_.NextStateButtonActive(true);
            is_levelup_end_ = true;
        }

        /// <summary>
        /// Animates while exp remains, then finishes once per run.
        /// </summary>
        void Update()
        {
            if (IncreaseExp()) { return; }
            if (!is_levelup_end_) { LevelUpParameterView(); }
        }

        /// <summary>
        /// Removes the skip delegate bound in Initialize.
        /// </summary>
        void OnDestroy()
        {
            skip_button_object_.DelegateClear();
        }
    }
}
