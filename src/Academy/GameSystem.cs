/*
 * Holds the app-wide controllers in one persistent singleton and exposes each through a static
 * accessor that reads instance_. Initialize builds that instance from a Resources prefab kept
 * across scene loads. It also creates the purchase module, letterbox and audio bind module,
 * registers LitJson converters and starts binding the sound package. Each scene then calls
 * LoadInstance, which creates missing controllers once and moves the launcher, popup manager, fade
 * controller and header under the new UI root's anchors before replacing the old root.
 * Screen-width helpers scale to a 640-wide layout, and pause handling pauses audio and refreshes
 * user info on resume.
 */
using UnityEngine;
using System.Collections;
using CRI;
using System;
using System.Runtime.InteropServices;
using LitJson;
using Academy.MyRoom;
using Academy.Arcana;
using Academy.Shop;
using Academy.CharacterAvatar;
using Academy.Tutorial;

namespace Academy
{
	public class GameSystem : MonoBehaviour
	{
#region statics
		/// <summary>
		/// Package name that LoadAtomData binds and that RemoveBinder keeps bound, so both stay in
		/// step through this one constant.
		/// </summary>
		private const string CPKFileName = "i_v1.cpk";

		/// <summary>
		/// Panel depth of the scene header; popups over it use 299 for the black back and 302 for
		/// the popup.
		/// </summary>
		public const int kSceneHeaderLayer = 300;
		

		/// <summary>
		/// Inspector toggles read by Update every frame: on_time_scale drives Time.timeScale from
		/// time_scale, and on_pp forces the user's pp to set_pp.
		/// </summary>
		[System.Serializable]
		public class DebugCommand
		{
			public bool on_error					= false;
			public bool on_time_scale				= false;
			public bool on_pp						= false;
			public int code							= -1;
			public int time_scale					= 2;
			public int set_pp						= 40;
		}
		
		[SerializeField]
		private DebugCommand debug_command_;
		/// <summary>
		/// Prefab references set on the GameSystem prefab; LoadInstance instantiates each one only
		/// while its matching field is still null.
		/// </summary>
		[SerializeField]
		private UnityEngine.Object launcher_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object header_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object scene_manager_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object button_controller_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object popup_manager_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object fade_controller_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object touch_effect_controller_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object degree_data_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object daily_print_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object purchase_module_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object store_manager_prefab_ = null;
		/// <summary>
		/// Typed as Transform, so CreateWebView clones it with Transform.Instantiate and gets a
		/// Transform back instead of a GameObject.
		/// </summary>
		[SerializeField]
		private Transform webview_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object tutorial_contrller_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object atlas_controller_prefab_ = null;
		
		[SerializeField]
		private UnityEngine.Object major_arcana_alert_prefab_ = null;
		[SerializeField]
		private UnityEngine.Object recose_load_manager_prefab_ = null;
		
		
		/// <summary>
		/// Set once by Initialize; every static accessor dereferences it without a null check, so
		/// any accessor called before Initialize throws.
		/// </summary>
		private static GameSystem instance_ = null;
		private Academy.Launcher.Launcher launcher_ = null;
		private Academy.Header.Header header_ = null;
		private SceneManager scene_manager_ = null;
		private Academy.UI.ButtonController button_controller_ = null;
		private Academy.Popup.PopupManager popup_manager_ = null;
		private Academy.Common.PoolControllerBace system_pool_manager_ = null;
		private Academy.UI.FadeController fade_controller_ = null;
		private Academy.TouchEffect.TouchEffectController touch_effect_controller_ = null;
		private Academy.MyRoom.DegreeListData degree_list_data_ = null;
		private Academy.DailyPrint.DailyPrint daily_print_ = null;
		private AtlasController atlas_controller_ = null;
		private CRI.BindModule binder_ = null;
		/// <summary>
		/// UI root of the current scene; LoadInstance destroys the previous root when a new scene
		/// supplies its own.
		/// </summary>
		private Transform ui_root_ = null;
		private Transform center_anchor_ = null;
		
		/// <summary>
		/// The user accessor fills this lazily through SetUserData whenever fix_data.name is still
		/// null.
		/// </summary>
		[SerializeField]
		private Academy.Common.UserParameter user_;
		private Academy.Common.SceneControllerBase scene_controller_ = null;
		private ArcanaDataManager arcana_manager_ = null;
		private ArcanaGarmentManager arcana_garment_ = null;
		private ItemStoreManager store_manager_ = null;
		private Tutorial.TutorialContrller tutorial_controller_ = null;
		private Transform webview_ = null;
		/// <summary>
		/// Gates the resume-time user info refresh in ResumePauseUserInfoConnection; only the
		/// is_login setter changes it.
		/// </summary>
		private bool is_login_ = false;
		/// <summary>
		/// When true, OnApplicationPause returns right after logging, so neither the audio pause
		/// nor the user info refresh runs.
		/// </summary>
		public bool is_ResumePauseThru;
		private UnityLocalNotification local_notification_ = null;
		private NotificationReceiver notification_receiver_ = null;
		private WebViewExcludeDomains webview_exclude_domains_ = null;
		private AtlasManager atlas_manager_ = null;
		
		public static bool pass_boot {get; set;}	// メジャーポップ演出通過.
		
		// Ad measurement (Partytrack) app id and key; placeholders like the push keys.
		public static readonly int iAddAppId = 0;
		public static readonly string iAddAppKey = "YOUR_PARTYTRACK_APP_KEY";
		
		#region properties
		/// <summary>
		/// インスタンスへのアクセサー.
		/// </summary>
		public static GameSystem instance
		{
			get {return instance_;}
		}
		
		/// <summary>
		/// ランチャーへのアクセサー.
		/// </summary>
		public static Academy.Launcher.Launcher launcher
		{
			// The controllers behind these accessors are created in LoadInstance, so they return
			// null between Initialize and the first scene's LoadInstance.
			get {return instance_.launcher_;}
		}
		
		/// <summary>
		/// ヘッダーへのアクセサー.
		/// </summary>
		public static Academy.Header.Header header
		{
			get {return instance_.header_;}
		}
		
		/// <summary>
		/// シーンマネージャへのアクセサー.
		/// </summary>
		public static SceneManager scene_manager
		{
			get {return instance_.scene_manager_;}
		}
		
		/// <summary>
		/// ボタンコントローラへのアクセサー.
		/// </summary>
		public static Academy.UI.ButtonController button_controller
		{
			get {return instance_.button_controller_;}
		}
		
		/// <summary>
		/// ポップアップ管理クラスへのアクセサー.
		/// </summary>
		public static Academy.Popup.PopupManager popup_manager
		{
			get {return instance_.popup_manager_;}
		}
		
		/// <summary>
		/// プール管理クラスへのアクセサー.
		/// </summary>
		public static Academy.Common.PoolControllerBace system_pool_manager
		{
			get {return instance_.system_pool_manager_;}
		}
		
		/// <summary>
		/// フェードコントローラへのアクセサー.
		/// </summary>
		public static Academy.UI.FadeController fade_controller
		{
			get {return instance_.fade_controller_;}
		}
		
		/// <summary>
		/// タッチエフェクトコントローラへのアクセサー.
		/// </summary>
		public static Academy.TouchEffect.TouchEffectController touch_effect_controller
		{
			get {return instance_.touch_effect_controller_;}
		}
		
		/// <summary>
		/// 称号インスタンスへのアクセサー
		/// </summary>
		public static Academy.MyRoom.DegreeListData degree_list_data
		{
			get {return instance_.degree_list_data_;}
		}
		
		/// <summary>
		/// デイリープリントインスタンスへのアクセサー
		/// </summary>
		public static Academy.DailyPrint.DailyPrint daily_print
		{
			get {return instance_.daily_print_;}
		}
		
		/// <summary>
		/// アトラスコントローラへのアクセサー.
		/// </summary>
		public static AtlasController atlas_controller
		{
			get {return instance_.atlas_controller_;}
		}
		
		/// <summary>
		/// アトムバインドモジュール.
		/// </summary>
		public static CRI.BindModule binder
		{
			// binder_ is created in Initialize, so unlike the LoadInstance controllers it is
			// available as soon as Initialize returns.
			get {return GameSystem.instance.binder_;}
		}
		
		public static Transform ui_root
		{
			get {return instance_.ui_root_;}
		}
		
		public static Transform center_anchor
		{
			get {return instance_.center_anchor_;}
		}
		
		/// <summary>
		/// シーンコントローラのアクセサー.
		/// </summary>
		public static Academy.Common.SceneControllerBase scene_controller
		{
			get {return instance_.scene_controller_;}
		}
		
		public static Academy.Arcana.ArcanaDataManager arcana_manager
		{
			get {return instance_.arcana_manager_;}
		}
		
		public static Academy.Arcana.ArcanaGarmentManager arcana_garment
		{
			get {return instance_.arcana_garment_;}
		}
		
		public static ItemStoreManager store_manager
		{
			get {return instance_.store_manager_;}
		}
		
		public static DebugCommand debug_command
		{
			get {return instance_.debug_command_;}
		}
		
		public static Academy.Tutorial.TutorialContrller tutorial_contrller
		{
			get {return instance_.tutorial_controller_;}
		}
		
		public static UnityLocalNotification local_notification
		{
			get {return instance_.local_notification_;}
		}
		
		public static NotificationReceiver notification_receiver
		{
			get {return instance_.notification_receiver_;}
		}
		
		public static WebViewExcludeDomains webview_exclude_domains
		{
			get {return instance_.webview_exclude_domains_;}
		}
		
		public static AtlasManager atlas_manager
		{
			get {return instance_.atlas_manager_;}
		}
		
		/// <summary>
		/// Instance properties, not static; LoadInstance sets them the first time it finds them
		/// null.
		/// </summary>
		public MajorArcanaAlert major_arcana_arert {get;private set;}
		public ResourceLoadManager resource_load_manager { get; private set; }
		
		/// <summary>
		/// Awake sets this to false; when true, GetGameWidthRatio maps the screen width straight
		/// onto 640 instead of scaling by height.
		/// </summary>
		public static bool is_iphone_x {get; private set;}
		
		public bool is_login
		{
			get {return is_login_;}
			set {is_login_ = value;}
		}
		
		/// <summary>
		/// ユーザ情報のアクセサー
		/// </summary>
		public static Academy.Common.UserParameter user
		{
			get
			{
				// If SetUserData returns early because the user data table is not loaded yet, the
				// name stays null and the next access tries again.
				if(instance_.user_.fix_data.name == null)
				{
					SetUserData();
				}
				return instance_.user_;
			}
			// Replaces the whole object, so later reads get the new instance and not the one
			// previously held.
			set {instance_.user_ = value;}
		}
		#endregion
#endregion
		
		/// <summary>
		/// ユニークIDを作成
		/// </summary>
		public static string CreateUniqueCode()
		{
			// Each call yields a new random GUID in its default hyphenated 36-character form.
			return System.Guid.NewGuid ().ToString ();
		}
		
		/// <summary>
		/// ウェブビューコントローラーへのアクセサー.
		/// </summary>
		public static WebViewController CreateWebView()
		{
			// Every call clones a new web view and overwrites webview_, so only the most recently
			// created one is reachable by DeleteWebView.
			instance_.webview_ = Transform.Instantiate(instance.webview_prefab_);
			return instance_.webview_.GetComponent<WebViewController>();
		}
		
		/// <summary>
		/// ウェブビュー生成オープン処理.
		/// URLとドローフラグとコールバックを引数に設定することで生成と同時にオープン処理が可能
		/// </summary>
		public static void CreateOpenWebView(string in_url, bool in_draw_active, WebViewController.PushCallback in_close_callback)
		{
			WebViewController web_view_controller = CreateWebView();
			web_view_controller.OpenWebView(in_url, in_draw_active, in_close_callback);
		}
		
		public static void DeleteWebView()
		{
			// Needs a prior CreateWebView; Unity destroys the object at the end of the frame, but
			// the field is cleared at once.
			DestroyObject(instance_.webview_.gameObject);
			instance_.webview_ = null;
		}

		/// <summary>
		/// UGUI座標ー＞カメラ空間幅比を計算
		/// </summary>
		public static float GetGameWidthRatio()
		{
			// Example: a screen 1125 pixels wide gives 640 / 1125 ≈ 0.569, so the full width maps
			// to 640 units.
			if ( is_iphone_x )
			{
				return ( float )640.0f / ( float )Screen.width;
			}

			// ゲーム画面幅はそのままに解像度が変わってもオブジェクトサイズが変わらないように調整する
			float rev = ( float )Screen.height / ( float )1136.0f;
			// Example: a screen 1136 high gives 1.0; a screen 2272 high gives 0.5, so on-screen
			// sizes stay proportional to height.
			return ( 1.0f / rev );
		}

		/// <summary>
		/// UGUIGameObject用 、これをposX.localPostion = な感じでセットすると全部端寄せになる
		/// </summary>
		public static float GetGameObjectPosXRatio()
		{
			// Uses the ceiled width without the even rounding of GetGameWidth; on a 768x1024
			// screen it is 852 / 640 = 1.33125.
			int game_width = Mathf.CeilToInt( Screen.width * GetGameWidthRatio() );

			return ( ( float )game_width / 640.0f );
		}

		/// <summary>
		/// real game width
		/// </summary>
		public static int GetGameWidth()
		{
			int game_width = Mathf.CeilToInt( Screen.width * GetGameWidthRatio() );
			// Odd widths are bumped to even; on a 750x1334 screen, 750 × 1136 / 1334 ≈ 638.7,
			// which ceils to 639 and becomes 640.
			game_width += ( game_width %2 == 1 )?1:0;
			
			return game_width;
		}

		/// <summary>
		/// UGUIで座標ずれるときここを足してやるとよいよ ge <- 640.0f
		/// </summary>
		public static int GetGameObjectPosXDifference()
		{
			int game_width = Mathf.CeilToInt( Screen.width * GetGameWidthRatio() );
			// Half the extra width beyond 640, using integer division: 852 gives 212 / 2 = 106,
			// while 639 gives -1 / 2 = 0.
			return Mathf.CeilToInt( ( float )game_width - 640.0f ) / 2;
		}
		
		/// <summary>
		/// LoadInstance()
		/// </summary>
		public void LoadInstance( bool need, Transform ui_root, Academy.Common.SceneControllerBase scene_contr, bool destroy_header )
		{
			// ui_root must have direct children named headerAnchor, footerAnchor and centerAnchor;
			// a missing one makes these lines throw.
			Transform header_parent			= ui_root.FindChild("headerAnchor").transform;
			Transform footer_parent			= ui_root.FindChild("footerAnchor").transform;
			center_anchor_					= ui_root.FindChild("centerAnchor").transform;
			
			//	シーンマネージャインスタンス化
			if( scene_manager_ == null )
			{
				// Controllers from here through the tutorial controller are parented under the
				// GameSystem object, so they persist with it across scene loads.
				var obj		= LoadObject( scene_manager_prefab_ );
				scene_manager_ = obj.GetComponent<SceneManager>();
				obj.transform.parent = instance_.transform;
			}
			
			//	ボタンコントローラインスタンス化.
			if( button_controller_ == null )
			{
				var obj     	= LoadObject( button_controller_prefab_ );
				button_controller_	= obj.GetComponent<Academy.UI.ButtonController>();
				obj.transform.parent = instance_.transform;
			}
			
			//	タッチエフェクトコントローラ設定.
			if( touch_effect_controller_ == null )
			{
				var obj     	= LoadObject( touch_effect_controller_prefab_ );
				touch_effect_controller_	= obj.GetComponent<Academy.TouchEffect.TouchEffectController>();
				obj.transform.parent = instance_.transform;
			}
			
			//	ユーザ情報は他のプログラムから参照されるのでヘッダーが生成される前に作る必要がある
			if( user_ == null )
			{
				user_	= new Academy.Common.UserParameter();
			}
			
			//	称号獲得情報インスタンス化.
			if( degree_list_data_ == null )
			{
				var obj     	= LoadObject( degree_data_prefab_ );
				degree_list_data_	= obj.GetComponent<Academy.MyRoom.DegreeListData>();
				obj.transform.parent = instance_.transform;
			}
			
			//	デイリープリント獲得情報インスタンス化.
			if( daily_print_ == null )
			{
				var obj     	= LoadObject( daily_print_prefab_ );
				daily_print_ = obj.GetComponent<Academy.DailyPrint.DailyPrint>();
				obj.transform.parent = instance_.transform;
			}
			
			//	AtlasController設定.
			if( atlas_controller_ == null )
			{
				var obj		= LoadObject( atlas_controller_prefab_ );
				atlas_controller_= obj.GetComponent<AtlasController>();
				obj.transform.parent = instance_.transform;	
			}

			//	TutorialController設定.
			if( tutorial_controller_ == null )
			{
				var obj		= LoadObject( tutorial_contrller_prefab_ );
				tutorial_controller_= obj.GetComponent<Academy.Tutorial.TutorialContrller>();
				obj.transform.parent = instance_.transform;	
			}

			// Unlike the controllers above, this object is neither parented under GameSystem nor
			// marked DontDestroyOnLoad, so it remains in the scene where it was created.
			if( major_arcana_arert == null )
			{
				var obj		= LoadObject( major_arcana_alert_prefab_ );
				major_arcana_arert= obj.GetComponent<MajorArcanaAlert>();
			}

			if (resource_load_manager == null )
			{
				var obj		= LoadObject( recose_load_manager_prefab_ );
				resource_load_manager= obj.GetComponent<ResourceLoadManager>();
				// This one is kept across scene loads as its own root object instead of through
				// the GameSystem parent.
				DontDestroyOnLoad(obj);
			}
			
			//	ランチャーインスタンス化.
			if( launcher_ != null)
			{
				// The existing launcher is moved from the previous scene's footer anchor to the
				// new one and its transform is reset.
				launcher_.transform.parent = footer_parent;
				launcher_.transform.localScale = UnityEngine.Vector3.one;
				launcher_.transform.localRotation = new Quaternion(0, 0, 0, 0);
				launcher_.transform.localPosition	= UnityEngine.Vector3.zero;

				// Setup runs only when the launcher is active; a previous call with need set to
				// false leaves it inactive, so Setup is skipped here in that case.
				if( launcher_.gameObject.activeInHierarchy )
				{
					launcher_.Setup();
				}
			}else
			{
				var obj = LoadObject( launcher_prefab_ );
				launcher_ = obj.GetComponent<Academy.Launcher.Launcher>();
				obj.transform.parent	= footer_parent;
				obj.transform.localScale		= UnityEngine.Vector3.one;
				obj.transform.localPosition		= UnityEngine.Vector3.zero;

				if( launcher_.gameObject.activeInHierarchy )
				{
					launcher_.Setup();
				}
			}
			
			//	ポップアップ管理クラスのインスタンス化.
			if( popup_manager_ != null)
			{
				// The popup manager and the fade controller are kept across scenes by being
				// re-parented into each new scene's center anchor.
				popup_manager_.transform.parent = center_anchor;
				popup_manager_.transform.localScale		= UnityEngine.Vector3.one;
				popup_manager_.transform.localPosition   = UnityEngine.Vector3.zero;
				popup_manager_.transform.localRotation = new Quaternion(0, 0, 0, 0);
			}else
			{
				var obj = LoadObject( popup_manager_prefab_ );
				popup_manager_	= obj.GetComponent<Academy.Popup.PopupManager>();
				obj.transform.parent		= center_anchor;
				obj.transform.localScale			= UnityEngine.Vector3.one;
				obj.transform.localPosition		= UnityEngine.Vector3.zero;
				// The pool controller comes from the same GameObject as the popup manager and
				// shares its spawn pool, so both accessors refer to one object.
				system_pool_manager_ = obj.GetComponent<Academy.Common.PoolControllerBace>();
				system_pool_manager_.spawn_pool = popup_manager_.spawn_pool;
			}

			//	フェードコントローラのインスタンス化.
			if( fade_controller_ != null )
			{
				fade_controller_.transform.parent = center_anchor;
				fade_controller_.transform.localScale      = UnityEngine.Vector3.one;
				fade_controller_.transform.localPosition   = UnityEngine.Vector3.zero;
				fade_controller_.transform.localRotation = new Quaternion(0, 0, 0, 0);
			}else
			{
				var obj = LoadObject( fade_controller_prefab_ );
				fade_controller_ = obj.GetComponent<Academy.UI.FadeController>();
				obj.transform.parent = center_anchor;
				obj.transform.localScale      = UnityEngine.Vector3.one;
				obj.transform.localPosition   = UnityEngine.Vector3.zero;
			}
			
			//	ヘッダーのインスタンス化.
			if( header_ != null )
			{
				if(destroy_header)	
				{
					// header.SetData()でマテリアルが削除される事を考慮してDestroy時にマテリアルを破棄する
					if(header_.gameObject.GetComponent(typeof(Academy.Common.AutoDestroyMaterial)) == null){
						// The material cleanup component is added when missing, so DestroyStanby
						// runs before Destroy in either branch.
						header_.gameObject.AddComponent<Academy.Common.AutoDestroyMaterial>().DestroyStanby();
					}else{
						header_.gameObject.GetComponent<Academy.Common.AutoDestroyMaterial>().DestroyStanby();
					}
					
					// Destroy is deferred, so header_ still compares non-null for the rest of this
					// call and receives SetActive below; once the object is destroyed, a later
					// call takes the creation branch.
					Destroy( header_.gameObject );
				}else
				{
					header_.transform.parent	= header_parent;
					header_.transform.localScale			= UnityEngine.Vector3.one;
					header_.transform.localPosition			= UnityEngine.Vector3.zero;
					header_.transform.localRotation = new Quaternion(0, 0, 0, 0);
					header_.SetData(true);
				}
			}else
			{
				// With destroy_header true and no header present, nothing is created and header_
				// stays null, which is why the header is null-checked further down.
				if(!destroy_header)	
				{
					var obj = LoadObject( header_prefab_ );
					header_ = obj.GetComponent<Academy.Header.Header>();
					obj.transform.parent	= header_parent;
					obj.transform.localScale		= UnityEngine.Vector3.one;
					obj.transform.localPosition		= UnityEngine.Vector3.zero;
					header_.Initialize();
					header_.SetData(true);
				}	
			}

			//	アルカナマネージャ、更衣室マネージャをインスタンス化
			if( arcana_manager_ == null)
			{
				// Plain objects rather than components, created and initialised only once for the
				// app's lifetime.
				arcana_manager_		= new Academy.Arcana.ArcanaDataManager();
				arcana_manager_.Initialize();
			}
			if( arcana_garment_ == null)
			{
				arcana_garment_		= new Academy.Arcana.ArcanaGarmentManager();
				arcana_garment_.Initialize();
			}

			//	ストアマネージャインスタンス化
			if ( store_manager_ == null )
			{
				// Instantiated directly instead of through LoadObject, so the clone keeps Unity's
				// default clone name; Close runs right away after creation.
				var obj = (GameObject)Instantiate(store_manager_prefab_);
				store_manager_					= obj.GetComponent<ItemStoreManager>();
				store_manager_.gameObject.transform.parent = instance_.transform;
				store_manager_.Close();
				DontDestroyOnLoad(store_manager_);
			}
			
			//	ローカルノーティフィケーションの設定.
			if (local_notification_ == null)
			{
				local_notification_ = new UnityLocalNotification();
				local_notification_.Init();
			}
			
			//	プッシュ受信初期化
			if (null == notification_receiver)
			{
				GameObject game_object				= new GameObject("NotificationReceiver");
				notification_receiver_				= game_object.AddComponent<NotificationReceiver>();
				game_object.transform.SetParent(instance_.transform, false );
			}
			
			//	WebView除外ドメイン設定
			if (null == webview_exclude_domains_)
			{
				webview_exclude_domains_ = new WebViewExcludeDomains();
				webview_exclude_domains_.SetDomain( string.Empty );
			}
			
			//	AtlasManager.
			if (null == atlas_manager_)
			{
				GameObject game_object				= new GameObject("AtlasManager");
				atlas_manager_						= game_object.AddComponent<AtlasManager>();
				atlas_manager_.Init();
				game_object.transform.SetParent(instance_.transform, false );
			}

			// Replaced on every call, so it always refers to the scene that made the latest
			// LoadInstance call.
			scene_controller_ = scene_contr;

			// launcher_ is non-null by now because both branches above assign it, while header_
			// can still be null.
			launcher_.gameObject.SetActive( need );
			if ( header_ != null )
			{
				header_.gameObject.SetActive( need );
			}

			DontDestroyOnLoad( ui_root.gameObject );
			if ( ui_root_ != null )
			{
				// The old root goes only after the persistent objects were moved to the new
				// anchors; destroying it first would destroy them along with it as its children.
				Destroy( ui_root_.gameObject );
			}

			ui_root_ = ui_root;
			ui_root_.gameObject.SetActive( true );
		}
		
		/// <summary>
		/// The sound configuration and sheets are registered only after the package bind coroutine
		/// has finished.
		/// </summary>
		private IEnumerator LoadAtomData() {
			yield return base.StartCoroutine( binder.BindCpk( this, CRI.BindModule.streamingAssetPath, CPKFileName, false, null ));		// i_v1.cpk
			AtomAudioPlayer._registerAcf( binder.binder, "SoundConfig.acf" );
			// BGM is registered with both an .acb and an .awb file, SE with its .acb file alone.
			AtomAudioPlayer._setSheetData( "bgm_i_v1", "bgm_i_v1.acb", "bgm_i_v1.awb", binder.binder );
			AtomAudioPlayer._setSheetData( "se_i_v1", "se_i_v1.acb", binder.binder );	
		}
		
		/// <summary>
		/// RemoveBinder()
		/// アトムバインドモジュールの「全ファイル解除」
		/// 例外としてcpkファイルのバインドは解除しない
		/// </summary>
		public static void RemoveBinder()
		{
			//全ファイル解除
			binder.RemoveFileAll();
			//指定の以外を解除(cpkのみの指定)
			string[] except_paths =  new string[]{CPKFileName};
			// All loose files are unbound first, then every bind except the package is removed, so
			// the sound data from LoadAtomData stays usable.
			binder.RemoveBindExcept(except_paths);
		}
		
		/// <summary>
		/// ユーザデータのロード
		/// </summary>
		public static void SetUserData()
		{
			//	ユーザデータテーブルが無ければ処理を抜ける.
			if (AppGameData.temporary.user_data_table == null)
			{
				// Without the table nothing changes, and user_ keeps its null name.
				return;
			}
			
			// When the name is already set, work stays a fresh UserParameter with only the
			// table-derived fields filled in before its all_data is copied.
			var work = new Academy.Common.UserParameter();
			
			//	固定パラメータ取得.
			if (instance_.user_.fix_data.name == null)
			{
				work.fix_data.name             = "";
				work.parameter.main_degree     = 0; //	メイン称号
				work.parameter.level           = 1; //	レベル
				work.parameter.pp              = 12; //	ＰＰ
				work.item_data.amethyst        = 0; //	アメジストの数
				work.item_data.money           = 0; //	おかね(お札)の数
				// Starting exp is the table's first row total, and the table needs at least two
				// rows because row 1 is read below.
				work.parameter.exp             = AppGameData.temporary.user_data_table[0].total_exp; //	現在まで得た経験値

				//	所持称号を設定.
				work.degree_list.degree_id.Add(19);
				work.degree_list.degree_id.Add(12);
				work.degree_list.degree_id.Add(18);
				work.degree_list.degree_id.Add(13);
				work.degree_list.degree_id.Add(2);

				// Twenty avatar slots, one per category index 0 through 19, each with a worn entry
				// and a matching display entry.
				for (int count = 0; count < 20; count++)
				{
					//	着用アバター.
					Academy.CharacterAvatar.AvatarData wearing = new Academy.CharacterAvatar.AvatarData();
					wearing.avatar_category_id	= count;	//	着用アバターのカテゴリ.
					wearing.avatar_color_id	= 0;	//	着用アバターのカラー.
					wearing.avatar_id				= 0;	//	着用アバターのＩＤ.

					//	着用アバター表示用.
					Academy.CharacterAvatar.AvatarData display = new Academy.CharacterAvatar.AvatarData();
					display.avatar_category_id	= count;	//	着せ替え表示用アバターのカテゴリ.
					display.avatar_color_id	= 0;	//	着せ替え表示用アバターのカラー.
					display.avatar_id				= 0;	//	着せ替え表示用アバターのＩＤ.
					
					// The listed EquipCategory cases keep avatar_id 0, cloth gets 1, and every
					// other index gets -1.
					switch(wearing.avatar_category_id)
					{
						//	体上.
						case (int)Academy.CharacterAvatar.EquipCategory.body:
						//	頭部.
						case (int)Academy.CharacterAvatar.EquipCategory.head:
						//	髪の毛.
						case (int)Academy.CharacterAvatar.EquipCategory.hair:
						//	顔.
						case (int)Academy.CharacterAvatar.EquipCategory.face:
						//	目.
						case (int)Academy.CharacterAvatar.EquipCategory.eye:
						break;
						
						//	衣装.
						case (int)Academy.CharacterAvatar.EquipCategory.cloth:
							wearing.avatar_id = 1;
							display.avatar_id = 1;
						break;
						
						//	装飾アイテム.
						case (int)Academy.CharacterAvatar.EquipCategory.Item:
						break;
						
						//	それ以外.
						default:
							wearing.avatar_id = -1;
							display.avatar_id = -1;
						break;
					}

					//	着用アバターパラメータを格納.
					work.avatar.avatars.Add(wearing);
					//	着せ替え用アバターパラメータを格納.
					work.display_avatar.avatars.Add(display);
				}

				//	データを保存.
				work.SetData();
			}

			//	DBから引っ張ってくる値は部屋の状態に依存しない.

			int index = 1;
			// Cap = row 1 exp plus current exp; for example, a current exp of 0 and a row 1 exp of
			// 100 give max_exp 100.
			work.parameter.max_exp    = AppGameData.temporary.user_data_table[index].exp + work.parameter.exp;  //	現在の最大経験値
			work.parameter.speed      = AppGameData.temporary.user_data_table[index].agi;                       //	素早さ.
			work.parameter.prophecy   = AppGameData.temporary.user_data_table[index].propecy_pow;               //	未来予知.
			work.parameter.protection = AppGameData.temporary.user_data_table[index].protection;	              //	守護度.
			work.battle_param.max_mp  = AppGameData.temporary.user_data_table[index].max_mp;	                  //	最大mp.
			
			//	値をグローバルに格納.
			instance_.user_.all_data = work.all_data;
		}
		
		/// <summary>
		/// Initialize()
		/// </summary>
		public static void Initialize()
		{
			//	GameSystemインスタンス化
			if( instance_ == null )
			{
				// Runs only on the first call; later calls skip to binder creation and converter
				// registration.
				UnityEngine.Object		prefab	= Resources.Load("Prefabs/System/GameSystem");
				var obj             	= (GameObject) Instantiate( prefab, Vector3.zero, Quaternion.identity );
				DontDestroyOnLoad( obj );
				instance_ = obj.GetComponent<GameSystem>();
				obj.name = prefab.name;
				
				//	AppGameData初期化
				obj.GetComponent<AppGameData>().Initialize();

				//	課金モジュール生成.
				var purchase = (GameObject)Instantiate( instance_.purchase_module_prefab_ );

				purchase.transform.parent = obj.transform;

				//	レターボックスを生成.
				Transform letterbox = ( Instantiate( Resources.Load<GameObject>("Prefabs/System/LetterBox" )) as GameObject ).transform;
				letterbox.parent = obj.transform;
				letterbox.localPosition	= UnityEngine.Vector3.zero;

				//	レターボックスのコライダを生成.
				Transform letterbox_col = ( Instantiate( Resources.Load<GameObject>("Prefabs/System/LetterBoxCol" )) as GameObject ).transform;
				letterbox_col.parent = obj.transform;
				letterbox_col.localPosition	= UnityEngine.Vector3.zero;

				// オートログインのためほかゲームのPlayerPrefsのキャッシュ消し
				PlayerPrefs.DeleteKey("nativeSessionId");
				PlayerPrefs.DeleteKey("sharedSecurityKey");
			}
			
			if( instance_.binder_ == null ) {
				instance_.binder_ = new CRI.BindModule();
			}

			//	取得した型をlongに変換
			JsonMapper.RegisterImporter<int, long>(
			(int input) => 
				{
					return System.Convert.ToInt64(input);
				}
			);
			
			//	取得した型をfloatに変換
			JsonMapper.RegisterImporter<double, float>(
			(double input) => 
				{
					return System.Convert.ToSingle(input);
				}
			);

			//	取得した型をdecimalに変換
			JsonMapper.RegisterImporter<string, decimal>(
			(string input) => 
				{
					return System.Convert.ToDecimal(input);
				}
			);

			//	設定した型から任意の型に変換
			JsonMapper.RegisterExporter<float>(
			(float o, JsonWriter writer) =>
				{
					writer.Write(System.Convert.ToDouble(o));
				}
			);
			
			// Each call starts a new bind coroutine on the instance, so calling Initialize twice
			// binds the package again.
			instance_.StartCoroutine(instance_.LoadAtomData());
			Debug.Log("***** " + Application.loadedLevelName + " *****");
		}
		
		/// <summary>
		/// LoadObject()
		/// </summary>
		private GameObject LoadObject( UnityEngine.Object prefab )
		{
			var obj				= (GameObject) Instantiate( prefab, Vector3.zero, Quaternion.identity );
			// Naming the clone after the prefab drops Unity's default clone suffix; every clone is
			// placed at the origin.
			obj.name			= prefab.name;
			return obj;
		}

		// ================================================ //
		public void SaveMajorArcanaPop( int active_pop, int jack_active_pop )
		{
			MajorPopView save_data = new MajorPopView();

			save_data.active_pop_ = active_pop;
			save_data.jack_active_pop_ = jack_active_pop;
			string file_name = "MajorPop";
			
			string file_path = CRI.BindModule.installTargetPath;
			
			//check directory
			if( !System.IO.Directory.Exists( file_path ))
			{
				System.IO.Directory.CreateDirectory( file_path );
			}
			using(Encryption.SecureFile secure_file = new Encryption.SecureFile())
			{
				// ResourceKey must be at least 32 characters: characters 0 to 15 are the IV and 16
				// to 31 the key, and a shorter key throws ArgumentOutOfRangeException.
				string iv = GameConfig.ResourceKey.Substring(0, 16);
				string key = GameConfig.ResourceKey.Substring(16, 16);
				Encryption.AES aes = new Encryption.AES();
				aes.SetAesKey(iv, key);
				secure_file.SetJson(save_data);
				secure_file.Save(file_path + "/" + file_name, aes, false);
			}
		}
		
		public MajorPopView LoadMajorArcanaPop()
		{
			string file_name = "MajorPop";
			string file_path = CRI.BindModule.installTargetPath;
			// Reads from the same installTargetPath and MajorPop name that SaveMajorArcanaPop
			// writes.
			return LoadSaveData( file_name, file_path );
		}
		
		
		private MajorPopView LoadSaveData( string file_name, string file_path )
		{
			using(Encryption.SecureFile secure_file = new Encryption.SecureFile())
			{
				// Uses the same IV and key split as the save, which decryption requires.
				string iv = GameConfig.ResourceKey.Substring(0, 16);
				string key = GameConfig.ResourceKey.Substring(16, 16);
				Encryption.AES aes = new Encryption.AES();
				aes.SetAesKey(iv, key);
				byte[] json;
				secure_file.Load(file_path + "/" + file_name, aes, out json);
				// Returns null when Load yields no bytes, so callers must handle a missing value.
				if(json == null){ return null; }
				return secure_file.GetJson<MajorPopView>();
			}
		}
		
		public class MajorPopView
		{
			public int active_pop_;
			public int jack_active_pop_; // 正位置、逆位置のTrue or False
		}
		// ================================================ //

		//	======================================================================================
		//	MonoBehaviour.
		//	======================================================================================
		void Awake()
		{
			// Reset on every Awake, before any width helper can read it.
			is_iphone_x = false;
		}
		
		void Update()
		{
			// 解像度変更時、強制回転
			if(Screen.width > Screen.height){
				// Checked every frame, so any landscape resolution is forced back to portrait.
				Screen.orientation = ScreenOrientation.Portrait;
			}
			
			
			//デバック機能　時間の流れを速くする
			if(debug_command_.on_time_scale){
				// The int value becomes the time scale, so 2 runs the game at double speed;
				// clearing the flag does not restore 1.
				Time.timeScale = debug_command_.time_scale;
			}

			if( debug_command_.on_pp )
			{
				// Goes through the user accessor, so it can trigger SetUserData and overwrites pp
				// every frame while the flag is on.
				GameSystem.user.parameter.pp = debug_command_.set_pp;
			}
		}
		
		void OnApplicationPause(bool pauseStatus)
		{
			if(pauseStatus) {
				Debug.Log("applicationWillResignActive or onPause");
			} else {
				Debug.Log("applicationDidBecomeActive or onResume");
			}

			// WebView起動時は無効化
			if ( is_ResumePauseThru ) return;
			
			// Audio pauses or resumes together with the app unless the web view bypass flag is
			// set.
			AtomAudioPlayer.AllPause(pauseStatus);
			
			// 復帰時は常時、初期化開始時は選択演出画面以外のみ
			ResumePauseUserInfoConnection(pauseStatus);
		}
		
		void ResumePauseUserInfoConnection(bool in_pause)
		{
			// 選択演出中
			if(10 == scene_manager.current_scene_id)
			{
				return;
			}
			
			// ゲーム内復帰時かつログイン済み時
			if( ( !in_pause ) && ( is_login_ ) )
			{
				Debug.Log( "***** ResumePauseMyRoomInfoConnection API.GetUserInfoAPI *****" );
				
				//	ユーザ更新は受動的に行われるのでここで取得するしかない.
				API.GetUserInfoAPI api = new API.GetUserInfoAPI( this );
				StartCoroutine( api.RequestToPost() );
				
				//	ランチャーのユーザ情報も更新する.
				StartCoroutine( launcher.UpdateUserInfo() );
			}
		}
		
		
		void OnApplicationQuit()
		{
			if( binder_ != null )
			{
				// The bind module is disposed and cleared before the sound configuration is
				// unregistered.
				binder_.Dispose();
				binder_ = null;
			}

			// オートログインのためほかゲームのPlayerPrefsのキャッシュ消し
			AtomAudioPlayer._unregisterAcf();	// このあとにAtom開放しないとauto等でビルドエラーになる
			PlayerPrefs.DeleteKey("nativeSessionId");
			PlayerPrefs.DeleteKey("sharedSecurityKey");
		}
	}
}
