/*
 * Reply holding the total, free and paid amethyst counts, plus a list of deposit entries that each
 * give a date, an item name and an amount in yen.
 */
using System;
using System.Collections.Generic;

namespace API
{
    public class GetAmethystData : BaseAPIResponse
    {
        public int hasAmethyst;
        public int hasFreeAmethyst;
        public int hasPaidAmethyst;
        public List<DepositData> deposit;

        public class DepositData
        {
            public DateTime date;
            public string itemName;
            public uint yen;

        }
    }
}
