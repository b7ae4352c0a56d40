/*
 * Lays out one history entry: a dated title followed by one pooled arcana row per result and,
 * unless it is the last entry, a pooled separator line. Init releases previous children first so
 * pooled reuse starts clean, and GetOffsetY reports the height the caller adds to stack the next
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;
using API;


namespace Academy.Summon
{
	public class GachaHistoryItem : MonoBehaviour
	{
		/// <summary>
		/// Vertical step per line; the title takes slot 0 and arcana rows take the slots after it.
		/// </summary>
		private const float kOffsetY = -44.0f;
		private const float kLineHight = -32.0f;

		[SerializeField]
		private UILabel title_ = null;
		[SerializeField]
		private GachaHistoryArcana arcana_ = null;
		[SerializeField]
		private Transform line_prefab_ = null;

		private Transform line_ = null;
		private List<GachaHistoryArcana> arcana_list_ = new List<GachaHistoryArcana>();
		
		public void Init(GachaHistoryData data, bool is_last)
		{
			// Releases rows from any earlier use before building new ones.
			Despawn();

			int index = 0;

			System.DateTime local_time;
			if(!System.DateTime.TryParse(data.date, out local_time))
			{
				// An unparseable date falls back to the current local time rather than leaving the
				// title blank.
				local_time = System.DateTime.Now;
			}
			string week = Common.TimeUtility.GetWeekToString(local_time.DayOfWeek);
			if(string.IsNullOrEmpty(week))
			{
				title_.text = local_time.ToString("yyyy/MM/dd HH:mm");
			}
			else
			{
				// The braces and 0 pass through the date pattern unchanged, and string.Format then
				// puts the weekday text between the parentheses.
				title_.text = string.Format(local_time.ToString("yyyy/MM/dd({0}) HH:mm"), week);
			}
			title_.transform.localPosition = new Vector3(0.0f, kOffsetY * index++, 0.0f);

			if(null != data.arcana && 0 < data.arcana.Count)
			{
				foreach(var it in data.arcana)
				{
					Transform obj = GameSystem.scene_controller.PoolObjectCreate(arcana_.transform);
					obj.parent = transform;
					// Example: with two arcana the rows sit at y = -44 and -88, offset left by
					// 250.
					obj.localPosition = new Vector3(-250.0f, kOffsetY * index++, 0.0f);
					obj.localRotation = Quaternion.identity;
					obj.localScale = Vector3.one;
					obj.gameObject.SetActive(true);

					GachaHistoryArcana arcana = obj.GetComponent<GachaHistoryArcana>();
					arcana.Init(data.gachaType, it);
					arcana_list_.Add(arcana);
				}
			}

			// 末尾じゃないならセペレーターを張る
			if(!is_last)
			{
				line_ = GameSystem.scene_controller.PoolObjectCreate(line_prefab_);
				line_.parent = transform;
				// Example: two rows put the separator at 2 × -44 - 32 = -120.
				line_.localPosition = new Vector3(0.0f, arcana_list_.Count * kOffsetY + kLineHight, 0.0f);
				line_.localRotation = Quaternion.identity;
				line_.localScale = Vector3.one;
			}
		}

		public float GetOffsetY()
		{
			// Example: two rows give 2 × -44 - 64 = -152; the entry's height is counted the same
			// way whether or not a separator was added.
			return arcana_list_.Count * kOffsetY + kLineHight * 2.0f;
		}

		public void Despawn()
		{
			for(int i = 0; i < arcana_list_.Count; ++i)
			{
				GameSystem.scene_controller.PoolDespown(arcana_list_[i].transform);
				arcana_list_[i] = null;
			}
			arcana_list_.Clear();

			if(null != line_)
			{
				GameSystem.scene_controller.PoolDespown(line_);
				line_ = null;
			}
		}
	}
}
