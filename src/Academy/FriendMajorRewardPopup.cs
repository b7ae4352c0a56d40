/*
 * Shows a log entry from a FriendMajorLog in a popup and lays it out to fit its text. Open reads
 * the entry's end time, enemy arcana, level text and reward names, and picks a text template by
 * whether there are rewards and whether a last-attack bonus was earned. It then waits one frame so
 * the label can measure the new text, and sizes the background and places the bonus sprite, entry
 * label and OK button from that height. The OK button and the Android back key both end in Close,
 * which runs the caller's callback once. The entry button opens the member list one panel depth
 * above this popup.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Academy
{
	namespace Popup
	{
		public class FriendMajorRewardPopup : MonoBehaviour
		{
			const int kTextTopOffsetY = 45;
			const int kTextBottomOffsetY = 74;

			const int kButtonHeight = 68;
			const int kBottomBotomOffsetY = 40;

			[SerializeField]
			UIPanel panel_;
			[SerializeField]
			UISprite bg_;
			[SerializeField]
			UILabel text_label_;
			[SerializeField]
			UISprite bonus_spr_;
			[SerializeField]
			UILabel entry_label_;
			[SerializeField]
			Academy.UI.ButtonTemplate ok_button_;
			[SerializeField]
			Academy.UI.ButtonTemplate entry_button_;
			[SerializeField]
			AndroidBackKey android_back_key_;

			[SerializeField]
			ArcanaBattle.BattleSelect.FriendMajorMemberList member_list_;

			API.FriendMajorLog log_data_;

			Action callback_;

			/// <summary>
			/// Open popup.
			/// </summary>
			/// <returns>The open.</returns>
			/// <param name="data"></param>
			/// <param name="panel_depth"></param>
			/// <param name="callback">Called when the popup closes.</param>
			public IEnumerator Open(API.FriendMajorLog data, int panel_depth = 100, Action callback = null)
			{
				log_data_ = data;

				// The back key sends "OnClick" to the OK button, so pressing back behaves like
				// pressing OK.
				android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");
				ok_button_.SetDelegate(new Academy.UI.ButtonTemplate.DelegateFlag(OnClickOK));
				entry_button_.SetDelegate(new Academy.UI.ButtonTemplate.DelegateFlag(OnClickEntryMember));

				callback_ = callback;

				panel_.depth = panel_depth;

				// ParseExact throws FormatException if end_time does not match this exact pattern.
				// A null provider means the current culture is used.
				DateTime date = DateTime.ParseExact(data.end_time, "yyyy-MM-dd HH:mm:ss", null);
				var enemy = GameSystem.arcana_manager.GetDictionaryArcana(data.arcana_id);
				var suit_name = GameSystem.arcana_manager.GetSuitData(enemy.suit).name;
				var lv = string.Empty;
				// Master mode uses a fixed level text. Other modes put arcana_lv into the "_A"
				// format.
				if (data.isMasterMode) {
					GameTextBank.TextTable lvl = GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_LOG_ARCANA_LV_B");
					lv = lvl.text;
				} else {
					lv = string.Format(GameTextBank.GameTextList.GetTable("Battle", "FRIENDMAJOR_LOG_ARCANA_LV_A").text, data.arcana_lv);
				}

				// Joins the reward names that are not empty, one per line. For example, "A" and
				// "B" give "A\nB".
				var reward_text = string.Empty;
				if (data.present_list != null) {
					for (int i = 0; i < data.present_list.Count; ++i) {
						if (string.IsNullOrEmpty(data.present_list[i].rewardName)) continue;

						reward_text += data.present_list[i].rewardName;
						if (i + 1 < data.present_list.Count) reward_text += "\n";
					}
				}

				var prefab_text = string.Empty;
				// With no reward text the "_B" template is used. Otherwise "_A" or its
				// last-attack-bonus variant is used.
				if (string.IsNullOrEmpty(reward_text)) {
					GameTextBank.GameTextList.GetText("Battle", "FRIENDMAJOR_LOG_POPUP_B", ref prefab_text);
				} else if (data.isLastAttackBonus == false) {
					GameTextBank.GameTextList.GetText("Battle", "FRIENDMAJOR_LOG_POPUP_A", ref prefab_text);
				} else {
					GameTextBank.GameTextList.GetText("Battle", "FRIENDMAJOR_LOG_POPUP_A_LASTATTACKBONUS", ref prefab_text);
				}

				var entry_text_fmt = string.Empty;
				GameTextBank.GameTextList.GetText("Battle", "FRIENDMAJOR_LOG_POPUP_FRIEND", ref entry_text_fmt);
				// If either template comes back empty, the popup closes at once and the callback
				// still fires. No layout is done.
				if (string.IsNullOrEmpty(prefab_text) || string.IsNullOrEmpty(entry_text_fmt)) {
					Close();
					yield break;
				}

				// The template gets date, weekday, owner, suit, enemy name and level as {0} to
				// {5}. The reward list is added as {6} only when it exists.
				if (string.IsNullOrEmpty(reward_text)) {
					text_label_.text = string.Format(prefab_text, date.ToString("M/d"),
					                Academy.Common.TimeUtility.GetWeekToString(date.DayOfWeek), data.owner_name, suit_name, enemy.name, lv);
				} else {
					text_label_.text = string.Format(prefab_text, date.ToString("M/d"),
					                Academy.Common.TimeUtility.GetWeekToString(date.DayOfWeek), data.owner_name, suit_name, enemy.name, lv, reward_text);
				}

				entry_label_.text = string.Format(entry_text_fmt, data.joinHelpCount);

				// Waits one frame so that printedSize reflects the text just assigned.
				yield return 0;

				var print_size = text_label_.printedSize;
				// For example, a printed height of 100 gives 100 + 74 + 68 + 40 = 282.
				float height = print_size.y + kTextBottomOffsetY + kButtonHeight + kBottomBotomOffsetY;

				bg_.height = (int)height;

				var tmp_pos = text_label_.cachedTransform.localPosition;
				// Puts the text's top 45 below the top edge. For a height of 282 that is 141 - 45
				// = 96.
				tmp_pos.y = (int)(height / 2) - kTextTopOffsetY;	// Set so text can grow upward instead of downward.
				text_label_.cachedTransform.localPosition = tmp_pos;

				float bonus_y_offset = 0;
				bonus_spr_.gameObject.SetActive(false);

				if (data.isLastAttackBonus) {
					bonus_spr_.gameObject.SetActive(true);

					tmp_pos = entry_label_.cachedTransform.localPosition;
					// The sprite goes eight text lines below the text's top, raised by 8, and
					// keeps the entry label's x. With fontSize 20, spacingY 4 and top 96, that is
					// 96 - 192 + 8 = -88.
					tmp_pos.y = text_label_.cachedTransform.localPosition.y - (text_label_.fontSize + text_label_.spacingY) * 8 + 8;
					bonus_spr_.cachedTransform.localPosition = tmp_pos;

					// Makes room so the entry label sits below the bonus sprite.
					bonus_y_offset = bonus_spr_.height;
				}

				tmp_pos = entry_label_.cachedTransform.localPosition;
				tmp_pos.y = text_label_.cachedTransform.localPosition.y - (text_label_.fontSize + text_label_.spacingY) * 8 - bonus_y_offset;
				entry_label_.cachedTransform.localPosition = tmp_pos;

				tmp_pos = ok_button_.ui_sprite.cachedTransform.localPosition;
				// Centers the button below the measured text. With top 96 and text height 100,
				// that is 96 - 100 - 74 - 34 = -112.
				tmp_pos.y = text_label_.cachedTransform.localPosition.y - text_label_.printedSize.y - kTextBottomOffsetY - (kButtonHeight / 2);
				ok_button_.ui_sprite.cachedTransform.localPosition = tmp_pos;

				// The background is shown only after every position has been set.
				bg_.cachedGameObject.SetActive(true);
			}

			void OnClickOK(int flag)
			{
				Close();
			}

			/// <summary>
			/// Pushes a button layer before the member list opens, and pops it in the list's
			/// completion callback. The depth plus one keeps the list above this popup.
			/// </summary>
			void OnClickEntryMember(int flag)
			{
				GameSystem.button_controller.NextLayer();
				StartCoroutine(member_list_.start(log_data_, panel_.depth + 1, () => {
					GameSystem.button_controller.BackLayer();
				}));
			}

			/// <summary>
			/// The callback is nulled after it runs, so it fires only once per Open.
			/// </summary>
			void Close()
			{
				android_back_key_.SetSendMessageObject(null, "OnClick");

				ok_button_.DelegateClear();
				entry_button_.DelegateClear();
				bg_.cachedGameObject.SetActive(false);

				if (callback_ != null) {
					callback_();
					callback_ = null;
				}
			}
		}

	}

}
