/*
 * Friend answer record with free_ride_me_, free_ride_to_ and visible_tweet_ flags, ranked by
 * AnswerUtil.SortFriendAnswerData.
 */
using API;

namespace Academy.Answer
{
    public class AnswerFriendData : FriendAnswerDataBase
    {
        // フリーライドにより情報が公開されているか
        public bool free_ride_me_;
        public bool free_ride_to_;

        // 回答をツイートしているか
        public bool visible_tweet_;
    }
}
