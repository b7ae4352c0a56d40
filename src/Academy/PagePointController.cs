/*
 * Shows a row of page-indicator dots laid out by a UIGrid. Awake finds or creates a shared
 * "PagePoint" spawn pool, registers the dot prefab with it, and calls Setup(1). Setup returns any
 * earlier dots to the pool, spawns the requested number and lights the default dot. A dot is
 * switched by rewriting its sprite name, swapping "on" for "off" and back, so the prefab's sprite
 * name must contain one of those substrings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

namespace Academy{
  [RequireComponent(typeof(UIGrid))]
  public class PagePointController : MonoBehaviour {
    public  const string              PointPool = "PagePoint";
    public  const string              PointOn = "on";
    public  const string              PointOff = "off";

    /// <summary>
    /// The index lit after every Setup. It must be below the count Setup receives, because
    /// ChangePoint indexes the list with it directly.
    /// </summary>
    public  int                       default_index = 0;

    [SerializeField]
    private Transform                 point_prefab_ = null;

    private SpawnPool                 spawn_pool_ = null;
    private List<UISprite>            list_ = new List<UISprite>();
    public  int                       page_value{ get{ return( list_.Count );}}
    public  int                       current_page{ get; private set; }
    public  int                       prev_page{ get; private set; }

    public void Setup( int in_point_value )
    {
      // Earlier dots are despawned first, so repeated calls reuse pooled objects instead of piling
      // up children.
      foreach( UISprite point in list_ ){
        spawn_pool_.Despawn( point.transform);
      }
      list_.Clear();

      for( int i = 0; i < in_point_value; ++i ){
        var point = spawn_pool_.Spawn( point_prefab_, transform );
        // Scale is reset to one after each dot is spawned under this transform.
        point.localScale = Vector3.one;
        list_.Add( point.GetComponent<UISprite>() );
      }

      current_page = default_index;
      prev_page = default_index;
      ChangePoint( default_index );
    }

    /// <summary>
    /// Turns off the dot at prev_page and turns on the dot at in_index by substring replacement. A
    /// name with no match stays unchanged: "dot_on" becomes "dot_off", while "dot_off" is left as
    /// it is.
    /// </summary>
    private void ChangePoint( int in_index )
    {
      string old_sprite_name = list_[prev_page].spriteName;
      list_[prev_page].spriteName = old_sprite_name.Replace( PointOn, PointOff );
      prev_page = current_page;
      string new_sprite_name = list_[in_index].spriteName;
      list_[in_index].spriteName = new_sprite_name.Replace( PointOff, PointOn );
      current_page = in_index;
    }

    private void Awake()
    {
      // The pool is shared by name. The first controller creates it under the scene controller's
      // GameObject, and later controllers reuse it.
      if( !PoolManager.Pools.TryGetValue(PointPool, out spawn_pool_)){
        var manager = GameObject.FindObjectOfType<Academy.Common.SceneControllerBase>().gameObject;
        spawn_pool_ = PoolManager.Pools.Create( PointPool, manager );
        spawn_pool_.matchPoolScale = true;
      }
      // The prefab is registered only once per pool, so controllers with the same prefab share it.
      if( spawn_pool_.GetPrefabPool(point_prefab_) == null ){
        var set = new PrefabPool( point_prefab_ );
        spawn_pool_.CreatePrefabPool( set );
      }
      Setup( 1 );
    }

  }

}
