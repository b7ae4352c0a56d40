/*
 * Lists the player's saved battles as pooled buttons and starts one through the battle start API.
 * Initialize must run first: it reads the saved list, builds one inactive button per entry and
 * fills the count label. OpenList then shows the buttons, or a popup when no list exists. Choosing
 * a button posts its saved battle id and, on success, saves resume state and changes scene, while
 * CloseList hides everything and hands control back to the manager. Update recomputes each frame
 * which buttons show the weekday effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;
using Academy.ArcanaBattle.BattleSelect;

namespace Academy.MyRoom
{
	public class ReserveBattle : MonoBehaviour 
	{
		/// <summary>
		/// Window in local y, offset by the scrolled list position, inside which a matching weekday
		/// effect is shown.
		/// </summary>
		const float DISP_TOP_LIMIT_ATTRIBUTE_EFFECT  =  160.0f;
		const float DISP_BOTTOM_LIMIT_ATTRIBUTE_EFFECT = -550.0f;

		[SerializeField]
		private GameObject reserve_button_obuject_ = null;
		[SerializeField]
		private Transform list_base_ = null;
		[SerializeField]
		private GameObject list_base_sprite_ = null;
		[SerializeField]
		private UIGrid grid_ = null;
		[SerializeField]
		private UISlider slider_ = null;
		[SerializeField]
		private DecisionButton back_button_ = null;
		[SerializeField]
		private UILabel reserve_count_label_ = null;
		[SerializeField]
		private AndroidBackKey android_back_key_ = null;	// For androidbackkey.

		[SerializeField]
		private UIPanel					panel_				= null;
		[SerializeField]
		private Transform				scroll_top_			= null;

		private BattleSelectController manager_     = null;
		private API.SavedBattle saved_battle_data_  = new API.SavedBattle();
		private ReserveBattleButton[] list_button_  = null;
		/// <summary>
		/// Day of the week of the login date, compared with each battle's week_type.
		/// </summary>
		private System.DayOfWeek  week_  = System.DayOfWeek.Monday;

		public void Initialize(BattleSelectController manager)
		{
			manager_ = manager;
			saved_battle_data_ = AppGameData.temporary.battle_reserveList;
			list_base_sprite_.SetActive(false);
			ButtonCreate();
			back_button_.SetDelegate(CloseList);
			// The count label reads saved/limit, where the limit is the special student maximum or
			// else 10; for example, 3 saved battles for a regular user show "3/10".
			if (saved_battle_data_.savedBattle != null)
			{
				if (GameSystem.user.user_info.is_spStudent) {
					this.reserve_count_label_.text = string.Format("{0}/{1}", saved_battle_data_.savedBattle.Count, 
						AppGameData.temporary.game_define_data.spstudent_battle_waku_max);
				} else {
					this.reserve_count_label_.text = string.Format("{0}/{1}", saved_battle_data_.savedBattle.Count, 10);
				}
			}
			// The login date string is parsed with DateTime.Parse, which throws if the string
			// cannot be parsed.
			week_ = System.DateTime.Parse(AppGameData.temporary.login_date_).DayOfWeek;
		}
		
		public void OpenList()
		{
			// NextLayer blocks input; CloseList, used both by the back button and as the popup's
			// callback, releases it again with BackLayer.
			GameSystem.button_controller.NextLayer();
			// With no saved list, a black backdrop and a message popup are shown instead of the
			// list.
			if( saved_battle_data_.savedBattle == null )
			{
				GameSystem.fade_controller.BackOn( FadeController.BackType.kBlack , 0 , 299 , 0.7f , 2 );
				GameSystem.popup_manager.SetPopup(
                	                            0 ,
                	                            new Vector2( 600.0f , 350.0f ) ,
                	                            true ,
                	                            false ,
                	                            GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName , "MYROOM_RESERVE").text ,
                	                            CloseList ,
                	                            null , null , true , 100 );
				return ;
			}
			android_back_key_.SetSendMessageObject(back_button_.gameObject,"OnClick");

			list_base_.gameObject.SetActive(true);
			list_base_sprite_.SetActive(true);
			// One button per saved battle is activated, matching the array built in ButtonCreate.
			for(int i = 0; i < saved_battle_data_.savedBattle.Count; i++)
			{
				list_button_[i].ButtonActive(true);
			}

			grid_.enabled = true;
			grid_.Reposition();
			slider_.value = 0;
		}

		// ボタン生成
		private void ButtonCreate()
		{
			if (saved_battle_data_.savedBattle == null)
			{
				return;
			}

			// The pool is capped at the number of saved battles, which is also how many buttons
			// are taken from it.
			PathologicalGames.PrefabPool pool = new PathologicalGames.PrefabPool(reserve_button_obuject_.transform);
			pool.limitAmount = saved_battle_data_.savedBattle.Count;
			this.manager_.PrefabPoolCreate(pool);

			list_button_ = new ReserveBattleButton
				[saved_battle_data_.savedBattle.Count];
			for(int i = 0; i < saved_battle_data_.savedBattle.Count; i++)
			{
				Transform trans = this.manager_.PoolObjectCreate(reserve_button_obuject_.transform);
				trans.localScale = Vector3.one;
				trans.parent = this.list_base_;
				this.list_button_[i] = trans.GetComponent<ReserveBattleButton>();
				// return_flag is the index into savedBattle that SelectBattle receives.
				this.list_button_[i].return_flag = i;
				this.list_button_[i].SetDelegate(SelectBattle);
				this.list_button_[i].Initialize(this.saved_battle_data_.savedBattle[i]);
				this.list_button_[i].ButtonActive(false);
			}
		}

		private void SelectBattle(int flag)
		{
		 	AppGameData.temporary.arcana_battle_container.battle_environment.return_point = 2;

			// Input stays blocked until the API call fails or the scene changes.
			GameSystem.button_controller.NextLayer();

			base.StartCoroutine(this.BattleStartApi(this.saved_battle_data_.savedBattle[flag].id));
		}

		private IEnumerator BattleStartApi (int battle_id) {
			var api = new API.BattleStartAPI (this);
			var param = new API.BattleStartPost ();
			param.savedBattleId = battle_id;
			// Only the saved battle id is sent; the other ids are set to -1.
			param.battleId = -1;
			param.storyId = -1;
			param.predictId = -1;

			api.SetPostParam (param);

			yield return StartCoroutine (api.RequestToPost ());

			int error_code = 0;

			// The error code comes from the response, else from the error data, else -1 when
			// neither is present; only 0 counts as success.
			if (api.data != null)
				error_code = api.data.code;
			else if (api.error_data != null)
				error_code = api.error_data.code;
			else
				error_code = -1;

			if (error_code == 0)
			{
				ArcanaBattle.ArcanaBattleResume.BattleSave (ArcanaBattle.BattleResumeState.Start);
				AppGameData.temporary.arcana_battle_container.battle_environment.saved = true;

				StartCoroutine ("NextScene");
			} else {
				// BackLayer re-enables input before the error popup is shown.
				GameSystem.button_controller.BackLayer ();

				API.ErrorCodeList.ErrorCodePopup (error_code, 100, (flag) => {
				});
			}
		}

		/// <summary>
		/// Requests scene 12, then after one second removes the black backdrop.
		/// </summary>
		private IEnumerator NextScene () {
			GameSystem.scene_manager.NextScene (12, true, true, null);
			yield return new WaitForSeconds (1.0f);
			GameSystem.fade_controller.BackOff (FadeController.BackType.kBlack);
		}

		private void CloseList(int flag)
		{
			// Detaches the back key and releases the input layer, then hides the list, its buttons
			// and the backdrop before telling the manager.
			android_back_key_.SetSendMessageObject(null,"OnClick");
			GameSystem.button_controller.BackLayer();

			list_base_.gameObject.SetActive(false);
			list_base_sprite_.SetActive(false);
			if(list_button_ !=  null)
			{
				for(int i = 0; i < list_button_.Length; i++)
				{
					list_button_[i].ButtonActive(false);
				}
			}

			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
			this.manager_.ReserveBack();
		}

		/// <summary>
		/// Battles whose week_type differs from the login weekday have the effect off. Matching
		/// ones have it on and are displayed only while inside the vertical window checked by
		/// IsActiveAttributeEffect.
		/// </summary>
		private void CheckAttributeEffect()
		{
			if( list_button_ == null )
			{
				return;
			}

			//今の位置をだす。Listで見ることをこころがける
	        float base_y = CalcBaseYReserveBattleItem();
			foreach( ReserveBattleButton reserve in list_button_ )
			{
				if( reserve.arcana_battle_data.week_type != (int)week_ )
				{
					reserve.arcana_card.WeekEffctActive( false );
				}
				else
				{
					reserve.arcana_card.WeekEffctActive( true );
					reserve.SetDisplayAttributeEffect( IsActiveAttributeEffect(reserve, base_y) );
				}
			}
		}
		
		/// <summary>
		/// Shown only while base_y plus the button's local y lies between -550 and 160 inclusive;
		/// for example, with base_y -100 a button at 300 gives 200 and is hidden, and one at -200
		/// gives -300 and is shown.
		/// </summary>
		private bool IsActiveAttributeEffect(ReserveBattleButton data , float base_y)
		{
	        Vector3 pos = data.transform.localPosition;
			

	        if((base_y + pos.y) > DISP_TOP_LIMIT_ATTRIBUTE_EFFECT)
	        {
	            return false;
	        }
	        else if((base_y + pos.y) < DISP_BOTTOM_LIMIT_ATTRIBUTE_EFFECT)
	        {
	            return false;
	        }

	        return true;
	
		}

		/// <summary>
		/// Adds the panel's local y to scroll_top_'s local y to get the list's current vertical
		/// offset.
		/// </summary>
		private float CalcBaseYReserveBattleItem()
		{
			Vector3				base_parent_pos       	= panel_.cachedTransform.localPosition;
			return base_parent_pos.y + scroll_top_.localPosition.y;
		}

		void Update()
		{
			CheckAttributeEffect();
		}

		void OnDestroy()
		{
			// Delegates are cleared so pooled buttons no longer call into this destroyed
			// component.
			back_button_.DelegateClear();
			if (list_button_ != null)
			{
				for (int i = 0; i < list_button_.Length; i++)
				{
					if (list_button_[i] != null)
					{
						list_button_[i].DelegateClear();
					}
					list_button_[i] = null;
				}					
			}

			reserve_button_obuject_ = null;
			list_base_ = null;
			list_base_sprite_ = null;
			grid_ = null;
			slider_ = null;
			back_button_ = null;
			reserve_count_label_ = null;
			manager_ = null;
			list_button_ = null;
			saved_battle_data_ = null;
		}
	}
}
