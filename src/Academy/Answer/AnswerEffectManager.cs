/*
 * Loads a fixed set of answer-screen effect prefabs out of a CRI cpk archive and then hands out
 * pooled copies of them. LoadEffectCri binds the archive in SetCRI, queues bundle and asset names
 * into path_datas through SetLoadBundle, loads each queued bundle in turn (LoadEffectAll,
 * LoadEffect, LoadCRI), and then disposes the binder. LoadCRI reads a bundle's bytes from the
 * binder, builds an AssetBundle in memory and stores each prefab's Transform in effect_table under
 * its name. Create and CreateSetDepht spawn copies from the scene pool and record them in effects,
 * so Despawn and AllEffectDespawn can return them.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Academy.Answer
{
	public class AnswerEffectManager : MonoBehaviour
	{
		CRI.BindModule binder_;
		string path_top;

		/// <summary>
		/// SetCRI and LoadCRI raise this at their start and lower it at their end, so is_loading is
		/// true while the counter is above zero.
		/// </summary>
		int loading_count;
		public bool is_loading {
			get {
				return loading_count > 0;
			}
		}

		/// <summary>
		/// Raised once for each prefab that LoadCRI adds to effect_table.
		/// </summary>
		int count;

		// task list for asset bundle
		public class BundlePathData
		{
			/// <summary>
			/// Holds path_top plus the bundle name. It is the key both for finding duplicates in
			/// SetLoadBundle and for reading bytes from binder_.load_files.
			/// </summary>
			public string BundleURL;
			public List<string> AssetNames = new List<string>();
		}

		List<BundlePathData> path_datas = new List<BundlePathData>();

		// effects
		// name => prefab
		Hashtable effect_table = new Hashtable();

		// play effects
		private List<Transform> effects = new List<Transform>();

		public Material arousal_chara_material {
			get;
			set;
		}

		#region Load Manage
		bool load_flag_;
		public bool load_flag {
			get {
				return load_flag_;
			}
		}

		public IEnumerator LoadEffectCri(AnswerController ctrl)
		{
			// Stays false until every bundle is loaded and the binder is disposed, which makes it
			// the signal that effects can be created.
			load_flag_ = false;

			// 準備
			yield return GameSystem.scene_controller.StartCoroutine(SetCRI());

			// Register Load Data
			SetLoadBundle("ef_answer_start", "ef_answer_start");
			SetLoadBundle("ef_answer_failure", "ef_answer_failure");
			SetLoadBundle("ef_answer_brackout", "ef_answer_brackout");
			SetLoadBundle("ef_answer_whiteout", "ef_answer_whiteout");
			SetLoadBundle("ef_answer_flameflash_00", "ef_answer_flameflash_00");
			SetLoadBundle("ef_answer_flameflash_correct_00", "ef_answer_flameflash_correct_00");
			SetLoadBundle("ef_answer_levelup", "ef_answer_levelup");
			SetLoadBundle("ef_answer_levelup_flash", "ef_answer_levelup_flash");
			SetLoadBundle("ef_answer_confetti", "ef_answer_confetti");
			SetLoadBundle("ef_answer_just_01", "ef_answer_just_01");
			SetLoadBundle("ef_answer_congratulation", "ef_answer_congratulation");
			SetLoadBundle("ef_answer_success", "ef_answer_success");
			SetLoadBundle("ef_answer_confidence", "ef_answer_confidence");
			SetLoadBundle("ef_answer_gold_get", "ef_answer_gold_get");
			
			SetLoadBundle("ef_answer_miss", "ef_answer_miss");
			SetLoadBundle("ef_battle_trance_discovery_00", "ef_battle_trance_discovery_00");
			
			// Runs only after every SetLoadBundle call above, because LoadEffectAll walks
			// path_datas as it stands at this point.
			yield return GameSystem.scene_controller.StartCoroutine(LoadEffectAll());

			// 解放
			DisposeBinder();

			load_flag_ = true;
		}

		/// <summary>
		/// Groups prefab names under one BundlePathData per path and skips repeats. For example,
		/// ("a","x") and then ("a","y") give one entry with AssetNames [x, y], and a second
		/// ("a","x") adds nothing.
		/// </summary>
		void SetLoadBundle(string bundle_name, string prefab_name)
		{
			string bundle_path = path_top + bundle_name;

			// already set?
			BundlePathData data;
			if (path_datas.Count > 0 && path_datas.Exists(x => {
			                                              return x.BundleURL == bundle_path;
			})) {
				// update
				data = path_datas.Where(x => {
				                        return x.BundleURL == bundle_path;
				}).ToList()[0];
				if (data.AssetNames.Exists(x => {
				                           return x == prefab_name;
				})) {
					// already set!
					return;
				}
			} else {
				data = new BundlePathData();
				data.BundleURL = bundle_path;
				path_datas.Add(data);
			}
			data.AssetNames.Add(prefab_name);
		}

		IEnumerator LoadEffectAll ()
		{
			// Each bundle's coroutine finishes before the next one starts, so all bundles share
			// binder_ one at a time.
			foreach (var data in path_datas) {
				yield return GameSystem.scene_controller.StartCoroutine(LoadEffect(data));
			}
		}
		#endregion

		#region play manage
		// outer
		public Transform Create(string name)
		{
			// Returns null for a name that was never loaded, so the caller must check the result.
			if (effect_table.ContainsKey(name)) {
				var eff = GameSystem.scene_controller.PoolObjectCreate((Transform)effect_table[name]);
				effects.Add(eff);
				return eff;
			}
			return null;
		}

		public Transform CreateSetDepht(string name, int depth, int sort_order = 0)
		{
			// Unlike Create, this looks the prefab up without checking the name first. It adds an
			// EffectDepthSet to the spawned copy and applies depth through ReSetQueue.
			var obh = GameSystem.scene_controller.PoolObjectCreate((Transform)effect_table[name]);
			var eds = obh.gameObject.AddComponent<Academy.Common.EffectDepthSet>();
			eds.ReSetQueue(depth);
			effects.Add(obh);
			return obh;
		}
		#endregion

		#region release
		void DisposeBinder ()
		{
			// Runs after all bundles are read. UnloadUnusedAssets then frees assets that nothing
			// references anymore.
			binder_.Dispose();
			Resources.UnloadUnusedAssets ();
		}

		public void Despawn(Transform effect)
		{
			// Removed from tracking before it goes back to the pool, so a later AllEffectDespawn
			// does not despawn it a second time.
			effects.Remove(effect);
			GameSystem.scene_controller.PoolDespown(effect);
		}

		public void AllEffectDespawn()
		{
			// Returns every tracked copy to the pool, then empties the list.
			foreach (var eff in effects) {
				GameSystem.scene_controller.PoolDespown(eff);
			}
			effects.Clear();
		}
		#endregion

		#region Loader Methods
		protected IEnumerator LoadEffect(BundlePathData data)
		{
			yield return GameSystem.scene_controller.StartCoroutine(LoadCRI(data));
		}

		/// <summary>
		/// Binds the cpk file from CRI.BindModule.installTargetPath and holds loading_count up
		/// while the bind runs. It is virtual so a subclass can override it.
		/// </summary>
		protected virtual IEnumerator SetCRI()
		{
			loading_count ++;
			binder_ = new CRI.BindModule ();
			string file = "AnswerEffectAndroid.cpk";
			string path = CRI.BindModule.installTargetPath;
			yield return GameSystem.scene_controller.StartCoroutine (binder_.BindCpk (GameSystem.scene_controller, path, file, false, null));
			
			loading_count --;
		}

		protected IEnumerator LoadCRI(BundlePathData data)
		{
			loading_count ++;
			
			// Collects only names that are not already in effect_table. If every name is already
			// loaded, the file is never read.
			List<string> names = new List<string>();
			foreach (var name in data.AssetNames) {
				try{
					if (!effect_table.Contains(name)) {
						names.Add(name);
					}
				}catch {
					Debug.LogError("error assset bundle load");
				}
			}

			if (names.Count > 0) {
				yield return GameSystem.scene_controller.StartCoroutine (binder_.LoadFile(GameSystem.scene_controller, data.BundleURL));
			
				// When the binder has no bytes for this path, the error is logged and the
				// coroutine stops here.
				if (!binder_.load_files.ContainsKey(data.BundleURL)) {
					Debug.LogErrorFormat("Failed to load file({0})", data.BundleURL);
					yield break;
				}
				
				byte[] bytes = binder_.load_files[data.BundleURL];
				var bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
				
				foreach (var name in names) {
					// already have asset?
					if (effect_table.Contains(name)) {
						continue;
					}

					try{
						// The asset name is the prefab name plus ".prefab". A missing asset, or
						// one that is not a GameObject, makes gameobj null, and the access below
						// throws. The catch logs a warning and moves on to the next name.
						var obj = bundle.LoadAsset(name + ".prefab");
						var gameobj = obj as GameObject;
						
						Transform trans = gameobj.transform;
						effect_table.Add(name, trans);
						
						count ++;
					}catch {
						Debug.LogWarning("error load effect: " + name);
					}
				}
				
				// Unload(false) releases the bundle but keeps the prefabs already loaded from it.
				bundle.Unload(false);
			}

			loading_count --;
		}

		// 子供のレイヤーを設定する
		protected void SetLayer(Transform in_parent, int layer)
		{
			// Sets every descendant to layer, but not in_parent itself. It stops at any node
			// already on layer and assumes that node's subtree matches too.
			if(in_parent.gameObject.layer == layer) 
			{	// 親のレイヤーが同一の場合、子供のレイヤーも同一であるので走査を停止する
				return;
			}

			for (int i = 0; i < in_parent.childCount; ++i) {
				Transform child = in_parent.GetChild (i);
				SetLayer(child, layer);

				child.gameObject.layer = layer;
			}
		}
		#endregion

		protected virtual void OnDestroy()
		{
			// Drops references when the component is destroyed. The binder is only nulled here,
			// not disposed.
			binder_ = null;
			path_datas.Clear();
			effect_table.Clear();
			path_top = null;
			effects.Clear();
			arousal_chara_material = null;
		}

	}
}
