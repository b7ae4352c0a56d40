/*
 * Roulette reply: a capture result, the obtained and mixed arcana, and the week ID.
 */
using Academy;

namespace API
{
    public class GetRouletteResponse : BaseAPIResponse
    {
        public int captureResult;
        public MixedArcanaData getArcanaData;
        public MixedArcanaData mixedArcanaData;
        public int weekId;
    }

    public class MixedArcanaData
    {
        public int id;
        public int exp;
        public int evp;
        public int rank;
        public int suitId;
        public int number;
        public int lv;
        public int isEvolve;
        public int appearanceId;
        /// <summary>
        /// The two string fields start empty rather than null.
        /// </summary>
        public string allDispRank = string.Empty;
        public string appearanceIds = string.Empty;
    }

}
