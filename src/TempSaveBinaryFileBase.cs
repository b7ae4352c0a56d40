using System.IO;
using UnityEngine;

/// <summary>
/// A fixed-size binary file under the install folder. Load falls back to Initialize when the
/// file is missing or its size differs from dataSize.
/// </summary>
public abstract class TempSaveBinaryFileBase
{
	private string filename_;

	protected string path
	{
		get { return Path.Combine(CRI.BindModule.installTargetPath, filename_); }
	}

	public abstract int dataSize { get; }

	protected TempSaveBinaryFileBase(string in_filename)
	{
		filename_ = in_filename;
		Initialize();
	}

	public abstract void Initialize();

	protected abstract byte[] GetDataBytes();

	protected abstract void SetDataBytes(byte[] bin);

	/// <summary>
	/// Returns true when the file was read.
	/// </summary>
	public bool Load()
	{
		using (var secure_file = new Encryption.SecureFile())
		{
			byte[] bin;
			secure_file.Load(path, null, out bin);
			if (bin == null || bin.Length != dataSize)
			{
				Initialize();
				return false;
			}
			SetDataBytes(bin);
			return true;
		}
	}

	public bool Save()
	{
		string dir = Path.GetDirectoryName(path);
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}
		using (var secure_file = new Encryption.SecureFile())
		{
			secure_file.SetByte(GetDataBytes());
			return secure_file.Save(path);
		}
	}
}
