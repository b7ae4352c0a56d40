/*
 * Caches its Transform in Awake, exposed by a property hiding the inherited one.
 */
using UnityEngine;

namespace Academy
{
	public class EfffectTargetMarker : MonoBehaviour
	{
		public Transform transform { get; private set; }
		
		void Awake ()
		{
			transform = base.transform;
		}
	}
}
