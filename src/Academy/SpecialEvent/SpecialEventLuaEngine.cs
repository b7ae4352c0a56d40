/*
 * Drives the special-event Lua thread. Initialize binds it to the current scene controller and
 * creates the C# relay object, and Clear tears everything down. Setup either runs the loader
 * coroutine or, once the thread has ended, asks Lua to "Refresh". Readiness comes only from
 * OnEndThread, which sets is_ready, so a Setup call before then goes down the loading path again.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.Arcana;
using System.Collections;
using NLuaGlue.CSharp;

namespace Academy.SpecialEvent
{
    public class SpecialEventLuaEngine : LuaThreadController
    {
        const string lua_format_ = "event_setting_proc_{0:00}.lua";
        SpecialEventController controller_;
        NLuaHelper.CSharp.SpecialEventLuaEngine relay_lua_engine_;
        bool is_ready_;
        List<GameObject> created_obj_list_;

        public bool is_ready
        {
            get { return is_ready_; }
        }

        /// <summary>
        /// 設定情報作成.
        /// </summary>
        public SpecialEventSettingData SetupSetting()
        {
            // Only the event number is filled in, and every other field keeps its default from
            // SpecialEventSettingData.
            var settings = new SpecialEventSettingData();
            settings.eventNo = controller_.event_number;

            return settings;
        }

        public void Initialize(int event_number)
        {
            // Casts the global scene controller, so this must run while a SpecialEventController
            // scene is active or the cast throws InvalidCastException.
            controller_ = (SpecialEventController)GameSystem.scene_controller;
            relay_lua_engine_ = new NLuaHelper.CSharp.SpecialEventLuaEngine(this);
            created_obj_list_ = new List<GameObject>();
        }

        public void Clear()
        {
            // Each member is null-checked and then nulled, so Clear can run before Initialize or
            // more than once without a null dereference.
            if (relay_lua_engine_ != null) relay_lua_engine_.Destroy();
            if (created_obj_list_ != null)
            {
                for (int i = 0; i < created_obj_list_.Count; ++i)
                {
                    if (created_obj_list_[i] != null)
                    {
                        UnityEngine.GameObject.Destroy(created_obj_list_[i]);
                        created_obj_list_[i] = null;
                    }
                }
            }
            controller_ = null;
            relay_lua_engine_ = null;
            created_obj_list_ = null;
        }

        public void ChangeScene()
        {
            return;
        }

        public IEnumerator Setup(SpecialEventSettingData settings)
        {
            if (!is_ready_)
            {
                // すでにセットアップしてたら再ロードしない.
                yield return StartCoroutine(LoadLua());
            }
            else
            {
                // The relay must exist at this point, so Initialize has to run before Setup.
                relay_lua_engine_.CallLuaFunction("Refresh");
            }

            yield return 0;
        }

        IEnumerator LoadLua()
        {
            yield return 0;
        }

        ////////////////////////////////////////////////////////////
        /// LuaThreadController method
        ////////////////////////////////////////////////////////////

        protected override void UnityClassesToLoad()
        {
            base.UnityClassesToLoad();
            // Registers this engine's Lua glue type with the Lua state, in addition to the types
            // the base class loads.
            lua.Require<NLuaGlue.CSharp.SpecialEventLuaEngine>();
        }

        protected override void OnEndThread()
        {
            base.OnEndThread();

            Debug.Log("OnEndThread");
            is_ready_ = true;
            return;
        }

        /// <summary>
        /// Overrides the base Start without calling it, so nothing the base Start does runs for
        /// this engine.
        /// </summary>
        protected override void Start()
        {
            return;
        }

        private void Update()
        {
            return;
        }
    }
}
