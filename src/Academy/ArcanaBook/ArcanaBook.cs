/*
 * Runs the arcana book screen. It exposes its sub-views through read-only properties, loads the
 * book's binder textures when it starts, toggles the selection and list panels, and hides icon
 * week effects that fall outside a fixed visible rectangle. Start builds the detail view's
 * background first. A coroutine then loads each binder texture while both panels are active but
 * fully transparent, then hides them, restores full opacity and animates the header back button.
 */
namespace Academy.ArcanaBook
{
	public class ArcanaBook : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// These are the edges of the visible area in local coordinates, used by IconEffect; a
		/// summed position beyond any edge counts as off screen.
		/// </summary>
		public const float ARCANA_ICON_UP_LIMIT		= 335.0f;
		public const float ARCANA_ICON_BOTTOM_LIMIT	= -200.0f;
		public const float ARCANA_ICON_LEFT_LIMIT	= -135.0f;
		public const float ARCANA_ICON_RIGHT_LIMIT	= 423.0f;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject select_arcana_object_;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject arcana_list_object_;

		[UnityEngine.SerializeField]
		private UITexture select_arcana_tex_;

		[UnityEngine.SerializeField]
		private UITexture arcana_list_tex_;

		[UnityEngine.SerializeField]
		private ListSelect list_select_;

		public ListSelect list_select
		{
			get{ return this.list_select_; }
		}

		[UnityEngine.SerializeField]
		private ArcanaCardList arcana_card_list_;

		public ArcanaCardList arcana_card_list
		{
			get{ return this.arcana_card_list_; }
		}

		[UnityEngine.SerializeField]
		private ArcanaDetileView arcana_detile_view_;

		public ArcanaDetileView arcana_detile_view
		{
			get{ return this.arcana_detile_view_; }
		}

		[UnityEngine.SerializeField]
		private MajorArcanaDetileView	major_arcana_detile_view_;

		public MajorArcanaDetileView major_arcana_detile_view
		{
			get{ return this.major_arcana_detile_view_; }
		}
	
		[UnityEngine.SerializeField]
		private MinorArcanaEquipList arcana_equip_list_;

		public MinorArcanaEquipList arcana_equip_list
		{
			get{ return this.arcana_equip_list_; }
		}		
		
		/// <summary>
		/// This is read through the detail view, so it works only while arcana_detile_view_ is set,
		/// and OnDestroy clears it.
		/// </summary>
		public Academy.Common.ArcanaBackGround arcana_back_ground
		{
			get{ return this.arcana_detile_view_.arcana_back_ground; }
		}

		[System.Serializable]
		private struct BinderFile
		{
			public string					tag_;
			public Academy.Common.SetBinderTexture		binder_;
		}

		[UnityEngine.SerializeField]
		private System.Collections.Generic.List<BinderFile>	binders_;

		private void Start()
		{
			this.arcana_detile_view_.CreateArcanaBackGround();
			this.StartCoroutine(this.LoadArcanaBookTexture());
		}

		private System.Collections.IEnumerator LoadArcanaBookTexture()
		{
			this.select_arcana_object_.SetActive(true);
			this.arcana_list_object_.SetActive(true);

			this.select_arcana_tex_.alpha = 0.0f;
			this.arcana_list_tex_.alpha = 0.0f;

			foreach (var file in this.binders_)
			{
				var filename = Academy.TextureList.GetFileName(file.tag_);

				// Yielding on the started coroutine waits for each load to finish before the next
				// begins, so textures load one at a time in list order. The callback applies each
				// binder once its texture has loaded.
				yield return this.StartCoroutine(	file.binder_.LoadTexture(filename,
														(Academy.Common.SetBinderTexture p) => { p.Apply(); }));
			}

			this.select_arcana_object_.SetActive(false);
			this.arcana_list_object_.SetActive(false);

			this.select_arcana_tex_.alpha = 1.0f;
			this.arcana_list_tex_.alpha = 1.0f;
			GameSystem.header.BackButtonAnimation ();
		}

		public void SelectListActive(bool active)
		{
			// Only showing the list changes the launcher information page; hiding it leaves the
			// page as it is.
			if(active)
				GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.CausativeArcana);
			this.select_arcana_object_.SetActive(active);
		}

		public void ArcanaListActive(bool active)
		{
			this.arcana_list_object_.SetActive(active);
		}

		public void IconEffect(UIPanel arcana_ui_panel, UIPanel scroll_panel,
			System.Collections.Generic.List<ArcanaIcon> arcana_icon_list, int page = 0)
		{
			// A null panel or icon list makes this a silent no-op. A null scroll panel selects the
			// vertical-only check below.
			if(null == arcana_ui_panel || null == arcana_icon_list){ return ; }
			if(null == scroll_panel)
			{
				foreach(var icon in arcana_icon_list)
				{
					//! 大アルカナ情報画面時の画面外アイコンエフェクト非表示処理
					if(   (arcana_ui_panel.cachedTransform.localPosition.y + 
						   icon.transform.localPosition.y > ArcanaBook.ARCANA_ICON_UP_LIMIT)
						||(arcana_ui_panel.cachedTransform.localPosition.y + 
						   icon.transform.localPosition.y < ArcanaBook.ARCANA_ICON_BOTTOM_LIMIT))
					{
						icon.SetActiveWeekEffect(false);
						continue;
					}
					icon.SetActiveWeekEffect(true);
				}
			}
			else
			{
				var panel_pos = arcana_ui_panel.cachedTransform.localPosition;
				var panels_y = panel_pos.y;
				// Each page moves the horizontal origin by 1000. With scroll x -1200 on page 1 the
				// origin is -200, so an icon whose parent sits at x 100 lands at -100, inside
				// -135..423.
				var panels_x = scroll_panel.cachedTransform.localPosition.x
								+ 1000 * page;
				foreach(var icon in arcana_icon_list)
				{
					// Horizontal checks use the icon's parent position, vertical ones the icon's
					// own. With panel y 100, an icon at y 250 sums to 350, above 335, so its
					// effect is turned off.
					if(   panels_y + icon.transform.localPosition.y > ArcanaBook.ARCANA_ICON_UP_LIMIT
						||panels_y + icon.transform.localPosition.y < ArcanaBook.ARCANA_ICON_BOTTOM_LIMIT
						||panels_x + icon.transform.parent.localPosition.x < ArcanaBook.ARCANA_ICON_LEFT_LIMIT
						||panels_x + icon.transform.parent.localPosition.x > ArcanaBook.ARCANA_ICON_RIGHT_LIMIT)
					{
						icon.SetActiveWeekEffect(false);
					}
					else
					{
						icon.SetActiveWeekEffect(true);
					}
				}
			}
		}

		private void	OnDestroy()
		{
			if(null != this.arcana_detile_view_)
			{
				this.arcana_detile_view_.DestroyData();
				this.arcana_detile_view_ = null;
			}

			this.select_arcana_object_	= null;
			this.arcana_list_object_	= null;
			this.list_select_			= null;
			this.arcana_card_list_		= null;
			this.major_arcana_detile_view_	= null;
			this.select_arcana_tex_		= null;
			this.arcana_list_tex_		= null;
		}
	}
}
