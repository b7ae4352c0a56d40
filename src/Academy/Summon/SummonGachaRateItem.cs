/*
 * One row of the gacha rate summary, showing a rank frame, the rate text and an optional separator
 * line, filled by a single Initialize call.
 */
using UnityEngine;

namespace Academy.Summon
{
	public class SummonGachaRateItem : MonoBehaviour
	{
		[SerializeField]
		private Transform gacha_rate_item_trans_;

		[SerializeField]
		private UISprite rank_sprite_;

		[SerializeField]
		private UILabel rate_label_;

		[SerializeField]
		private UISprite line_sprite_;

		public Transform ItemTransform => gacha_rate_item_trans_;

		public void Initialize(int rank, int appearanceId, string rate, bool draw_line)
		{
			// rank is 1-based; the sprite lookup gets rank - 1.
			rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameArcanaBkHd(rank - 1, appearanceId);
			rate_label_.text = rate;
			line_sprite_.enabled = draw_line;
		}
	}
}
