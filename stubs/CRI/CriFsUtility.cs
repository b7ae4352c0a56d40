// Stand-in for CRIWARE File System's CriFsUtility and its requests (bind, load, install): works on local files and http(s) addresses, and every request is done at once.
using System;
using System.IO;
using System.Net.Http;

public static class CriFsUtility
{
	static readonly HttpClient client_ = new HttpClient();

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
	/// Reads a local file (a path or a file:// address) or fetches an http(s) address.
	/// </summary>
	public static CriFsLoadFileRequest LoadFile(string path)
	{
		if (IsHttp(path))
		{
			string error;
			byte[] bytes = Fetch(path, out error);
			return new CriFsLoadFileRequest(bytes, error);
		}
		string file_path = ToLocalPath(path);
		if (file_path == null || !File.Exists(file_path))
		{
			return new CriFsLoadFileRequest(null, "Not found: " + path);
		}
		return ReadFile(file_path);
	}

	/// <summary>
	/// Copies a local file (a path or a file:// address) or fetches an http(s) address to dstPath.
	/// </summary>
	public static CriFsInstallRequest Install(string srcPath, string dstPath)
	{
		string error = null;
		byte[] bytes = IsHttp(srcPath) ? Fetch(srcPath, out error) : null;
		string file_path = ToLocalPath(srcPath);
		if (error != null)
		{
			return new CriFsInstallRequest(error);
		}
		if (bytes == null && (file_path == null || !File.Exists(file_path)))
		{
			return new CriFsInstallRequest("Not found: " + srcPath);
		}
		try
		{
			if (bytes != null)
			{
				File.WriteAllBytes(dstPath, bytes);
			}
			else
			{
				File.Copy(file_path, dstPath, true);
			}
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

	static bool IsHttp(string path)
	{
		return path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// GETs an address as the WWW stand-in does; error is null on success.
	/// </summary>
	static byte[] Fetch(string url, out string error)
	{
		error = null;
		try
		{
			using (HttpResponseMessage response = client_.GetAsync(url).GetAwaiter().GetResult())
			{
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return null;
				}
				return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
			}
		}
		catch (Exception e)
		{
			error = (e.InnerException ?? e).Message;
			return null;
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
