/*
 * Holds a serialized page number for the arcana status, read and written through one property.
 */
using UnityEngine;

namespace Academy.ArcanaBook
{
	public class ArcanaStatus : MonoBehaviour
	{
		[SerializeField]
		private int arcana_status_page_;

		public int arcana_status_page
		{
			get { return arcana_status_page_; }
			set { arcana_status_page_ = value; }
		}
	}
}
