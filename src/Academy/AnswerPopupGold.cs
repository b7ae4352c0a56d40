/*
 * Lets the player choose a gold bet on an AnswerDrumRoll. The top limit comes from the player's
 * level and is also held to the gold they own. Update pulls the reels back down each frame
 * whenever they pass that limit. GoldDataSet must run before BedGoldDefault or the bet-max button,
 * since the limit starts at 0.
 */
using UnityEngine;
using GameTextBank;

namespace Academy
{
namespace Prophecy
{
	/// <summary>
	/// 賭けゴールド数の処理
	/// </summary>
	public class AnswerPopupGold : MonoBehaviour
	{
		// 賭けゴールド最大値
		private const int LimitMaxGoldNum = 99999;

		[SerializeField]
		private GameObject gold_base_object_ = null;
		[SerializeField]
		private UI.ButtonTemplate ok_button_ = null;
		[SerializeField]
		private UI.ButtonTemplate no_button_ = null;
		[SerializeField]
		private UI.ButtonTemplate bet_max_button_ = null;
		[SerializeField]
		private UI.ButtonTemplate bet_clear_button_ = null;
		
		[SerializeField]
		private Common.SpriteNumber gold_max_num_ = null;

		[SerializeField]
		private AnswerDrumRoll drum_roll_ = null;

		private int max_gold_num_ = 0;

		private void Start()
		{
			bet_max_button_.SetDelegate(BetMaxButton);
			bet_clear_button_.SetDelegate(BetClearButton);
		}

		private void Update()
		{
			// Checked every frame, so any spin above the limit is pushed back to it.
			if (drum_roll_.GetDrumNum() > max_gold_num_)
			{
				drum_roll_.DrumNumSet(max_gold_num_);
			}
		}

		public void GoldDataSet()
		{
			max_gold_num_ = CalcMaxGold(GameSystem.user.parameter.level);

			int level_max_gold = max_gold_num_;

			// The bet limit is the smaller of the level cap and the money owned, but the sprite
			// number shows the level cap alone.
			if (max_gold_num_ > GameSystem.user.item_data.money)
			{
				max_gold_num_ = GameSystem.user.item_data.money;
			}

			gold_max_num_.SetNum(level_max_gold);

			gold_max_num_.SetDepth(7);
		}

		public void ButtonDelegateSet(UI.ButtonTemplate.DelegateFlag ok_mathod, UI.ButtonTemplate.DelegateFlag no_method)
		{
			ok_button_.SetDelegate(ok_mathod);
			no_button_.SetDelegate(no_method);
		}


		public int GetBetDrumNum()
		{
			return drum_roll_.GetDrumNum();
		}
		public void BedGoldDefault()
		{
			drum_roll_.DrumNumSetImmediate(max_gold_num_);
		}

		public void BetGoldReset()
		{
			BedGoldDefault();
		}

		public void ClearBetGold()
		{
			drum_roll_.DrumNumSet(0);
		}

		public void SetGoldActive(bool active)
		{
			// Hiding scales the base to zero and moves all buttons and the drum out of the input
			// layer; showing undoes both.
			if(active)
			{
				gold_base_object_.transform.localScale = Vector3.one;
				ok_button_.ResetLayer();
				no_button_.ResetLayer();
				bet_max_button_.ResetLayer();
				bet_clear_button_.ResetLayer();
				drum_roll_.ResetLayer();
			}
			else
			{
				gold_base_object_.transform.localScale = Vector3.zero;
				ok_button_.OutLayer();
				no_button_.OutLayer();
				bet_max_button_.OutLayer();
				bet_clear_button_.OutLayer();
				drum_roll_.OutLayer();
			}

			gold_base_object_.SetActive(active);
		}


		private void BetMaxButton(int flag)
		{
			drum_roll_.DrumNumSet(max_gold_num_);
		}

		private void BetClearButton(int flag)
		{
			ClearBetGold();
		}

		/// <summary>
		/// Level情報から最大ベットゴールド値を計算する
		/// </summary>
		private int CalcMaxGold(int level)
		{
			int ret_gold = 0;
			int temp_num = 0;
			int over_num;
			
			// level100までは100
			GameTextBank.TextTable game_text = GameTextList.GetTable("Prophecy", "BET_COEFFICIENT_100_OR_UNDER");
			if(int.TryParse(game_text.text, out temp_num) == false)
			{
				temp_num = 100;
			}
			
			// With the table values missing, level 50 gives 50*100=5000 and level 120 gives
			// (20*25)+100*100=10500.
			if(level <= 100)
			{
				ret_gold = level * temp_num;
			}
			else
			{
				// 100コエ
				over_num = 3;
				if(int.TryParse(GameTextList.GetTable("Prophecy", "BET_COEFFICIENT_100_OVER").text, out over_num) == false)
				{
					over_num = 25;
				}
				
				ret_gold = ((level - 100) * over_num) + 100 * temp_num;
			}
			
			// The result is kept between 0 and 99999.
			return Mathf.Clamp(ret_gold, 0, LimitMaxGoldNum);
		}
	}
}
}
