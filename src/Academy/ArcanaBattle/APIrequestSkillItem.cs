/*
 * Collects the per-item use counts kept in the shared arcana battle container into request
 * entries, and zeroes those counts afterwards. SetPostSkillItem reads the use values that
 * SkillPanel.UpdateDataBYdecrement increments, so UsedItemCountReset has to run only after the
 * list is built, or those counts are lost.
 */
using API;
using System.Collections.Generic;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
    public class APIrequestSkillItem
    {
        /// <summary>
        /// 使用した道具IDと使用数のセット
        /// </summary>
        /// <param name="skillItemData">道具情報</param>
        public List<SkillItemData> SetPostSkillItem(List<SkillItemData> skillItemData)
        {
            // With a null item list the caller's list comes back unchanged. Entries are appended
            // to the passed list rather than a new one, so any entries it already holds stay in
            // front.
            if ( AppGameData.temporary.arcana_battle_container.skillItem != null )
                {
                    // 使用数が０も含め道具の数だけループ
                    int length = AppGameData.temporary.arcana_battle_container.skillItem.Count;
                    for ( int i = 0; i < length; i++ )
                    {
                        // 使用数が 1以上 ならリストに入れる
                        if ( 0 < AppGameData.temporary.arcana_battle_container.skillItem[i].use )
                        {
                            SkillItemData skillItem = new SkillItemData();
                            skillItem.id = AppGameData.temporary.arcana_battle_container.skillItem[i].itemId;
                            skillItem.use = AppGameData.temporary.arcana_battle_container.skillItem[i].use;
                            skillItemData.Add( skillItem );
                        }
                    }
                }
            return skillItemData;
        }

        /// <summary>
        /// 道具ごとの使用数をリセット
        /// </summary>
        public void UsedItemCountReset()
        {
            if ( AppGameData.temporary.arcana_battle_container.skillItem != null )
                {
                    // 使用数が０も含め道具の数だけループ
                    int length = AppGameData.temporary.arcana_battle_container.skillItem.Count;
                    for ( int i = 0; i < length; i++ )
                    {
                        // Only use is cleared; quantity keeps the remaining stock.
                        AppGameData.temporary.arcana_battle_container.skillItem [i].use = 0;
                    }
                }
        }
    }
}
