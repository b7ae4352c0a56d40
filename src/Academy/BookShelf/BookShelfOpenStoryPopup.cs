/*
 * Shows a confirmation popup for opening a book-shelf story, paid either with amethyst or with an
 * item, over a black fade. Open activates the root and starts one of two coroutines; each hides
 * all four buttons, fills the labels over a few frames, then binds only its own pair of buttons
 * and marks the popup opened. A press runs the caller's decide or cancel callback, closes the
 * popup, waits one frame, then runs the close callback. Close and OnDestroy stop an unfinished
 * opening coroutine and clear every button delegate.
 */
using UnityEngine;
using System.Collections;
using Academy.UI;
using System.Text;

namespace Academy.BookShelf
{
    public class BookShelfOpenStoryPopup : MonoBehaviour
    {

        //----------
        // 定数
        //----------

        private const string kSHEET_NAME = "BookShelf";



        //----------
        // Enum
        //----------

        public enum PopupType
        {
            kPopupTypeAmethyst,
            kPopupTypeItem,
        };



        //----------
        // Field
        //----------

        [SerializeField]
        private GameObject root_;

        [SerializeField]
        private GameObject amethyst_parent_;

        [SerializeField]
        private GameObject gurimoire_parent_;

        [SerializeField]
        private UILabel main_label_;

        [SerializeField]
        private UILabel amethyst_use_label_;

        [SerializeField]
        private UILabel amethyst_now_label_;

        [SerializeField]
        private UILabel gurimoire_num_label_;

        /// <summary>
        /// Holds the running opening coroutine so Close and OnDestroy can stop it; each opening
        /// coroutine sets it back to null on its last step, which is what the opening property
        /// reports.
        /// </summary>
        private IEnumerator opening_corutine_;

        [SerializeField]
        private DecisionButton amethyst_decision_;

        [SerializeField]
        private DecisionButton amethyst_cancel_;

        [SerializeField]
        private DecisionButton item_decision_;

        [SerializeField]
        private DecisionButton item_cancel_;

        [SerializeField]
        private BookShelfState state_;

        [SerializeField]
        private BookShelfController controller_;


        //----------
        // Property
        //----------

        public bool opened
        {
            // True only from the end of an opening coroutine, once buttons are bound, until Open
            // or Close resets it.
            get; private set;
        }

        public bool opening
        {
            get
            {
                return this.opening_corutine_ != null;
            }
        }



        //----------
        // Method
        //----------

        public void Open(PopupType type, ButtonTemplate.DelegateFlag decide, ButtonTemplate.DelegateFlag cancel, ButtonTemplate.DelegateFlag close)
        {
            // FadeOut
            GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);

            this.root_.SetActive(true);
            // Reset so a reopen reads as not ready until the new coroutine has bound its buttons.
            this.opened = false;

            if (type == PopupType.kPopupTypeAmethyst)
            {
                this.opening_corutine_ = this.OpenAmethystCorutine(decide, cancel, close);
            }
            else if (type == PopupType.kPopupTypeItem)
            {
                this.opening_corutine_ = this.OpenItemCorutine(decide, cancel, close);
            }

            // For a type matching neither branch, no coroutine is stored or started, so the root
            // stays active with opened false.
            if (this.opening_corutine_ != null)
            {
                this.StartCoroutine(this.opening_corutine_);
            }
        }

        /// <summary>
        /// Stopping the opening coroutine first keeps it from later binding buttons or setting
        /// opened on a hidden popup; then the back key is unrouted and all four buttons are unbound
        /// and taken out of their layer.
        /// </summary>
        public void Close()
        {
            this.opened = false;

            if (this.opening_corutine_ != null)
            {
                this.StopCoroutine(this.opening_corutine_);
                this.opening_corutine_ = null;
            }
            this.controller_.SetCallbackOfBackKey(null);

            this.amethyst_decision_.DelegateClear();
            this.amethyst_cancel_.DelegateClear();
            this.item_decision_.DelegateClear();
            this.item_cancel_.DelegateClear();
            this.amethyst_decision_.OutLayer();
            this.amethyst_cancel_.OutLayer();
            this.item_decision_.OutLayer();
            this.item_cancel_.OutLayer();

            this.root_.SetActive(false);
        }

        private IEnumerator OpenAmethystCorutine(ButtonTemplate.DelegateFlag decide, ButtonTemplate.DelegateFlag cancel, ButtonTemplate.DelegateFlag close)
        {
            this.amethyst_parent_.SetActive(true);
            this.gurimoire_parent_.SetActive(false);

            this.amethyst_decision_.DelegateClear();
            this.amethyst_cancel_.DelegateClear();
            this.item_decision_.DelegateClear();
            this.item_cancel_.DelegateClear();
            // The back key is routed to the cancel button of the layout being shown.
            this.controller_.SetCallbackOfBackKey(this.amethyst_cancel_);

            yield return 0;

            this.amethyst_decision_.OutLayer();
            this.amethyst_cancel_.OutLayer();
            this.item_decision_.OutLayer();
            this.item_cancel_.OutLayer();

            var text = GameTextBank.GameTextList.GetTable(kSHEET_NAME, "BOOK_SHELF_USE_AMETHYST").text;

            this.main_label_.text = text;
            // The cost shown is the fixed value 100, next to the user's current amethyst count; no
            // comparison between them is made here.
            this.amethyst_use_label_.text = 100.ToString();
            this.amethyst_now_label_.text = GameSystem.user.item_data.amethyst.ToString();

            yield return 0;

            // Until these lines the buttons have no delegate and are out of their layer, so
            // presses during the fill-in do nothing.
            this.amethyst_decision_.SetDelegate((int flag) =>
                {
                    this.StartCoroutine(this.OnSelectCoroutine(flag, decide, close));
                });
            this.amethyst_cancel_.SetDelegate((int flag) =>
                {
                    this.StartCoroutine(this.OnSelectCoroutine(flag, cancel, close));
                });
            this.amethyst_decision_.ResetLayer();
            this.amethyst_cancel_.ResetLayer();

            this.opened = true;
            this.opening_corutine_ = null;
        }

        private IEnumerator OpenItemCorutine(ButtonTemplate.DelegateFlag decide, ButtonTemplate.DelegateFlag cancel, ButtonTemplate.DelegateFlag close)
        {
            this.amethyst_parent_.SetActive(false);
            this.gurimoire_parent_.SetActive(true);

            this.amethyst_decision_.DelegateClear();
            this.amethyst_cancel_.DelegateClear();
            this.item_decision_.DelegateClear();
            this.item_cancel_.DelegateClear();
            this.controller_.SetCallbackOfBackKey(this.item_cancel_);

            yield return 0;

            this.amethyst_decision_.OutLayer();
            this.amethyst_cancel_.OutLayer();
            this.item_decision_.OutLayer();
            this.item_cancel_.OutLayer();

            var enemies = new StringBuilder();
            // Every enemy but the last is listed as a regular enemy; the last is treated as the
            // boss. For a list of three ids a, b, c, the builder gets "A(r), B(r), " and c becomes
            // boss_id. A one-id list lists no one, and an empty list makes GetRange throw.
            foreach (var arcana_id in this.state_.click_story_data.enemyList.GetRange(0, state_.click_story_data.enemyList.Count - 1))
            {
                enemies.Append(this.GetEnemyName(arcana_id, true) + ", ");
            }

            if (enemies.Length > 0)
            {
                // Cuts the trailing ", " at the last comma, so "A(r), B(r), " becomes "A(r),
                // B(r)"; skipped when nothing was appended.
                enemies.Remove(enemies.ToString().LastIndexOf(","), 2);
            }

            var text = string.Empty; 
            var boss_id = this.state_.click_story_data.enemyList[this.state_.click_story_data.enemyList.Count - 1];
            {
                text = GameTextBank.GameTextList.GetTable(kSHEET_NAME, "BOOK_SHELF_USE_ITEM").text;
                // The table text gets the regular enemies as {0}, the boss name with rank as {1}
                // and an empty string as {2}.
                text = string.Format(text, enemies, this.GetEnemyName(boss_id, true), string.Empty);
            }

            this.main_label_.text = text;
            this.gurimoire_num_label_.text = GameSystem.user.item_data.grimoire_key.ToString();

            yield return 0;

            this.item_decision_.SetDelegate((int flag) =>
                {
                    this.StartCoroutine(this.OnSelectCoroutine(flag, decide, close));
                });
            this.item_cancel_.SetDelegate((int flag) =>
                {
                    this.StartCoroutine(this.OnSelectCoroutine(flag, cancel, close));
                });
            this.item_decision_.ResetLayer();
            this.item_cancel_.ResetLayer();

            this.opened = true;
            this.opening_corutine_ = null;
        }

        /// <summary>
        /// The caller's result callback runs before Close hides the popup; close runs a frame
        /// later. Close stops only the opening coroutine, so this one goes on to that last step.
        /// </summary>
        private IEnumerator OnSelectCoroutine(int flag, ButtonTemplate.DelegateFlag result, ButtonTemplate.DelegateFlag close)
        {
            result(flag);

            this.Close();

            yield return 0;


            close(flag);     
        }

        /// <summary>
        /// An id of -1 or one failing CheckArcanaID yields the placeholder; otherwise the card
        /// name, with its rank string looked up by card_data.rank and added in parentheses when
        /// visible_rank is set, such as "Name(rank)".
        /// </summary>
        private string GetEnemyName(int arcana_id, bool visible_rank = false)
        {
            if (GameSystem.arcana_manager.CheckArcanaID(arcana_id) && arcana_id != -1)
            {
                var card_data = GameSystem.arcana_manager.GetArcanaData(arcana_id);
                var rank = new Academy.Common.GameData.ArcanaRankString().RankNameList;
                return card_data.name + (visible_rank ? ("(" + rank[card_data.rank] + ")") : string.Empty);
            }
            else
            {
                return "？？？？";
            }
        }



        //----------
        // MonoBehaviour
        //----------

        void Start()
        {
        }

        void Update()
        {

        }

        /// <summary>
        /// Unbinds the button lambdas that capture this popup and stops an unfinished opening
        /// coroutine; the back-key routing is not reset here.
        /// </summary>
        void OnDestroy()
        {
            this.amethyst_decision_.DelegateClear();
            this.amethyst_cancel_.DelegateClear();
            this.item_decision_.DelegateClear();
            this.item_cancel_.DelegateClear();

            if (this.opening_corutine_ != null)
            {
                this.StopCoroutine(this.opening_corutine_);
                this.opening_corutine_ = null;
            }
        }

    }
}
