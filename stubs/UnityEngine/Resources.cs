// Stand-in for Unity's loading: AsyncOperation, scene loading, WWW/WWWForm (real HTTP on System.Net.Http), Resources and AssetBundle (files under ACADEMY_HOME, blank placeholders for missing art), TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal volatile bool done_;
		internal float progress_;
		internal Action complete_;

		internal AsyncOperation() { Engine.AddOperation(this); }

		public bool isDone { get { return done_; } }
		public float progress { get { return done_ ? 1f : progress_; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	internal static class SceneLoader
	{
		internal static string current_ = "";

		internal static AsyncOperation LoadAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			op.progress_ = 0.9f;
			op.complete_ = () =>
			{
				current_ = name;
				Time.levelLoadTime_ = Time.time;
			};
			return op;
		}
	}

	public class TextAsset : Object
	{
		internal byte[] bytes_ = new byte[0];

		public string text { get { return Encoding.UTF8.GetString(bytes_); } }
		public byte[] bytes { get { return bytes_; } }

		public override string ToString() { return text; }
	}

	public sealed class WWWForm
	{
		readonly List<string> fields_ = new List<string>();

		public void AddField(string fieldName, string value)
		{
			fields_.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value ?? ""));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields_)); } }
	}

	/// <summary>One request per instance, sent at once on a worker thread; the fields fill in when it is done.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client_ = new HttpClient();

		string url_;
		volatile bool done_;
		byte[] bytes_ = new byte[0];
		string error_;
		int request_;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Begin(url, postData, headers);
		}

		void Begin(string url, byte[] postData, Dictionary<string, string> headers)
		{
			int request;
			lock (this)
			{
				url_ = url;
				done_ = false;
				bytes_ = new byte[0];
				error_ = null;
				request = ++request_;
			}
			Task.Run(() => Send(request, postData, headers));
		}

		/// <summary>Starts this object over with a new request; the headers come as name, value pairs.</summary>
		public void InitWWW(string url, byte[] postData, string[] iHeaders)
		{
			Dictionary<string, string> headers = null;
			if (iHeaders != null)
			{
				headers = new Dictionary<string, string>();
				for (int i = 0; i + 1 < iHeaders.Length; i += 2) headers[iHeaders[i]] = iHeaders[i + 1];
			}
			Begin(url, postData, headers);
		}

		async Task Send(int requestNumber, byte[] postData, Dictionary<string, string> headers)
		{
			string url = url_;
			byte[] bytes = new byte[0];
			string error = null;
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url))
				{
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> h in headers)
						{
							if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
							{
								request.Content.Headers.Remove(h.Key);
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
							else
							{
								request.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage response = await client_.SendAsync(request).ConfigureAwait(false))
					{
						bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				error = (e.InnerException ?? e).Message;
			}
			finally
			{
				lock (this)
				{
					if (requestNumber == request_)
					{
						bytes_ = bytes;
						error_ = error;
						done_ = true;
					}
				}
			}
		}

		public string url { get { return url_; } }
		public bool isDone { get { return done_; } }
		public string error { get { return done_ ? error_ : null; } }
		public byte[] bytes { get { return done_ ? bytes_ : new byte[0]; } }
		public string text { get { return done_ ? Encoding.UTF8.GetString(bytes_) : ""; } }

		/// <summary>
		/// Does nothing here, so a started request keeps running; Unity's Dispose aborts the
		/// download and frees the object.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e) { return HttpUtility.UrlEncode(s, e); }
		public static string UnEscapeURL(string s) { return HttpUtility.UrlDecode(s, Encoding.UTF8); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded_ = new Dictionary<string, Object>();

		internal static string Root { get { return Path.Combine(Application.Home, "Resources"); } }

		public static Object Load(string path) { return Load(path, null); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		/// <summary>Loads Resources/path.* from disk; a missing asset asked for by type comes back blank.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + (systemTypeInstance == null ? "" : systemTypeInstance.FullName);
			Object asset;
			if (loaded_.TryGetValue(key, out asset) && asset != null) return asset;
			string file = FindFile(path);
			if (file != null) asset = AssetFiles.FromFile(file, systemTypeInstance);
			if (asset == null && systemTypeInstance != null) asset = AssetFiles.Placeholder(systemTypeInstance, Path.GetFileName(path));
			if (asset != null) loaded_[key] = asset;
			return asset;
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(full);
			foreach (string f in Directory.GetFiles(dir, name + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == name) return f;
			return null;
		}

		/// <summary>
		/// Unloads nothing here; in Unity this frees assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	/// <summary>Turns asset files into objects: text for TextAsset, images for Texture2D; anything else gets a blank object.</summary>
	internal static class AssetFiles
	{
		static bool IsText(string ext) { return ext == ".txt" || ext == ".json" || ext == ".bytes" || ext == ".csv" || ext == ".xml" || ext == ".html" || ext == ".htm" || ext == ".yaml"; }
		static bool IsImage(string ext) { return ext == ".png" || ext == ".jpg" || ext == ".jpeg"; }

		internal static Object FromFile(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			if (IsText(ext) && (type == null || type.IsAssignableFrom(typeof(TextAsset))))
				return new TextAsset { bytes_ = File.ReadAllBytes(file), name = name };
			if (IsImage(ext) && (type == null || type.IsAssignableFrom(typeof(Texture2D))))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(File.ReadAllBytes(file));
				tex.name = name;
				return tex;
			}
			return null;
		}

		/// <summary>A blank asset of the asked type, named like the missing one.</summary>
		internal static Object Placeholder(Type type, string name)
		{
			Object asset;
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				GameObject go = new GameObject(name);
				go.asset_ = true;
				asset = go;
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name);
				go.asset_ = true;
				asset = type == typeof(Transform) ? go.transform : go.AddComponent(type);
			}
			else if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				asset = new Texture2D(2, 2);
			}
			else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
			{
				asset = (Object)Activator.CreateInstance(type);
			}
			else
			{
				return null;
			}
			asset.name = name;
			return asset;
		}

		internal static Type TypeForName(string name)
		{
			string ext = Path.GetExtension(name).ToLowerInvariant();
			if (IsText(ext)) return typeof(TextAsset);
			if (IsImage(ext)) return typeof(Texture2D);
			if (ext == ".mat") return typeof(Material);
			return typeof(GameObject);
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle assetBundle_;

		public AssetBundle assetBundle { get { return assetBundle_; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object asset_;

		public Object asset { get { return asset_; } }
	}

	/// <summary>Bundles cannot be read here: every asset asked of one comes back blank, typed by the asked type or the name's extension.</summary>
	public class AssetBundle : Object
	{
		/// <summary>
		/// The bytes are ignored here: any input, even invalid data, gives an empty bundle, whereas
		/// Unity reads the bundle and returns null for data it cannot load.
		/// </summary>
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return new AssetBundle(); }

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			return new AssetBundleCreateRequest { assetBundle_ = new AssetBundle() };
		}

		public Object LoadAsset(string name) { return LoadAsset(name, AssetFiles.TypeForName(name)); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		/// <summary>
		/// Unity returns null for a name not in the bundle; here every name yields a blank object,
		/// or null only when the type has no usable constructor.
		/// </summary>
		Object LoadAsset(string name, Type type) { return AssetFiles.Placeholder(type, Path.GetFileNameWithoutExtension(name)); }

		public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest { asset_ = LoadAsset(name) }; }

		/// <summary>
		/// Does nothing here; Unity frees the bundle and, when asked, the objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
