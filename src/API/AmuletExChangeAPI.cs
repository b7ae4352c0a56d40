/*
 * Posts an amulet exchange and copies the result into the local user data: the remaining ticket
 * count, the gold gained, and the new quantity of each returned amulet.
 */
using UnityEngine;

namespace API
{
	public class AmuletExChangeAPI : APIBase<BaseAPIRequest, AmuletExChangeData>
    {
		/// <summary>
		/// Derives from BaseAPIRequest, the post type, so it can be passed to SetPostParam.
		/// </summary>
		public class PostParam : BaseAPIRequest
		{
			public int rank = 1;
            public int exchangeCount = 1;
        }

        private const string RequestPoint = "/amulet/amuletExchange";

		public AmuletExChangeAPI(MonoBehaviour in_mono) : base (in_mono)
		{
			this.SetAPIPath(RequestPoint);
			this.complete = new APIBase<BaseAPIRequest, AmuletExChangeData>.Complete(OnComplete);
			this.error = new APIBase<BaseAPIRequest, AmuletExChangeData>.Error(OnError);

        }

		protected override byte[] GetRequestData()
		{
			AES ();
			return form.data;
		}

		protected override void OnComplete (byte[] in_response)
		{
			base.OnComplete (in_response);
			if (this.data != null)
			{
				Academy.GameSystem.user.item_data.exchange_gofu_ticket = data.afterTiket;

				// Gold is added only while a header exists; the ticket count is set either way.
				if (Academy.GameSystem.header != null)
				{
					Academy.GameSystem.header.IncreaseMoneyNum( data.getGold );
                }

                // When afterAmulet is null, no amulet quantity changes.
                if (data.afterAmulet != null)
                {
					foreach(AmuletExChangeData.ChangeAmuletData amuletData in data.afterAmulet)
                    {
						
						Academy.GameSystem.user.item_data.SetArcanaItemQuantity(amuletData.amuletId, amuletData.value);

					}
                }
            }
		}

		protected override void OnError (ErrorData in_error_data)
		{
			base.OnError (in_error_data);

        }
    }
}
