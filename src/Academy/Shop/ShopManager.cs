/*
 * Builds the shop screen out of pooled prefabs and gives the rest of the shop read-only access to
 * each piece. Initialize runs one Create step per piece. Each step registers a PrefabPool for its
 * prefab with the scene controller, spawns one instance, parents it under this manager at unit
 * local scale and keeps the component. The five menu and popup pieces receive this manager in
 * their own Initialize so they can reach one another through it. The buy list and cash register
 * are initialized without it. DespownShopPrefab returns all seven instances to their pools and
 * drops every reference, including the prefab sources.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

using GameTextBank;
using Academy.GameData;

namespace Academy.Shop
{
    /// <summary>
    /// Generic base typed on ShopController. scene_controller_, used for every pool call and for
    /// GetBuyAmethystData, is inherited from it rather than declared here.
    /// </summary>
    public class ShopManager :Academy.Common.ManagerBase<ShopController>
    {
        //	 Variable


        [SerializeField] private       Transform         main_menu_trans_            = null;
        /// <summary>
        /// Prefab sources set in the Inspector. Each Create method builds a pool from one of these
        /// and spawns from the same transform, so each must point at a prefab that carries the
        /// matching menu component.
        /// </summary>
        [SerializeField] private       Transform         amethyst_menu_trans_        = null;
        [SerializeField] private       Transform         coordinate_buy_menu_trans_  = null;
        [SerializeField] private       Transform         print_again_menu_trans_     = null;
        [SerializeField] private       Transform         non_amethyst_pop_trans_     = null;

        [SerializeField] private       ShopTeacher       shop_teacher_               = null;
        /// <summary>
        /// Unlike the transform fields above, these two are typed by component, so their Create
        /// methods pass the prefab's .transform to the pool.
        /// </summary>
        [SerializeField] private       ShopBuyListObject shop_buy_list_object_prefab_= null;
        [SerializeField] private       ShopCashRegister  shop_cash_register_prefab_  = null;

        /// <summary>
        /// Spawned instances, filled only by the Create methods during Initialize and set back to
        /// null by DespownShopPrefab. Outside that window the public getters return null.
        /// </summary>
        private ShopMainManu         shop_main_menu_             = null;
        private ShopAmethystMenu     amethyst_menu_              = null;
        private ShopCoordinateBuyMenu    coordinate_buy_menu_        = null;
        private ShopPrintAgainMenu      print_again_menu_           = null;
        private ShopNonAmethystPop      non_amethyst_pop_           = null;
        private ShopBuyListObject       shop_buy_list_object_       = null;
        private ShopCashRegister        shop_cash_register_         = null;

        /// <summary>
        /// Scene key the shop pieces pass to GameTextList.GetTable to find their text entries,
        /// exposed through TextBankSceneName.
        /// </summary>
        private const string TextBankSceneName_ = "Shop";

        //	 Property

        //	 Get
        public ShopMainManu         shop_main_menu              { get { return shop_main_menu_;         } }
        public ShopAmethystMenu     amethyst_menu               { get { return amethyst_menu_;          } }
        public ShopCoordinateBuyMenu    coordinate_buy_menu         { get { return coordinate_buy_menu_;    } }
        public ShopPrintAgainMenu      print_again_menu            { get { return print_again_menu_;       } }
        public ShopNonAmethystPop       non_amethyst_pop            { get { return non_amethyst_pop_;       } }
        public ShopTeacher              shop_teacher                { get { return shop_teacher_;           } }
        public ShopBuyListObject        shop_buy_list_object        { get { return shop_buy_list_object_;   } }
        public ShopCashRegister         shop_cash_register          { get { return shop_cash_register_;     } }
        public string                   TextBankSceneName           { get { return TextBankSceneName_;      } }

        // Method

        public override void Initialize(ShopController controller)
        {
            // Kept ahead of the Create steps, which all go through scene_controller_.
            base.Initialize(controller);

            // Each step spawns and initializes one piece. A piece that looked up another through
            // the manager during its own Initialize would need that piece created earlier in this
            // list.
            CreateMainMenu();
            CreateAmethystMenu();
            CreateCoordinateBuyMenu();
            CreatePrintAgainMenu();
            CreateNonAmethystPop();
            CreateShopBuyListObject();
            CreateShopCashRegister();
        }

        /// <summary>
        /// Passes straight through to the scene controller; the manager holds no copy of the
        /// purchase data.
        /// </summary>
        public List<ShopAmethystBuyData> GetBuyAmethystData()
        {
            return scene_controller_.GetBuyAmethystData();
        }

        /// <summary>
        /// Reverse of Initialize: returns the seven spawned instances to their pools, then clears
        /// both the prefab sources and the instance fields.
        /// </summary>
        public void DespownShopPrefab()
        {
            // Needs Initialize to have run, since each line reads .transform from a spawned
            // instance and that throws on a null field.
            scene_controller_.PoolDespown(shop_main_menu_        .transform);
            scene_controller_.PoolDespown(amethyst_menu_         .transform);
            scene_controller_.PoolDespown(coordinate_buy_menu_   .transform);
            scene_controller_.PoolDespown(print_again_menu_      .transform);
            scene_controller_.PoolDespown(non_amethyst_pop_      .transform);
            scene_controller_.PoolDespown(shop_buy_list_object_  .transform);
            scene_controller_.PoolDespown(shop_cash_register_    .transform);

            // The prefab sources are cleared too, so the Create methods can't run again on this
            // manager until new references are assigned.
            main_menu_trans_        = null;
            amethyst_menu_trans_    = null;
            coordinate_buy_menu_trans_ = null;
            print_again_menu_trans_ = null;
            non_amethyst_pop_trans_ = null;
            shop_buy_list_object_prefab_ = null;
            shop_cash_register_prefab_ = null;

            // After this block every public getter except shop_teacher and TextBankSceneName
            // returns null.
            shop_main_menu_     = null;
            amethyst_menu_      = null;
            coordinate_buy_menu_    = null;
            print_again_menu_       = null;
            non_amethyst_pop_       = null;
            shop_buy_list_object_   = null;
            shop_cash_register_     = null;
        }

        void CreateMainMenu()
        {
            // Same pattern as the other Create methods: wrap the prefab in a PrefabPool, register
            // it, spawn one instance by the same prefab, then reparent it and take the component.
            PrefabPool prefab_pool = new PrefabPool(main_menu_trans_);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            // Asks for an instance by the same transform the pool was just built from.
            Transform spawn_trans = scene_controller_.PoolObjectCreate(main_menu_trans_);

            // Setting Transform.parent keeps the world scale, so localScale is reset to one
            // afterwards to make the piece follow this manager's scale.
            spawn_trans.parent = base.transform;
            spawn_trans.localScale = Vector3.one;

            // The prefab must carry a ShopMainManu component; otherwise GetComponent returns null
            // and the Initialize call on it fails.
            shop_main_menu_ = spawn_trans.GetComponent<ShopMainManu>();
            shop_main_menu_.Initialize(this);
        }

        void CreateAmethystMenu()
        {
            PrefabPool prefab_pool = new PrefabPool(amethyst_menu_trans_);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            Transform spawn_trans = scene_controller_.PoolObjectCreate(amethyst_menu_trans_);

            spawn_trans.parent = base.transform;
            spawn_trans.localScale = Vector3.one;

            amethyst_menu_ = spawn_trans.GetComponent<ShopAmethystMenu>();
            amethyst_menu_.Initialize(this);
        }

        void CreateCoordinateBuyMenu()
        {
            PrefabPool prefab_pool = new PrefabPool(coordinate_buy_menu_trans_);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            Transform spawn_trans = scene_controller_.PoolObjectCreate(coordinate_buy_menu_trans_);

            spawn_trans.parent = base.transform;
            spawn_trans.localScale = Vector3.one;

            coordinate_buy_menu_ = spawn_trans.GetComponent<ShopCoordinateBuyMenu>();
            coordinate_buy_menu_.Initialize(this);
        }

        void CreatePrintAgainMenu()
        {
            PrefabPool prefab_pool = new PrefabPool(print_again_menu_trans_);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            Transform spawn_trans = scene_controller_.PoolObjectCreate(print_again_menu_trans_);

            spawn_trans.parent = base.transform;
            spawn_trans.localScale = Vector3.one;

            print_again_menu_ = spawn_trans.GetComponent<ShopPrintAgainMenu>();
            print_again_menu_.Initialize(this);
        }

        void CreateNonAmethystPop()
        {
            PrefabPool prefab_pool = new PrefabPool(non_amethyst_pop_trans_);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            Transform spawn_trans = scene_controller_.PoolObjectCreate(non_amethyst_pop_trans_);

            spawn_trans.parent = base.transform;
            spawn_trans.localScale = Vector3.one;

            non_amethyst_pop_ = spawn_trans.GetComponent<ShopNonAmethystPop>();
            non_amethyst_pop_.Initialize(this);
        }

        void CreateShopBuyListObject()
        {
            // Built from the component's transform, because this prefab is referenced by its
            // ShopBuyListObject type rather than as a Transform.
            PrefabPool prefab_pool = new PrefabPool(shop_buy_list_object_prefab_.transform);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            Transform spawn_trans = scene_controller_.PoolObjectCreate(shop_buy_list_object_prefab_.transform);

            // Here the component is taken first and reparented through its own transform, which is
            // the same object as spawn_trans.
            shop_buy_list_object_ = spawn_trans.GetComponent<ShopBuyListObject>();
            shop_buy_list_object_.transform.parent = base.transform;
            shop_buy_list_object_.transform.localScale = Vector3.one;

            // Unlike the menu pieces, the buy list and cash register receive no manager reference.
            shop_buy_list_object_.Initialize();
        }

        void CreateShopCashRegister()
        {
            PrefabPool prefab_pool = new PrefabPool(shop_cash_register_prefab_.transform);

            scene_controller_.PrefabPoolCreate(prefab_pool);

            Transform spawn_trans = scene_controller_.PoolObjectCreate(shop_cash_register_prefab_.transform);

            shop_cash_register_ = spawn_trans.GetComponent<ShopCashRegister>();
            shop_cash_register_.transform.parent = base.transform;
            shop_cash_register_.transform.localScale = Vector3.one;

            shop_cash_register_.Initialize();
        }
    }
}
