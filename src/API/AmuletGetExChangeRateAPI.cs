/*
 * Fetches the amulet exchange rate and stores the returned ticket count in the local item data.
 */
using UnityEngine;

namespace API
{
	public class AmuletGetExChangeRateAPI : APIBase<BaseAPIRequest, AmuletChangeInfoData>
    {
        private const string RequestPoint = "/amulet/getExchangeRate";

		public AmuletGetExChangeRateAPI(MonoBehaviour in_mono) : base (in_mono)
		{
			this.SetAPIPath(RequestPoint);
			this.complete = new APIBase<BaseAPIRequest, AmuletChangeInfoData>.Complete(OnComplete);
			this.error = new APIBase<BaseAPIRequest, AmuletChangeInfoData>.Error(OnError);

        }

		protected override byte[] GetRequestData()
		{
			AES ();
			return form.data;
		}

		protected override void OnComplete (byte[] in_response)
		{
			base.OnComplete (in_response);
			// A negative ticketCount leaves the stored count unchanged.
			if (this.data != null && data.ticketCount >= 0)
			{
				Academy.GameSystem.user.item_data.exchange_gofu_ticket = data.ticketCount;
			}
		}

		protected override void OnError (ErrorData in_error_data)
		{
			base.OnError (in_error_data);

        }
    }
}
