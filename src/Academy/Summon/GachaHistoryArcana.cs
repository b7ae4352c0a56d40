/*
 * Fills one pooled history line with the summon type and an arcana's suit, name and rank sprite,
 * clearing labels and hiding the rank when a lookup fails.
 */
using UnityEngine;
using System.Collections.Generic;
using API;


namespace Academy.Summon
{
	public class GachaHistoryArcana : MonoBehaviour
	{
		[SerializeField]
		private UILabel type_ = null;
		[SerializeField]
		private UILabel suit_ = null;
		[SerializeField]
		private UILabel name_ = null;
		[SerializeField]
		private UISprite rank_ = null;

		// ガチャ種別を示す文字列へのパス
		private static Dictionary<string, string> kGachaTypeLabel = new Dictionary<string, string> (5)
		{
			{"normalGacha" , "SUMMON_HISTORY_TYPE_NORMAL"},
			{"rareGacha" , "SUMMON_HISTORY_TYPE_ORACLE"},
			{"artemisGacha" , "SUMMON_HISTORY_TYPE_ARTEMIS"},
			{"limitedGacha" , "SUMMON_HISTORY_TYPE_LIMITED"},
			{"guardianGacha" , "SUMMON_HISTORY_TYPE_GUARDIAN"}
		};

		public void Init(string gachaType, GachaHistoryArcanaData data)
		{
			string gachaLavelPath = string.Empty;
			if(null != gachaType && kGachaTypeLabel.TryGetValue(gachaType, out gachaLavelPath))
			{
				string gachaLavel = string.Empty;
				GameTextBank.GameTextList.GetText( "Summon", gachaLavelPath, ref gachaLavel );
				type_.text = gachaLavel;
			}
			else
			{
				type_.text = string.Empty;
			}

			// Missing arcana data blanks the suit and name and hides the rank sprite, because a
			// pooled row may still show a previous entry.
			Arcana.ArcanaData arcana_data = GameSystem.arcana_manager.GetDictionaryArcana( data.arcanaId );
			if ( null != arcana_data )
			{
				GameData.SuitData suit_data = GameSystem.arcana_manager.GetSuitData( arcana_data.suit );
				if ( null != suit_data )
				{
					suit_.text = suit_data.name;
				}
				else
				{
					suit_.text = string.Empty;
				}
				name_.text = arcana_data.name;

				//  ランクスプライトの取得
				rank_.gameObject.SetActive(true);
				// The rank sprite is reactivated here because a reused row may have had it hidden.
				rank_.spriteName = GameSystem.arcana_manager.GetSpriteNameArcanaBkHd( arcana_data.rank, arcana_data.appearance_id );
			}
			else
			{
				suit_.text = string.Empty;
				name_.text = string.Empty;
				rank_.gameObject.SetActive(false);
			}
		}
	}
}
