using System;
using System.IO;
using UnityEngine;

namespace Academy.Common.ExternalData
{
	/// <summary>
	/// A save of one data object under the save-data folder. Save stamps the user id and app
	/// version; Load hands back only data that IsLoadable accepts.
	/// </summary>
	[Serializable]
	public class ResumeBase<T> where T : ParamBase
	{
		[SerializeField] private string filename_;

		public string filename { get { return filename_; } }

		protected string file_path { get { return Path.Combine(CRI.BindModule.saveDataTargetPath, filename_); } }

		protected ResumeBase(string in_filename)
		{
			filename_ = in_filename;
		}

		/// <summary>
		/// Writes data; returns false when the file could not be written.
		/// </summary>
		protected bool Save(T data)
		{
			if (data == null)
			{
				return false;
			}
			data.user_id = GameConfig.game_config_data != null ? GameConfig.UserID : string.Empty;
			data.app_version = BuildSetting.GetVersion(false);

			byte[] bytes;
			Encryption.Serializer.Serialize(data, out bytes);
			using (var secure_file = new Encryption.SecureFile())
			{
				secure_file.SetByte(bytes);
				return secure_file.Save(file_path);
			}
		}

		/// <summary>
		/// Leaves data as it is when there is no file. A file that cannot be read or that
		/// IsLoadable rejects sets data to null. Returns true only when data was replaced by the
		/// file's contents.
		/// </summary>
		protected bool Load(ref T data)
		{
			if (!File.Exists(file_path))
			{
				return false;
			}

			T loaded = null;
			try
			{
				using (var secure_file = new Encryption.SecureFile())
				{
					byte[] bytes;
					secure_file.Load(file_path, null, out bytes);
					if (bytes != null)
					{
						Encryption.Serializer.DeSerialize<T>(out loaded, bytes);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(string.Format("Failed load data({0}) : {1}", filename_, e.Message));
				loaded = null;
			}

			if (loaded == null || !IsLoadable(loaded))
			{
				data = null;
				return false;
			}
			data = loaded;
			return true;
		}

		protected virtual bool IsLoadable(T out_data)
		{
			return true;
		}

		/// <summary>
		/// True when the save belongs to the current user.
		/// </summary>
		protected bool IsLoadableUserID(T out_data)
		{
			string user_id = GameConfig.game_config_data != null ? GameConfig.UserID : string.Empty;
			return out_data != null && string.Equals(out_data.user_id ?? string.Empty, user_id ?? string.Empty);
		}

		/// <summary>
		/// Deletes the file.
		/// </summary>
		protected void Clear()
		{
			if (File.Exists(file_path))
			{
				File.Delete(file_path);
			}
		}
	}
}
