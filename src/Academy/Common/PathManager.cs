using System.IO;
using Academy;

namespace Academy.Common
{
	/// <summary>
	/// Path manager.
	/// 書かれているファイルパスを返すだけのクラス
	/// 他クラスからの参照
	/// </summary>
	public static class PathManager
	{
		/// <summary>
		/// Gets the banner big dir path
		/// バナー画像　端末からの入り口
		/// property
		/// </summary>
		/// <value>
		/// The banner_big path
		/// </value>
		static string banner_big_dir_path;
		/// <summary>
		/// The path is built and its folder is created once, on first access, and then cached for
		/// the life of the process.
		/// </summary>
		public static string BannerBigDirPath{get{
				if(string.IsNullOrEmpty(banner_big_dir_path)){
					// The root is CRI's install target path; if that is not set yet, the result is
					// cached anyway and does not change afterwards.
					banner_big_dir_path = Path.Combine(CRI.BindModule.installTargetPath,"banner/big/");
					FileUtility.CheckCreateDirectory(banner_big_dir_path);
				}
				return banner_big_dir_path;
			}}
		
		
		/// <summary>
		/// Gets the banner small dir path
		/// ots画像　端末からの入り口
		/// property
		/// </summary>
		/// <value>
		/// The banner_small path
		/// </value>
		static string banner_small_dir_path;
		public static string BannerSmallDirPath{get{
				if(string.IsNullOrEmpty(banner_small_dir_path)){
					banner_small_dir_path= Path.Combine(CRI.BindModule.installTargetPath,"banner/small/");
					FileUtility.CheckCreateDirectory(banner_small_dir_path);
				}
				return banner_small_dir_path;
			}}
		
		/// <summary>
		/// Gets the banner big arcana dir path
		/// バナー下画像　端末からの入り口
		/// </summary>
		/// <value>
		/// The banner big arcana dir path.
		/// </value>
		static string banner_big_arcana_dir_path;
		public static string BannerBigArcanaDirPath{get{
				if(string.IsNullOrEmpty(banner_big_arcana_dir_path)){
					banner_big_arcana_dir_path= Path.Combine(CRI.BindModule.installTargetPath,"banner/big_arcana/");
					FileUtility.CheckCreateDirectory(banner_big_arcana_dir_path);
				}
				return banner_big_arcana_dir_path;
			}}

		/// <summary>
		/// Gets the banner summon dir path
		/// 召喚専用画像　端末からの入り口
		/// property
		/// </summary>
		/// <value>
		/// The banner summon dir path
		/// </value>
		static string banner_summon_dir_path;
		public static string BannerSummonDirPath{
			get{
				if(string.IsNullOrEmpty(banner_summon_dir_path)){
					banner_summon_dir_path= Path.Combine(CRI.BindModule.installTargetPath,"banner/summon/");
					FileUtility.CheckCreateDirectory(banner_summon_dir_path);
				}
				return banner_summon_dir_path;
			}}

		/// <summary>
		/// ショップ用バナー
		/// 生成
		/// </summary>
		static string banner_shop_dir_path;
		public static string BannerShopDirPath{
			get{
				if(string.IsNullOrEmpty(banner_shop_dir_path)){
					banner_shop_dir_path= Path.Combine(CRI.BindModule.installTargetPath,"banner/shop/");
					FileUtility.CheckCreateDirectory(banner_shop_dir_path);
				}
				return banner_shop_dir_path;
			}
		}

		/// <summary>
		/// 放送データリストへの入り口
		/// </summary>
		/// <value>The data prophecy list dir path.</value>
		static string data_prophecy_list_dir_path;
		public static string DataProphecyListDirPath{
			get{
				if(string.IsNullOrEmpty(data_prophecy_list_dir_path)){
					data_prophecy_list_dir_path=Path.Combine(CRI.BindModule.installTargetPath,"data/p_list/");
					FileUtility.CheckCreateDirectory(data_prophecy_list_dir_path);
				}
				return data_prophecy_list_dir_path;
			}}
		
		/// <summary>
		/// 現在放送データリスト
		/// </summary>
		/// <value>The data prophecy list now file path.</value>
		static string data_prophecy_list_now_file_path;
		public static string DataProphecyListNowFilePath{
			get{
				if(string.IsNullOrEmpty(data_prophecy_list_now_file_path)){
					// Unlike the folder properties, the file paths only build a name; reading
					// DataProphecyListDirPath makes sure the folder exists, but the file itself is
					// not created.
					data_prophecy_list_now_file_path= Path.Combine(DataProphecyListDirPath, "nn");
				}
				return data_prophecy_list_now_file_path;
			}}
		
		/// <summary>
		/// 次回放送データリスト
		/// </summary>
		/// <value>The data prophecy list wait file path.</value>
		static string data_prophecy_list_wait_file_path;
		public static string DataProphecyListWaitFilePath{
			get{
				if(string.IsNullOrEmpty(data_prophecy_list_wait_file_path)){
					data_prophecy_list_wait_file_path= Path.Combine(DataProphecyListDirPath, "nw");
				}
				return data_prophecy_list_wait_file_path;
			}}
		
		/// <summary>
		/// 以前放送データリスト
		/// </summary>
		/// <value>The data prophecy list old file path.</value>
		static string data_prophecy_list_old_file_path;
		public static string DataProphecyListOldFilePath{
			get{
				if(string.IsNullOrEmpty(data_prophecy_list_old_file_path)){
					data_prophecy_list_old_file_path= Path.Combine(DataProphecyListDirPath, "no");
				}
				return data_prophecy_list_old_file_path;
			}}
		
		/// <summary>
		/// クエストアイコン更新リスト
		/// </summary>
		/// <value>The data prophecy list que file path.</value>
		static string data_prophecy_list_que_file_path;
		public static string DataProphecyListQueFilePath{
			get{
				if(string.IsNullOrEmpty(data_prophecy_list_que_file_path))
					data_prophecy_list_que_file_path= Path.Combine(DataProphecyListDirPath, "nq");
				return data_prophecy_list_que_file_path;
			}}
		
		
		
	}
}
