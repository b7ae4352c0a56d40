/*
 * Controls one story character. LoadSprite binds the character archive, loads the prefab from an
 * asset bundle and, through a chain of coroutines, parents and initializes its AdvCharacterSprite2
 * before storing it. Members that read sprite_ or panel_ need that load to have finished. Fading
 * and moving run on iTween against the GameObject cached in Start; while the scene manager is
 * skipping they jump to their end values, and Shake is not started at all. Each frame, Update may
 * toggle the pose between two patterns on a timer, but only while this character has attention and
 * no screen fade runs.
 */
using UnityEngine;
using System.Collections;
using Academy.UI;

namespace Academy.Story
{
	public class AdvCharacter : MonoBehaviour
	{
		[SerializeField] private	int id_						= -1;
		[SerializeField] private UnityEngine.Transform		sprite_parent_;
		[SerializeField] private	StoryShakeObject				shake_						= null;
		[SerializeField] private	BaseClass.StorySceneControllerBase	scene_controller_			= null;

		private FadeController								fade_controller_			= null;
		private AdvCharacterSprite2							sprite_						= null;
		private	UIPanel				panel_						= null;

		private GameObject			game_object_				= null;
		private Material			material_					= null;

		// 自動で変更するためのポーズ
		private AdvCharacterSprite2.PoseData.PosePattern auto_from_;
		private AdvCharacterSprite2.PoseData.PosePattern auto_to_;
		private	int					default_panel_depth_		= 0;
		private	float				auto_change_time_			= 0.0f;
		private	float				auto_time_counter_			= 0.0f;
		private	bool				resume_auto_pose_change_	= false;
		private bool				is_moving_					= false;

		/// <summary>
		/// Covers moves and shakes only; fades are not counted.
		/// </summary>
		public bool					busy						{ get{ return is_moving_ || shake_.is_shake; } }
		public BoxCollider			collider					{ get{ return sprite_.collider; } }
		public bool					visible						{ get{ return sprite_.visible; } set{ sprite_.visible = value; } }
		public string				character_name				{ get{ return sprite_.name; } }
		public int					character_id				{ get{ return sprite_.character_id; } }
		public int					id							{ get{ return id_; } set{ id_ = value; } }
		public BaseClass.StorySceneControllerBase	scene_controller			{ get{ return scene_controller_; } set{ scene_controller_ = value; } }
		/// <summary>
		/// False until OnLoadSprite has assigned sprite_ and the sprite reports it has finished
		/// loading. Until then the color, alpha and priority getters return clear, 0 and 0.
		/// </summary>
		public bool					exist_sprite				{ get{ return (sprite_ != null) && (sprite_.is_loading_sprite == false); } }
		public Color				sprite_color				{ get{ return exist_sprite ? sprite_.color : Color.clear; } }
		public float				sprite_alpha				{ get{ return exist_sprite ? sprite_.color.a : 0; } }
		public int					sprite_priority				{ get{ return exist_sprite ? panel_.depth : 0; } }


		public void LoadSprite( string prefab_name, int priority, bool init_visible, Material mat )
		{
			// A call while a sprite is stored throws. The material is kept here so OnLoadSprite
			// can apply it once the prefab arrives.
			if(sprite_ == null) {
				material_ = mat;

				StartCoroutine(LoadSpriteCoroutine(prefab_name, priority, init_visible));
			}
			else {
				throw new System.Exception("[Academy.Story.AdvCharacter] Is exist sprite! : " + name);
			}
		}

		private IEnumerator LoadSpriteCoroutine(string prefab_name, int priority, bool init_visible)
		{
			//bind_nameとcpk_name編集
			string bind_name = string.Empty;
			string cpk_name	 = string.Empty;

			cpk_name = "StoryChara_Android.cpk";

			// The bind name stays empty, and binding finishes before the asset bundle load below
			// starts.
			yield return StartCoroutine( scene_controller.manager.BindDataCoroutine( bind_name, cpk_name, null ) );

			// The callback only hands the prefab on to OnLoadSprite, which runs as a separate
			// coroutine.
			BaseClass.StoryManagerBase.OnLoadAssetBundleDataCallback callback = (load_path, asset_name, asset) =>
			{
				//obj にプレハブがはいる
				GameObject obj = asset as GameObject;

				// OnLoadSpriteに投げる
				StartCoroutine(OnLoadSprite(obj, prefab_name, priority, init_visible));
			};

			//path,name編集
			string path	 = "chara/" + prefab_name.ToLower();
			string name	 = prefab_name + ".prefab";

			yield return StartCoroutine( scene_controller.manager.LoadAssetBundleDataCoroutine( path, name, callback ) );
		}

		private IEnumerator OnLoadSprite( GameObject obj, string prefab_name, int priority, bool init_visible )
		{
			// The local scale is saved before reparenting because assigning a parent keeps the
			// world transform and rewrites the local scale. Restoring it keeps the prefab's own
			// scale under sprite_parent_.
			Vector3		scale		= obj.transform.localScale;
			Transform	trans		= obj.transform;
			trans.parent			= sprite_parent_;
			trans.localPosition		= Vector3.zero;
			trans.localRotation		= Quaternion.identity;
			trans.localScale		= scale;
			obj.SetActive( true );
			// Waits one frame after activation before the sprite component is initialized.
			yield return 0;

			// パーツを取得してセット
			AdvCharacterSprite2 sprite = null;
			sprite = obj.GetComponent<AdvCharacterSprite2>();

			yield return StartCoroutine( sprite.Initialize( prefab_name, this ) );

			sprite.visible		= init_visible;

			if(material_ != null) {
				sprite.SetMaterial( material_ );

				material_.SetFloat( "_Cutout", 1f );
				material_.SetFloat( "_OverlayOn", 0f );
				material_.SetColor( "_OverlayColor", Color.gray );
			}

			// sprite_ is assigned only after initialization, so exist_sprite stays false for the
			// whole load.
			sprite_				= sprite;
			panel_				= sprite_.GetComponent<UIPanel>();
			default_panel_depth_ = panel_.depth; // パネルにDepth加算で動的切替えするが，配置順を保存しておく

			SetPriority( priority );

			// Starts with gradient and noise switched off, which also redraws the sprite and
			// refreshes the panel.
			SetMaterial( false );
		}
		
		public void SetPoseData( string pose_pattern )
		{
			// Passes -1 for the hair, eye, eye color and mouth ids, so only the pattern is set.
			SetPoseData( pose_pattern, -1, -1, -1, -1 );
		}

		public void SetPoseData( string pose_pattern_base, int hair_id, int eye_id, int eye_color_id, int mouth_id )
		{
			AdvCharacterSprite2.PoseData pose_data = default(AdvCharacterSprite2.PoseData);

			pose_data.pose_.pattern		= pose_pattern_base;
			pose_data.hair_id_			= hair_id;
			pose_data.eye_id_			= eye_id;
			pose_data.eye_color_id_		= eye_color_id;
			pose_data.mouth_id_			= mouth_id;

			sprite_.SetPoseData( pose_data );

			// ポーズ変更はポーズの自動変化を無効にする
			SetPauseAutoChangePose( true );
			// A zero interval keeps UpdateAutoPoseChange idle until SetAutoPoseData sets a new
			// one.
			auto_change_time_			= 0.0f;
		}

		// 自動ポーズ変更のパラメータを設定
		public void SetAutoPoseData( string from_pattern, string to_pattern, float time )
		{
			// 最初のポーズ設定で、片方でもポーズが設定されていない時は、最後まで処理しない
			SetPauseAutoChangePose( ((from_pattern.Length != 2) || (to_pattern.Length != 2)) );

			auto_from_.pattern			= from_pattern;
			auto_to_.pattern			= to_pattern;
			// The timer takes effect only when both patterns are exactly two characters long. For
			// example, 01, 02 and 3 give an interval and a countdown of 3 seconds, while an empty
			// pattern pauses the cycle and leaves both at 0.
			auto_change_time_			= !resume_auto_pose_change_ ? 0.0f : time;
			auto_time_counter_			= !resume_auto_pose_change_ ? 0.0f : time;
		}

		// カラーを変更
		public void SetColor( Color color )
		{
			sprite_.SetColor( color );
		}

		// アルファを変更
		public void SetAlpha( float alpha )
		{
			sprite_.SetAlpha( alpha );
		}

		// カスタムマテリアルの有効化，スプライトの更新
		public void SetMaterial( bool use_material )
		{
			if( material_ != null ) {
				if( use_material ) {
					material_.SetFloat( "_GradOn", 1f );
					material_.SetFloat( "_NoiseOn", 1f );
				} else {
					material_.SetFloat( "_GradOn", 0f );
					material_.SetFloat( "_NoiseOn", 0f );
				}

				sprite_.ReDraw();
				panel_.Refresh();
			}
		}

		// カスタムマテリアルの有効化，スプライトの更新
		public void SetOverlay( Color overlay )
		{
			if( material_ != null ) {
				// Gray counts as no overlay and switches the overlay off; any other color switches
				// it on.
				material_.SetFloat( "_OverlayOn", overlay == Color.gray ? 0f : 1f );
				material_.SetColor( "_OverlayColor", overlay );

				sprite_.ReDraw();
				panel_.Refresh();
			}
		}

		// 優先度を設定
		public void SetPriority( int priority )
		{
			// With a saved depth of 10, priority 3 gives depth 13, and GetPriority returns 3
			// again.
			panel_.depth	= default_panel_depth_ + priority;
		}

		// 優先度を取得
		public int GetPriority()
		{
			return panel_.depth - default_panel_depth_;
		}

		// フェードイン/アウト
		public void Fade( float from_alpha, float to_alpha, float fade_time )
		{
			if(scene_controller_.manager.is_continue_skipping == false) {
				panel_.alpha	= from_alpha;									// イーズ付きで値を変更するには iTween.Count() に対応する guiがなくてはならないため set で設定しておく
				from_alpha		= (iTween.Count(game_object_) > 0) ? sprite_.color.a : from_alpha;	// from_alphaが現在の値と一致しない場合の速度の変化が解りづらいため現在の数値を to_alpha までに変更する

				// Only value tweens are stopped, so a running move keeps going.
				iTween.Stop(game_object_, "value");

				Hashtable hash = new Hashtable();
				hash.Add("from",			from_alpha);
				hash.Add("to",				to_alpha);
				hash.Add("time",			fade_time);
				hash.Add("onupdate",		"OnFade");
				hash.Add("oncomplete",		"OnCompleteFade");

				iTween.ValueTo( game_object_, hash );
			}
			else {
				OnFade(to_alpha);
				OnCompleteFade();
			}
		}

		// イベント
		private void OnFade(float value)
		{
			panel_.alpha		= value;
		}

		private void OnCompleteFade()
		{

		}

		// -------------------------
		// 移動
		public void MoveTo( Vector2 to_position, float move_time )
		{
			if(scene_controller_.manager.is_continue_skipping == false) {
				is_moving_			= true;

				// Only move tweens stop, so a running fade continues. is_moving_ stays true until
				// OnEndMove runs.
				iTween.Stop(game_object_, "move");

				Hashtable hash = new Hashtable();
				hash.Add("x",		to_position.x);
				hash.Add("y",		to_position.y);
				hash.Add("time",	move_time);
				hash.Add("islocal", true);
				hash.Add("oncomplete", "OnEndMove");
				hash.Add("easetype", iTween.EaseType.easeOutQuad);

				iTween.MoveTo( game_object_, hash );
			}
			else {
				// スキップしている時は，アニメーションを行わない
				Vector3 pos			= transform.localPosition;
				pos.x				= to_position.x;
				pos.y				= to_position.y;
				transform.localPosition	= pos;

				OnEndMove();
			}
		}

		// 秒間の移動量を指定
		public void MoveAdd( Vector2 seconds_amount, float move_seconds_time )
		{
			// y に合わせることを想定しているが，実装はxにも対応しています
			Vector3 from_position		= transform.localPosition;

			// The local offset is applied for a moment and read back as world positions, which
			// gives the offset per second in world units. The position is then restored before
			// tweening.
			Vector3 original_pos		= transform.position;
			Vector3 current_pos			= transform.localPosition;
			current_pos.x				+= seconds_amount.x;
			current_pos.y				+= seconds_amount.y;
			transform.localPosition		= current_pos;
			Vector3 rev_amount_pos		= transform.position;

			transform.localPosition		= from_position;

			Hashtable hash	= new Hashtable();
			// The per-second offset times the seconds gives the total move; for example, 0.1 per
			// second over 2 seconds moves by 0.2.
			hash.Add("x",			(rev_amount_pos.x - original_pos.x) * move_seconds_time);
			hash.Add("y",			(rev_amount_pos.y - original_pos.y) * move_seconds_time);
			hash.Add("easetype",	iTween.EaseType.easeOutQuad);
			hash.Add("oncomplete",	"OnEndMove");

			if(scene_controller_.manager.is_continue_skipping == false) {
				is_moving_			= false;

				iTween.Stop(game_object_, "move");

				hash.Add("time",	move_seconds_time);
			}
			else {
				// スキップしている時は，アニメーションを行わない

				hash.Add("time",	0);	// 指定がない時は 1 秒掛かってしまうので 0 で上書きしておく
			}

			iTween.MoveAdd( game_object_, hash );
		}

		public void StopMove()
		{
			// Both branches clear is_moving_, so afterwards busy depends only on the shake.
			if(scene_controller_.manager.is_continue_skipping == false) {
				iTween.Stop(game_object_, "move");
				OnEndMove();
			}
			else {
				// スキップしている時は，そもそも移動処理をしていないので，止めない
				OnEndMove();
			}
		}

		public void Shake(int shake_type, float shake_power, float shake_time)
		{
			if(scene_controller_.manager.is_continue_skipping == false) {
				// The int is cast straight to StoryShakeObject.ShakeType. While skipping, nothing
				// shakes.
				shake_.ShakeStart((StoryShakeObject.ShakeType)shake_type, shake_power, shake_time);
			}
		}

		public void SetPauseAutoChangePose( bool pause )
		{
			resume_auto_pose_change_	= !pause;
		}

		public void SetPauseMoveing( bool pause )
		{
			if(pause) {
				iTween.Pause(game_object_, "move");
			}
			else {
				iTween.Resume(game_object_, "move");
			}
		}


		private bool IsActiveAutoPose()
		{
			if(exist_sprite) {
				if((scene_controller_ == null) || (scene_controller_.attention_character_id == id)) {// 会話しているキャラクターだけ
					// A running fade on the shared fade controller also holds back the automatic
					// pose change.
					if(fade_controller_.IsFade() == false) {
						return true;
					}
				}
			}

			return false;
		}

		private void OnEndMove()
		{
			is_moving_			= false;
		}

		private void Start()
		{
			game_object_			= gameObject;
			fade_controller_		= GameSystem.fade_controller;
			SetAutoPoseData(string.Empty, string.Empty, 0.0f);
		}

		private void Update()
		{
			UpdateAutoPoseChange();
		}

		private void UpdateAutoPoseChange()
		{
			// Runs only while the character is active, the cycle is resumed and the interval is
			// positive.
			if(IsActiveAutoPose() && resume_auto_pose_change_ && (auto_change_time_ > 0))
			{
				string	pose_pattern1	= string.Empty;
				string	pose_pattern2	= string.Empty;

				auto_time_counter_	-= Time.deltaTime;
				if(auto_time_counter_ <= 0.0f)
				{
					auto_time_counter_ = auto_change_time_;

					AdvCharacterSprite2.PoseData pose_data = sprite_.pose_data;
					// If the current pose is the from pattern, it switches to the to pattern;
					// otherwise it switches to the from pattern. With 01 and 02 and current pose
					// 01, the character shows 02 and the pair becomes 02, 01, so the next tick
					// goes back to 01.
					if(pose_data.pose_.pattern == auto_from_.pattern)
					{
						pose_pattern1	= auto_to_.pattern;
						pose_pattern2	= auto_from_.pattern;
					}
					else
					{
						pose_pattern1	= auto_from_.pattern;
						pose_pattern2	= auto_to_.pattern;
					}
				}

				if(!string.IsNullOrEmpty(pose_pattern1))
				{
					// The interval is saved first because SetPoseData pauses the cycle and zeroes
					// it. SetAutoPoseData with the swapped pair then resumes it with the same
					// interval.
					float	auto_change_time	= auto_change_time_;
					SetPoseData(pose_pattern1);
					SetAutoPoseData(pose_pattern1, pose_pattern2, auto_change_time);
				}
			}

		}

		private void OnDisable()
		{
			if(game_object_ != null) {
				// Teardown happens on disable rather than on destroy: all tweens on the object
				// stop, references are dropped and the loaded sprite is destroyed.
				iTween.Stop(game_object_);
			}

			sprite_parent_		= null;
			scene_controller_	= null;
			fade_controller_	= null;
			game_object_		= null;

			if(sprite_ != null) {
				sprite_.DestroyData();
				Destroy(sprite_.gameObject);
			}
		    sprite_				= null;
		}
	}
}
