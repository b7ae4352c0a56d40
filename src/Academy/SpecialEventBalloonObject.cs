/*
 * Shows event dialogue one page at a time in a speech balloon, reading each page's text from the
 * "Event" table of the game text bank. Initialize wires the tap button and back key and hides
 * everything. Setup then shows the balloon and draws page 1, and each tap advances page_ and
 * redraws through SetupBalloon. The tag found for a page also decides which side the pointer and
 * nameplate face. Close hides the balloon and tap icon and lowers the teachers' panel priorities.
 */
using UnityEngine;
using System.Linq;

namespace Academy
{
	namespace SpecialEvent
	{
		public class SpecialEventBalloonObject : MonoBehaviour
		{
			/// <summary>
			/// True while the object is active and the button's flag has not reached zero.
			/// </summary>
			public bool is_busy
			{
				get { return !is_end && this.gameObject.activeSelf; }
			}

			public bool is_end
			{
				// This class never writes the flag; the button itself sets it.
				get { return balloon_button_.flag == 0; }
			}

			public void Initialize(SpecialEventTeachers teachers)
			{
				balloon_point_trans_ = balloon_point_.transform;
				balloon_button_.SetDelegate(OnTapButton);
				// Routes the back key to the button's OnClick, so pressing back acts like a tap.
				back_key_.SetSendMessageObject(balloon_button_.gameObject, "OnClick");
				teachers_ = teachers;
				balloon_main_.gameObject.SetActive(false);
				balloon_label_.gameObject.SetActive(false);
				balloon_nameplate_.gameObject.SetActive(false);
				balloon_point_.gameObject.SetActive(false);
				this.gameObject.SetActive(false);
			}

			/// <summary>
			/// param holds the format arguments for each page's text; last_skip hides the tap
			/// prompt on the final page.
			/// </summary>
			public void Setup(string tag_base, bool last_skip, params object[] param)
			{
				balloon_button_.ResetLayer();
				text_fmt_params_ = param;
				page_ = 1;
				last_skip_ = last_skip;

				var event_name_list = GameTextBank.GameTextList.GetTableList("Event").ConvertAll<string>(p => p.tag);
				// Counts every Event tag containing tag_base as a substring; this class only logs
				// the result.
				max_page_ = event_name_list.FindAll(p => p.Contains(tag_base)).Count;
				bank_tag_base_ = tag_base;
				Debug.Log("tag base : " + bank_tag_base_ + ", max page : " + max_page_);

				balloon_main_.gameObject.SetActive(true);
				balloon_label_.gameObject.SetActive(true);
				balloon_nameplate_.gameObject.SetActive(true);
				balloon_point_.gameObject.SetActive(true);
				this.gameObject.SetActive(true);

				// Needs Initialize first, because drawing uses teachers_ and balloon_point_trans_.
				SetupBalloon();
			}

			public void Release()
			{
				// Drops all references; calling any other method afterwards would dereference
				// null.
				balloon_button_.DelegateClear();
				back_key_.SetSendMessageObject(null, "OnClick");
				back_key_ = null;
				balloon_label_ = null;
				balloon_main_ = null;
				balloon_nameplate_ = null;
				balloon_point_ = null;
				balloon_button_ = null;
				teachers_ = null;
				balloon_point_trans_ = null;
			}

			public void ResetPanel()
			{
				teachers_.SetMainPanelPriority(false);
				teachers_.SetBattlePanelPriority(false);
			}

			public void Close()
			{
				CloseBalloon();
				CloseTapObject();
				ResetPanel();
				teachers_.battle_panel_enabled = false;
				this.gameObject.SetActive(false);
			}

			public void CloseBalloon()
			{
				balloon_button_.OutLayer();
				balloon_main_.gameObject.SetActive(false);
				balloon_label_.gameObject.SetActive(false);
				balloon_nameplate_.gameObject.SetActive(false);
				balloon_point_.gameObject.SetActive(false);
			}

			public void CloseTapObject()
			{
				balloon_button_.OutLayer();
				tap_icon_obj_.SetActive(false);
			}

			void SetText(string text)
			{
				balloon_label_.text = text;
				tap_icon_obj_.SetActive(true);
			}

			void SetBalloonPoint(bool is_talker_left)
			{
				// A left talker gets the pointer at x = -90, flipped vertically; a right talker
				// gets x = 90, flipped both ways.
				balloon_point_.flip = is_talker_left ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Both;
				Vector3 point_pos = balloon_point_trans_.localPosition;
				point_pos.x = is_talker_left ? -90 : 90;
				balloon_point_trans_.localPosition = point_pos;
				Vector3 root_pos = root_.localPosition;
				// The same offset is applied on both sides, negated for a left talker.
				root_pos.x = GameSystem.GetGameObjectPosXDifference() * (is_talker_left ? -1 : 1);
				root_.localPosition = root_pos;
				var nameplate_sprite = is_talker_left ? teachers_.left_balloon_sprite_name : teachers_.right_balloon_sprite_name;
				balloon_nameplate_.spriteName = nameplate_sprite;
				balloon_nameplate_.MakePixelPerfect();
			}

			/// <summary>
			/// The argument is ignored; each tap advances exactly one page.
			/// </summary>
			void OnTapButton(int f)
			{
				page_++;
				SetupBalloon();
			}

			void SetupBalloon()
			{
				bool is_talker_left;
				var text = GetBalloonText(page_, out is_talker_left);

				// A missing page ends the sequence: the button leaves its layer and the previous
				// text stays on screen.
				if (string.IsNullOrEmpty(text))
				{
					balloon_button_.OutLayer();
					return;
				}
				else
				SetBalloonPoint(is_talker_left);
				if (text_fmt_params_ == null)
				{
					SetText(text);
				}
				else
				{
					try
					{
						// Reserves eight characters per argument, so 40 characters of text with 2
						// params gives a capacity of 56.
						System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length + (text_fmt_params_.Length * 8));
						sb.AppendFormat(text, text_fmt_params_);
						SetText(sb.ToString());
					}
					catch
					{
						SetText(text);
					}
				}
				// Looks one page ahead, so the button and tap icon are already hidden while the
				// last page is showing.
				if (last_skip_)
				{
					bool dummy;
					if (string.IsNullOrEmpty(GetBalloonText(page_ + 1, out dummy)))
					{
						balloon_button_.OutLayer();
						tap_icon_obj_.SetActive(false);
					}
				}
			}

			string GetBalloonText(int index, out bool is_talker_left)
			{
				// For example, base "A" with index 3 gives "A_03_"; "A_03_L" is tried before
				// "A_03_R", so L wins if both exist.
				var tag_base = bank_tag_base_ + "_" + index.ToString("00") + "_";
				var event_name_list = GameTextBank.GameTextList.GetTableList("Event").ConvertAll<string>(p => p.tag);
				string find = string.Empty;
				find = event_name_list.Find(p => p == tag_base + "L");
				if (!string.IsNullOrEmpty(find))
				{
					is_talker_left = true;
					var table = GameTextBank.GameTextList.GetTable("Event", find);
					return table.text;
				}
				find = event_name_list.Find(p => p == tag_base + "R");
				if (!string.IsNullOrEmpty(find))
				{
					is_talker_left = false;
					return GameTextBank.GameTextList.GetTable("Event", find).text;
				}
				is_talker_left = false;
				return null;
			}

			[SerializeField] Transform root_;
			[SerializeField] UILabel balloon_label_;
			[SerializeField] UISprite balloon_main_;
			[SerializeField] UISprite balloon_nameplate_;
			[SerializeField] UISprite balloon_point_;
			[SerializeField] UI.DecisionButton balloon_button_;
			[SerializeField] GameObject tap_icon_obj_;
			[SerializeField] AndroidBackKey back_key_;

			SpecialEventTeachers teachers_;
			Transform balloon_point_trans_;
			object[] text_fmt_params_;
			bool last_skip_;
			int page_;
			int max_page_;
			int backup_teachers_panel_depth_;
			string bank_tag_base_ = string.Empty;
		}
	}
}
