/*
 * Drives a maintenance screen: Start wires three buttons, and the OK button or a return from app
 * pause runs a server check through Connect. PushOKInner hides the popup, shows the loading icon
 * and waits one second. It then either waits for a check that is already running, tracked in
 * coroutine_, or runs Connect itself. Connect sets is_end_maintenance_ when the server reports no
 * maintenance and requests a scene change. Otherwise PushOKInner shows the popup again for another
 * try.
 */
using System.Collections;
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy
{
    public class Maintenance : MonoBehaviour
    {
        [SerializeField] private DecisionButton button_official_;
        [SerializeField] private DecisionButton button_ok_;
        [SerializeField] private DecisionButton button_twitter_;
        [SerializeField] private GameObject popup_;

        /// <summary>
        /// One cached one-second wait, reused by every OK press instead of allocating a new one
        /// each time.
        /// </summary>
        private WaitForSeconds wait_ = new WaitForSeconds(1.0f);
        /// <summary>
        /// Holds only a check started by OnApplicationPause, and is null while none is running;
        /// Connect clears it when it finishes.
        /// </summary>
        private IEnumerator coroutine_;
        /// <summary>
        /// Once true, it stays true. OnApplicationPause then starts no more checks, and PushOKInner
        /// leaves the loading icon on and the popup hidden.
        /// </summary>
        private bool is_end_maintenance_ = false;

        public void Activate()
        {
            // Advances the button controller's layer before the screen is shown.
            Academy.GameSystem.button_controller.NextLayer();
            gameObject.SetActive(true);
        }

        private void CreateWebview()
        {
            // On the release server a fixed address is opened; on any other server,
            // GameConfig.BRIDGE_Information is opened.
            if (GameConfig.ConnectReleaseServer == ConnectServer.Rel)
            {
                Application.OpenURL("http://sytetor.example/");
            }
            else
            {
                Application.OpenURL(GameConfig.BRIDGE_Information);
            }
        }

        private void Start()
        {
            button_official_.SetDelegate((int p) => { CreateWebview(); });
            button_official_.ResetLayer();

            button_ok_.SetDelegate(PushOK);
            button_ok_.ResetLayer();

            button_twitter_.SetDelegate(PushTwitter);
            button_twitter_.ResetLayer();
        }

        private void PushTwitter(int flag)
        {
            Application.OpenURL("https://twitter.com/game_official_pr?lang=ja");
        }

        private void PushOK(int flag)
        {
            StartCoroutine(PushOKInner());
        }

        private IEnumerator PushOKInner()
        {
            popup_.gameObject.SetActive(false);
            GameSystem.scene_manager.ActiveLoadingIcon(true);
            yield return wait_;

            // When a check started on resume is still running, this waits frame by frame until
            // Connect clears coroutine_, so a second request is not sent.
            if(coroutine_ != null)
            {
                while (coroutine_ != null)
                {
                    yield return null;
                }
            }
            else
            {
                yield return StartCoroutine(Connect());
            }
            
            // If the check ended maintenance, a scene change is already requested, so the popup
            // stays hidden.
            if (!is_end_maintenance_)
            {
                GameSystem.scene_manager.ActiveLoadingIcon(false);
                popup_.gameObject.SetActive(true);
            }
        }

        void OnDestroy()
        {
            if (button_official_ != null) { button_official_.DelegateClear(); button_official_ = null; }
            if (button_ok_ != null) { button_ok_.DelegateClear(); button_ok_ = null; }
        }

        /// <summary>
        /// Runs only on resume (pauseStatus false). It stops any running check and starts a new
        /// one, storing it so PushOKInner can wait on it.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus && !is_end_maintenance_)
            {
                if (coroutine_ != null)
                {
                    StopCoroutine(coroutine_);
                    coroutine_ = null;
                }
                coroutine_ = Connect();
                StartCoroutine(coroutine_);
            }
        }

        private IEnumerator Connect()
        {
            yield return new WaitForEndOfFrame();
            AppGameData.temporary.is_maintenance = false;
            var api = new API.GetConnectServerAPI(this);
            api.maintenance_check = true;
            yield return StartCoroutine(api.RequestToPost());
            // Only an error-free response with data counts. Any error, or missing data, leaves
            // is_end_maintenance_ false.
            if (api.GetErrorCode() == API.ErrorCodeList.code0 && api.data != null)
            {
                // A maintenance value of zero or less means maintenance is over.
                if(api.data.maintenance <= 0)
                {
                    is_end_maintenance_ = true;

                    // From the Title scene the game reloads Title; from any other scene it goes to
                    // MyRoom.
                    if(GameSystem.scene_manager.current_scene_id == (int)SceneName.Title)
                    {
                        GameSystem.scene_manager.NextScene((int)SceneName.Title);
                    }
                    else
                    {
                        GameSystem.scene_manager.NextScene((int)SceneName.MyRoom);
                    }
                }
            }

            coroutine_ = null;
        }
    }
}
