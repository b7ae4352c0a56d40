/*
 * Sets up the rank display of a ranking row. Ranks up to 3 show an event-specific icon, loaded
 * asynchronously. Other ranks show formatted text with a smaller font.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.SpecialEvent
{
	public class SpecialEventRankingItemBase : MonoBehaviour
	{
		/// <summary>
		/// Both values are zero-padded to two digits. For example, event 8 and rank 1 give
		/// "Events_08_rank_00.png", because the rank slot receives rank minus one.
		/// </summary>
		private const string TOP3RANK_ICON_FILENAME_FMT = "Events_{0:00}_rank_{1:00}.png";
		protected const int TOP3RANK_FONTSIZE = 28;
		protected const int LESSOR4RANK_FONTSIZE = 25;

		#region SerializeFeald
		[SerializeField]
		private SetBinderTexture top_icon_;
		
		[SerializeField]
		private UILabel rank_label_;
		#endregion
		
		private bool is_ready_ = false;

		public bool is_ready
		{
			get {return is_ready_;}
		}
		
		/// <summary>
		/// Returns whether the rank took the icon path; any rank up to 3, including zero or
		/// negative, does. is_ready stays false until the icon texture has loaded and is true at
		/// once for text ranks.
		/// </summary>
		protected bool SetupRank(MonoBehaviour mono, int rank)
		{
			bool is_top3 = (rank <= 3);
			is_ready_ = (is_top3 == false);

			// The cast throws InvalidCastException if the current scene controller is not a
			// SpecialEventController.
			var controller = (SpecialEventController)GameSystem.scene_controller;

			if(is_top3 == true)
			{
				string icon_name = string.Format(TOP3RANK_ICON_FILENAME_FMT, controller.event_number, rank - 1);
				mono.StartCoroutine(top_icon_.LoadTexture(icon_name, p => {p.Apply(); is_ready_ = true;}, mono));
				rank_label_.text = string.Empty;
				rank_label_.fontSize = TOP3RANK_FONTSIZE;
			}
			else
			{
				string fmt = controller.GetEventTextBack("EVENT_EXAMINE_SORTIE_RANK_UINT_FMT");
				rank_label_.text = string.Format(fmt, rank);
				rank_label_.fontSize = LESSOR4RANK_FONTSIZE;
			}

			return is_top3;
		}
	}
}
