/*
 * Shows whichever card list the selection screen asks for and handles the screens that need extra
 * setup: the two-page guardian view, garment synthesis and amulet exchange. Each of these sets
 * header state on entry. On exit, a back or end callback restores the book title, the back button
 * animation and the button list. In the guardian view a page indicator follows a centering scroll.
 * The arrows jump to page 0 or 1 and turn scrolling off, and the centering finish callback turns
 * it back on.
 */
namespace Academy.ArcanaBook
{
	public class ArcanaCardList : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField]
		private ArcanaBook arcana_book_;

		[UnityEngine.SerializeField]
		private MinorArcanaList minor_arcana_list_;

		public MinorArcanaList minor_arcana_list
		{
			get{ return this.minor_arcana_list_; }
		}

		[UnityEngine.SerializeField]
		private MajorArcanaList major_arcana_list_;

		public MajorArcanaList major_arcana_list
		{
			get{ return this.major_arcana_list_; }
		}

		[UnityEngine.SerializeField]
		private SpMajorArcanaList sp_major_arcana_list_;

		public SpMajorArcanaList sp_major_arcana_list
		{
			get{ return this.sp_major_arcana_list_; }
		}

		[UnityEngine.SerializeField]
		private SynthesisGarments synthesis_garments_;

		public SynthesisGarments synthesis_garments
		{
			get{ return this.synthesis_garments_; }
		}

		[UnityEngine.SerializeField]
		private System.Collections.Generic.List<SpMinorArcanaList> guardian_arcana_list_ 
			= new System.Collections.Generic.List<SpMinorArcanaList>();

		[UnityEngine.SerializeField]
		private UIScrollView			guardian_scroll_;

		[UnityEngine.SerializeField]
		private UICenterOnChild			guardian_center_;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject	guardian_arcana_;

		[UnityEngine.SerializeField]
		private Academy.Common.PageNumList page_num_list_;

		[UnityEngine.SerializeField]
		private ListSelect list_select_;

		[UnityEngine.SerializeField]
		private UITexture	back_texture_;

		/// <summary>
		/// Set on the first guardian visit, so the page indicator and centering callbacks are
		/// hooked up only once for this component's lifetime.
		/// </summary>
		private bool init_page_ = false;

		[UnityEngine.SerializeField]
		private Academy.AmuletExChange.AmuletExChangeController amulet_ex_change_controller_prefab_;

		private Academy.AmuletExChange.AmuletExChangeController amulet_ex_change_controller_;
		
		public void ArcanaCardListActive(ListSelect.SelectArcanaType type)
		{
			this.gameObject.SetActive(true);
			switch(type)
			{
			case ListSelect.SelectArcanaType.Minor:	this.minor_arcana_list_.CardListActive(true);	break;

			case ListSelect.SelectArcanaType.SpMinor:
				GameSystem.header.SetBackButton(
					this.PushBackGuardian, 0, 2);
				GameSystem.header.BackButtonAnimation (true);
				GameSystem.header.PageTitleIdSet (Academy.Header.Header.PageTitle.SpMinorArcana);
				this.guardian_arcana_.SetActive (true);
				this.page_num_list_.gameObject.SetActive (true);
				if(false == init_page_)
				{
					init_page_ = true;
					// The indicator gets one page per guardian list and starts on page 0.
					this.page_num_list_.Initialize(this.guardian_arcana_list_.Count);
					this.page_num_list_.SetPageNum(0, false);
					guardian_center_.onCenter = this.Center;
					guardian_center_.onFinished = ()=>{
						this.guardian_scroll_.enabled = true;
					};
				}
				// Arrow delegates are set on every visit because PushBackGuardian clears them.
				this.page_num_list_.SetArrowDelegate(this.PushLeftArrow, this.PushRightArrow);
				// Indexes 0 and 1 are used directly, so the guardian list needs at least two
				// entries. The first gets Angel and Mage as its suit pair, the second
				// GuardianTrans for both.
				this.guardian_arcana_list_[0].CardListActive(	
					Academy.Arcana.ArcanaSuit.Angel, 
					Academy.Arcana.ArcanaSuit.Mage, guardian_scroll_, 0);
				this.guardian_arcana_list_[1].CardListActive(	
					Academy.Arcana.ArcanaSuit.GuardianTrans, 
					Academy.Arcana.ArcanaSuit.GuardianTrans, guardian_scroll_, 1);
			break;

			case ListSelect.SelectArcanaType.Major:		this.major_arcana_list_.CardListActive();			break;
			case ListSelect.SelectArcanaType.SpMajor:	this.sp_major_arcana_list_.CardListActive();		break;
			case ListSelect.SelectArcanaType.Synthesis:	this.ShowSynthesisGarment();						break;
			case ListSelect.SelectArcanaType.AmuletExChange:
				this.ShowAmuletExChange();
				break;
			}
		}

		/// <summary>
		/// Finds which guardian list's GameObject is centered and shows that index as the page. If
		/// none matches, the page stays as it is.
		/// </summary>
		void Center(UnityEngine.GameObject center_obj)
		{
			for (int i = 0; i < this.guardian_arcana_list_.Count; i++) 
			{
				if((UnityEngine.GameObject)this.guardian_arcana_list_[i].gameObject == center_obj){
					this.page_num_list_.SetPageNum(i,false);
					break;
				}
			}
		}
		
		/// <summary>
		/// The flag is ignored. Scrolling stays off until the centering's onFinished callback turns
		/// it back on.
		/// </summary>
		private void PushLeftArrow(int flag)
		{
			this.guardian_scroll_.enabled = false;
			this.page_num_list_.SetPageNum(0);
			this.guardian_center_.CenterOn(this.guardian_arcana_list_[0].transform);
		}
		
		private void PushRightArrow(int flag)
		{
			this.guardian_scroll_.enabled = false;
			this.page_num_list_.SetPageNum(1);
			this.guardian_center_.CenterOn(this.guardian_arcana_list_[1].transform);
		}
		
		/// <summary>
		/// Undoes the guardian view: hides the background texture, clears the arrow delegates, lets
		/// each guardian list run its own back step, then hands control back to the book's button
		/// list and title.
		/// </summary>
		private void PushBackGuardian(int flag)
		{
			this.arcana_book_.arcana_back_ground.TextureBackGroundActive(false);
			GameSystem.header.BackButtonAnimation ();
			this.page_num_list_.gameObject.SetActive (false);
			this.page_num_list_.SetArrowDelegate (null, null);
			foreach (SpMinorArcanaList guard in guardian_arcana_list_) 
			{
				guard.BackButton();
			}
			this.guardian_arcana_.SetActive(false);
			this.arcana_book_.list_select.ButtonListActive(true);
			GameSystem.header.PageTitleIdSet (Academy.Header.Header.PageTitle.ArcanaBook);
		}		
		
		private void ShowSynthesisGarment()
		{
			GameSystem.header.PageTitleIdSet (Academy.Header.Header.PageTitle.GarmentsSynthesis);
			// The button layer pushed here is popped in the load callback, so input stays on a new
			// layer until the effect bundle has loaded.
			GameSystem.button_controller.NextLayer();
			this.StartCoroutine(this.synthesis_garments_.LoadEffectAssetBundle(this, ()=>{
				GameSystem.button_controller.BackLayer();
				// Runs when synthesis closes; the int argument is ignored, and the callback hides
				// the view and restores the book screen.
				this.synthesis_garments_.Setup((int i)=>{
					this.synthesis_garments_.Hide();
					this.back_texture_.gameObject.SetActive(false);
					GameSystem.header.PageTitleIdSet (Academy.Header.Header.PageTitle.ArcanaBook);
					GameSystem.header.BackButtonAnimation ();
					this.list_select_.ButtonListActive(true);
				});
			}));
		}

		private void ShowAmuletExChange()
		{
			GameSystem.header.BackButtonAnimation ();
			this.back_texture_.gameObject.SetActive(false);
			GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.AmuleetExChange);
			// On first use the controller is made from the prefab and parented here with zero
			// offset and unit scale. It is also given an end action that restores the book screen
			// and hides the controller. Later calls reuse it and call its start action instead.
			if(null == this.amulet_ex_change_controller_)
			{
				this.amulet_ex_change_controller_ = UnityEngine.Object.Instantiate(this.amulet_ex_change_controller_prefab_)
					as Academy.AmuletExChange.AmuletExChangeController;
				this.amulet_ex_change_controller_.amulet_ex_change_end_action = ()=>{
					this.back_texture_.gameObject.SetActive(false);
					GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ArcanaBook);
					GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.ArcanaBook);
					GameSystem.header.BackButtonAnimation ();
					this.list_select_.ButtonListActive (true);
					this.amulet_ex_change_controller_.gameObject.SetActive(false);
				};
				var tf = this.amulet_ex_change_controller_.transform;
				tf.parent = this.transform;
				tf.localPosition	= UnityEngine.Vector3.zero;
				tf.localScale		= UnityEngine.Vector3.one;
			}
			else
			{
				this.amulet_ex_change_controller_.amulet_ex_change_start_action();
			}
			// The title and activation apply on both the create and reuse paths.
			GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.AmuletExChange);
			this.amulet_ex_change_controller_.gameObject.SetActive(true);
		}

		/// <summary>
		/// Only the guardian type has reset work; every other type leaves the lists untouched.
		/// </summary>
		public void Reset(ListSelect.SelectArcanaType type)
		{
			switch(type)
			{
				case ListSelect.SelectArcanaType.SpMinor:
					foreach(SpMinorArcanaList guard in guardian_arcana_list_)
					{
						guard.ArcanaCardReset();
					}
				break;
			}
		}

		/// <summary>
		/// Restores the book title, back button and button list like the exchange end action, but
		/// leaves the launcher page and the controller's active state unchanged.
		/// </summary>
		public void HideAmuletExChange()
		{
			this.back_texture_.gameObject.SetActive(false);
			GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ArcanaBook);
			GameSystem.header.BackButtonAnimation ();
			this.list_select_.ButtonListActive(true);
		}
	}
}
