using System.Collections.Generic;
using UnityEngine;


namespace Academy.ArcanaBattle
{
    public class BattleMember : MonoBehaviour
    {
        [SerializeField] GameObject shutter_obj_;
        [SerializeField] UILabel shuttertext_obj_;
        [SerializeField] UISprite title_spr_;

        [SerializeField] List<ArcanaBattleSelectButton> buttons_;

        /// <summary>
        /// Showing the shutter disables each button's BoxCollider so the buttons stop taking
        /// clicks, and hiding it re-enables them. The shutter label is reloaded from the "Battle"
        /// text table on every call.
        /// </summary>
        public void shutter_set(bool visible)
        {
            shutter_obj_.SetActive(visible);

            for ( int i=0; i<buttons_.Count; ++i ) {
                var btn = buttons_[i];
                var cld = btn.GetComponent<BoxCollider>();
                if (visible) {
                    cld.enabled = false;
                } else  {
                    cld.enabled = true;
                }
            }

            var text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_81").text;
            shuttertext_obj_.text = text;
        }

        public void title_set(int id)
        {
            // The id is shifted by one and zero-padded to two digits, so id 0 picks
            // "my_battle_title_01" and id 9 picks "my_battle_title_10".
            title_spr_.spriteName = string.Format("my_battle_title_{0:D2}", (1+id));
        }
    }

}
