using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// The spinning "now loading" mark; it turns while its object is active.
	/// </summary>
	public class LoadingIcon : MonoBehaviour
	{
		[SerializeField]
		private float rotate_speed_ = -360.0f;	// 度/秒

		void Update()
		{
			transform.Rotate(0.0f, 0.0f, rotate_speed_ * Time.deltaTime);
		}
	}
}
