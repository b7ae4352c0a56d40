/*
 * Loads the atlas prefabs named in use_atlas_names_ from asset bundles when enabled in play mode,
 * and exposes them through a static lookup. OnEnable starts LoadAtlas, which binds an archive and
 * then starts one per-atlas coroutine for each name not already present. Each of those reads the
 * bundle bytes through the binder, builds an AssetBundle from memory, loads "<name>.prefab" and
 * stores its UIAtlas. The static dictionary is shared by all instances and is cleared in Awake and
 * OnDestroy, and in OnDisable during play, which also detaches sprites and unloads the bundles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Academy
{
	/// <summary>
	/// シーン用のアトラス画像を管理
	/// </summary>
	[ExecuteInEditMode]
	public class SceneAtlasManager : MonoBehaviour 
	{
		/// <summary>
		/// 使用するアトラス
		/// </summary>
		[SerializeField]
		string[] use_atlas_names_;


		/// <summary>
		/// Static, so GetAtlas needs no instance; a name is entered with a null value before its
		/// load starts, so a present key does not mean the atlas is ready.
		/// </summary>
		static Dictionary<string,UIAtlas> atlas_prefab_list_ = new Dictionary<string, UIAtlas>();
		Dictionary<string,AssetBundle>    asset_bundle_list_;

		/// <summary>
		/// Incremented per finished atlas, then overwritten with the array length once every
		/// started load ends; empty or repeated names never load, so that final assignment is what
		/// makes is_complete true. Example: names {"A", "", "A"} start one load, the count reaches
		/// 1, then it is set to 3.
		/// </summary>
		int loaded_count_;					// ロード済みのアトラス数


		/// <summary>
		/// イニシャライズ完了
		/// </summary>
		public bool is_complete { get { return ( loaded_count_ == use_atlas_names_.Length ); } }


		/// <summary>
		/// In edit mode only the static list is cleared; asset_bundle_list_ is created only in play
		/// mode, and the play-mode code paths rely on it.
		/// </summary>
		void Awake()
		{
			if ( Application.isPlaying ) {

				loaded_count_ = 0;

				atlas_prefab_list_.Clear();
				asset_bundle_list_ = new Dictionary<string, AssetBundle>();
			} else {
				atlas_prefab_list_.Clear();
			}
		}


		void OnDestroy()
		{
			if ( Application.isPlaying ) {
				foreach ( string key in new List<string>( atlas_prefab_list_.Keys) ) {
					atlas_prefab_list_[ key ] = null;
				}
				atlas_prefab_list_.Clear();

				foreach ( string key in new List<string>( asset_bundle_list_.Keys) ) {
					asset_bundle_list_[ key ] = null;
				}
				asset_bundle_list_.Clear();
			} else {
				foreach ( string key in new List<string>( atlas_prefab_list_.Keys) ) {
					atlas_prefab_list_[ key ] = null;
				}
				atlas_prefab_list_.Clear();
			}
		}


		/// <summary>
		/// アクティブ時
		/// </summary>
		void OnEnable()
		{
			if ( Application.isPlaying ) {
				StartCoroutine( LoadAtlas() );
			}
		}


		/// <summary>
		/// 非アクティブ時
		/// </summary>
		void OnDisable()
		{
			if ( Application.isPlaying ) {
				// アトラス参照解除 (シーン切替時、ゲーム復帰時に古いアトラスに置換されるようにするため)
				List<UISprite> all_scene_sprite = new List<UISprite>( Object.FindObjectsOfType<UISprite>() );
				foreach ( UISprite sprite in all_scene_sprite.FindAll( p => (p.atlas != null)&&(p.exAtlasName != string.Empty) ) ) {
					sprite.atlas = null;
				}
				// 解放
				loaded_count_ = 0;

				foreach ( string key in new List<string>( atlas_prefab_list_.Keys) ) {
					atlas_prefab_list_[ key ] = null;
				}
				atlas_prefab_list_.Clear();

				foreach ( string key in new List<string>( asset_bundle_list_.Keys) ) {
					if ( asset_bundle_list_[ key ] != null ) {
						// Unload(true) also destroys the objects already loaded from the bundle,
						// which is why sprites were detached from these atlases first.
						asset_bundle_list_[ key ].Unload( true );
					}
					asset_bundle_list_[ key ] = null;
				}
				asset_bundle_list_.Clear();
			}
		}


		/// <summary>
		/// アトラスをロード
		/// </summary>
		IEnumerator LoadAtlas()
		{
			string cpk_name = "Atlas_Android.cpk";
			// Waits for the binder to finish binding the archive before any per-atlas load is
			// started.
			yield return StartCoroutine( GameSystem.binder.BindCpk( GameSystem.instance, CRI.BindModule.installTargetPath, cpk_name ) );

			List<Coroutine> coroutines = new List<Coroutine>();
			foreach( string atlas_name in use_atlas_names_ ) {

				// Entering null placeholders immediately makes a name that appears again later in
				// the array fail the ContainsKey test, so each name loads once.
				if ( ( !string.IsNullOrEmpty( atlas_name ) )&&( !atlas_prefab_list_.ContainsKey( atlas_name ) ) ) {
					asset_bundle_list_[ atlas_name ] = null;
					atlas_prefab_list_[ atlas_name ] = null;

					coroutines.Add( StartCoroutine( LoadAtlas( cpk_name, atlas_name ) ) );
				}
			}

			// The per-atlas coroutines run concurrently; yielding each in turn only returns after
			// all of them have finished.
			foreach( Coroutine coroutine in coroutines ) {
				yield return coroutine;
			}

			loaded_count_ = use_atlas_names_.Length;
		}


		/// <summary>
		/// アトラスをロード
		/// </summary>
		IEnumerator LoadAtlas( string cpk_name, string atlas_name )
		{
			string bundle_path = "atlas/" + atlas_name.ToLower();

				// Repeats until the callback has stored a bundle; when the file is missing from
				// load_files, LoadAssetBundle ends without calling back and the loop tries again.
				while( asset_bundle_list_[ atlas_name ] == null ) {
					yield return StartCoroutine( LoadAssetBundle( GameSystem.binder, this, bundle_path, ( AssetBundle ab ) => {
						asset_bundle_list_[ atlas_name ] = ab;
					} ) );
				}

				// The prefab asset is expected to be named after the atlas, with a ".prefab"
				// suffix.
				AssetBundleRequest request_asset = asset_bundle_list_[ atlas_name ].LoadAssetAsync( atlas_name + ".prefab" );
				while( !request_asset.isDone ) {
					yield return 0;
				}

				GameObject obj = request_asset.asset as GameObject;

				request_asset = null;

				 // アトラスプレハブ
			atlas_prefab_list_[ atlas_name ] = obj.GetComponent<UIAtlas>();

			loaded_count_++;
		}

		IEnumerator LoadAssetBundle( CRI.BindModule binder, MonoBehaviour mono, string bundle_path, System.Action<AssetBundle> callback )
		{
			yield return mono.StartCoroutine( binder.LoadFile( mono, bundle_path ) );

			// A missing path only logs a warning and leaves the callback uncalled.
			if ( !binder.load_files.ContainsKey( bundle_path ) ) {
				Debug.LogWarning( bundle_path );
				yield break;
			}

			byte[] bytes = binder.load_files[ bundle_path ];

			// Builds the bundle from the bytes asynchronously; the callback receives it only after
			// isDone.
			AssetBundleCreateRequest request_bundle = AssetBundle.CreateFromMemory( bytes );
			while( !request_bundle.isDone ) {
				yield return 0;
			}

			callback( request_bundle.assetBundle );

			request_bundle = null;
			bytes = null;
		}


		/// <summary>
		/// Returns null both for unknown names and for names whose load has not yet finished.
		/// </summary>
		public static UIAtlas GetAtlas( string key )
		{
			if ( atlas_prefab_list_.ContainsKey( key ) ) {
				return atlas_prefab_list_[ key ];
			}
			return null;
		}
	}
}
