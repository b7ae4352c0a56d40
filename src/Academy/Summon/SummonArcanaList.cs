/*
 * Shows one arcana: DataSet writes the suit name into the label and fills the card, and the card's
 * texture is destroyed whenever this component is disabled.
 */
namespace Academy.Summon
{
	using Arcana;
	using UnityEngine;
	using UI;

	public class SummonArcanaList : MonoBehaviour
	{
		[SerializeField]
		private UILabel arcana_suit_label_;

		[SerializeField]
		private ArcanaCard arcana_card_;

		public void DataSet(ArcanaData data)
		{
			arcana_suit_label_.text = GameSystem.arcana_manager.GetSuitData(data.suit).name;
			arcana_card_.PossessionArcanaCard(data, true);
		}

		/// <summary>
		/// テクスチャの削除.
		/// </summary>
		private void TextureReset()
		{
			arcana_card_.DestroyTexture();
		}

		void OnDisable()
		{
			TextureReset();
		}

		void OnDestroy()
		{
			arcana_card_ = null;
		}
	}
}
