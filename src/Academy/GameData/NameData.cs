using System;

namespace Academy.GameData
{
    /// <summary>
    /// One row of the arcana property (name) table.
    /// </summary>
    [Serializable]
    public class NameData
    {
        public string name;
    }
}
