namespace Academy.BookShelf
{
    /// <summary>
    /// What the read-end popup shows for one chapter: the chapter and the reward it gave.
    /// </summary>
    public class BookShelfData
    {
        public int chapterDisp;
        public string chapterTitle;
        public string rewardName;
        public int rewardQuantity;
        public int rewardType;
    }
}
