/*
 * Reports the total and free size of the drive that holds Application.persistentDataPath, scaled
 * to the asked unit. GetDrive turns that path's root into a DriveInfo; if any step throws it gives
 * null, and both public methods then return 0.
 */
using System.IO;
using UnityEngine;

namespace Academy
{
	/// <summary>
	/// Size and free space of the storage that holds the game's data folder.
	/// </summary>
	public static class StorageInfo
	{
		public enum UnitByte
		{
			Byte,
			kiloByte,
			megaByte,
			gigaByte,
		}

		public static ulong GetStorageTotalByte(UnitByte unit)
		{
			DriveInfo drive = GetDrive();
			return (drive != null) ? ToUnit((ulong)drive.TotalSize, unit) : 0;
		}

		public static ulong GetStorageAvailableByte(UnitByte unit)
		{
			DriveInfo drive = GetDrive();
			return (drive != null) ? ToUnit((ulong)drive.AvailableFreeSpace, unit) : 0;
		}

		private static DriveInfo GetDrive()
		{
			try
			{
				string root = Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath));
				return new DriveInfo(root);
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		// 1 KB = 1024 bytes.
		private static ulong ToUnit(ulong bytes, UnitByte unit)
		{
			// Divides by 1024 once per enum step, truncating each time: 3,000,000 bytes as
			// megaByte gives 2929, then 2.
			for (int i = 0; i < (int)unit; ++i)
			{
				bytes /= 1024;
			}
			return bytes;
		}
	}
}
