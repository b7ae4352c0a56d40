/*
 * Sends an arcana id with a list of garment ids, and when the reply carries a garment list, passes
 * it to the local item data to update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	// 装備つけたり外したり
	public class ArcanaEqiupUpdateAPI : APIBase<ArcanaEqiupUpdateAPI.Post, ArcanaEqiupUpdateAPI.Response>
	{
		public const string RequestPoint = "amulet/setGarmentArcana";

		public ArcanaEqiupUpdateAPI( MonoBehaviour in_mono ) : base( in_mono )
		{
			this.SetAPIPath( RequestPoint );
			this.complete = new APIBase<ArcanaEqiupUpdateAPI.Post, ArcanaEqiupUpdateAPI.Response>.Complete( OnComplete );
			this.error = new APIBase<ArcanaEqiupUpdateAPI.Post, ArcanaEqiupUpdateAPI.Response>.Error( OnError );
		}

		protected override byte[] GetRequestData()
		{
			AES();
			return this.form.data;
		}

		protected override void OnComplete( byte[] in_response )
		{
			base.OnComplete( in_response );

			// Without a returned list, the local items are left as they are.
			if( data.garmentList != null )
			{
				Academy.GameSystem.user.item_data.UpdateArcanaItem( data.garmentList );
			}
		}

		protected override void OnError( ErrorData in_error_data )
		{
			base.OnError( in_error_data );
		}

		public class Post : BaseAPIRequest
		{
			public int arcanaId;
			public List<int> garments;
		}

		public class Response : BaseAPIResponse
		{
			public List<UserGarmentData> garmentList;
		}
	}
}
