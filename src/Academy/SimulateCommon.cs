/*
 * Random helpers and rules for simulated battle actions. Rand and GetRandom both draw from
 * UnityEngine.Random's one global generator, so seeding through either one reseeds it for every
 * other user.
 */
using Academy.Skill;

namespace Academy
{
	namespace ArcanaBattle
	{ 
		public class SimulateCommon
		{
			#region adv_random

			public class Rand
			{
				public int seed;
				public int count;

				public Rand(int _seed)
				{
					UnityEngine.Random.seed = _seed;
					this.seed = _seed;
				}

				// Returns a value in [0, iN).
				public int genrand_N(int iN)
				{
					return UnityEngine.Random.Range(0, iN);
				}

				//[iN1,iN2)の値を返します
				public int genrand_N(int iN1, int iN2)
				{
					return UnityEngine.Random.Range(iN1, iN2);
				}

				/// <summary>
				/// Unlike the int overloads, Unity's float Range can return the upper bound.
				/// </summary>
				public float genrand_N(float iN1, float iN2)
				{
					return UnityEngine.Random.Range(iN1, iN2);
				}
			}

			#endregion

			public static int GetRandom(int min, int max)
			{
				return UnityEngine.Random.Range(min, max);
			}
			public static int GetRandom(int min, int max, int seed_num)
			{
				UnityEngine.Random.seed = seed_num;

				return GetRandom(min, max);
			}
			public static int GetTargetType(int index, SkillData skill)
			{
				int target = 0;

				// Index 5 gives 1 and 6 gives 2. Any other index below 4 gives 1 for a self or
				// ally skill and 2 for any other skill, and the reverse holds from 4 up. For
				// example, index 2 with a skill that is neither self nor ally gives 2.
				if (index == 5)
					target = 1;
				else if (index == 6)
					target = 2;
				else if (SkillManager.IsSelfSkill(skill) || skill.target_ally)
				{
					if (index < 4)
						target = 1;
					else
						target = 2;
				}
				else
				{
					if (index < 4)
						target = 2;
					else
						target = 1;
				}

				return target;
			}

			public static float GetManageProbability(int action_prob, int reaction_prob)
			{
				float command_probability = 0.0f;

				// A non-zero reaction chance always wins: (30, 0) gives 30 and (30, 50) gives 50;
				// a zero sum returns 0.
				if (action_prob + reaction_prob == 0)
				{
					return command_probability;
				}

				if (reaction_prob == 0)
					command_probability = action_prob;
				else
					command_probability = reaction_prob;

				return command_probability;
			}
		}
	}
}
