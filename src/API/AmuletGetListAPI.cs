/*
 * Fetches the player's amethyst, gold, garment list and amulet list; OnComplete only parses the
 * reply, so callers read data after the request finishes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace API
{
	public class AmuletGetListAPI : APIBase<AmuletGetListAPI.Post, AmuletGetListAPI.Response>
	{
		public class Post : BaseAPIRequest
		{
			/// <summary>
			/// Gives the post body one field, so its data JSON is longer than "{}" and AES encrypts
			/// it.
			/// </summary>
			public int dummy;
		}

		public class Response : BaseAPIResponse
		{
			public int amethyst;
			public int gold;
			public List<UserGarmentData> garmentList;
			public List<UserGarmentData> amuletList;
		}

		public const string RequestPoint = "amulet/getList";

		public AmuletGetListAPI( MonoBehaviour in_mono ) : base( in_mono )
		{
			this.SetAPIPath( RequestPoint );
			this.complete = new APIBase<AmuletGetListAPI.Post, AmuletGetListAPI.Response>.Complete( OnComplete );
			this.error = new APIBase<AmuletGetListAPI.Post, AmuletGetListAPI.Response>.Error( OnError );
		}

		protected override byte[] GetRequestData()
		{
			AES();
			return this.form.data;
		}

		protected override void OnComplete( byte[] in_response )
		{
			base.OnComplete( in_response );
		}

		protected override void OnError( ErrorData in_error_data )
		{
			base.OnError( in_error_data );
		}
	}
}
