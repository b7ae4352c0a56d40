// Stand-in for PoolManager (PathologicalGames): spawn pools that instantiate a prefab or reuse a
// despawned copy, and despawn by deactivating the copy and keeping it for the next spawn.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> mPools = new Dictionary<string, SpawnPool>();

		// Adds a SpawnPool named poolName to owner; a name already in use gives null.
		public SpawnPool Create(string poolName, GameObject owner)
		{
			if (mPools.ContainsKey(poolName))
			{
				Debug.LogError(string.Format("A pool with the name '{0}' already exists.", poolName));
				return null;
			}
			SpawnPool pool = owner.AddComponent<SpawnPool>();
			pool.poolName = poolName;
			mPools[poolName] = pool;
			return pool;
		}

		public bool TryGetValue(string poolName, out SpawnPool spawnPool)
		{
			return mPools.TryGetValue(poolName, out spawnPool);
		}

		internal void Remove(SpawnPool spawnPool)
		{
			if (spawnPool.poolName != null && mPools.TryGetValue(spawnPool.poolName, out SpawnPool found) && found == spawnPool)
				mPools.Remove(spawnPool.poolName);
		}
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";
		public bool matchPoolScale = false;

		readonly List<PrefabPool> mPrefabPools = new List<PrefabPool>();
		// Every instance this pool has out.
		public List<Transform> _spawned = new List<Transform>();

		internal Transform group { get { return transform; } }

		void OnDestroy()
		{
			PoolManager.Pools.Remove(this);
		}

		public void CreatePrefabPool(PrefabPool prefabPool)
		{
			if (GetPrefabPool(prefabPool.prefab) != null)
			{
				Debug.LogWarning(string.Format("SpawnPool {0}: Prefab '{1}' is already in a PrefabPool.", poolName, prefabPool.prefab.name));
				return;
			}
			prefabPool.spawnPool = this;
			mPrefabPools.Add(prefabPool);
		}

		public PrefabPool GetPrefabPool(Transform prefab)
		{
			foreach (PrefabPool prefabPool in mPrefabPools)
				if (prefabPool.prefab == prefab) return prefabPool;
			return null;
		}

		public Transform Spawn(Transform prefab) { return Spawn(prefab, Vector3.zero, Quaternion.identity, null); }

		public Transform Spawn(Transform prefab, Transform parent) { return Spawn(prefab, parent.position, parent.rotation, parent); }

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) { return Spawn(prefab, pos, rot, null); }

		// Spawns from the prefab's pool, making one for a prefab that has none yet.
		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
		{
			PrefabPool prefabPool = GetPrefabPool(prefab);
			if (prefabPool == null)
			{
				prefabPool = new PrefabPool(prefab);
				CreatePrefabPool(prefabPool);
			}
			Transform inst = prefabPool.SpawnInstance(pos, rot);
			if (inst == null) return null;
			if (parent != null) inst.parent = parent;
			else if (inst.parent != group) inst.parent = group;
			_spawned.Add(inst);
			return inst;
		}

		public void Despawn(Transform instance)
		{
			bool despawned = false;
			foreach (PrefabPool prefabPool in mPrefabPools)
			{
				if (prefabPool.spawned.Contains(instance))
				{
					despawned = prefabPool.DespawnInstance(instance);
					break;
				}
				if (prefabPool.despawned.Contains(instance))
				{
					Debug.LogError(string.Format("SpawnPool {0}: {1} has already been despawned.", poolName, instance.name));
					return;
				}
			}
			if (!despawned)
			{
				Debug.LogError(string.Format("SpawnPool {0}: {1} was not spawned by this pool.", poolName, instance != null ? instance.name : "null"));
				return;
			}
			_spawned.Remove(instance);
		}

		public void DespawnAll()
		{
			foreach (Transform instance in new List<Transform>(_spawned)) Despawn(instance);
		}

		internal void StartCulling(PrefabPool prefabPool) { StartCoroutine(prefabPool.CullDespawned()); }
	}

	[System.Serializable]
	public class PrefabPool
	{
		public Transform prefab;
		// Kept as given; PoolManager applies it only when instances are limited, which no caller asks for.
		public int limitAmount = 100;
		public bool cullDespawned = false;
		public int cullAbove = 50;
		public int cullDelay = 60;
		public int cullMaxPerPass = 5;

		internal SpawnPool spawnPool;
		internal readonly List<Transform> spawned = new List<Transform>();
		internal readonly List<Transform> despawned = new List<Transform>();
		bool mCullingActive = false;

		public PrefabPool(Transform prefab)
		{
			this.prefab = prefab;
		}

		public int totalCount { get { return spawned.Count + despawned.Count; } }

		internal Transform SpawnInstance(Vector3 pos, Quaternion rot)
		{
			if (despawned.Count == 0) return SpawnNew(pos, rot);

			Transform inst = despawned[0];
			despawned.RemoveAt(0);
			spawned.Add(inst);
			if (pos == Vector3.zero) pos = spawnPool.group.position;
			if (rot == Quaternion.identity) rot = spawnPool.group.rotation;
			inst.position = pos;
			inst.rotation = rot;
			inst.gameObject.SetActive(true);
			return inst;
		}

		public Transform SpawnNew() { return SpawnNew(Vector3.zero, Quaternion.identity); }

		// Instantiates a new copy of the prefab, named with its running number, under the pool.
		public Transform SpawnNew(Vector3 pos, Quaternion rot)
		{
			if (pos == Vector3.zero) pos = spawnPool.group.position;
			if (rot == Quaternion.identity) rot = spawnPool.group.rotation;

			Transform inst = (Transform)Object.Instantiate(prefab, pos, rot);
			inst.name = prefab.name + (totalCount + 1).ToString("#000");
			inst.parent = spawnPool.group;
			if (spawnPool.matchPoolScale) inst.localScale = Vector3.one;
			spawned.Add(inst);
			return inst;
		}

		internal bool DespawnInstance(Transform xform)
		{
			spawned.Remove(xform);
			despawned.Add(xform);
			xform.gameObject.SetActive(false);
			if (!mCullingActive && cullDespawned && totalCount > cullAbove)
			{
				mCullingActive = true;
				spawnPool.StartCulling(this);
			}
			return true;
		}

		// Destroys despawned copies above cullAbove, cullMaxPerPass at a time, every cullDelay seconds.
		internal IEnumerator CullDespawned()
		{
			yield return new WaitForSeconds(cullDelay);
			while (totalCount > cullAbove && despawned.Count > 0)
			{
				for (int i = 0; i < cullMaxPerPass && totalCount > cullAbove && despawned.Count > 0; ++i)
				{
					Transform inst = despawned[0];
					despawned.RemoveAt(0);
					Object.Destroy(inst.gameObject);
				}
				yield return new WaitForSeconds(cullDelay);
			}
			mCullingActive = false;
		}
	}
}
