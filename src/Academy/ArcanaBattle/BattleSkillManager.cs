/*
 * Gathers the distinct nonzero skill IDs used in this battle from the entered arcana and the
 * player, then runs each one's Lua script once and records which ones loaded. PreSetSkills must
 * run before PreLoadLuaSkillFile, which walks the gathered IDs. loaded_skills is shared with the
 * reserve-support loader, so a script already run is not run again. is_wait combines a manual hold
 * flag with a timed hold.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Academy.Arcana;
using Academy.GameData;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// スキル演出の管理
	/// Collects the skills of this battle and loads their production scripts before the battle,
	/// and holds the production back while a barrier break or the last shot plays.
	/// </summary>
	[AddComponentMenu("ArcanaBattle/BattleSkillManager")]
	public class BattleSkillManager : BattleObjectBase
	{
		//! スキル演出のスクリプト
		private const string skill_lua_format_ = "Skill/skill_{0:D4}.lua";

		/// <summary>
		/// Distinct nonzero skill IDs in first-seen order, filled by PreSetSkills.
		/// </summary>
		private List<int>	skill_ids_ = new List<int>();
		/// <summary>
		/// Time.time until which is_wait stays true; BarrierBreakWait only ever moves it later.
		/// </summary>
		private float		pending_end_time_;

		//! 演出を止めているか
		public bool is_pending { get; private set; }
		/// <summary>
		/// Example: BarrierBreakWait(2) at Time.time 10 keeps this true until 12, even with
		/// is_pending false.
		/// </summary>
		public bool is_wait { get { return is_pending || Time.time < pending_end_time_; } }
		//! 読み込んだスキル
		public List<int> loaded_skills { get; private set; }

		public BattleSkillManager()
		{
			loaded_skills = new List<int>();
		}

		/// <summary>
		/// この戦闘で使うスキル (味方・敵・プレイヤー)
		/// </summary>
		public void PreSetSkills()
		{
			// Clearing first lets the list be rebuilt for another battle without old IDs.
			skill_ids_.Clear();
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			foreach (BattleArcanaData arcana in ABC.battle_arcana_entry_list)
			{
				AddSkills(arcana);
			}
			foreach (int skill_id in ABC.GetPlayerSkills())
			{
				AddSkill(skill_id);
			}
		}

		public void PreLoadLuaSkillFile()
		{
			foreach (int skill_id in skill_ids_)
			{
				LoadSkillFile(skill_id);
			}
		}

		/// <summary>
		/// 控えのサポートのスキルも読み込む
		/// </summary>
		public void PreLoadLuaSkillFileOfReserveSupport()
		{
			BattleArcanaData support = AppGameData.temporary.arcana_battle_container.battle_support;
			if (support == null || support.skill_data == null)
			{
				return;
			}
			foreach (int skill_id in support.skill_data)
			{
				if (skill_id != 0)
				{
					LoadSkillFile(skill_id);
				}
			}
		}

		public void SetLuaStatPending(bool pending)
		{
			is_pending = pending;
		}

		/// <summary>
		/// バリア破壊の演出の間 (秒) 止める
		/// </summary>
		public void BarrierBreakWait(float time)
		{
			// Max keeps a longer hold that is already running: a 3 s wait at t=10 then a 1 s wait
			// at t=11 still ends at 13.
			pending_end_time_ = Mathf.Max(pending_end_time_, Time.time + time);
		}

		private void AddSkills(BattleArcanaData arcana)
		{
			if (arcana == null || arcana.skill_data == null)
			{
				return;
			}
			foreach (int skill_id in arcana.skill_data)
			{
				AddSkill(skill_id);
			}
		}

		private void AddSkill(int skill_id)
		{
			if (skill_id != 0 && !skill_ids_.Contains(skill_id))
			{
				skill_ids_.Add(skill_id);
			}
		}

		private void LoadSkillFile(int skill_id)
		{
			// Skips scripts already run, so the reserve-support preload does not rerun a skill it
			// shares with the main list.
			if (loaded_skills.Contains(skill_id))
			{
				return;
			}
			// D4 pads the ID, so skill 7 maps to Skill/skill_0007.lua under the install path.
			string path = Path.Combine(CRI.BindModule.installTargetPath, string.Format(skill_lua_format_, skill_id));
			// An ID is recorded only if the file exists and DoFile reports success, so a later
			// call can try it again.
			if (File.Exists(path) && battle_.env.DoFile(path))
			{
				loaded_skills.Add(skill_id);
			}
		}
	}
}
