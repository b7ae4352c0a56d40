/*
 * Scene manager for My Room. Initialize spawns the menu, avatar view, arcana book, zoom avatar and
 * reward popup from their prefabs through the scene controller's pools and keeps their components,
 * which other My Room classes reach through read-only properties. The reserve-battle object is
 * spawned later on request, and DespownMyRoomPrefab returns everything to the pools.
 * DegreeTextureLoad loads the degree texture, and ArcanaBookActive switches between the book and
 * the room views.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;
using Academy.ArcanaBook;
using Academy.Common;

namespace Academy.MyRoom
{
	public class MyRoomManager : ManagerBase<MyRoomController>
	{

		/// <summary>
		/// Scene name for text bank lookups, exposed through TextBankSceneName.
		/// </summary>
		private const string TextBankSceneName_ = "MyRoom";
		[SerializeField]
		private GameObject				myroom_button_object_;
		[SerializeField]
		private GameObject				reserve_battle_object_;
		[SerializeField]
		private GameObject				avater_view_object_;
		[SerializeField]
		private Transform				arcana_book_object_;
		[SerializeField]
		private Transform				zoom_avater_trans_;
		[SerializeField]
		private Transform				reward_popup_object_;
		[SerializeField]
		private MyRoomDegreePopup		degree_pop_ = null;
		[SerializeField]
		private BinderFile				binders_ = new BinderFile();
		[SerializeField]
		private UITexture				degree_texture_;
		[SerializeField]
		private AndroidBackKey			android_back_key_ = null;
		
		/// <summary>
		/// Components of the spawned instances; null until created and again after
		/// DespownMyRoomPrefab.
		/// </summary>
		private MyRoomMenu				myroom_menu_script_;
		private ReserveBattle			reserve_battle_script_;
		private MyRoomAvaterView		avater_view_script_;
		private ArcanaBook.ArcanaBook	arcana_book_script_;
		private MyRoomZoomAvater		zoom_avater_script_;
		private RewardPopup				reward_popup_script_;

		/// <summary>
		/// Each property returns null until its create step has run.
		/// </summary>
		public MyRoomMenu myroom_menu_ 					{ get { return myroom_menu_script_; } }
		public ReserveBattle reserve_battle_			{ get { return reserve_battle_script_; } }
		public MyRoomAvaterView avater_view_ 			{ get { return avater_view_script_; } }
		public MyRoomZoomAvater zoom_avater_ 			{ get { return zoom_avater_script_; } }
		public ArcanaBook.ArcanaBook arcana_book_		{ get { return arcana_book_script_; } }
		public RewardPopup reward_popup_				{ get { return reward_popup_script_; } }
		
		public string TextBankSceneName 				{ get { return TextBankSceneName_; } }
		public MyRoomDegreePopup degree_pop 			{ get { return degree_pop_; } }
		public AndroidBackKey android_back_key			{ get { return android_back_key_; } }

		/// <summary>
		/// Spawns each part once after the base initialization; the reserve-battle object is left
		/// for ReserveBattleButtonCreate.
		/// </summary>
		public override void Initialize (MyRoomController controller)
		{
			base.Initialize(controller);

			transform_.localScale = Vector3.one;

			MyRoomButtonCreate();

			AvaterViewCreate();

			ArcanaBookCreate();

			ZoomAvaterCreate();

			RewardPopupCreate();

			GameSystem.launcher.BattleBadgeUpdate();
		}

		[System.Serializable]
		private struct BinderFile
		{
			public	string			tag_;
			public	SetBinderTexture	binder_;
		}

		/// <summary>
		/// Returns the spawned instances to the pool and clears all prefab and instance references.
		/// Because the prefab fields become null, the create methods cannot run again afterwards.
		/// Does nothing when there is no scene controller.
		/// </summary>
		public void DespownMyRoomPrefab()
		{
			if(scene_controller_ == null){
				return;
			}

			if(reserve_battle_script_ != null){
				scene_controller_.PoolDespown(reserve_battle_script_.transform);
			}
			if (myroom_menu_script_ != null) {
				scene_controller_.PoolDespown(myroom_menu_script_.transform);
			}
			if (avater_view_script_ != null) {
				scene_controller_.PoolDespown(avater_view_script_.transform);
			}
			if (arcana_book_script_ != null) {
				scene_controller_.PoolDespown(arcana_book_script_.transform);
			}
			if (zoom_avater_script_ != null) {
				scene_controller_.PoolDespown(zoom_avater_script_.transform);
			}
			if (reward_popup_script_ != null) {
				scene_controller_.PoolDespown(reward_popup_script_.transform);
			}

			myroom_button_object_ = null;
			reserve_battle_object_ = null;
			avater_view_object_ = null;
			arcana_book_object_ = null;
			zoom_avater_trans_ = null;
			reward_popup_object_ = null;

			myroom_menu_script_ = null;
			reserve_battle_script_ = null;
			avater_view_script_ = null;
			arcana_book_script_ = null;
			zoom_avater_script_ = null;
			reward_popup_script_ = null;
		}

		/// <summary>
		/// Coroutine; when it ends the texture object is inactive again with alpha 1, so it is
		/// opaque the next time it is shown.
		/// </summary>
		public IEnumerator DegreeTextureLoad()
		{
			//見えなくしていると、ロードする時に落ちてしまうので、ロード完了まで透明にして対応
			degree_texture_.gameObject.SetActive(true);
			degree_texture_.alpha = 0;

			var filename = TextureList.GetFileName(binders_.tag_);
			yield return StartCoroutine(binders_.binder_.LoadTexture(filename, delegate(SetBinderTexture p) {p.Apply();}));

			degree_texture_.gameObject.SetActive(false);
			degree_texture_.alpha = 1;
		}

		/// <summary>
		/// The book's select list and the room views are shown one at a time: opening the book
		/// hides the menu and avatar view, and closing it shows them again.
		/// </summary>
		public void ArcanaBookActive(bool active)
		{
			if(active)
			{
				arcana_book_.SelectListActive(true);
				myroom_menu_.gameObject.SetActive(false);
				avater_view_.gameObject.SetActive(false);
			}
			else
			{
				arcana_book_.SelectListActive(false);
				myroom_menu_.gameObject.SetActive(true);
				avater_view_.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Spawns the reserve-battle object only on the first call; later calls keep the existing
		/// instance.
		/// </summary>
		public void ReserveBattleButtonCreate()
		{
			if (reserve_battle_script_ == null) {
				// limitAmount 1 lets this pool hold at most one instance.
				PrefabPool prefabPool_R = new PrefabPool(reserve_battle_object_.transform);
				prefabPool_R.limitAmount = 1;
				scene_controller_.PrefabPoolCreate(prefabPool_R);
			
				Transform trans = scene_controller_.PoolObjectCreate(reserve_battle_object_.transform);
				trans.localScale = Vector3.one;
				reserve_battle_script_ = trans.GetComponent<ReserveBattle>();
				reserve_battle_script_.Initialize (null);
			}
		}

		/// <summary>
		/// Each create method registers a pool limited to one instance, spawns that instance at
		/// unit scale and keeps its component.
		/// </summary>
		private void MyRoomButtonCreate()
		{
			PrefabPool prefabPool_E = new PrefabPool(myroom_button_object_.transform);
			prefabPool_E.limitAmount = 1;
			scene_controller_.PrefabPoolCreate(prefabPool_E);

			Transform trans = scene_controller_.PoolObjectCreate(myroom_button_object_.transform);
			trans.localScale = Vector3.one;
			myroom_menu_script_ = trans.GetComponent<MyRoomMenu>();
			myroom_menu_script_.Initialize(this);
		}

		private void AvaterViewCreate()
		{
			PrefabPool prefabPool_E = new PrefabPool(avater_view_object_.transform);
			prefabPool_E.limitAmount = 1;
			scene_controller_.PrefabPoolCreate(prefabPool_E);
			
			Transform trans = scene_controller_.PoolObjectCreate(avater_view_object_.transform);
			trans.localScale = Vector3.one;
			avater_view_script_ = trans.GetComponent<MyRoomAvaterView>();
			avater_view_script_.Initialize(this);
		}

		private void ArcanaBookCreate()
		{
			PrefabPool prefabPool_E = new PrefabPool(arcana_book_object_);
			prefabPool_E.limitAmount = 1;
			scene_controller_.PrefabPoolCreate(prefabPool_E);				
			
			Transform trans = scene_controller_.PoolObjectCreate(arcana_book_object_);
			trans.localScale = Vector3.one;
			// Unlike the other parts, the arcana book gets no Initialize call here.
			arcana_book_script_ = trans.GetComponent<ArcanaBook.ArcanaBook>();
		}

		private void ZoomAvaterCreate()
		{
			PrefabPool prefabPool_E = new PrefabPool(zoom_avater_trans_);
			prefabPool_E.limitAmount = 1;
			scene_controller_.PrefabPoolCreate(prefabPool_E);				
			
			Transform trans = scene_controller_.PoolObjectCreate(zoom_avater_trans_);
			trans.localScale = Vector3.one;
			zoom_avater_script_ = trans.GetComponent<MyRoomZoomAvater>();
			zoom_avater_script_.Initialize();
		}

		private void RewardPopupCreate()
		{
			// The source object is deactivated before it is pooled.
			reward_popup_object_.gameObject.SetActive(false);
			PrefabPool prefabPool_E = new PrefabPool(reward_popup_object_);
			prefabPool_E.limitAmount = 1;
			scene_controller_.PrefabPoolCreate(prefabPool_E);
			
			Transform trans = scene_controller_.PoolObjectCreate(reward_popup_object_);
			trans.localScale = Vector3.one;
			reward_popup_script_ = trans.GetComponent<RewardPopup>();
			reward_popup_script_.Initialize();
		}
	}
}
