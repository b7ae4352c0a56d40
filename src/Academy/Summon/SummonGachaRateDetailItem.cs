/*
 * Fills one row of the gacha rate detail list: attribute icon, suit and arcana name, rank frame,
 * rate text, separator line and an attribute particle flash. The popup calls Initialize once per
 * row, then calls SetDisplayAttributeEffect every frame with the renderers cached here, so the
 * flash is drawn only while the row sits inside the visible band.
 */
using Academy.GameData;
using UnityEngine;

namespace Academy.Summon
{
	public class SummonGachaRateDetailItem : MonoBehaviour
	{
		[SerializeField]
		private Transform gacha_rate_detail_item_trans_;

		[SerializeField]
		private UISprite attribute_sprite_;

		[SerializeField]
		private GameObject ef_battle_week_flash_;

		[SerializeField]
		private UILabel arcana_name_label_;

		[SerializeField]
		private UISprite rank_sprite_;

		[SerializeField]
		private UILabel rate_label_;

		[SerializeField]
		private UISprite line_sprite_;

		/// <summary>
		/// Filled by Initialize and null before it, which makes SetDisplayAttributeEffect do
		/// nothing.
		/// </summary>
		private ParticleSystemRenderer[] attribute_renderer_list_;

		public Transform ItemTransform => gacha_rate_detail_item_trans_;

		public void Initialize(int arcanaId, int attribute_id, string arcana_name, int rank, int appearanceId, string rate, bool enable_line = true, bool active_attribute_effect = false)
		{
			SuitData suitData = GameSystem.arcana_manager.GetSuitData(GameSystem.arcana_manager.GetSuit(arcanaId));
			attribute_sprite_.spriteName = GetSpriteNameAttribute(attribute_id);
			SetActiveAttributeEffect(active_attribute_effect);
			// When the suit lookup returns null, the suit part of the formatted name is left
			// empty.
			arcana_name_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Summon", "SUMMON_GACHA_RATE_DISP_ARCANA").text, (suitData != null) ? suitData.name : string.Empty, arcana_name);
			// rank is 1-based, while the sprite lookup takes a 0-based index: rank 3 becomes 2.
			rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameArcanaBkHd(rank - 1, appearanceId);
			rate_label_.text = rate;
			if (line_sprite_.enabled != enable_line)
			{
				line_sprite_.enabled = enable_line;
			}
			// Includes inactive renderers so they are found even when the flash object has just
			// been switched off above.
			attribute_renderer_list_ = ef_battle_week_flash_.GetComponentsInChildren<ParticleSystemRenderer>(includeInactive: true);
		}

		public void DisableLineSprite()
		{
			if (line_sprite_.enabled)
			{
				line_sprite_.enabled = false;
			}
		}

		/// <summary>
		/// Attribute 3 gives "week2_03" and attribute 7 gives "week2_00". Any id outside 1 to 7
		/// yields an empty sprite name.
		/// </summary>
		private string GetSpriteNameAttribute(int attribute_id)
		{
			switch (attribute_id)
			{
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
			case 6:
				return $"week2_0{attribute_id}";
			case 7:
				return $"week2_0{0}";
			default:
				return string.Empty;
			}
		}

		public void SetActiveAttributeEffect(bool is_active)
		{
			if (ef_battle_week_flash_.activeSelf != is_active)
			{
				ef_battle_week_flash_.SetActive(is_active);
			}
		}

		/// <summary>
		/// Switching the object off and then on restarts its particles.
		/// </summary>
		public void RedisplayAttributeEffect()
		{
			SetActiveAttributeEffect(is_active: false);
			SetActiveAttributeEffect(is_active: true);
		}

		/// <summary>
		/// Toggles renderers only, leaving the flash object's active state alone, so the effect can
		/// be hidden without being restarted.
		/// </summary>
		public void SetDisplayAttributeEffect(bool is_disp)
		{
			if (attribute_renderer_list_ == null)
			{
				return;
			}
			ParticleSystemRenderer[] array = attribute_renderer_list_;
			foreach (ParticleSystemRenderer particleSystemRenderer in array)
			{
				if (particleSystemRenderer.enabled != is_disp)
				{
					particleSystemRenderer.enabled = is_disp;
				}
			}
		}
	}
}
