/*
 * Holds the exchange screen's labels and buttons. Initialize queues a texture load for each binder
 * of each exchange item plus the parchment background on the resource load manager, which
 * InitializeState later starts, and fills the info text. Buttons are then bound one by one, by
 * index, to a rate and a callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;

namespace Academy.AmuletExChange
{
	public class AmuletExChangeHolder : MonoBehaviour
	{
		[System.Serializable]
		public class AmuletExChangeItem
		{
			[System.Serializable]
			public class BinderData {
				public Academy.Common.SetBinderTexture binder_ = null;
				public string fname_ = string.Empty;
			}

			public AmuletExChangeButton button_;
			public List<BinderData> binder_data_list_ = new List<BinderData>( );
		}

		[SerializeField]
		UILabel			amulet_ticket_label_ = null;
		[SerializeField]
		UILabel			amulet_num_label_ = null;
		[SerializeField]
		List<AmuletExChangeItem> amulet_ex_change_item_list_ = new List<AmuletExChangeItem>( );
		[SerializeField]
		Academy.Common.SetBinderTexture		parchment_binder_ = null;
		[SerializeField]
		UILabel		amulet_ex_change_info_label_ = null;
		/// <summary>
		/// Number of configured items; the state machine binds exactly this many rates.
		/// </summary>
		public int AmuletExChangeButtonCount { get { return amulet_ex_change_item_list_.Count; } }

        public string amulet_ticket_label {
            set {
                amulet_ticket_label_.text = value;
            }
        }
        public string amulet_num_label {
            set {
                amulet_num_label_.text = value;
            }
        }

		public void Initialize()
		{
			//--------------------------------------------------
			// イラストの読み込み
			//--------------------------------------------------
			foreach( AmuletExChangeItem amulet_ex_change_item in amulet_ex_change_item_list_ ) {
				foreach( AmuletExChangeItem.BinderData binder_data in amulet_ex_change_item.binder_data_list_ ) {
					// Each task wraps LoadTexture, which waits for the binder's load and then
					// applies the texture and makes it pixel perfect.
					GameSystem.instance.resource_load_manager.
						AddTask( new LoadParam( LoadTexture( binder_data.binder_, binder_data.fname_ )));
				}
			}
			//背景画像
			GameSystem.instance.resource_load_manager.
				AddTask( new LoadParam( parchment_binder_.LoadTexture( "arcana_base_00.png", ( Academy.Common.SetBinderTexture p ) => {
						p.Apply( );
						p.ui_tex.MakePixelPerfect( );
			} ) ) );

			amulet_ex_change_info_label_.text = GameTextBank.GameTextList.GetTable( "AmuletExChange", "AMULET_EX_CHANGE_INFO" ).text;
		}

		/// <summary>
		/// 交換ボタンにデータをセットする
		/// </summary>
		public bool RegisterAmuletExChangeButton( int in_index, System.Action<API.AmuletChangeInfoData.ExChangeRate> in_push, API.AmuletChangeInfoData.ExChangeRate in_change_rate ) {

			// An index at or past the list count binds nothing and returns false; with 4 items,
			// index 4 fails.
			if( amulet_ex_change_item_list_.Count <= in_index )
				return false;

			var amulet_ex_change_item = amulet_ex_change_item_list_[ in_index ];
			amulet_ex_change_item.button_.return_flag = in_change_rate;
			amulet_ex_change_item.button_.SetDelegate( in_push );
			
			
			return true;
		}

		System.Collections.IEnumerator LoadTexture( Academy.Common.SetBinderTexture in_binder, string in_fname ) {
			yield return StartCoroutine( in_binder.LoadTexture( in_fname, (Academy.Common.SetBinderTexture p)=>{
					p.Apply( );
					p.ui_tex.MakePixelPerfect( );
			} ) );
		}
	}
}
