/*
 * Runs one summon request as a coroutine and turns its response into SummonArcanaData lists. The
 * normal banner uses GachaNormalAPI and every other banner uses GachaRareAPI. On success, each
 * returned arcana is copied into a list, and any suit the arcana manager has not yet loaded is
 * registered with it. After the coroutine ends, callers read the results through GetApiSummonData
 * and GetSummonData, then call CheckSummonItemData to list any bonus items kept from the rare
 * response. Error popups close through CloseNomalErrorPopup, which relies on the popup, banner
 * type and count stored when SummonApi starts.
 */
namespace Academy.Summon
{
	using Arcana;
	using UI;
	using API;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// サモン用のアルカナをセットしているクラス.
	/// </summary>
	public class SummonArcanaDataSet : MonoBehaviour
	{

		/// <summary>
		/// レアサモンAPIの受け口.
		/// </summary>
		private RareGachaData api_gacha_data_ = new RareGachaData();

		/// <summary>
		/// サモン管理用のリスト.
		/// </summary>
		private SummonArcanaData summon_data_ = new SummonArcanaData();

		/// <summary>
		/// 召還時のポップアップ参照.
		/// </summary>
		private SummonMarseillePopup summon_marseille_popup_;

		/// <summary>
		/// 召還回数.
		/// </summary>
		private int num_;

		/// <summary>
		/// 召還ガチャの種類.
		/// </summary>
		private SummonSpBanner.SummonBannerType summon_banner_type_ = SummonSpBanner.SummonBannerType.kSummonKindOracle;

		/// <summary>
		/// 召還被あるだアイテム.
		/// </summary>
		private List<GachaGetItem> get_item_;

		/// <summary>
		/// 召還時のリトライ用Postデータ.
		/// </summary>
		private GachaPostData post_data_;

		/// <summary>
		/// Summons the API.
		/// </summary>
		/// <returns>The API.</returns>
		public IEnumerator SummonApi(SummonMarseillePopup in_summon, int summon_num, int gacha_id, SummonSpBanner.SummonBannerType summon_banner_type)
		{
			// These are stored so the error popup's close handler and CheckSummonItemData can act
			// on this summon later. get_item_ is cleared so that only items from this response can
			// be shown.
			summon_marseille_popup_ = in_summon;
			summon_banner_type_ = summon_banner_type;
			num_ = summon_num;
			get_item_ = null;

			GameSystem.scene_manager.ActiveLoadingIcon(true);

			// Only kSummonKindNormal takes this branch; every other banner type, including
			// Artemis, goes through GachaRareAPI.
			if (summon_banner_type == SummonSpBanner.SummonBannerType.kSummonKindNormal)
			{
				var summon_api = new GachaNormalAPI(this);

				// New post data is built only when none is pending. After a failed request it is
				// kept, so the next call resends the earlier count and gacha id and ignores its
				// new arguments, until a success or the default error case clears it.
				if (this.post_data_ == null)
				{
					this.post_data_ = new GachaPostData();
					this.post_data_.cnt = summon_num;
				}
				summon_api.SetPostParam(this.post_data_);

				yield return StartCoroutine(summon_api.RequestToPost());

				GameSystem.scene_manager.ActiveLoadingIcon(false);
				// The code is written into the result even on failure, so GetApiSummonData reports
				// it while the arcana lists still hold the previous summon.
				api_gacha_data_.code = summon_api.GetErrorCode();
				if(api_gacha_data_.code != 0)
				{
					// FadeOn and NextLayer here are undone by FadeOff and BackLayer in
					// CloseNomalErrorPopup.
					GameSystem.fade_controller.FadeOn();
					API.ErrorCodeList.ErrorCodePopup(api_gacha_data_.code, 100,
						close_delegate: CloseNomalErrorPopup);
					GameSystem.button_controller.NextLayer();
						yield break;
				}

				// A normal summon records zero for both amethyst counts in the result.
				api_gacha_data_.amethyst = 0;
				api_gacha_data_.freeAmethyst = 0;
				api_gacha_data_.get_arcana = summon_api.data.get_arcana;
				api_gacha_data_.user_arcana = summon_api.data.user_arcana;
			}
			else
			{
				var summon_api = new GachaRareAPI(this);

				if (this.post_data_ == null)
				{
					this.post_data_ = new GachaPostData();
					this.post_data_.cnt = summon_num;
					this.post_data_.type = gacha_id;
				}
				summon_api.SetPostParam(this.post_data_);

				yield return StartCoroutine(summon_api.RequestToPost());
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				api_gacha_data_.code = summon_api.GetErrorCode();
				if(api_gacha_data_.code != 0)
				{
					GameSystem.fade_controller.FadeOn();
					API.ErrorCodeList.ErrorCodePopup(api_gacha_data_.code, 100,
						close_delegate: CloseNomalErrorPopup);
					GameSystem.button_controller.NextLayer();
					yield break;
				}

				api_gacha_data_.amethyst = summon_api.data.amethyst;
				api_gacha_data_.freeAmethyst = summon_api.data.freeAmethyst;
				api_gacha_data_.get_arcana = summon_api.data.get_arcana;
				api_gacha_data_.user_arcana = summon_api.data.user_arcana;
				// For Artemis, get_item_ stays null from the start of the method, so
				// CheckSummonItemData shows no item popup.
				if(summon_banner_type != SummonSpBanner.SummonBannerType.kSummonKindArtemis)
				{
					get_item_ = summon_api.data.get_item;
				}
			}
			post_data_ = null;

			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// The lists are replaced only after a successful request, so after an error
			// GetSummonData still returns the previous summon's lists.
			this.summon_data_.get_summon_arcana_data = new List<GetSummonArcanaData>();
			this.summon_data_.user_summon_arcana_data = new List<UserSummonArcanaData>();

			// 獲得アルカナからリストを作成する
			for (int ii = 0; ii < api_gacha_data_.get_arcana.Count; ii++)
			{
				var summon = new GetSummonArcanaData();
				summon.arcana_id = (int)api_gacha_data_.get_arcana[ii].arcanaId;
				summon.evp = (int)api_gacha_data_.get_arcana[ii].evp;
				summon.exp = (int)api_gacha_data_.get_arcana[ii].exp;
				summon.level = (int)api_gacha_data_.get_arcana[ii].level;
				summon.number = (int)api_gacha_data_.get_arcana[ii].number;
				summon.rank = (int)api_gacha_data_.get_arcana[ii].rank;
				summon.suit = (int)api_gacha_data_.get_arcana[ii].suitId;
				summon.new_flag = (int)api_gacha_data_.get_arcana[ii].newFlag;
				summon.beforeArcanaId = api_gacha_data_.get_arcana[ii].beforeArcanaId;

				// The suit comes from the arcana manager's lookup by id, not from the response's
				// suitId field.
				int suit = GameSystem.arcana_manager.GetSuit((int)api_gacha_data_.get_arcana[ii].arcanaId);
				// The server rank is shifted down by one before it is passed on; for example, rank
				// 3 becomes 2. SP arcana are passed 3 instead.
				int rank = (int)api_gacha_data_.get_arcana[ii].rank - 1;
				int id = (int)api_gacha_data_.get_arcana[ii].arcanaId;

				// The manager is told about a suit only when its slot is still null, so a suit
				// that is already loaded keeps its existing data.
				if (GameSystem.arcana_manager.arcana_data[suit] == null)
				{
					if (GameSystem.arcana_manager.IsSPArcana(id))
					{
						rank = 3;
					}
					GameSystem.arcana_manager.AddArcanaData(suit, rank, 0, api_gacha_data_.get_arcana[ii].appearanceIds);
				}

				this.summon_data_.get_summon_arcana_data.Add(summon);
			}

			// こちらはもってるアルカナリスト
			if (api_gacha_data_.user_arcana != null)
			{
				// user_arcana may be missing from the response; in that case the owned list stays
				// empty.
				for (int ii = 0; ii < api_gacha_data_.user_arcana.Count; ii++)
				{
					API.ArcanaData user_arcana = api_gacha_data_.user_arcana[ii];
					UserSummonArcanaData user_summon = new UserSummonArcanaData();
					user_summon.arcana_id = (int)user_arcana.arcanaId;
					user_summon.evp = (int)user_arcana.evp;
					user_summon.exp = (int)user_arcana.exp;
					user_summon.level = (int)user_arcana.level;
					user_summon.number = (int)user_arcana.number;
					user_summon.rank = (int)user_arcana.rank;
					user_summon.suit = (int)user_arcana.suitId;
					user_summon.evolution_flag = (int)user_arcana.evolutionFlag;
					user_summon.mixid_count = (int)user_arcana.mixedCnt;
					int in_disp_arcana = 0;
					// appearanceIds is a comma-separated list and only its last entry is used; for
					// example, "5,12,40" gives 40. An empty or unparsable value leaves 0.
					if(!string.IsNullOrEmpty(user_arcana.appearanceIds))
					{
						string[] arcanas = user_arcana.appearanceIds.Split(',');
						if(int.TryParse(arcanas[arcanas.Length - 1], out in_disp_arcana))
						{
							user_summon.appearanceIds = in_disp_arcana;
						}
					}
					user_summon.appearanceIds = in_disp_arcana;
					this.summon_data_.user_summon_arcana_data.Add(user_summon);
				}
			}
			Debug.Log("****** ListCreate *****");

			yield return new WaitForSeconds(0);
		}

		/// <summary>
		/// サモンした結果を取得.
		/// </summary>
		/// <returns>The API summon data.</returns>
		public RareGachaData GetApiSummonData()
		{
			// This returns the same instance that SummonApi fills in, so a later summon changes
			// what an earlier caller holds.
			return this.api_gacha_data_;
		}

		/// <summary>
		/// サモンした結果を削除.
		/// </summary>
		public void ClearApiSummonData()
		{
			// After clearing, callers get an empty result object instead of the previous one.
			this.api_gacha_data_ = null;
			this.api_gacha_data_ = new RareGachaData();
		}
		
		/// <summary>
		/// サモンした結果を取得.
		/// </summary>
		/// <returns>The summon data.</returns>
		public SummonArcanaData GetSummonData()
		{
			return this.summon_data_;
		}

		/// <summary>
		/// サモンで入手したアイテムのデータをチェックする.
		/// </summary>
		public void CheckSummonItemData()
		{
			bool is_text = false;
			string text = string.Empty;
			if(get_item_ != null && 0 < get_item_.Count)
			{
				for(int ii = 0; ii < get_item_.Count; ++ii)
				{
					// Items with an empty name or zero quantity are skipped. The rest are joined
					// by newlines, so items "A" (1) and "B" (2) give "A\nB".
					if (string.IsNullOrEmpty(get_item_[ii].name) || get_item_[ii].quantity == 0)
					{
						continue;
					}
					is_text = true;
					if (!string.IsNullOrEmpty(text))
					{
						text += "\n";
					}
					text += get_item_[ii].name;
				}
			}
			if(is_text)
			{
				var format_text = string.Empty;
				if(api_gacha_data_.get_arcana != null)
				{
					// Exactly ten arcana selects the general message whatever the banner.
					// Otherwise only Oracle, Limited and Guardian have their own text; other types
					// leave format_text empty, and no popup is shown.
					if(api_gacha_data_.get_arcana.Count == 10)
					{
						GameTextBank.GameTextList.GetText("Summon", "SUMMON_GET_GIFT_INFO", ref format_text);
					}
					else if(summon_banner_type_ == SummonSpBanner.SummonBannerType.kSummonKindOracle)
					{
						GameTextBank.GameTextList.GetText("Summon", "SUMMON_GET_GIFT_INFO_ORACLE", ref format_text);
					}
					else if (summon_banner_type_ == SummonSpBanner.SummonBannerType.kSummonKindLimited)
					{
						GameTextBank.GameTextList.GetText("Summon", "SUMMON_GET_GIFT_INFO_LIMITED", ref format_text);
					}
					else if (summon_banner_type_ == SummonSpBanner.SummonBannerType.kSummonKindGuardian)
					{
						GameTextBank.GameTextList.GetText("Summon", "SUMMON_GET_GIFT_INFO_GUARDIAN", ref format_text);
					}
				}

				if(!string.IsNullOrEmpty(format_text))
				{
					// The joined item names fill the text's first placeholder. The black back is
					// set one depth below the popup's panel depth of 300, and ClosePopup removes
					// it.
					format_text = string.Format(format_text, text);
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, 299, 0.7f);
					GameSystem.popup_manager.SetPopup(0, new Vector2(600, 400),
						true, false, format_text, ok_button_text: true, panel_depth: 300,
						ok_method: ClosePopup);

				}
			}
			else
			{
				// 戻る許可
				var l_controller = (Summon.SummonController)GameSystem.scene_controller;
				// With no items to show, the Android back key is re-enabled at once instead of
				// after a popup.
				l_controller.startFooterAndroidBackKey();
			}
			// Cleared so the same items are never listed twice.
			get_item_ = null;
		}

		/// <summary>
		/// 召還後のアイテムテキスト表示ポップアップを閉じる.
		/// </summary>
		/// <param name="flag">Flag.</param>
		private void ClosePopup(int flag)
		{
			// Removes the black back set by CheckSummonItemData before allowing the back key
			// again.
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			// 戻る許可
			var l_controller = (Summon.SummonController)GameSystem.scene_controller;
			l_controller.startFooterAndroidBackKey();
		}

		/// <summary>
		/// サモン時のエラーポップアップ.
		/// </summary>
		private void CloseNomalErrorPopup(int in_code)
		{
			// Undoes the FadeOn and NextLayer done when the error popup opened.
			GameSystem.fade_controller.FadeOff();
			GameSystem.button_controller.BackLayer();
			switch(in_code)
			{
				// For -1, the selection matching the stored banner type is reopened. Paid banners
				// pick the one or multi button by the stored count; for example, num_ 1 calls
				// AccountingOneButton.
				case -1:
					{
						switch (summon_banner_type_)
						{
							case SummonSpBanner.SummonBannerType.kSummonKindNormal:
								summon_marseille_popup_.NormalSummonSelect();
								break;
							case SummonSpBanner.SummonBannerType.kSummonKindOracle:
							case SummonSpBanner.SummonBannerType.kSummonKindLimited:
							case SummonSpBanner.SummonBannerType.kSummonKindGuardian:
								if (num_ == 1)
								{
									summon_marseille_popup_.AccountingOneButton(0);
								}
								else
								{
									summon_marseille_popup_.AccountingMultiButton(0);
								}
								break;
							case SummonSpBanner.SummonBannerType.kSummonKindArtemis:
								summon_marseille_popup_.ArtemisSummonSelect();
								break;
						}
					}
					break;
				// This code removes the black back and moves to the Shop scene.
				case 20124:
					{
						GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
						GameSystem.scene_manager.NextScene((int)Common.SceneName.Shop);
					}
					break;
				default:
					{
						// For other codes, the pending post data is dropped so the next summon
						// builds fresh parameters from its own arguments.
						post_data_ = null;
						summon_marseille_popup_.NormalSummonActive(true);
						if (summon_banner_type_ == SummonSpBanner.SummonBannerType.kSummonKindArtemis)
						{
							summon_marseille_popup_.NormalCloseButton(0);
						}
					}
					break;
			}
		}

		void OnDestroy()
		{
			// References are dropped so the popup and result objects are not kept alive by this
			// component.
			this.api_gacha_data_ = null;
			this.summon_data_ = null;

			this.summon_marseille_popup_ = null;
		}
	}
}
