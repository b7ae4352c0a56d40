/*
 * Drives the summon screen's character balloon panel: it picks the gacha to pull (normal, Artemis,
 * or a paid one chosen by the caller), uses SummonUtility to decide from the player's amethyst
 * whether to offer single or multi pulls, and runs the summon request coroutine. On response code
 * 0 it hands the result to the effect view. The shared state is gacha_list_data_, set by
 * AccountingSummonSelect, ArtemisSummonSelect or NormalSummonStartButton and read by the purchase
 * and probability buttons. Initialize must run first, because nearly every method goes through
 * manager_. Opening a panel turns on the fade back panel, the header back button and the Android
 * back key routing, and NormalCloseButton turns them off again.
 */
using System;
using Academy;
using System.Collections;
using System.Collections.Generic;
using API;
using Academy.Common;
using UnityEngine;
using Academy.UI;
using GameTextBank;
using FadeController = Academy.UI.FadeController;
using URLList = Academy.URLList;

namespace Academy.Summon
{
    //保持してるマールシェのPOPの設定
    public class SummonMarseillePopup : MonoBehaviour
    {
        //サイズ調整用のオブジェクト
        private enum BalloonSize
        {
            /// <summary>
            /// Each value is a pixel height written straight into balloon_sprite_.height by
            /// BalloonSizeSet: 150 for the top and no-amethyst states, 400 when a multi pull is
            /// affordable, 300 when only a single pull is.
            /// </summary>
            Top = 150,//最上部(初期状態)
            Summon = 350,
            OneSummon = 300,
            SummonMulti = 400
        };

        /// <summary>
        /// Pairs a tag, resolved to a file name through TextureList.GetFileName, with the
        /// SetBinderTexture that loads it during Initialize.
        /// </summary>
        [System.Serializable]
        private struct BinderFile
        {
            public string tag_;
            public SetBinderTexture binder_;
        }

        [SerializeField]
        private UILabel chara_popup_label_;

        [SerializeField]
        private UISprite balloon_sprite_;

        [SerializeField]
        private GameObject accounting_pop_obj_;

        [SerializeField]
        private ButtonTemplate accounting_one_button_;

        [SerializeField]
        private ButtonTemplate accounting_multi_button_;

        /// <summary>
        /// Shows the number of pulls offered by the multi button, taken from
        /// SummonUtility.GetSummonCount.
        /// </summary>
        [SerializeField]
        private SpriteNumber multi_number_;

        [SerializeField]
        private GameObject non_amethyst_obj_;

        [SerializeField]
        private ButtonTemplate amethyst_yes_button_;

        [SerializeField]
        private ButtonTemplate amethyst_no_button_;

        //10回スターターの本数記載
        [SerializeField]
        private GameObject multi_bonus_obj_;

        [SerializeField]
        private SpriteNumber one_amethyst_num_;

        [SerializeField]
        private SpriteNumber multi_amethyst_num_;

        [SerializeField]
        private GameObject square_obj_;

        [SerializeField]
        private GameObject multi_prompt_obj_;

        [SerializeField]
        private ButtonTemplate probability_button_;

        [SerializeField]
        private List<BinderFile> binders_;
        
        /// <summary>
        /// While the no-amethyst window is open, this key sends OnClick to the No button;
        /// NormalCloseButton points it at null again.
        /// </summary>
        [SerializeField]
        private AndroidBackKey android_back_key_;

        //追加分
        SummonManager manager_ = null;

        /// <summary>
        /// Null until a gacha is chosen; SummonAmethystCheck and ProbabilityButton both return
        /// early while it is null.
        /// </summary>
        API.GachaListData gacha_list_data_ = null;

        //排出確率表示画面のリスト（ガチャによって見せる画面が違うため、プレハブを取得する）
        [SerializeField]
        private SummonGachaRatePopup gacha_rate_popup_prefab_;

        //ガチャID<排出確率表示画面の辞書
        Dictionary<int, SummonGachaRatePopup> gacha_rate_popup_dict_ = new Dictionary<int, SummonGachaRatePopup>();

        [SerializeField]
        private MoveCurveAnimation marseill_move_ = null;

        public MoveCurveAnimation marseill_move
        {
            get
            {
                return marseill_move_;
            }
        }

        //自分自身に対してポップの初期設定
        public void Initialize(SummonManager manager)
        {          
            // Each binder's texture load runs as a coroutine on this component, and the callback
            // applies the loaded texture once it arrives.
            foreach (var binder in binders_)
            {
                string file_name = TextureList.GetFileName(binder.tag_);
                StartCoroutine(binder.binder_.LoadTexture(file_name, (p) =>
                {
                    p.Apply();
                }));
            }

            // manager_ must be set before SummonTopLabelSet, which reads
            // manager_.TextBankSceneName to fetch the balloon text.
            manager_ = manager;

            this.transform.localScale = new Vector3(1, 1, 1);
            SummonTopLabelSet();
            accounting_one_button_.SetDelegate(AccountingOneButton);
            accounting_multi_button_.SetDelegate(AccountingMultiButton);
            amethyst_no_button_.SetDelegate(NormalCloseButton);
            amethyst_yes_button_.SetDelegate(AmethystBuyButton);
            probability_button_.SetDelegate(ProbabilityButton);

            // Starts in the top state with the header back button hidden; its hide animation
            // resets the back button once it ends.
            CloseButtonActive(false);
        }
        //追加分ここから
        //SummonMarseillePopupのアクティブを設定
        public void MarseillePopupActive(bool active)
        {
            gameObject.SetActive(active);
        }

        //ウィンドウをリセットしたい時に使用
        public void MarseillePopupReset()
        {
            gameObject.SetActive(true);
            SummonTopLabelSet();
            CloseButtonActive(false);
            accounting_one_button_.gameObject.SetActive(false);
            accounting_multi_button_.gameObject.SetActive(false);
            probability_button_.gameObject.SetActive(false);
            square_obj_.SetActive(false);
            multi_prompt_obj_.SetActive(false);

            manager_.SetTopButtonActive(true);
           
        }

        //普通の召喚を選択した時のウィンドウ処理
        public void NormalSummonSelect()
        {
            // Turns on the fade back panel; NormalCloseButton is where BackOff turns it off again.
            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, -3, 0);
            accounting_one_button_.gameObject.SetActive(false);
            accounting_multi_button_.gameObject.SetActive(false);
            probability_button_.gameObject.SetActive(false);
            square_obj_.SetActive(false);
            multi_prompt_obj_.SetActive(false);
          
            //普通の召喚開始
            NormalSummonStartButton(0);
        }

        //召喚会計の会計補填召喚を選択した時のウィンドウ処理
        public void AccountingSummonSelect(API.GachaListData gacha_list_data)
        {
            // The chosen gacha is kept for the one, multi and probability buttons pressed later.
            gacha_list_data_ = gacha_list_data;

            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, -3, 0);
            
            //選択ウィンドウを下に下げる
            manager_.summon_type_select.TypeSelectActive(false);

            //最上部の戻るボタンの会設定
            CloseButtonActive(true);

            //会計画面をPOPさせる
            accounting_pop_obj_.SetActive(true);

            string msg = string.Empty;
            // The flags are tested in order rare, limited, guardian, so a gacha with both
            // rareGacha and limitedGacha equal to 1 gets TEXT_02. If no flag is 1, the label is
            // set to the empty string.
            if (gacha_list_data_.rareGacha == 1)
            {
                TextTable text_table = GameTextList.GetTable(manager_.TextBankSceneName, "SUMMON_MARSEILLE_TEXT_02");
                msg = text_table.text;
            }
            else if (gacha_list_data_.limitedGacha == 1)
            {
                TextTable text_table = GameTextList.GetTable(manager_.TextBankSceneName, "SUMMON_MARSEILLE_TEXT_05");
                msg = text_table.text;
            }
            else if (gacha_list_data_.guardianGacha == 1)
            {
                msg = GameTextList.GetTable(manager_.TextBankSceneName, "SUMMON_MARSEILLE_TEXT_06").text;
            }
            chara_popup_label_.text = msg;
            // Lays out the price and buttons from this gacha's cost list.
            AmethystNumCheck(gacha_list_data.cost);
        }

        public void ArtemisSummonSelect()
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, -3, 0);
            
            //選択ウィンドウを下に下げる
            manager_.summon_type_select.TypeSelectActive(false);
            accounting_one_button_.gameObject.SetActive(false);
            accounting_multi_button_.gameObject.SetActive(false);
            probability_button_.gameObject.SetActive(false);
            square_obj_.SetActive(false);
            multi_prompt_obj_.SetActive(false);
            // List.Find returns the first entry whose artemisGacha is 1, or null if no entry
            // matches.
            gacha_list_data_ = manager_.gacha_list_api_data.gachaList.Find((a) =>
            {
                return 1 == a.artemisGacha;
            });
            ArtemisSummonStart(gacha_list_data_);
        }

        //アメジストがない時に会計センターに送る為のウィンドウにさせる
        public void AccountingSummonNonAmethyst()
        {
            GameSystem.fade_controller.BackOn(FadeController.BackType.kNonePanel, -3, 0);
            
            //選択ウィンドウを下に下げる
            manager_.summon_type_select.TypeSelectActive(false);

            accounting_pop_obj_.SetActive(false);
            non_amethyst_obj_.SetActive(true);
            
            // Routes the Android back key to the No button's OnClick message; the No button's
            // delegate is NormalCloseButton.
            android_back_key_.SetSendMessageObject(amethyst_no_button_.gameObject, "OnClick");

            // The header back button is hidden here, so the Yes and No buttons are the ways out of
            // this window.
            CloseButtonActive(false);
            
            BalloonSizeSet((int)BalloonSize.Top);
            string msg = GameTextList.GetTable(manager_.TextBankSceneName, "SUMMON_MARSEILLE_TEXT_03").text;
            chara_popup_label_.text = msg;

        }

        //最初の吹き出しの文字段組み設定
        private void SummonTopLabelSet()
        {
            string msg = GameTextList.GetTable(manager_.TextBankSceneName, "SUMMON_MARSEILLE_TEXT_04").text;
            chara_popup_label_.text = msg;
            BalloonSizeSet((int)BalloonSize.Top);
        }

        //アメジストの数が足りてるかチェックする
        private bool SummonAmethystCheck()
        {
            // With no gacha chosen, the check fails, and the one and multi buttons send the player
            // to the no-amethyst window.
            if (gacha_list_data_ == null) { return false; }

            return SummonUtility.EnableSummon(new CostData(0, gacha_list_data_.cost));//個数が足りてるかのチェック
        }

        //十連がアメジストで出来るか確認する
        private void AmethystNumCheck(List<API.GachaCost> cost)
        {
            // Branches on whether a multi pull is affordable. The multi branch shows both buttons
            // in a 400-high balloon and takes the pull count and total price from SummonUtility.
            // If IsOverMaxAmount is true, it shows the bonus object in place of the prompt. The
            // single branch hides the multi button, uses a 300-high balloon and places the prompt
            // at y -290 instead of -350. Both branches put the one button at y -145.
            CostData cost_data = new CostData(0, cost);//コスト情報をセット

            if (SummonUtility.EnableMultiSummon(cost_data))
            {
                BalloonSizeSet((int)BalloonSize.SummonMulti);
                accounting_one_button_.gameObject.SetActive(true);
                accounting_multi_button_.gameObject.SetActive(true);
                probability_button_.gameObject.SetActive(true);
                square_obj_.SetActive(true);
                accounting_one_button_.transform.localPosition = new Vector3(0, -145, 0);
                multi_bonus_obj_.SetActive(false);

                int multi_num = SummonUtility.GetSummonCount(cost_data); 
                int multi_amount = SummonUtility.GetSummonAmount(cost_data);
                //最大値を超えるなら、ボーナス表示にする
                if (SummonUtility.IsOverMaxAmount(cost_data))
                {
                    multi_bonus_obj_.SetActive(true);
                    multi_prompt_obj_.SetActive(false);
                }
                else
                {
                    multi_prompt_obj_.SetActive(true);
                    multi_prompt_obj_.transform.localPosition = new Vector3(0, -350, 0);
                }

                multi_number_.SetNum(multi_num);
                // min_amount_ is shown as the price of a single pull.
                one_amethyst_num_.SetNum(cost_data.min_amount_);//1回あたりの値段
                multi_amethyst_num_.SetNum(multi_amount);//召喚回数分の値段
            }
            else
            {
                BalloonSizeSet((int)BalloonSize.OneSummon);
                accounting_one_button_.gameObject.SetActive(true);
                probability_button_.gameObject.SetActive(true);
                accounting_multi_button_.gameObject.SetActive(false);
                accounting_one_button_.transform.localPosition = new Vector3(0, -145, 0);

                one_amethyst_num_.SetNum(cost_data.min_amount_);
                square_obj_.SetActive(true);
                multi_prompt_obj_.SetActive(true);
                multi_prompt_obj_.transform.localPosition = new Vector3(0, -290, 0);
            }

        }

        //戻るボタン
        public void NormalCloseButton(int flag)
        {
            // Undoes everything the select methods opened: it restores the top label, hides every
            // purchase element and the no-amethyst window, raises the type-select window, clears
            // the back key, shows the top buttons, turns off the fade panel and turns the footer
            // back key on again. The header back button and the No button both call it, and the
            // flag is ignored.
            SummonTopLabelSet();
            GameSystem.header.BackButtonAnimation(false);
            CloseButtonActive(false);
            accounting_one_button_.gameObject.SetActive(false);
            accounting_multi_button_.gameObject.SetActive(false);
            probability_button_.gameObject.SetActive(false);
            square_obj_.SetActive(false);
            multi_prompt_obj_.SetActive(false);
            non_amethyst_obj_.SetActive(false);
            manager_.summon_type_select.TypeSelectActive(true);

            //AndoridのバックキーをNoneに
            android_back_key_.SetSendMessageObject(null, "OnClick");
            manager_.SetTopButtonActive(true);
            GameSystem.fade_controller.BackOff(FadeController.BackType.kNonePanel);
            manager_.scene_controller_.startFooterAndroidBackKey();
        }

        //単発召喚か召喚会計を押して召喚するときベース
        public void AccountingOneButton(int flag)
        {
            //アメジストが足りてるかの判定
            if (SummonAmethystCheck() == false)
            {
                //アメジスト不足時のウィンドウへ遷移
                AccountingSummonNonAmethyst();
                return;
            }
            // The header back button is cleared before the request starts.
            GameSystem.header.ResetBackButton();
            StartCoroutine(this.ConnectSummonAPI(gacha_list_data_, 1));
        }

        //10連召喚が召喚会計を押して召喚するときベース
        public void AccountingMultiButton(int flag)
        {
            //アメジストが足りてるかの判定
            if (SummonAmethystCheck() == false)
            {
                //アメジスト不足時のウィンドウへ遷移
                AccountingSummonNonAmethyst();
                return;
            }

            GameSystem.header.ResetBackButton();

            //何回召喚出来るか取得(安い方で召喚する)
            int summon_count = SummonUtility.GetSummonCount(new CostData(0, gacha_list_data_.cost));

            StartCoroutine(this.ConnectSummonAPI(gacha_list_data_, summon_count));
        }
		//追加分ここまで

        /// <summary>
        /// 召喚画面でのバックボタンによるアニメーション設定
        /// </summary>
        /// <param name="active"></param>
        private void CloseButtonActive(bool active) 
        {
            //追加分ここから
            if (active)
            {
                //バックボタンを押したときの処理設定
                GameSystem.header.SetBackButton(NormalCloseButton, 0, 2);
                GameSystem.header.BackButtonAnimation(true);
            }
            else
            {
                // On hide, the back handler is cleared through BackButtonAnimationEnd once the
                // animation finishes.
                GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);
            }
            //追加分ここまで
        }

        /// <summary>
        /// bug修正 ヘッダフッターを押せないポップアップでバックキーを押すことが出来てしまうのを修正するための対処
        /// </summary>
        private void BackButtonAnimationEnd()
        {
            GameSystem.header.ResetBackButton();
        }
        /// <summary>
        /// ドット絵吹き出し用サイズ調整
        /// </summary>
        /// <param name="size"></param>
        private void BalloonSizeSet(int size)
        {
            // Receives a BalloonSize value cast to int and uses it directly as the sprite height.
            balloon_sprite_.height = size;
        }

        /// <summary>
        /// 普通の召喚
        /// </summary>
        public void NormalSummonStartButton(int flag)
        {
            //追加分ここから
            gacha_list_data_ = manager_.gacha_list_api_data.gachaList.Find((a) =>
            {
                return 1 == a.normalGacha;
            });
            //追加分ここまで
            StartCoroutine(this.ConnectSummonAPI(gacha_list_data_, 1));
            // StartCoroutine returns once ConnectSummonAPI first yields, so this line runs while
            // the request may still be pending.
            manager_.summon_type_select.NormalSummonActive(false);
        }

        /// <summary>
        /// Forwards to the type-select view so other code can switch the normal summon control
        /// through this panel.
        /// </summary>
        public void NormalSummonActive(bool in_active)
        {
            manager_.summon_type_select.NormalSummonActive(in_active);
        }

        /// <summary>
        /// アルテミス召喚
        /// </summary>
        private void ArtemisSummonStart(API.GachaListData data)
        {
            // Artemis pulls are always requested as a single pull.
            StartCoroutine(this.ConnectSummonAPI(data, 1));
        }

        /// <summary>
        /// APIを呼んで、召喚する
        /// </summary>
        public IEnumerator ConnectSummonAPI(API.GachaListData gacha_data, int num)
        {
            // Earlier results are cleared before the request, and the banner type derived from the
            // gacha decides which effect type starts afterwards.
            manager_.summon_arcana_data.ClearApiSummonData();
            SummonSpBanner.SummonBannerType banner_type = SummonUtility.GetType(gacha_data);

            // NextLayer and BackLayer bracket the request on the button controller; BackLayer runs
            // only after the nested SummonApi coroutine has finished.
            GameSystem.button_controller.NextLayer();
            yield return StartCoroutine(manager_.summon_arcana_data.SummonApi(this, num, gacha_data.id, banner_type));
            GameSystem.button_controller.BackLayer();

            RareGachaData summon_data = manager_.summon_arcana_data.GetApiSummonData();
            // Only code 0 starts an effect; any other code leaves the screen as it was, and any
            // banner type outside these five cases also starts nothing.
            if (summon_data.code == 0)
            {
                switch (banner_type)
                {
                    case SummonSpBanner.SummonBannerType.kSummonKindArtemis:
                        manager_.summon_effect_view.SummonStart(summon_data, Academy.Common.GameData.SummonType.Artemis);
                        break;
                    case SummonSpBanner.SummonBannerType.kSummonKindNormal:
                        // A normal summon sets the user's summon_ticket count to 0, and the
                        // type-select window is lowered only after the result has arrived.
                        GameSystem.user.item_data.summon_ticket = 0;

                        manager_.summon_effect_view.SummonStart(summon_data, Academy.Common.GameData.SummonType.Normal);
                        //召喚結果が返ってきてから選択ウィンドウを下に下げる
                        manager_.summon_type_select.TypeSelectActive(false);
                        break;
                    case SummonSpBanner.SummonBannerType.kSummonKindOracle:
                    case SummonSpBanner.SummonBannerType.kSummonKindLimited:
                    case SummonSpBanner.SummonBannerType.kSummonKindGuardian:
                        manager_.summon_effect_view.SummonStart(summon_data, Academy.Common.GameData.SummonType.Accounting);
                        break;
                }
            }
        }
		
        //アメジスト補充の購入画面に行ける
        private void AmethystBuyButton(int flag)
        {
            // Opens the header's amethyst purchase popup; the flag is ignored.
            GameSystem.header.AmethystBuyPopCall();
        }

        //アルカナの排出確率を確認出来るボタン
        private void ProbabilityButton(int flag)
        {
            // The rate popup is created on first use for each gacha id and cached, and it is
            // created again when the cached reference compares equal to null. If the prefab or
            // CreatePopup gives null, the method returns with this panel still shown. Initialize
            // runs only when a popup is created, so a second tap for the same id reuses the first
            // popup as it was set up.
            if (gacha_list_data_ == null) { return; }

            //ガチャIDに対応する排出確率表示画面が存在するかどうかを判定
            if(gacha_rate_popup_dict_.ContainsKey(gacha_list_data_.id) == false //ガチャに対応する排出確率表示画面が存在するかどうか
                || gacha_rate_popup_dict_[gacha_list_data_.id] == null) //取得したポップアップが存在するかどうか
            {
                
                //一緒にひいてもいいアルカナ、出てくる可能性のあるアルカナのリスト
                if(gacha_rate_popup_prefab_ == null)
                {
                    return;
                }

                // The popup is created under this panel's parent rather than under this panel,
                // which is hidden while the popup is open.
                SummonGachaRatePopup summongacha_rate_popup = gacha_rate_popup_prefab_.CreatePopup(gacha_list_data_.id,gacha_rate_popup_prefab_, transform.parent);
                if(summongacha_rate_popup == null)
                {
                    return;
                }

                gacha_rate_popup_dict_[gacha_list_data_.id] = summongacha_rate_popup;
                gacha_rate_popup_dict_[gacha_list_data_.id].Initialize(gacha_list_data_, manager_.summon_list_view.GetBinderTexture());
            }

            //SummonPopupを非表示
            this.gameObject.SetActive(false);

            //ラインナップボタンを非表示
            manager_.SetLineupButtonActive(false);

            //ポップアップを表示する
            gacha_rate_popup_dict_[gacha_list_data_.id].Open(ProbabilityBackButton);
        }

        private void ProbabilityBackButton()
        {
            //SummonPopupを表示
            this.gameObject.SetActive(true);

            //ラインナップボタンを表示
            manager_.SetLineupButtonActive(true);
            // Brings back the panel and the lineup button hidden by ProbabilityButton and
            // registers NormalCloseButton as the header back handler again.
            CloseButtonActive(true);
        }

        //ポイント情報が何も入っていない、もしくは他の部分で切ってしまったなどで入っていない
        private bool IsSuccess(int in_amethyst, int in_free_amethyst)
        {
            // A value of -1 in either amethyst count means no point data is present, so the check
            // fails.
            if (in_amethyst == -1 || in_free_amethyst == -1) { return false; }
            return true;
        }

        //削除時にデリゲート削除を行う
        private void OnDestroy()
        {
            // Clears the delegates that Initialize registered on the five buttons, so they no
            // longer point into this destroyed component.
            accounting_one_button_.DelegateClear();
            accounting_multi_button_.DelegateClear();
            amethyst_yes_button_.DelegateClear();
            amethyst_no_button_.DelegateClear();
            probability_button_.DelegateClear();
        }
    }

}
