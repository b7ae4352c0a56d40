// Stand-in for CRIWARE File System's CriFsUtility and its requests (bind, load, install): works on local files only, and every request is done at once.
using System;
using System.IO;

public static class CriFsUtility
{
	public static void SetInstallBufferSize(int bufferSize)
	{
	}

	/// <summary>
	/// Binds a folder or file path; the request fails when nothing is at that path.
	/// </summary>
	public static CriFsBindRequest BindCpk(CriFsBinder targetBinder, string srcPath)
	{
		if (!Directory.Exists(srcPath) && !File.Exists(srcPath))
		{
			return new CriFsBindRequest(0, "Not found: " + srcPath);
		}
		return new CriFsBindRequest(targetBinder.Bind(srcPath), null);
	}

	/// <summary>
	/// Reads a file found in the binder's bound folders.
	/// </summary>
	public static CriFsLoadFileRequest LoadFile(CriFsBinder srcBinder, string path)
	{
		string file_path = srcBinder.FindFile(path);
		if (file_path == null)
		{
			return new CriFsLoadFileRequest(null, "Not found in the bound folders: " + path);
		}
		return ReadFile(file_path);
	}

	/// <summary>
	/// Reads a local file (a path or a file:// address); other addresses are not reached.
	/// </summary>
	public static CriFsLoadFileRequest LoadFile(string path)
	{
		string file_path = ToLocalPath(path);
		if (file_path == null || !File.Exists(file_path))
		{
			return new CriFsLoadFileRequest(null, "Not found: " + path);
		}
		return ReadFile(file_path);
	}

	/// <summary>
	/// Copies a local file (a path or a file:// address) to dstPath; other addresses are not
	/// reached and the request fails.
	/// </summary>
	public static CriFsInstallRequest Install(string srcPath, string dstPath)
	{
		string file_path = ToLocalPath(srcPath);
		if (file_path == null || !File.Exists(file_path))
		{
			return new CriFsInstallRequest("Not found: " + srcPath);
		}
		try
		{
			File.Copy(file_path, dstPath, true);
		}
		catch (Exception e)
		{
			return new CriFsInstallRequest(e.Message);
		}
		return new CriFsInstallRequest(null);
	}

	static CriFsLoadFileRequest ReadFile(string file_path)
	{
		try
		{
			return new CriFsLoadFileRequest(File.ReadAllBytes(file_path), null);
		}
		catch (Exception e)
		{
			return new CriFsLoadFileRequest(null, e.Message);
		}
	}

	/// <summary>
	/// The local path of a plain path or a file:// address; null for any other address.
	/// </summary>
	static string ToLocalPath(string path)
	{
		if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
		{
			return new Uri(path).LocalPath;
		}
		if (path.Contains("://"))
		{
			return null;
		}
		return path;
	}
}

public class CriFsBindRequest
{
	public bool isDone { get; private set; }
	public string error { get; private set; }
	public uint bindId { get; private set; }

	internal CriFsBindRequest(uint bind_id, string error_message)
	{
		isDone = true;
		bindId = bind_id;
		error = error_message;
	}
}

public class CriFsLoadFileRequest
{
	public bool isDone { get; private set; }
	public string error { get; private set; }
	public byte[] bytes { get; private set; }

	internal CriFsLoadFileRequest(byte[] file_bytes, string error_message)
	{
		isDone = true;
		bytes = file_bytes;
		error = error_message;
	}
}

public class CriFsInstallRequest
{
	public bool isDone { get; private set; }
	public string error { get; private set; }
	/// <summary>
	/// 0 to 1; 1 once done.
	/// </summary>
	public float progress { get; private set; }

	internal CriFsInstallRequest(string error_message)
	{
		isDone = true;
		progress = 1f;
		error = error_message;
	}
}
