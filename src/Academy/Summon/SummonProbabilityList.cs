/*
 * Shows one rank row of the summon rate table by setting a sprite looked up from the rank and
 * appearance id and writing the rate text into a label.
 */
using UnityEngine;
/**
	@brief 確率表示用リストアイテム
*/

namespace Academy.Summon
{
public class SummonProbabilityList : MonoBehaviour
{
	[SerializeField] UISprite	rank_sprite_		= null;	/// ランク
	[SerializeField] UILabel	prob_label_			= null;	/// 確率表示

	/// 各ランクの確率表示
	public void RankProbabilityData(int rank, int appearanceId, string probability)
	{
		rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameArcanaBkHd(rank, appearanceId);
		prob_label_.text = probability;
	}	
}
}
