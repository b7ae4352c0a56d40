/*
 * Drives the arcana book's category menu: one button per arcana list plus synthesis and amulet
 * exchange, most with a count badge. Each time the object is enabled, it rebinds the button
 * callbacks and the header back button. It also shows only the list categories the player has
 * something in and refreshes the badge counts and the synthesis marker. Pressing a category
 * switches the launcher information page, tells the card list which SelectArcanaType to open, and
 * hides this menu through ButtonListActive. Showing the menu again with select_skip_flag false
 * also restores the launcher page and runs the daily print check, which holds a button layer until
 * its callback returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Academy.Arcana;

namespace Academy.ArcanaBook
{
	public class ListSelect : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Tells the card list which list to open. Each value is passed by exactly one button
		/// handler below.
		/// </summary>
		public enum SelectArcanaType
		{
			Minor,
			SpMinor,
			Major,
			SpMajor,
			Synthesis,
			AmuletExChange,
		}

		/// <summary>
		/// リストごとがわけのボタン
		/// </summary>
		/// 
		[UnityEngine.SerializeField]
		private UI.ButtonTemplate		mini_arcana_button_;
		[UnityEngine.SerializeField]
		private Common.BadgeNum			mini_arcana_badge_;
		[UnityEngine.SerializeField]
		private UI.ButtonTemplate		sp_mini_arcana_button_;
		[UnityEngine.SerializeField]
		private Common.BadgeNum			sp_mini_arcana_badge_;
		[UnityEngine.SerializeField]
		private UI.ButtonTemplate		big_arcana_button_;
		[UnityEngine.SerializeField]
		private Common.BadgeNum			big_arcana_badge_;
		[UnityEngine.SerializeField]
		private UI.ButtonTemplate		sp_big_arcana_button_;
		[UnityEngine.SerializeField]
		private Common.BadgeNum			sp_big_arcana_badge_;
		[UnityEngine.SerializeField]
		private UI.DecisionButton		synthesis_button_;
		[UnityEngine.SerializeField]
		private UISprite				mixiable_sprite_;	//!< 合成できるかの目印となるスプライト
		[UnityEngine.SerializeField]
		private UI.DecisionButton		amulet_ex_change_button_;
		[UnityEngine.SerializeField]
		private Common.BadgeNum			amulet_badge_;
		[UnityEngine.SerializeField]
		private ArcanaBook				arcana_book_;

		/// <summary>
		/// 戻るボタンに使用するデリゲート
		/// </summary>
		private UI.ButtonTemplate.DelegateFlag back_delegate_;

		/// <summary>
		/// 選択を飛ばすフラグ
		/// </summary>
		private bool select_skip_flag_ = true;
		/// <summary>
		/// While true (the default), ButtonListActive(true) only shows the menu and skips the
		/// launcher page change and the print check.
		/// </summary>
		public bool select_skip_flag { get{ return select_skip_flag_; } set{ select_skip_flag_ = value; } }//!< セット・ゲット


		/// <summary>
		/// ボタンリストのActive設定
		/// </summary>
		/// <param name="active">Active設定する値</param>
		public void ButtonListActive(bool active)
		{
			// If the parent hierarchy is active, activating the GameObject runs OnEnable at once,
			// so buttons and badges are refreshed before the rest of this method runs.
			this.gameObject.SetActive(active);
			if(active)
			{
				if(!select_skip_flag_)
				{
					GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ArcanaBook, null);
					StartCoroutine(PrintClearApi());
				}
			}
		}

		/// <summary>
		/// 戻るボタン用のデリゲートをセット
		/// </summary>
		/// <param name="back_delegate">戻るボタン用のデリゲート</param>
		public void BackButtonDelegate(UI.ButtonTemplate.DelegateFlag back_delegate)
		{
			// Stored so that OnEnable can reattach the same back handler each time the menu is
			// shown again. The bindings here match OnEnable's, except that buttons and badges are
			// not refreshed.
			back_delegate_ = back_delegate;
			mini_arcana_button_.SetDelegate(MinorArcanaButton);
			sp_mini_arcana_button_.SetDelegate(SpMinorArcanaButton);
			big_arcana_button_.SetDelegate(MajorArcanaButton);
			sp_big_arcana_button_.SetDelegate(SpMajorArcanaButton);
			synthesis_button_.SetDelegate(SynthesisButton);
			amulet_ex_change_button_.SetDelegate(AmuletExChangeButton);
			GameSystem.header.SetBackButton(back_delegate_, (int)Header.Header.ButtonType.kBackButton, (int)Header.Header.OperationState.Normal);
			GameSystem.header.BackButtonAnimation(true);
		}

		private void OnEnable()
		{
			// Rebinding on every enable uses back_delegate_ as last stored, which stays null until
			// BackButtonDelegate has run.
			mini_arcana_button_.SetDelegate(MinorArcanaButton);
			sp_mini_arcana_button_.SetDelegate(SpMinorArcanaButton);
			big_arcana_button_.SetDelegate(MajorArcanaButton);
			sp_big_arcana_button_.SetDelegate(SpMajorArcanaButton);
			synthesis_button_.SetDelegate(SynthesisButton);
			amulet_ex_change_button_.SetDelegate(AmuletExChangeButton);
			GameSystem.header.SetBackButton(back_delegate_, (int)Header.Header.ButtonType.kBackButton, (int)Header.Header.OperationState.Normal);
			GameSystem.header.BackButtonAnimation(true);
			ArcanaTypeButtonSet();
		}


		#region プリントAPI
		private IEnumerator PrintClearApi()
		{
			// Pushes a button layer before the print check. PrintCheckEnd pops it, so the two
			// calls must stay paired.
			GameSystem.button_controller.NextLayer();
			yield return StartCoroutine(GameSystem.daily_print.PrintClearApi(8));
			GameSystem.daily_print.InScene(PrintCheckEnd, null, (int)Launcher.Launcher.InfomationPage.ArcanaBook);
			yield break;
		}

		private void PrintCheckEnd(int in_code)
		{
			// On an error that returns to the title, the pushed layer is left in place and nothing
			// else happens here.
			if(API.ErrorCodeList.IsTitleBackError(in_code)){
				return;
			}
			GameSystem.button_controller.BackLayer();
		}
		#endregion


		#region ボタン設定
		/// <summary>
		/// アルカナタイプのボタンの設定
		/// </summary>
		private void ArcanaTypeButtonSet()
		{
			// The Minor button is always shown. The other list buttons start hidden and are shown
			// only when the player has something in that list.
			mini_arcana_button_.gameObject.SetActive(true);
			sp_mini_arcana_button_.gameObject.SetActive(false);
			if (GameSystem.arcana_manager.IsPossessProtectionArcana())
			{
				sp_mini_arcana_button_.gameObject.SetActive(true);
            }

			big_arcana_button_.gameObject.SetActive(false);
			// Any entry whose arcanaId is not -1 shows the button, while an empty list or one with
			// only -1 entries keeps it hidden. The loop keeps scanning after a match, which only
			// sets it active again.
			for (int i = 0; i < AppGameData.temporary.major_arcana_list.Count; i++)
			{
				if(AppGameData.temporary.major_arcana_list[i].arcanaId != -1)
				{
					big_arcana_button_.gameObject.SetActive(true);
				}
			}

			sp_big_arcana_button_.gameObject.SetActive(false);
			for(int i = 0; i < AppGameData.temporary.sp_major_arcana_list.Count; i++)
			{
				if(AppGameData.temporary.sp_major_arcana_list[i].arcanaId != -1)
				{
					sp_big_arcana_button_.gameObject.SetActive(true);
				}
			}

			// バッジ設定
			BadgeDataSet();
		}
		#endregion


		#region ボタンデリゲート
		private void MinorArcanaButton(int flag)
		{
			GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.CausativeArcana, null);
			// Each handler follows the same order: set the launcher page, pass the list type, then
			// hide this menu with ButtonListActive(false), which skips the print path.
			arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.Minor);
			ButtonListActive(false);
		}

		private void SpMinorArcanaButton(int flag)
		{
			GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ProtectionArcana, null);
			arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.SpMinor);
			ButtonListActive(false);
		}

		private void MajorArcanaButton(int flag)
		{
			GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.BigArcana, null);
			arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.Major);
			ButtonListActive(false);
		}
		private void SpMajorArcanaButton(int flag)
		{
			GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.BigVariationArcana, null);
			arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.SpMajor);
			ButtonListActive(false);
		}

		private void SynthesisButton(int flag)
		{
			GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.GarmentMix, null);
			arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.Synthesis);
			ButtonListActive(false);
		}

		private void AmuletExChangeButton(int in_notUse)
		{
			// Uses the same launcher page as SynthesisButton; only the list type passed differs.
			GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.GarmentMix, null);
			arcana_book_.arcana_card_list.ArcanaCardListActive(ListSelect.SelectArcanaType.AmuletExChange);
			ButtonListActive(false);
		}
		#endregion

		#region バッジ設定
		/// <summary>
		/// バッジの設定
		/// </summary>
		private void BadgeDataSet()
		{
			// Each badge shows its count when the value is nonzero and is hidden when it is zero.
			if(GameSystem.arcana_manager.GetMinorArcanaBadgeNum() != 0)
			{
				mini_arcana_badge_.BadgeActiveSet(true);
				mini_arcana_badge_.BadgeNumSet(GameSystem.arcana_manager.GetMinorArcanaBadgeNum());
			}
			else
			{
				mini_arcana_badge_.BadgeActiveSet(false);
			}

			if (GameSystem.arcana_manager.GetProtectionMinorArcanaBadgeNum() != 0)
			{
				sp_mini_arcana_badge_.BadgeActiveSet(true);
				sp_mini_arcana_badge_.BadgeNumSet(GameSystem.arcana_manager.GetProtectionMinorArcanaBadgeNum());
			}
			else
			{
				sp_mini_arcana_badge_.BadgeActiveSet(false);
			}

			if(GameSystem.arcana_manager.GetMajorArcanaBadgeNum() != 0)
			{
				big_arcana_badge_.BadgeActiveSet(true);
				big_arcana_badge_.BadgeNumSet(GameSystem.arcana_manager.GetMajorArcanaBadgeNum());
			}
			else
			{
				big_arcana_badge_.BadgeActiveSet(false);
			}
			if (GameSystem.arcana_manager.GetMutationMajorArcanaBadgeNum() != 0)
			{
				sp_big_arcana_badge_.BadgeActiveSet(true);
				sp_big_arcana_badge_.BadgeNumSet(GameSystem.arcana_manager.GetMutationMajorArcanaBadgeNum());
			}
			else
			{
				sp_big_arcana_badge_.BadgeActiveSet(false);
			}

			if(GameSystem.user.item_data.exchange_gofu_ticket != 0)
			{
				amulet_badge_.BadgeActiveSet (true);
				amulet_badge_.BadgeNumSet (GameSystem.user.item_data.exchange_gofu_ticket);
			}
			else
			{
				amulet_badge_.BadgeActiveSet (false);
			}

			// 合成アイコンの設定
			int max_star = 7;		//!< ☆いくつまで存在するか
			int mix_count = 22;		//!< 合成するのに必要な個数
			List<ArcanaGarment> arcnaList = null;
			// Item ids are mapped to garment records, and null records are skipped by the count
			// below.
			arcnaList = GameSystem.user.item_data.GetArcanaItemList(2).ConvertAll(id => GameSystem.arcana_garment.get(id));
			bool mixiable = false;
			for (int i = 0; i < max_star; i++)
			{
				// For example, 22 garments of rarity 3 make the count at i = 2 reach 22, which
				// sets mixiable and ends the loop. With 21 of every rarity it stays false, and
				// rarities outside 1 to max_star never count.
				mixiable |= ((arcnaList.Count(p => p != null && p.rarity == (i + 1)) >= mix_count));
				if (mixiable) { break; }
			}
			mixiable_sprite_.gameObject.SetActive(mixiable);
		}
		#endregion

		//! ────────────────────────────────
		//! @brief  破棄されるときに呼んで欲しい処理
		//! ─────────────────────────────────
		void OnDestroy()
		{
			mini_arcana_button_ = null;
			sp_mini_arcana_button_ = null;
			big_arcana_button_ = null;
			sp_big_arcana_button_ = null;
			synthesis_button_ = null;
			// Only the amulet exchange button is null-checked and has its delegate cleared; the
			// other references are only set to null.
			if(amulet_ex_change_button_ != null)
			{
				amulet_ex_change_button_.DelegateClear();
				amulet_ex_change_button_ = null;
			}
			arcana_book_ = null;

			back_delegate_ = null;
		}
	}
}
