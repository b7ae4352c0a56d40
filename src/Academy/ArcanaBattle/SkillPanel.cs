/*
 * Shows one skill or item as a battle command button and tracks how many of an item remain.
 * SetData makes the button look usable or not from the player's MP, whether the skill has a
 * selectable target and, for items, the stock held in the shared arcana battle container. Click
 * passes the skill id to the delegate only in the usable cases. UpdateDataBYdecrement lowers the
 * stock by one and records the use in the same container, where APIrequestSkillItem later reads
 * and resets it.
 */
using Academy;
using System.Linq;
using Academy.GameData;
using Academy.Skill;

namespace Academy.ArcanaBattle
{
    public class SkillPanel : UI.ButtonTemplate
    {
        private const string base_name_top = "btl_player_";
        private const int maxPlayerItemCounts = 99;

        [UnityEngine.SerializeField]
        private UILabel text_               = null;
        [UnityEngine.SerializeField]
        private UILabel use_mp_             = null;
        [UnityEngine.SerializeField]
        private UISprite base_sprite_       = null;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject effect_ = null;
        [UnityEngine.SerializeField]
        private UISprite effect_sprite_     = null;

        private Skill.SkillData skill_data_  = null;
        private bool is_use_mp_              = false;
        private bool is_target_              = false;
        private PlayerCommand playerCommand_ = null;

        public override void Click()
        {
            // Items with no stock ignore clicks completely, without even updating the selection
            // effect.
            if (skill_data_.playerItem && skill_data_.playerItemCount <= 0)
                    return;

            // The delegate fires only with enough MP and, for non-items, at least one selectable
            // target; items skip the target check. The selection effect refreshes either way.
            if ( is_use_mp_ && ( skill_data_.playerItem || is_target_ ) )
            {
                CallDelegate();
            }
            SetSelectEffectActive();
        }

        /// <summary>
        /// スキルデータのセット
        /// </summary>
        /// <param name="data">スキルデータ</param>
        /// <param name="mp">プレイヤーのMP</param>
        public void SetData( Skill.SkillData data, int mp, PlayerCommand playerCommand )
        {
            playerCommand_ = playerCommand;
            skill_data_ = data;

            text_.text = skill_data_.name;
            // The return flag is the skill id, so the delegate learns which skill was pressed.
            return_flag = skill_data_.id;

            use_mp_.text = "消費" + skill_data_.mp;
            ResetLayer();

            is_use_mp_ = mp >= skill_data_.mp;

            is_target_ = Skill.SkillManager.GetPlayerSelectTarget( data ).Count > 0;

            if ( data.playerItem )
            {
                // 所持している道具であればアイテム数をセット
                int itemNum = 0;
                // If no container entry matches, FirstOrDefault gives null, IndexOf returns -1 and
                // the count stays 0.
                GameData.ArcanaBattleContainer.SkillItem skillItem = AppGameData.temporary.arcana_battle_container.skillItem.Where( s => s.skillId == data.id ).FirstOrDefault();
                int getIndex = AppGameData.temporary.arcana_battle_container.skillItem.IndexOf( skillItem );
                if ( getIndex >= 0 && AppGameData.temporary.arcana_battle_container.skillItem.Count > getIndex )
                {
                    itemNum = AppGameData.temporary.arcana_battle_container.skillItem[ getIndex ].quantity;
                }

                skill_data_.playerItemCount = itemNum;

                // 画面に表示するテキストをセット
                use_mp_.text = "x" + skill_data_.playerItemCount.ToString();

                if ( 0 < data.playerItemCount )
                {
                    // The sprite name carries the skill color, for example color 3 gives
                    // btl_player_skill_03.
                    base_sprite_.spriteName = base_name_top + "skill_0" + data.color;
                    use_mp_.color = UnityEngine.Color.yellow;
                    text_.color = UnityEngine.Color.yellow;
                }
                else
                {
                    base_sprite_.spriteName = "btl_player_skillng";
                    use_mp_.color = UnityEngine.Color.gray;
                    text_.color = UnityEngine.Color.gray;
                }
            }
            else
            {
                // Non-items look usable only with both enough MP and a selectable target.
                if ( is_use_mp_ && is_target_ )
                {
                    base_sprite_.spriteName = base_name_top + "skill_0" + data.color;
                }
                else
                {
                    base_sprite_.spriteName = "btl_player_skillng";
                }
            }
            effect_sprite_.spriteName = "btl_player_skilllight_0" + data.color;
            SetSelectEffectActive();

            if ( playerCommand_.transform.GetComponent< UIPanel >() ) 
            {
                // Refreshes the command panel so the changed sprites and colors are redrawn.
                playerCommand_.transform.GetComponent< UIPanel >().Refresh();
            }

        }

        /// <summary>
        /// 使用した数だけ個数を減らして、個数が0になったらボタンを押せないようにする
        /// </summary>
        public void UpdateDataBYdecrement()
        {
                // 所持個数が無ければ戦闘には使用できないようにする
                if ( 0 >= skill_data_.playerItemCount )
                {
                    // With no stock left, neither the count nor the container entry is touched.
                    return;
                }

                // 道具なら使った分だけ減らす
                skill_data_.playerItemCount -= 1;
                // Keeps the shown count within 0..maxPlayerItemCounts, which is 99.
                skill_data_.playerItemCount = UnityEngine.Mathf.Clamp( skill_data_.playerItemCount, 0, maxPlayerItemCounts );

                // 画面に表示するテキストをセット
                use_mp_.text = "x" + skill_data_.playerItemCount.ToString();

        if ( AppGameData.temporary.arcana_battle_container.skillItem.Exists(s => s.skillId == skill_data_.id) )
                {
                    GameData.ArcanaBattleContainer.SkillItem skillItem = AppGameData.temporary.arcana_battle_container.skillItem.Where( s => s.skillId == skill_data_.id ).ToArray()[ 0 ];
                    int getIndex = AppGameData.temporary.arcana_battle_container.skillItem.IndexOf( skillItem );
                    if ( AppGameData.temporary.arcana_battle_container.skillItem.Count > getIndex )
                    {
                        // Quantity and use both change on the container entry, keeping stock and
                        // usage in step with the count on the button.
                        AppGameData.temporary.arcana_battle_container.skillItem[getIndex].quantity--;

                        // バトル終わった際のリザルトで使用した道具リストを表示する為に
                        // どの道具を何個使ったかをScene遷移しても情報を保持できるように管理しておく
                        AppGameData.temporary.arcana_battle_container.skillItem[ getIndex ].use++;
                    }

                }
        }

        /// <summary>
        /// 選択時のエフェクトの表示非表示を切り替える
        /// </summary>
        private void SetSelectEffectActive()
        {
                // The effect shows only on the panel whose skill id matches the skill currently
                // chosen in the container.
                effect_.SetActive( skill_data_.id == AppGameData.temporary.arcana_battle_container.use_player_skill );
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            text_ = null;
            use_mp_ = null;
            base_sprite_ = null;
            effect_ = null;
            skill_data_ = null;
        }
    }
}
