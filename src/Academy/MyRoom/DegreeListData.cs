/*
 * Holds the list of degrees and looks entries up by id or sort key. The list is taken from
 * AppGameData.temporary.degree_list, either in Start or the first time degree_data_list is read
 * while the list is still empty. Every lookup goes through that property, so a read before Start
 * still finds the data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Academy.GameData;

namespace Academy.MyRoom
{
	public class DegreeListData : MonoBehaviour
	{
		[SerializeField]
		private List<DegreeData> degree_data_list_ = new List<DegreeData>();

		public List<DegreeData> degree_data_list
		{ 
			get
			{
				// While the source list is empty, every read retries the load.
				if ( degree_data_list_.Count == 0 )
				{
					CreateDegreeData();
				}
				return degree_data_list_;
			}
		}

		/// <summary>
		/// 学位一覧を参照する
		/// </summary>
		/// <returns>The degree data list.</returns>
		public List<DegreeData> GetDegreeDataList()
		{
			return degree_data_list;
		}

		/// <summary>
		/// 学位の名前を参照する
		/// </summary>
		/// <returns>指定IDの学位名</returns>
		/// <param name="id">指定したい学位ID</param>
		public string GetDegree( int id )
		{
			// When no degree has this id, GetDegree returns an empty string, while GetDegreeData
			// returns null.
			DegreeData temp_data = degree_data_list.FirstOrDefault( a => a.id == id );
			
			if ( temp_data != null )
			{
				return temp_data.name;
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// 学位データを参照する
		/// </summary>
		/// <returns>指定IDの学位データ</returns>
		/// <param name="id">指定したい学位ID</param>
		public DegreeData GetDegreeData( int id )
		{
			return degree_data_list.FirstOrDefault( a => a.id == id );
		}

		public List<DegreeData> SetSortDegreeDataList( int sort_id )
		{
			// RankingInfoScrollrViewとの兼ね合いから、ソートキーは-1を除外する。
			if ( sort_id < 0 || sort_id >= degree_data_list.Count ) return null;

			// Out-of-range keys return null rather than an empty list. The upper bound is the list
			// length, so sort_id 5 on a list of 5 degrees returns null.
			List<DegreeData> temp_list = new List<DegreeData>();

			for ( int i = 0; i < degree_data_list.Count; i++ )
			{
				if ( degree_data_list[i].sort_id == sort_id )
				{
					temp_list.Add( degree_data_list[i] );
				}
			}

			return temp_list;
		}

		/// <summary>
		/// 学位リストを作成する
		/// </summary>
		private void CreateDegreeData()
		{
			// An existing non-empty list is never replaced.
			if ( degree_data_list_.Count != 0 ) return;

			// Assigns the shared list itself, so later changes to either reference affect both.
			degree_data_list_ = AppGameData.temporary.degree_list;
		}

		private void Start()
		{
			CreateDegreeData();
		}
	}
}
