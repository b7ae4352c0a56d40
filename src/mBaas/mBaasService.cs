/*
 * Extends NCMBSettings: Awake sets the keys and sender ID and turns on push, analytics and
 * response validation, and ExecuteInEditMode makes Awake run in the editor too. Received
 * notifications are only logged.
 */
using UnityEngine;
using NCMB;

namespace mBaas
{
    [ExecuteInEditMode]

    public class mBaasService: NCMBSettings
    {
        public void Awake() 
        {
			applicationKey = "YOUR_APPLICATION_KEY";
			clientKey = "YOUR_CLIENT_KEY";
            androidSenderId = "YOUR_ANDROID_SENDER_ID";
            usePush = true;
            useAnalytics = true;
            responseValidation = true;
        }
        
        void OnEnable()
        {

        }

        void OnDisable()
        {

        }

        void onNotificationReceived(NCMBPushPayload payload)
        {
            Debug.Log ("OnNotificationReceived");
        }

    }
}
