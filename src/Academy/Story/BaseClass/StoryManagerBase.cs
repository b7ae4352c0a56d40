/*
 * Serves as the base for story scenes: it holds the sub-managers and loads story resources either
 * through the CRI bind module (CPK binds and loose files) or from downloaded files that may be
 * AES-encrypted. Initialize creates the lists, SetupCoroutine takes the shared binder, and Final
 * removes the binds and files this story recorded before clearing its state. Downloads go through
 * DownloadList, which needs the static key list from SetKeyList. It fetches and parses a resource
 * list and hands it to OnCompleteDownloadList, which downloads what is needed and replaces
 * resource_code_list_. The LoadEncrypt methods then look up each file's ResourceCode in that
 * dictionary to decide whether and how to decrypt it.
 */
namespace Academy.Story.BaseClass {
	using System;
	using UnityEngine;
	using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Encryption;

	public class StoryManagerBase : MonoBehaviour {
        /// <summary>
        /// Both download paths construct their Downloader with this name.
        /// </summary>
        public const string story_cache_name_ = "story_cache_list";

        #region Serialize Field
        [SerializeField]
		protected StoryFontTypeManager  font_type_manager_;
		[SerializeField]
		protected StorySoundManager		sound_manager_;
		[SerializeField]
		private StoryEffectManager		effect_manager_;
		[SerializeField]
		private StoryPictureManager		picture_manager_;
		[SerializeField]
		private Academy.Common.LoadingAnimation		loading_animation_;
		#endregion
		#region Variable
		/// <summary>
		/// Set in SetupCoroutine; BindDataCoroutine and the Load*Coroutine methods use it, so they
		/// need setup to have finished.
		/// </summary>
		private CRI.BindModule binder_;
        private Dictionary<string, AssetBundle> asset_bundles_;

		//ストーリーで開かれたバインドリスト
		private List<string>	bind_list_;
		//ロードリスト
		private List<string>	load_list_;
        /// <summary>
        /// Maps downloaded file names to their ResourceCode; OnCompleteDownloadList replaces it as
        /// a whole, and GetResourceCode searches it.
        /// </summary>
        private Dictionary<string, ResourceManager.ResourceCode> resource_code_list_;
        /// <summary>
        /// Static, so it outlives any one story scene; filled by SetKeyList and read by
        /// DownloadList.
        /// </summary>
        private static List<ResourceManager.ResourceCode> key_list_;
        #endregion
        #region Property
        public StoryFontTypeManager font_type_manager
		{
            get { return font_type_manager_; }
		}
		public StorySoundManager sound_manager
		{
			get{ return sound_manager_; }
		}
		public StoryEffectManager effect_manager
		{
			get{ return effect_manager_; }
		}
		public StoryPictureManager picture_manager
		{
			get{ return picture_manager_; }
		}

		public Academy.Common.LoadingAnimation loading_animation
		{
			get{ return loading_animation_; }
		}
		public CRI.BindModule binder
		{
			get{ return binder_; }
		}
        /// <summary>
        /// Subclasses override this to report skipping; AdvPictureObject.Fade then applies alpha at
        /// once instead of tweening.
        /// </summary>
        public virtual bool is_continue_skipping
        {
            get{ return false; }
        }
        public List<string> resource_code_list
        {
            // Returns a new list of the keys, so changing it does not touch the dictionary.
            get { return new List<string>(resource_code_list_.Keys); }
        }
		#endregion
		#region Public 関数
        //デリゲート型を宣言
        public delegate void OnLoadTextDataCallback( string path, string text );
        public delegate void OnLoadTextureDataCallback( string path, Texture texture );
        public delegate void OnLoadAssetBundleDataCallback( string path, string asset_name, UnityEngine.Object asset );
        public delegate void OnBindDataCallback( string cpk_name );

        /// <summary>
        /// ストーリー用初期化
        /// </summary>
        public virtual void Initialize() {
			// The lists and dictionary are created here, not at declaration, so Final and the
			// loaders require Initialize to have run.
			load_list_ = new List<string>();
			bind_list_ = new List<string>();

            resource_code_list_ = new Dictionary<string, ResourceManager.ResourceCode>();

            gameObject.SetActive( true );
        }

        /// <summary>
        /// ストーリー用セットアップ
        /// </summary>
        public virtual IEnumerator SetupCoroutine() {
            // Waits for unused assets to be unloaded before taking the binder.
            yield return Resources.UnloadUnusedAssets();

            binder_ = GameSystem.binder;

            if( font_type_manager_ != null ) {
                font_type_manager.Refresh();
            }
        }
        
        /// <summary>
        /// 終了
        /// </summary>
        public virtual void Final() {
            Debug.Log(GetType()+"::Final.");

            // Removes only the binds and files recorded during this story from the shared binder.
            if( binder_ != null ) {
                foreach( string cpk_name in bind_list_ ) {
                    binder_.RemoveBind( cpk_name );
                }
                Debug.Log( "binder Remove Story Binds" );
                foreach( string path in load_list_ ) {
                    binder_.RemoveFile( path );
                }
                Debug.Log( "binder Remove Story Files" );
            }
            binder_ = null;

            bind_list_.Clear();
            load_list_.Clear();
            resource_code_list_.Clear();

            font_type_manager_ = null;
            sound_manager_ = null;
            effect_manager_ = null;
            picture_manager_ = null;

            loading_animation_ = null;

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
		/// ストーリーシーン変更時に実行される。
        /// </summary>
        public virtual void ChangeScene() {
			sound_manager.AllStop();
		}

        /// <summary>
        /// Bindファイル
        /// </summary>
        public void BindData( string in_path, string cpk_name, OnBindDataCallback callback ) {
            StartCoroutine( BindDataCoroutine( in_path, cpk_name, callback ) );
        }

        /// <summary>
        /// Bindファイル
        /// </summary>
        public IEnumerator BindDataCoroutine( string in_path, string cpk_name, OnBindDataCallback callback ) {
            // Paths are relative to the install directory; backslashes are turned into '/'.
            in_path = Path.Combine( CRI.BindModule.installTargetPath, in_path );
            in_path = in_path.Replace( "\\", "/" );

            yield return StartCoroutine( binder_.BindCpk( this, in_path, cpk_name, false ) );
            // Each CPK name is recorded once, so Final removes each bind once.
            if( !bind_list_.Contains( cpk_name ) ) {
                bind_list_.Add( cpk_name );
            }

            if( callback != null ) {
                callback( cpk_name );
            }
        }

        /// <summary>
        /// テキストファイル読み込み
        /// </summary>
        public void LoadTextData( string path, OnLoadTextDataCallback callback ) {
            StartCoroutine( LoadTextDataCoroutine( path, callback ) );
        }

        /// <summary>
        /// テキストファイル読み込み
        /// </summary>
        public IEnumerator LoadTextDataCoroutine( string path, OnLoadTextDataCallback callback ) {
            // LoadFile fills binder_.load_files. If the lookup or decoding throws, the error is
            // logged and the callback still runs with an empty string.
            yield return StartCoroutine( binder_.LoadFile( this, path ) );
            string text = string.Empty;
            try {
                byte[] data = binder_.load_files[path];
                if( !load_list_.Contains( path ) ) {
                    load_list_.Add( path );
                }
                text = System.Text.Encoding.UTF8.GetString( data );
            }catch( Exception e ){
                Debug.LogError( "LoadTextDataCoroutine : "+e.Message+"\nfile:"+path );
            }
            callback.Invoke( path, text );
        }

        /// <summary>
        /// テクスチャファイル読み込み
        /// </summary>
        public void LoadTextureData( string path, OnLoadTextureDataCallback callback ) {
            StartCoroutine( LoadTextureDataCoroutine( path, callback ) );
        }

        /// <summary>
        /// テクスチャファイル読み込み
        /// </summary>
        public IEnumerator LoadTextureDataCoroutine( string path, OnLoadTextureDataCallback callback ) {
            yield return StartCoroutine( binder_.LoadFile( this, path ) );

            // Created before the lookup so the callback always gets a texture; LoadImage replaces
            // its size and contents when the data loads.
            var texture = new Texture2D( 0, 0, TextureFormat.ARGB32, false );
            try {
                byte[] data = binder_.load_files[path];
                if( !load_list_.Contains( path ) ) {
                    load_list_.Add( path );
                }
                texture.LoadImage( data );
            } catch( Exception e ) {
                Debug.LogError( "LoadTextureDataCoroutine : "+e.Message+"\nfile:"+path );
            }
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.name = path;
            // Apply with makeNoLongerReadable true uploads the pixels and frees the CPU copy, so
            // they cannot be read back later.
            texture.Apply( false, true );

            callback( path, texture );
        }

		/// <summary>
		/// AssetBundleの読み込み
		/// </summary>
		public void LoadAssetBundleData( string path, string asset_name, OnLoadAssetBundleDataCallback callback ) {
			StartCoroutine( LoadAssetBundleDataCoroutine( path, asset_name, callback ) );
		}

		/// <summary>
		/// AssetBundleの読み込み
		/// </summary>
		public IEnumerator LoadAssetBundleDataCoroutine( string path, string asset_name, OnLoadAssetBundleDataCallback callback ) {
            Debug.Log( "LoadAssetBundleDataCoroutine\n"+path +" : "+ asset_name );
			yield return StartCoroutine( binder_.LoadFile( this, path ) );

            // Unlike the text and texture loaders, this lookup is not wrapped in try/catch, so an
            // exception ends the coroutine before the callback.
            byte[] data = binder_.load_files[path];
            if( !load_list_.Contains( path ) ) {
                load_list_.Add( path );
            }
            // Each asynchronous request is polled once per frame until done.
            AssetBundleCreateRequest request_bundle = AssetBundle.CreateFromMemory( data );
            while( !request_bundle.isDone ) {
                yield return 0;
            }
            AssetBundle bundle = request_bundle.assetBundle;
            AssetBundleRequest request_asset = bundle.LoadAssetAsync( asset_name );
            while( !request_asset.isDone ) {
                yield return 0;
            }
            // The callback receives an instantiated copy; Unload(false) frees the bundle but keeps
            // objects already loaded from it.
            UnityEngine.Object asset = Instantiate( request_asset.asset );

            bundle.Unload( false );
            request_asset = null;

            callback( path, asset_name, asset );
		}
		
        /// <summary>
        /// ダウンロード処理
        /// 完了後callbackを呼びます
        /// </summary>
        public IEnumerator OnCompleteDownloadList( string list_name, List<ResourceManager.ResourceCode> target_list, IEnumerator callback ) {
            int index = -1;
            // When sex is 1, the first entry whose name contains "player_female" is dropped;
            // otherwise the first containing "player_male". This edits the caller's list in place
            // and removes at most one entry.
            if( GameSystem.user.parameter.sex == 1 ) {
                index = target_list.FindIndex( p => p.file_name.Contains( "player_female" ) );
            } else {
                index = target_list.FindIndex( p => p.file_name.Contains( "player_male" ) ); ;
            }
            if( index > -1 ) {
                target_list.RemoveAt( index );
            }

            // The Downloader is disposed when the block exits, including through the yield break
            // paths.
            using( Downloader dl = new Downloader( story_cache_name_ ) ) {
                dl.LoadResourceList();
                // SetResourceList fills update_list with the entries to fetch; an empty
                // update_list skips both popups.
                yield return StartCoroutine( dl.SetResourceList( target_list ) );

                bool popup_wait = false;
                bool download_cancel = false;
                Transform popup = null;
                if( dl.update_list.Count > 0 ) {
                    // If free space is at or below the total download size, the popup's only
                    // action cancels, leaves the scene and ends the wait, after which this
                    // coroutine stops.
                    if( StorageInfo.GetStorageAvailableByte( StorageInfo.UnitByte.Byte ) <= (ulong)dl.download_total_size ) {
                        // ストレージの空き容量が足りない時
                        popup_wait = true;
                        popup = GameSystem.popup_manager.SetPopup(
                              (int)Academy.Popup.PopupManager.PopupID.Default
                            , new Vector2(600, 300)
                            , true, false
                            , GameTextBank.GameTextList.GetTable( "Common", "STORAGE_UNAVAILABLE" ).text
                            , null, null, null, true, 100
                            ,( int flag ) => {
                                DownloadCancel( 1 );
                                popup_wait = false;
                            }
                        );
                        popup.GetComponent<Academy.Popup.Popup>().SetDepth( 100, 150 );
                        while( popup_wait ) {
                            yield return null;
                        }
                        yield break;
                    } else {
                        // Rounds up to whole megabytes, e.g. 52,428,801 bytes gives 51 MB and
                        // triggers the warning, while 47,000,000 bytes gives 45 MB and does not.
                        int size_mb = Mathf.CeilToInt( dl.download_total_size / Mathf.Pow( 1024f, 2f ) );
                        if( size_mb >= 50 ) {
                            // ダウンロードに50MB以上の通信量を使うとき
                            popup_wait = true;

                            popup = GameSystem.popup_manager.SetPopup(
                                  (int)Academy.Popup.PopupManager.PopupID.Default
                                , new Vector2(600, 300)
                                , true,true
                                , string.Format( GameTextBank.GameTextList.GetTable( "Title", "TITLE_DOWNLOAD_WARNING" ).text, 50, "MB" )
                                ,( int flag ) => {
                                    // Accepting continues the download. Declining leaves the scene
                                    // through DownloadCancel(2) and stops this coroutine.
                                    popup_wait = false;
                                }
                                ,( int flag ) => {
                                    DownloadCancel( 2 );
                                    download_cancel = true;
                                    popup_wait = false;
                                }
                                , null, false, 100
                            );
                            popup.GetComponent<Academy.Popup.Popup>().SetDepth( 100, 150 );
                            while( popup_wait ) {
                                yield return null;
                            }
                            if( download_cancel ) {
                                yield break;
                            }
                        }
                    }
                }

                GameSystem.binder.SetInstallerSize( 3 );

                bool completed = false;
                // Download runs as a separate coroutine and reports completion only through this
                // delegate, so the flag is polled below.
                StartCoroutine( dl.Download( this, delegate() {
                    completed = true;
                }) );

                if( loading_animation_ != null ) {
                    float check_time = Time.realtimeSinceStartup;
                    float progress = 0;
                    while( !completed ) {
                        yield return 0;
                        // loading_progress is scaled from a percentage to 0–1, e.g. 45 becomes
                        // 0.45; at 1 or above the loop only waits for the completion flag.
                        progress = (float)binder.loading_progress / 100f;
                        if( progress < 1f ) {
                            // The timer is reset when progress moves or when the player closes the
                            // stall popup.
                            if( progress == loading_animation_.progress_value ) {
                                // 90秒進捗が変わらなかったら通信停止エラーを出す
                                if( Time.realtimeSinceStartup - check_time >= 90f ) {
                                    popup_wait = true;
                                    popup = GameSystem.popup_manager.SetPopup(
                                          (int)Academy.Popup.PopupManager.PopupID.Default
                                        , new Vector2(600, 300)
                                        , true,false
                                        , GameTextBank.GameTextList.GetTable( "Common", "FAILED_DOWNLOAD" ).text
                                        , null, null, null, true, 100
                                        ,( int flag ) => {
                                            popup_wait = false;
                                            check_time = Time.realtimeSinceStartup;
                                        });
                                    popup.GetComponent<Academy.Popup.Popup>().SetDepth( 100, 150 );
                                    while( popup_wait ) {
                                        yield return null;
                                    }
                                } else {
                                    loading_animation_.progress_value = progress;
                                }
                            } else {
                                loading_animation_.progress_value = progress;
                                check_time = Time.realtimeSinceStartup;
                            }
                        }
                    }
                    // Forces the bar full once done, since the last value read may be below 1.
                    loading_animation_.progress_value = 1f;
                }
                yield return 0;

                // Built from the whole target list, not only the updated files, so files already
                // on disk stay resolvable; Add throws if two entries share a file name.
                Dictionary<string, ResourceManager.ResourceCode> current_resources = new Dictionary<string, ResourceManager.ResourceCode>();
                foreach( ResourceManager.ResourceCode code in target_list ) {
                    current_resources.Add( code.file_name, code );
                }
                resource_code_list_ = current_resources;
            }
            // callback is an IEnumerator run as a nested coroutine after the list is stored, not a
            // delegate.
            if( callback != null ) {
                yield return StartCoroutine( callback );
            }
        }

        /// <summary>
        /// リストのダウンロード
        /// 完了後callbackを呼びます
        /// </summary>
        public IEnumerator DownloadList( string list_name, IEnumerator callback ) {
            Transform popup = null;
            bool popup_wait = false;

            // The 90-second limit counts from here, so it includes the resource list setup, and it
            // restarts only when the player closes the popup.
            float load_time = Time.realtimeSinceStartup;
            
            List<ResourceManager.ResourceCode> new_download_list = null;
            Debug.Log( "DownloadList : "+list_name );
            // SetKeyList must have run first; the key entry is used only when its file_name is not
            // empty.
            ResourceManager.ResourceCode new_key_data = key_list_.Find( p => p.file_name == list_name );
            if( !string.IsNullOrEmpty( new_key_data.file_name ) ) {
                using( Downloader dl = new Downloader( story_cache_name_ ) ) {
                    dl.LoadResourceList();
                    List<ResourceManager.ResourceCode> target_list = new List<ResourceManager.ResourceCode>();
                    target_list.Add( new_key_data );
                    yield return StartCoroutine( dl.SetResourceList( target_list ) );

                    bool completed = false;
                    StartCoroutine( dl.Download( this, delegate() {
                        completed = true;
                    } ) );
                    while( !completed ) {
                        // This timeout counts total time since the start or the last popup, not
                        // time without progress, and it checks every 0.2 seconds.
                        if( Time.realtimeSinceStartup - load_time >= 90f ) {
                            // 90秒経っても完了しなかったら通信停止エラーを出す
                            popup_wait = true;
                            popup = GameSystem.popup_manager.SetPopup(
                                  (int)Academy.Popup.PopupManager.PopupID.Default
                                , new Vector2( 600, 300 )
                                , true,false
                                , GameTextBank.GameTextList.GetTable( "Common", "FAILED_DOWNLOAD" ).text
                                , null, null, null, true, 100
                                , (int p) =>
                                {
                                    popup_wait = false;
                                    load_time = Time.realtimeSinceStartup;
                                });
                            popup.GetComponent<Academy.Popup.Popup>().SetDepth( 100, 150 );
                            while( popup_wait ) {
                                yield return new WaitForSeconds( 0.2f );
                            }
                        } else {
                            yield return new WaitForSeconds( 0.2f );
                        }
                    }
                }
                // Reads the downloaded list file from the install directory, decrypting it with
                // the key entry's values when security is set.
                using( SecureFile sf = new SecureFile() ) {
                    string path = string.Format("{0}/{1}", CRI.BindModule.installTargetPath, new_key_data.file_name).Replace("\\","/");

                    byte[] bytes;
                    if( new_key_data.security ) {
                        AES aes = new AES();
                        aes.SetAesKey( new_key_data.init_vector, new_key_data.pass_key );
                        sf.Load( path, aes, out bytes );
                    } else {
                        sf.Load( path, null, out bytes );
                    }
                    try {
                        Debug.Log( list_name );
                        // A JSON error falls back to an empty list, so OnCompleteDownloadList
                        // still runs.
                        new_download_list = sf.GetJson<List<ResourceManager.ResourceCode>>();
                    } catch( LitJson.JsonException e ) {
                        Debug.LogException( e );
                        new_download_list = new List<ResourceManager.ResourceCode>();
                    }
                }
            } else {
                Debug.LogErrorFormat( "is not found {0} in {1}!", list_name, "story_key" );
                new_download_list = new List<ResourceManager.ResourceCode>();
            }

            // This also runs when the key was not found, with an empty list. OnCompleteDownloadList
            // reads that list.
            yield return StartCoroutine( OnCompleteDownloadList( list_name, new_download_list, callback ) );
        }

        /// <summary>
        /// ダウンロードフォルダのファイル読み込み
        /// </summary>
        public void LoadEncryptTextData( string in_dir_path, string filename, OnLoadTextDataCallback callback ) {
            // filename stays relative so GetResourceCode can match it against downloaded names;
            // only path includes the directory.
            string path = Path.Combine( in_dir_path, filename );
            path = path.Replace( "\\", "/" );

           string text = string.Empty;
            using( SecureFile sf = new SecureFile() ) {
                ResourceManager.ResourceCode code = new ResourceManager.ResourceCode();
                // A file with no ResourceCode is not read, and text stays empty.
                if( GetResourceCode( filename, ref code ) ) {
                    byte[] data;
                    if( code.security ) {
                        AES aes = new AES();
                        aes.SetAesKey( code.init_vector, code.pass_key );
                        sf.Load( path, aes, out data );
                        aes.Dispose();
                    } else {
                        sf.Load( path, null, out data );
                    }
                    if( data != null ) {
                        text = Encoding.UTF8.GetString( data );
                    } else {
                        Debug.LogError( "LoadEncryptTextData : \nfile:"+path );
                    }
                }
            }
            // The callback runs only for non-empty text, so a missing, unreadable or empty file
            // produces no callback.
            if( text.Length > 0 ) {
                callback( path, text );
            }
        }

        /// <summary>
        /// ダウンロードフォルダのファイル読み込み
        /// </summary>
        public void LoadEncryptTextureData( string in_dir_path, string filename, OnLoadTextureDataCallback callback ) {
            string path = Path.Combine( in_dir_path, filename );
            path = path.Replace( "\\", "/" );

            // Created up front; if no ResourceCode matches or no data is read, this 0×0 texture is
            // what the callback receives.
            var texture = new Texture2D( 0, 0, TextureFormat.ARGB32, false );
            using( SecureFile sf = new SecureFile() ) {
                ResourceManager.ResourceCode code = new ResourceManager.ResourceCode();
                if( GetResourceCode( filename, ref code ) ) {
                    byte[] data;
                    if( code.security ) {
                        AES aes = new AES();
                        aes.SetAesKey( code.init_vector, code.pass_key );
                        sf.Load( path, aes, out data );
                        aes.Dispose();
                    } else {
                        sf.Load( path, null, out data );
                    }
                    if( data != null ) {
                        texture.LoadImage( data );
                    } else {
                        Debug.LogError( "LoadEncryptTextureData : \nfile:"+path );
                    }
                }
            }
            texture.wrapMode = TextureWrapMode.Clamp;
            // Names the texture after the part after the last '/', e.g. story/picture/03.png gives
            // 03.png; with no '/' the index is -1 + 1 = 0 and the whole name is kept.
            texture.name = filename.Substring( filename.LastIndexOf( '/' ) + 1 );
            texture.Apply( false, true );

            if( texture != null ) {
                callback( path, texture );
            }
        }

        /// <summary>
        /// resource_locationのファイル情報を取得する。
        /// </summary>
        protected bool GetResourceCode( string filename, ref ResourceManager.ResourceCode code ) {
            // An exact key wins first; otherwise the first key containing filename is used, in
            // dictionary enumeration order, so a short name like 01.png can match several keys.
            if( string.IsNullOrEmpty( filename ) ) {
                return false;
            }
            if( resource_code_list_.ContainsKey( filename ) ) {
                code = resource_code_list_[filename];
                return true;
            } else {
                foreach( string resource_file in resource_code_list_.Keys ) {
                    if( resource_file.Contains( filename ) ) {
                        code = resource_code_list_[resource_file];
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
        #region Private 関数
        /// <summary>
        /// DownloadCancel
        /// </summary>
        private void DownloadCancel( int flag ) {
            // Returns to the previous scene, sliding in only when the fade alpha is exactly 0.
            bool slide_in = GameSystem.fade_controller.FadeAlpha() == 0f;
            int scene_id = GameSystem.scene_manager.before_scene_id;
            GameSystem.scene_manager.NextScene( scene_id, slide_in, true );
        }
        #endregion

        public static void SetKeyList( string json ) {
            // Replaces the static list with the parsed array; the assignment comes after parsing,
            // so a parse exception leaves the previous list in place.
            var key_list = LitJson.JsonMapper.ToObject<ResourceManager.ResourceCode[]>( json );
            key_list_ = new List<ResourceManager.ResourceCode>( key_list );
        }
        public static System.Collections.ObjectModel.ReadOnlyCollection<ResourceManager.ResourceCode> GetKeyList() {
            // A read-only view over the same list, which needs SetKeyList to have run first.
            return key_list_.AsReadOnly();
        }
    }
}
