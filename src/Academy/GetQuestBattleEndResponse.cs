/*
 * Holds state carried between quest battles: QuestTakeoverData records each arcana's hp, skill
 * points and carried-over skills, and BattleQuestInfo keeps the stage and the counts that
 * QUEST_isZakoBattle compares.
 */
using System;
using System.Collections.Generic;
using Academy.Common;
using Academy.Skill;

namespace Academy {
namespace GameData
{
	public class	QuestTakeoverData
	{
		public List<int>		hp = new List<int>();
		public List<int>		add_hp = new List<int>();
		public List<int>		sp = new List<int>();
		public int      mp;
		public int		prophecy_cnt;
		public List<List<Academy.Skill.SkillData>>		t_receive_skills=new List<List<Academy.Skill.SkillData>>();
		public List<List<Academy.Skill.SkillData>>		receive_skills=new List<List<Academy.Skill.SkillData>>();

		/// <summary>
		/// Each call appends one entry to hp, sp, t_receive_skills and receive_skills, so those
		/// four lists stay equal in length and in call order. Only skills accepted by
		/// SkillManager.isTakeover are kept, as clones, and a null skill list throws.
		/// </summary>
		public void		save(int hp_,int skill_point,List<Academy.Skill.SkillData> t_receive,List<Academy.Skill.SkillData> receive)
		{
			hp.Add(hp_);
			sp.Add(skill_point);
			List<Academy.Skill.SkillData> list=new List<Academy.Skill.SkillData>();	
			foreach (var r in t_receive) {
				if (!SkillManager.isTakeover(r.id, r.type))
					continue;
				list.Add(r.clone());
			}
			t_receive_skills.Add (list);
			list=new List<Academy.Skill.SkillData>();	
			foreach (var r in receive) {
				if (!SkillManager.isTakeover(r.id, r.type))
					continue;
				list.Add(r.clone());
			}
			receive_skills.Add (list);
		}
	}
	[Serializable]
	public class BattleQuestInfo
	{
		public int stage_id=-1;
		public int cnt_now;
		public int cnt_max=1;
		public string bg_movie_name = string.Empty;
		public string front_movie_name = string.Empty;
		public bool		is_roulette=true;
	}
}
}
