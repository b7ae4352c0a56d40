/*
 * Runs the popup list of event battle buttons. Initialize fills each button with a return flag,
 * balloon text and texture in one of two layouts, and it changes the background height and points
 * the Android back key at the cancel button. In the slime layout every button is used. In the
 * other layout the last button is skipped, and when there are exactly four it is hidden and
 * dropped from the list. Open and Close pair root visibility with button layers. OnDestroy clears
 * every delegate it set.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.UI;
using Academy.Common;

namespace Academy.SpecialEvent
{
	public class SpecialEventBattleList : MonoBehaviour
	{
		#region SerializeFeald
		[SerializeField]
		private GameObject root_;

		[SerializeField]
		private UISprite background_;

		[SerializeField]
		private Academy.UI.DecisionButton cancel_button_;

		[SerializeField]
		private UILabel ticket_count_label_;

		[SerializeField]
		private List<SpecialEventBattleButton> buttons_ = null;

		[SerializeField]
		private AndroidBackKey backkey_;
		
		#endregion

		private SpecialEventController ctrl_ = null;

		/// <summary>
		/// True once Initialize has stored a controller.
		/// </summary>
		public bool is_initialized
		{
			get {return ctrl_ != null;}
		}

		/// <summary>
		/// TrueForAll returns true on an empty list, so a list with no buttons counts as ready.
		/// </summary>
		public bool is_ready
		{
			get {return buttons_.TrueForAll(p => p.is_ready);}
		}

		public void Initialize(SpecialEventController ctrl, bool is_slime)
		{
			ctrl_ = ctrl;

			// Slime layout: with four buttons the flags are 1 to 4 and the text keys end in "01"
			// to "04". Flag 1 gives 1 + 2 = 3, so its texture is "Events_08_btn_03_2.png".
			if(is_slime)
			{
				for(int i = 0; i < buttons_.Count; ++i)
				{
					int return_flag = i + 1;
					buttons_[i].button.return_flag = return_flag;

					GameTextBank.TextTable text_data_1 = GameTextBank.GameTextList.GetTable("Event", "EVENT_TICKET_CONSUME_FMT");
					string fmt = text_data_1.text
					;
					// The empty token fills the format's first placeholder, and the mission text
					// fills the second.
					string token = string.Empty;

					GameTextBank.TextTable text_data_2 = GameTextBank.GameTextList.GetTable("Event", "EVENT_BRITENIA_BATTLE2_CONSUME_TICKET_" + return_flag.ToString("D2"));
					string mission = text_data_2.text;

					buttons_[i].SetBalloonText(string.Format(fmt, token, mission));

					// The texture load starts only for a button that is not ready yet, so a button
					// that has already loaded is not fetched again.
					if(buttons_[i].is_ready == false)
					{
						string tex_name = string.Format("Events_08_btn_0{0}_2.png", return_flag + 2);
						StartCoroutine(buttons_[i].tex.LoadTexture(tex_name, p => p.Apply()));
					}
				}
				background_.height = 720;
			}
			else
			{
				// This loop stops before the last button and starts its flags at 2. Index 0 gets
				// flag 2, the key suffix "02" and the texture "Events_08_btn_04.png".
				for(int i = 0; i < buttons_.Count - 1; ++i)
				{
					int return_flag = i + 2;
					buttons_[i].button.return_flag = return_flag;

					GameTextBank.TextTable text_data_1 = GameTextBank.GameTextList.GetTable("Event", "EVENT_TICKET_CONSUME_FMT");
					string fmt = text_data_1.text;
					string token = string.Empty;

					string mission = GameTextBank.GameTextList.GetTable("Event", "EVENT_BRITENIA_BATTLE_CONSUME_TICKET_" + return_flag.ToString("D2")).text;

					buttons_[i].SetBalloonText(string.Format(fmt, token, mission));

					if(buttons_[i].is_ready == false)
					{
						string tex_name = string.Format("Events_08_btn_0{0}.png", return_flag + 2);
						StartCoroutine(buttons_[i].tex.LoadTexture(tex_name, p => p.Apply()));
					}
				}
				// After RemoveAt, is_ready, EnabledButtonLayer, SetDelegateBattleButton and
				// OnDestroy no longer see the hidden button. This happens only when the list holds
				// exactly four buttons.
				if(buttons_.Count == 4)
				{
					buttons_[buttons_.Count - 1].gameObject.SetActive(false);
					buttons_.RemoveAt(buttons_.Count - 1);
				}
				background_.height = 590;
			}
			// The Android back key then sends "OnClick" to the cancel button, so pressing back
			// acts like pressing cancel.
			backkey_.SetSendMessageObject(cancel_button_.gameObject, "OnClick");
		}

		public void SetTicketText(string text)
		{
			ticket_count_label_.text = text;
			ticket_count_label_.MakePixelPerfect();
		}

		public void SetCloseCallback(ButtonTemplate.DelegateFlag callback)
		{
			cancel_button_.SetDelegate(callback);
		}

		public void Open()
		{
			root_.SetActive(true);
			EnabledButtonLayer(true);
		}

		public void Close()
		{
			root_.SetActive(false);
			EnabledButtonLayer(false);
		}

		private void OnClose(int flag)
		{
			Close();
		}

		/// <summary>
		/// Open and Close call this together with root visibility, so every battle button and the
		/// cancel button are switched at once.
		/// </summary>
		public void EnabledButtonLayer(bool enabled)
		{
			if(enabled == true)
			{
				foreach(var btn in buttons_)
				{
					btn.button.ResetLayer();
				}
				cancel_button_.ResetLayer();
			}
			else
			{
				foreach(var btn in buttons_)
				{
					btn.button.OutLayer();
				}
				cancel_button_.OutLayer();
			}
		}

		/// <summary>
		/// All battle buttons share one handler. Only the return_flag set in Initialize differs
		/// between them.
		/// </summary>
		public void SetDelegateBattleButton(ButtonTemplate.DelegateFlag method)
		{
			foreach(var btn in buttons_)
			{
				btn.button.SetDelegate(method);
			}
		}

		/// <summary>
		/// Delegates and the back key target are cleared first, while the references still exist.
		/// The fields are nulled only after that.
		/// </summary>
		void OnDestroy()
		{
			foreach(var btn in buttons_)
			{
				btn.button.DelegateClear();
			}
			cancel_button_.DelegateClear();
			backkey_.SetSendMessageObject(null, "OnClick");

			root_ = null;
			cancel_button_ = null;
			ticket_count_label_ = null;
			buttons_ = null;
			backkey_ = null;
		}
	}
}
