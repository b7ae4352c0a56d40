/*
 * Fills one row of the class activity log from a RankingLogData record. SetItem hands the record
 * to the base item, then writes the name, a short weekday timestamp and the level. It then builds
 * a message from "ClassRoom" text-table entries chosen by result.type. Types 4 and 5 also switch
 * on an extra HP or crushing-time block and blank the name or level.
 */
namespace Academy.ClassRoom
{
    public class ClassRankingLogItem : BaseItem<API.ClassRankingLogData.RankingLogData>
    {
        [UnityEngine.SerializeField]
        private UILabel name_label_;

        [UnityEngine.SerializeField]
        private UILabel time_label_;

        [UnityEngine.SerializeField]
        private UILabel level_label_;

        [UnityEngine.SerializeField]
        private UILabel message_label_;

        [UnityEngine.SerializeField]
        private UILabel big_arcana_hp_label_;

        [UnityEngine.SerializeField]
        private UILabel big_arcana_hp_title_label_;

        [UnityEngine.SerializeField]
        private UILabel crushing_time_label_;

        [UnityEngine.SerializeField]
        private UILabel crushing_time_title_label_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject big_arcana_hp_obj_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject crushing_time_obj_;

        //  ダメージがこの数値以上の場合はダメージによる色変えメッセージを表示する
        private static readonly int COLOR_CHANGE_DAMAGE = 10000;

        /// <summary>
        /// Fields are written in a fixed order: the level label is set first and cleared again by
        /// types 4 and 5. Both optional blocks are hidden before the switch so that only the
        /// matching case turns one on.
        /// </summary>
        public override void SetItem(API.ClassRankingLogData.RankingLogData in_item_data, BaseItem<API.ClassRankingLogData.RankingLogData>.PushItemDelegate in_delegate)
        {
            base.SetItem(in_item_data, in_delegate);

            name_label_.text = in_item_data.userName;

            // ParseExact needs actionTime in exactly this 24-hour form and throws otherwise; the
            // result is used as-is with no time-zone conversion.
            System.DateTime actTime = System.DateTime.ParseExact(
                                    in_item_data.actionTime, "yyyy-MM-dd HH:mm:ss", null);
            // Month, day and hour are unpadded while minutes use D2, so hour 9 and minute 5
            // display as 9:05.
            time_label_.text = string.Format("{0}/{1}({2}) {3}:{4}",
                    actTime.Month, actTime.Day, Academy.Common.TimeUtility.GetWeekToString(actTime.DayOfWeek), actTime.Hour, actTime.Minute.ToString("D2"));

            level_label_.text = GameTextBank.GameTextList.GetTable("ClassRoom", "CLASS_ROOM_TEXT_02").text + in_item_data.level.ToString();

            //  ビッグアルカナHP初期表示OFF
            big_arcana_hp_obj_.SetActive(false);
            //  ビッグアルカナ撃破時間初期表示OFF
            crushing_time_obj_.SetActive(false);

            string l_prefix = GetClassText("CLASS_ROOM_TEXT_24");

            // Rows whose userId matches the logged-in user get the CLASS_ROOM_TEXT_18 prefix
            // instead of CLASS_ROOM_TEXT_24; the same prefix is reused for the HP block in type 4.
            if(in_item_data.userId == GameSystem.user.parameter.user_id)
            {
                l_prefix = GetClassText("CLASS_ROOM_TEXT_18");
            }
            string l_message = l_prefix + in_item_data.arcanaName;

            switch (in_item_data.result.type)
            {
                case 1:
                    l_message += GetClassText("CLASS_ROOM_TEXT_08");
                    break;
                case 2:
                    // Example: damage 12000 reaches the threshold and gives TEXT_09 + TEXT_10 +
                    // "12000" + TEXT_11 + TEXT_12, while 9999 gives TEXT_09 + "9999" + TEXT_12.
                    if(in_item_data.result.damage >= COLOR_CHANGE_DAMAGE)
                    {
                        l_message += GetClassText("CLASS_ROOM_TEXT_09")
                                + GetClassText("CLASS_ROOM_TEXT_10") + in_item_data.result.damage.ToString()
                                + GetClassText("CLASS_ROOM_TEXT_11") + GetClassText("CLASS_ROOM_TEXT_12");
                    }
                    else
                    {
                        l_message += GetClassText("CLASS_ROOM_TEXT_09") + in_item_data.result.damage.ToString()
                             + GetClassText("CLASS_ROOM_TEXT_12");
                    }
                    break;
                case 3:
                    l_message += GetClassText("CLASS_ROOM_TEXT_13");
                    break;
                //  ビッグアルカナHP
                case 4:
                    l_message += GetClassText("CLASS_ROOM_TEXT_15");
                    level_label_.text = string.Empty;   //  レベルの項目を削除
                    //  ビッグアルカナHP表示ON
                    big_arcana_hp_obj_.SetActive(true);
                    big_arcana_hp_label_.text = l_prefix + in_item_data.arcanaHp + "[-]";
                    big_arcana_hp_title_label_.text = GetClassText("CLASS_ROOM_TEXT_26");
                    break;
                //  ビッグアルカナ撃破時間
                case 5:
                    // Type 5 rows are the ones ClassRoomLogRanking inserts in
                    // CalcBigArcanaCrushingTime; their crushingTime arrives as a finished string.
                    l_message += GetClassText("CLASS_ROOM_TEXT_25");

                    crushing_time_title_label_.text = GetClassText("CLASS_ROOM_TEXT_19");
                    name_label_.text = string.Empty;   //  ユーザー名の項目を削除
                    level_label_.text = string.Empty;   //  レベルの項目を削除

                    crushing_time_obj_.SetActive(true);
                    crushing_time_label_.text = in_item_data.crushingTime;

                    break;
                // Any other type keeps only the prefix and arcana name.
                default:
                    break;
            }
            // [-] is NGUI markup that ends the current color, closing any color opened by the
            // prefix or the appended texts.
            message_label_.text = l_message + "[-]";
        }

        /// <summary>
        /// Every text in the row is looked up by tag in the "ClassRoom" table.
        /// </summary>
        private string GetClassText(string in_tag)
        {
            return GameTextBank.GameTextList.GetTable("ClassRoom", in_tag).text;
        }
    }
}
