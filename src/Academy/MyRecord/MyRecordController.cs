/*
 * Scene controller for the record screen. It holds the manager, state, background and reward
 * button references that other classes read through its getters, and it instantiates its own
 * character detail controller. Initialize creates the scene pool before calling the manager's
 * Initialize, because the manager spawns its page counter through
 * scene_controller_.PoolObjectCreate.
 */
using UnityEngine;

namespace Academy.MyRecord
{
	// マイレコードコントローラークラス
	public class MyRecordController : Common.SceneControllerBase
	{   
		[SerializeField]
		MyRecordManager 						manager_ = null;			// マネージャークラス
		[SerializeField]
		MyRecordState 							state_ = null;				// ステートクラス
		[SerializeField]
		UITexture 								bg_texture_ = null;			// バッググランドテクスチャ
		[SerializeField]
		CharacterDetail.CharacterDetailController character_detail_controller_prefab_ = null;

		[SerializeField]
		UI.DecisionButton						reward_button_ = null;		// 報酬ボタン
		[SerializeField]
		Common.MoveCurveAnimation 				reward_button_move_ = null;	// 報酬ボタン関連のアニメーション

		bool									is_start_profile_ = false;	// ロード後にキャラクタープロフィールボタンが起動した場合のフラグ

		// マネージャーゲッター
		public MyRecordManager	myrecord_manager_{get{return manager_;}}
		// ステートゲッター
		public MyRecordState state{get{return state_;}}

		public CharacterDetail.CharacterDetailController character_detail_controller { get; private set; }

		// ボタンゲッター
		public UI.DecisionButton reward_button{get{return reward_button_;}}
		// アニメーションゲッター
		public Common.MoveCurveAnimation reward_button_move{get{return reward_button_move_;}}

		public bool is_start_profile
		{
			get{return is_start_profile_;}
			set{is_start_profile_ = value;}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			PoolCreate("MyRecordsManager", gameObject, false);

			manager_.gameObject.SetActive(true);

			character_detail_controller = CreateObject(character_detail_controller_prefab_, transform);
			character_detail_controller.Initialize();

			manager_.transform.localScale = Vector3.one;
			manager_.Initialize(this);
		}

		/// <summary>
		/// バックグラウンドテクスチャの変更
		/// </summary>
		public void ChangeBg(bool in_active)
		{
			// Shows or hides the background by alpha only; the texture object stays active.
			if(in_active)
			{
				bg_texture_.alpha = 1.0f;
			}
			else
			{
				bg_texture_.alpha = 0.0f;
			}
		}

		/// <summary>
		/// オブジェクトの生成
		/// </summary>
		/// <param name="prefab">プレハブ</param>
		/// <param name="root">親オブジェクト</param>
		/// <returns>生成されたオブジェクト</returns>
		T CreateObject<T>(T prefab, Transform root) where T : MonoBehaviour
		{
			// Assigning transform.parent keeps the world scale, so localScale is reset to one to
			// match the new parent.
			T obj = Instantiate(prefab) as T;
			obj.transform.parent = root;
			obj.transform.localScale = Vector3.one;
			return obj;
		}

	}

}
