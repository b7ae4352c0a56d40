/*
 * Builds a grid of pooled banner rows from server banner entries and fills each with an image,
 * taken from an encrypted local cache when present, otherwise downloaded from the CDN and then
 * cached. CreateBanner is a coroutine: it places and initialises all rows, prunes cached files no
 * longer listed, repositions the grid, then wires each row and loads images one banner at a time,
 * waiting on each download. banner_type_ picks which of the entry's three file names is used, and
 * the entry's typeId picks the cache directory through banner_dir_path_map. Initialization must
 * run first to set the prefab and pool.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using API;

namespace Academy.Common
{
	/// <summary>バナーを表示するベースクラス</summary>
	public class BaseNoticeBanner : PoolControllerBace
	{
		/// <summary>	種別	</summary>
		[System.Serializable]
		public enum BannerType {
			Big,		// デカバナー(お知らせ画面
			Small,		// 小バナー(広告)
			Summon,		// ガチャバナー
		};
		[SerializeField] private	UIGrid				item_parent_grid_;			    // リスト配置のグリッド
		/// <summary>
		/// Picks the one cache directory CreateBanner prunes; each banner is cached in the
		/// directory of its own typeId.
		/// </summary>
		[SerializeField] private	BaseNoticeBanner.NoticeType		notice_type_ = NoticeType.Shop;			// 表示するバナーの種類
		[SerializeField] private	BaseNoticeBanner.BannerType		banner_type_;			// 表示するバナーの種類

		private	BaseNoticeBannerItem		spawn_prefab_object_;						// リスト描画の原型
		/// <summary>
		/// Created on the first download and reused; each file is removed from it once handled.
		/// </summary>
		private	CRI.BindModule				binder_;

		/// <summary>
		/// Index-aligned with item_list_ and banner_item_list_ while CreateBanner runs.
		/// </summary>
		private	List<KeyValuePair<API.BannerInfoData.OpenInfoData, Transform>>	item_object_list_ = new List<KeyValuePair<API.BannerInfoData.OpenInfoData, Transform>>();	// spawn_prefab_object_をpool制御して格納する　拡張を想定して
		private	List<API.BannerInfoData.OpenInfoData>							item_list_ = new List<API.BannerInfoData.OpenInfoData>();	// オリジナル
		private	List<BaseNoticeBannerItem>	banner_item_list_ = new List<BaseNoticeBannerItem>();	// オリジナル

		/// <summary>初期化</summary>
		public virtual void Initialization<T>( T in_prefab_object ) where T : BaseNoticeBannerItem
		{
			spawn_prefab_object_ = in_prefab_object;
			PoolCreate( in_prefab_object.GetType().Name, gameObject, false );
		}

		/// <summary>バナーリストの作成</summary>
		public System.Collections.IEnumerator CreateBanner( List<API.BannerInfoData.OpenInfoData> in_list, System.Action<API.BannerInfoData.OpenInfoData> in_called_when_pushed )
		{
			// Keeps the caller's list itself, not a copy, so AllDespown's Clear also empties the
			// caller's list.
			item_list_ = in_list;
			banner_item_list_.Clear();
			List<string> l_banner_file_name_list = new List<string>();

			for (int banner = 0; banner < item_list_.Count; banner++) {
				Transform banner_trans = PoolObjectCreate( spawn_prefab_object_.transform );
				// The row is read back by the loop counter, which lines up only if
				// item_object_list_ was empty on entry, as AllDespown leaves it.
				item_object_list_.Add( new KeyValuePair<API.BannerInfoData.OpenInfoData, Transform>( item_list_[banner], banner_trans ));

				banner_trans.parent = item_parent_grid_.transform;
				banner_trans.localScale = Vector3.one;

				BaseNoticeBannerItem banner_item = item_object_list_[banner].Value.GetComponent<BaseNoticeBannerItem>();
				banner_item.Initialization();
				banner_item_list_.Add( banner_item );

				// Names are cut to their last path part and sanitised with the same "_"
				// replacement used in GetBannerCacheFilePath, giving the set of cached files to
				// keep.
				switch (banner_type_) {
				case BannerType.Big:
					l_banner_file_name_list.Add(FileUtility.GetValidFileName(Path.GetFileName(item_list_[banner].bigBannerName), "_"));
					break;
				case BannerType.Small:
					l_banner_file_name_list.Add(FileUtility.GetValidFileName(Path.GetFileName(item_list_[banner].smallBannerName), "_"));
					break;
				case BannerType.Summon:
					l_banner_file_name_list.Add(FileUtility.GetValidFileName(Path.GetFileName(item_list_[banner].summonBannerName), "_"));
					break;
				}
			}
			// 不要なファイルを削除する
			FileUtility.DeleteFileNotInList(GetFilePath(notice_type_), l_banner_file_name_list);

			// Runs once after all rows are parented, before any image arrives.
			item_parent_grid_.Reposition();
			for (int banner = 0; banner < item_list_.Count; banner++) {
				BaseNoticeBannerItem banner_item = banner_item_list_[banner];
				banner_item.CallSpawn( item_list_[banner], PushItemDelegate, in_called_when_pushed );

				// キャッシュバナーの読み込み
				if (LoadCasheBanner(banner_item, banner_item.banner_texture)) {
					banner_item.LoadingIcon(false);
				}
				else {
					// 通信でダウンロード
					yield return GameSystem.instance.StartCoroutine(DownLoadBannerConnection(banner_item, banner_item.banner_texture));
				}
			}
		}

		/// <summary>リストを全部削除</summary>
		public override void AllDespown()
		{
			item_list_.Clear();
			for( var i = 0; i < item_object_list_.Count; ++i ) {
				// Each row's Despown runs before the pool takes the objects back.
				item_object_list_[ i ].Value.GetComponent<BaseNoticeBannerItem>().Despown();
			}
			item_object_list_.Clear();
			base.AllDespown();
		}

		/// <summary>削除関数(親に変わって削除を行う)</summary>
		public override void OnDestroy()
		{
			item_list_.Clear();
			for( var i = 0; i < item_object_list_.Count; ++i ) {
				var obj = item_object_list_[ i ];
				// Rows whose objects were already destroyed are skipped.
				if( null != obj.Value ) {
					item_object_list_[ i ].Value.GetComponent<BaseNoticeBannerItem>().DestroyItem();
				}
			}
			item_object_list_.Clear();

			base.OnDestroy();
		}

		/// <summary>バナーが押された時に呼ばれる関数</summary>
		/// <param name="in_item_data">In_item_data.</param>
		protected virtual void PushItemDelegate( API.BannerInfoData.OpenInfoData in_item_data )
		{
		}

		/// <summary>キャッシュされたバナーを読み込む関数</summary>
		private bool LoadCasheBanner(BaseNoticeBannerItem in_banner_item, UITexture in_banner_texture) {
			// ファイル名が無い場合はダミー画像なのでファイル読み込み処理を行わない
			string file_path = GetFileBannerName(in_banner_item.banner_info_data);
			// An empty name returns false; the download path then exits at the same check.
			if(System.String.IsNullOrEmpty(file_path) == true || file_path == string.Empty) {
				return false;
			}
			string banner_dir = GetFilePath(in_banner_item.banner_info_data);
			return LoadCacheTexture(banner_dir, file_path, in_banner_texture);
		}
		/// <summary>キャッシュされたバナーを読み込む関数</summary>
		private bool LoadCacheTexture(string banner_dir_path, string file_path, UITexture tex) {
			bool ret = false;

			//キャッシュからバナー読込み
			string cache_path = GetBannerCacheFilePath(banner_dir_path, file_path);
			// No cache file gives false, so CreateBanner downloads instead.
			if (!FileUtility.Exists(cache_path)) {
				return ret;
			}

			// LoadImage replaces the 0x0 size with the image's own size.
			var load_texture = new Texture2D( 0, 0, TextureFormat.ARGB32, false );
			load_texture.name = Path.GetFileName(file_path);
			try {
				if (!load_texture.LoadImage(FileUtility.DecryptLoadData(cache_path))) {
					throw new System.Exception("Failed to load image.");
				}
				tex.mainTexture = load_texture;
				ret = true;
			}
			catch(System.Exception e) {
				//失敗したらwarningログを出してテクスチャを破棄
				Debug.LogWarningFormat("Failed to load image. message : {0}, path : {1}", e.Message, cache_path);
				// The half-made texture is destroyed, and false sends the caller to the download.
				Object.Destroy(load_texture);
				ret = false;
			}
			return ret;
		}

		private	IEnumerator	DownLoadBannerConnection(BaseNoticeBannerItem in_banner_item, UITexture in_banner_texture, bool in_is_retry = false)
		{
			// ファイル名が無い場合はダミー画像なのでファイル読み込み処理を行わない
			string file_path = GetFileBannerName(in_banner_item.banner_info_data);
			if(System.String.IsNullOrEmpty(file_path) == true || file_path == string.Empty) {
				yield break;
			}
			string banner_dir = GetFilePath(in_banner_item.banner_info_data);

			// ファイル名からディレクトリと名前を抜き出す
			int find_point = file_path.LastIndexOf('/');
			if (find_point <= (-1)) {
				Debug.LogWarningFormat("Invalid file path({0}).", file_path);
				yield break;
			}
			string path = file_path.Substring(0, find_point);
			find_point++;
			string name = file_path.Substring(find_point, (file_path.Length - find_point));
			string load_path = GameConfig.CDNServerPath + "/" + path;

			if (null == binder_) {
				binder_ = new CRI.BindModule();
			}

			// Waits until the binder has fetched the file; its bytes are then read from load_files
			// under the bare file name.
			yield return GameSystem.scene_controller.StartCoroutine(binder_.LoadFile(GameSystem.scene_controller, load_path, name));

			if (null == in_banner_texture) {
				yield break;
			}
			in_banner_texture.alpha = 1.0f;

			Texture2D load_texture_ = new Texture2D( 0, 0, TextureFormat.ARGB32, false );
			bool is_success = true;
			try
			{
				load_texture_.name = name;
				// A missing key throws here too, so it counts as a failed attempt.
				if (!load_texture_.LoadImage(binder_.load_files[load_texture_.name])) {
					throw new System.Exception( "----- load_texture.LoadImage error!!! -----" );
				}
				in_banner_texture.mainTexture = load_texture_;
				// Only a successful decode is cached, encrypted, under the same path
				// LoadCacheTexture reads.
				if (!System.String.IsNullOrEmpty(banner_dir) && binder_.load_files.ContainsKey(load_texture_.name)) {
					string cache_path = GetBannerCacheFilePath(banner_dir, file_path);
					FileUtility.EncryptSaveData(cache_path, binder_.load_files[load_texture_.name]);
				}
				// Bytes are removed from the shared binder on both success and failure.
				binder_.RemoveFile(load_texture_.name);
			}
			catch ( System.Exception e )
			{
				Debug.LogWarning( e.Message );
				binder_.RemoveFile(load_texture_.name);
				Object.Destroy( load_texture_ );
				is_success = false;
			}

			// A failed download is tried once more; a banner that fails twice stays blank so the
			// banners after it still load.
			if( !is_success && !in_is_retry ) {
				yield return new WaitForSeconds(1.0f);
				yield return GameSystem.scene_controller.StartCoroutine(DownLoadBannerConnection(in_banner_item, in_banner_texture, true));
			} else {
				// Reached on success and after a failed retry, so the icon is hidden either way.
				in_banner_item.LoadingIcon(false);
			}
		}

		/// <summary>
		/// キャッシュのファイルパスを返す
		/// </summary>
		/// <returns>キャッシュファイルパス。</returns>
		private string GetBannerCacheFilePath( string in_banner_dir_path, string in_file_path ) {
			// Only the last part of the name is kept; the directory comes from the banner's type.
			string file_name = Path.GetFileName( in_file_path );
			string file_path = FileUtility.GetValidFilePath(in_banner_dir_path, file_name, "_");
			return file_path;
		}

		/// <summary>
		/// バナーのファイルパスを取得する
		/// </summary>
		private string GetFilePath( API.BannerInfoData.OpenInfoData in_open_info_data ) {
			// typeId is cast straight to NoticeType. Example: 3 maps to RankingEvent and
			// BannerBigArcanaDirPath, while 4 (OtherEvent) or any unlisted value falls back to
			// BannerBigDirPath.
			var notice_type = (NoticeType)in_open_info_data.typeId;
			if (banner_dir_path_map.ContainsKey(notice_type)) {
				return banner_dir_path_map[notice_type];
			}
			return PathManager.BannerBigDirPath;
		}

		/// <summary>
		/// バナーのファイルパスを取得する
		/// </summary>
		private string GetFilePath( NoticeType in_notice_type ) {
			if (banner_dir_path_map.ContainsKey(in_notice_type)) {
				return banner_dir_path_map[in_notice_type];
			}
			return PathManager.BannerBigDirPath;
		}

		/// <summary>バナーのファイル名を取得する</summary>
		private string GetFileBannerName( API.BannerInfoData.OpenInfoData in_open_info_data ) {
			switch (banner_type_) {
			case BaseNoticeBanner.BannerType.Big:
				return in_open_info_data.bigBannerName;
			case BaseNoticeBanner.BannerType.Small:
				return in_open_info_data.smallBannerName;
			case BaseNoticeBanner.BannerType.Summon:
				return in_open_info_data.summonBannerName;
			}
			// Reached only for a BannerType value outside the three members.
			return PathManager.BannerBigDirPath;
		}

		/// <summary>NoticeTypeに対応したファイルパスマップを返す</summary>
		private Dictionary<NoticeType, string> banner_dir_path_map {
			get {
				if (null == banner_dir_path_map_) {
					// Built on first use and kept.
					banner_dir_path_map_ = new Dictionary<NoticeType, string>() {
						{NoticeType.OperationInfo, PathManager.BannerSmallDirPath},
						{NoticeType.SeasonEvent, PathManager.BannerSmallDirPath},
						{NoticeType.RankingEvent, PathManager.BannerBigArcanaDirPath},
						{NoticeType.Summon, PathManager.BannerSummonDirPath},
						{NoticeType.Shop, PathManager.BannerShopDirPath},
					};
				}
				return banner_dir_path_map_;
			}
		}
		private Dictionary<NoticeType, string> banner_dir_path_map_;

		///	<summary>表示するバナーの種別情報</summary>
		private enum NoticeType {
			/// <summary>
			/// Values match the typeId numbers cast in GetFilePath.
			/// </summary>
			OperationInfo = 1,
			SeasonEvent   = 2,
			RankingEvent  = 3,
			OtherEvent    = 4,
			Summon        = 5,
			Shop          = 6,
		};
	}
}
