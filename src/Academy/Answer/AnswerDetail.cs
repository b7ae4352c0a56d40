/*
 * Shows a paged panel of the user's winning bets, with one page per hit. SetResultData builds the
 * hit list from the correct and user answer lists and lays out one selection button per hit. Show
 * binds those buttons and the callbacks, then shows page 0. SetData fills the numbers for one page
 * and slides the rows in with iTween. Close or Next runs its callback once, then Exit unbinds
 * everything. Initialize should run first, and SetResultData before Show, because Show depends on
 * page_max_.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy.Common;
using Academy.UI;
using Academy.GameData;

namespace Academy.Answer
{
	public class AnswerDetail : MonoBehaviour
	{
		/// <summary>
		/// Filled with the hit's answer number to pick its sprite.
		/// </summary>
		private const	string	SelectionSpriteNameFmt	= "P_result_num_06_{0}";

		[SerializeField]
		private Transform				content_				= null;
		[SerializeField]
		private SpriteNumber			bet_number_				= null;
		[SerializeField]
		private SpriteNumber			big_odds_number_		= null;
		[SerializeField]
		private SpriteNumber			min_odds_number_		= null;
		[SerializeField]
		private GameObject				free_odds_obj_			= null;
		[SerializeField]
		private GameObject				free_non_line_obj_		= null;
		[SerializeField]
		private SpriteNumber			free_ride_num_			= null;
		[SerializeField]
		private SpriteNumber			free_big_num_			= null;
		[SerializeField]
		private SpriteNumber			free_min_num_			= null;
		[SerializeField]
		private SpriteNumber			get_number_				= null;
		[SerializeField]
		private GameObject				flag_obj_				= null;
		[SerializeField]
		private UISprite				selection_sprite_		= null;
		[SerializeField]
		private ButtonTemplate			close_button_			= null;
		[SerializeField]
		private ButtonTemplate			next_button_			= null;
		[SerializeField]
		private List<GameObject>		animation_objects_		= null;
		[SerializeField]
		private List<DecisionButton>	selection_answers_		= null;

		/// <summary>
		/// Sprites of the selection buttons, indexed by page, used to highlight the current page.
		/// </summary>
		private List<UISprite>			selection_answers_sprites_	= new List<UISprite>();
		private int						current_page_				= 0;
		/// <summary>
		/// Index of the last hit; it is -1 when there are no hits.
		/// </summary>
		private int						page_max_					= 0;
		private List<HitData>			hit_data_list_				= new List<HitData>();

		private Action					on_end_						= null;
		private Action					on_next_					= null;

		public void Initialize()
		{
			// Places the content half a screen width to the left.
			content_.localPosition	= new Vector3(-(GameSystem.GetGameWidth() / 2f), 0, 0);
			gameObject.SetActive(false);
			close_button_.SetDelegate(Close);
			next_button_.SetDelegate(Next);
		}

		public void Show(Action on_end, Action on_next)
		{
			this.on_end_	= on_end;
			this.on_next_	= on_next;
			gameObject.SetActive(true);
			for (int i = 0; i < selection_answers_.Count; ++i)
			{
				// Only buttons that have a page get an index and a handler.
				if (i <= page_max_)
				{
					selection_answers_[i].return_flag	= i;
					selection_answers_[i].SetDelegate(OnPushSelectAnswer);
				}
			}
			// With no hits the panel opens but no page is filled.
			if (hit_data_list_.Count > 0)
			{
				SetData(0);
			}
		}

		public void SetResultData(List<API.CorrectList> correctList, List<API.UserAnsList> userAnsList)
		{
			hit_data_list_.Clear();
			if (correctList != null && userAnsList != null)
			{
				for (int cIdx = 0; cIdx < correctList.Count; cIdx++)
				{
					for (int uIdx = 0; uIdx < userAnsList.Count; uIdx++)
					{
						// Each user entry whose number is correct becomes one HitData, so
						// duplicate numbers in either list give duplicate pages.
						if (correctList[cIdx].number == userAnsList[uIdx].number)
						{
							HitData data		= new HitData();
							data.number			= userAnsList[uIdx].number;
							data.bet			= userAnsList[uIdx].bet;
							data.ods			= (float)userAnsList[uIdx].ods;
							data.confidenceFlag	= userAnsList[uIdx].confidenceFlag;
							data.cntFreeRidden	= userAnsList[uIdx].cntFreeRidden;
							data.amount			= userAnsList[uIdx].oneGiveawayAmount;

							hit_data_list_.Add(data);
						}
					}
				}
			}
			// hit_data_list_ is cleared first, so each call holds only its own hits.
			page_max_				= hit_data_list_.Count - 1;

			// Spreads the buttons across 640 units. For example, 4 buttons give a spacing of 160,
			// and 3 hits (page_max_ 2) sit at -160, 0 and 160.
			int			center		= 640;
			// This is integer division before the float conversion, so 3 buttons give 213, not
			// 213.33.
			float		basetarget	= center / selection_answers_.Count;
			
			for (int i = 0; i < selection_answers_.Count; ++i)
			{
				UISprite sprite		= selection_answers_[i].GetComponent<UISprite>();
				sprite.spriteName	= "prophecytest_btn_01";
				if(!selection_answers_sprites_.Contains(sprite))
				{
					selection_answers_sprites_.Add(sprite);
				}

				if (i <= page_max_)
				{
					Transform		bet_transform		= selection_answers_[i].transform;
					bet_transform.localPosition			= new Vector3((basetarget * i) - (basetarget * page_max_ / 2), 0.0f, 0.0f);
					selection_answers_[i].gameObject.SetActive(true);
				}
				else
				{
					selection_answers_[i].gameObject.SetActive(false);
				}
			}
		}

		private class HitData
		{
			public int		number;
			public int		bet;
			public float	ods;
			public int		confidenceFlag;
			public int		cntFreeRidden;
			public int		amount;
		}

		private void SetData(int new_page)
		{
			var	prev_page	= current_page_;
			current_page_	= new_page;
			// Hidden here and shown again by StartAnimation.
			content_.gameObject.SetActive(false);
			
			HitData	hitData	= hit_data_list_[new_page];
			bet_number_.SetNum(hitData.bet);
			float	ods	= hitData.ods;
			// A confidence bet shows doubled odds.
			if (hitData.confidenceFlag == 1)
			{
				ods	*= 2f;
			}
			big_odds_number_.SetNum(Mathf.FloorToInt(ods));
			// Splits the odds into one integer and one decimal digit, so 2.35 gives 2 and 3. The
			// decimal cast avoids float remainder error.
			min_odds_number_.SetNum((int)((decimal)ods % 1 * 10));
			flag_obj_.SetActive(1 == hitData.confidenceFlag);

			if (hitData.cntFreeRidden <= 0)
			{
				free_odds_obj_.SetActive(false);
				free_non_line_obj_.SetActive(true);
			}
			else
			{
				free_odds_obj_.SetActive(true);
				free_non_line_obj_.SetActive(false);
				free_ride_num_.SetNum(hitData.cntFreeRidden);
				// The count is added to 10 and shown as two digits, so 3 gives "13", which becomes
				// 1 and 3.
				int odds	= 10;
				odds	+= hitData.cntFreeRidden * 1;
				free_big_num_.SetNum(int.Parse(odds.ToString().Substring(0, 1)));
				free_min_num_.SetNum(int.Parse(odds.ToString().Substring(1, 1)));
			}
			selection_sprite_.spriteName	= string.Format(SelectionSpriteNameFmt, hitData.number);

			// Un-highlights the previous page; before any change current_page_ is 0.
			UISprite		prev_sprite		= selection_answers_sprites_[prev_page];
			prev_sprite.spriteName			= "prophecytest_btn_01";
			UISprite		new_sprite		= selection_answers_sprites_[new_page];
			new_sprite.spriteName			= "prophecytest_btn_02";

			get_number_.SetNum(hitData.amount);
			StartAnimation();
		}

		private void StartAnimation()
		{
			var button_controller	= GameSystem.button_controller;
			// Pushes a button layer that OnEndAnimation pops when the last object finishes moving.
			button_controller.NextLayer();

			Hashtable		hash	= new Hashtable();
			// MoveFrom slides each object in from local x -1000 to its current position.
			float			target	= -1000f;
			for (int i = 0; i < animation_objects_.Count; ++i)
			{
				hash.Clear();
				hash.Add("islocal", true);
				hash.Add("x", target);
				hash.Add("time", 0.3f);
				hash.Add("easetype", iTween.EaseType.easeOutQuart);
				if (i == 0)
				{
					// iTween calls these handlers by method name on gameObject, so renaming
					// BarSePlay or OnEndAnimation breaks the callbacks.
					hash.Add("onstart", "BarSePlay");
					hash.Add("onstarttarget", gameObject);
				}
				if (i == animation_objects_.Count - 1)
				{
					hash.Add("oncomplete", "OnEndAnimation");
					hash.Add("oncompletetarget", gameObject);
				}
				iTween.MoveFrom(animation_objects_[i], hash);
			}
			content_.gameObject.SetActive(true);
		}
		private void BarSePlay()
		{
			CRI.AtomAudioPlayer.Play("ANSWER_ODDS_BAR", false, false);
		}
		private void OnEndAnimation()
		{
			var button_controller	= GameSystem.button_controller;
			button_controller.BackLayer();
		}

		private void OnPushSelectAnswer(int flag)
		{
			// Clamps the pressed index to 0..page_max_ and redraws only when the page changes.
			int		new_page		= Mathf.Max(0, Mathf.Min(page_max_, flag));
			if (current_page_ != new_page)
			{
				SetData(Mathf.Max(0, Mathf.Min(page_max_, flag)));
			}
		}

		private void Close(int flag)
		{
			// The callback runs at most once; Exit also clears the other one.
			if (on_end_ != null)
			{
				on_end_();
				on_end_	= null;
			}
			Exit();
		}

		private void Next(int flag)
		{
			if (on_next_ != null)
			{
				on_next_();
				on_next_	= null;
			}
			Exit();
		}

		private void Exit()
		{
			this.on_end_	= null;
			this.on_next_	= null;
			this.gameObject.SetActive(false);
			for (int i = 0; i < selection_answers_.Count; ++i)
			{
				// Unbinds the selection buttons that Show bound.
				selection_answers_[i].DelegateClear();
			}
		}
	}
}
