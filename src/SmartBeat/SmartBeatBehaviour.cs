/*
 * On Awake, initializes the SmartBeat SDK with APP_KEY and the result of enabled(), which always
 * returns true, and passes every application pause or resume to SmartBeat.onPause.
 */
using UnityEngine;
using SmartBeat;

namespace SmartBeat
{
public class SmartBeatBehaviour : MonoBehaviour
{
    private const string APP_KEY = "YOUR_SMARTBEAT_APP_KEY";

    void Awake()
    {
        SmartBeat.init(APP_KEY, enabled());
        init();
    }

    private void init()
    {

    }

    private bool enabled()
    {
		bool enabled = true;
        return enabled;
    }

	void OnApplicationPause (bool pauseStatus)
	{
		SmartBeat.onPause (pauseStatus);
	}

}
}
