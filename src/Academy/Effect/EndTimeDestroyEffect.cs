/*
 * Destroys its GameObject once it has been enabled for life_time_ seconds. The count restarts each
 * time the object is enabled.
 */
using UnityEngine;

namespace Academy.Effect
{
    //===========================================
    /// <summary>
    /// 指定された時間が経つとオブジェクトを削除する.
    /// </summary>
    //===========================================
    public class EndTimeDestroyEffect : MonoBehaviour
    {

        private float current_time_;

        // 削除する時間.
        [SerializeField]
        private float life_time_ = 1.0f;

		void OnEnable()
		{
            current_time_ = 0.0f;
		}

        void Update()
        {
            // The check runs before the frame time is added, so Destroy happens one frame after
            // the count reaches life_time_. A life_time_ of 0 or less destroys on the first
            // Update.
            if( current_time_ >= life_time_)
            {
                Destroy(gameObject);
            }
            else
            {
                current_time_ += Time.deltaTime;
            }
        }
    }
}
