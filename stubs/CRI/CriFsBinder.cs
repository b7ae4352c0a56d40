// Stand-in for CRIWARE File System's CriFsBinder: binds folders (or single files) of the local file system by path; files are then found in the bound folders.
using System;
using System.Collections.Generic;
using System.IO;

public class CriFsBinder : IDisposable
{
	static uint last_bind_id_ = 0;
	static readonly Dictionary<uint, string> bound_paths_ = new Dictionary<uint, string>();

	readonly List<uint> bind_ids_ = new List<uint>();

	internal uint Bind(string path)
	{
		uint bind_id;
		lock (bound_paths_)
		{
			bind_id = ++last_bind_id_;
			bound_paths_.Add(bind_id, path);
		}
		bind_ids_.Add(bind_id);
		return bind_id;
	}

	public static void Unbind(uint bindId)
	{
		lock (bound_paths_)
		{
			bound_paths_.Remove(bindId);
		}
	}

	/// <summary>
	/// The path of fileName in the first bound folder that holds it, or of a bound file of that
	/// name; null when none does.
	/// </summary>
	internal string FindFile(string fileName)
	{
		foreach (uint bind_id in bind_ids_)
		{
			string bound_path;
			lock (bound_paths_)
			{
				if (!bound_paths_.TryGetValue(bind_id, out bound_path))
				{
					continue;
				}
			}
			if (Directory.Exists(bound_path))
			{
				string path = Path.Combine(bound_path, fileName);
				if (File.Exists(path))
				{
					return path;
				}
			}
			else if (Path.GetFileName(bound_path) == fileName && File.Exists(bound_path))
			{
				return bound_path;
			}
		}
		return null;
	}

	/// <summary>
	/// Unbinds everything this binder bound.
	/// </summary>
	public void Dispose()
	{
		foreach (uint bind_id in bind_ids_)
		{
			Unbind(bind_id);
		}
		bind_ids_.Clear();
	}
}
