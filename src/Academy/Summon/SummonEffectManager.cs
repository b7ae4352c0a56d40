/*
 * Loads summon and evolution effect prefabs from asset bundles packed in a CRI cpk archive, caches
 * one Transform per prefab name, and spawns or returns instances through the scene controller's
 * object pool. LoadEffectCri drives the whole sequence: SetCRI binds the archive, SetLoadBundle
 * groups prefab names under their bundle URL in path_datas, LoadEffectAll reads each bundle in
 * turn through LoadCRI, and DisposeBinder releases the archive. Create and Despawn work only for
 * names that reached effect_table during that sequence.
 */
using static Academy.UI.ButtonTemplate;
using CRI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonEffectManager : MonoBehaviour
	{
		/// <summary>
		/// One bundle to read and the prefab names to pull from it; SetLoadBundle keeps at most one
		/// entry per BundleURL.
		/// </summary>
		public class BundlePathData
		{
			public string BundleURL;

			public List<string> AssetNames = new List<string>();
		}

		private BindModule binder_;

		private string path_top;

		private List<BundlePathData> path_datas = new List<BundlePathData>();

		/// <summary>
		/// Maps a prefab name to its loaded prefab Transform; only LoadCRI fills it, and Create
		/// clones from it.
		/// </summary>
		private Dictionary<string, Transform> effect_table = new Dictionary<string, Transform>();

		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Must finish before Create is used. Binding comes first because LoadCRI reads bundle
		/// bytes through binder_, and DisposeBinder comes last for the same reason.
		/// </summary>
		public IEnumerator LoadEffectCri()
		{
			yield return GameSystem.scene_controller.StartCoroutine(SetCRI());
			SetLoadBundle("ef_summons", "ef_summons_01");
			SetLoadBundle("ef_summons", "ef_summons_01_rare");
			SetLoadBundle("ef_summons", "ef_summons_02");
			SetLoadBundle("ef_summons", "ef_summons_02 rare");
			SetLoadBundle("ef_summons", "ef_summons_03");
			SetLoadBundle("ef_summons", "ef_summons_03 rare");
			SetLoadBundle("ef_summons", "ef_summons_04");
			SetLoadBundle("ef_summons", "ef_summons_04 rare");
			SetLoadBundle("ef_summons", "ef_summons_s_from_a");
			SetLoadBundle("ef_summons", "ef_summons_ticket");
			SetLoadBundle("ef_summons", "ef_summons_sp_from_s");
			SetLoadBundle("ef_evolution", "ef_evolution_01");
			SetLoadBundle("ef_summons_art", "ef_summons_01_art");
			SetLoadBundle("ef_summons_art", "ef_summons_03_art");
			SetLoadBundle("ef_summons_moon", "ef_summons_moon");
			SetLoadBundle("ef_summons_ss_cutin", "ef_summons_ss_cutin");
			yield return GameSystem.scene_controller.StartCoroutine(LoadEffectAll());
			DisposeBinder();
		}

		/// <summary>
		/// The URL is path_top plus bundle_name. Registering a pair twice is harmless, because the
		/// URL lookup reuses the existing entry and the name check drops duplicates. For example,
		/// "ef_summons_01" and "ef_summons_01_rare" both land in the single "ef_summons" entry.
		/// </summary>
		public void SetLoadBundle(string bundle_name, string prefab_name)
		{
			string bundleURL = path_top + bundle_name;
			BundlePathData bundlePathData = path_datas.FirstOrDefault((BundlePathData a) => a.BundleURL == bundleURL);
			if (bundlePathData == null)
			{
				bundlePathData = new BundlePathData();
				bundlePathData.BundleURL = bundleURL;
				path_datas.Add(bundlePathData);
			}
			if (!bundlePathData.AssetNames.Exists((string a) => a == prefab_name))
			{
				bundlePathData.AssetNames.Add(prefab_name);
			}
		}

		/// <summary>
		/// Each bundle is awaited before the next one starts, so bundles load strictly one at a
		/// time, in registration order.
		/// </summary>
		public IEnumerator LoadEffectAll()
		{
			foreach (BundlePathData data in path_datas)
			{
				yield return GameSystem.scene_controller.StartCoroutine(LoadEffect(data));
			}
		}

		/// <summary>
		/// Logs an error and returns null for a name that never loaded, so callers must handle
		/// null. Otherwise they get a pooled copy of the cached prefab.
		/// </summary>
		public Transform Create(string name)
		{
			if (!effect_table.ContainsKey(name))
			{
				Debug.LogErrorFormat("Failed to create effect({0}).", new object[1]
				{
					name
				});
				return null;
			}
			return GameSystem.scene_controller.PoolObjectCreate(effect_table[name]);
		}

		/// <summary>
		/// Call only after every LoadCRI has finished, since those loads read through binder_.
		/// </summary>
		public void DisposeBinder()
		{
			binder_.Dispose();
			Resources.UnloadUnusedAssets();
		}

		public void Despawn(Transform effect)
		{
			GameSystem.scene_controller.PoolDespown(effect);
		}

		protected IEnumerator LoadEffect(BundlePathData data)
		{
			yield return GameSystem.scene_controller.StartCoroutine(LoadCRI(data));
		}

		protected virtual IEnumerator SetCRI()
		{
			binder_ = new BindModule();
			string file = "SummonEffectAndroid.cpk";
			string path = BindModule.installTargetPath;
			yield return GameSystem.scene_controller.StartCoroutine(binder_.BindCpk(GameSystem.scene_controller, path, file));
		}

		protected IEnumerator LoadCRI(BundlePathData data)
		{
			// Only names not yet cached are collected. A bundle whose prefabs are all cached is
			// never read again, thanks to the early exit below.
			List<string> names = new List<string>();
			foreach (string name in data.AssetNames)
			{
				try
				{
					if (!effect_table.ContainsKey(name))
					{
						names.Add(name);
					}
				}
				catch
				{
					Debug.LogError("error assset bundle load");
				}
			}
			if (names.Count <= 0)
			{
				yield break;
			}
			yield return GameSystem.scene_controller.StartCoroutine(binder_.LoadFile(GameSystem.scene_controller, data.BundleURL));
			// A URL missing from load_files means the read failed. That bundle is skipped, and its
			// names stay out of effect_table.
			if (!binder_.load_files.ContainsKey(data.BundleURL))
			{
				Debug.LogError($"Failed to load file({data.BundleURL})");
				yield break;
			}
			byte[] bytes = binder_.load_files[data.BundleURL];
			AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
			foreach (string name in names)
			{
				if (effect_table.ContainsKey(name))
				{
					continue;
				}
				try
				{
					// Assets are looked up as the name plus ".prefab". A missing asset throws at
					// .transform and is logged as a warning, so the name stays absent and Create
					// reports it later.
					GameObject gameobj = bundle.LoadAsset<GameObject>(name + ".prefab");
					Transform trans = gameobj.transform;
					effect_table.Add(name, trans);
				}
				catch
				{
					Debug.LogWarning("error load effect: " + name);
				}
			}
			// Unloading with false frees the bundle data but keeps the loaded prefabs that
			// effect_table points to.
			bundle.Unload(unloadAllLoadedObjects: false);
		}

		/// <summary>
		/// Assigns layer to every descendant of in_parent but not to in_parent itself. The whole
		/// walk is skipped when in_parent already has that layer.
		/// </summary>
		protected void SetLayer(Transform in_parent, int layer)
		{
			if (in_parent.gameObject.layer != layer)
			{
				for (int i = 0; i < in_parent.childCount; i++)
				{
					Transform child = in_parent.GetChild(i);
					SetLayer(child, layer);
					child.gameObject.layer = layer;
				}
			}
		}
	}
}
