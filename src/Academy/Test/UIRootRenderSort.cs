/*!
 * @file UIRootRenderSort.cs
 * @brief UIパネルの描画ソートを行う
 */
using UnityEngine;

namespace Academy.Test
{
	/// <summary>
	/// Sets the render queue of every renderer under this transform from its world z, so sorting
	/// follows depth.
	/// </summary>
	public class UIRootRenderSort : MonoBehaviour
	{
	    [SerializeField] private int depth_;

		//複数UIRootを利用する際の計算上の倍幅
		private int expansion_ = 0;
		//手動ソートの為の最低値
		private int queue_ = 3000;

		/// 同一パネル内の描画ソートをZ値から算出する
		private void SetQueue( Transform parent )
		{
			for ( int i = 0; i < parent.childCount; i++ )
			{
				var obj = parent.GetChild( i ).gameObject;
				//次の階層へ
				SetQueue( obj.transform );

				var renderer = obj.GetComponent<Renderer>();
				if ( renderer != null )
				{
					// For example, lossyScale.z 0.01 gives expansion_ 100, and a renderer at z 0.5
					// with depth_ 2 gets 3000 + 50 + 2 = 3052.
					var q = queue_ + (int)(renderer.transform.position.z * this.expansion_) + depth_;
					renderer.material.renderQueue = q;
				}
			}
		}

		/// 再描画を促進
		void OnEnable ()
		{
			if ( this.expansion_ == 0 )
			{
				// The cast truncates, so a lossyScale.z above 1 yields 0 and the value is computed
				// again on the next enable.
				this.expansion_ = (int)( 1f / transform.lossyScale.z );
			}
			SetQueue( transform );

			// The sort runs once per enable.
			enabled = false;
		}
	}
}
