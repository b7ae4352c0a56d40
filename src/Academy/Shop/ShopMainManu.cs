/*
 * Drives the shop's top menu and its coordinate submenu. Initialize must run first with the
 * ShopManager, because every view and handler reaches the scene controller, teacher and submenus
 * through manager_. SetMenuButtonDelegate gives each button its list index as return_flag.
 * MainMenuButton and CoordinateBuyButton switch on that index against MainMenuList and
 * CoordinateBuyMenuList, so the inspector order of the button lists must match those enums.
 * Several choices call NextLayer and play the teacher's nod animation, opening the next submenu in
 * its callback. The view methods refresh the new badges from the scene controller's is_new flags.
 */
namespace Academy.Shop
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using API;
    using CharacterAvatar;
    using Launcher;
    using Common;
    using GameTextBank;
    using UI;
    using MyRoom;

    public class ShopMainManu : UnityEngine.MonoBehaviour
    {

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject menu_base_object_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject main_menu_object_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject coordinate_buy_menu_object_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject grimoire_shop_button_obj_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject grimoire_shop_line_obj_;

        /// <summary>
        /// Indexed by MainMenuList; entry i receives return_flag i.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<ButtonTemplate> main_button_list_ = new List<ButtonTemplate>();

        /// <summary>
        /// Indexed by CoordinateBuyMenuList in the same way.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<ButtonTemplate> coordinate_buy_button_list_ = new List<ButtonTemplate>();

        [UnityEngine.SerializeField]
        private UIScrollView main_menu_scroll_;

        [UnityEngine.SerializeField]
        private UIScrollView coordinate_buy_menu_scroll_;

        /// <summary>
        /// Badge objects toggled from the scene controller's is_new flags.
        /// </summary>
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject hair_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject skill_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject mascot_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_cane_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_cloak_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_cloth_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_shose_new_;
            
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_accessory_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_accessory_eye_new_;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject equip_accessory_hair_new_;

        [UnityEngine.SerializeField]
        private DesignerBanner designer_bunner_;
        /// <summary>
        /// Read-only access to the banner that Initialize sets up.
        /// </summary>
        public DesignerBanner designer_bunner { get { return designer_bunner_; } }

        [UnityEngine.SerializeField]
        private DesignerBannerItem designer_bunner_item_prefab_;

#region ステージ売りのデザイナーズ繰り返し画像
        [System.Serializable]
        private struct BinderFile
        {
            public string tag_;
            public SetBinderTexture binder_;
        }
#endregion

        private ShopManager manager_;

        /// <summary>
        /// Values double as indices into main_button_list_ and as the flags that MainMenuButton
        /// receives.
        /// </summary>
        private enum MainMenuList
        {
            Ametyst,
            CoordinateBuy,
            HairBuy,
            PrintAgain,
            PpRecovery,
            ItemBuy,
            GrimoireKey,
        }

        /// <summary>
        /// Flags for coordinate_buy_button_list_. CoordinateBuyButton maps AccessorieHead to
        /// accessory_hair and AccessoryHair to accessory.
        /// </summary>
        public enum CoordinateBuyMenuList
        {
            Wand,
            Cloak,
            Clothes,
            Shoes,
            AccessorieHead,
            AccessoryEye,
            AccessoryHair,
        }

        public enum CoordinateBuyMascotList
        {
            kMascotUpper,

            kMascotLower,
        }

        /// <summary>
        /// Must be called before any view method. It sets up the banner with its item prefab and
        /// attaches the button handlers.
        /// </summary>
        public void Initialize(ShopManager manager)
        {
            manager_ = manager;

            designer_bunner_.Initialization<DesignerBannerItem>(designer_bunner_item_prefab_);

            SetMenuButtonDelegate();
        }

        public void MenuBaseActive(bool active)
        {
            menu_base_object_.SetActive(active);
        }

        /// <summary>
        /// Shows the main menu and rebuilds the grimoire button, item button and badges each time
        /// it opens.
        /// </summary>
        public void MainMenuView()
        {
            main_menu_object_.SetActive(true);

            // Runs before the is_new flags below are read.
            manager_.scene_controller_.EquipNewCheck();

            // The grimoire button and its line object appear only when the shop list holds an item
            // with itemId 7.
            bool can_buy_grimoire = CanBuyGrimoire();

            grimoire_shop_button_obj_.SetActive(can_buy_grimoire);
            grimoire_shop_line_obj_.SetActive(can_buy_grimoire);

            // The item button stays clickable either way and only its sprite changes; pressing it
            // with no skills on sale opens the notice popup in MainMenuButton.
            if (CanBuySkill() == true)
            {
                main_button_list_[(int)MainMenuList.ItemBuy].ui_sprite.spriteName = "shop_itembtn_00";
            }
            else
            {
                main_button_list_[(int)MainMenuList.ItemBuy].ui_sprite.spriteName = "shop_itembtn_01";
            }

            skill_new_.SetActive(manager_.scene_controller_.is_new_skill);
            equip_new_.SetActive(manager_.scene_controller_.is_new_equip);
            hair_new_.SetActive(manager_.scene_controller_.is_new_hair);
            // One badge covers mascots and turns on if either the upper or the lower flag is set.
            if (manager_.scene_controller_.is_new_mascot_upper || manager_.scene_controller_.is_new_mascot_lower)
            {
                mascot_new_.SetActive(true);
            }
            else
            {
                mascot_new_.SetActive(false);
            }
            
            coordinate_buy_menu_object_.SetActive(false);
            // The grid is laid out again after the grimoire objects may have been toggled, and the
            // scroll view is then returned to its start.
            UIGrid tmp_grid = main_menu_scroll_.GetComponent<UIGrid>();
            if (null != tmp_grid)
            {
                tmp_grid.Reposition();
            }
            main_menu_scroll_.ResetPosition();
            GameSystem.header.HeaderButtonActive(true);
        }

        /// <summary>
        /// Refreshes only the seven coordinate badges, without changing which menu is shown.
        /// </summary>
        public void UpdateCoordinateNew()
        {
            equip_cane_new_.SetActive(manager_.scene_controller_.is_new_cane);
            equip_cloak_new_.SetActive(manager_.scene_controller_.is_new_cloak);
            equip_cloth_new_.SetActive(manager_.scene_controller_.is_new_cloth);
            equip_shose_new_.SetActive(manager_.scene_controller_.is_new_shose);
            equip_accessory_new_.SetActive(manager_.scene_controller_.is_new_accessory);
            equip_accessory_eye_new_.SetActive(manager_.scene_controller_.is_new_accessory_eye);
            equip_accessory_hair_new_.SetActive(manager_.scene_controller_.is_new_accessory_hair);
        }

        /// <summary>
        /// Switches to the coordinate submenu and points the header back button at MenuBackButton,
        /// which returns to the main menu.
        /// </summary>
        public void CoordinateBuyMenuView()
        {
            main_menu_object_.SetActive(false);
            coordinate_buy_menu_object_.SetActive(true);

            equip_cane_new_.SetActive(manager_.scene_controller_.is_new_cane);
            equip_cloak_new_.SetActive(manager_.scene_controller_.is_new_cloak);
            equip_cloth_new_.SetActive(manager_.scene_controller_.is_new_cloth);
            equip_shose_new_.SetActive(manager_.scene_controller_.is_new_shose);
            equip_accessory_new_.SetActive(manager_.scene_controller_.is_new_accessory);
            equip_accessory_eye_new_.SetActive(manager_.scene_controller_.is_new_accessory_eye);
            equip_accessory_hair_new_.SetActive(manager_.scene_controller_.is_new_accessory_hair);
            
            GameSystem.header.SetBackButton(MenuBackButton, 0, (int)Academy.Header.Header.OperationState.Special);
            GameSystem.header.BackButtonAnimation(true);
            coordinate_buy_menu_scroll_.ResetPosition();
        }

        /// <summary>
        /// Coroutine, so it does nothing unless run with StartCoroutine. It hides both menus,
        /// refreshes the badges and, one frame later, moves the scene's state machine to the mascot
        /// category state.
        /// </summary>
        public IEnumerator CoordinateBuyMascotView()
        {
            main_menu_object_.SetActive(false);
            coordinate_buy_menu_object_.SetActive(false);

            equip_cane_new_.SetActive(manager_.scene_controller_.is_new_cane);
            equip_cloak_new_.SetActive(manager_.scene_controller_.is_new_cloak);
            equip_cloth_new_.SetActive(manager_.scene_controller_.is_new_cloth);
            equip_shose_new_.SetActive(manager_.scene_controller_.is_new_shose);
            equip_accessory_new_.SetActive(manager_.scene_controller_.is_new_accessory);

            equip_accessory_eye_new_.SetActive(manager_.scene_controller_.is_new_accessory_eye);
            equip_accessory_hair_new_.SetActive(manager_.scene_controller_.is_new_accessory_hair);
            
            coordinate_buy_menu_scroll_.ResetPosition();

            // 確実に次のフレームでメニューを表示するために
            yield return 0;
            
            manager_.scene_controller_.shop_statemachine.SetState<ShopState.MascotShopSelectMascotCategoryState>();
        }

        /// <summary>
        /// Header back from the coordinate submenu. The main menu is rebuilt at once; when the
        /// BackButtonAnimation(false) call completes, BackButtonAnimationEnd resets the button and
        /// restarts the footer back key.
        /// </summary>
        private void MenuBackButton(int flag)
        {
            MainMenuView();
            GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);
        }

        private void BackButtonAnimationEnd()
        {
            GameSystem.header.ResetBackButton();
            manager_.scene_controller_.startFooterAndroidBackKey();
        }

        /// <summary>
        /// Each button's flag is its list position, which the handlers compare with the enum
        /// values.
        /// </summary>
        private void SetMenuButtonDelegate()
        {
            for (int i = 0; i < main_button_list_.Count; i++)
            {
                main_button_list_[i].return_flag = i;
                main_button_list_[i].SetDelegate(MainMenuButton);
            }
            for (int i = 0; i < coordinate_buy_button_list_.Count; i++)
            {
                coordinate_buy_button_list_[i].return_flag = i;
                coordinate_buy_button_list_[i].SetDelegate(CoordinateBuyButton);
            }
        }

        /// <summary>
        /// The footer back key is stopped first; paths such as the amethyst back delegate and
        /// CanNotBuyItemEnd start it again.
        /// </summary>
        private void MainMenuButton(int flag)
        {
            manager_.scene_controller_.endFooterAndroidBackKey();
            switch (flag)
            {
                case (int)MainMenuList.Ametyst:
                    GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.PurchaseAmethyst);

                    // The layer raised here is lowered in the nod callback before the amethyst
                    // menu opens. The back delegate set there plays the talk animation, opens the
                    // speech balloon with SHOP_CAITLYN_TEXT_04 and restarts the footer back key.
                    GameSystem.button_controller.NextLayer();

                    manager_.shop_teacher.StartAnimation(
                        (int)ShopTeacher.TeacherAnimation.NodCurtsy,
                        () =>
                        {
                            GameSystem.button_controller.BackLayer();
                            manager_.amethyst_menu.SetBackButtonDelegate(
                                (in_flag) =>
                                {
                                    manager_.shop_teacher.StartAnimation(
                                        (int)ShopTeacher.TeacherAnimation.Talk,
                                        () =>
                                        {
                                            manager_.shop_teacher.speech_balloon.Open(
                                                GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_04").text, 255, 150);
                                            manager_.scene_controller_.startFooterAndroidBackKey();
                                        });
                                });
                            GameSystem.header.SetBackButton(manager_.amethyst_menu.BackButton, 0, (int)Academy.Header.Header.OperationState.Special);
                            MenuBaseActive(false);
                            manager_.amethyst_menu.AmethystMenuView(null);
                        }
                    );
                    break;

                case (int)MainMenuList.CoordinateBuy:
                    GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.ClothesBuy);
                    CoordinateBuyMenuView();
                    break;

                case (int)MainMenuList.HairBuy:
                    GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.HairArrange);
                    // The main menu base is hidden inside the nod callback, just before the hair
                    // list opens, not before the animation.
                    GameSystem.button_controller.NextLayer();
                    manager_.shop_teacher.StartAnimation(
                        (int)ShopTeacher.TeacherAnimation.NodCurtsy,
                        () =>
                        {
                            MenuBaseActive(false);
                            manager_.coordinate_buy_menu.HairBuyListView();
                        }
                    );
                    break;

                case (int)MainMenuList.PrintAgain:
                    GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.PrintBuy);
                    // Print again clears the amethyst menu's back delegate and the header back
                    // handler before showing its popup.
                    manager_.amethyst_menu.SetBackButtonDelegate(null);
                    GameSystem.header.SetBackButton(null, 0, (int)Academy.Header.Header.OperationState.Special);
                    MenuBaseActive(false);
                    manager_.print_again_menu.PrintPopViewActive(true);
                    break;

                case (int)MainMenuList.PpRecovery:
                    // The PP recovery popup is opened with an empty callback, so nothing here
                    // reacts to its result.
                    GameSystem.header.PpRecoverPopupStart(Academy.Header.Header.PpPopupType.PpRecovery, (in_flag) =>
                    {
                    }, null);
                    break;

                case (int)MainMenuList.ItemBuy:
                    // With skills on sale, this opens the item list after the nod. With none, a
                    // black fade and a 600 by 300 information popup show SHOP_CAITLYN_TEXT_11, and
                    // closing the popup calls CanNotBuyItemEnd.
                    bool can_buy_item = CanBuySkill() == true;

                    if (can_buy_item == true)
                    {
                        GameSystem.button_controller.NextLayer();
                    }

                    if (can_buy_item == true)
                    {
                        manager_.shop_teacher.StartAnimation(
                            (int)ShopTeacher.TeacherAnimation.NodCurtsy,
                            () =>
                            {
                                GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.SkillItem);
                                MenuBaseActive(false);
                                manager_.coordinate_buy_menu.ItemBuyListView();
                            }
                        );
                    }
                    else
                    {
                        var message = GameTextBank.GameTextList.GetTable(manager_.TextBankSceneName, "SHOP_CAITLYN_TEXT_11").text;

                        GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 49);
                        GameSystem.popup_manager.SetPopup(Academy.Popup.PopupManager.PopupType.kInformationPopup, new UnityEngine.Vector2(600f, 300f), true, false, message, null, null, null, true, 50, CanNotBuyItemEnd);
                    }
                    break;

                case (int)MainMenuList.GrimoireKey:
                    // The grimoire view opens directly, with no teacher animation.
                    GameSystem.button_controller.NextLayer();
                    GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.GrimoireBuy);
                    manager_.coordinate_buy_menu.GrimoireKeyView();
                    
                    break;
            }

        }

        /// <summary>
        /// Maps the pressed coordinate button to an equipment category: flag 2 (Clothes) gives
        /// cloth, and a flag with no case keeps EquipCategory.max. The submenu is set to its
        /// equipment tab with the mascot tab off. The list opens after the nod animation and
        /// receives both the category and the raw flag.
        /// </summary>
        private void CoordinateBuyButton(int flag)
        {
            MenuBaseActive(false);

            CharacterAvatar.EquipCategory select_category_ = CharacterAvatar.EquipCategory.max;

            switch (flag)
            {
                case (int)CoordinateBuyMenuList.Wand:
                    select_category_ = CharacterAvatar.EquipCategory.cane;
                    break;

                case (int)CoordinateBuyMenuList.Cloak:
                    select_category_ = CharacterAvatar.EquipCategory.cloak;
                    break;

                case (int)CoordinateBuyMenuList.Clothes:
                    select_category_ = CharacterAvatar.EquipCategory.cloth;
                    break;

                case (int)CoordinateBuyMenuList.Shoes:
                    select_category_ = CharacterAvatar.EquipCategory.Shoes;
                    break;

                case (int)CoordinateBuyMenuList.AccessorieHead:
                    select_category_ = CharacterAvatar.EquipCategory.accessory_hair;
                    break;

                case (int)CoordinateBuyMenuList.AccessoryEye:
                    select_category_ = CharacterAvatar.EquipCategory.accessory_eye;
                    break;

                case (int)CoordinateBuyMenuList.AccessoryHair:
                    select_category_ = CharacterAvatar.EquipCategory.accessory;
                    break;
            }

            GameSystem.button_controller.NextLayer();

            GameSystem.header.BackButtonAnimation(Academy.Header.Header.ButtonType.kBackButton);

            manager_.coordinate_buy_menu.ActiveEquipmentTab(true);
            manager_.coordinate_buy_menu.ActiveMascotTab(false);
            manager_.coordinate_buy_menu.ResetCoordinateBuyNumIcon();

            manager_.shop_teacher.StartAnimation(
                (int)ShopTeacher.TeacherAnimation.NodCurtsy,
                () =>
                {
                    manager_.coordinate_buy_menu.CoordinateBuyListView(select_category_, flag);
                }
            );
        }

        /// <summary>
        /// True only when the shop list's skill collection exists and has at least one entry.
        /// </summary>
        private bool CanBuySkill()
        {
            if (manager_.scene_controller_.shop_list_api_data.skill == null || manager_.scene_controller_.shop_list_api_data.skill.Any() == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the item collection exists and contains an entry whose itemId is 7.
        /// </summary>
        private bool CanBuyGrimoire()
        {
            if (manager_.scene_controller_.shop_list_api_data.item == null
                || manager_.scene_controller_.shop_list_api_data.item.Any(a => (a.itemId == 7)) == false)
            {
                return false;

            }

            return true;
        }

		/// <summary>
		/// Close handler for the no-items notice popup: removes the black fade and restarts the
		/// footer back key.
		/// </summary>
		private void CanNotBuyItemEnd(int flag)
        {
            GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
            manager_.scene_controller_.startFooterAndroidBackKey();
        }

        /// <summary>
        /// Clears each button's delegate so none keeps a handler on this destroyed menu, then drops
        /// the references.
        /// </summary>
        private void OnDestroy()
        {
            menu_base_object_ = null;
            main_menu_object_ = null;
            coordinate_buy_menu_object_ = null;

            for (int i = 0; i < main_button_list_.Count; i++)
            {
                main_button_list_[i].DelegateClear();
                main_button_list_[i] = null;
            }
            main_button_list_.Clear();
            main_button_list_ = null;


            for (int i = 0; i < coordinate_buy_button_list_.Count; i++)
            {
                coordinate_buy_button_list_[i].DelegateClear();
                coordinate_buy_button_list_[i] = null;
            }
            coordinate_buy_button_list_.Clear();
            coordinate_buy_button_list_ = null;

            main_menu_scroll_ = null;
            coordinate_buy_menu_scroll_ = null;

            manager_ = null;
        }
    }
}
