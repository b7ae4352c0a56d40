// Stand-in for the NIFCLOUD mobile backend (NCMB) SDK's push settings component and payload: keeps the keys it is given, registers nothing and receives no push.
using UnityEngine;

namespace NCMB
{
	public class NCMBSettings : MonoBehaviour
	{
		public string applicationKey = "";
		public string clientKey = "";
		public string androidSenderId = "";
		public bool usePush = false;
		public bool useAnalytics = false;
		public bool responseValidation = false;

		/// <summary>Registers nothing: no push service is reached.</summary>
		public void Setup()
		{
		}
	}

	public class NCMBPushPayload
	{
	}
}
