/*
 * Builds the text for a bookshelf reading-result popup from text-bank templates and shows it over
 * a black backdrop. ReadPopupActive picks one template from the reward and chapter flags.
 * CharacterOpenActive fills a template with a character name. Both hand the finished string to
 * SetPopup, which raises is_active_popup; the popup's OK callback lowers it again, so callers can
 * poll the flag to wait for the player to dismiss the popup.
 */
namespace Academy.BookShelf
{
	using Academy.UI;
	using GameTextBank;
	using UnityEngine;

	public class StoryReadPopup : MonoBehaviour
	{
		/// <summary>
		/// True from SetPopup until OnOKPopup runs, and read from outside only through
		/// is_active_popup.
		/// </summary>
		bool active_event_popup { get; set; }

		private const string TextBankSceneName = "BookShelf";

		private const string TextBankCharacterName = "Introduce";

		public bool is_active_popup { get { return this.active_event_popup; } }

		/// <summary>
		/// Composite format for character-name keys; {0:00} zero-pads to two digits, so ID 5 gives
		/// CHARACTER_NAME_05.
		/// </summary>
		private const string CharacterName = "CHARACTER_NAME_{0:00}";

		public StoryReadPopup()
		{
		}


		/// <summary>
		/// Template priority is readend_reward first, then chapterDisp of 1000 or more, then
		/// reward_flag, then to_be_continued. Each template is filled with string.Format, so its
		/// placeholders must not go beyond the arguments passed for that branch.
		/// </summary>
		public void ReadPopupActive(BookShelfData data, bool reward_flag, bool readend_reward, bool to_be_continued)
		{
			string pop_text = string.Empty;

			if (readend_reward)
			{
				TextTable table = GameTextList.GetTable(TextBankSceneName, "READ_END_FOR_GURIMOIRE");
				pop_text = table.text;
				pop_text = string.Format(pop_text, data.rewardName);
			}
			else
			{
				// Here the value is not shown as a number; 1002, for example, looks up
				// BOOKSHELF_GURIMOIRE_TITLE_1002 and that text takes the number's place in the
				// message.
				if (data.chapterDisp >= 1000)
				{ //ジャンル変更の場合はそのジャンル名を使用する.
					TextTable gurimoireNameTable = GameTextList.GetTable(TextBankSceneName, string.Format("BOOKSHELF_GURIMOIRE_TITLE_{0}", data.chapterDisp));
					string gurimoireName = gurimoireNameTable.text;


					if (reward_flag)
					{   //報酬ありの場合
                        TextTable table = GameTextList.GetTable(TextBankSceneName, "READ_COMPLETE_FOR_GURIMOIRE");
                        pop_text = table.text;
						// string.Format ignores unused arguments, so the trailing empty string
						// does no harm when the template has no {3} slot.
						pop_text = string.Format(pop_text,
												   gurimoireName,
												   data.chapterTitle,
												   data.rewardName,
												   string.Empty);
					}
					else
					{   //報酬がない場合
						if (to_be_continued)
						{
                            TextTable table = GameTextList.GetTable(TextBankSceneName, "READ_TO_BE_CONTINUED_FOR_GURIMOIRE");
                            pop_text = table.text;
							pop_text = string.Format(pop_text,
												   gurimoireName,
												   data.chapterTitle);
						}
						else
						{
							TextTable table = GameTextList.GetTable(TextBankSceneName, "READ_RECOMPLETE_FOR_GURIMOIRE");
							pop_text = table.text;
							pop_text = string.Format(pop_text,
													   gurimoireName,
													   data.chapterTitle);
						}
					}
				}
				else
				{
					if (reward_flag)
					{   //報酬ありの場合
						TextTable table = GameTextList.GetTable(TextBankSceneName,"READ_COMPLETE");
						pop_text = table.text;
						pop_text = string.Format(pop_text,
												  data.chapterDisp,
												  data.chapterTitle,
												  data.rewardName,
												  string.Empty);
					}
					else
					{   //報酬がない場合
						if (to_be_continued)
						{
							TextTable table = GameTextList.GetTable(TextBankSceneName, "READ_TO_BE_CONTINUED");
							pop_text = table.text;
							pop_text = string.Format(pop_text,
												  data.chapterDisp,
												  data.chapterTitle);
						}
						else
						{
							pop_text = GameTextList.GetTable(TextBankSceneName, "READ_RECOMPLETE").text;
							pop_text = string.Format(pop_text,
												  data.chapterDisp,
												  data.chapterTitle);
						}
					}
				}
			}

			this.SetPopup(pop_text);
		}

		public void CharacterOpenActive(int open_character_id)
		{
			string pop_text = GameTextList.GetTable (TextBankSceneName, "OPEN_CHARACTER").text;
			string character_name = GetCharacterName (open_character_id);
			pop_text = string.Format (pop_text, character_name);
			this.SetPopup (pop_text);
		}

		public void PresentPremiaTicket()
		{
			string pop_text = string.Empty;
			SetPopup(pop_text);
		}

		/// <summary>
		/// ID 1 takes the name held in GameSystem.user.fix_data instead of the Introduce table; any
		/// other ID builds a key such as CHARACTER_NAME_12.
		/// </summary>
		string GetCharacterName(int open_character_id)
		{
			if (open_character_id == 1)
			{
				return GameSystem.user.fix_data.name;
			}
			string key = string.Format (StoryReadPopup.CharacterName, open_character_id);
			return GameTextList.GetTable (TextBankCharacterName, key).text;
		}


		void SetPopup(string text)
		{
			this.active_event_popup = true;
			// The black backdrop goes on before the popup opens; OnOKPopup turns off the same
			// BackType, so the two calls must stay paired.
			GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 200, 0.7f, 0);
			GameSystem.popup_manager.SetPopup(0, new Vector2(600.0f, 350.0f), true, false, text, null, null, null, true, 400, OnOKPopup, default(Color), default(Vector3), false);
		}

		void OnOKPopup(int flag)
		{
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			this.active_event_popup = false;
		}
	}
}
