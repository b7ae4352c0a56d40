/*
 * Shows the detail page for one major arcana card: labels, a paged status scroll, a background
 * movie, a zoomable card image and, for mutated cards, an extra effect. Initialize fills the
 * labels and starts ResourceLoade. ResourceLoade waits for the mutation effect, then runs
 * LoadTexture, BindMovie and ClearBigNewApi side by side, counting their callbacks before it
 * enables the status scroll. Input layers on GameSystem.button_controller are pushed and popped
 * across Initialize, BindMovie, BackButton and WaitBackButton, so changes must keep them balanced.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Academy.Arcana;
using Academy.Common;
using Academy.UI;
using CRI;
namespace Academy.ArcanaBook
{
	public class MajorArcanaDetileView : MonoBehaviour
	{
		[Serializable]
		private class ZoomObj
		{
			public UIPanel zoom_panel_;
			public UITexture zoom_texture_;
			public GameObject zoom_base_obj_;
			public ButtonTemplate zoom_close_button_;
			public UIScrollView zoom_scroll_view_;
		}

		[SerializeField]
		private UIPanel movie_panel_;

		[SerializeField]
		private UILabel arcana_name_;

		[SerializeField]
		private UILabel arcana_description_;

		[SerializeField]
		private UITexture arcana_tex_;

		[SerializeField]
		private ZoomObj zoom_obj_ = new ZoomObj();

		[SerializeField]
		private ButtonTemplate back_button_;

		[SerializeField]
		private MoveCurveAnimation back_button_curve_;

		[SerializeField]
		private MoviePlayer movie_palyer_;

		[SerializeField]
		private AndroidBackKey android_back_key_;

		[SerializeField]
		private ButtonTemplate arcana_btn_;

		[SerializeField]
		private GameObject screen_obj_;

		[SerializeField]
		private PageNumList detail_status_page_num_;

		[SerializeField]
		private UICenterOnChild detail_center_;

		[SerializeField]
		private ArcanaDetileStatus arcana_status_detile_;

		[SerializeField]
		private Transform first_detile_page_;

		[SerializeField]
		private List<GameObject> scroll_detile_list_ = new List<GameObject>();

		[SerializeField]
		private GameObject text_bg_obj_;

		[SerializeField]
		private MutateEffect mutate_effect_;

		private ArcanaBook arcana_book_;

		private ArcanaData arcana_data_;

		/// <summary>
		/// The list this view was opened from; WaitBackButton uses it to reopen that list.
		/// </summary>
		private ListSelect.SelectArcanaType arcana_type_;

		private Texture2D load_texture_;

		public void Initialize(int arcana_id, ArcanaBook arcana_book, ListSelect.SelectArcanaType arcana_type)
		{
			// Two layers are pushed in Initialize. BindMovie pops one once the movie plays, and
			// WaitBackButton pops the other together with the one BackButton pushes.
			GameSystem.button_controller.NextLayer();
			arcana_book_ = arcana_book;
			arcana_type_ = arcana_type;
			arcana_data_ = GameSystem.arcana_manager.GetMajorArcanaData(arcana_id);
			arcana_name_.text = string.Format("{0} {1}", GameSystem.arcana_manager.GetSuitData(arcana_data_.suit).name, arcana_data_.name);
			arcana_description_.text = arcana_data_.description;
			// The movie panel stays hidden, transparent and moved 1000 units right, until
			// BindMovie sees the player reach Playing.
			movie_panel_.alpha = 0f;
			movie_panel_.gameObject.transform.localPosition = new Vector3(1000f, 0f, 0f);
			detail_center_.gameObject.SetActive(false);
			base.gameObject.SetActive(true);
			GameSystem.button_controller.NextLayer();
			string in_movie_name = GameSystem.arcana_manager.GetMajorArcanaMovie(arcana_id);
			back_button_.SetDelegate(BackButton);
			// The Android back key sends OnClick to the back button's object; ArcanaZoomView
			// redirects it while the zoom is open.
			android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
			back_button_curve_.transform.localPosition = new Vector3(-390f, 6f, 0f);
			back_button_curve_.StartAnimation(1);
			GameSystem.header.BackButtonAnimation(false);
			// If the card's movie is not installed, a fixed fallback name is used instead;
			// BindMovie still downloads whichever name it gets when that file is missing.
			if (!File.Exists(Path.Combine(BindModule.installTargetPath, in_movie_name)))
			{
				in_movie_name = "16_BG.usme";
			}
			zoom_obj_.zoom_base_obj_.SetActive(false);
			zoom_obj_.zoom_close_button_.SetDelegate(ArcanaZoomClose);
			arcana_btn_.gameObject.SetActive(true);
			arcana_btn_.SetDelegate(ArcanaZoomButton);
			arcana_status_detile_.SetArcanaStatusData(arcana_data_);
			bool in_is_mutation = GameSystem.arcana_manager.IsMutationMajorArcana(arcana_id);
			StartCoroutine(ResourceLoade(in_movie_name, in_is_mutation, delegate
			{
			}));
		}

		/// <summary>
		/// Sequences loading through one shared counter. The first wait ends at 1, reached either
		/// by the mutation effect's creation callback or directly for a card that is not mutated.
		/// Each of the three parallel loaders then adds one, so the second wait ends at 1 + 3 = 4.
		/// Each loader must call its callback exactly once for that wait to end.
		/// </summary>
		private IEnumerator ResourceLoade(string in_movie_name, bool in_is_mutation, Action in_end)
		{
			int l_counter = 0;
			if (in_is_mutation)
			{
				mutate_effect_.Create(0, delegate
				{
					l_counter++;
				});
				mutate_effect_.SetActive(false);
			}
			else
			{
				l_counter++;
			}
			while (l_counter < 1)
			{
				yield return null;
			}
			StartCoroutine(LoadTexture(delegate
			{
				l_counter++;
			}));
			StartCoroutine(BindMovie(in_movie_name, in_is_mutation, delegate
			{
				l_counter++;
			}));
			StartCoroutine(ClearBigNewApi(delegate
			{
				l_counter++;
			}));
			while (l_counter < 4)
			{
				yield return null;
			}
			in_end();
			// The page count is the number of children under ScrollBase/ScrollCenterBase below
			// this object, and the indicator starts at page 0.
			detail_status_page_num_.Initialize(base.transform.FindChild("ScrollBase/ScrollCenterBase").childCount);
			detail_status_page_num_.SetPageNum(0, false);
			detail_center_.onCenter = ArcanaDetailOnCenter;
			detail_center_.gameObject.SetActive(true);
			if (in_is_mutation)
			{
				mutate_effect_.SetDepth(movie_panel_.startingRenderQueue);
				mutate_effect_.SetActive(true);
			}
			yield return 0;
			detail_center_.CenterOn(first_detile_page_);
		}

		/// <summary>
		/// Every centred child must carry an ArcanaStatus, because its arcana_status_page drives
		/// the page indicator.
		/// </summary>
		private void ArcanaDetailOnCenter(GameObject in_detail)
		{
			detail_status_page_num_.SetPageNum(in_detail.GetComponent<ArcanaStatus>().arcana_status_page, false);
		}

		/// <summary>
		/// Replaces the screen's movie components with a fresh ManaMoviePlayer of the same screen
		/// size. It does nothing when the screen object or its player is missing, or when the
		/// screen's UITexture has no texture or one at most 1 pixel wide. DestroyImmediate removes
		/// the old components before AddComponent runs, and movie_palyer_ is then pointed at the
		/// new player.
		/// </summary>
		private void ResetMoviePlayer()
		{
			if (screen_obj_ == null)
			{
				Debug.LogWarning("Screen object is null.");
				return;
			}
			ManaMoviePlayer component = screen_obj_.GetComponent<ManaMoviePlayer>();
			if (component == null)
			{
				Debug.LogWarning("ManaMoviePlayer is null.");
				return;
			}
			UITexture component2 = screen_obj_.GetComponent<UITexture>();
			if (component2 != null && (component2.mainTexture == null || component2.mainTexture.width <= 1))
			{
				return;
			}
			movie_panel_.alpha = 0f;
			movie_panel_.gameObject.transform.localPosition = new Vector3(1000f, 0f, 0f);
			int screenWidth = component.GetScreenWidth();
			int screenHeight = component.GetScreenHeight();
			UnityEngine.Object.DestroyImmediate(component, true);
			component = null;
			if (component2 != null)
			{
				UnityEngine.Object.DestroyImmediate(component2, true);
				component2 = null;
			}
			CriManaPlayer component3 = screen_obj_.GetComponent<CriManaPlayer>();
			if (component3 != null)
			{
				UnityEngine.Object.DestroyImmediate(component3, true);
				component3 = null;
			}
			component = screen_obj_.AddComponent<ManaMoviePlayer>();
			movie_palyer_.SetPlayer(component);
			component.SetScreenSize(screenWidth, screenHeight);
		}

		/// <summary>
		/// Stops any playing movie and waits for Stop before rebuilding the player. It downloads
		/// the file if it is missing, starts playback and waits for Playing. Only then does it hide
		/// the card list, show the movie panel and pop one layer from Initialize.
		/// </summary>
		private IEnumerator BindMovie(string file_name, bool is_mutation, Action in_end)
		{
			movie_palyer_.Stop();
			while (movie_palyer_.status != CriManaPlayer.Status.Stop)
			{
				yield return null;
			}
			ResetMoviePlayer();
			if (!File.Exists(Path.Combine(BindModule.installTargetPath, file_name)))
			{
				Debug.LogWarning("movie download start");
				DateTime start_time = DateTime.Now;
				GameSystem.binder.installComplete = DownloadEnd;
				// The install runs on the scene controller and this coroutine waits on it; the
				// elapsed seconds are logged afterwards.
				yield return GameSystem.scene_controller.StartCoroutine(GameSystem.binder.InstallRequest(GameSystem.scene_controller, GameConfig.CDNServerPath, file_name));
				DateTime time = DateTime.Now;
				TimeSpan timeSpan = time - start_time;
				double course_time = timeSpan.TotalSeconds;
				Debug.LogWarning("movie download end time: " + course_time);
			}
			movie_palyer_.SetFile(null, Path.Combine(BindModule.installTargetPath, file_name));
			movie_palyer_.Prepare();
			movie_palyer_.Play();
			movie_palyer_.SetReverse(false, false);
			movie_palyer_.SetScreenDepth(10);
			movie_palyer_.SetScreenSize(1250, 938);
			while (movie_palyer_.status != CriManaPlayer.Status.Playing)
			{
				yield return null;
			}
			arcana_book_.arcana_card_list.major_arcana_list.MajorCardListNonActive();
			movie_panel_.alpha = 1f;
			movie_panel_.gameObject.transform.localPosition = Vector3.zero;
			GameSystem.button_controller.BackLayer();
			in_end();
		}

		/// <summary>
		/// Clears the earlier zoom texture, loads the card's up-sprite bytes through the binder and
		/// decodes them into a texture sized to the image. If the file is missing, it logs an error
		/// and leaves the zoom empty; in_end is called either way.
		/// </summary>
		private IEnumerator LoadTexture(Action in_end)
		{
			string arcana_name = GameSystem.arcana_manager.GetArcanaUpSpriteName(arcana_data_.id, false);
			OnDesableReset();
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, arcana_name));
			load_texture_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			if (!GameSystem.binder.load_files.ContainsKey(arcana_name))
			{
				Debug.LogError(string.Format("Failed to load file({0})", arcana_name));
				zoom_obj_.zoom_texture_.mainTexture = null;
			}
			else
			{
				load_texture_.LoadImage(GameSystem.binder.load_files[arcana_name]);
				zoom_obj_.zoom_texture_.mainTexture = load_texture_;
				zoom_obj_.zoom_texture_.SetDimensions(load_texture_.width, load_texture_.height);
			}
			in_end();
		}

		private void DownloadEnd()
		{
		}

		/// <summary>
		/// Sends the clear request only when this card has a record whose isNew is nonzero;
		/// otherwise it finishes at once. On success it sets isNew to 0 locally and finishes. Error
		/// -1 shows a popup whose button reruns this coroutine with the same in_end. Any other
		/// error shows a popup that closes the view through ClearNewErrorButton without calling
		/// in_end.
		/// </summary>
		private IEnumerator ClearBigNewApi(Action in_end)
		{
			API.BigArcanaData big_arcana_data = GetBigArcanaDataByArcanaId(arcana_data_.id);
			if (big_arcana_data != null && big_arcana_data.isNew != 0)
			{
				API.ClearBigNewAPI api = new API.ClearBigNewAPI(this);
				API.ClearBigNewAPI.PostParam post_param = new API.ClearBigNewAPI.PostParam();
				post_param.arcanaId = arcana_data_.id;
				api.SetPostParam(post_param);
				yield return StartCoroutine(api.RequestToPost());
				int error_code = api.GetErrorCode();
				if (error_code == 0)
				{
					big_arcana_data.isNew = 0;
					in_end();
				}
				else if (error_code == -1)
				{
					API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, delegate
					{
						StartCoroutine(ClearBigNewApi(in_end));
					});
				}
				else
				{
					API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, ClearNewErrorButton);
				}
			}
			else
			{
				in_end();
			}
		}

		/// <summary>
		/// Searches the regular list before the special list and skips null entries; returns the
		/// first record with a matching id, or null.
		/// </summary>
		private API.BigArcanaData GetBigArcanaDataByArcanaId(int arcanaId)
		{
			foreach (API.BigArcanaData major_arcana in AppGameData.temporary.major_arcana_list)
			{
				if (major_arcana != null && major_arcana.arcanaId == arcanaId)
				{
					return major_arcana;
				}
			}
			foreach (API.BigArcanaData major_arcana2 in AppGameData.temporary.sp_major_arcana_list)
			{
				if (major_arcana2 != null && major_arcana2.arcanaId == arcanaId)
				{
					return major_arcana2;
				}
			}
			return null;
		}

		private void ClearNewErrorButton(int flag)
		{
			BackButton(0);
		}

		/// <summary>
		/// Detaches the card texture from the zoom and card widgets and destroys it; runs on
		/// disable, on destroy and before each texture load.
		/// </summary>
		private void OnDesableReset()
		{
			zoom_obj_.zoom_texture_.mainTexture = null;
			if (load_texture_ != null)
			{
				arcana_tex_.mainTexture = null;
				UnityEngine.Object.Destroy(load_texture_);
			}
		}

		private void OnDisable()
		{
			OnDesableReset();
		}

		/// <summary>
		/// Pushes one more input layer while the back button's curve animation plays;
		/// WaitBackButton runs when the animation ends.
		/// </summary>
		private void BackButton(int flag)
		{
			GameSystem.button_controller.NextLayer();
			back_button_curve_.StartAnimation(1, WaitBackButton);
		}

		private void WaitBackButton()
		{
			// Pops the layer pushed by BackButton and the one left over from Initialize.
			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.BackLayer();
			GameSystem.header.HeaderActiveNonDisable(true);
			GameSystem.launcher.LauncherActiveNonDisable(true);
			arcana_book_.ArcanaListActive(true);
			base.gameObject.SetActive(false);
			mutate_effect_.SetActive(false);
			GameSystem.header.BackButtonAnimation(true);
			if (arcana_type_ == ListSelect.SelectArcanaType.Major)
			{
				arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.Major);
			}
			else if (arcana_type_ == ListSelect.SelectArcanaType.SpMajor)
			{
				arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.SpMajor);
			}
		}

		public void ArcanaZoomButton(int flag)
		{
			ActiveScrollDetile(false);
			ArcanaZoomView();
		}

		private void ArcanaZoomView()
		{
			zoom_obj_.zoom_base_obj_.transform.localPosition = Vector3.zero;
			zoom_obj_.zoom_panel_.clipOffset = Vector2.zero;
			zoom_obj_.zoom_scroll_view_.SetDragAmount(0.5f, 0.5f, false);
			// While the zoom is open, the Android back key closes the zoom instead of the whole
			// view.
			android_back_key_.SetSendMessageObject(zoom_obj_.zoom_close_button_.gameObject, "OnClick");
			GameSystem.button_controller.NextLayer();
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 7, 0.7f);
			zoom_obj_.zoom_base_obj_.SetActive(true);
		}

		/// <summary>
		/// Undoes ArcanaZoomView: it hides the overlay, removes the fade, pops its layer, returns
		/// the back key to the back button and recentres the scroll at 0.5, 0.5 for the next
		/// opening.
		/// </summary>
		private void ArcanaZoomClose(int flag)
		{
			zoom_obj_.zoom_base_obj_.SetActive(false);
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			GameSystem.button_controller.BackLayer();
			android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
			zoom_obj_.zoom_base_obj_.transform.localPosition = Vector3.zero;
			zoom_obj_.zoom_panel_.clipOffset = Vector2.zero;
			zoom_obj_.zoom_scroll_view_.SetDragAmount(0.5f, 0.5f, false);
			ActiveScrollDetile(true);
		}

		/// <summary>
		/// Shows or hides the zoom button, page indicator, text background and each extra detail
		/// object together.
		/// </summary>
		private void ActiveScrollDetile(bool in_active)
		{
			arcana_btn_.gameObject.SetActive(in_active);
			detail_status_page_num_.gameObject.SetActive(in_active);
			text_bg_obj_.SetActive(in_active);
			foreach (GameObject scroll_detile in scroll_detile_list_)
			{
				scroll_detile.SetActive(in_active);
			}
		}

		private void OnDestroy()
		{
			OnDesableReset();
			movie_panel_ = null;
			arcana_name_ = null;
			arcana_description_ = null;
			arcana_tex_ = null;
			back_button_ = null;
			movie_palyer_ = null;
			arcana_book_ = null;
			arcana_data_ = null;
			load_texture_ = null;
		}
	}
}
