/*
 * Counts down a lifetime set by SetTime. Once it runs out, the transform goes to push_end, or to
 * the scene controller's pool when push_end is not set.
 */
using UnityEngine;

namespace Academy.Effect
{
	//===========================================
	/// <summary>
	/// 指定された時間が経つとインスタンスをPoolに返す.
	/// </summary>
	//===========================================
	public class EndTimeDespawnEffect : MonoBehaviour
	{
		
		/// <summary>
		/// Starts at 0, so without a SetTime call the object is returned on its first Update.
		/// </summary>
		private float life_time_;

		public delegate void PushDelegate(Transform trans);

		//================================
        /// <summary>
        /// プッシュ時のデリゲート.
        /// </summary>
		public PushDelegate push_end { get; set; }

		//================================
		/// <summary>
		/// 寿命をセットする.
		/// </summary>
		/// <param name="life_time"></param>
		public void SetTime(float life_time)
		{
			life_time_ = life_time;
		}

		void Update()
		{
			life_time_ -= Time.deltaTime;

			// The check repeats every frame while the component stays active and the time stays at
			// or below zero.
			if (life_time_ <= 0.0f)
			{
				if( push_end != null )
				{
					push_end(transform);
				}
				else
				{
					GameSystem.scene_controller.PoolDespown(transform);
				}
			}
		}
	}
}
