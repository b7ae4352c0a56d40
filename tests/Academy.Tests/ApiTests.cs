using System.Collections.Generic;
using Academy.GameData;
using Xunit;

namespace Academy.Tests
{
    /// <summary>
    /// Rules of the game data classes that the prophecy and answer screens read.
    /// </summary>
    public class ApiTests
    {
        static ProphecyAnswerData Answer(bool in_correct, params int[] in_confidence_flags)
        {
            ProphecyAnswerData answer = new ProphecyAnswerData();
            answer.answer_correct = in_correct;
            foreach (int flag in in_confidence_flags)
            {
                ProphecyAnswerData.Data bet = new ProphecyAnswerData.Data();
                bet.confidence_flag = flag;
                answer.answer_data_.Add(bet);
            }
            return answer;
        }

        [Fact]
        public void HitNeedsACorrectAnswerThatWasBetOn()
        {
            Assert.True(Answer(true, 0).CheckHit());
            Assert.False(Answer(true).CheckHit());
            Assert.False(Answer(false, 0).CheckHit());
        }

        [Fact]
        public void MissIsAWrongAnswerThatWasBetOn()
        {
            Assert.True(Answer(false, 0).CheckMiss());
            Assert.False(Answer(false).CheckMiss());
            Assert.False(Answer(true, 0).CheckMiss());
        }

        [Fact]
        public void ConfidenceCountsWhenAnyBetWasConfident()
        {
            Assert.True(Answer(false, 0, 1).IsConfidence());
            Assert.False(Answer(true, 0, 0).IsConfidence());
            Assert.False(Answer(true).IsConfidence());
        }
    }
}
