/*
 * Pushes render settings onto every Renderer below this object: the material render queue, and,
 * when enabled, a sorting order and the "Forward" sorting layer. OnEnable applies them once and
 * then disables the component, so the work repeats only when the component is enabled again or
 * Reset runs. ReSetQueue and ReSetSortingOrder let other code change the stored values later and
 * apply them at once. Each walk recurses depth-first through the children, so only descendants are
 * changed, never a Renderer on this object itself.
 */
namespace Academy.Common
{
	//=====================================
	/// <summary>
	/// Adjust the depth of the particle system.
	/// </summary>
	//=====================================
	public class EffectDepthSet : UnityEngine.MonoBehaviour
	{
		#region Inspector
        // Sorting order.
		[UnityEngine.SerializeField]
		private int sorting_order_;

		/// <summary>
		/// SetSortingLayer writes this value as the sortingOrder, not as a layer id. When both auto
		/// flags are set, it overrides sorting_order_ because SetSortingLayer runs last.
		/// </summary>
		[UnityEngine.SerializeField]
		private int sorting_layer_id_;

		[UnityEngine.SerializeField]
		private bool auto_sorting_order_;

		[UnityEngine.SerializeField]
		private bool auto_sorting_layer_;

        // Render queue.
		[UnityEngine.SerializeField]
		private int queue_ = 4000;
		#endregion

        /// <summary>
        /// Applies the queue again only when the value actually changes. The walk does not depend
        /// on any auto flag.
        /// </summary>
        public void ReSetQueue(int queue)
        {
            if (queue_ != queue)
            {
                queue_ = queue;

                SetQueue(transform);
            }
        }

        public void ReSetSortingOrder( int in_sorting_order )
        {
            if ( sorting_order_ != in_sorting_order )
            {
                sorting_order_ = in_sorting_order;

                // Applied even when auto_sorting_order_ is false, so callers can set the order on
                // demand.
                SetSortingOrder(transform, in_sorting_order);
            }
        }

        //==============================
        /// <summary>
        /// ソーティングオーダー再設定.
        /// </summary>
        /// <param name="in_parent"></param>
        /// <param name="in_sorting_order"></param>
        private void SetSortingOrder(UnityEngine.Transform in_parent, int in_sorting_order)
	    {
		    for (int i = 0; i < in_parent.childCount; ++i)
		    {
			    var child = in_parent.GetChild(i).transform;
                
			    SetSortingOrder(child, in_sorting_order);

			    var render = child.GetComponent<UnityEngine.Renderer>();

			    if (render != null)
			    {
				    render.sortingOrder = in_sorting_order;
			    }

		    }
	    }

        //==============================
        /// <summary>
        /// 透過順再設定.
        /// </summary>
        /// <param name="parent"></param>
        private void SetQueue(UnityEngine.Transform parent)
	    {
		    for (int i = 0; i < parent.childCount; ++i)
		    {
			    var obj = parent.GetChild(i).gameObject;
                
			    SetQueue(obj.transform);

			    var render = obj.GetComponent<UnityEngine.Renderer>();

			    if (render != null)
			    {
				    int temp_queue = queue_;
				    render.material.renderQueue = temp_queue;
			    }
		    }
	    }

        //==============================
        /// <summary>
        /// レイヤーソータリングによる描画順再設定.
        /// </summary>
        /// <param name="in_parent"></param>
        private void SetSortingLayer(UnityEngine.Transform in_parent)
	    {
		    for (int i = 0; i < in_parent.childCount; ++i)
		    {
			    var child = in_parent.GetChild(i).transform;

			    SetSortingLayer(child);

			    var render = child.gameObject.GetComponent<UnityEngine.Renderer>();

			    if (render != null)
			    {
				    render.sortingLayerName = "Forward";
				    render.sortingOrder = sorting_layer_id_;
			    }

		    }
	    }

		#region monobehaviour methods
		void OnEnable()
		{
			SetQueue(transform);

			if (auto_sorting_order_)
			{
				SetSortingOrder(transform, sorting_order_);
			}

			if (auto_sorting_layer_)
			{
				SetSortingLayer(transform);
			}

			// Disabling here makes this a one-shot setup. Enabling the component again calls
			// OnEnable and repeats the setup.
			enabled = false;
		}

		/// <summary>
		/// Reset is also the editor callback when the component is reset. It runs the same setup
		/// and leaves the component disabled.
		/// </summary>
		public void Reset()
		{
			OnEnable();
		}
		#endregion
	}
}
