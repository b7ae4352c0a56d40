/*
 * Wraps a PathologicalGames SpawnPool: PoolCreate makes the pool, PoolObjectCreate registers a
 * PrefabPool for a prefab on its first use and spawns from it, and PoolDespown hands instances
 * back.
 */
using UnityEngine;

using PathologicalGames;

namespace Academy.Common
{
	public class PoolControllerBace : MonoBehaviour {	
		
		protected SpawnPool spawn_pool_ = null;
		
		public SpawnPool		spawn_pool	{	get { return spawn_pool_; }	set { spawn_pool_=value; }	}
		
		//生成専用関数
		public void PoolCreate( string	name, GameObject	parent, bool	scale = false ){
			spawn_pool_ = PoolManager.Pools.Create(name, parent);
			spawn_pool.matchPoolScale = scale;
		}
		
		//プレハブプール追加
		public void PrefabPoolCreate( PrefabPool	prefab_pool ){
		PrefabPool
		prefab_pool_back_ = spawn_pool_.GetPrefabPool( prefab_pool.prefab );
			if(prefab_pool_back_ == null)
				spawn_pool_.CreatePrefabPool(prefab_pool);
		}
		
		//プレハブから生成
		public Transform	PoolObjectCreate( Transform in_prefab ){
			// Returns null until PoolCreate or the spawn_pool setter supplies a pool.
			if (spawn_pool_==null) {
				return null;
			}
		PrefabPool
		prefab_pool_back_ = spawn_pool_.GetPrefabPool( in_prefab );
			// Registered only the first time a prefab is seen; later calls reuse that PrefabPool.
			if(prefab_pool_back_ == null){
				PrefabPool pref_pool= new PrefabPool(in_prefab);
				spawn_pool_.CreatePrefabPool(pref_pool);
			}
			
			return spawn_pool_.Spawn(in_prefab);
		}
		public Transform	PoolObjectCreate( Transform in_prefab, Vector3 position, Quaternion rotation ){
			if (spawn_pool_==null) {
				return null;
			}
		PrefabPool
		prefab_pool_back_ = spawn_pool_.GetPrefabPool(in_prefab);
			if(prefab_pool_back_ == null){
				PrefabPool pref_pool= new PrefabPool(in_prefab);
				spawn_pool_.CreatePrefabPool(pref_pool);
			}
			
			return spawn_pool_.Spawn( in_prefab, position, rotation );
		}
		
		
		//消す
		public void PoolDespown( Transform in_prefab ) {
			if(null != spawn_pool_)
				spawn_pool_.Despawn(in_prefab);
		}
		
		//全部消して
		public virtual void AllDespown() {
			// Uses spawn_pool_ without a null check, so PoolCreate must have run.
			spawn_pool_.DespawnAll();
		}

		public virtual void OnDestroy(){
			// Only drops the reference held here.
			spawn_pool_ = null;
		}
	}
}
