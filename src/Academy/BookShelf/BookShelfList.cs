using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Academy.UI;

namespace Academy.BookShelf
{
    /// <summary>
    /// The scrolling shelf: one row per chapter with its title and a book per episode. Tapping a
    /// book hands it to the controller.
    /// </summary>
    public class BookShelfList : MonoBehaviour
    {
        /// <summary>
        /// A chapter row and the books on it.
        /// </summary>
        class ShelfRow
        {
            public API.Chapter chapter_;
            public Transform trans_;
            public List<BookData> books_ = new List<BookData>();
            public List<UISprite> sprites_ = new List<UISprite>();
        }

        [SerializeField]
        private BookShelfController controller_ = null;
        [SerializeField]
        private UIScrollView scroll_view_ = null;
        [SerializeField]
        private UITable table_ = null;
        // A chapter row: a UILabel for the title and a UIGrid for the books.
        [SerializeField]
        private Transform shelf_prefab_ = null;
        // A book: a DecisionButton with its UISprite.
        [SerializeField]
        private Transform book_prefab_ = null;
        [SerializeField]
        private string book_sprite_format_ = "bookshelf_book_{0:00}";

        private List<ShelfRow> rows_ = new List<ShelfRow>();
        private List<Transform> books_ = new List<Transform>();

        public void Initialize()
        {
            controller_.PrefabPoolCreate(new PathologicalGames.PrefabPool(shelf_prefab_));
            controller_.PrefabPoolCreate(new PathologicalGames.PrefabPool(book_prefab_));
        }

        /// <summary>
        /// Lays out the given chapters, each episode's book after the one before it.
        /// </summary>
        public void Setup(List<API.Chapter> in_chapters)
        {
            foreach (API.Chapter chapter in in_chapters)
            {
                ShelfRow row = new ShelfRow();
                row.chapter_ = chapter;
                row.trans_ = controller_.PoolObjectCreate(shelf_prefab_);
                row.trans_.parent = table_.transform;
                row.trans_.localScale = Vector3.one;
                row.trans_.GetComponentInChildren<UILabel>().text = chapter.chapterTitle;

                UIGrid grid = row.trans_.GetComponentInChildren<UIGrid>();
                int previous_status = -1;
                foreach (API.Episode episode in chapter.storys)
                {
                    BookData book = new BookData(chapter, episode, previous_status);
                    previous_status = episode.status;

                    Transform book_trans = controller_.PoolObjectCreate(book_prefab_);
                    book_trans.parent = grid.transform;
                    book_trans.localScale = Vector3.one;

                    UISprite sprite = book_trans.GetComponentInChildren<UISprite>();
                    sprite.spriteName = string.Format(book_sprite_format_, (int)book.book_sprite_type);

                    DecisionButton button = book_trans.GetComponent<DecisionButton>();
                    button.SetDelegate(OnClickBook);
                    button.return_flag = books_.Count;

                    row.books_.Add(book);
                    row.sprites_.Add(sprite);
                    books_.Add(book_trans);
                }
                grid.Reposition();
                rows_.Add(row);
            }
            table_.Reposition();
        }

        /// <summary>
        /// Returns every row and book to the pool, then waits a frame for the pool to take them.
        /// </summary>
        public IEnumerator Clear()
        {
            foreach (Transform book in books_)
            {
                book.GetComponent<DecisionButton>().DelegateClear();
                controller_.PoolDespown(book);
            }
            foreach (ShelfRow row in rows_)
            {
                controller_.PoolDespown(row.trans_);
            }
            books_.Clear();
            rows_.Clear();
            yield return 0;
        }

        public void ResetPosition()
        {
            scroll_view_.ResetPosition();
        }

        /// <summary>
        /// When the shelf is kept on return, scrolls to the chapter of the last picked book;
        /// otherwise starts at the top.
        /// </summary>
        public void InitScrollPosition()
        {
            scroll_view_.ResetPosition();

            TemporaryLastBookData last = AppGameData.temporary.last_select_book_data_;
            if (!AppGameData.temporary.fix_book_shelf_scroll_ || last == null || rows_.Count < 2)
            {
                return;
            }
            int index = rows_.FindIndex(p => p.chapter_.chapterDisp == last.chapter);
            if (index > 0)
            {
                scroll_view_.SetDragAmount(0f, (float)index / (rows_.Count - 1), false);
            }
        }

        /// <summary>
        /// Redraws the chapter's books after an episode of it was opened; the caller has already
        /// marked the episode open, so the book after it also turns into the one to open next.
        /// </summary>
        public void OpenBook(int in_chapter_disp, int in_episode_id)
        {
            ShelfRow row = rows_.Find(p => p.chapter_.chapterDisp == in_chapter_disp);
            if (row == null || !row.books_.Exists(p => p.episode_id == in_episode_id))
            {
                return;
            }
            int previous_status = -1;
            for (int i = 0; i < row.books_.Count; i++)
            {
                BookData book = row.books_[i];
                API.Episode episode = row.chapter_.storys.Find(p => p.id == book.episode_id);
                book.book_sprite_type = book.GetSpriteType(episode.status, episode.battleFlag == 1, previous_status);
                row.sprites_[i].spriteName = string.Format(book_sprite_format_, (int)book.book_sprite_type);
                previous_status = episode.status;
            }
        }

        public string GetCapterTitle(int in_chapter_disp)
        {
            API.Chapter chapter = GameSystem.user.story_data.chapters_info_.Find(p => p.chapterDisp == in_chapter_disp);
            return chapter != null ? chapter.chapterTitle : string.Empty;
        }

        private void OnClickBook(int in_index)
        {
            int count = 0;
            foreach (ShelfRow row in rows_)
            {
                if (in_index < count + row.books_.Count)
                {
                    controller_.SelectBook(row.chapter_, row.books_[in_index - count]);
                    return;
                }
                count += row.books_.Count;
            }
        }

        void OnDestroy()
        {
            rows_.Clear();
            books_.Clear();
            controller_ = null;
        }
    }
}
