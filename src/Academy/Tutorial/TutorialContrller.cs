/*
 * Keeps tutorial progress and the popups that ask whether to run a tutorial.
 * tutorial_end_sequence_list_ holds the ids of finished sequences, and IsTutorial checks a
 * sequence against that list. QuestionTutorialPopup shows a text chosen by
 * GetQuestionTutorialMessage, but only until CloseTutorialPopup sets the lock.
 * TutorialFinishConnection posts a finish request, then a finished request. The callbacks stored
 * in complete_ and retry_method_ carry the outcome back to the caller: complete_ on success, and
 * retry_method_ when the user dismisses an error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;
using Academy.Story;
using Academy.Common;
using Academy.Popup;

namespace Academy.Tutorial
{
	public class TutorialContrller : MonoBehaviour
	{
		/// <summary>
		/// The numeric values are sent to the server as ids and stored in the finished list, so
		/// they must not change.
		/// </summary>
		public enum TutorialSequence
		{
			kNone = 0,					// チュートリアルはしない
			kProphecy = 1,				// 占い
			kBattle = 2,				// 召魔決闘
			kSummon = 3,				// 召喚
			kShop = 4,					// 黒水晶売り場
			kClassRoom = 5,				// 授業
			kBigArcana = 6,				// 大アルカナ
			kTarotPresent = 8,			// タロットプレゼント
			kPreferredStudent = 21,		// 優等生認定
			kLounge = 22,				// 特別談話室
			kStory = 23,				// ストーリー閲覧
			kTarotBattle = 24,			// タロットバトル
			kVersion3 = 25,				// バージョン3
			kEnd = 26,					// チュートリアルここまで
		}

		TutorialSequence tutorial_sequence_id_ = TutorialSequence.kNone;
		/// <summary>
		/// Finished sequence ids as ints. Duplicates are kept out only when ids are added through
		/// RegisterFinishSequence.
		/// </summary>
		List<int> tutorial_end_sequence_list_ = new List<int>();

		/// <summary>
		/// Size of the question popup window.
		/// </summary>
		Vector2 tutorial_window_size_ = new Vector2(580, 330);

		private ButtonTemplate.DelegateFlag retry_method_;
		private ButtonTemplate.DelegateFlag complete_;

		private TutorialSequence previous_sequence_;

		private Transform popup_;

		private bool is_tutorial_lock_;

		public TutorialSequence tutorial_sequence_id
		{
			get { return tutorial_sequence_id_; }
			set { tutorial_sequence_id_ = value; }
		}

		public List<int> tutorial_end_sequence_list
		{
			get { return tutorial_end_sequence_list_; }
			set { tutorial_end_sequence_list_ = value; }
		}

		public TutorialSequence previous_sequence
		{
			get { return previous_sequence_; }
			set { previous_sequence_ = value; }
		}

		/// <summary>
		/// Write-only. CloseTutorialPopup sets it to true, and from then on QuestionTutorialPopup
		/// does nothing until it is set back to false.
		/// </summary>
		public bool is_tutorial_lock { set { is_tutorial_lock_ = value; } }


		// チュートリアルをするシーケンスか判定.
		public bool IsTutorial(TutorialSequence in_sequence)
		{
			// kNone and kEnd are bounds, not real tutorials.
			if (in_sequence == TutorialSequence.kNone || in_sequence == TutorialSequence.kEnd)
			{
				return false;
			}

			// チュートリアルを終了していればfalse.
			if (tutorial_end_sequence_list_.Count >= (int)TutorialSequence.kEnd)
			{
				return false;
			}

			foreach (var sequence in tutorial_end_sequence_list_)
			{
				// チュートリアルを終了していればfalse.
				if (sequence == (int)in_sequence)
				{
					return false;
				}
			}
			return true;
		}

		// 終了したシーケンスを入れるメソッド.
		public void RegisterFinishSequence(int in_sequence)
		{
			if(tutorial_end_sequence_list_.Contains(in_sequence))
			{
				return;
			}
			tutorial_end_sequence_list_.Add(in_sequence);
		}

		// チュートリアルポップアップ表示.
		public void QuestionTutorialPopup(TutorialSequence in_sequence, ButtonTemplate.DelegateFlag in_push_yes, ButtonTemplate.DelegateFlag in_push_no)
		{
			if (is_tutorial_lock_)
			{
				return;
			}
			string question_text = GetQuestionTutorialMessage(in_sequence);
			GameSystem.fade_controller.FadeOn(0);
			// The close callback goes up one button layer while the popup is shown.
			popup_ = GameSystem.popup_manager.SetPopup(0, tutorial_window_size_, true, true, question_text, in_push_yes, in_push_no, null, false, 100, (in_flag) => { GameSystem.button_controller.NextLayer(); }, Color.white);
		}

		// TutorialFinishのコネクション.
		public IEnumerator TutorialFinishConnection(ButtonTemplate.DelegateFlag in_complete, ButtonTemplate.DelegateFlag in_retry_method, TutorialSequence in_tutorial_sequence_id)
		{
			// Kept in fields so the second request and the error callbacks can reach them after
			// this coroutine yields.
			retry_method_ = in_retry_method;
			complete_ = in_complete;

			GameSystem.scene_manager.ActiveLoadingIcon(true);

			API.TutorialFinishAPI api = new API.TutorialFinishAPI(this);
			API.TutorialFinishAPI.PostParam post = new API.TutorialFinishAPI.PostParam();
			post.tutorialId = (int)in_tutorial_sequence_id;
			api.SetPostParam(post);
			yield return StartCoroutine(api.RequestToPost());

			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// A response code of 0 is success; only then is the finished request sent.
			if (api.data != null && api.data.code == 0)
			{
				yield return StartCoroutine(TutorialFinishedConnection());
			}
			else
			{
				ButtonTemplate.DelegateFlag repair = (in_flag) =>
				{
					if (retry_method_ != null)
					{
						retry_method_(0);
					}
				};
				// Uses the response code if there is one, then the error data's code, and -1 if
				// neither exists.
				int error_code = api.data == null ? api.error_data == null ? -1 : api.error_data.code : api.data.code;
				API.ErrorCodeList.ErrorCodePopup(error_code, 550, null, repair);
			}

			yield return 0;
		}

		// ポップアップを閉じる.
		public void CloseTutorialPopup()
		{
			// Locks further question popups even when no popup is currently open.
			is_tutorial_lock_ = true;
			if (popup_ != null)
			{
				Academy.Popup.Popup popup = popup_.GetComponent<Academy.Popup.Popup>();
				popup.Close();
			}
		}

		// チュートリアルスキップ時の、終了通信.
		private IEnumerator TutorialFinishedConnection()
		{
			GameSystem.scene_manager.ActiveLoadingIcon(true);

			API.TutorialFinishedAPI api = new API.TutorialFinishedAPI(this);
			yield return StartCoroutine(api.RequestToPost());

			GameSystem.scene_manager.ActiveLoadingIcon(false);

			if (api.data != null && api.data.code == 0)
			{
				retry_method_ = null;
				complete_(0);
				complete_ = null;
				GameSystem.button_controller.BackLayer();
				yield return true;
			}
			else
			{
				// On failure complete_ is kept, so a retry that runs the whole chain again can
				// still reach it.
				API.ErrorCodeList.ErrorCodePopup(
					api.data == null ? api.error_data == null ? -1 : api.error_data.code : api.data.code,
					100,
					null,
					(in_flag) => {
						if (retry_method_ != null)
						{
							retry_method_(0);
						}
					});
			}

			yield return 0;
		}

		// シーケンスによってテキストを変える.
		public string GetQuestionTutorialMessage(TutorialSequence in_sequence)
		{
			// Each sequence has a text key, but the key numbers do not follow the enum order:
			// kSummon uses 01 and kProphecy uses 03.
			string message = string.Empty;

			switch (in_sequence)
			{

				case TutorialContrller.TutorialSequence.kProphecy:
					GameTextBank.TextTable prophecy_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_03");
					message = prophecy_table.text;
					break;

				case TutorialContrller.TutorialSequence.kBattle:
					GameTextBank.TextTable battle_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_04");
					message = battle_table.text;
					break;

				case TutorialContrller.TutorialSequence.kSummon:
					GameTextBank.TextTable summon_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_01");
					message = summon_table.text;
					break;

				case TutorialContrller.TutorialSequence.kShop:
					GameTextBank.TextTable shop_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_02");
					message = shop_table.text;
					break;

				case TutorialContrller.TutorialSequence.kClassRoom:
					GameTextBank.TextTable classroom_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_05");
					message = classroom_table.text;
					break;

				case TutorialContrller.TutorialSequence.kBigArcana:
					GameTextBank.TextTable bigarcana_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_06");
					message = bigarcana_table.text;
					break;

				case TutorialContrller.TutorialSequence.kTarotPresent:
					GameTextBank.TextTable tarot_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_07");
					message = tarot_table.text;
					break;

				case TutorialContrller.TutorialSequence.kLounge:
					GameTextBank.TextTable lounge_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_08");
					message = lounge_table.text;
					break;

				case TutorialContrller.TutorialSequence.kPreferredStudent:
					GameTextBank.TextTable preferredstudent_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_09");
					message = preferredstudent_table.text;
					break;

				case TutorialContrller.TutorialSequence.kStory:
					GameTextBank.TextTable story_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_10");
					message = story_table.text;
					break;

				case TutorialContrller.TutorialSequence.kTarotBattle:
					GameTextBank.TextTable tarotbattle_table= GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_11");
					message = tarotbattle_table.text;
					break;

				case TutorialContrller.TutorialSequence.kVersion3:
					GameTextBank.TextTable version3_table = GameTextBank.GameTextList.GetTable("Tutorial", "TUTORIAL_TEXT_12");
					message = version3_table.text;
					break;

				// kNone, kEnd and any value without a case return an empty string and log an
				// error.
				default:
					message = string.Empty;
					Debug.LogError("***** No TutorialSequence *****");
					break;
			}

			return message;
		}
	}
}
