using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Files of the game's caches: written and read through AES with the install's resource key
	/// (first 16 characters the IV, next 16 the key), plus folder and file-name helpers.
	/// </summary>
	public static class FileUtility
	{
		public static bool Exists(string path)
		{
			return File.Exists(path);
		}

		public static void DeleteFile(string path)
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Creates the folder when it is missing.
		/// </summary>
		public static void CheckCreateDirectory(string dir_path)
		{
			if (!Directory.Exists(dir_path))
			{
				Directory.CreateDirectory(dir_path);
			}
		}

		/// <summary>
		/// Deletes every file in the folder whose name is not in file_names.
		/// </summary>
		public static void DeleteFileNotInList(string dir_path, List<string> file_names)
		{
			if (!Directory.Exists(dir_path))
			{
				return;
			}
			foreach (string path in Directory.GetFiles(dir_path))
			{
				if (file_names == null || !file_names.Contains(Path.GetFileName(path)))
				{
					File.Delete(path);
				}
			}
		}

		/// <summary>
		/// The name with every character a file name may not hold (and '?') replaced.
		/// </summary>
		public static string GetValidFileName(string file_name, string replace)
		{
			var invalid = new List<char>(Path.GetInvalidFileNameChars());
			invalid.Add('?');
			var builder = new System.Text.StringBuilder();
			foreach (char c in file_name ?? string.Empty)
			{
				if (invalid.Contains(c))
				{
					builder.Append(replace);
				}
				else
				{
					builder.Append(c);
				}
			}
			return builder.ToString();
		}

		public static string GetValidFilePath(string dir_path, string file_name, string replace)
		{
			return Path.Combine(dir_path, GetValidFileName(file_name, replace));
		}

		public static bool EncryptSaveData(string path, byte[] data)
		{
			using (var secure_file = new Encryption.SecureFile())
			{
				secure_file.SetByte(data);
				return secure_file.Save(path, CreateAES());
			}
		}

		/// <summary>
		/// The decrypted bytes, or null when the file is missing or cannot be read.
		/// </summary>
		public static byte[] DecryptLoadData(string path)
		{
			using (var secure_file = new Encryption.SecureFile())
			{
				byte[] data;
				secure_file.Load(path, CreateAES(), out data);
				return data;
			}
		}

		public static bool EncryptSaveJsonData<T>(string path, T data)
		{
			using (var secure_file = new Encryption.SecureFile())
			{
				secure_file.SetJson(data);
				return secure_file.Save(path, CreateAES());
			}
		}

		/// <summary>
		/// The object read from the file, or null when the file is missing or cannot be read.
		/// </summary>
		public static T DecryptLoadJsonData<T>(string path) where T : class
		{
			using (var secure_file = new Encryption.SecureFile())
			{
				byte[] data;
				secure_file.Load(path, CreateAES(), out data);
				if (data == null)
				{
					return null;
				}
				return secure_file.GetJson<T>();
			}
		}

		private static Encryption.AES CreateAES()
		{
			string iv = GameConfig.ResourceKey.Substring(0, 16);
			string key = GameConfig.ResourceKey.Substring(16, 16);
			var aes = new Encryption.AES();
			aes.SetAesKey(iv, key);
			return aes;
		}
	}
}
