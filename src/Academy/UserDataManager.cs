/*
 * Static helpers that derive player stats and skill lists from
 * AppGameData.temporary.user_data_table, and change the amethyst count on GameSystem.user. Lookups
 * by level index the table as level - 1, so row i is read as level i + 1. GetCurrentLevel and the
 * skill queries instead filter rows by their level and total_exp fields. ParameterUpdate copies
 * the stored level's row into the user's parameters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Academy.Common;

namespace Academy
{
    public class UserDataManager
    {
		public static void ParameterUpdate()
		{
			UserParameter user = GameSystem.user;
			// The level derived from exp sets only max_exp; the other stats use the stored level,
			// so the two can differ when exp and level disagree.
			int currentLevel = GetCurrentLevel( GameSystem.user.parameter.exp);
			// Zero-based row index: level 1 reads row 0.
			int userLevel = user.parameter.level - 1;

			user.parameter.max_exp = GetNextExp(currentLevel);
			user.parameter.speed = AppGameData.temporary.user_data_table[userLevel].agi;
			user.parameter.prophecy = AppGameData.temporary.user_data_table[userLevel].propecy_pow;
			user.parameter.max_friend = AppGameData.temporary.user_data_table[userLevel].max_friend;
			user.parameter.protection = AppGameData.temporary.user_data_table[userLevel].protection;
			user.battle_param.max_mp = AppGameData.temporary.user_data_table[userLevel].max_mp;
		}

		/// <summary>
		/// 使用するべき現在の経験値
		/// </summary>
		public static int GetCurrentExp(int exp, int level)
		{
			// Example: exp 150 at level 2, where row 1 has total_exp 100, gives 50.
			int current_exp = exp - AppGameData.temporary.user_data_table[level -1].total_exp;

			return current_exp;
		}

		/// <summary>
		/// サーバーで保存すべき、現在の総経験値
		/// </summary>
		public static int GetTotalExp(int exp, int level)
		{
			int total_exp = exp + AppGameData.temporary.user_data_table[level -1].total_exp;

			return total_exp;
		}


		/// <summary>
		/// 次のレベルまでに使用する値を返す
		/// </summary>
		public static int GetNextExp(int level)
		{
			int next_exp = 0;
			// Reads row level, which under the level - 1 convention is the next level's row. Past
			// the last row it returns 0; for example, level 50 in a 50-row table gives 0.
			if (AppGameData.temporary.user_data_table.Count > level)
			{
				next_exp = AppGameData.temporary.user_data_table[level].exp;
			}
			else
			{
				// 最大で止まる
				next_exp = 0;
			}

			return next_exp;
		}


		/// <summary>
		/// 現在のLvを返す
		/// </summary>
		public static int GetCurrentLevel(int exp)
		{
			List<UserDataTable> _uList = AppGameData.temporary.user_data_table
				.Where(u => u.total_exp <= exp)
				.ToList();

			// Takes the last row whose total_exp is at most exp, which relies on the table being
			// ordered by rising total_exp. An exp below every row's total_exp leaves the list
			// empty.
			int level = _uList[_uList.Count - 1].level;

			return level;
		}

		/// <summary>
		/// 現ユーザーが選択可能なスキルを返す
		/// </summary>
		public static List<int> GetSkills()
		{
			List<int> skills = new List<int>();

			// 現在のレベルまでに保有できるスキルのみ抽出し、スキル項目が存在しているものに絞る
			List<UserDataTable> _uList = AppGameData.temporary.user_data_table
				.Where(u => u.level <= GameSystem.user.parameter.level)
				.ToList();

			// Drops rows whose skills are all 0 or less; kept rows still add every entry, so a row
			// with skills {0, 12} adds both 0 and 12.
			_uList = _uList
				.Where(u => u.skills.Exists(sk => sk > 0) == true)
				.ToList();

			for (int i = 0; i < _uList.Count; i++)
			{
				List<int> rowSkills = new List<int>(_uList[i].skills);

				// ラッキースキルを除外
				if (rowSkills.Exists(x => x == 1))
				{
					// This removes 1 from a copy of the table row, so the shared row keeps it.
					rowSkills.Remove(1);
				}

				// スキル項目を追加
				for (int o = 0; o < rowSkills.Count; o++)
				{
					// Entries are appended in table order, so a skill present in several rows
					// appears more than once.
					int skillResult = rowSkills[o];
					skills.Add(skillResult);
				}
			}

			return skills;
		}


		/// <summary>
		/// 指定レベルのスキルを抽出
		/// </summary>
		public static List<int> GetSkill(int level)
		{
			// Matches the level exactly and, unlike GetSkills, keeps skill 1.
			List<int> skills = new List<int>();

			// 指定レベルで保有できるスキルのみ抽出し、スキル項目が存在しているものに絞る
			List<UserDataTable> _uList = AppGameData.temporary.user_data_table
				.Where(u => u.level == level)
				.ToList();

			_uList = _uList
				.Where(u => u.skills.Exists(sk => sk > 0) == true)
				.ToList();

			for (int i = 0; i < _uList.Count; i++)
			{
				// スキル項目を追加
				for (int o = 0; o < _uList[i].skills.Count; o++)
				{
					int skillResult = _uList[i].skills[o];
					skills.Add(skillResult);
				}
			}

			return skills;
		}


		/// <summary>
		/// スキルを全てを抽出
		/// </summary>
		public static List<int> GetAllSkills()
		{
			List<int> skills = new List<int>();

			// スキル項目が存在しているものに絞る
			List<UserDataTable> _uList = AppGameData.temporary.user_data_table;

			// ToList builds a new list, so the filter leaves the shared table unchanged.
			_uList = _uList
				.Where(u => u.skills.Exists(sk => sk > 0) == true)
				.ToList();

			for (int i = 0; i < _uList.Count; i++)
			{
				// スキル項目を追加
				for (int o = 0; o < _uList[i].skills.Count; o++)
				{
					int skillResult = _uList[i].skills[o];
					skills.Add(skillResult);
				}
			}

			return skills;
		}


		/// <summary>
		/// These amethyst helpers write GameSystem.user.item_data.amethyst directly, with no range
		/// checks.
		/// </summary>
		public static void AddAmethest(int add_amethest)
		{
			GameSystem.user.item_data.amethyst += add_amethest;
		}

		public static void UseAmethyst(int use_amethest)
		{
			GameSystem.user.item_data.amethyst -= use_amethest;
		}

		public static void SetAmethest(int amethest)
		{
			GameSystem.user.item_data.amethyst = amethest;
		}

	}
}
