namespace Academy.BookShelf
{
    /// <summary>
    /// The story last picked from the book shelf (or set for the next battle or story): its
    /// chapter and episode. -1 for both means none.
    /// </summary>
    public class TemporaryLastBookData
    {
        public int chapter;
        public int adv_id;

        public TemporaryLastBookData(int in_chapter, int in_adv_id)
        {
            chapter = in_chapter;
            adv_id = in_adv_id;
        }
    }
}
