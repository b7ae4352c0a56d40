/*
 * Builds the scrolling pages of arcana card buttons and keeps them up to date. SetArcanaList fills
 * each page with up to four lines of pooled cards. Each card is tied to an entry in the arcana
 * manager's data by its page, line and position. Pages whose buttons carry no data are then
 * dropped, and whichever page navigator is present is told; with no navigator, this class destroys
 * the page objects itself. Every created button goes into arcana_list_, and those with a select
 * component also go into select_arcana_list_, which the locking, lookup, effect and refresh
 * methods walk.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.Arcana;
using Academy.Skill;

namespace Academy
{
	namespace ArcanaBattle
	{
		[AddComponentMenu("ArcanaBattle/SelectArcanaList")]
		public class SelectArcanaList : BattleObjectBase
		{
			/// <summary>
			/// These values are compared with page indexes: page 0 holds the minor cards, pages 1
			/// and 2 the protection cards.
			/// </summary>
			enum ArcanaType
			{
				Minor = 0,
				Protection,
				Protection2,
			}

			const int MAX_LINE = 4;

			[System.Serializable]
			class CreatePrefab
			{
				public Transform card;
				public Transform line;
			}
			[System.Serializable]
			class PageData
			{
				public UIGrid line_grid_;
				public GameObject slider_object_;
				public UIScrollView scrollview_;
				public List<Transform> line_list_ = new List<Transform>();
				public int arcana_type;
			}

			[SerializeField]
			private CreatePrefab create_prefab_;	//生成prefab
			[SerializeField]
			private SpringPosition spring_;
			[SerializeField]
			private List<PageData> pages_;
			[SerializeField]
			private BattleMemberSelectController memsel_;
			[SerializeField]
			private UIScrollView parent_scroll_;
			[SerializeField]
			private UIGrid grid_;

			[SerializeField]
			private List<GameObject> page_obj_list_ = new List<GameObject>();

			private float time = 0;
			private List<ArcanaButton> arcana_list_ = new List<ArcanaButton>();
			private List<ArcanaBattleSelectButton> select_arcana_list_ = new List<ArcanaBattleSelectButton>();

			/// <summary>
			/// Preparation sets these to 14. It is the step between lines in the data index, and on
			/// page 0 it is also the number of cards per line.
			/// </summary>
			private int max_line_arcana_ = 0;
			private int max_line_def_arcana_ = 0;

			public SpringPosition spring
			{
				get { return this.spring_; }
			}
			public List<ArcanaBattleSelectButton> select_arcana_list
			{
				get { return this.select_arcana_list_; }
			}

			public float GetParentY(int in_page)
			{
				return pages_[in_page].line_grid_.transform.localPosition.y;
			}

			public override void Preparation(ArcanaBattleController in_controller)
			{
				base.Preparation(in_controller);
				this.max_line_arcana_ = 14;
				this.max_line_def_arcana_ = 14;
			}

			public void SetActiveScroll(bool enabled)
			{
				// The outer scroll between pages is on only when there is more than one page.
				parent_scroll_.enabled = enabled && pages_.Count > 1;
				for (int i = 0; i < pages_.Count; i++)
				{
					pages_[i].line_grid_.GetComponent<UIScrollView>().enabled = enabled;
					pages_[i].slider_object_.GetComponent<UISlider>().enabled = enabled;
				}
			}

			public void SetArcanaList(List<int> pickup_suits, BattleArcanaSelect arcana_select = null)
			{
				this.SliderActiveSet(true);

				for (int i = 0; i < pages_.Count; i++)
				{
					this.CreateArcanaLine(i, pickup_suits);
					pages_[i].line_grid_.enabled = true;
					pages_[i].line_grid_.Reposition();
				}

				List<int> destroy_list = new List<int>();
				List<PageData> pagedata = new List<PageData>();

				// A page counts as empty when no button in any of its lines has arcana_data; a
				// page with no lines, such as a protection page that CreateArcanaLine skipped, is
				// empty too. An empty page's buttons leave select_arcana_list_, and its index,
				// taken before any page is removed, goes into destroy_list.
				for (int i = 0; i < pages_.Count; ++i)
				{
					List<ArcanaBattleSelectButton> btns = new List<ArcanaBattleSelectButton>();
					bool item_null = true;
					PageData page = pages_[i];
					for (int j = 0; j < page.line_list_.Count; j++)
					{
						Transform line = page.line_list_[j];

						for (int k = 0; k < line.childCount; k++)
						{
							ArcanaBattleSelectButton abutton = line.GetChild(k).GetComponent<ArcanaBattleSelectButton>();
							if (abutton.arcana_data != null)
							{
								item_null = false;
								break;
							}
							btns.Add(abutton);
							if(!item_null)
								break;
						}
					}
					if (item_null)
					{
						for (int j = 0; j < btns.Count; j++)
						{
							select_arcana_list_.Remove(btns[j]);
						}
						destroy_list.Add(i);
						pagedata.Add(pages_[i]);
					}
				}

				for (int i = 0; i < pagedata.Count; ++i)
				{
					pages_.Remove(pagedata[i]);
				}

				if (null != this.memsel_)
				{
					this.memsel_.member_select().RemoveAtScrollPage(destroy_list);
					this.memsel_.member_select().pageancher_script.destroy();
					// The navigator gets pages_.Count - 1 as its last page index, for example 2
					// when three pages remain.
					this.memsel_.member_select().pageancher_script.start(pages_.Count - 1, 0);
					this.memsel_.member_select().max_page = pages_.Count - 1;
					this.memsel_.member_select().UpdatArrow();
				}
				else if (null != arcana_select)
				{
					arcana_select.RemoveAtScrollPage(destroy_list);
					arcana_select.pageancher_script.destroy();
					arcana_select.pageancher_script.start(pages_.Count - 1, 0);
					arcana_select.max_page = pages_.Count - 1;
					arcana_select.UpdateArrow();	
				}
				else
				{
					// Removes from the highest stored page index down so earlier removals do not
					// shift the indexes still to be used.
					for (int i = destroy_list.Count - 1; i >= 0; i--)
					{
						Object.Destroy(page_obj_list_[destroy_list[i]]);
						page_obj_list_.RemoveAt(destroy_list[i]);
					}
				}

				grid_.enabled = true;
			}

			public void SliderActiveSet(bool active, int page = 0)
			{
				pages_[page].slider_object_.SetActive(active);
			}

			public void AllDestroy()
			{
				foreach (ArcanaButton cell in arcana_list_)
				{
					Object.Destroy(cell.gameObject);
				}
			}

			public void AllSelectButtonLock(bool is_lock)
			{
				for( int i=0; i < select_arcana_list_.Count; ++i)
					select_arcana_list_[i].button_lock = is_lock;
			}

			public void OffSelectAll()
			{
				if (this.arcana_list_ == null)
					return;

				for (int i = 0; i < this.arcana_list_.Count; i++)
				{
					if (null != this.arcana_list_[i] as ArcanaBattleSelectButton)
						(this.arcana_list_[i] as ArcanaBattleSelectButton).SetBatch(false);
				}
			}


			private void CreateArcanaLine(int page, List<int> pickup_suits)
			{
				// Pages 1 and 2 are built only if the player has a protection arcana; otherwise
				// the page is left without lines and the outer scroll is turned off.
				if (page == 1 || page == 2)
				{
					if (GameSystem.arcana_manager.IsPossessProtectionArcana())
					{
						this.parent_scroll_.enabled = true;
					}
					else
					{
						this.parent_scroll_.enabled = false;
						return;
					}
				}

				// A page that already has all four lines is only shown again; its cards are not
				// built again, so repeated calls reuse the first set.
				if (pages_[page].line_list_.Count == MAX_LINE)
				{
					for (int i = 0; i < MAX_LINE; i++ )
					{
						pages_[page].line_list_[i].gameObject.SetActive(true);
					}
					return;
				}

				for (int line = 0; line < MAX_LINE; line++)
				{
					//列生成
					if (pages_[page].line_list_.Count == line)
					{
						// A line is created only when its index is the next one missing, so lines
						// kept from an earlier call are reused and get a new set of cards added.
						Transform create_obj = this.CreateObj(create_prefab_.line, pages_[page].line_grid_.transform);
						pages_[page].line_list_.Add(create_obj);
					}

					pages_[page].line_list_[line].GetComponent<UIGrid>().enabled = true;

					this.CreateArcanaList( pages_[page].line_list_[line].transform, line, page, line, pickup_suits);
				}
			}

			//カード生成（1列分）
			private void CreateArcanaList(Transform parent, int line_count,int page,int line_num, List<int> pickup_suits)
			{
				// Each line's first data index is its line number times the step; the number of
				// cards then depends on the page: 14 on page 0, 12 on page 1 (10 on its last
				// line), 8 on page 2.
				int max_arcana = 0;

				if (page == (int)ArcanaType.Protection)
				{
					max_arcana = max_line_def_arcana_;
				}
				else if (page == (int)ArcanaType.Protection2)
				{
					max_arcana = max_line_def_arcana_;
				}
				else
				{
					max_arcana = max_line_arcana_;
				}

				line_count *= max_arcana;

				if(page == (int)ArcanaType.Protection)
				{
					max_arcana = 12;
					if (line_num == MAX_LINE - 1)
					{
						max_arcana = 10;
					}
				}
				else if (page == (int)ArcanaType.Protection2)
				{
					max_arcana = 8;
				}

				for (int i = 0; i < max_arcana; i++)
				{
					Transform create_obj = this.CreateArcana(parent);

					ArcanaButton button = create_obj.GetComponent<ArcanaButton>();

					int list_num = i + line_count;

					if (page == (int)ArcanaType.Protection)
					{
						list_num += 56;
					}
					else if (page == (int)ArcanaType.Protection2)
					{
						list_num += 112;
					}

					Academy.Arcana.BattleArcanaData arcana_data = GameSystem.arcana_manager.arcana_data[list_num];
					button.SetData(arcana_data);
					button.CheckPickupEffect(pickup_suits); //ピックアップ補正注目表示チェック
					arcana_list_.Add(button);

					//2ページ目（展開1列目）は表示させない（リスト上には残しておかない場合に問題がでるのでリスト側には残しておく）
					if (page == 2 && 0 < line_count)
					{
						button.gameObject.SetActive(false);
					}

					ArcanaBattleSelectButton select_button = create_obj.GetComponent<ArcanaBattleSelectButton>();
					if (null != select_button)
					{

						// The mode passed is 0 when battle_ is set, 2 when only memsel_ is set,
						// and 3 when neither is.
						if (null == this.battle_)
						{
							if (null != this.memsel_)
							{
								select_button.SetData(2);
							}
							else
							{
								select_button.SetData(3);
							}
						}
						else
						{
							select_button.SetData(0);
						}
						select_button.SetRest();
						select_button.list_ist_obj = true;
						select_button.list_parent = pages_[page].line_grid_.transform;
						select_button.SetParentScrollView(parent_scroll_);
						select_button.page_num = page;
						select_arcana_list_.Add(select_button);
					}
				}
			}

			//カードのみ生成
			private Transform CreateArcana(Transform parent = null)
			{
				if (null == parent)
				{
					parent = transform;
				}

				Transform create_obj = this.CreateObj(create_prefab_.card, parent);

				return create_obj;
			}

			//オブジェクト生成とゲーム上にすでにあるオブジェクトのコピー
			private Transform CreateObj(Transform create_obj, Transform parent_obj = null)
			{
				if (null == parent_obj)
				{
					parent_obj = transform;
				}

				// Takes an instance from the scene controller's pool, puts it under the parent and
				// resets its local scale to one; with no parent given, it goes under this object.
				Transform create = GameSystem.scene_controller.PoolObjectCreate(create_obj);
				create.parent = parent_obj;
				create.localScale = Vector3.one;
				return create;
			}

			/// <summary>
			/// Returns the first listed button whose arcana data has the given suit, skipping
			/// buttons with no data, or null if none matches.
			/// </summary>
			public ArcanaBattleSelectButton getButton(int suit)
			{
				for (int i = 0; i < this.select_arcana_list_.Count; i++)
				{
					ArcanaBattleSelectButton button = this.select_arcana_list_[i];

					if( null == button.arcana_data )
						continue;
					if( button.arcana_data.suit != suit )
						continue;
					
					return button;
				}

				return null;
			}

			/// <summary>
			/// Turns each select button's attribute effect off when the button lies outside a fixed
			/// rectangle (y from -137 to 265, x from -297 to 224) or when its batch icon is active;
			/// otherwise the effect follows IsWeekEffectActive.
			/// </summary>
			public void ArcanaWeekEffectUpdate()
			{
				float upper_limit = 265f;
				float lower_limit = -137f;
				float left_limit = -297f;
				float right_limit = 224f;

				foreach(ArcanaBattleSelectButton arcana_button in this.select_arcana_list_)
				{
					float parent_y = GetParentY(arcana_button.page_num);
					// x is the translation column of the button's world-to-local matrix, negated;
					// y adds the page grid's local y to the button's own local y.
					float real_local_x = -arcana_button.transform.worldToLocalMatrix.m03;
					//縦位置が表示位置外ならエフェクトオフする
					float real_local_y = parent_y + arcana_button.transform.localPosition.y;
					bool is_under_off_ = (real_local_y > upper_limit) || (real_local_y < lower_limit) || arcana_button.IsBatchIconActive();

					if (real_local_x < left_limit || right_limit < real_local_x)
					{
						is_under_off_ = true;
					}

					if (is_under_off_)
					{
						arcana_button.SetDisplayAttributeEffect(false);
						continue;
					}

					arcana_button.SetDisplayAttributeEffect(arcana_button.IsWeekEffectActive());
				}
			}
			/// <summary>
			/// Turns this object's scroll view on or off, and for each page its grid scroll view,
			/// slider, and the slider's thumb and background colliders; a page component that is
			/// missing is skipped.
			/// </summary>
			public void lockAll(bool flag){
				GetComponent<UIScrollView>().enabled = flag;
				for (int i = 0; i < this.pages_.Count; i++)
				{
					if(pages_[i].line_grid_.GetComponent<UIScrollView>() != null){
						pages_[i].line_grid_.GetComponent<UIScrollView>().enabled = flag;
					}
					UISlider slider = pages_[i].slider_object_.GetComponent<UISlider>();
					if(slider != null){
						slider.enabled = flag;
						if(slider.thumb.GetComponent<BoxCollider>() != null){
							slider.thumb.GetComponent<BoxCollider>().enabled = flag;
						}
						if(slider.backgroundWidget.GetComponent<BoxCollider>() != null){
							slider.backgroundWidget.GetComponent<BoxCollider>().enabled = flag;
						}
					}
				}

			}
			#region override

			void Update()
			{
				time += Time.deltaTime;

				// time starts at 0, so the first frame refreshes at once and pushes time nearly a
				// second below zero; after that SetRest runs about once a second. For example,
				// with 0.016 s frames time drops to -0.984 and takes about 62 frames to pass zero
				// again.
				if (time > 0f)
				{
					time -= 1f;

					for (int i = 0; i < this.select_arcana_list_.Count; i++)
					{
						this.select_arcana_list_[i].SetRest();
					}
				}
			}


			/// <summary>
			/// The lists are only cleared here; the pooled card objects are not destroyed, which
			/// AllDestroy does for arcana_list_.
			/// </summary>
			protected override void OnDestroy()
			{
				base.OnDestroy();

				this.create_prefab_ = null;
				this.spring_ = null;
				this.pages_ = null;

				this.arcana_list_.Clear();
				this.select_arcana_list_.Clear();
			}
			#endregion
		}
	}
}
