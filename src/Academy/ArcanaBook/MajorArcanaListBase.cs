/*
 * Builds a grid of 22 card icons, initializes each from a list of arcana records, and waits for
 * all their loads behind a loading icon before it shows the contents. Selecting a major card opens
 * the detail view. OnBackButton destroys the icons, so the next CardListActive rebuilds them from
 * the list it is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Academy.UI;
namespace Academy.ArcanaBook
{
	public class MajorArcanaListBase : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Kept so the detail view can return to the same list.
		/// </summary>
		private ListSelect.SelectArcanaType list_type_ = ListSelect.SelectArcanaType.Major;

		[UnityEngine.SerializeField]
		private UnityEngine.Transform arcana_icon_;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject contents_root_;

		[UnityEngine.SerializeField]
		private ArcanaBook arcana_book_;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject back_obj_;

		[UnityEngine.SerializeField]
		private UIScrollView arcana_scroll_view_;

		[UnityEngine.SerializeField]
		private UIGrid arcana_list_grid_;

		[UnityEngine.SerializeField]
		private UnityEngine.Transform arcana_list_trans_;

		private List<UnityEngine.Transform> arcana_trans_list_ = new List<UnityEngine.Transform>();

		private List<MajorArcanaIcon> arcana_icon_list_ = new List<MajorArcanaIcon>();

		protected void CardListActive(ListSelect.SelectArcanaType list_type, List<API.BigArcanaData> arcana_list)
		{
			list_type_ = list_type;
			back_obj_.SetActive(true);
			// Icons are built only when none exist; arcana_list needs at least as many entries as
			// there are icons, because index i reads it.
			if (arcana_trans_list_.Count == 0)
			{
				ArcanaIconListCreate(arcana_list);
			}
			List<UnityEngine.Coroutine> list = new List<UnityEngine.Coroutine>();
			// SpMajor uses sprite type 1 and every other list type uses 0; the index i is passed
			// as the suit number.
			int type = ((list_type != ListSelect.SelectArcanaType.SpMajor) ? 0 : 1);
			for (int i = 0; i < arcana_trans_list_.Count; i++)
			{
				list.Add(arcana_icon_list_[i].Initialize(arcana_list[i], i, type));
			}
			StartCoroutine(LoadWait(list));
		}

		/// <summary>
		/// Yields each coroutine in order; a null entry from a card-back icon waits one frame.
		/// </summary>
		private IEnumerator LoadWait(List<UnityEngine.Coroutine> col_list)
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			foreach (UnityEngine.Coroutine c in col_list)
			{
				yield return c;
			}
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			OnLoadComplete();
		}

		protected virtual void OnLoadComplete()
		{
			contents_root_.SetActive(true);
			back_obj_.SetActive(true);
		}

		/// <summary>
		/// Called by the detail view once its movie plays, hiding this list, the header and the
		/// launcher.
		/// </summary>
		public void MajorCardListNonActive()
		{
			contents_root_.SetActive(false);
			back_obj_.SetActive(false);
			GameSystem.header.HeaderActiveNonDisable(false);
			GameSystem.launcher.LauncherActiveNonDisable(false);
		}

		protected void OnBackButton(int flag)
		{
			GameSystem.header.BackButtonAnimation(false);
			ArcanaIconListDespown();
			contents_root_.SetActive(false);
			back_obj_.SetActive(false);
			arcana_book_.list_select.ButtonListActive(true);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ArcanaBook);
		}

		private void ArcanaIconListCreate(List<API.BigArcanaData> arcana_list)
		{
			arcana_icon_list_.Clear();
			for (int i = 0; i < 22; i++)
			{
				UnityEngine.Transform transform = UnityEngine.Object.Instantiate(arcana_icon_);
				transform.parent = arcana_list_trans_;
				transform.localScale = UnityEngine.Vector3.one;
				transform.gameObject.SetActive(false);
				transform.gameObject.SetActive(true);
				arcana_trans_list_.Add(transform);
				MajorArcanaIcon component = transform.GetComponent<MajorArcanaIcon>();
				arcana_icon_list_.Add(component);
				// The icon button reports the arcana id as its flag, which OnSelectArcanaCard
				// receives.
				component.icon_button.return_flag = arcana_list[i].arcanaId;
				component.icon_button.SetDelegate(OnSelectArcanaCard);
			}
			arcana_list_grid_.Reposition();
			arcana_scroll_view_.ResetPosition();
		}

		private void ArcanaIconListDespown()
		{
			for (int i = 0; i < arcana_trans_list_.Count; i++)
			{
				arcana_trans_list_[i].SetParent(null);
				UnityEngine.Object.Destroy(arcana_trans_list_[i].gameObject);
			}
			arcana_trans_list_.Clear();
		}

		private void OnSelectArcanaCard(int arcana_id)
		{
			// Ignores -1 and minor arcana ids, the same slots that MajorArcanaIcon shows as card
			// backs.
			if (arcana_id != -1 && !GameSystem.arcana_manager.IsMinorArcana(arcana_id))
			{
				arcana_book_.major_arcana_detile_view.Initialize(arcana_id, arcana_book_, list_type_);
			}
		}

		private void OnDestroy()
		{
			arcana_icon_ = null;
			arcana_book_ = null;
			back_obj_ = null;
			arcana_scroll_view_ = null;
			arcana_list_grid_ = null;
			arcana_list_trans_ = null;
		}
	}
}
