using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Academy.Common;
using Academy.UI;

namespace Academy.BookShelf
{
    /// <summary>
    /// The book shelf scene: sorts the player's chapters onto the story, tutorial and grimoire
    /// shelves, counts their unread books, and hands the picked book and scene changes to the
    /// state machine.
    /// </summary>
    public class BookShelfController : SceneControllerBase
    {
        /// <summary>
        /// Chapters 0 and 999 are the tutorial, 1000 and above the grimoire.
        /// </summary>
        public const int TutorialChapterDisp = 0;
        public const int TutorialExChapterDisp = 999;

        [SerializeField]
        private BookShelfState state_ = null;

        [SerializeField]
        private AndroidBackKey android_back_key_ = null;

        public BookData click_book_data { get; private set; }

        public int click_chapter_id { get; private set; }

        public int click_chapter_disp { get; private set; }

        public SceneName to_scene { get; private set; }

        private IEnumerable<API.Chapter> chapters
        {
            get { return GameSystem.user.story_data.chapters_info_; }
        }

        public IEnumerable<API.Chapter> story_chapters
        {
            get { return chapters.Where(p => !IsTutorialChapter(p) && p.chapterDisp < BookData.GurimoireChapterDisp); }
        }

        public IEnumerable<API.Chapter> tutorial_chapters
        {
            get { return chapters.Where(p => IsTutorialChapter(p)); }
        }

        public IEnumerable<API.Chapter> special_chapters
        {
            get { return chapters.Where(p => p.chapterDisp >= BookData.GurimoireChapterDisp); }
        }

        /// <summary>
        /// True once a grimoire book has been opened.
        /// </summary>
        public bool IsReleaseSpStory
        {
            get { return special_chapters.Any(p => p.storys.Any(e => e.status != (int)BookStatus.None)); }
        }

        public int GetUnreadStoryCount()
        {
            return GetUnreadCount(story_chapters);
        }

        public int GetUnreadTutorialCount()
        {
            return GetUnreadCount(tutorial_chapters);
        }

        public int GetUnreadSpecialCount()
        {
            return GetUnreadCount(special_chapters);
        }

        public IEnumerator LoadAtlas()
        {
            // Reattaches by name the atlas of every sprite that has none.
            List<UISprite> active_ui_sprites = new List<UISprite>(FindObjectsOfType<UISprite>());
            foreach (var ui_sprite in active_ui_sprites.FindAll(_ => _.atlas == null))
            {
                ui_sprite.SetAtlasFromName();
            }
            yield return 0;
        }

        /// <summary>
        /// Leaves for in_scene once the fade-out ends. in_argument is kept for the callers; the
        /// change itself takes only the scene.
        /// </summary>
        public void StartChangeScene(SceneName in_scene, int in_argument = 0)
        {
            to_scene = in_scene;
            state_.SetState<BookShelfState.StartChangeSceneState>();
        }

        /// <summary>
        /// Makes the back key press in_button; null leaves the back key without a target.
        /// </summary>
        public void SetCallbackOfBackKey(DecisionButton in_button)
        {
            android_back_key_.SetSendMessageObject(in_button != null ? in_button.gameObject : null, "OnClick");
        }

        /// <summary>
        /// The shelf's book tap: remembers the book and its chapter and starts the selection.
        /// </summary>
        public void SelectBook(API.Chapter in_chapter, BookData in_book)
        {
            click_chapter_id = in_chapter.id;
            click_chapter_disp = in_chapter.chapterDisp;
            click_book_data = in_book;
            state_.SetState<BookShelfState.BookSelectState>();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            click_book_data = null;
            state_ = null;
            android_back_key_ = null;
        }

        private static bool IsTutorialChapter(API.Chapter in_chapter)
        {
            return in_chapter.chapterDisp == TutorialChapterDisp || in_chapter.chapterDisp == TutorialExChapterDisp;
        }

        private static int GetUnreadCount(IEnumerable<API.Chapter> in_chapters)
        {
            return in_chapters.Sum(p => p.storys.Count(e => e.status == (int)BookStatus.Open));
        }
    }
}
