/*
 * Runs one story scene from setup to exit. Initialize stops the BGM and wires up the story
 * manager. Setup then starts playback through the lua controller, after a two-step tutorial
 * handshake when StoryManager.is_tutorial_book is set. While the story plays, the effect and
 * picture layers follow the background scroll, taps can pick a character, and camera blur and
 * vortex can be tweened. Leaving goes through ReturnScene(bool), which stores whether the part was
 * completed, sends daily print clears, then chains server requests whose success handlers end in
 * GotoNextScene or a continue-reading popup. Most branches read static StoryManager flags such as
 * is_prologue, is_event_story and is_introduce_story.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using Academy.CharacterMakeing;
using API;
using Academy.UI;
using Academy.Story.BaseClass;
using Academy.GameData;
using Academy.SpecialEvent;

namespace Academy.Story
{
	/// <summary>
	/// Members used here but not declared here, such as scroll, main_camera_, lua_controller_,
	/// manager_ and api_code_, come from StorySceneControllerBase.
	/// </summary>
	public class StoryController : StorySceneControllerBase
	{
		/// <summary>
		/// Maximum horizontal gap between the scroll focus position and a character's local x for
		/// that character to count as selectable. With the default 0, no character qualifies,
		/// because Abs(...) &lt; 0 is never true.
		/// </summary>
		[SerializeField]
		private float select_character_range_ = 0;

		[SerializeField]
		private DialogObject dialog_ = null;

		[SerializeField]
		private StoryAutoButton auto_button_ = null;

		[SerializeField]
		private StoryLookAroundButton look_around_button_ = null;

		[SerializeField]
		private TextWindow text_window_ = null;

		[SerializeField]
		private StoryChoiceController choice_controller_ = null;

		[SerializeField]
		private StoryTextInput text_input_system_ = null;

		/// <summary>
		/// Its delegate is OnSelectCharacter only while a selection runs, and it is set back to
		/// null once a character is picked.
		/// </summary>
		[SerializeField]
		private ButtonTemplate backscroll_area_ = null;

		private StoryManager story_manager_ = null;
		public StoryManager story_manager { get { return this.story_manager_; } }

		public StoryChoiceController choice_controller { get { return this.choice_controller_; } }
		public StoryTextInput text_input_system { get { return this.text_input_system_; } }
		public StoryAutoButton auto_button { get { return this.auto_button_; } }
		public StoryLookAroundButton look_around_button { get { return this.look_around_button_; } }

		private CharacterMakeingState charamake_state_ = null;
		private Transform effect_root_transform_ = null;
		private Transform picture_root_transform_ = null;
		/// <summary>
		/// Queue of open-book posts. StoryOpenBookAPI sends the head entry and its success handler
		/// removes it, so entries go front to back. This class creates the list empty in Initialize
		/// and only reads and removes entries.
		/// </summary>
		private List<API.StoryOpenBookAPI.Post> release_story_list_;
		public List<API.StoryOpenBookAPI.Post> release_story_list { get { return this.release_story_list_; } }

		/// <summary>
		/// 0 means nothing has been picked yet. It is reset in SetupCoroutine and
		/// StartSelectCharacter and set in OnSelectCharacter.
		/// </summary>
		private int select_character_id_ = 0;
		public int select_character_id { get { return this.select_character_id_; } }

		private bool busy_character_select_ = false;
		public bool is_busy_character_select { get { return this.busy_character_select_; } }

		private bool busy_camera_effect_ = false;
		public bool is_busy_camera_effect { get { return this.busy_camera_effect_; } }

		/// <summary>
		/// Holds the character id while a CSLog request for that id is pending or being retried. 0
		/// means idle.
		/// </summary>
		private int cslog_character_id_ = 0;
		public bool is_busy_cslog_introduce { get { return (this.cslog_character_id_ != 0); } }

		public string charamake_current_state { get { return (this.charamake_state_ != null) ? this.charamake_state_.current_state : string.Empty; } }
		
		/// <summary>
		/// Set from the argument to ReturnScene(bool). Within this class only OnEndThread passes
		/// true, so only a finished script counts as a completed part.
		/// </summary>
		private bool complete_part_ = false;

		/// <summary>
		/// Set when the player confirms a return dialog. When the part is not complete, it makes
		/// OnReturnSceneCoroutine send StoryReadCloseAPI before leaving.
		/// </summary>
		private bool decide_back_button_ = false;

		// story read popup result.
		private bool next_read_popup_result_ = false;

		/// <summary>
		/// Fetched from main_camera_ in Initialize. blur_iterations reads it directly, so it must
		/// not be used before Initialize.
		/// </summary>
		private Blur camera_blur_ = null;

		public float blur_iterations { get { return this.camera_blur_.iterations; } }
		
		private Vortex camera_vertex_ = null;

		public float vertex_angle { get { return this.camera_vertex_.angle; } }

		/// <summary>
		/// The effect and picture roots are cached here for UpdateScroll. The manager's Initialize
		/// and the camera component lookups run only after base.Initialize.
		/// </summary>
		public override void Initialize()
		{
			CRI.AtomAudioPlayer.StopBGM();
			this.story_manager_ = this.GetDerivedManager<StoryManager>();
			this.effect_root_transform_ = this.story_manager_.effect_manager.effect_root;
			this.picture_root_transform_ = this.story_manager_.picture_manager.picture_root;
			this.choice_controller_.Initialize();
			this.text_input_system_.Initialize();
			this.release_story_list_ = new List<API.StoryOpenBookAPI.Post>();

			// follow up.
			base.Initialize();
			this.story_manager_.Initialize(this);
			this.camera_blur_ = this.main_camera_.GetComponent<Blur>();
			this.camera_vertex_ = this.main_camera_.GetComponent<Vortex>();
		}
		
		/// <summary>
		/// Disables the look-around and auto buttons and shows the loading animation at zero
		/// progress before base setup. Afterwards the return button is left disabled and fully
		/// transparent.
		/// </summary>
		public override IEnumerator SetupCoroutine()
		{
			this.look_around_button.enabled_button = false;
			this.auto_button.enabled_button = false;
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			this.loading_animation.Visible(this, true);
			this.loading_animation.visible_progress_icon = true;
			this.loading_animation.progress_value = 0f;
			this.scroll.gameObject.SetActive(false);
			// The return button is hidden for the prologue or when either story number is -1.
			if (StoryManager.is_prologue || StoryManager.chapter_number == -1 ||
				StoryManager.part_number == -1)
			{
				this.return_button.gameObject.SetActive(false);
			}
			this.select_character_id_ = 0;
			this.busy_character_select_ = false;
			yield return StartCoroutine(base.SetupCoroutine());
			this.return_button.enabled_button = false;
			this.return_button_object.alpha = 0f;
			// Tutorial books start playback only after TutorialFinishAPI and then
			// TutorialFinishedAPI succeed. Other stories start it directly.
			if (StoryManager.is_tutorial_book)
			{
				StartCoroutine(this.TutorialFinishAPI());
			}
			else
			{
				SetupAutoPlayAdv();
			}
		}

		/// <summary>
		/// Clears cached references before base.Final runs.
		/// </summary>
		public override void Final()
		{
			this.dialog_ = null;
			this.auto_button_ = null;
			this.look_around_button_ = null;
			this.choice_controller_ = null;
			this.text_input_system_ = null;
			this.story_manager_ = null;
			this.charamake_state_ = null;
			this.effect_root_transform_ = null;
			this.picture_root_transform_ = null;
			this.backscroll_area_ = null;
			base.Final();
		}
		
		/// <summary>
		/// Event and introduce stories leave at once without a dialog. Special stories get a yes/no
		/// dialog. All others save progress and show a yes-only notice.
		/// </summary>
		protected override void OnReturnSceneButton(int flag)
		{
			if (StoryManager.is_event_story || StoryManager.is_introduce_story)
			{
				ReturnScene(false);
				return;
			}

			if (StoryManager.is_special_story)
			{
				PopupAndYesNo();
				return;
			}
			
			PopupAndReturnScene();
		}

		/// <summary>
		/// Backs the fade off to black, then leaves as an incomplete part.
		/// </summary>
		public override void ReturnScene()
		{
			GameSystem.fade_controller.BackOff (FadeController.BackType.kBlack);
			ReturnScene(false);
		}

		private void PopupAndReturnScene()
		{
			// Setting the auto button to state 0 keeps the story from advancing behind the dialog.
			this.auto_button_.SetState(0);
			
			string text = string.Empty;
			if (StoryManager.is_tutorial_book)
			{
				var t = GameTextBank.GameTextList.GetTable("Story", "INTERRUPTION_TUTORIAL");
				text = t.text;
			}
			else
			{
				// Non-tutorial stories save interrupted progress here. The returned flag picks the
				// overwrite message or the new-save message.
				var is_overwite = this.story_manager_.SaveInterrupted();
				if (is_overwite)
				{
					var t = GameTextBank.GameTextList.GetTable("Story", "INTERRUPTION_STORY_OVER_WRITE");
					text = t.text;
				}
				else
				{
					text = GameTextBank.GameTextList.GetTable ("Story", "INTERRUPTION_STORY_NEW").text;
				}
			}
			// The dialog is yes-only, so OnDecideReturn is the only way out.
			this.dialog_.SetDelegateYesButton(OnDecideReturn);
			this.dialog_.Open(text, DialogObject.DialogType.kDialogTypeYesOnly);
		}

		/// <summary>
		/// Special stories are not saved here. Yes returns through OnDecideReturn and no resumes
		/// through OnNoPopup.
		/// </summary>
		private void PopupAndYesNo()
		{
			this.auto_button_.SetState(0);
			this.dialog_.SetDelegateYesButton(OnDecideReturn);
			this.dialog_.SetDelegateNoButton(OnNoPopup);
			string text = string.Empty;
			text = GameTextBank.GameTextList.GetTable ("Story", "INTERRUPTION_GURIMOIRE_STORY").text;
			this.dialog_.Open(text, DialogObject.DialogType.kDialogTypeYesAndNo);
		}

		private void OnDecideReturn()
		{
			decide_back_button_ = true;
			ReturnScene();
		}

		private void OnNoPopup()
		{
			// Puts the auto button in state 1 rather than restoring whatever state it had before
			// the dialog.
			this.auto_button_.SetState(1);
			this.dialog_.ResetCollider();
		}

		/// <summary>
		/// Reaching the end of the script is treated as completing the part.
		/// </summary>
		public override void OnEndThread()
		{
			ReturnScene(true);
		}

		public override void OnProcessWasTextDraw()
		{
			// While continue-skipping, and unless the text window's seal_story_rate is set, each
			// drawn text decrements continue_text_index by one.
			if(manager_.is_continue_skipping && !text_window_.seal_story_rate)
			{
				story_manager_.continue_text_index -= 1;
			}
		}

		/// <summary>
		/// Keeps the effect and picture layers aligned with the background on x. For example,
		/// background x -200 with characters_distance_rate_ 0.5 puts both roots at x -100. Their y
		/// and z are kept.
		/// </summary>
		protected override void UpdateScroll()
		{
			base.UpdateScroll();
			Vector3 effect_pos = this.effect_root_transform_.localPosition;
			Vector3 back_pos = this.back_transform_.localPosition;
			effect_pos.x = (back_pos.x * this.characters_distance_rate_);
			this.effect_root_transform_.localPosition = effect_pos;

			effect_pos = this.picture_root_transform_.localPosition;
			effect_pos.x = (this.back_transform_.localPosition.x * this.characters_distance_rate_);
			this.picture_root_transform_.localPosition = effect_pos;
		}

		////////////////////////
		// character select.
		////////////////////////

		public void StartSelectCharacter()
		{
			// Marks selection busy so UpdateCharacterSelect tints the characters every frame. It
			// also shows the scroll and routes taps to OnSelectCharacter.
			this.select_character_id_ = 0;
			this.busy_character_select_ = true;
			this.scroll.gameObject.SetActive(true);
			this.backscroll_area_.SetDelegate (OnSelectCharacter);
		}

		/// <summary>
		/// A tap selects a character only if the tapped character is also the one nearest the
		/// scroll focus and lies within select_character_range_. For example, scroll x 400 with
		/// rate 0.5 gives a focus of -200. A tapped, nearest character at x -180 with range 30 is
		/// picked, since 20 &lt; 30.
		/// </summary>
		private void OnSelectCharacter(int f)
		{
			Vector3 touch_pos = main_camera.ScreenToWorldPoint(Input.mousePosition);
			// The world-space tap point is scaled by the inverse of this object's x lossy scale
			// before the hit test. With a scale of 0.5, positions are doubled.
			float lossy_scale = 1f / base.transform.lossyScale.x;
			float touch_pos_x = (this.scroll.transform.localPosition.x * this.characters_distance_rate_) * -1f;
			AdvCharacter character = GetTouchCharacter(touch_pos*lossy_scale);
			AdvCharacter near_character = FindNearCharacter(touch_pos_x);
			if (character != null && near_character != null && character == near_character)
			{
				float distance = near_character.transform.localPosition.x;
				if (Mathf.Abs(distance - touch_pos_x) < this.select_character_range_)
				{
					this.select_character_id_ = character.id;
					this.busy_character_select_ = false;
					// UpdateCharacterSelect stops tinting once busy is cleared, so every character
					// is reset to white here.
					foreach (Transform child in this.characters_root_transform)
					{
						AdvCharacter adv_char = child.GetComponent <AdvCharacter>();
						if (adv_char != null)
						{
							adv_char.SetColor(Color.white);
						}
					}
					this.scroll.gameObject.SetActive(false);
					this.backscroll_area_.SetDelegate (null);
				}
			}
		}

		/// <summary>
		/// A request made while a tween is running is dropped with a warning. A time of 0 or less,
		/// or continue-skipping, applies the targets at once.
		/// </summary>
		public void StartCameraEffectBlurVertex(float time, float blur, float angle)
		{
			if (!this.busy_camera_effect_)
			{
				if (time > 0 && !this.story_manager_.is_continue_skipping)
				{
					this.busy_camera_effect_ = true;
					this.camera_blur_.enabled = true;
					this.camera_vertex_.enabled = true;
					StartCoroutine(this.BlurVertexCoroutine(time, blur, angle));
				}
				else
				{
					this.UpdateBlur(blur);
					this.OnCompleteBlur();
					this.UpdateVertex(angle);
					this.OnCompleteVertex();
				}
			}
			else
			{
				Debug.LogWarning("BlurVertexCoroutine is in process!");
			}
		}

		private void UpdateBlur(float value)
		{
			// The cast truncates, so a value of 2.9 sets 2 iterations.
			this.camera_blur_.iterations = (int)value;
		}

		private void UpdateVertex(float value)
		{
			this.camera_vertex_.angle = value;
		}

		private void OnCompleteBlur()
		{
			// Blur stays enabled only for nonzero iterations. This is also where
			// busy_camera_effect_ is cleared, for both the instant path and the tweened path.
			this.camera_blur_.enabled = this.camera_blur_.iterations != 0;
			this.busy_camera_effect_ = false;
		}

		private void OnCompleteVertex()
		{
			// Vortex is enabled only for a nonzero angle.
			this.camera_vertex_.enabled = this.camera_vertex_.angle != 0f;
		}

		/// <summary>
		/// Interpolates linearly from the current values to the targets. For example, blur 0 to 4
		/// and angle 0 to 90 over 2 seconds gives blur 2 and angle 45 at 1 second. The loop exits
		/// once time reaches wait_time, so the exact targets are applied afterwards.
		/// </summary>
		private IEnumerator BlurVertexCoroutine(float wait_time, float to_blur, float to_angle)
		{
			float from_blur = this.camera_blur_.iterations;
			float from_angle = this.camera_vertex_.angle;
			float amount_blur = to_blur - from_blur;
			float amount_angle = to_angle - from_angle;

			if (wait_time > 0f)
			{
				float time = 0f;
				while (time < wait_time)
				{
					float rate = time / wait_time;

					this.UpdateBlur(from_blur + (amount_blur * rate));
					this.UpdateVertex(from_angle + (amount_angle * rate));

					time += Time.deltaTime;
					yield return 0;
				}
			}
			
			this.UpdateBlur(to_blur);
			this.UpdateVertex(to_angle);
			
			this.OnCompleteBlur();
			this.OnCompleteVertex();
			yield return 0;
		}

		////////////////////////
		// auto button.
		////////////////////////

		private void SetupAutoPlayAdv()
		{
			// Playback runs when both chapter and part are 0 or more, or for event and introduce
			// stories. Otherwise, for example chapter 2 with part -1 in a normal story, the
			// loading animation is hidden and the screen fades in without playback.
			int chapter_id = StoryManager.chapter_number;
			int story_id = StoryManager.part_number;
			var local_adv = ((chapter_id > -1 
				&& story_id > -1)
				|| StoryManager.is_event_story || StoryManager.is_introduce_story);
			if (local_adv)
			{
				this.lua_controller.PlayAdv(chapter_id, story_id);
			}
			else
			{
				this.loading_animation.Visible(this, false);
				GameSystem.fade_controller.FadeIn(0, 0f, 0.3f);
			}
		}

		////////////////////////
		// return button.
		////////////////////////

		public void ReturnScene(bool complete_part)
		{
			// The flag drives both OnReturnSceneCoroutine and GotoNextScene. The arcana battle
			// container is replaced with a fresh instance before the coroutine starts.
			this.complete_part_ = complete_part;
			AppGameData.temporary.arcana_battle_container = new ArcanaBattleContainer();
			StartCoroutine (OnReturnSceneCoroutine());
		}

		private IEnumerator OnReturnSceneCoroutine()
		{
			// Waits for the BGM and ME to stop before any fade or request.
			yield return story_manager_.sound_manager.StopBGM();
			yield return story_manager_.sound_manager.StopME();
			var event_savedata = SpecialEventExternalData.Instance;

			// Outside the prologue, the print clear requests run between two FadeOn calls, with
			// the loading animation depth set to 0 and reset afterwards.
			if(!StoryManager.is_prologue)
			{
				GameSystem.fade_controller.FadeOn(0, 1f);
				this.loading_animation.SetDepth(0);
				// Start print.
				if (StoryManager.is_event_story)
				{
					// This is checked before SetReadEventStory further down, so it reflects the
					// read state from before this visit.
					if (event_savedata.IsReadEventStory(StoryManager.part_number))
					{
						yield return StartCoroutine(GameSystem.daily_print.PrintClearApi (39));
					}
				}
				else if (!StoryManager.is_introduce_story)
				{
					if (this.story_manager.api_episode_data.status == 2)
					{
						yield return StartCoroutine(GameSystem.daily_print.PrintClearApi (39));
					}
				}
				else if (StoryManager.is_introduce_story)
				{
					yield return StartCoroutine(GameSystem.daily_print.PrintClearApi (33));
				}
				// Each feature used during the story sends its own clear request: back log, auto
				// and look-around.
				if (text_window_.back_log.daily_print_open_)
				{
					yield return StartCoroutine(GameSystem.daily_print.PrintClearApi (40));
				}
				if (auto_button_.daily_print_use_)
				{
					yield return StartCoroutine(GameSystem.daily_print.PrintClearApi (41));
				}
				if (look_around_button_.daily_print_use_)
				{
					yield return StartCoroutine(GameSystem.daily_print.PrintClearApi (42));
				}
				GameSystem.fade_controller.FadeOn(100, 1f);
				this.loading_animation.ResetDepth();
			}

			// Completed parts report to the server. Incomplete parts either close the read, after
			// a confirmed back dialog, or leave directly.
			if (this.complete_part_)
			{
				if (StoryManager.is_event_story)
				{
					event_savedata.SetReadEventStory(StoryManager.part_number);
					event_savedata.Save();
					GotoNextScene();
				}
				else if (!StoryManager.is_prologue)
				{
					// not prologue.
					// when is nothing story open, read end call.
					if (this.release_story_list_.Count == 0)
					{
						StartCoroutine(this.StoryReadEndAPI());
					}
					else
					{
						StartCoroutine(this.StoryOpenBookAPI());
					}
				}
				else
				{
					// when guest user in prologue.
					if (lua_controller_.is_not_user)
					{
						GotoNextScene();
					}
					// when login user in prologue.
					else
					{
						// StoryInfoAPI is started without being awaited. The loop then polls until
						// chapters_info_ has entries, because the read end and open-book requests
						// look up the chapter there.
						StartCoroutine(this.StoryInfoAPI());
						while(GameSystem.user.story_data.chapters_info_.Count == 0)
						{
							yield return 0;
						}
						if (this.release_story_list_.Count == 0)
						{
							StartCoroutine(this.StoryReadEndAPI());
						}
						else
						{
							StartCoroutine(this.StoryOpenBookAPI());
						}
					}
				}
			}
			else if (this.decide_back_button_)
			{
				Debug.Log("decide_back_button_ GotoNextScene");
				StartCoroutine(this.StoryReadCloseAPI());
			}
			else
			{
				GotoNextScene();
			}
		}

		/// <summary>
		/// Works in two phases: first it saves or clears temporary story data and auto speed, then
		/// it picks a scene id. An auto speed of -1 means none is carried over.
		/// </summary>
		public override void GotoNextScene()
		{
			// When gurimoire`s story, remove GurimoireExternalData.
			if (GurimoireExternalData.Instance.IsExistTemporaryData() && lua_controller_.battle_status != 1)
			{
				GurimoireExternalData.Instance.ClearData();
				AppGameData.temporary.story_auto_speed_ = -1;
			}

			// save story status in not complete part.
			if (StoryManager.is_prologue && lua_controller_.is_not_user)
			{
				StoryManager.tutorial_mode_read_index = text_window_.current_text_index;
				story_manager_.SaveInterrupted();
				AppGameData.temporary.story_auto_speed_ = this.auto_button_.sprite_state_index;
			}
			// clear story status in final prologue page.
			else if (StoryManager.is_prologue && !lua_controller_.is_not_user)
			{
				StoryExternalData.Instance.ClearData();
				AppGameData.temporary.story_auto_speed_ = -1;
			}
			else if (!StoryManager.is_special_story && !StoryManager.is_event_story
				&& !StoryManager.is_introduce_story && this.complete_part_)
			{
				StoryExternalData.Instance.ClearData();
				AppGameData.temporary.story_auto_speed_ = -1;
			}
			
			// The first match wins: battle_status 1, then event, then prologue, then the interrupt
			// or complete return targets when above -1. For example, a completed normal part with
			// return_complete -1 falls through to 13.
			int scene_id = 0;
			if(lua_controller_.battle_status == 1)
			{
				scene_id = 12;
			}
			else if(StoryManager.is_event_story)
			{
				scene_id = 19;
			}
			else if(StoryManager.is_prologue)
			{
				if (lua_controller_.is_not_user)
				{
					scene_id = 15;
				}
				else
				{
					scene_id = 4;
				}
			}
			else if(!this.complete_part_ && StoryManager.return_interrupt > -1)
			{
				scene_id = StoryManager.return_interrupt;
			}
			else if(this.complete_part_ && StoryManager.return_complete > -1)
			{
				scene_id = StoryManager.return_complete;
			}
			else
			{
				scene_id = 13;
			}

			// The scene change gets true only when the fade alpha is exactly 0.
			bool is_alpha = GameSystem.fade_controller.FadeAlpha() == 0f;
			GameSystem.scene_manager.NextScene (scene_id, is_alpha, true);
		}

		/// <summary>
		/// Looks up the chapter by its displayed number. Prologue and introduce stories leave at
		/// once.
		/// </summary>
		private void CheckNextStory()
		{
			List<API.Chapter> chapter_list = GameSystem.user.story_data.chapters_info_;
			Chapter chapter = chapter_list.Find (p => p.chapterDisp == StoryManager.chapter_number);

			if (StoryManager.is_prologue)
			{
				GotoNextScene();
				return;
			}
			if (StoryManager.is_introduce_story)
			{
				GotoNextScene();
				return;
			}

			// Complete read.
			if (StoryManager.part_number == chapter.storys.Count)
			{
				Debug.LogFormat("Complete Read Chapter{0} {1}Parts.", StoryManager.chapter_number, chapter.storys.Count);
				GotoNextScene();
				return;
			}
			else if (chapter.storys [StoryManager.part_number].status == 0)
			{
				// Unacquired next story.
				Debug.Log("Next story is not open.");
				GotoNextScene();
				return;
			}
			
			// Holds the current fade alpha and raises the loading depth while the popup shows. The
			// cancel path and the read-start success path undo both.
			GameSystem.fade_controller.FadeOn(0, GameSystem.fade_controller.FadeAlpha());
			this.loading_animation.SetDepth(0);
			string text = GameTextBank.GameTextList.GetTable ("Story", "CONTINUE_READ").text;
			GameSystem.popup_manager.SetPopup(0,
				new Vector2(500.0f, 300.0f),
				true, true,
				text,
				this.OnCheckNextStoryOk,
				this.OnCheckNextStoryCancel,
				null,
				false,
				501,
				this.OnCheckNextStoryClose
			);
		}

		private void OnCheckNextStoryOk(int f)
		{
			this.next_read_popup_result_ = true;
		}

		private void OnCheckNextStoryCancel(int f)
		{
			this.next_read_popup_result_ = false;
		}

		/// <summary>
		/// On OK, the loading icon is shown while the read-start request runs.
		/// </summary>
		private void OnCheckNextStoryClose(int f)
		{
			if (this.next_read_popup_result_)
			{
				GameSystem.scene_manager.ActiveLoadingIcon(true);
				StartCoroutine(this.StoryReadStartAPI());
			}
			else
			{
				GameSystem.fade_controller.FadeOn(100, GameSystem.fade_controller.FadeAlpha());
				this.loading_animation.ResetDepth();
				GotoNextScene();
			}
		}

		/// <summary>
		/// Sets the same flag as OnCheckNextStoryOk.
		/// </summary>
		private void OnSucsessReadStart(int f)
		{
			this.next_read_popup_result_ = true;
		}

		public IEnumerator StoryInfoAPI()
		{
			// Skips the request when chapters are already loaded.
			if (GameSystem.user.story_data.chapters_info_.Count > 0)
			{
				yield break;
			}

			StoryInfoAPI api = new StoryInfoAPI(this);
			yield return StartCoroutine(api.RequestToPost());
			
			// The code stays -1 when the response has neither data nor error_data. Every request
			// coroutine below follows this pattern before calling CheckAPIRequested.
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			
			// The success handler does nothing. The retry handler restarts the request, which the
			// polling loop in OnReturnSceneCoroutine waits on.
			CheckAPIRequested(code, this.SecsessStoryInfoAPI, RetryStoryInfoAPI);
		}
		
		private void SecsessStoryInfoAPI()
		{
			// do nothing.
		}

		private void RetryStoryInfoAPI(int f)
		{
			StartCoroutine(this.StoryInfoAPI());
		}

		private IEnumerator TutorialFinishAPI()
		{
			TutorialFinishAPI api = new TutorialFinishAPI(this);
			API.TutorialFinishAPI.PostParam data = new API.TutorialFinishAPI.PostParam();
			// The current episode's id is sent as the tutorial id.
			data.tutorialId = this.story_manager_.api_episode_data.id;
			api.SetPostParam(data);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			CheckAPIRequested(code, this.SecsessTutorialFinishAPI, RetryTutorialFinishAPI);
		}

		private void SecsessTutorialFinishAPI()
		{
			StartCoroutine(this.TutorialFinishedAPI());
		}
		
		private void RetryTutorialFinishAPI(int f)
		{
			StartCoroutine(this.TutorialFinishAPI());
		}

		private IEnumerator TutorialFinishedAPI()
		{
			TutorialFinishedAPI api = new TutorialFinishedAPI(this);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			// Playback starts only after this second tutorial request succeeds.
			CheckAPIRequested(code, this.SetupAutoPlayAdv, RetryTutorialFinishedAPI);
		}

		private void RetryTutorialFinishedAPI(int f)
		{
			StartCoroutine(this.TutorialFinishedAPI());
		}

		private IEnumerator StoryReadStartAPI()
		{
			// Tutorial books skip the request and go straight to the success handler.
			if (!StoryManager.is_tutorial_book)
			{
				StoryReadStartAPI api = new StoryReadStartAPI(this);
				List<API.Chapter> chapter_list = GameSystem.user.story_data.chapters_info_;
				Chapter chapter = chapter_list.Find (p => p.chapterDisp == StoryManager.chapter_number);
				// Here the episode is matched by id equal to part_number, not by index as in
				// CheckNextStory.
				Episode episode = chapter.storys.Find (p => p.id == StoryManager.part_number);
				API.StoryReadStartAPI.Post data = new API.StoryReadStartAPI.Post();
				data.chapter = chapter.id;
				data.story = episode.id;
				data.useType = 0;
				api.SetPostParam(data);
				yield return StartCoroutine(api.RequestToPost());
				
				int code = -1;
				if (api.data != null)
				{
					code = api.data.code;
				}
				else if (api.error_data != null)
				{
					code = api.error_data.code;
				}
				CheckAPIRequested(code, this.SecsessStoryReadStartAPI, RetryStoryReadStartAPI);
			}
			else
			{
				this.SecsessStoryReadStartAPI();
			}
		}

		private void SecsessStoryReadStartAPI()
		{
			GameSystem.scene_manager.ActiveLoadingIcon(false);
			GameSystem.fade_controller.FadeOn(100, GameSystem.fade_controller.FadeAlpha());
			this.loading_animation.ResetDepth();
			AppGameData.temporary.story_auto_speed_ = this.auto_button_.sprite_state_index;
			// Keeps the auto speed, advances to the next part of the same chapter and reloads the
			// current scene. For example, chapter 3 part 2 becomes part 3.
			StoryManager.SetStoryNumber(StoryManager.chapter_number, StoryManager.part_number + 1);
			GameSystem.scene_manager.NextScene(GameSystem.scene_manager.current_scene_id, true, true);
		}

		private void RetryStoryReadStartAPI(int f)
		{
			// These four codes in api_code_ give up on continuing and leave the scene. Any other
			// code resends the request.
			int code = this.api_code_;
			if (code == 20129 ||
				code == 20130 ||
				code == 20131 ||
				code == 20132)
			{
				GameSystem.fade_controller.FadeOn(100, GameSystem.fade_controller.FadeAlpha());
				this.loading_animation.ResetDepth();
				GotoNextScene();
			}
			else
			{
				StartCoroutine (StoryReadStartAPI());
			}
		}

		private IEnumerator StoryReadEndAPI()
		{
			StoryReadEndAPI api = new StoryReadEndAPI(this);
			StoryReadEndAPI.PostData data = new StoryReadEndAPI.PostData();
			List<API.Chapter> chapter_list = GameSystem.user.story_data.chapters_info_;
			Chapter chapter = chapter_list.Find (p => p.chapterDisp == StoryManager.chapter_number);
			Episode episode = chapter.storys.Find (p => p.id == StoryManager.part_number);
			data.chapter = chapter.id;
			data.story = episode.id;
			api.SetPostParam(data);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			// The success handler is GotoNextScene for tutorial books, and for episodes that grant
			// amethyst or a positive quantity of an item. Otherwise it is CheckNextStory. For
			// example, amethyst 0 with itemId 5 and quantity 0 goes to CheckNextStory.
			if (StoryManager.is_tutorial_book)
			{
				CheckAPIRequested(code, this.GotoNextScene, RetryStoryReadEndAPI);
			}
			else if (episode.amethyst > 0 ||
				(episode.itemId > 0 &&
				episode.itemQuantity > 0))
			{
				CheckAPIRequested(code, this.GotoNextScene, RetryStoryReadEndAPI);
			}
			else
			{
				CheckAPIRequested(code, this.CheckNextStory, RetryStoryReadEndAPI);
			}
		}

		private void RetryStoryReadEndAPI(int f)
		{
			StartCoroutine(this.StoryReadEndAPI());
		}

		private IEnumerator StoryOpenBookAPI()
		{
			StoryOpenBookAPI api = new StoryOpenBookAPI(this);
			// Expects at least one entry. Both callers check Count before starting this.
			api.SetPostParam(this.release_story_list_[0]);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			CheckAPIRequested(code, this.SecsessStoryOpenBookAPI, this.RetryStoryOpenBookAPI);
		}

		private void SecsessStoryOpenBookAPI()
		{
			// Drops the head only after it succeeds, then either sends the next entry or finishes
			// with the read end.
			this.release_story_list_.RemoveAt(0);
			if (this.release_story_list_.Count == 0)
			{
				StartCoroutine(this.StoryReadEndAPI());
			}
			else
			{
				StartCoroutine(this.StoryOpenBookAPI());
			}
		}

		private void RetryStoryOpenBookAPI(int f)
		{
			int code = api_code_;
			// Code 10000 in api_code_ is handled as success and moves on. Other codes resend the
			// same head entry.
			if (code != 10000)
			{
				StartCoroutine(this.StoryOpenBookAPI());
			}
			else
			{
				SecsessStoryOpenBookAPI();
			}
		}

		private IEnumerator StoryReadCloseAPI()
		{
			StoryReadCloseAPI api = new StoryReadCloseAPI(this);
			StoryReadCloseAPI.Post data = new StoryReadCloseAPI.Post();
			List<API.Chapter> chapter_list = GameSystem.user.story_data.chapters_info_;
			Chapter chapter = chapter_list.Find (p => p.chapterDisp == StoryManager.chapter_number);
			Episode episode = chapter.storys.Find (p => p.id == StoryManager.part_number);
			data.chapter = chapter.id;
			data.story = episode.id;
			api.SetPostParam(data);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			
			// Success leaves the scene. Retry resends the close with the same lookup.
			CheckAPIRequested(code, this.SecsessStoryReadCloseAPI, RetryStoryReadCloseAPI);
		}

		private void SecsessStoryReadCloseAPI()
		{
			GotoNextScene();
		}

		private void RetryStoryReadCloseAPI(int f)
		{
			StartCoroutine(this.StoryReadCloseAPI());
		}

		/// <summary>
		/// Posts the chapter id, story id, question number and typed answer. The callback receives
		/// the response code and, on success, the response as an int, or -999 on failure.
		/// </summary>
		public IEnumerator StoryAnswerAPI(int question, string input_answer, System.Action<int, int> callback)
		{
			StoryAnswerAPI api = new StoryAnswerAPI(this);
			StoryAnswerAPI.PostData data = new StoryAnswerAPI.PostData();
			List<API.Chapter> chapter_list = GameSystem.user.story_data.chapters_info_;
			Chapter chapter = chapter_list.Find (p => p.chapterDisp == StoryManager.chapter_number);
			data.chapter = (uint)chapter.id;
			data.story = (uint)chapter.storys.Find (p => p.id == StoryManager.part_number).id;
			data.question = (uint)question;
			data.answer = input_answer;
			api.SetPostParam(data);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			
			bool is_busy = true;
			bool is_api_success = false;
			CheckAPIRequested(code, () =>
			{
				is_api_success = true;
				is_busy = false;
			}, (int f) =>
			{
				is_api_success = false;
				is_busy = false;
			});
			
			// This loop ends only once one of the two handlers has run, so the callback always
			// follows the server verdict.
			while (is_busy)
			{
				yield return 0;
			}
			
			callback(code, is_api_success ? (int)api.data.response : -999);
		}

		public IEnumerator CSLogIntrocudeAPI(int character_id)
		{
			// The id is stored after the early exit and cleared only on success.
			// is_busy_cslog_introduce reads this field.
			if(!StoryManager.is_introduce_story || character_id == 0)
			{
				yield break;
			}
			this.cslog_character_id_ = character_id;

			CSLogAPI api = new CSLogAPI(this);
			API.CSLogPostData data = new API.CSLogPostData();
			// Log type 53 is posted with the character id as its parameter.
			data.csLogType = 53;
			data.param = character_id;
			api.SetPostParam(data);
			yield return StartCoroutine(api.RequestToPost());
			
			int code = -1;
			if (api.data != null)
			{
				code = api.data.code;
			}
			else if (api.error_data != null)
			{
				code = api.error_data.code;
			}
			CheckAPIRequested(code, this.SecsessCSLogIntrocudeAPI, RetryCSLogIntrocudeAPI);
		}

		private void SecsessCSLogIntrocudeAPI()
		{
			this.cslog_character_id_ = 0;
		}

		private void RetryCSLogIntrocudeAPI(int f)
		{
			// Retrying calls back into the request with the stored id, which passes the early-exit
			// check again and stores it again.
			StartCoroutine(this.CSLogIntrocudeAPI(this.cslog_character_id_));
		}

		protected override void Update()
		{
			// Base update runs before the selection tint so each frame shows the latest scroll
			// position.
			base.Update();
			this.UpdateCharacterSelect();
		}

		/// <summary>
		/// Uses the same nearest-character and range test as OnSelectCharacter, minus the tap hit
		/// test. The one white character is therefore the one a tap would select, and all others
		/// turn gray. For example, with a focus of -200 and range 30, a nearest character at -240
		/// stays gray.
		/// </summary>
		private void UpdateCharacterSelect()
		{
			if (!this.busy_character_select_)
			{
				return;
			}
			float touch_pos_x = (this.scroll.transform.localPosition.x * this.characters_distance_rate_) * -1f;
			AdvCharacter near_character = this.FindNearCharacter(touch_pos_x);
			foreach (Transform child in this.characters_root_transform)
			{
				AdvCharacter character = child.GetComponent <AdvCharacter>();
				if (character != null)
				{
					float distance = character.transform.localPosition.x;
					if (character == near_character && Mathf.Abs(distance - touch_pos_x) < this.select_character_range_)
					{
						character.SetColor(Color.white);
					}
					else
					{
						character.SetColor(Color.gray);
					}
				}
			}
		}
	}
}
