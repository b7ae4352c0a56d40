/*
 * Drives the visuals and sound of the tarot shuffle-and-choice sequence for either an
 * ArcanaBattleController or a GrimoireMemberSelectController, which arrive as a plain object and
 * are told apart by type checks. LoadArcanaTexture first fills arcana_texture_list_ with one
 * texture per tarot member. CreateShuffleEffect then spawns the shuffle effect. CreateChoiceEffect
 * spawns the choice effect, moves the select buttons onto its animated cards and shows the loaded
 * textures in turn, while ReversTarotCard puts each button back on the table. The state machine in
 * TarotBattleProductionState polls the animator query methods every frame, and EffectAllEnd
 * finally runs the action stored by CreateShuffleEffect, which frees the textures and the shuffle
 * effect.
 */
using System.Collections;
using System.Collections.Generic;
using Academy.UI;
using Academy.Common;


namespace Academy.ArcanaBattle
{
	/// <summary>
	/// The serialized skip_button_ and state_ must be assigned in the inspector, because the public
	/// methods call them directly.
	/// </summary>
	public class TarotBattleProduction : UnityEngine.MonoBehaviour
	{
	#region public_method
		/**
		 *	@brief	ステート開始
		 */
		public void StartTarotBattleProductionState(object in_controller)
		{
			// Hands the controller to the serialized state machine, which restarts the sequence
			// from its initialization state.
			state_.TarotBattleProductionStart(in_controller);
		}

		/**
		 *	@brief	アルカナ画像読み込み
		 */
		public IEnumerator LoadArcanaTexture()
		{
			// Loads one texture per tarot member in member order, so index i of
			// arcana_texture_list_ matches member i; UpdateArcanaTexture later cycles through them
			// in that order.
			List<API.BattleArcana> l_battle_arcanas = AppGameData.temporary.arcana_battle_container.battle_environment.tarot_members;
			int l_count = AppGameData.temporary.arcana_battle_container.battle_environment.tarot_members.Count;
			// The list is null after DeleteArcanaTexture, so it is recreated here; items are read
			// back by index i, which requires the list to be empty when the loop starts.
			if(arcana_texture_list_ == null)
			{
				arcana_texture_list_ = new List<UnityEngine.Texture2D>();
			}

			for(int i = 0; i < l_count; i++)
			{
				// The member's arcana id is mapped through GetSuit to an index into arcana_data,
				// and that entry's id picks the image; a positive dispArcanaId replaces the id and
				// asks for the locked variant of the sprite name.
				int l_suit = GameSystem.arcana_manager.GetSuit((int)l_battle_arcanas[i].arcanaId);
				Academy.Arcana.BattleArcanaData l_arcana_data = GameSystem.arcana_manager.arcana_data[l_suit];
				int l_id = l_arcana_data.id;
				bool is_lock = false;
				if(l_arcana_data.dispArcanaId > 0)
				{
					is_lock = true;
					l_id = l_arcana_data.dispArcanaId;
				}

				string l_tex_name = GameSystem.arcana_manager.GetArcanaUpSpriteName(l_id, is_lock);

				// Waits until the binder has loaded the file before its bytes are read from
				// load_files under the same name.
				yield return StartCoroutine(GameSystem.binder.LoadFile(this, l_tex_name));
				// The 0x0 texture is only a holder: LoadImage resizes it to the decoded image, and
				// Apply uploads the pixels.
				arcana_texture_list_.Add(new UnityEngine.Texture2D(0, 0, UnityEngine.TextureFormat.ARGB32, false));
				arcana_texture_list_[i].LoadImage(GameSystem.binder.load_files[l_tex_name]);
				arcana_texture_list_[i].Apply();
				// The raw bytes are dropped from the binder once decoded, so each name is loaded
				// and freed within one iteration.
				GameSystem.binder.RemoveFile(l_tex_name);
			}
		}

		/**
		 *	@brief	スキップボタン登録
		 */
		public void RegisterSkipButton(ButtonTemplate.DelegateFlag in_push)
		{
			skip_button_.SetDelegate(in_push);
		}

		/**
		 *	@brief	スキップボタンを描画状態に設定
		 */
		public void ActiveSkipButton(bool in_active)
		{
			skip_button_.gameObject.SetActive(in_active);
			skip_button_.ResetLayer();		// 判定を有効にするため
		}

		/**
		 *	@brief	エフェクトの終了
		 */
		public void ChoiceEffectDespon()
		{
			// Runs the despawn action stored by CreateShuffleEffect; clearing the field afterwards
			// makes repeat calls do nothing.
			if(choice_effect_despon_ != null)
			{	
				choice_effect_despon_();
				choice_effect_despon_ = null;
			}
		}

		/**
		 *	@brief	全エフェクトの終了
		 */
		public void EffectAllEnd()
		{
			// Runs the end action built by CreateShuffleEffect: it frees the textures, despawns
			// the shuffle effect and then calls the caller's callback.
			if(effect_end_callback_ != null) effect_end_callback_();
		}

		/**
		 *	@brief	シャッフル演出生成
		 */
		public bool CreateShuffleEffect(object in_controller, UnityEngine.Transform in_parent, List<ArcanaBattleSelectButton> in_button_list, System.Action in_effect_end_callback)
		{
			// 差分発見用のコールバック
			effect_end_callback_ = ()=>{
				// The textures are deleted first, and the caller's callback runs last, after the
				// shuffle effect's resources are released.
				DeleteArcanaTexture();
				PoolDespown(in_controller, shuffle_effect_);
				shuffle_effect_ = null;
				in_effect_end_callback();
			};

			choice_effect_despon_ = ()=>{
				// The action clears itself only when there was an effect to despawn; with no
				// choice effect yet, it stays set for a later call.
				if(choice_effect_ != null)
				{
					PoolDespown(in_controller, choice_effect_);
					choice_effect_ = null;
					choice_effect_despon_ = null;
				}
			};

			// 安全のために初期化
			if(shuffle_effect_ != null)
			{
				PoolDespown(in_controller, shuffle_effect_);
				shuffle_effect_ = null;
			}
			if(choice_effect_ != null)
			{
				PoolDespown(in_controller, choice_effect_);
				choice_effect_ = null;
			}
			// Restarting at 0 makes the choice effect begin with the first loaded texture.
			state_counter_ = 0;

			// プレファブからエフェクト生成
			shuffle_effect_ = effect_manager_Create(in_controller, TAROT_SHUFFLE_EFFECT_PREFAB_NAME);

			// A failed spawn returns false, and the caller then sets its error flag and jumps to
			// the end state.
			if(shuffle_effect_ != null)
			{
				shuffle_effect_.parent = in_parent;

				shuffle_effect_.gameObject.AddComponent<EffectDepthSet>();
				// The animator sits on the child named body; the shuffle Play calls and state
				// checks all go through it.
				shuffle_animator_ = shuffle_effect_.FindChild("body").GetComponent<UnityEngine.Animator>();

				PlayTarotShuffleSe();

				// Buttons 0 to 3 get the four fixed slot positions, so the list passed in must
				// hold at least four buttons.
				in_button_list[0].transform.localPosition = button_position_list_[0];
				in_button_list[1].transform.localPosition = button_position_list_[1];
				in_button_list[2].transform.localPosition = button_position_list_[2];
				in_button_list[3].transform.localPosition = button_position_list_[3];
			}
			else
			{
				return false;
			}

			return true;
		}

		/*
		 *	@biref	るくが生成を使い分ける
		 */
		private void PoolDespown(object controller, UnityEngine.Transform p)
		{
			// Dispatches on controller type: anything that is not an ArcanaBattleController is
			// cast to GrimoireMemberSelectController, so the controller must be one of the two.
			if(controller is ArcanaBattleController)
			{
				((ArcanaBattleController)controller).PoolDespown(p);
				return;
			}
			((GrimoireMemberSelectController)controller).PoolDespown(p);

		}

		/// <summary>
		/// Creates an effect by prefab name through the matching controller's effect_manager, under
		/// the same two-type rule as PoolDespown; a null result means the spawn failed.
		/// </summary>
		private UnityEngine.Transform effect_manager_Create(object controller, string name)
		{
			UnityEngine.Transform ret = null;
			if(controller is ArcanaBattleController)
			{
				ret = ((ArcanaBattleController)controller).effect_manager.Create(name);
				return ret;
			}
			ret = ((GrimoireMemberSelectController)controller).effect_manager.Create(name);

			return ret;
		}

		/**
		 *	@brief	シャッフルカード選択演出生成
		 */
		public void CreateChoiceEffect(object in_controller, UnityEngine.Transform in_parent, List<ArcanaBattleSelectButton> in_button_list, System.Action<int> in_moving_complete, System.Action in_create_error)
		{
			// プレファブからエフェクト生成
			choice_effect_ = effect_manager_Create(in_controller, TAROT_CHOICE_EFFECT_PREFAB_NAME);

			// On spawn failure only the error callback runs and nothing else is set up; the state
			// machine's ChoiceCreateError then moves on to the end state.
			if(choice_effect_ == null)
			{
				in_create_error();
				return;
			}

			choice_effect_.parent = in_parent;
			choice_effect_.localScale = UnityEngine.Vector3.one;

			PlayTarotChoiceSe();

			UnityEngine.Transform l_character = choice_effect_.FindChild("body/g_chara_00");
			// Both character renderers are kept so that UpdateArcanaTexture can swap their texture
			// on each animator state change.
			character_particle_list_.Add(l_character.FindChild("p_chara_00").GetComponent<UnityEngine.Renderer>());
			character_particle_list_.Add(l_character.FindChild("p_chara_00_add").GetComponent<UnityEngine.Renderer>());
			UnityEngine.Renderer pr = l_character.FindChild("p_par_00").GetComponent<UnityEngine.Renderer>();
			// Sorting order 4000 for the card panel and frame lights and 4100 for the character
			// renderers draws the character above the cards.
			pr.sortingOrder = 4100;
			if (character_particle_list_ != null)
			{
				for(int i = 0; i < character_particle_list_.Count; i++)
				{
					// Setting sharedMaterial changes the material shared by every renderer that
					// uses it, not a per-renderer copy; the first texture is the one at
					// state_counter_.
					character_particle_list_[i].sharedMaterial.mainTexture = arcana_texture_list_[state_counter_];
					character_particle_list_[i].sortingOrder = 4100;
					character_particle_list_[i].gameObject.SetActive(true);
				}
			}
			
			UnityEngine.Transform l_glow = choice_effect_.FindChild("body/g_select_light");
			EffectDepthSet l_glow_depth = l_glow.gameObject.AddComponent<EffectDepthSet>();
			l_glow_depth.ReSetQueue(4200);

			// 演出アニメータ取得
			UnityEngine.Transform l_body = choice_effect_.FindChild("body");
			choice_animator_ = l_body.GetComponent<UnityEngine.Animator>();
			// The handler on body forwards card-finished indices to in_moving_complete, and the
			// state machine uses them to reveal each card.
			l_body.GetComponent<TarotProductionAnimatorHandler>().moving_complete_action = in_moving_complete;

			// Records the starting state so that IsChoiceAnimationChangeState reports only later
			// transitions.
			state_hash_ = choice_animator_.GetCurrentAnimatorStateInfo(0).fullPathHash;

			// カードを配置
			UnityEngine.Transform l_card_parent = choice_effect_.FindChild("body/g_choice_00");
			l_card_parent.localPosition = new UnityEngine.Vector3(0.0f,0.0f,-180.0f);

			UIPanel p = l_card_parent.gameObject.AddComponent<UIPanel>();
			p.sortingOrder = 4000;
			
			// ステートをリストアップ
			state_hash_list_.Clear();;

			// For each button i, its card is found by a two-digit suffix (i = 3 gives o_card_03
			// and card_ui_03), so the effect prefab must hold one card per button.
			for(int i = 0; i < in_button_list.Count; i++)
			{
				string l_card_num = i.ToString("D2");
				UnityEngine.Transform l_card_t = l_card_parent.FindChild("o_card_" + l_card_num);
				UnityEngine.Transform l_card_child = l_card_t.FindChild("card_ui_" + l_card_num);

				// 親をカードに変更
				in_button_list[i].transform.parent = l_card_child;
				// Reparented buttons are reset to the card's origin and unit scale so that they
				// follow the card animation.
				in_button_list[i].transform.localPosition = UnityEngine.Vector3.zero;
				in_button_list[i].transform.localScale = UnityEngine.Vector3.one;
				in_button_list[i].transform.localRotation = new UnityEngine.Quaternion(0.0f,0.0f,0.0f,0.0f);
				in_button_list[i].gameObject.SetActive(true);
				// button_list_ keeps the order of in_button_list, and ReversTarotCard and
				// TarotCardActive index it by card number.
				button_list_.Add(in_button_list[i].transform);

				UIPanel l_card_p = l_card_child.gameObject.AddComponent<UIPanel>();
				l_card_p.sortingOrder = 1;
				
				UnityEngine.MeshRenderer l_light = l_card_t.FindChild("o_frame_light_" + l_card_num).gameObject.GetComponent<UnityEngine.MeshRenderer>();
				l_light.sortingOrder = 4000;

				// Adds one animator state per card, named by the prefix plus the same suffix (i =
				// 2 gives Base Layer.ef_talot_choice_02); list order is the play order that
				// GetNextState and IsChoiceAnimationEndState rely on.
				state_hash_list_.Add(UnityEngine.Animator.StringToHash(TAROT_EFFECT_CHOICE_STATE_NAME + i.ToString("D2")));
			}

			// The button table is the sibling named arcanaList of auto_button_1, and
			// ReversTarotCard returns the buttons there.
			if(in_controller is ArcanaBattleController)
			{
				button_list_table_ = ((ArcanaBattleController)in_controller).tarot_select.auto_button_1.transform.FindChild("../arcanaList");
			}
			else
			{
				button_list_table_ = ((GrimoireMemberSelectController)in_controller).tarot_select.auto_button_1.transform.FindChild("../arcanaList");
			}
		}

		/**
		 *	@brief	選択ボタンを戻す
		 */
		public void ReversTarotCard(int in_index)
		{
			// Out-of-range indices are ignored, so a reveal past the last card does nothing.
			if(button_list == null || button_list.Count <= in_index)
			{
				return;
			}

			// Moves the button from the animated card back under the table at its slot position;
			// its collider stays off until ArcanaCardButtonActive runs at the end of the sequence.
			button_list_[in_index].parent = null;
			button_list_[in_index].parent = button_list_table_;
			button_list_[in_index].localPosition = button_position_list_[in_index];
			button_list_[in_index].localScale = UnityEngine.Vector3.one;
			button_list_[in_index].localRotation = new UnityEngine.Quaternion(0.0f,0.0f,0.0f,0.0f);
			button_list_[in_index].gameObject.SetActive(true);
			button_list_[in_index].GetComponent<UnityEngine.BoxCollider>().enabled = false;
		}

		/*
		 *	@brief	テーブルをアクティブ設定
		 */
		public void ActiveTarotTable()
		{
			// Turning the table off and on again makes its components run OnDisable and OnEnable,
			// which makes the list layout update.
			button_list_table_.gameObject.SetActive(false);
			button_list_table_.gameObject.SetActive(true);
		}

		/*
		 *	@brief	カードボタンを有効化
		 */
		public void ArcanaCardButtonActive()
		{
			// Re-enables the colliders that ReversTarotCard switched off, for every button that
			// was placed on a card.
			for(int i = 0; i < button_list_.Count; i++)
			{
				button_list_[i].GetComponent<UnityEngine.BoxCollider>().enabled = true;
			}
		}

		/**
		 *	@brief	シャッフルSE再生
		 */
		public void PlayTarotShuffleSe()
		{
			// Both sounds play from the same cue sheet, while the stop calls pass only the cue
			// name.
			CRI.AtomAudioPlayer.Play(TAROT_EFFECT_SE_SHEET_NAME, TAROT_SHUFFLE_SE_NAME, false, false);
		}

		/**
		 *	@brief	選択SEの再生
		 */
		public void PlayTarotChoiceSe()
		{
			CRI.AtomAudioPlayer.Play(TAROT_EFFECT_SE_SHEET_NAME, TAROT_CHOICE_SE_NAME, false, false);
		}

		/**
		 *	@brief	シャッフルSE停止
		 */
		public void StopTarotShuffleSe()
		{
			CRI.AtomAudioPlayer.StopSe(TAROT_SHUFFLE_SE_NAME);
		}

		/**
		 *	@brief	選択SEの停止
		 */
		public void StopTarotChoiceSe()
		{
			CRI.AtomAudioPlayer.StopSe(TAROT_CHOICE_SE_NAME);
		}

		/**
		 *	@brief	シャッフルエフェクトループ開始
		 */
		public void PlayTarotShuffleEffectLoop()
		{
			// The shuffle animator calls do nothing, and the shuffle checks return false, until
			// CreateShuffleEffect has found the animator.
			if(shuffle_animator_ == null)
			{
				return;
			}

			shuffle_animator_.Play(TAROT_EFFECT_SHUFFLE_LOOP_STATE_NAME);
		}

		/**
		 *	@brief	シャッフルエフェクト終了開始
		 */
		public void PlayTarotShuffleEffectEnd()
		{
			if(shuffle_animator_ == null)
			{
				return;
			}

			shuffle_animator_.Play(TAROT_EFFECT_SHUFFLE_END_STATE_NAME);
		}

		/**
		 *	@brief	選択演出の次ステートを再生
		 */
		public void PlayNextChoiceEffect()
		{
			if(choice_animator_ == null)
			{
				return;
			}

			// Jumps straight to the next card's state, using the index from GetNextState.
			choice_animator_.Play(state_hash_list_[GetNextState()]);
		}

		/**
		 *	@brief	選択演出の終了ステートかチェック
		 *	@return	true:演出終了	false:演出終了していない
		 */
		public bool IsChoiceAnimationEndState()
		{
			if(choice_animator_ == null)
			{
				return false;
			}

			// Returns true only while the animator is in the last card's state, for example the
			// fourth state of four.
			int l_state_hash = choice_animator_.GetCurrentAnimatorStateInfo(0).fullPathHash;
			for(int i = 0; i < state_hash_list_.Count; i++)
			{
				if(state_hash_list_[i] != l_state_hash)
				{
					continue;
				}

				// このステートが終わるとループが始まる
				if(i >= state_hash_list_.Count - 1)
				{
					return true;
				}
			}

			return false;
		}

		/**
		 *	@brief	選択演出の最終ステート終了を取得
		 */
		public bool IsChoiceAnimationFinalEnd()
		{
			if(choice_animator_ == null)
			{
				return false;
			}
			UnityEngine.AnimatorStateInfo l_info = choice_animator_.GetCurrentAnimatorStateInfo(0);

			// normalizedTime reaches 1.0 once the current state has played through one time.
			return l_info.normalizedTime >= 1.0f;
		}

		/*
		 *	@brief	アーカナ画像の更新
		 */
		public void UpdateArcanaTexture()
		{
			// Advances to the next loaded texture and wraps around: with 3 textures the counter
			// goes 1, 2 and then back to 0.
			state_counter_++;

			// ループ再生する
			if(arcana_texture_list_.Count <= state_counter_)
			{
				state_counter_ = 0;
			}

			for(int i = 0; i < character_particle_list_.Count; i++)
			{
				character_particle_list_[i].sharedMaterial.mainTexture = arcana_texture_list_[state_counter_];
			}
		}

		/// <summary>
		/// Returns true once per animator state change and stores the new hash, so each transition
		/// is reported on only one frame.
		/// </summary>
		public bool IsChoiceAnimationChangeState()
		{
			if(choice_animator_ == null)
			{
				return false;
			}
			int l_state_hash = choice_animator_.GetCurrentAnimatorStateInfo(0).fullPathHash;
			int l_state_hash_pram = l_state_hash;

			if(state_hash_ != l_state_hash_pram)
			{
				state_hash_ = l_state_hash_pram;
				return true;
			}
			return false;
		}

		/**
		 *	@brief	シャッフルアニメーションループ中かチェック
		 *	@return	true:ループ	false:遷移中
		 */
		public bool IsShuffleLoop()
		{
			if(shuffle_animator_ == null)
			{
				return false;
			}
			int l_state_hash = shuffle_animator_.GetCurrentAnimatorStateInfo(0).fullPathHash;
			// Index 1 of shuffle_state_hash_list_ is the loop state.
			return (shuffle_state_hash_list_[1] == l_state_hash);
		}

		/**
		 *	@brief	シャッフルアニメーション終了しているかチェック
		 *	@return	true:終了しいる	false:終了していない
		 */
		public bool IsShuffleEnd()
		{
			if(shuffle_animator_ == null)
			{
				return false;
			}

			UnityEngine.AnimatorStateInfo l_info = shuffle_animator_.GetCurrentAnimatorStateInfo(0);
			// The shuffle counts as finished only when the animator is in the last listed state,
			// the end state, and has played it through once.
			if(l_info.fullPathHash != shuffle_state_hash_list_[shuffle_state_hash_list_.Count - 1])
			{
				return false;
			}

			if(l_info.normalizedTime < 1.0f)
			{
				return false;
			}

			return true;
		}
	#endregion public_method

	#region private_method
		/*               
		 *	@brief	デリート（UI再配置に必要なので）
		 */
		private void DeleteArcanaTexture()
		{
			// Called from the end action; afterwards the list stays null until LoadArcanaTexture
			// recreates it.
			if(arcana_texture_list_ == null)
			{
				return;
			}

			for(int i = 0; i < arcana_texture_list_.Count; i++)
			{
				UnityEngine.Object.Destroy(arcana_texture_list_[i]);
				arcana_texture_list_[i] = null;
			}
			arcana_texture_list_.Clear();
			arcana_texture_list_ = null;
			// Frees assets that are no longer referenced, now that the textures are destroyed.
			UnityEngine.Resources.UnloadUnusedAssets();
		}

		/**
		 *	@brief	次ステートを取得
		 */
		private int GetNextState()
		{
			if(choice_animator_ == null)
			{
				// Without an animator, or when the current state is not listed, the last card's
				// state is chosen; otherwise the index after the current one is returned, so state
				// 01 gives 2.
				return state_hash_list_.Count - 1;
			}

			int l_state_hash = choice_animator_.GetCurrentAnimatorStateInfo(0).fullPathHash;
			for(int i = 0; i < state_hash_list_.Count; i++)
			{
				if(state_hash_list_[i] == l_state_hash)
				{
					// 条件は次ステート
					return i + 1;
				}
			}

			return state_hash_list_.Count - 1;
		}
	#endregion private_method

		#region unity_life_cycle
		/**
		 *	@brief 解放
		 */
		private void OnDestroy()
		{
			if(skip_button_ != null)
			{
				// Detaches the registered delegate so the button no longer calls into the states
				// that registered it.
				skip_button_.DelegateClear();
				skip_button_ = null;
			}

			if(character_particle_list_ != null)
			{
				for(int i = 0; i < character_particle_list_.Count; i++)
				{
					// Destroys the Renderer components collected from the choice effect.
					UnityEngine.Object.Destroy(character_particle_list_[i]);
					character_particle_list_[i] = null;
				}
				character_particle_list_.Clear();
				character_particle_list_ = null;
			}

			if(button_list_ != null)
			{
				button_list_.Clear();
				button_list_ = null;
			}
			
			effect_end_callback_ = null;
			choice_effect_despon_ = null;
			choice_animator_ = null;
			shuffle_animator_ = null;

		}
		#endregion unity_life_cycle

		#region public_property
		public List<UnityEngine.Transform> button_list
		{
			get
			{
				return button_list_;
			}
		}
		#endregion public_property

		#region private_const
		/**
		 *	@brief	シャッフルエフェクトプレファブ名
		 */
		private const string TAROT_SHUFFLE_EFFECT_PREFAB_NAME = "ef_talot_shuffle";
		/**
		 *	@brief	選択エフェクトプレファブ名
		 */
		private const string TAROT_CHOICE_EFFECT_PREFAB_NAME = "ef_talot_choice";
		/**
		 *	@brief	シャッフルSE名
		 */
		private const string TAROT_SHUFFLE_SE_NAME = "common_tarot_00";
		/**
		 *	@brief	選択SE名
		 */
		private const string TAROT_CHOICE_SE_NAME = "common_tarot_01";
		/**
		 *	@brief タロットエフェクトシートSE名
		 */
		private const string TAROT_EFFECT_SE_SHEET_NAME = "se_e_v2";
		/**
		 *	@brief	選択エフェクトステート名接頭辞
		 */
		private const string TAROT_EFFECT_CHOICE_STATE_NAME = "Base Layer.ef_talot_choice_";
		/**
		 *	@brief	シャッフルエフェクトループステート名
		 */
		private const string TAROT_EFFECT_SHUFFLE_LOOP_STATE_NAME = "ef_talot_shuffle_00_loop";
		/**
		 *	@brief	シャッフルエフェクト終了ステート名
		 */
		private const string TAROT_EFFECT_SHUFFLE_END_STATE_NAME = "ef_talot_shuffle_00_end";

		#endregion private_const

		#region private_member_variable
		/**
		 *	@brief	スキップボタン
		 */
		[UnityEngine.SerializeField] 
		private DecisionButton skip_button_ = null;
		/**
		 *	@brief	演出状態
		 */
		[UnityEngine.SerializeField] 
		private TarotBattleProductionState state_ = null;
		/**
		 *	@brief	選択ボタンリスト
		 */
		private List<UnityEngine.Transform> button_list_ = new List<UnityEngine.Transform>();
		/**
		 *	@brief	選択演出エフェクトでのキャラ画像群
		 */
		private List<UnityEngine.Renderer> character_particle_list_ = new List<UnityEngine.Renderer>();
		/**
		 *	@brief	選択演出エフェクトでのキャラ画像群
		 */
		private List<UnityEngine.Texture2D> arcana_texture_list_ = new List<UnityEngine.Texture2D>();
		/**
		 *	@brief	選択演出エフェクトでのステートリスト
		 */
		private List<int> state_hash_list_ = new List<int>();
		/**
		 *	@brief	シャッフル演出エフェクトでのステートリスト
		 */
		private List<int> shuffle_state_hash_list_ = new List<int>(){
			UnityEngine.Animator.StringToHash("Base Layer.ef_talot_shuffle"),
			UnityEngine.Animator.StringToHash("Base Layer.ef_talot_shuffle_00_loop"),
			UnityEngine.Animator.StringToHash("Base Layer.ef_talot_shuffle_00_end")};
		/**
		 *	@brief	選択演出エフェクトでのアニメータ
		 */
		private UnityEngine.Animator choice_animator_ = null;
		/**
		 *	@brief	シャッフル演出エフェクトでのアニメータ
		 */
		private UnityEngine.Animator shuffle_animator_ = null;
		/**
		 *	@brief	シャッフル演出エフェクトへの参照
		 */
		private UnityEngine.Transform shuffle_effect_ = null;
		/**
		 *	@brief	選択演出エフェクトへの参照
		 */
		private UnityEngine.Transform choice_effect_ = null;
		/**
		 *	@brief	シャッフル演出終了コールバック
		 */
		private System.Action effect_end_callback_ = null;
		/**
		 *	@brief	選択演出終了コールバック
		 */
		private System.Action choice_effect_despon_ = null;
		/**
		 *	@brief	選択演出ステートハッシュ値
		 */
		private int state_hash_ = 0;
		/**
		 *	@brief	アーカナ画像現在処理番号
		 */
		private int state_counter_ = 0;
		/**
		 *	@brief	ボタンの格納場所（再配置に必要）
		 */
		private UnityEngine.Transform button_list_table_ = null;
		/**
		 *	@brief	ボタンの再配置に必要
		 */
		private List<UnityEngine.Vector3> button_position_list_ = new List<UnityEngine.Vector3>(){new UnityEngine.Vector3(-198.75f,0,0),
																								   new UnityEngine.Vector3(-65.35f,0,0),
																								   new UnityEngine.Vector3(68.6f,0,0),
																								   new UnityEngine.Vector3(198.75f,0,0)};
		#endregion private_member_variable
	}


	/**
	 *	@brief	演出再生中のアニメーハンドラー
	 */
	public class TarotProductionAnimatorHandler : UnityEngine.MonoBehaviour
	{
	#region public_method
	#endregion public_method

	#region unity_life_cycle
		/**
		 *	@brief	解放
		 */
		private void OnDestroy()
		{
			moving_complete_action_ = null;
		}
	#endregion unity_life_cycle

	#region public_callback
	#region moving_complete
		/**
		 *	@brief	カード再生終了通知
		 */
		public void MovingComplete(int in_index)
		{
			// Called with a card index; forwards it to the action set by CreateChoiceEffect, and
			// does nothing when none is set.
			if(moving_complete_action_ != null)
			{
				moving_complete_action_(in_index);
			}
		}
	#endregion moving_complete_handler
	#endregion public_callback

	#region public_member_variable
	#region moving_complete
		/**
		 *	@brief	カード再生終了通知設定
		 */
		public System.Action<int> moving_complete_action
		{
			set
			{
				moving_complete_action_ = value;
			}
		}
	#endregion moving_complete_handler
	#endregion public_member_variable

		#region private_member_variable
		private System.Action<int> moving_complete_action_ = null;
		#endregion private_member_variable
	}
}
