/*
 * One banner row in the event battle list. setData stores the event, shows its amethyst and ticket
 * costs, binds the button to return the row index, and then waits for the banner image to load.
 * banner_load turns true only inside the load callback, after Apply. destroy clears the button
 * delegate and the stored event.
 */
using UnityEngine;
using System.Collections;
using Academy.Common;
using Academy.UI;

namespace Academy.ArcanaBattle.BattleSelect
{
	/// <summary>
	/// イベント攻防戦の一覧の一行 (バナー)
	/// </summary>
	public class EventBattleObject : MonoBehaviour
	{
		//! バナー画像
		private const string banner_format_ = "Events_banner_{0:D2}.png";

		[SerializeField] private BannerLoadObject	banner_;
		[SerializeField] private ButtonTemplate		button_;
		[SerializeField] private UILabel			amethyst_label_;	// 使うアメジスト
		[SerializeField] private UILabel			ticket_label_;		// 使うチケット

		private API.EventBattleInfo info_;

		//! バナーを読み終わった
		public bool banner_load { get; private set; }

		/// <summary>
		/// イベントの情報とバナーをセット. 押されると index が返る
		/// </summary>
		public IEnumerator setData(API.EventBattleInfo info, int index, ButtonTemplate.DelegateFlag on_select)
		{
			info_ = info;
			banner_load = false;
			// The row index travels through return_flag to on_select, so one handler can serve
			// every row.
			button_.return_flag = index;
			button_.SetDelegate(on_select);
			if (info.banner != null)
			{
				amethyst_label_.text = info.banner.use_amethyst.ToString();
				ticket_label_.text = info.banner.use_ticket.ToString();
			}
			// The format pads the event id to two digits; for example, 7 gives
			// Events_banner_07.png.
			yield return StartCoroutine(banner_.LoadBannerTexture(string.Format(banner_format_, info.event_id), () => {
				banner_.Apply();
				banner_load = true;
			}));
		}

		public void destroy()
		{
			button_.DelegateClear();
			info_ = null;
		}
	}
}
