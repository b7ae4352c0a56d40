/*
 * Shows a paged strip of notice banners for one of four notice types. It builds the strip from the
 * user's banner list and loads each image from an encrypted local cache, or from the CDN when the
 * cache misses. NoticeBannerActive(true) spawns pooled banner objects in BannerListCreate, which
 * starts LoadTexture; LoadTexture runs DownloadTexture for one banner at a time and afterwards
 * trims cache files no longer listed. Transforms, buttons, drag components and info entries sit in
 * index-aligned lists, and each button's return_flag is its index. Update auto-advances the Banner
 * type, while OkButton stops loading, calls push_end and returns everything to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;
using CRI;
using API;
using Academy;
using LitJson;
using System.IO;
using Academy.Common;

namespace Academy.MyRoom
{
	public class NoticeInfo : MonoBehaviour
	{
		public enum LoadStatus
		{
		    None = 0,
		    Loading = 1,
		    Success = 2,
			Error = 3
		}

		[System.Serializable]
		public enum NoticeType
		{
			Info = 0,
			Banner =1,
			Summon=2,
			BigArcana=3
		}

		public delegate void PushDelegate();

		/// <summary>
		/// Invoked when the notice is dismissed with OK, and also whenever activation finds no
		/// banner data.
		/// </summary>
		public PushDelegate push_end{ get; set; }

		[SerializeField]
		private Transform banner_base_      = null;
		[SerializeField]
		private Transform banner_scroll_trans_ = null;
		[SerializeField]
		private UIScrollView scroll_view_ = null;
		[SerializeField]
		private UIGrid banner_grid_ = null;
		[SerializeField]
		private GameObject ui_base_obj_ = null;
		[SerializeField]
		private Academy.Common.PageNumList page_num_ = null;
		[SerializeField]
		private ButtonTemplate ok_button_ = null;
		[SerializeField]
		private UICenterOnChild center_on_ = null;

		[SerializeField]
		private List<UIPanel> panels_;

		[SerializeField]
		private NoticeType notice_type_ = NoticeType.Info;

		#region ADD:2017.04.07 CHANGE MENU SYSTEM

		[SerializeField]
		private bool on_start_ = false;

		#endregion ADD:2017.04.07 CHANGE MENU SYSTEM

		[SerializeField]
		private AndroidBackKey android_back_key_ = null;	// For androidbackkey.

		private BindModule binder_ = null;
		/// <summary>
		/// Shared result of the latest DownloadTexture attempt; sharing works because downloads run
		/// one at a time.
		/// </summary>
		private int loading_status_ = (int)LoadStatus.None;
	    private List<UIDragScrollView> banner_drag_list_     = new List<UIDragScrollView>();
		private List<ButtonTemplate> banner_button_list_ = new List<ButtonTemplate>();
		private List<Transform> banner_trans_list_   = new List<Transform>();
		private WebViewController webViewObject;
		private List<API.BannerInformationData> view_banner_info_list_ = new List<API.BannerInformationData>();
		private Vector2 window_size_ = Vector2.zero;
		/// <summary>
		/// Index of the centered banner, kept in step by the arrow buttons, Update's auto-advance
		/// and SetPagePoint.
		/// </summary>
		private int view_banner_num_ = 0;
		/// <summary>
		/// Seconds since the last auto-advance; Update holds it at zero while the user drags.
		/// </summary>
		private float toggle_time_ = 0;
		private bool is_drag_ = false;
		/// <summary>
		/// UITextures that were given a loaded texture; their mainTexture objects are destroyed in
		/// BannerListDespown and OnDestroy.
		/// </summary>
		private List<UITexture> textures_ = new List<UITexture>();
		/// <summary>
		/// Set from BannerListCreate until LoadTexture finishes; Update does not auto-advance while
		/// it is set.
		/// </summary>
		private bool is_loading_ = false;

		#region

		/// <summary>
		/// Coroutine handles kept so they can be stopped on the scene controller, where they run.
		/// </summary>
		System.Collections.IEnumerator download_tex_enumerator_ = null;
		System.Collections.IEnumerator load_tex_enumerator_ = null;
		private Academy.CsLog.CsLogController cs_log_controller_ = null;

		#endregion

		public NoticeType notice_type
		{
			get { return this.notice_type_;}
			set { this.notice_type_ = value;}
		}

		public ButtonTemplate ok_button
		{
			get { return this.ok_button_;}
		}

		#region ADD 2016/02/01 百花エリア用

		/// <summary>
		/// Filled only for BigArcana, where it holds the same entries as view_banner_info_list_ in
		/// the same order and is read instead of it for paths and URLs.
		/// </summary>
		List<API.BannerInformationData> select_banner_list_ = new List<BannerInformationData>();

		//データ設定
		public bool NoticeBannerActive(bool active)
		{
			// The requested visibility is applied first. With no banner info or an empty list it
			// calls push_end, hides the object and returns false whatever was requested. Otherwise
			// true builds the banner list, false tears it down, and the method returns true.
			banner_scroll_trans_.gameObject.SetActive(active);
			ui_base_obj_.SetActive(active);
			gameObject.SetActive(active);

			if (GameSystem.user.banner_info == null) {
				active = false;
				if (push_end != null)
					push_end ();
				gameObject.SetActive (false);
				return false;
			} else if (GameSystem.user.banner_info.Count == 0) {
				active = false;
				if (push_end != null)
					push_end ();
				gameObject.SetActive (false);
				return false;
			}
			if(active == true)
			{
				BannerListCreate();
			}
			else
			{
				BannerListDespown();
			}

			return true;
			#endregion ADD:2017.07.07 API BUG FIX
		}

		public bool NoticeBannerIsActive()
		{
			return gameObject.activeSelf;
		}

		/// <summary>
		/// Gives every panel in panels_ the same depth and sorting order.
		/// </summary>
		public void SetPanelDepth(int depth, int sortorder)
		{
			foreach(var p in panels_)
			{
				p.depth = depth;
				p.sortingOrder = sortorder;
			}
		}

		/// <summary>
		/// Toggles both the button component and its collider, so disabled banners neither react
		/// nor receive touches.
		/// </summary>
		public void ButtonEnableActive(bool active)
		{
			for(int i = 0; i < banner_button_list_.Count; i++)
			{
				banner_button_list_[i].enabled = active;
				banner_button_list_[i].collider.enabled = active;
			}
		}

		//
		// バナーリスト生成
		//
		private void BannerListCreate()
		{
			// The download binder is created once and reused across rebuilds; BannerListDespown
			// only empties its files.
			if(binder_ == null)
			{
				binder_ = new BindModule();
			}

			// スクロールをとめる
			scroll_view_.enabled = false;
			// Scrolling stays off and is_loading_ stays set until LoadTexture finishes, which also
			// holds off Update's auto-advance.
			is_loading_ = true;

			// ウィンドウサイズ取得
			SetWindowSize();
			// バナー生成
			banner_drag_list_.Clear();
			// These lists are rebuilt together so that index i refers to the same banner in each.
			banner_button_list_.Clear();
			banner_trans_list_.Clear();
			select_banner_list_.Clear();
			view_banner_info_list_.Clear();

			var create_num = 0;
			// Banners whose image path for this notice type starts with "?" are skipped.
			foreach(var info in GameSystem.user.banner_info)
			{
				bool ban = false;
				ban = ban || (notice_type_ == NoticeType.Info &&
				              			info.big.StartsWith("?"));
				ban = ban || (notice_type_ == NoticeType.Banner &&
				              info.small.StartsWith("?"));
				ban = ban || (notice_type_ == NoticeType.Summon &&
				              info.summon.StartsWith("?"));

				if (ban)
					continue;
				
				switch (notice_type_)
				{
					// BigArcana keeps only entries whose type is 3 and also records them in
					// select_banner_list_; the other types keep every entry that was not skipped
					// above.
					case NoticeType.BigArcana:
					{
						// 百花エリア用
						if (info.type != 3)
							continue;
						select_banner_list_.Add(info);
						break;
					}
				}

				// Each pooled banner is parented under the scroll root, and its scale is reset to
				// one after reparenting.
				Transform trans = GameSystem.scene_controller.PoolObjectCreate(banner_base_);
				banner_drag_list_.Add(trans.GetComponent<UIDragScrollView>());
				banner_button_list_.Add(trans.GetComponent<ButtonTemplate>());
				trans.parent = banner_scroll_trans_;
				trans.localScale = Vector3.one;
				banner_trans_list_.Add(trans);
				// view_banner_info_list_ stays index-aligned with the created banner objects.
				view_banner_info_list_.Add(info);
				trans.gameObject.SetActive(true);

				// return_flag is the banner's index, which BannerButton receives and uses to look
				// up its info entry.
				banner_button_list_[create_num].return_flag = create_num;
				banner_drag_list_[create_num].scrollView = scroll_view_;
				if(notice_type_ != NoticeType.Info)
				{
					banner_button_list_[create_num].OutLayer();
				}
				create_num++;
			}

			if(create_num > 0)
			{
				// UICenterOnchild系の処理はバナー生成後に行わないと座標が正常にならない
				OnCenterEnd();
				// 1枚ずつをスクロールさせるために座標を調整
				banner_grid_.cellWidth = window_size_.x + 30;
				// Cells are the window width plus a 30-unit gap, for example 280 + 30 = 310 for
				// Banner and 644 + 30 = 674 for the other types; Reposition lays the banners out
				// at that spacing.
				banner_grid_.Reposition();

				// ページ管理初期化
				page_num_.Initialize(create_num);
				page_num_.SetPageNum(0);
				page_num_.IconSpriteSet(100);

				// Arrow presses move one page through LeftArrowButton and RightArrowButton.
				page_num_.SetArrowDelegate(LeftArrowButton, RightArrowButton);
				// ok_buttonを設定
				ok_button_.SetDelegate(OkButton);

				// For androidbackkey.
				android_back_key_.SetSendMessageObject(ok_button_.gameObject,"OnClick");

				// 画像の動的読み込み
				load_tex_enumerator_ = LoadTexture();
				// Running the loader on the scene controller keeps it alive when this object is
				// deactivated, which is why OK, BannerListDespown and OnDestroy stop it
				// explicitly.
				GameSystem.scene_controller.StartCoroutine(load_tex_enumerator_);
			}
		}

		/// <summary>
		/// Info, Summon, BigArcana and any other type share the 644 by 496 size; only Banner uses
		/// 280 by 160.
		/// </summary>
		private void SetWindowSize()
		{
			switch(notice_type)
			{
				case NoticeType.Info:
					window_size_.x = 644;
					window_size_.y = 496;
					break;
				case NoticeType.Banner:
					window_size_.x = 280;
					window_size_.y = 160;
					break;
				case NoticeType.Summon:
					window_size_.x = 644;
					window_size_.y = 496;
					break;
				default:
					window_size_.x = 644;
					window_size_.y = 496;
					break;
			}
		}

		//
		// load tex
		//
		IEnumerator LoadTexture()
		{
			// Collects the cache file names of all banners reached in this pass; the cache
			// directory is trimmed to this list at the end.
			var banner_file_name_list = new List<string>();
			// Each notice type has its own cache directory; if it stays empty, no cache file is
			// written and nothing is trimmed.
			var banner_dir_path = string.Empty;

			switch (notice_type_) {
			case NoticeType.Info:
				banner_dir_path = PathManager.BannerBigDirPath;
				break;
			case NoticeType.Banner:
				banner_dir_path = PathManager.BannerSmallDirPath;
				break;
			case NoticeType.Summon:
				banner_dir_path = PathManager.BannerSummonDirPath;
				break;
			case NoticeType.BigArcana:
				banner_dir_path = PathManager.BannerBigArcanaDirPath;
				break;
			}

			// For Banner and BigArcana the textures are sized and the button handlers wired before
			// any image arrives, and scrolling is enabled at once; Info and Summon banners get
			// their handlers only when their own image loads in DownloadTexture.
			switch(notice_type_)
			{
				case NoticeType.Banner:
				case NoticeType.BigArcana:
				{
					UITexture target = null;

					for (int i = 0; i < banner_trans_list_.Count; i++)
					{
						target = banner_trans_list_[i].GetComponent<UITexture>();
						target.width = (int)window_size_.x;
						target.height = (int)window_size_.y;

						// 最初にボタンを動かないようにする
						banner_button_list_[i].SetDelegate(BannerButton);
						banner_button_list_[i].SetPressDelegate(OnCenterStart);
						banner_button_list_[i].SetReleaseDelegate(OnCenterEnd);
					}

					scroll_view_.enabled = true;
					break;
				}
			}

			for(int i=0; i<banner_trans_list_.Count; i++)
			{
				// 消されてたら処理終了
				if (banner_trans_list_ == null || banner_trans_list_.Count <= i)
				{
					Debug.LogWarning("Already cleared banner transform.");
					break;
				}
				
				// The path field read depends on the notice type; entries with an empty path are
				// skipped and add no cache file name.
				string path = "";
				switch( notice_type )
				{
					case NoticeType.Info:
						path = view_banner_info_list_[i].big;
						break;
					case NoticeType.Banner:
						path = view_banner_info_list_[i].small;
						break;
					case NoticeType.Summon:
						path = view_banner_info_list_[i].summon;
						break;
					case NoticeType.BigArcana:
						path = select_banner_list_[i].big;
						break;

					default:
						path = view_banner_info_list_[i].big;
						break;
				}

				if(string.IsNullOrEmpty(path))
				{
					continue;
				}
				// A path without a '/' cannot be split into directory and file name, so it is
				// skipped before downloading.
				int find_point = path.LastIndexOf('/');
				if(find_point == -1)
				{
					Debug.LogWarningFormat("Invalid file path({0}).", path);
					continue;
				}

				// This name must match the cache file name built by GetBannerCacheFilePath, or
				// DeleteFileNotInList would remove a cache file still in use.
				banner_file_name_list.Add(FileUtility.GetValidFileName(Path.GetFileName(path), "_"));

				// Only one download handle is kept, so the previous one is stopped and replaced,
				// letting OkButton and OnDestroy stop whichever download is current.
				if (null != download_tex_enumerator_)
				{
					GameSystem.scene_controller.StopCoroutine(download_tex_enumerator_);
					download_tex_enumerator_ = null;
				}

                download_tex_enumerator_ = DownloadTexture(path, banner_trans_list_[i].GetComponent<UITexture>(), i, banner_dir_path);
                // Downloads run one after another; the next banner does not start until this one,
                // including its retry, is done.
                yield return GameSystem.scene_controller.StartCoroutine(download_tex_enumerator_);

				// After the download and any retry end, the banner's LoadIcon child is hidden
				// whether or not an image was loaded.
				Transform loading_trans = banner_trans_list_[i].FindChild("LoadIcon");
				if(loading_trans == null)
				{
					Debug.LogWarning("Can't find LoadIcon.");
				}
				else
				{
					loading_trans.gameObject.SetActive(false);
				}
			}

			// Cache files missing from banner_file_name_list are removed, so images for banners no
			// longer offered do not accumulate.
			if (!string.IsNullOrEmpty(banner_dir_path)) {
				FileUtility.DeleteFileNotInList(banner_dir_path, banner_file_name_list);
			}

			is_loading_ = false;

			// スクロール可能に
			scroll_view_.enabled = true;
		}

		private void BannerListDespown()
		{

			// The loader is stopped first so it cannot touch the lists cleared below.
			if (null != load_tex_enumerator_)
			{
				GameSystem.scene_controller.StopCoroutine(load_tex_enumerator_);
				load_tex_enumerator_ = null;
			}

			if(binder_ != null)
			{
				// Drops any downloaded bytes still held by the binder.
				binder_.RemoveFileAll();
			}

			if (null != banner_trans_list_)
			{
				for (var i = 0; i < banner_trans_list_.Count; i++)
				{
					GameSystem.scene_controller.PoolDespown(banner_trans_list_[i]);
				}

				banner_trans_list_.Clear();
			}

			// Textures created at runtime are destroyed explicitly here; returning the banner
			// objects to the pool does not free them.
			if(null != textures_)
			{
				for(var i = 0; i < textures_.Count; i++)
				{
					if(textures_[i].mainTexture != null)
					{
						Destroy(textures_[i].mainTexture);
					}
				}
				textures_.Clear();
			}
		}

		// 
		// バナーボタン
		// 
		private void BannerButton(int flag)
		{
			// Input is blocked with NextLayer, and each path below releases it with BackLayer,
			// either here before the scene change or in CreateNoticeWebView.
			GameSystem.button_controller.NextLayer();

			var url = view_banner_info_list_[flag].url;
			var type = view_banner_info_list_[flag].type;

#region 2016/03/30 シーン遷移を追加

			// A Banner-type entry of type 2 stores its index for the next scene and moves to scene
			// 19 instead of opening a web view.
			if((notice_type == NoticeType.Banner) && (type == 2))
			{
				// BackLayerを忘れずに！
				GameSystem.button_controller.BackLayer();
				AppGameData.temporary.current_event_banner_index_ = flag;
				GameSystem.scene_manager.NextScene(19, true, true, null); 
			}
			else
			{
				// BigArcana reads from select_banner_list_, whose order matches
				// view_banner_info_list_ for that type.
				if( notice_type == NoticeType.BigArcana )
				{
					url = select_banner_list_[flag].url;
					type = select_banner_list_[flag].type;
				}
				#region UPDATE FB368941:2017.04.25 PAYMENT LOGIC

				CreateNoticeWebView(url);

				#endregion UPDATE FB368941:2017.04.25 PAYMENT LOGIC
			}
#endregion 2016/03/30 シーン遷移を追加
		}

		#region ADD:2017.04.25 PAYMENT LOGIC

		#region ADD FB368941:2017.07.02 CONNECT LOG
		/// <summary>
		/// When a log controller exists and the URL contains "bridge", a connection log is started
		/// first, and both BackLayer and the web view wait for its completion callback; otherwise
		/// they run at once.
		/// </summary>
		void CreateNoticeWebView(string url)
		{
			if(cs_log_controller_!=null && url.IndexOf("bridge")>=0){
				cs_log_controller_.CsLogConnectionStart(
					()=>{
						GameSystem.button_controller.BackLayer();
						CreateWebView(url);
					},
					(int)Academy.CsLog.CsLogController.ConnectTypeList.download,
					null);
					return;
			}

			GameSystem.button_controller.BackLayer();
			CreateWebView(url);	
		}
		#endregion UPDATE FB368941:2017.07.02 CONNECT LOG

		void CreateWebView(string in_url)
		{
			webViewObject = GameSystem.CreateWebView();
			// Closing the view from its own UI runs CloseWebView, which deletes it and drops the
			// reference.
			webViewObject.close_call_back = () => { CloseWebView(); };
			webViewObject.Init(true);
			webViewObject.LoadURL(in_url);
			webViewObject.Draw(true);
			webViewObject.MoveButtonActive(true);
		}

		void CloseWebView()
		{
			GameSystem.DeleteWebView();
			webViewObject = null;
		}
		#endregion ADD:2017.04.25 PAYMENT LOGIC

		#region

		#region ADD : 2016/10/25

		/// <summary>
		/// Cache files are named from the last path segment only, with the same '_' argument used
		/// for the names collected in LoadTexture.
		/// </summary>
		private string GetBannerCacheFilePath(string banner_dir_path, string file_path)
		{
			var filename = Path.GetFileName(file_path);
			return FileUtility.GetValidFilePath(banner_dir_path, filename, "_");
		}

		/// <summary>
		/// Returns true only when the cache file exists and its decrypted bytes decode as an image.
		/// A decode failure destroys the temporary texture and returns false, so the caller
		/// downloads instead.
		/// </summary>
		private bool LoadCacheTexture(string banner_dir_path, string file_path, UITexture tex)
		{
			bool is_loaded_cache = false;
			var cache_path = GetBannerCacheFilePath(banner_dir_path, file_path);
			if (FileUtility.Exists(cache_path))
			{
				var load_texture_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
				load_texture_.name = Path.GetFileName(file_path);
				try
				{
					if(!load_texture_.LoadImage(FileUtility.DecryptLoadData(cache_path)))
					{
						throw new System.Exception("Failed to load image.");
					}
					tex.mainTexture = load_texture_;
					is_loaded_cache = true;
				}
				catch (System.Exception error)
				{
					Debug.LogWarningFormat("Failed to load image. message : {0}, path : {1}",
						error.Message, cache_path);
					Destroy(load_texture_);
					is_loaded_cache = false;
				}
			}
			return is_loaded_cache;
		}

		/// <summary>
		/// Registers target in textures_, tries the cache, and otherwise downloads the file from
		/// the CDN, decodes it and writes an encrypted copy to the cache directory. On success it
		/// sizes the texture and wires the banner button at index id. On failure it removes target
		/// from textures_ and, unless this is already the retry, waits a second and runs itself
		/// once more with is_retry set.
		/// </summary>
		private IEnumerator DownloadTexture(string file_path, UITexture target, int id, string banner_dir_path, bool is_retry = false)
		{
			textures_.Add(target);

			// 検索初期化
			int find_point = file_path.LastIndexOf('/');

			if(find_point == -1)
			{
				// 万が一見つからなかったらreturn
				Debug.LogWarningFormat("Invalid file path({0}).", file_path);
				yield break;
			}

			// パスを取得
			string path = file_path.Substring(0, find_point);

			// For example "a/b/c.png" gives path "a/b" and, after skipping the slash, name
			// "c.png".
			find_point++;

			// ファイル名取得
			string name = file_path.Substring(find_point, file_path.Length - find_point);


			// ローカル読み込みか通信どちらか選ぶ
			loading_status_ = (int)LoadStatus.Success;

			// Status starts as Success, so a cache hit leaves it there and only a failed download
			// sets Error.
			bool is_loaded_cache = LoadCacheTexture(banner_dir_path, file_path, target);

			// マスターダウンロード
			if (!is_loaded_cache)
			{
				// The request goes to the CDN root plus the banner's directory, and the file is
				// fetched by name into binder_.load_files, keyed by that name.
				string load_path = GameConfig.CDNServerPath + "/" + path;
				yield return GameSystem.scene_controller.StartCoroutine(binder_.LoadFile(GameSystem.scene_controller, load_path, name));

				target.alpha = 1;

				var load_texture_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
				try
				{
					load_texture_.name = name;
					if(!load_texture_.LoadImage(binder_.load_files[load_texture_.name]))
					{
						throw new System.Exception("----- load_texture.LoadImage error!!! -----");
					}

					target.mainTexture = load_texture_;

					// The downloaded bytes are encrypted into the cache before being released from
					// the binder, so a later visit can load them with LoadCacheTexture.
					if (!string.IsNullOrEmpty(banner_dir_path) && binder_.load_files.ContainsKey(load_texture_.name))
					{
						var cache_path = GetBannerCacheFilePath(banner_dir_path, file_path);
						FileUtility.EncryptSaveData(cache_path, binder_.load_files[load_texture_.name]);
					}

					// リソースを削除
					binder_.RemoveFile(load_texture_.name);
				}
				catch (System.Exception error)
				{
					// On any failure the bytes are released, the half-made texture is destroyed
					// and the status becomes Error.
					Debug.LogWarning(error.Message);
					// リソースを削除
					binder_.RemoveFile(load_texture_.name);
					Destroy(load_texture_);
					loading_status_ = (int)LoadStatus.Error;
				}
			}

			switch(loading_status_)
			{
				case (int)LoadStatus.Success:
					target.width = (int)window_size_.x;
					target.height = (int)window_size_.y;

					// 最初にボタンを動かないようにする
					banner_button_list_[id].SetDelegate(BannerButton);
					banner_button_list_[id].SetPressDelegate(OnCenterStart);
					banner_button_list_[id].SetReleaseDelegate(OnCenterEnd);
					break;
				// On failure this retries once, a second later; a banner that fails twice stays
				// blank so the banners after it still load.
				default:
					// テクスチャが生成していたら入らない変数も削除
					textures_.Remove(target);
					if (is_retry) break;
					// 数秒後に二度目のロードスタート
					yield return new WaitForSeconds(1.0f);
					download_tex_enumerator_ = DownloadTexture(file_path, target, id, banner_dir_path, true);
					yield return GameSystem.scene_controller.StartCoroutine(download_tex_enumerator_);
					break;
			}
		}

		/// <summary>
		/// Sets the shared status to Loading; DownloadTexture sets it again at the start of every
		/// attempt.
		/// </summary>
		private void PushErrorEnd(int flag)
		{
			loading_status_ = (int)LoadStatus.Loading;
		}
		#endregion


		/// <summary>
		/// Hides the current web view before deleting it through GameSystem.
		/// </summary>
		private void DeleteWebview()
		{
			webViewObject.Draw(false);
			GameSystem.DeleteWebView();
		}



		// 
		// okボタン
		// 
		private void OkButton(int flag)
		{
			// push_end runs first, before loading is stopped and the banners are torn down by
			// NoticeBannerActive(false).
			if (push_end != null)
			{
				push_end();
			}

			// 2016/06/09 画像の読み込みをやめる
			if (load_tex_enumerator_ != null)
			{
				// These coroutines were started on the scene controller, so they are stopped
				// through the scene controller.
				GameSystem.scene_controller.StopCoroutine(load_tex_enumerator_);
				load_tex_enumerator_ = null;
			}

			// downloadをやめる
			if (download_tex_enumerator_ != null)
			{
				GameSystem.scene_controller.StopCoroutine(download_tex_enumerator_);
				download_tex_enumerator_ = null;
			}

			// Despawns the banners, frees their textures and hides this object.
			NoticeBannerActive(false);

			GameSystem.scene_manager.ActiveLoadingIcon(false);
		}

		/// <summary>
		/// Moves one page back and centers on that banner, keeping view_banner_num_ and the page
		/// indicator in step.
		/// </summary>
		private void LeftArrowButton(int flag)
		{
			view_banner_num_--;
			page_num_.SetPageNum(view_banner_num_);
			center_on_.CenterOn(banner_trans_list_[view_banner_num_]);
		}

		/// <summary>
		/// Mirror of LeftArrowButton, one page forward.
		/// </summary>
		private void RightArrowButton(int flag)
		{
			view_banner_num_++;
			page_num_.SetPageNum(view_banner_num_);
			center_on_.CenterOn(banner_trans_list_[view_banner_num_]);
		}

		/// <summary>
		/// Pressing a banner marks a drag, so Update keeps its auto-advance timer at zero, and
		/// resyncs the page indicator.
		/// </summary>
		private void OnCenterStart()
		{
			is_drag_ = true;
			GameSystem.scene_manager.StartCoroutine(SetPagePoint());
		}

		/// <summary>
		/// Releasing ends the drag; BannerListCreate also calls this once after spawning banners so
		/// centering starts from the new layout.
		/// </summary>
		private void OnCenterEnd()
		{
			is_drag_ = false;
			GameSystem.scene_manager.StartCoroutine(SetPagePoint());
		}

		/// <summary>
		/// One frame later, maps the centered object back to its index in banner_trans_list_; if it
		/// is not one of these banners, the page indicator is not updated.
		/// </summary>
		private IEnumerator SetPagePoint()
		{
			// 1フレーム待たないとname変わらない
			yield return true;

			if (null != center_on_.centeredObject)
			{
				view_banner_num_ = banner_trans_list_.IndexOf(center_on_.centeredObject.transform);

				if (view_banner_num_ < 0)
				{
					Debug.LogWarning("Not find transform.", center_on_.centeredObject.transform);
					yield break;
				}

				page_num_.SetPageNum(view_banner_num_);
			}
		}

		#endregion

		/// <summary>
		/// Only the Banner type auto-advances. After loading has finished and with at least one
		/// banner, 10 seconds without dragging move it to the next banner, wrapping from the last
		/// to the first; with 3 banners the index goes 0, 1, 2, 0.
		/// </summary>
		void Update()
		{
			if(is_drag_)
			{
				// The drag reset comes before the early returns, so it applies to every type.
				toggle_time_ = 0;
			}

			if(is_loading_)
			{
				return;
			}

			if(notice_type != NoticeType.Banner)
			{
				return;
			}

			if(banner_drag_list_.Count <= 0)
			{
				return;
			}

			toggle_time_ += Time.deltaTime;
			if(toggle_time_ >= 10)
			{
				toggle_time_ = 0;
				if(view_banner_num_ >= banner_drag_list_.Count - 1)
				{
					view_banner_num_ = 0;
				}
				else
				{
					view_banner_num_++;
				}

				center_on_.CenterOn(banner_drag_list_[view_banner_num_].transform);
				page_num_.SetPageNum(view_banner_num_);
			}
		}

		/// <summary>
		/// When on_start_ is set, the notice shows itself on start. The log controller is looked up
		/// in the scene and stays null if none exists, which makes CreateNoticeWebView skip
		/// logging.
		/// </summary>
		void Start()
		{
			if(on_start_)
			{
				NoticeBannerActive(true);
			}

			cs_log_controller_ = GameObject.FindObjectOfType<Academy.CsLog.CsLogController>();

		}

		void OnDestroy()
		{
			// The null checks on the scene controller cover the case where it no longer exists
			// when this object is destroyed.
			if (load_tex_enumerator_ != null)
			{
				if (GameSystem.scene_controller != null)
					GameSystem.scene_controller.StopCoroutine(load_tex_enumerator_);
				load_tex_enumerator_ = null;
			}

			if (download_tex_enumerator_ != null)
			{
				if (GameSystem.scene_controller != null)
					GameSystem.scene_controller.StopCoroutine(download_tex_enumerator_);
				download_tex_enumerator_ = null;
			}


			// Runtime textures are destroyed, as in BannerListDespown.
			for (int i = 0; i < textures_.Count; i++)
			{
				if (textures_[i].mainTexture != null)
				{
					Destroy(textures_[i].mainTexture);
				}
			}

			if (select_banner_list_ != null)
			{
				this.select_banner_list_.Clear();
				this.select_banner_list_ = null;
			}

			banner_base_ = null;
			banner_scroll_trans_ = null;
			scroll_view_ = null;
			banner_grid_ = null;
			ui_base_obj_ = null;
			page_num_ = null;
			ok_button_ = null;
			center_on_ = null;
			panels_ = null;

			if (binder_ != null)
			{
				binder_.Dispose();
			}

			// Button delegates are cleared so pooled buttons no longer call back into this
			// destroyed component.
			for (int i = 0; i < banner_button_list_.Count; i++)
			{
				banner_button_list_[i].DelegateClear();
			}

			binder_ = null;
			banner_drag_list_.Clear();
			banner_drag_list_ = null;
			banner_button_list_.Clear();
			banner_button_list_ = null;
			banner_trans_list_.Clear();
			banner_trans_list_ = null;
			view_banner_info_list_.Clear();
			view_banner_info_list_ = null;

			textures_.Clear();
			textures_ = null;
			webViewObject = null;
		}
	}
}
