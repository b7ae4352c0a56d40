/*
 * Runs the profile scene as a small state machine that owns itself. On start it initializes the
 * scene controller. InitializeState then reads the relay data, sets the launcher and header,
 * initializes the character detail view and moves to IdleState. IdleState opens the current user's
 * character detail, and its second callback switches to NextSceneState, which loads the scene
 * stored in next_scene_name. Each frame the active state's OnProc runs.
 */
using UnityEngine;

namespace Academy.Profile
{
    public class ProfileState : FSM.StateMachine<ProfileState>
    {
        #region serialize fields
        [SerializeField]
        private ProfileContrller controller_;
        #endregion
        #region public properties

        public Academy.Common.SceneName next_scene_name { get; set; }
        #endregion
        #region StateMachine base methods

        protected override void onAwake()
        {
            SetOwner(this);
            // The cast throws if the current scene controller is not a ProfileContrller.
            controller_ = (ProfileContrller)GameSystem.scene_controller;
        }

        protected override void onStart()
        {
            // Must run before InitializeState, which uses the character detail controller that
            // Initialize creates.
            controller_.Initialize();
            SetState<InitializeState>();
        }

        protected override void onUpdate()
        {
            if (mainState != null) mainState.OnProc();
        }

        protected override void onRelease()
        {
            base.onRelease();
        }
        #endregion
        #region substates

        public class IdleState : FSM.StateMachine<ProfileState>.StateModule
        {
            static System.Action dag;
            public override void OnEnter()
            {
                ProfileContrller controller = state_machine.owner.controller_;
                // Shows the logged-in user's own detail. The first callback is empty; the second
                // receives the detail data and leaves for the next scene.
                controller.character_detail_contrller.StartCharacterDetail(GameSystem.user.parameter.user_id, false, true, false, () =>
                {
                },
                (in_character_detail_data_) =>
                    {
                        state_machine.SetState<NextSceneState>();
                    }, null);
            }
            public override void OnExit()
            {
            }
        }


        public class InitializeState : FSM.StateMachine<ProfileState>.StateModule
        {
            public override void OnEnter()
            {
                // The scene argument must be a ProfileRelayData. With any other value the as cast
                // yields null and the next line throws.
                ProfileRelayData dat = GameSystem.scene_manager.scene_argument as ProfileRelayData;
                state_machine.owner.next_scene_name = dat.next_scene_name;
                GameSystem.launcher.ChangeLauncherInformation(Academy.Launcher.Launcher.InfomationPage.Profile, null);
                GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.Profile);
                ProfileContrller controller = state_machine.owner.controller_;
                controller.character_detail_contrller.Initialize();
                state_machine.SetState<IdleState>();
            }
            public override void OnExit()
            {
            }
        }

        public class NextSceneState : FSM.StateMachine<ProfileState>.StateModule
        {
            public override void OnEnter()
            {
                GameSystem.scene_manager.NextScene((int)(state_machine.owner.next_scene_name), true, true, null);
            }
            public override void OnExit()
            {
            }
        }
        #endregion
    }    
}
