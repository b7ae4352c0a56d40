using System;

namespace Academy.Common.ExternalData
{
	/// <summary>
	/// Common part of every resume save: whose save it is and which app version wrote it.
	/// </summary>
	[Serializable]
	public class ParamBase
	{
		public string user_id = string.Empty;
		public string app_version = string.Empty;

		/// <summary>
		/// A deep copy made by serializing and reading back.
		/// </summary>
		public T Clone<T>() where T : ParamBase
		{
			byte[] bytes;
			Encryption.Serializer.Serialize(this, out bytes);
			T copy;
			Encryption.Serializer.DeSerialize<T>(out copy, bytes);
			return copy;
		}
	}
}
