/*
 * Posts an arcana id to the rest recovery path and keeps the parsed RestRecovery reply in data; no
 * local state is updated here.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// Post type holding only the id of the arcana to recover.
	/// </summary>
	public class RestRecoverPost : BaseAPIRequest
	{
		public int arcanaId;
	}

	public class ArcanaRestRecoverAPI : APIBase<RestRecoverPost, RestRecovery>
	{
		public const string RequestPoint = "/arcana/restRecover";

		public ArcanaRestRecoverAPI( MonoBehaviour in_mono ) : base( in_mono )
		{
			this.SetAPIPath( RequestPoint );
			this.complete = new APIBase<RestRecoverPost, RestRecovery>.Complete( OnComplete );
			this.error = new APIBase<RestRecoverPost, RestRecovery>.Error( OnError );
		}

		protected override byte[] GetRequestData()
		{
			AES();
			return this.form.data;
		}

		protected override void OnError( ErrorData in_error_data )
		{
			base.OnError( in_error_data );
		}

		protected override void OnComplete( byte[] in_response )
		{
			base.OnComplete( in_response );
        }
    }
}
