/*
 * Holds process-wide game settings: fixed constants, server endpoints that SetConnectServer can
 * replace at runtime, and one shared GameConfigData instance that most properties read and write
 * through. The save-data lifecycle runs through IsGameData to check for a file, then either
 * CreateGameData to build a fresh record and write it, or LoadGameData to read it back;
 * SaveGameData persists later changes. LoadGameData and SaveGameData build their AES key the same
 * way from identically seeded generators, so a file written by one can be read by the other.
 * Several URL properties are assembled on each read from GameID, UUID and DeviceType.
 */
using UnityEngine;
using System;
using System.IO;
using Encryption;

namespace Academy
{
	/// <summary>
	/// ゲーム設定
	/// </summary>
	public static class GameConfig
	{
		/// バージョンコード
		public const int AppVerCode = 1;
		/// 端末パスワード
		public const string AppSecurityPassword = "YOUR_APP_SECURITY_PASSWORD";
		
		// 画面サイズ
		public const float Screen_Size_Width = 640;
		public const float Screen_Size_Height = 1136;
		
		// アバターキャッシュ設定
		public const int AvatarCacheMax = 2;
		
		// 外部決済で使用する通貨名
		public const string priceCurrency = "JPY";
		
		// 所持上限
		public const int GoldMax = 999999999;
		public const int AmethystMax = 999999999;
		
		#region ゲーム設定
		/// ゲームID Release
		private const int ReleaseGameID = 80;
		/// ゲームID Development
		private const int DevGameID = 242;
		
		/// <summary>
		/// ゲームID
		/// </summary>
		public const int GameID = ReleaseGameID;
		
		/// ゲームデータファイル名
		private const string GameDataName = "game_data";
		#endregion
		
		#region ストア設定
		// ストアアドレス用のパッケージ名
		public const string StoreCode = "com.square_zenvivel.android_googleplay.yogensha";
		#endregion
		
		#region 広告設定
		/// iAdApp ID
		public const int	iAd_AppID	= 0;
		/// iAdApp Key
		public const string	iAd_AppKey = "YOUR_IAD_APP_KEY";
		#endregion
		
		#region WEB設定
		public const string Web_Official = "http://game.example/";	//公式サイト
		public const string Web_UseRule	= "https://cache.platform.example/guest/information/27572"; //利用規約URL
		public const string Web_Privacy	= "http://www.corp.example/privacy/";	// プライバシーポリシー
		public const string Twitter_Official = "https://twitter.com/example_official?lang=ja"; //公式Twitter
		#endregion
		
		#region BRIDGE
		/// タイプ名
		public const string BRIDGE_Type = "";
		/// BRIDGEゲートウェイAPI
		public static string BRIDGE_Gateway { get; set; } = "https://" + "" + "psg.platform.example";
		
		public static string BRIDGE_Information {
			get {
				// Built on every read, with GameID inserted as a query parameter.
				return "https://" + "cache.platform.example/api/information?game_id=" + GameID + "&type=1&device=sp&tab=on&trans=1";
			}
		}
		
		/// Bridge公式サイト
		public static string BRIDGE_Official {
			get {
				return "https://platform.example/?utm_source=yogensya_fta&utm_medium=app";
			}
		}
		
		/// 引き継ぎAPI
		public static string BRIDGE_Inheriting {
			// Reads BRIDGE_Gateway and UUID at call time, so a gateway assigned later or a UUID
			// created later is picked up. Example: gateway G, GameID 80 and UUID U give
			// "G/ntv/80/update/top?UUID=U&type=2"; a null UUID is formatted as an empty string.
			get {
				return string.Format("{0}/ntv/{1}/update/top?UUID={2}&type={3}"
									 , BRIDGE_Gateway, GameID, UUID, (int)DeviceType);
			}
		}
		#endregion
		
		#region ニフティクラウド設定
		/// Application Key
		public const string NCMBApplicationKey = "YOUR_NCMB_APPLICATION_KEY";
		/// Client Key
		public const string NCMBClientKey = "YOUR_NCMB_CLIENT_KEY";
		/// Android Sender ID
		public const string NCMBAndroidSenderID = "YOUR_ANDROID_SENDER_ID";
		#endregion
		
		/// デバイスタイプ
		public const int DeviceType = 2;
		
		// 接続サーバー
		private static string _APIServerPath = "https://api.game.example";
		private static string _CDNServerPath = "https://cache.game.example";
		private static bool _ConnectReleaseServer = true; // 実動用のサーバーに接続？
		
		/// <summary>
		/// アプリバージョン
		/// </summary>
		public static string AppVer {
			get {
				return BuildSetting.GetVersion(false);
			}
		}
		
		/// <summary>
		/// APIサーバーのパス
		/// </summary>
		public static string APIServerPath {
			get {
				return _APIServerPath;
			}
		}
		
		/// <summary>
		/// CDNサーバーのパス
		/// </summary>
		public static string CDNServerPath {
			get {
				return _CDNServerPath;
			}
		}
		
		/// <summary>
		/// サーバー接続先
		/// </summary>
		public static ConnectServer ConnectReleaseServer {
			get {
				// Maps the stored flag to the enum: true gives Rel and false gives Dev.
				return _ConnectReleaseServer ? ConnectServer.Rel : ConnectServer.Dev;
			}
		}
		
		/// <summary>
		/// ユーザーID
		/// </summary>
		public static string UserID {
			get {
				// These accessors read the shared game_config_data, so before LoadGameData or
				// CreateGameData they return the defaults of a freshly constructed GameConfigData.
				return game_config_data.user_id;
			}
		}
		
		/// <summary>
		/// UUID
		/// </summary>
		public static string UUID {
			get {
				return game_config_data.uuid;
			}
		}
		
		/// リソース認識キー
		public static string ResourceKey {
			get {
				return game_config_data.resourceCode;
			}
		}
		
		/// <summary>
		/// プッシュ通知ID
		/// </summary>
		public static string ObjectId {
			get {
				return game_config_data.pushObjectId;
			}
			set {
				// A null value is ignored, so this setter can never clear a stored push ID.
				if (value == null) {
					return;
				}
				game_config_data.pushObjectId = value;
			}
		}

		/// <summary>
		/// 現在選択している旧デッキのディレクトリ番号
		/// </summary>
		public static int BattleDeckNo {
			get {
				return game_config_data.battle_old_deckNo;
			}
			set {
				game_config_data.battle_old_deckNo = value;
			}
		}
		
		/// <summary>
		/// セッションID
		///  ゲーム起動時の認証トークンなどでサーバに送信します
		/// </summary>
		public static string SessionID { get; set; }

		/// <summary>
		/// cocos2d-xから取得したGetNativeSessionID
		/// </summary>
		public static string NativeSessionId { get; set; }

		/// <summary>
		/// ソーシャル連携して共有するユーザIDをSHA-256で暗号化した文字列
		/// SDKにて取得
		/// </summary>
		public static string SharedSecurityKey { get; private set; }

		/// <summary>
		/// ゲーム設定データ
		/// </summary>
		public static GameConfigData game_config_data { get; private set; } = new GameConfigData();

		/// <summary>
		/// Only release == 1 selects the release server; any other value selects development. An
		/// empty URL falls back to the built-in host, but null is not equal to string.Empty and is
		/// stored as given.
		/// </summary>
		public static void SetConnectServer(string api_server_url, string cdn_server_url, int release) {

			_ConnectReleaseServer = release == 1 ? true : false;
			_APIServerPath = (api_server_url != string.Empty) ? api_server_url : "https://api.game.example";
			_CDNServerPath = (cdn_server_url != string.Empty) ? cdn_server_url : "https://cache.game.example";
		}

		public static bool IsGameData() {
			bool IsOldData = true;
			// Comparing with true leaves the plain result, so this returns true when a file exists
			// at either the current path or the old path.
			return File.Exists(GetGameDataPath()) || File.Exists(GetOldGameDataPath()) == IsOldData;
		}
		
		public static void CreateGameData() {
			// The order matters: Reset nulls uuid and resourceCode, so both keys must be generated
			// after it.
			game_config_data = new GameConfigData();
			game_config_data.Reset();
			CreateUUID();
			CreateResourceKey();
			
			// 展開されたデータを削除する
			DeleateResource();
			
			SaveGameData();
		}

		public static string GetOldGameDataPath() {
			// The old location sits under the install directory; the current one (next method)
			// sits under the save-data directory, with the same file name.
			return string.Format("{0}/{1}",CRI.BindModule.installTargetPath,GameDataName);
		}

		public static string GetGameDataPath() {
			return string.Format("{0}/{1}",CRI.BindModule.saveDataTargetPath,GameDataName);
		}

		public static void LoadGameData() {
			// セーブデータの読込み
			System.Random rseed1 = new System.Random (540349184);
			System.Random rseed2 = new System.Random (450234514);
			System.Random rseed3 = new System.Random (435782901);
			System.Random rseed4 = new System.Random (64572345);
			
			string path = GetGameDataPath();
			
			// The old path is only a read fallback. Saving always writes to the current path, so
			// after the first save the old file is no longer read.
			if (!File.Exists (path)) {
				path = GetOldGameDataPath();
			}
			
			using (SecureFile file = new SecureFile()) {
				AES aes = new AES();
				aes.SetAesKey (rseed1.Next(10000000, 99999999).ToString() + rseed2.Next(10000000, 99999999).ToString(),
				               rseed3.Next(10000000, 99999999).ToString() + rseed4.Next(10000000, 99999999).ToString());
				byte[] seedID;
				
				file.Load (path, aes, out seedID);
				// A null seedID counts as no usable data, and the in-memory game_config_data is
				// left as it was.
				if (seedID == null) {
					// 新規作成
					return;
				}
				
				GameConfig.game_config_data = file.GetJson<GameConfigData> ();
			}
		}
		public static void SaveGameData() {
			// データ保存
			System.Random rseed1 = new System.Random (540349184);
			System.Random rseed2 = new System.Random (450234514);
			System.Random rseed3 = new System.Random (435782901);
			System.Random rseed4 = new System.Random (64572345);
			using (SecureFile file = new SecureFile()) {
				AES aes = new AES();
				aes.SetAesKey (rseed1.Next(10000000, 99999999).ToString() + rseed2.Next(10000000, 99999999).ToString(),
				               rseed3.Next(10000000, 99999999).ToString() + rseed4.Next(10000000, 99999999).ToString());
				
				file.SetJson(game_config_data);
				file.Save(GetGameDataPath(), aes, true);
			}
		}

		#region ゲーム設定データに対する処理
		/// <summary>
		/// 新規ユーザ
		/// </summary>
		public static void NewUser() {
			// Clearing user_id lets SetUserID accept a new ID. A fresh UUID is issued, but nothing
			// is saved here.
			game_config_data.user_id = null;
			CreateUUID();
		}
		
		/// <summary>
		/// ユーザーID設定
		/// </summary>
		/// <param name="userID">ユーザーID</param>
		public static void SetUserID(string userID) {
			// The first ID assigned is kept; later calls do nothing until NewUser or
			// CreateGameData clears it.
			if (game_config_data.user_id == null) {
				game_config_data.user_id = userID;
			}
		}
		
		/// <summary>
		/// フレンドコード設定
		/// </summary>
		/// <param name="frendCode">フレンドコード.</param>
		public static void SetFriendCode(string frendCode) {
			// Splits the code into groups of 3, 3 and 4 characters separated by commas; for
			// example, "1234567890" becomes "123,456,7890".
			if(frendCode.Length > 6) {// 6以下は処理しない
				System.Text.StringBuilder buf = new System.Text.StringBuilder();
				buf.AppendFormat("{0},", frendCode.Substring(0,3));
				buf.AppendFormat("{0},", frendCode.Substring(3,3));
				buf.AppendFormat("{0}", frendCode.Substring(6,4));
				game_config_data.friend_code = buf.ToString();
			}
		}
		#endregion

		#region UUID
		/// <summary>
		/// UUIDチェック
		/// </summary>
		/// <returns>true:あり / false:なし</returns>
		public static bool IsUUID() {
			// A UUID exists only after CreateUUID has run or one has been loaded from the save
			// file.
			return (game_config_data.uuid != null);
		}
		
		/// <summary>
		/// UUID生成
		/// </summary>
		private static void CreateUUID() {
			game_config_data.uuid = System.Guid.NewGuid().ToString();
		}
		
		/// <summary>
		/// UUID消去
		/// </summary>
		public static void DeleteUUID() {
			game_config_data.uuid = null;
		}
		
		public static void SaveUUID() {
			
		}

		#endregion

		#region リソース認識キー
		/// <summary>
		/// リソース認識キーチェック
		/// </summary>
		/// <returns>true:あり / false:なし</returns>
		public static bool IsResourceKey() {
			return (game_config_data.resourceCode != null);
		}

		/// <summary>
		/// リソース認識キー生成
		/// </summary>
		private static void CreateResourceKey() {
			// Removing the hyphens from a GUID string leaves 32 hexadecimal characters.
			game_config_data.resourceCode = System.Guid.NewGuid().ToString().Replace("-",string.Empty);
		}

		/// 展開済みデータを削除する
		private static void DeleateResource() {
			// Both the install directory and the save-data directory are cleared.
			DeleateResource(CRI.BindModule.installTargetPath);
			DeleateResource(CRI.BindModule.saveDataTargetPath);
		}
		
		/// ディレクトリ以下のデータを削除する
		private static void DeleateResource(string path) {
			if (System.IO.Directory.Exists(path)) {
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(path);
		      	// Walks every subdirectory, so nested files are deleted too.
		      	System.IO.FileInfo[] fis = dir.GetFiles("*", System.IO.SearchOption.AllDirectories);
		    	foreach(System.IO.FileInfo fi in fis) {
					if (IsDeleteFile(fi.Name)) {
			        	fi.Delete();
					}
				}
				fis = null;
			}
		}
		
		/// 除外ストーリ・期間限定ファイル
		private static bool IsDeleteFile(string name) {
			// The match is a substring test anywhere in the file name, so any name containing
			// either text is kept.
			if (name.Contains("story_data") || name.Contains("event_data")) {
				return false;
			}
			return true;
		}
		#endregion
		
		/// <summary>
		/// ソーシャル連携ID
		/// </summary>
		/// <param name="value">Value.</param>
		public static void SetSharedSecurityKey(string value) {
			// The value is stored exactly as given; no hashing is done here.
			GameConfig.SharedSecurityKey = value;
		}
	}
}
