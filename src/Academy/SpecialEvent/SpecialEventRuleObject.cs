/*
 * Holds the rule page link for a special event and shows it in the scene controller's webview.
 * Initialize takes the link from the controller when connected to the release server and uses a
 * fixed development link otherwise. It then hides the object, so is_busy reads false until
 * something activates it.
 */
using UnityEngine;

namespace Academy.SpecialEvent
{
    public class SpecialEventRuleObject : MonoBehaviour
    {
        SpecialEventController scene_controller_;
        string open_url_;

        ////////////////////////////////////////////////////////////

        public bool is_busy { get { return gameObject.activeSelf; } }

        ////////////////////////////////////////////////////////////

        public void Initialize(SpecialEventController scene_controller)
        {
            scene_controller_ = scene_controller;

            if (GameConfig.ConnectReleaseServer == ConnectServer.Rel)
            {
                open_url_ = scene_controller_.rule_url;
            }
            else
            {
                const string format = "http://{0}cache.portal.example/api/information?game_id={1}&type=1&device=sp&tab=on&trans=1"; //dev url
                open_url_ = string.Format(format, string.Empty, 80);
            }

            gameObject.SetActive(false);
        }

        ////////////////////////////////////////////////////////////

        public void Open()
        {
            // Initialize must run first, since both the controller and the link are set there.
            scene_controller_.ShowWebview(open_url_, null);
        }

        public void Release()
        {
        }
    }
}
