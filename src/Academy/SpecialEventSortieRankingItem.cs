/*
 * Fills one sortie-ranking row from an arcana id. It looks up the arcana, its suit name and its
 * week sprite through the arcana manager, then shows the suit and arcana name together with the
 * rate string.
 */
using UnityEngine;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventSortieRankingItem : SpecialEventRankingItemBase
		{
			/// <summary>
			/// 曜日絵.
			/// </summary>
			[SerializeField]
			UISprite week_sprite_;

			/// <summary>
			/// 名前文字.
			/// </summary>
			[SerializeField]
			UILabel name_label_;

			/// <summary>
			/// 出陣率文字.
			/// </summary>
			[SerializeField]
			UILabel value_label_;

			public void Setup(MonoBehaviour mono, bool visible_icon, int arcana_id, string rate, int rank)
			{
				Academy.Arcana.ArcanaData arcana = GameSystem.arcana_manager.GetArcanaData(arcana_id);
				string arcana_name = arcana.name;
				string suit_name = GameSystem.arcana_manager.GetSuitData(arcana.suit).name;
				string week_type = GameSystem.arcana_manager.GetArcanaWeekSpriteName(arcana.week_type);

				// Both branches set the same sprite and text. SetupRank's result only picks the
				// font size: 28 when it returns true, 25 otherwise.
				if (SetupRank(mono, rank))
				{
					week_sprite_.spriteName = week_type;
					name_label_.text = suit_name + " " + arcana_name;
					value_label_.text = rate;
					name_label_.fontSize = 28;
					value_label_.fontSize = 28;
				}
				else
				{

					week_sprite_.spriteName = week_type;
					name_label_.text = suit_name + " " + arcana_name;
					value_label_.text = rate;
					name_label_.fontSize = 25;
					value_label_.fontSize = 25;

				}
			}
		}
	}
}
