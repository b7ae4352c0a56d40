/*
 * Loads battle effect prefabs from asset bundles kept in a CRI cpk archive, keeps them by name,
 * and spawns pooled copies of them during battle. OpenLoad and OpenLoadGrimoire bind the archive
 * with SetCRI and register bundle and prefab pairs into path_datas through SetLoadBundle. They
 * then load the arousal bundle, and LoadEffectAll reads each registered bundle and adds every
 * prefab not yet in effect_table. BattleEffectPlay and Create spawn from those templates, and
 * spawned instances are recorded in effects for AllEffectDestroy and DestroyStanby. loading_count
 * is raised by each running load step, so is_loading stays true until the outer coroutine
 * finishes.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy.Effect;
using Academy.Common;
using UnityEngine;

namespace Academy.ArcanaBattle
{
	// バトルシーンのエフェクトのロードを行う
	public class ArcanaBattleSkillEffect : BattleObjectBase
	{
		// 覚醒演出用マテリアル
		public Material arousal_chara_material { get; set; }
		// ネガポジ相殺演出用マテリアル
		[SerializeField]
		private Material nega_mat_;
		// 相殺演出用マテリアル
		[SerializeField]
		private Material alpbarriers_mat_;

		/// <summary>
		/// True while OpenLoad, OpenLoadGrimoire, SetCRI or LoadCRI has raised loading_count and
		/// not yet lowered it; restart forces it back to zero.
		/// </summary>
		public bool is_loading { get { return loading_count > 0; } }

		CRI.BindModule binder_;
		string path_top;
		List<BundlePathData> path_datas = new List<BundlePathData>();
		/// <summary>
		/// Maps a prefab name to the prefab Transform loaded from its bundle; these are templates
		/// passed to PoolObjectCreate, not live instances.
		/// </summary>
		Hashtable effect_table = new Hashtable();
		int loading_count;
		/// <summary>
		/// Spawned instances, each listed once, returned to the pool by AllEffectDestroy.
		/// </summary>
		List<Transform> effects = new List<Transform>();
		/// <summary>
		/// Running total of prefabs loaded by LoadCRI, used only in its log line and reset by
		/// restart.
		/// </summary>
		int count;

		public Transform getEffectTable(string name)
		{
			return (Transform)effect_table[name];
		}

		// 前準備
		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
			// With an empty prefix, a bundle URL is just the bundle name, e.g.
			// "ef_battle_defense".
			path_top = string.Empty;
		}
		public void restart()
		{
			loading_count = 0;
			count = 0;
		}

		// 読み込み開始
		public IEnumerator OpenLoad()
		{
			Resources.UnloadUnusedAssets();
			loading_count++;
			// SetCRI must finish first, because every later load reads bytes through the binder_
			// it creates.
			yield return StartCoroutine(SetCRI ());
			// LoadEffectAll only walks path_datas, so the list must be filled before it runs.
			CreateDataList();
			yield return StartCoroutine(LoadArousalCharaMaterial());
			yield return StartCoroutine(LoadEffectAll());
			loading_count--;
		}

		//奥義前読み込み開始
		public IEnumerator OpenLoadGrimoire()
		{
			Resources.UnloadUnusedAssets ();
			loading_count++;
			yield return StartCoroutine(SetCRI ());
			this.CreateDataListGrimoire ();
			yield return StartCoroutine (LoadArousalCharaMaterial ());
			yield return StartCoroutine(LoadEffectAll());
			loading_count--;
		}

		// クエスト戦闘中の続き読み込み
		public IEnumerator QuestContinueLoad()
		{
			// Only registers entries in path_datas; nothing is read until LoadEffectAll runs.
			CreateDataList();

			yield return 0;
		}

		// 演出再生
		public Transform BattleEffectPlay(string name, int target, bool is_skill = true, float life_time = 2f, bool center = false, int option = 0)
		{
			Transform trans = GameSystem.scene_controller.PoolObjectCreate((Transform)effect_table[name]);

			if (center)
			{
				trans.position = Vector3.zero;
			}
			else if (target == 4)
			{
				if(!AppGameData.temporary.arcana_battle_container.battle_environment.reverse)
				{
					trans.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * 0.2f;
				}
				else
				{
					trans.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * -0.08f;
				}
			}
			else
			{
				trans.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position;
			}
	
			//お片づけ用コンポーネント追加
			EndTimeDespawnEffect end_time = trans.GetComponent<EndTimeDespawnEffect>();
			// Pooled objects come back with the component already attached, so the Despawn
			// delegate is bound only on the first spawn.
			if (end_time == null)
			{
				end_time = trans.gameObject.AddComponent<EndTimeDespawnEffect>();
				end_time.push_end = new EndTimeDespawnEffect.PushDelegate(Despawn);
			}
			end_time.SetTime(life_time);
	
			//レイヤーの設定
			SetLayer(trans, 9);
	
			// 使うエフェクトのリストアップ
			if (!effects.Exists(ef => ef == trans))
			{
				effects.Add(trans);
			}

			// 見晴しのバリヤーシェーダ設定
			if (trans && name.IndexOf("ef_battle_barrier_") == 0)
			{
				barrier_setShader(trans, target, option);
			}

			//覚醒の時はマテリアルを選んだキャラのに入れ替える
			if (trans && name.Equals("ef_battle_arousal_03")) {
				Transform trans_child = trans.GetChild(0);
				if (trans_child) {
					Transform trans_child_child = trans_child.FindChild("g_chara");
					if (trans_child_child) {
						Transform trans_child_o_chara = trans_child_child.FindChild("o_chara");
						Transform trans_child_o_chara_01 = trans_child_child.FindChild("o_chara_01");
						Transform trans_child_o_chara_02 = trans_child_child.FindChild("o_chara_02");
						MeshRenderer mesh;
						if (trans_child_o_chara) {
							mesh = trans_child_o_chara.GetComponent<MeshRenderer>();
							if (mesh) {
								mesh.material.mainTexture = battle_.player_party.card_list[target].arousal_texture_;
							}
						}
						if (trans_child_o_chara_01) {
							mesh = trans_child_o_chara_01.GetComponent<MeshRenderer>();
							if (mesh) {
								mesh.material.mainTexture = battle_.player_party.card_list[target].arousal_texture_;
							}
						}
						if (trans_child_o_chara_02) {
							mesh = trans_child_o_chara_02.GetComponent<MeshRenderer>();
							if (mesh) {
								mesh.material.mainTexture = battle_.player_party.card_list[target].arousal_texture_;
							}
						}
					}
				}
			}
			
			return trans;
		}

		/// <summary>
		/// 見晴しのバリヤーエフェクトにシェーダを設定する
		/// </summary>
		/// <param name="option">0 相殺演出を出さない 1			相殺演出を出す</param>
		private void barrier_setShader(Transform trans, int target, int option)
		{
			ParticleSystemRenderer mesh_rendererer = trans.GetComponent<ParticleSystemRenderer>();
			if (mesh_rendererer != null) {
				if (mesh_rendererer.material.name.IndexOf("Alp_barrier_s") == 0
				    || mesh_rendererer.material.name.IndexOf ("Nega") == 0) {
					if (option == 1) {
						// ネガポジ相殺演出を出す
						mesh_rendererer.material = new Material(nega_mat_);
					} else {
						// 相殺演出を出さない
						mesh_rendererer.material = new Material(alpbarriers_mat_);
					}
				}
			}
			
			int child_count = trans.childCount;
			for (int i = 0; i < child_count; ++i)
			{
				Transform trans_child = trans.GetChild(i);
				if (trans_child != null) {
					barrier_setShader(trans_child, target, option);
				}
			}
		}

		/// <summary>
		/// エフェクト再生
		/// </summary>
		public Transform BattleEffectPlay(string name, int target, Quaternion rot, float life_time = 2f, int use_index = -1)
		{
			// Unlike the other overload, this one spawns at the target's marker position with the
			// given rotation.
			Transform trans = GameSystem.scene_controller.PoolObjectCreate((Transform)effect_table[name], 
				AppGameData.temporary.arcana_battle_container.arcana_objects[target].target_marker.transform.position, 
				rot);
	
			//お片づけ用コンポーネント追加
			EndTimeDespawnEffect end_time = trans.GetComponent<EndTimeDespawnEffect>();
			if (end_time == null)
			{
				end_time = trans.gameObject.AddComponent<EndTimeDespawnEffect>();
				end_time.push_end = new EndTimeDespawnEffect.PushDelegate(Despawn);
			}
			end_time.SetTime(life_time);
	
			//レイヤーの設定
			SetLayer(trans, 9);
	
			// 使うエフェクトのリストアップ
			if(!effects.Exists(ef => ef == trans))
			{
				effects.Add(trans);
			}
	
			// 味方は後ろに出すので、敵味方のアニメーションを変更する
			if(use_index >= 0)
			{
				// Sets the "enemy" bool on the Animator of the "body" child when use_index is the
				// enemy slot; a negative use_index leaves the animation unchanged.
				bool is_enemy = use_index == Academy.GameData.ArcanaBattleContainer.EnemyIndex;
				Animator animator = trans.FindChild("body").GetComponent<Animator>();
				try
				{
					if(animator != null)
					{
						animator.SetBool("enemy", is_enemy);
					}
				}
				catch
				{
					Debug.LogWarning("none anim param");
				}
			}

			return trans;
		}
	
		// 使用したエフェクトをすべて破棄をする
		public void AllEffectDestroy()
		{
			// Returns every listed instance to the pool; effect_table keeps its templates, so
			// later plays still work.
			foreach (Transform trans in effects)
			{
				GameSystem.scene_controller.PoolDespown(trans);
			}
			effects.Clear();
		}

		/// <summary>
		/// Merges entries by bundle URL. Calling it with ("ef_battle_defense",
		/// "ef_battle_defense_break_00") and then ("ef_battle_defense",
		/// "ef_battle_defense_break_01") gives one entry holding both names, and repeating a name
		/// adds nothing.
		/// </summary>
		public void SetLoadBundle(string bundle_name, string prefab_name)
		{
			string bundle_path = path_top + bundle_name;
			BundlePathData path_data;
			if (path_datas.Count > 0 && path_datas.Exists(x => x.BundleURL == bundle_path))
			{
				// At most one entry matches, because a new entry is only created when none exists.
				path_data = path_datas.Where(x => x.BundleURL == bundle_path).ToList()[0];
				if (path_data.AssetNames.Exists(x => x == prefab_name))
				{
					return;
				}
			}
			else
			{
				path_data = new BundlePathData();
				path_data.BundleURL = bundle_path;
				path_datas.Add(path_data);
			}

			path_data.AssetNames.Add(prefab_name);

		}

		public class BundlePathData
		{
			public string BundleURL;
			public List<string> AssetNames = new List<string>();
		}

		public IEnumerator LoadEffectAll()
		{
			Debug.LogWarning("load effect all");
			foreach (BundlePathData data in path_datas)
			{
				// Bundles load one at a time in registration order, on the GameSystem instance.
				yield return GameSystem.instance.StartCoroutine(LoadEffect(data));
			}
		}

		/// <summary>
		/// Spawns one instance of every registered name; these are not recorded in effects.
		/// </summary>
		public void CreateAll()
		{
			foreach (BundlePathData data in path_datas)
			{
				foreach (string name in data.AssetNames)
				{
					Create(name);
				}
			}
		}

		// エフェクトを作成する
		public Transform Create(string name)
		{
			return GameSystem.scene_controller.PoolObjectCreate((Transform)effect_table[name]);
		}

		// エフェクトを作成して、描画順を設定する
		public Transform CreateSetDepht(string name, int depth, int sort_order = 0)
		{
			// The depth component is added on every call, including when the pool returns a reused
			// object.
			Transform obj = GameSystem.scene_controller.PoolObjectCreate((Transform)effect_table[name]);
			EffectDepthSet target = obj.gameObject.AddComponent<EffectDepthSet>();
			target.ReSetQueue(depth);
			return obj;
		}

		// バンドルファイルの読み込み
		IEnumerator LoadEffect(BundlePathData data)
		{
			yield return GameSystem.instance.StartCoroutine(LoadCRI(data));
		}

		IEnumerator LoadArousalCharaMaterial()
		{
			// The arousal bundle is also registered in path_datas. When LoadEffectAll reaches it
			// later, LoadCRI finds its names already in effect_table and skips reading it.
			BundlePathData data = new BundlePathData();
			data.BundleURL = path_top + "ef_battle_arousal";

			data.AssetNames.Add("ef_battle_arousal_01");
			data.AssetNames.Add("ef_battle_arousal_02");
			data.AssetNames.Add("ef_battle_arousal_03");

			path_datas.Add(data);

			yield return StartCoroutine(binder_.LoadFile(this, data.BundleURL));
			byte[] bytes = binder_.load_files[data.BundleURL];
			// The bundle is built synchronously from the bytes the binder has just loaded.
			AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);

			foreach(string name in data.AssetNames)
			{
				Debug.Log("load effect name: " + name);
				UnityEngine.Object obj = bundle.LoadAsset(name + ".prefab");
				GameObject gameobj = obj as GameObject;
				Transform trans = gameobj.transform;
				// Hashtable.Add throws on a name already present, so this step expects
				// effect_table to hold no arousal names, as on a fresh object or after
				// DestroyStanby cleared it.
				effect_table.Add(name, trans);
			}
			
			UnityEngine.Object mate = bundle.LoadAsset("Alp_chara");
			arousal_chara_material = mate as Material;
			// Unload(false) frees the bundle but keeps loaded assets, so the table entries and the
			// material stay usable.
			bundle.Unload(false);
		}

		IEnumerator SetCRI()
		{
			loading_count++;
			// Each call replaces binder_ with a new binder bound to the archive in the install
			// path.
			binder_ = new CRI.BindModule();
			string file = "BattleEffectsANDROID.cpk";
			string path = CRI.BindModule.installTargetPath;
			yield return StartCoroutine(binder_.BindCpk(this, path, file, false, null));
			loading_count--;
		}

		IEnumerator LoadCRI(BundlePathData data)
		{
			loading_count++;
			List<string> names = new List<string>();
			foreach (string name in data.AssetNames)
			{
				try
				{
					// Only names missing from effect_table are collected; if none are missing, the
					// bundle file is not read at all.
					if (!effect_table.Contains(name))
					{
						names.Add(name);
					}	
				}
				catch
				{
					Debug.LogError("error assset bundle load");
				}

			}
			
			if (names.Count > 0)
			{
				yield return GameSystem.scene_controller.StartCoroutine(binder_.LoadFile(this, data.BundleURL));
				Debug.Log("url=" + data.BundleURL);
				byte[] bytes = binder_.load_files[data.BundleURL];
				AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
				foreach (string name in names)
				{
					// Checked again because the table can change while the file load above is
					// yielding.
					if (effect_table.Contains(name)) continue;
					
					Debug.LogWarning("load effect: " + count + " : " + name);
					// Each prefab is guarded on its own, so a missing or duplicate asset is logged
					// and the rest still load.
					try
					{
						UnityEngine.Object obj = bundle.LoadAsset(name + ".prefab");
						GameObject gameobj = obj as GameObject;
						Transform trans = gameobj.transform;
						effect_table.Add(name, trans);
						count++;
					}
					catch
					{
						Debug.LogWarning("error load effect: " + name);
					}
				}
				bundle.Unload(false);
			}

			loading_count--;
		}

		// バインダーを破棄する
		public void DisposeBinder()
		{
			if(binder_ != null)
			{
				// Dispose errors are swallowed so that unused assets are still unloaded.
				try
				{
					binder_.Dispose();
				}
				catch{}
				Resources.UnloadUnusedAssets();
			}
		}
		
		// データのリストを作る
		void CreateDataList()
		{
			// スキル選択カットイン
			SetLoadBundle ("ef_battle_skill_selection", "ef_battle_skill_selection");
			
			// 防御成功用
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_break_00");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_break_01");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_break_02");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_break_03");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_defend_00");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_defend_01");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_defend_02");
			SetLoadBundle("ef_battle_defense", "ef_battle_defense_defend_03");

			// 蘇生用
			SetLoadBundle("ef_battle_resuscitation", "ef_battle_resuscitation_00");
			
			// ゲームオーバー
			SetLoadBundle("ef_battle_lose", "ef_battle_lose");

			// 厄災用(0)
			SetLoadBundle("ef_battle_rinsen", "ef_battle_rinsen_00");

			// プレイヤー攻守逆転用
			SetLoadBundle("ef_battle_cutin_foretel", "ef_battle_cutin_foretel_00");
			SetLoadBundle("ef_battle_cutin_foretel", "ef_battle_cutin_foretel_01");
			SetLoadBundle("ef_battle_cutin_foretel", "ef_battle_cutin_foretel_02");
			
			// シャッフル演出
			SetLoadBundle("ef_talot_shuffle", "ef_talot_shuffle");
			SetLoadBundle("ef_talot_shuffle", "ef_talot_choice");

			// Major battles load an intro that depends on discovery versus encounter and on
			// mutation, plus the win, one-hit kill and barrier effects. Other battles load only
			// the minor win and boss appearance effects.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type
			   == (int)Academy.GameData.BattleType.Major)
			{
				int id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
				bool reincarnation = GameSystem.arcana_manager.IsMutationMajorArcana(id);

				if(AppGameData.temporary.arcana_battle_container.battle_environment.discovery)
				{
					// ボスエネミー発見演出
					// フレーム情報
					if (!reincarnation) {									// 転生ではない場合は通常の発見演出
						SetLoadBundle ("ef_battle_arcana_discovery", "ef_battle_arcana_discovery_frame");
					} else {												// 転生の場合は違う演出
						SetLoadBundle ("ef_battle_arcana_discovery", "ef_battle_arcana_discovery_frame_01");
					}

					// はじめから探索演出のみ
					if(AppGameData.temporary.battle_friendMajorBattle == 1) {
						SetLoadBundle ("ef_battle_arcana_invasion", "ef_battle_arcana_invasion_moji");
					}
					else
					{
						SetLoadBundle("ef_battle_arcana_discovery", "ef_battle_arcana_discovery_moji");
					}

				}
				else
				{
					// ボスエネミー遭遇演出
					if (!reincarnation) {
						// 文字情報
						SetLoadBundle ("ef_battle_arcana_appearance", "ef_battle_arcana_appearance_moji");
						// フレーム情報
						SetLoadBundle ("ef_battle_arcana_appearance", "ef_battle_arcana_appearance_frame");
					} else {
						// 文字情報
						SetLoadBundle ("ef_battle_arcana_appearance", "ef_battle_arcana_appearance_moji");
						// フレーム情報
						SetLoadBundle ("ef_battle_arcana_appearance", "ef_battle_arcana_appearance_frame_01");
					}
				}

				// 大アルカナ勝利演出
				SetLoadBundle("ef_battle_arcana_win", "ef_battle_arcana_win");
				
				// 大アルカナ一発死演出
				SetLoadBundle("ef_battle_deathblow_arcana", "ef_battle_deathblow_arcana_00");

				// 大アルカナ系バリヤ
				if(AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_type >= 0)
				{
					// The barrier type is padded to two digits, e.g. 3 gives
					// "ef_battle_barrier_app_03" and "ef_battle_barrier_dis_03"; a negative type
					// falls back to 00.
					string appear_abr = "ef_battle_barrier_app_" + string.Format("{0:D2}", AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_type);
					string discover_abr = "ef_battle_barrier_dis_" + string.Format("{0:D2}", AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_type);
					SetLoadBundle("ef_battle_arcana_barrier", appear_abr);
					SetLoadBundle("ef_battle_arcana_barrier", discover_abr);
				}
				else
				{
					SetLoadBundle("ef_battle_arcana_barrier", "ef_battle_barrier_app_00");
					SetLoadBundle("ef_battle_arcana_barrier", "ef_battle_barrier_dis_00");
				}
			}
			else
			{
				// 小アルカナ勝利演出
				SetLoadBundle("ef_battle_win", "ef_battle_win");

				// ボスエネミー出現演出
				SetLoadBundle("ef_battle_boss_appearance", "ef_battle_boss_appearance");
			}
		}
		
		//奥義前読み込みデータリスト
		void CreateDataListGrimoire()
		{
			// シャッフル演出
			SetLoadBundle("ef_talot_shuffle", "ef_talot_shuffle");
			SetLoadBundle("ef_talot_shuffle", "ef_talot_choice");
		}

		/// <summary>
		/// Only descendants are assigned the layer; the root keeps its own layer, and a subtree
		/// whose root already has the layer is skipped entirely.
		/// </summary>
		void SetLayer(Transform in_parent, int layer)
		{
			if(in_parent.gameObject.layer == layer)
			{
				return;
			}
			
			int child_count = in_parent.childCount;
			for (int i = 0; i < child_count; ++i)
			{
				Transform trans = in_parent.GetChild(i);
				SetLayer(trans, layer);
				trans.gameObject.layer = layer;
			}
		}

		/// <summary>
		/// Timed despawn goes through battle_ rather than the scene controller, and the instance
		/// stays listed in effects.
		/// </summary>
		public void Despawn(Transform effect)
		{
			battle_.PoolDespown(effect);
		}
		
		// Stanby状態にして使って無いメモリーを空ける様にする
		public override void DestroyStanby()
		{
			base.DestroyStanby();
			
			// After this, effect_table is empty, so effects must be loaded again before
			// BattleEffectPlay or Create can use them.
			DisposeBinder();
			
			foreach (Transform trans in effects)
			{
				// effects keeps its entries here; each one gets an AutoDestroyMaterial whose
				// DestroyStanby is called at once.
				trans.gameObject.AddComponent<AutoDestroyMaterial>().DestroyStanby();
			}
			effect_table.Clear();
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			binder_ = null;
			path_datas.Clear();
			effect_table.Clear();
			path_top = null;
			effects.Clear();
			arousal_chara_material = null;
		}
	}
}
