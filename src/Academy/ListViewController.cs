/*
 * Builds a scrollable NGUI list by spawning a fixed number of copies of a prefab into a grid and
 * keeping the T component of each, in order. Entry picks where instances come from: either the
 * assigned scene controller's pooling or a SpawnPool this object creates for itself. CreateObject
 * then spawns from that same source.
 */
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Academy.Common;

namespace Academy
{
    /// <summary>
    /// List view controller.
    /// </summary>
	[RequireComponent(typeof(UIScrollView))]
	[RequireComponent(typeof(UIGrid))]
	public class ListViewController<T> : MonoBehaviour where T : MonoBehaviour
	{
        /// <summary>
        /// シーンコントローラー
        /// </summary>
        [SerializeField]
		private SceneControllerBase scene_controller_ = null;

		/// <summary>
		/// リスト表示するオブジェクト.
		/// </summary>
		[SerializeField]
		private Transform list_object_prefab_ = null;

		/// <summary>
		/// 作成するリストの数
		/// </summary>
		[SerializeField]
		private int create_size_ = 1;

        /// <summary>
        /// UIグリッド
        /// </summary>
		[SerializeField]
		private UIGrid ui_grid_ = null;

        /// <summary>
        /// 表示する深度のオフセット
        /// </summary>
		[SerializeField]
		private int depth_offset_ = 0;

		// スプールプール
		private SpawnPool spawn_pool_ = null;

		// List
		private List<T> list_ = new List<T>();

		// 深度のオフセット
		public int depth_offset
		{
			get { return depth_offset_; }
			set { depth_offset_ = value; }
		}

		// 作成するリストの数
		public int create_size
		{
			get { return create_size_; }
			set { create_size_ = value; }
		}

		// 作成したリストオブジェクト
		public List<T> list
		{
			get { return list_; }
		}

		// スクロールビュー
		public UIScrollView ui_scroll_view
		{
			get; private set;
		}

		// グリッド
		public UIGrid ui_grid
		{
			get { return ui_grid_; }
		}

        /// <summary>
        /// 初期化（決め初回限り呼ぶ）
        /// </summary>
        public void Entry()
        {
            ui_scroll_view = GetComponent<UIScrollView>();

            PrefabPool list_pool = new PrefabPool(list_object_prefab_);

            // With a scene controller, the pool is registered there; otherwise a pool named after
            // the type and this object's name is created under this object.
            if (null != scene_controller_)
            {
                scene_controller_.PrefabPoolCreate(list_pool);
            }
            else
            {
                spawn_pool_ =
                    PoolManager.Pools.Create(GetType().Name + "_" + gameObject.name, gameObject);

                spawn_pool_.matchPoolScale = true;
                spawn_pool_.CreatePrefabPool(list_pool);
            }

            CreateObject();
            // The scroll view is reset only after the children exist, so its position reflects the
            // filled grid.
            ui_scroll_view.ResetPosition();
        }

        /// <summary>
        /// リスト用のオブジェクトを作成する
        /// </summary>
        private void CreateObject()
        {
            // A create_size_ of zero or less spawns nothing; each further Entry call appends
            // another create_size_ items to list_.
            for (var create_count = 0; create_count < create_size_; ++create_count)
            {
                Transform instance = null;
                T component = null;

                if( null != scene_controller_ )
                {
                    instance = scene_controller_.PoolObjectCreate(list_object_prefab_);
                    component = instance.GetComponent<T>();
                }
                else
                {
                    instance = spawn_pool_.Spawn(list_object_prefab_);
                    // Only locally pooled instances get a UIDragScrollView added here.
                    instance.gameObject.AddComponent<UIDragScrollView>();
                    component = instance.GetComponent<T>();
                }

                // list_ order matches the order children are added to the grid; a prefab without T
                // adds null.
                ui_grid_.AddChild(instance);
                list_.Add(component);
            }
        }
    }
}
