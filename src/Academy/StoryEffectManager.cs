/*
 * Creates UI effect instances from a single prefab and parents them under a shared root. A
 * template Transform is looked up by name in a serialized list. Each new StoryEffectObject is
 * given this manager and then starts loading: from the template if one was found, otherwise from
 * an asset bundle that effects cache in asset_bundle_list_ by file name. The manager also supplies
 * the three render-queue depths that effects use. On disable it unloads every cached bundle and
 * destroys the effects held in effect_list_.
 */
using Academy.Common;
using Academy.UI;
using System.Collections.Generic;
using UnityEngine;

// エフェクト管理クラス(小規模:UI系)
namespace Academy
{
	namespace Story
	{
		public class StoryEffectManager : MonoBehaviour
		{
			[SerializeField] private Transform				effect_parent_;		// エフェクト親参照
			[SerializeField] private StoryEffectObject		prefab_;			// プレハブ参照
			[SerializeField] private List<Transform>		effects_;			// エフェクト群

			[SerializeField] private int depth_forefront_	= 3010;
			[SerializeField] private int depth_front_		= 3008;
			[SerializeField] private int depth_back_		= 3000;

			public Transform effect_root { get { return effect_parent_; } }
			public int depth_forefront { get { return depth_forefront_; } }
			public int depth_front { get { return depth_front_; } }
			public int depth_back { get { return depth_back_; } }

			// 参照エフェクトオブジェクト配列
			private List<StoryEffectObject> effect_list_ = new List<StoryEffectObject>();


			// エフェクトの作成
			public StoryEffectObject CreateEffect( string target_effect_name )
			{
				StoryEffectObject	new_effect		= null;
				// Null when no name matches; LoadEffect then falls back to loading from an asset
				// bundle.
				Transform			target_effect	= GetEffect( target_effect_name );
				

				new_effect = Instantiate( prefab_ ) as StoryEffectObject;
				// LoadEffect activates the effect again to run its load.
				new_effect.gameObject.SetActive( false );


				// トランスフォーム取得
				Transform t = new_effect.transform;
				
				// エフェクトを親に設定
				t.parent		= effect_parent_;
				// パラメータを設定
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale	= Vector3.one;

				// エフェクト初期化
				new_effect.Initialize( this );
				// Initialize must come first, because the load coroutine waits until the effect
				// has its manager.
				new_effect.LoadEffect( target_effect_name, target_effect );

				return new_effect;
			}

			private Transform GetEffect( string target_effect_name )
			{
				Transform target_effect = null;

				foreach ( Transform current in effects_ )
				{
					// The first entry whose GameObject name matches wins, and null entries are
					// skipped.
					if ( current != null && current.name == target_effect_name )
					{
						target_effect = current;
						break;
					}
				}

				return target_effect;
			}



			/// <summary>
			/// Shared by all effects and keyed by effect file name, so a bundle that is already
			/// stored is not loaded again.
			/// </summary>
			public Dictionary< string, AssetBundle > asset_bundle_list_ = new Dictionary< string, AssetBundle >();

			// OnDestroy
			public void OnDestroy()
			{
				effect_parent_	= null;
				prefab_			= null;
				effects_.Clear();
			}


			// OnDisable
			private void OnDisable()
			{
				foreach ( AssetBundle current in asset_bundle_list_.Values )
				{
					// Unload(true) also destroys assets loaded from the bundle, which affects
					// effects still using them.
					current.Unload( true );
				}

				asset_bundle_list_.Clear();

				StoryEffectObject current_instance = null;

				for ( int i = 0; i < effect_list_.Count; i++ )
				{
					current_instance = effect_list_[ i ];

					if ( current_instance != null ) 
					{
						GameObject.Destroy( current_instance.gameObject );
					}
				}

				effect_list_.Clear();
			}
		}
	} // Story
} // Academy
