namespace Academy.BookShelf
{
    /// <summary>
    /// One book on the shelf: the episode it opens and how it is drawn.
    /// </summary>
    public class BookData
    {
        public const int GurimoireChapterDisp = 1000;

        public int chapter_id;
        public int chapter_disp;
        public int episode_id;
        public bool is_grioire;
        public bool is_introduce;
        public BookSpriteType book_sprite_type;

        /// <summary>
        /// Builds the book of an episode. previous_status is the status of the episode before it
        /// (-1 when there is none).
        /// </summary>
        public BookData(API.Chapter in_chapter, API.Episode in_episode, int in_previous_status)
        {
            chapter_id = in_chapter.id;
            chapter_disp = in_chapter.chapterDisp;
            episode_id = in_episode.id;
            is_grioire = in_chapter.chapterDisp >= GurimoireChapterDisp;
            is_introduce = in_episode.introductionFlag == 1;
            book_sprite_type = GetSpriteType(in_episode.status, in_episode.battleFlag == 1, in_previous_status);
        }

        /// <summary>
        /// Opened books are readable. A closed book is "not readable" when the book before it is
        /// open (it can be opened next) and locked otherwise; introduction books only have the
        /// two tutorial looks.
        /// </summary>
        public BookSpriteType GetSpriteType(int in_status, bool in_battle, int in_previous_status)
        {
            bool readable = in_status != (int)BookStatus.None;
            bool next = in_previous_status < 0 || in_previous_status != (int)BookStatus.None;

            if (is_introduce)
            {
                return readable ? BookSpriteType.TUTORIAL : BookSpriteType.TUTORIAL_NOT_READABLE;
            }
            if (is_grioire)
            {
                return readable ? BookSpriteType.GURIMOIRE_READABLE
                    : (next ? BookSpriteType.GURIMOIRE_NOT_READABLE : BookSpriteType.GURIMOIRE_LOCK);
            }
            if (in_battle)
            {
                return readable ? BookSpriteType.BATTLE_READABLE
                    : (next ? BookSpriteType.BATTLE_NOT_READABLE : BookSpriteType.BATTLE_LOCK);
            }
            return readable ? BookSpriteType.ADV_READABLE
                : (next ? BookSpriteType.ADV_NOT_READABLE : BookSpriteType.ADV_LOCK);
        }
    }
}
