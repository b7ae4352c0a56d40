/*
 * Shows a non-negative integer as a row of pooled UI sprites, one per digit, each named
 * sprite_name_ plus that digit character. SetNum makes sure there are enough sprites through
 * CreateNumObj. It then fills spare leading slots with zeros or the bare prefix, or hands them
 * back to their pool, and lays out and resizes the row with SortNum and Refresh. num_sprite_ and
 * sprite_list_ are filled and emptied together, and index 0 is always the rightmost digit. Sprites
 * come from the system pool or the scene pool as system_obj_ chooses, and Despown returns them the
 * same way.
 */
using UnityEngine;

//************************************************************
// namespace
//-----------------
namespace Academy.Common
{

    // NumberSprite
    // -------------------------------------------
    // [][]classification[]
    // Nonpartisanship
    // [][]overview[]
    // It is a class which manages number object
    // It displays NumberSpriteManager
    // [][]detailed description[]
    // 
    public class NumberSprite : MonoBehaviour
    {
        // enum
        // ------------------
        //  [][]classification[]
        // Local classification
        // [][]overview[]
        // It drops placement of sprite
        // [][]detailed description[]
        // 
        private enum Bymbol
        {
            Comma = 10,
            Point,
        }

        // enum
        // ------------------
        //  [][]classification[]
        // Local classification
        // [][]overview[]
        // It drops placement of sprite
        // [][]detailed description[]
        // 
        [System.Serializable]
        private enum SortType
        {
            Center,
            Left,
            Right,
        }

        /// <summary>
        /// Prefab spawned once per digit slot; CreateNumObj reads a UISprite component from each
        /// instance.
        /// </summary>
        [SerializeField]
        private Transform sprite_obj_;

        /// <summary>
        /// Right applies no shift, so the row's right edge sits at local x 0; Left moves the left
        /// edge there and Center centers the row on it, as traced in SortNum.
        /// </summary>
        [SerializeField]
        private SortType sort_type_;

        /// <summary>
        /// Prefix of every digit sprite name; SetNum appends the digit character, so prefix "num"
        /// with digit 7 gives "num7". SetSpriteName only stores it, so existing sprites keep their
        /// names until the next SetNum.
        /// </summary>
        [SerializeField]
        private string sprite_name_ = string.Empty;

        /// <summary>
        /// True takes sprites from GameSystem.system_pool_manager, false from
        /// GameSystem.scene_controller; SetNum and Despown read it again when handing sprites back.
        /// </summary>
        [SerializeField]
        private bool system_obj_;

        // @][]overview[
        // It is an interval of dropping sprite 
        [SerializeField]
        private float space_;

        /// <summary>
        /// Depth given to sprites created later; SetDepth updates it together with the existing
        /// sprites.
        /// </summary>
        [SerializeField]
        private int depth_;

        /// <summary>
        /// Only its sign is read here: when positive, spare leading slots in SetNum show zeros
        /// instead of being blanked or removed.
        /// </summary>
        [SerializeField]
        private int limit_digit_;

        /// <summary>
        /// Chooses how SetNum treats spare leading slots when limit_digit_ is not positive, and
        /// makes SortNum step indices 3, 4, 7, 8 and so on by a third of their width instead of
        /// half.
        /// </summary>
        [SerializeField]
        private bool num_comma_;

        /// <summary>
        /// When set, Start shows start_num_ without any outside call.
        /// </summary>
        [SerializeField]
        private bool start_play_;

        [SerializeField]
        private int start_num_;

        /// <summary>
        /// Digit sprites in right-to-left order; CreateNumObj appends to this and sprite_list_
        /// together and SetNum removes the same index from both, so the two lists stay
        /// index-aligned.
        /// </summary>
        private System.Collections.Generic.List<UISprite> num_sprite_ = new System.Collections.Generic.List<UISprite>();

        private System.Collections.Generic.List<UISprite> sprite_list_ = new System.Collections.Generic.List<UISprite>();

        /// <summary>
        /// Digits currently shown, including any zeros SetNum padded on; null after Despown.
        /// </summary>
        private string num_str;

        #region publicmethods
        public bool is_check;
        public bool is_battle;

        #region method

        // SetNum(int num)
        // ---------------------------
        //  [][]classification[]
        // 
        // [][]overview[]
        // It is a method which prepares necessary number of 
        // sprites
        // [][]argument[]
        // int num digits which display As for		
        // [][]return value[]
        // none
        public void SetNum(int num)
        {

            // The sign is dropped, so -42 is shown as 42.
            num_str = Mathf.Abs(num).ToString();

            //Whether there are many numbers at a time
            while (num_sprite_.Count < num_str.Length)
                CreateNumObj();

            // Slot n counts from the left: with three sprites, i=0 fills slot 2, the leftmost,
            // from num_str[0].
            for(int i=0;i < num_sprite_.Count;i++)
            {
                int n = (num_sprite_.Count-1)-i;
                // A num_str shorter than the sprite count means a spare leading slot. With three
                // sprites, the value 5 and limit_digit_ positive: i=0 makes "05" and slot 2 shows
                // 0, i=1 makes "005" and slot 1 shows 0, and i=2 no longer pads, so slot 0 shows
                // 5.
                if(num_str.Length < num_sprite_.Count
                    && limit_digit_>0)
                {
                    // Padding before indexing keeps num_str[i] in step with slot n.
                    num_str = "0" + num_str;
                    num_sprite_[n].spriteName = sprite_name_ + num_str[i];
                }
                else if(num_str.Length < (num_sprite_.Count)
                    && limit_digit_ <= 0)
                {
                    if(num_comma_)
                    {
                        // The slot shows the bare prefix with no digit, while num_str is still
                        // padded so later indices line up.
                        num_sprite_[n].spriteName = sprite_name_;
                        num_str = "0" + num_str;
                    }
                    else
                    {
                        GameObject obj = num_sprite_[n].gameObject;

                        // Removal shrinks Count, so n is recomputed from the smaller list: with
                        // three sprites and 5, slots 2 and 1 are removed in turn and slot 0 then
                        // shows 5.
                        num_sprite_.Remove(num_sprite_[n]);
                        sprite_list_.Remove(sprite_list_[n]);
                        if (system_obj_)
                            GameSystem.system_pool_manager.PoolDespown(obj.transform);
                        else
                            GameSystem.scene_controller.PoolDespown(obj.transform);

                        // Cancels the loop increment so the same i is tested against the shorter
                        // list.
                        i--;
                    }
                }
                else
                    num_sprite_[n].spriteName = sprite_name_ + num_str[i];
            }
            // SortNum replaces the provisional positions AlignmentAddObject gave new sprites.
            SortNum();
            Refresh();
        }

        // GetNum()
        // ---------------------------
        //  [][]classification[]
        // 
        // [][]overview[]
        // It is a method which acquires the number currently displayed
        // [][]argument[]
        // none
        // [][]return value[]
        // It possesses the displayed number.
        public int GetNum() { return int.Parse(num_str); }

        // SetDepth(int depth)
        // ---------------------------
        //  [][]classification[]
        // 
        // [][]overview[]
        // Depth of sprite which is displ-ing is set
        // It is a method
        // [][]argument[]
        //  It is depth of display int depth
        // [][]return value[]
        // none
        public void SetDepth(int depth)
        {
            // Stored so sprites created later by CreateNumObj get the same depth.
            depth_ = depth;
            foreach (var sprite in sprite_list_)
                sprite.depth = depth;
        }

        // void SetAlpha(float alpha)
        // ---------------------------
        //  [][]classification[]
        // 
        // [][]overview[]
        // float alpha of them touches sprites of all in the gauge
        // Value will be substituted
        // [][]argument[]
        // float alpha a substituted value
        // [][]return value[]
        // none
        public void SetAlpha(float alpha)
        {
            foreach(var sprite in sprite_list_)
                sprite.alpha = alpha;
        }

        public void SetColor(Color color)
        {
            foreach(var sprite in sprite_list_)
                sprite.color = color;
        }
        public void SetSpriteName(string sprite_name)
        {
            sprite_name_ = sprite_name;
        }
        public Vector3 EndPositon()
        {
            // Index 0 is the rightmost digit; with no sprites yet the list indexer throws.
            return sprite_list_[0].transform.localPosition;
        }

        public void SetSpriteSize(int in_w, int in_h)
        {
            for (int i = 0; i < sprite_list_.Count; i++)
                sprite_list_[i].SetDimensions(in_w, in_h);

            // Widths changed, so every position is recomputed.
            SortNum();
        }

        #endregion // method

        #region internal
        #region public method

        public void AlignmentSprites()
        {
            // Stacks every digit at the local origin; the next SortNum spreads them out again.
            foreach(var sprite in num_sprite_)
                sprite.transform.localPosition = Vector3.zero;
        }
        #endregion // public method

        #region for generic
        /// <summary>
        /// Spawns one digit sprite and appends it to both lists; it stays inactive while its layer,
        /// parent, scale, initial name (prefix plus 0), depth and size are set, and is activated
        /// last.
        /// </summary>
        private void CreateNumObj()
        {
            Transform number = null;

            if (system_obj_ == false)
                number = GameSystem.scene_controller.PoolObjectCreate(sprite_obj_);
            else
                number = GameSystem.system_pool_manager.PoolObjectCreate(sprite_obj_);

            number.gameObject.SetActive(false);
            number.gameObject.layer = this.gameObject.layer;

            number.parent = transform;
            number.localScale = Vector3.one;

            UISprite uiSprite = number.GetComponent<UISprite>();
            uiSprite.spriteName = sprite_name_ + 0;
            uiSprite.depth = depth_;
            uiSprite.MakePixelPerfect();
            
            // Must run before the Add calls, because AlignmentAddObject uses num_sprite_.Count as
            // the new sprite's index.
            AlignmentAddObject(uiSprite);
            num_sprite_.Add(uiSprite);
            sprite_list_.Add(uiSprite);

            number.gameObject.SetActive(true);
        }

        /// <summary>
        /// Lays sprites out right to left: sprite 0 is centered at -width/2, and each later sprite
        /// steps left by half the previous width, half its own and space_, while max adds up widths
        /// and gaps. Example: three sprites 20 wide with space_ 2 land at -10, -32, -54 with max
        /// 64; Left adds 64 (54, 32, 10), Center adds 32 (22, 0, -22).
        /// </summary>
        private void SortNum()
        {
            float back = 0;
            Vector3 pos = Vector3.zero;
            float max = 0;

            for (int i = 0; i < sprite_list_.Count; i++)
            {
                if (i == 0)
                {
                    max = sprite_list_[i].width;
                    pos.x  = -sprite_list_[i].width / 2;
                }
                else
                {
                    if (num_comma_)
                    {
                        // In comma mode these indices use a third of their own width in place of
                        // half, in both the step and max.
                        if (i % 4 == 3 || i % 4 == 0)
                        {
                            max += sprite_list_[i].width / 3 + space_;
                            pos.x -= back / 2 + sprite_list_[i].width / 3 + space_;
                        }
                        else
                        {
                            max += sprite_list_[i].width + space_;
                            pos.x -= back / 2 + sprite_list_[i].width / 2 + space_;
                        }
                    }
                    else
                    {
                        max += sprite_list_[i].width + space_;
                        pos.x -= back / 2 + sprite_list_[i].width / 2 + space_;
                    }
                }

                sprite_list_[i].transform.localPosition = pos;
                // The next step needs this width as back.
                back = sprite_list_[i].width;
            }

            if (sort_type_ == SortType.Left)
            {
                for (int i = 0; i < sprite_list_.Count; i++)
                {
                    Vector3 old = sprite_list_[i].transform.localPosition;
                    old.x += max;
                    sprite_list_[i].transform.localPosition = old;
                }
            }

            if (sort_type_ == SortType.Center)
            {
                for (int i = 0; i < sprite_list_.Count; i++)
                {
                    Vector3 old = sprite_list_[i].transform.localPosition;
                    old.x += max / 2;
                    sprite_list_[i].transform.localPosition = old;
                }
            }
        }

        /// <summary>
        /// Provisional position for a new sprite: the first goes to x = -width, later ones move
        /// left from their current local position by half the previous sprite's width, half their
        /// own and space_.
        /// </summary>
        private void AlignmentAddObject(UISprite sprite)
        {
            Vector3 pos = Vector3.zero;

            if (num_sprite_.Count == 0)
            {
                pos.x = -sprite.width;
                sprite.transform.localPosition = pos;
                return;
            }

            pos = sprite.transform.localPosition;
            pos.x -= (sprite_list_[num_sprite_.Count - 1].width / 2 + sprite.width / 2 + space_);
            sprite.transform.localPosition = pos;
        }

        #endregion // for generic

        public void Refresh()
        {
            foreach(var num in num_sprite_)
                num.MakePixelPerfect();

            foreach(var spr in sprite_list_)
                spr.MakePixelPerfect();
        }
        /// <summary>
        /// Returns every digit sprite to the pool system_obj_ selects, deactivates it and empties
        /// both lists, so the next SetNum starts from none. num_str becomes null, so GetNum's
        /// int.Parse throws until SetNum runs again.
        /// </summary>
        public void Despown()
        {
            for (int i = 0; i < num_sprite_.Count; i++)
            {
                if (system_obj_)
                    GameSystem.system_pool_manager.PoolDespown(num_sprite_[i].transform);
                else
                    GameSystem.scene_controller.PoolDespown(num_sprite_[i].transform);
            }
            for (int i = 0; i < sprite_list_.Count; i++)
            {
                sprite_list_[i].gameObject.SetActive(false);
            }
            sprite_list_.Clear();
            num_sprite_.Clear();
            num_str = null;
        }
        #endregion // internal

        #region engineevents
        private void Start()
        {
            if (start_play_ == false)
                return;

            SetNum(start_num_);
        }
        /// <summary>
        /// Re-applies MakePixelPerfect to the existing sprites each time the object is enabled.
        /// </summary>
        private void OnEnable()
        {
            foreach (var num in num_sprite_)
                num.MakePixelPerfect();
        }
        #endregion // engineevents
        #endregion // publicmethods
    }
}
