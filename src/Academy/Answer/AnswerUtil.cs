/*
 * Ranks friends' answers. GetLargestFriendAnswerData picks the strongest single FriendAnswerData
 * by power, then odds, then bet amount. The two sort methods copy their list to an array and sort
 * it strongest first by negating a comparer. That comparer puts free-ride entries on top, then
 * confident answers, larger bets and a higher correct rate. FriendAnswerDataBase carries the
 * friend and answer pair that both sort inputs share.
 */
using API;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Answer
{
    /// <summary>
    /// FriendAnswerDataを1つは持つクラスのための基底クラス。
    /// 
    /// 比較関数での比較や、配列への格納には向かない。
    /// </summary>
    public class FriendAnswerDataBase
    {
        public FriendData friend_;
        public FriendAnswerData answer_;
    }

    /// <summary>
    /// friend_, ansert_のPair
    /// 
    /// SortFriendAnswerDataPair関数での配列作成 専用
    /// 
    /// pairなので自身では拡張はしない
    /// </summary>
    public class FriendAnswerDataPair : FriendAnswerDataBase
    {
        public bool free_ride_me_;
    }


    public static class AnswerUtil
    {
        /// <summary>
        /// 最大パワーを保持するデータを取得する。
        /// </summary>
        public static FriendAnswerData GetLargestFriendAnswerData(IEnumerable<FriendAnswerData> friend_answers)
        {
            // Returns null for an empty sequence; on a tie the earlier element stays, since only a
            // strictly larger one replaces it.
            FriendAnswerData largest = null;
            foreach (var friend_answer in friend_answers)
            {
                if (largest == null || CompareFriendAnswerData(friend_answer, largest) > 0)
                {
                    largest = friend_answer;
                }
            }
            return largest;
        }

        /// <summary>
        /// パワーを比較する関数。
        /// </summary>
        private static int CompareFriendAnswerData(FriendAnswerData lhs, FriendAnswerData rhs)
        {
            // Compares power first, then odds, then bet amount; it returns 1 when lhs is stronger,
            // -1 when it is weaker, and 0 when all three match.
            int value_lhs = CalculateFriendAnswerDataValue(lhs);
            int value_rhs = CalculateFriendAnswerDataValue(rhs);

            // パワーが大きい方が強い
            if (value_lhs != value_rhs)
            {
                return value_lhs <= value_rhs ? -1 : 1;
            }

            // オッズが違う場合は、大きいほうが強い
            if (lhs.friendOds != rhs.friendOds)
            {
                return (lhs.friendOds > rhs.friendOds) ? 1 : -1;
            }

            // ベット数が違う場合は、大きいほうが強い
            if (lhs.friendAmount != rhs.friendAmount)
            {
                return (lhs.friendAmount <= rhs.friendAmount) ? -1 : 1;
            }

            return 0;
        }

        /// <summary>
        /// 解答のパワーを取得。
        /// </summary>
        public static int CalculateFriendAnswerDataValue(FriendAnswerData data)
        {
            // Power is floor(amount × multiplier × odds), and the multiplier is 2 for any
            // confident flag other than OFF. Example: amount 3 and odds 1.5 give 3 × 2 × 1.5 = 9
            // when confident; when not confident they give 4.5, floored to 4.
            return Mathf.FloorToInt(data.friendAmount * ((data.friendConfidentFlg == (int)FriendData.CONFIDENT_FLG.OFF) ? 1 : 2) * (float)data.friendOds);
        }


        public static FriendAnswerDataPair[] SortFriendAnswerDataPair(List<FriendAnswerDataPair> data)
        {
            // The list is copied, so the caller's list keeps its order; negating the comparer
            // sorts the strongest entries first. Array.Sort is not stable, so entries that compare
            // equal may come out in any order.
            FriendAnswerDataPair[] datas = data.ToArray();
            System.Array.Sort(
                datas,
                (lhs, rhs) =>
                {
                    return -CompareFriendAnswerDataPair(lhs, rhs);
                }
            );

            return datas;
        }

        /// <summary>
        /// CompareFriendAnswerData の ペア 版
        /// </summary>
        private static int CompareFriendAnswerDataPair(FriendAnswerDataPair lhs, FriendAnswerDataPair rhs)
        {
            // 自分のフリーライドを上にもってくる
            if (lhs.free_ride_me_ != rhs.free_ride_me_)
            {
                // Returns 1 when lhs has the flag, so after negation those entries come first.
                return lhs.free_ride_me_ ? 1 : -1;
            }

            // 確信が違う場合は、確信している方が強い
            if (lhs.answer_.friendConfidentFlg != rhs.answer_.friendConfidentFlg)
            {
                // Any flag value other than OFF counts as confident.
                return (lhs.answer_.friendConfidentFlg == (int)FriendData.CONFIDENT_FLG.OFF) ? -1 : 1;
            }

            // ベット数が違う場合は、大きいほうが強い
            if (lhs.answer_.friendAmount != rhs.answer_.friendAmount)
            {
                return (lhs.answer_.friendAmount <= rhs.answer_.friendAmount) ? -1 : 1;
            }

            // 正解率
            if (lhs.friend_.friendAllPercent != rhs.friend_.friendAllPercent)
            {
                return (lhs.friend_.friendAllPercent > rhs.friend_.friendAllPercent) ? 1 : -1;
            }

            return 0;
        }

        /// <summary>
        /// 友達の解答を並べ替える
        /// </summary>
        public static AnswerFriendData[] SortFriendAnswerData(List<AnswerFriendData> data, bool free_ride_me)
        {
            // free_ride_me picks the flag that puts entries on top: free_ride_me_ when true,
            // free_ride_to_ when false. The other flag is not looked at.
            AnswerFriendData[] datas = data.ToArray();
            System.Array.Sort(
                datas,
                (lhs, rhs) =>
                {
                    return -CompareFriendAnswerData(lhs, rhs, free_ride_me);
                }
            );

            return datas;
        }

        /// <summary>
        /// CompareFriendAnswerData の AnswerFriendData 版
        /// </summary>
        private static int CompareFriendAnswerData(AnswerFriendData lhs, AnswerFriendData rhs, bool free_ride_me)
        {
            // フリーライドを上にもってくる
            if (free_ride_me)
            {
                if (lhs.free_ride_me_ != rhs.free_ride_me_)
                {
                    return lhs.free_ride_me_ ? 1 : -1;
                }
            }
            else if (lhs.free_ride_to_ != rhs.free_ride_to_)
            {
                return lhs.free_ride_to_ ? 1 : -1;
            }

            // 確信が違う場合は、確信している方が強い
            if (lhs.answer_.friendConfidentFlg != rhs.answer_.friendConfidentFlg)
            {
                return (lhs.answer_.friendConfidentFlg == (int)FriendData.CONFIDENT_FLG.OFF) ? -1 : 1;
            }

            // ベット数が違う場合は、大きいほうが強い
            if (lhs.answer_.friendAmount != rhs.answer_.friendAmount)
            {
                return (lhs.answer_.friendAmount <= rhs.answer_.friendAmount) ? -1 : 1;
            }

            // 正解率
            if (lhs.friend_.friendAllPercent != rhs.friend_.friendAllPercent)
            {
                return (lhs.friend_.friendAllPercent > rhs.friend_.friendAllPercent) ? 1 : -1;
            }

            return 0;
        }
    }
}
