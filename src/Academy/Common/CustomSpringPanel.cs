using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Pulls a pooled list (BaseList) back inside its scroll range [0, scroll_max] once it has
	/// been dragged past either end, moving the panel and its clip offset together as NGUI's
	/// SpringPanel does. The list turns it off while a row handles its own input.
	/// </summary>
	[RequireComponent( typeof( UIPanel ) )]
	public class CustomSpringPanel : MonoBehaviour
	{
		[SerializeField] private float strength_ = 8f;

		private UIPanel panel_;
		private float scroll_max_;

		/// <summary>
		/// The lowest point the list may scroll to; below 0 counts as 0.
		/// </summary>
		public float scroll_max
		{
			get { return scroll_max_; }
			set { scroll_max_ = Mathf.Max( 0f, value ); }
		}

		void Awake()
		{
			panel_ = GetComponent<UIPanel>();
		}

		void Update()
		{
			Vector3 before = transform.localPosition;
			float target = Mathf.Clamp( before.y, 0f, scroll_max_ );
			if( before.y == target )
			{
				return;
			}

			// Eases toward the nearest end; within a hundredth of it, snaps there.
			Vector3 after = before;
			after.y = Mathf.Lerp( before.y, target, 1f - Mathf.Exp( -strength_ * Time.deltaTime ) );
			if( Mathf.Abs( after.y - target ) < 0.01f )
			{
				after.y = target;
			}
			transform.localPosition = after;

			Vector2 offset = panel_.clipOffset;
			offset.y -= after.y - before.y;
			panel_.clipOffset = offset;
		}

		void OnDestroy()
		{
			panel_ = null;
		}
	}
}
