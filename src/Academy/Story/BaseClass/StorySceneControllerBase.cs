namespace Academy.Story.BaseClass {
	using System;
	using System.Collections;
	using UnityEngine;
	using Academy.UI;

	/// <summary>
	/// The base of story scenes: owns the Lua controller and the manager, the scroll of the
	/// background and characters, the characters themselves and the return button.
	/// The scroll object moves at -scroll_rate_ times the scene's x, the background follows it and
	/// the characters follow the background at characters_distance_rate_.
	/// </summary>
	public abstract class StorySceneControllerBase : Academy.Common.SceneControllerBase {
		protected const float scroll_rate_ = 0.75f;

		[SerializeField]
		protected StoryManagerBase manager_;
		[SerializeField]
		protected AdvLuaController lua_controller_;
		[SerializeField]
		protected AdvBackground background_;
		[SerializeField]
		protected Transform scroll_;
		[SerializeField]
		protected Transform back_transform_;
		[SerializeField]
		protected Transform characters_root_transform_;
		[SerializeField]
		protected float characters_distance_rate_ = 1.0f;
		[SerializeField]
		protected StoryButtonTemplate return_button_;
		[SerializeField]
		protected StoryObjectBase return_button_object_;

		protected int api_code_ = 0;

		private int attention_character_id_ = -1;
		private float scroll_from_x_ = 0f;
		private float scroll_target_x_ = 0f;
		private float scroll_time_ = 0f;
		private float scroll_elapsed_ = 0f;
		private int scroll_curve_level_ = 0;
		private bool scroll_center_ = true;
		private bool scrolling_ = false;

		public StoryManagerBase manager { get { return manager_; } }
		public AdvLuaController lua_controller { get { return lua_controller_; } }
		public AdvBackground background { get { return background_; } }
		public Transform scroll { get { return scroll_; } }
		public Transform characters_root_transform { get { return characters_root_transform_; } }
		public StoryButtonTemplate return_button { get { return return_button_; } }
		public StoryObjectBase return_button_object { get { return return_button_object_; } }
		public Academy.Common.LoadingAnimation loading_animation { get { return manager_.loading_animation; } }

		/// <summary>
		/// The character being spoken to, whose pose may change by itself; -1 for none.
		/// </summary>
		public int attention_character_id {
			get { return attention_character_id_; }
			set { attention_character_id_ = value; }
		}

		public float scroll_target_x { get { return scroll_target_x_; } }
		public bool scroll_center { get { return scroll_center_; } }
		public bool scrolling { get { return scrolling_; } }

		public T GetDerived<T>() where T : StorySceneControllerBase {
			return this as T;
		}

		public T GetDerivedManager<T>() where T : StoryManagerBase {
			return manager_ as T;
		}

		public override void Initialize() {
			base.Initialize();
			attention_character_id_ = -1;
			scrolling_ = false;
			lua_controller_.Initialize( this );
			return_button_.SetDelegate( OnReturnSceneButton );
		}

		public virtual IEnumerator SetupCoroutine() {
			yield return StartCoroutine( manager_.SetupCoroutine() );
			yield return StartCoroutine( lua_controller_.SetupCoroutine() );
		}

		public override void Final() {
			if( lua_controller_ != null ) {
				lua_controller_.Final();
			}
			if( manager_ != null ) {
				manager_.Final();
			}
			if( return_button_ != null ) {
				return_button_.DelegateClear();
			}
			lua_controller_ = null;
			manager_ = null;
			base.Final();
		}

		protected abstract void OnReturnSceneButton( int flag );
		public abstract void ReturnScene();
		public abstract void GotoNextScene();
		/// <summary>
		/// The script thread has ended.
		/// </summary>
		public abstract void OnEndThread();
		/// <summary>
		/// The text window has drawn a page.
		/// </summary>
		public abstract void OnProcessWasTextDraw();

		/// <summary>
		/// Scrolls so that scene x position_x comes to the centre (or, without center, to the left
		/// edge) over time seconds. curve_level eases: below 0 slows toward the end, above 0 speeds
		/// up, 0 is even.
		/// </summary>
		public void ScrollTo( float position_x, float time, bool center, int curve_level ) {
			scroll_center_ = center;
			float x = center ? position_x : position_x + GameSystem.GetGameWidth() / 2f;
			scroll_from_x_ = scroll_.localPosition.x;
			scroll_target_x_ = position_x;
			scroll_curve_level_ = curve_level;
			scroll_time_ = time;
			scroll_elapsed_ = 0f;

			float to = -x * scroll_rate_;
			if( time <= 0f || manager_.is_continue_skipping ) {
				SetScrollX( to );
				scrolling_ = false;
				return;
			}
			scroll_to_x_ = to;
			scrolling_ = true;
		}

		private float scroll_to_x_ = 0f;

		/// <summary>
		/// The character with that id, or null.
		/// </summary>
		public AdvCharacter FindCharacter( int id ) {
			foreach( Transform child in characters_root_transform_ ) {
				AdvCharacter character = child.GetComponent<AdvCharacter>();
				if( character != null && character.id == id ) {
					return character;
				}
			}
			return null;
		}

		/// <summary>
		/// The character standing nearest to scene x position_x, or null when there is none.
		/// </summary>
		public AdvCharacter FindNearCharacter( float position_x ) {
			AdvCharacter near = null;
			float distance = float.MaxValue;
			foreach( Transform child in characters_root_transform_ ) {
				AdvCharacter character = child.GetComponent<AdvCharacter>();
				if( character == null ) {
					continue;
				}
				float d = Mathf.Abs( character.transform.localPosition.x - position_x );
				if( d < distance ) {
					distance = d;
					near = character;
				}
			}
			return near;
		}

		/// <summary>
		/// The visible character whose collider holds the world point, or null.
		/// </summary>
		public AdvCharacter GetTouchCharacter( Vector3 world_position ) {
			foreach( Transform child in characters_root_transform_ ) {
				AdvCharacter character = child.GetComponent<AdvCharacter>();
				if( character == null || !character.exist_sprite || character.collider == null ) {
					continue;
				}
				Bounds bounds = character.collider.bounds;
				world_position.z = bounds.center.z;
				if( bounds.Contains( world_position ) ) {
					return character;
				}
			}
			return null;
		}

		/// <summary>
		/// Advances a running scroll and makes the background and characters follow it.
		/// </summary>
		protected virtual void UpdateScroll() {
			if( scrolling_ ) {
				scroll_elapsed_ += Time.deltaTime;
				float t = Mathf.Clamp01( scroll_elapsed_ / scroll_time_ );
				SetScrollX( Mathf.Lerp( scroll_from_x_, scroll_to_x_, Ease( t, scroll_curve_level_ ) ) );
				if( t >= 1f ) {
					scrolling_ = false;
				}
			}

			Vector3 back_pos = back_transform_.localPosition;
			back_pos.x = scroll_.localPosition.x;
			back_transform_.localPosition = back_pos;

			Vector3 chara_pos = characters_root_transform_.localPosition;
			chara_pos.x = back_pos.x * characters_distance_rate_;
			characters_root_transform_.localPosition = chara_pos;
		}

		protected virtual void Update() {
			UpdateScroll();
		}

		/// <summary>
		/// Runs on_success for code 0; otherwise shows the error, whose close runs on_retry.
		/// </summary>
		protected void CheckAPIRequested( int code, Action on_success, ButtonTemplate.DelegateFlag on_retry ) {
			api_code_ = code;
			if( code == 0 ) {
				on_success();
				return;
			}
			API.ErrorCodeList.ErrorCodePopup( code, 550, null, on_retry );
		}

		private void SetScrollX( float x ) {
			Vector3 pos = scroll_.localPosition;
			pos.x = x;
			scroll_.localPosition = pos;
		}

		private static float Ease( float t, int curve_level ) {
			if( curve_level < 0 ) {
				return 1f - Mathf.Pow( 1f - t, -curve_level );
			}
			if( curve_level > 0 ) {
				return Mathf.Pow( t, curve_level );
			}
			return t;
		}
	}
}
