/*
 * Manages the degree-selection panel. Initialize builds one DegreeData list for each consonant_id
 * from 0 to 9, sorts each by sort_id, puts a placeholder row with id -1 in front and flags
 * equipped entries. degree_list_page_num picks the list. CreateDegreeList restyles that list's
 * placeholder for the slot in selection_border_num and then hands the list to DegreeList.
 * DegreeList calls back into select_degree_name, select_degree_detail and SetSelectButton as rows
 * are pressed. Initialize must run before CreateDegreeList, because degree_list_list_ stays empty
 * until then.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Academy.UI;
using Academy.Common;
using Academy.GameData;

namespace Academy.CharacterDetail
{
	public class DegreeController : CharacterDetailBase
	{
		/// <summary>
		/// Count of consonant_id groups; also the page count given to page_num_list_ and the upper
		/// bound of degree_list_page_num.
		/// </summary>
		const int PAGE_MAX = 10;

		[SerializeField] UILabel select_degree_name_; // 選択称号名
		[SerializeField] UILabel select_degree_detail_; // 選択称号説明
        [SerializeField] UILabel none_label_;
        [SerializeField] Color select_color_ = Color.white;
        [SerializeField] UISprite the_row_of_hiragana_sprite_;
        [SerializeField] GameObject none_label_obj_;
        [SerializeField] Academy.Common.PageNumList page_num_list_;
        [SerializeField] Academy.UI.DecisionButton select_button_;  // 選択ボタン
        [SerializeField] Academy.UI.DecisionButton cancel_button_; // キャンセルボタン
        [SerializeField] Academy.Common.MoveCurveAnimation degree_move_;
        [SerializeField] DegreeList degree_list_;
        [SerializeField] DegreeItem degree_item_prefab_;
        /// <summary>
        /// Initialize appends PAGE_MAX lists, one per consonant_id; an empty list marks a page with
        /// no degrees.
        /// </summary>
        List<List<DegreeData>> degree_list_list_ = new List<List<DegreeData>>(); // 称号用のdataList
        ButtonTemplate.DelegateFlag push_select_;
        int degree_list_page_num_;

		public Academy.Common.MoveCurveAnimation degree_move{get{return degree_move_;}}
       
		public Academy.Common.PageNumList page_num_list{get{return page_num_list_;}}
        public DegreeList degree_list { get { return degree_list_; } }
        public int degree_list_page_num
        {
            get { return degree_list_page_num_; }
            set
            {
                // Out-of-range values are clamped, not rejected, to the indexes 0 to 9 that
                // degree_list_list_ holds.
                if (value < 0)
                {
                    degree_list_page_num_ = 0;
                }
                else if (value > (int)PAGE_MAX - 1)
                {
                    degree_list_page_num_ = (int)PAGE_MAX - 1;
                }
                else
                {
                    degree_list_page_num_ = value;
                }
                // The sprite is refreshed on every set, clamped or not: setting 12 stores 9 and
                // shows sprite 09.
                UpdateTheRowOfHiraganaSprite();
            }
        }
		public string select_degree_name
		{
			set
			{
				Common.Utility.SetTextAndColor(select_degree_name_, value, select_color_, true);
			}
			get{ 
                return select_degree_name_.text;
            }
		}
        public string select_degree_detail { set { select_degree_detail_.text = value; } }
        /// <summary>
        /// Index into the user's equipped degree_id list for the slot being edited; slot 0 is the
        /// main slot, which cannot be emptied.
        /// </summary>
        public int selection_border_num { set; get; }

        public ButtonTemplate.DelegateFlag push_select
        {
            set { push_select_ = value; }
            get { return push_select_; }
        }

        public Academy.UI.DecisionButton cancel_button { get { return cancel_button_; } }

		public override void Initialize()
		{
			// Shows the no-degree text from the MyRoom table until a row is pressed.
			select_degree_name = GameTextBank.GameTextList.GetTable("MyRoom", "NON_DEGREE_NAME").text;
			select_degree_detail_.text = string.Empty;
			none_label_.text = "称号がありません";

			transform.localPosition = new Vector3(-550.0f, -35.0f);
			transform.localScale = new Vector3(1.0f, 1.0f);
            
            // The page indicator is built with PAGE_MAX entries and set to the current page before
            // its header sprite is drawn.
            page_num_list_.Initialize((int)PAGE_MAX);
            page_num_list_.IconSpriteSet(3);
            page_num_list_.SetPageNum(degree_list_page_num_, false);
            UpdateTheRowOfHiraganaSprite();

            degree_list_.Init<DegreeItem>(degree_item_prefab_);

            // 装備対象の称号IDリストを追加する
            var user_equip_degree_list = GameSystem.user.parameter.degree_list.degree_id;
            // Marks each master entry whose id appears in the user's equipped id list;
            // UpdateDegreeEquipment later recomputes the flag on the grouped lists.
            for (int i = 0; i < user_equip_degree_list.Count; i++)
            {
                List<DegreeData> equip_degree_list = GameSystem.degree_list_data.GetDegreeDataList().Where(p => p.id == user_equip_degree_list[i]).ToList();
                foreach (DegreeData equip_degree in equip_degree_list)
                {
                    equip_degree.is_equipment = true;
                }
            }
            
            // ユーザーの持っている称号リストを追加する
            for (int i = 0; i < (int)PAGE_MAX; i++)
            {
                // Groups the master list by consonant_id, so page i shows only degrees with that
                // id.
                List<DegreeData> _degree_data_list = GameSystem.degree_list_data.GetDegreeDataList().Where(d => d.consonant_id == i).ToList();

                // スクロールリストで彼らに合わせて最初に空のデータを作成する
                if(_degree_data_list != null && _degree_data_list.Count() > 0)
                { 
                    _degree_data_list.Sort((a, b) => a.sort_id - b.sort_id);

                    // The placeholder with id -1 stands for removing the slot's degree; its name
                    // carries NGUI color markup that CreateDegreeList rewrites per slot.
                    DegreeData odata = new DegreeData();
                    odata.id = -1;
                    odata.name = "[000000] (はずす) [-]";
                    _degree_data_list.Insert(0, odata);
                }

                degree_list_list_.Add(_degree_data_list);
            }

            // Recomputes is_equipment on the grouped lists against the user's equipped ids.
            UpdateDegreeEquipment();

            // The select button starts disabled until DegreeList enables it for a choosable row.
            SetSelectButton(null);
		}

        /// <summary>
        /// 称号リストを生成
        /// </summary>
        public void CreateDegreeList()
        {
            // An empty page shows none_label_obj_ and skips building rows.
            bool is_none = degree_list_list_[degree_list_page_num_] == null || degree_list_list_[degree_list_page_num_].Count <= 0;
            none_label_obj_.SetActive(is_none);
            if (is_none)
                return;

            DegreeData _degree = new DegreeData();

            if (degree_list_list_[degree_list_page_num_].Count > 0)
            {
                // Index 0 is the placeholder inserted in Initialize. DegreeData is a reference
                // type, so the name and flag edits below restyle that row in the list itself.
                _degree = degree_list_list_[this.degree_list_page_num_][0];
            }
            
            _degree.name = "[000000] (はずす) [-]";
            // Red marks an empty slot, where the user's degree_id at selection_border_num is -1.
            // Any other value gets black and a disabled select button.
            if (GameSystem.user.parameter.degree_list.degree_id[selection_border_num] == -1) // 称号装備無し
            {
                _degree.name = "[ff0000] (はずす) [-]";
            }

            else
            {
                _degree.name = "[000000] (はずす) [-]";
                SetSelectButton(null);
            }
			
            _degree.is_main_degree = false;
            // The main slot, 0, overrides both colors with grey and sets is_main_degree, which
            // DegreeItem uses to apply OutLayer to the row.
            if (selection_border_num == 0)
            {
                _degree.name = "[808080] (はずす) [-]";
                _degree.is_main_degree = true;
            }

            else
            {
                _degree.is_main_degree = false;
            }

            // Hands DegreeList a new List holding the same entries, then resets the scroll
            // position and refreshes the items.
            degree_list_.CreateList(degree_list_list_[degree_list_page_num_].ToList());
            degree_list_.ResetPosition();
            degree_list_.UpdateListItem();
        }


        /// <summary>
        /// 称号装備更新
        /// </summary>
        public void UpdateDegreeEquipment()
        {
            // ユーザーの持っている称号リストを更新する
            for (int i = 0; i < degree_list_list_.Count; i++)
            {
                List<DegreeData> _degree_data_list = degree_list_list_[i];
                for (int j = 0; j < degree_list_list_[i].Count; j++)
                {
                    DegreeData data = _degree_data_list[j];
                    // For each entry the placeholder breaks at once and keeps its flag, a match
                    // sets true and stops, and each miss sets false. Example: equipped ids [5, 8]
                    // and an entry with id 8 give false at k = 0, then true at k = 1. With no
                    // equipped ids the flag is left as it was.
                    for (int k = 0; k < GameSystem.user.parameter.degree_list.degree_id.Count; k++)
                    {
                        if (data.id == -1)
                        {
                            break;
                        }
                        else if (data.id == GameSystem.user.parameter.degree_list.degree_id[k])
                        {
                            data.is_equipment = true;
                            break;
                        }

                        else
                        {
                            data.is_equipment = false;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// 称号リストを削除
        /// </summary>
        public void DestoryDegreeList()
        {
            // Despawns the row objects and clears the item list; degree_list_list_ is kept, so
            // CreateDegreeList can rebuild any page.
            degree_list_.AllDespown();
            degree_list_.ItemListClear();
        }

        public void SetSelectButton(ButtonTemplate.DelegateFlag in_push)
        {
            select_button_.SetDelegate(in_push);
            // A non-null delegate enables the button with sprite my_decision_00; null disables it
            // with OutLayer and sprite my_decision_01.
            if (in_push != null)
            {
                select_button_.ResetLayer();
                select_button_.SetSprite("my_decision_00");
            }
            else
            {
                select_button_.OutLayer();
                select_button_.SetSprite("my_decision_01");
            }
        }

        public void ScrollBarAlphaReset()
        {
            // Hides the bar only for an empty page; for other pages its alpha is left untouched.
            if (degree_list_list_[degree_list_page_num_] == null || degree_list_list_[degree_list_page_num_].Count <= 0)
                degree_list_.scroll_bar.alpha = 0.0f;  // スクロールバーを全透明にして表示案件
        }

        public override void Release()
		{
			// Releasing only restores the header's sort order to 0.
			GameSystem.header.SetHeaderSortOrder(0);
		}
        
        void UpdateTheRowOfHiraganaSprite()
        {
            // The sprite name ends with the page number padded to two digits, so page 3 gives
            // myroom_listnm_03.
            the_row_of_hiragana_sprite_.spriteName = "myroom_listnm_"+this.degree_list_page_num.ToString("D2");
        }
	}
}
