/*
 * Fills a confirmation dialog for a chosen skill and routes its buttons to one caller-supplied
 * delegate. SetPlayerSkillData shows a player skill's name, MP cost or item count, MP bar and
 * description. SetArcanaSkillData shows an arcana skill's name and description with either an OK
 * or a back button. Both set flag 0 for cancel and the cancel area, 1 for OK and 2 for back, and
 * point the Android back key at the cancel button. The delegate tells the choice apart only by
 * that flag.
 */
using Academy;
using Academy.UI;

namespace Academy.ArcanaBattle
{
    public class SkillConfirmation : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UIPanel panel_                      = null;

        [UnityEngine.SerializeField]
        private ButtonTemplate ok_button_           = null;
        [UnityEngine.SerializeField]
        private ButtonTemplate back_button_         = null;
        [UnityEngine.SerializeField]
        private ButtonTemplate cancel_button_       = null;
        [UnityEngine.SerializeField]
        private ButtonTemplate cancel_area_         = null;

        [UnityEngine.SerializeField]
        private UILabel skill_name_                 = null;
        [UnityEngine.SerializeField]
        private UILabel use_mp_                     = null;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject use_mp_icon_ = null;
        [UnityEngine.SerializeField]
        private UILabel use_item_                   = null;
        [UnityEngine.SerializeField]
        private UILabel text_                       = null;
        [UnityEngine.SerializeField]
        private UILabel warning_text_               = null;
        [UnityEngine.SerializeField]
        private MpBar mp_bar_                       = null;
        [UnityEngine.SerializeField]
        private AndroidBackKey android_back_key_    = null;

        private UnityEngine.GameObject mp_parent_   = null;

        /// <summary>
        /// ダイアログにプレイヤーのスキル情報をセット
        /// </summary>
        /// <param name="skill">スキルデータ</param>
        /// <param name="method">押された時の処理</param>
        public void SetPlayerSkillData( ArcanaBattleController battle, Skill.SkillData skill, ButtonTemplate.DelegateFlag method, int max_mp, int current_mp )
        {
            skill_name_.text = skill.name;
            mp_parent_ = use_mp_.transform.parent.gameObject;
            mp_parent_.SetActive( true );
            // The label reads cost over current MP, for example a cost of 15 with 40 MP shows
            // 15/40.
            use_mp_.text = string.Empty + skill.mp + "/" + current_mp;
            // The MP group is hidden only when the skill's mp is negative; a cost of 0 still shows
            // it.
            mp_parent_.SetActive( 0 <= skill.mp );
            mp_bar_.gameObject.SetActive( true );
            mp_bar_.SetData( battle );

            text_.text = skill.description;
            // Cancel and the cancel area share flag 0, so the delegate cannot tell them apart.
            cancel_button_.return_flag = 0;
            cancel_area_.return_flag = 0;
            ok_button_.return_flag = 1;

            cancel_button_.SetDelegate( method );
            cancel_area_.SetDelegate( method );
            ok_button_.SetDelegate( method );
            // OK is offered when target is 4 or more, or 0 or less, or when a HEAL_ALL skill has
            // at least one selectable target. Otherwise the player can only cancel.
            ok_button_.gameObject.SetActive( ( skill.target >= 4 || skill.target <= 0 ) || ( (int)Define.SkillMotion.Kind.HEAL_ALL == skill.type && 0 < Skill.SkillManager.GetPlayerSelectTarget( skill ).Count ) );
            if ( 10001 <= skill.id )   // 道具はスキルIDが10001以上
            {
                int itemCounts = skill.playerItemCount;
                use_mp_icon_.SetActive( false );
                use_mp_.gameObject.SetActive( false );
                // ICModelRichTextLabel組み合わせに対応
                if ( itemCounts < 10 )
                {
                    // Fewer digits get extra spaces so the label keeps the same width: 5 gives two
                    // spaces after the colon, 42 one, and 150 none.
                    use_item_.text = "所持数:  " + itemCounts + " ";
                }
                else if ( itemCounts < 100 )
                {
                    use_item_.text = "所持数: " + itemCounts + " ";
                }
                else
                {
                    use_item_.text = "所持数:" + itemCounts + " ";
                }
                use_item_.gameObject.SetActive( true );
            }
            else
            {
                // Ordinary skills show the MP cost and icon and hide the item count.
                use_mp_icon_.SetActive( true );
                use_mp_.gameObject.SetActive( true );
                use_item_.gameObject.SetActive( false );
            }
            android_back_key_.SetSendMessageObject( cancel_button_.gameObject, "OnClick" );
        }

        public void SetArcanaSkillData( int skill_id, ButtonTemplate.DelegateFlag method, bool use_skill )
        {
            Skill.SkillData skillData = Skill.SkillManager.GetSkillData( skill_id );

            #region ダイアログ

            skill_name_.text = skillData.name;

            // スキル名の文字数が10文字以上の場合は文字サイズを小さくする
            if ( 9 < skillData.name.Length )
            {
                skill_name_.fontSize = 20;
            }
            else
            {
                skill_name_.fontSize = 22;
            }

            text_.text = skillData.description;
            cancel_button_.return_flag = 0;
            cancel_area_.return_flag = 0;
            ok_button_.return_flag = 1;
            back_button_.return_flag = 2;

            cancel_button_.SetDelegate( method );
            cancel_area_.SetDelegate( method );

            // When the skill can't be used, OK is hidden and back with flag 2 is shown along with
            // a warning text, so OK cannot be pressed in that case.
            if ( use_skill )
            {
                ok_button_.SetDelegate( method );

                ok_button_.gameObject.SetActive( true );
                back_button_.gameObject.SetActive( false );

                warning_text_.text = string.Empty;
            }
            else
            {
                back_button_.SetDelegate( method );

                ok_button_.gameObject.SetActive( false );
                back_button_.gameObject.SetActive( true );

                warning_text_.text = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_TEXT_05" ).text;
            }

            android_back_key_.SetSendMessageObject( cancel_button_.gameObject, "OnClick" );

            #endregion
        }

        public int GetDepth()
        {
            if ( null == panel_ )
            {
                // Without a panel, a fixed depth of 10 is reported.
                return 10;
            }
            return panel_.depth;
        }

        void OnDestroy()
        {
            // UIButtonSEによって参照が残りSpArcanaPopupClose時の
            // delete_unusedを妨げていたのを防ぐ為に 強制的にnullで解除する
            ok_button_ = null;
            back_button_ = null;
            cancel_button_ = null;
            cancel_area_ = null;
            skill_name_ = null;
            use_mp_ = null;
            use_mp_icon_ = null;
            text_ = null;
            warning_text_ = null;
            mp_bar_ = null;
            mp_parent_ = null;
        }
    }
}
