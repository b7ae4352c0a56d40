/*
 * Fills one recommended-arcana row. It takes a card from the pool, places it under card_top_, and
 * shows the arcana for the given id with its suit's pickup effect. It then writes the suit and
 * arcana names into the two labels; end and destroy do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Common;
using Academy.Arcana;
using Academy.GameData;

namespace Academy
{
	namespace ArcanaBattle
	{
		namespace BattleSelect
		{
			public class RecommendArcanaListItem: MonoBehaviour
			{
				[SerializeField]
				private Transform card_prefab_;
				[SerializeField]
				private Transform card_top_;
				[SerializeField]
				private UILabel suit_label_;
				[SerializeField]
				private UILabel name_label_;

				//--------------------------------------------------
				// 起動
				//--------------------------------------------------
				public IEnumerator start(int suit_id)
				{
					//-------------------------
					// 生成
					Transform obj = GameSystem.scene_controller.PoolObjectCreate(card_prefab_);
					obj.parent = card_top_;
					obj.localScale = Vector3.one;
					obj.localPosition = Vector3.zero;

					//-------------------------
					// アルカナを生成
					ArcanaButton arcana = obj.GetComponent<ArcanaButton>();

                    // The parameter is the key into arcana_data, and the suit is looked up from
                    // the arcana's own suit field.
                    BattleArcanaData data = GameSystem.arcana_manager.arcana_data[suit_id];
					arcana.SetData(data, false, false);

					SuitData suit = GameSystem.arcana_manager.GetSuitData(data.suit);
					List<int> pickup_suits = new List<int>();
					// A list holding only this arcana's suit is passed, so the card's pickup check
					// runs against that one suit.
					pickup_suits.Add(suit.id);
					arcana.CheckPickupEffect(pickup_suits);

					// 選択中エフェクトが存在するので、非表示に
					ArcanaBattleSelectButton select_arcana = obj.GetComponent<ArcanaBattleSelectButton>();
					// The card prefab must carry both ArcanaButton and ArcanaBattleSelectButton,
					// since neither lookup is checked for null.
					select_arcana.SetRest();
					select_arcana.RestView(false);

					//-------------------------
					// ラベルを設定
					suit_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Battle", "MAJOR_RECOMMENDARCANA_SUIT").text, suit.name);
					name_label_.text = string.Format(GameTextBank.GameTextList.GetTable("Battle", "MAJOR_RECOMMENDARCANA_NAME").text, data.name);

					yield return 0;
				}

				//--------------------------------------------------
				// 終了
				//--------------------------------------------------
				private void end()
				{

				}

				//--------------------------------------------------
				// 開放
				//--------------------------------------------------
				public void destroy()
				{

				}
			}
		}
	}
}
