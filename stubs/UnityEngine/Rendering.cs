// Stand-in for Unity's rendering types (Texture, Texture2D, Sprite, Material, Shader, ...): they keep the values they are given and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGBA4444 = 13
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public class Texture : Object
	{
		internal int width_;
		internal int height_;

		public TextureWrapMode wrapMode { get; set; }

		public int width { get { return width_; } }
		public int height { get { return height_; } }
	}

	public sealed class Texture2D : Texture
	{
		byte[] encoded_;
		Color[] pixels_;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// The format and mipmap arguments are ignored here; only the size is kept.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			width_ = width;
			height_ = height;
		}

		public int anisoLevel { get; set; } = 1;

		Color[] Pixels
		{
			get
			{
				if (pixels_ == null || pixels_.Length != width_ * height_) pixels_ = new Color[Math.Max(0, width_ * height_)];
				return pixels_;
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width_ || y >= height_) return;
			Pixels[y * width_ + x] = color;
		}

		public Color GetPixel(int x, int y)
		{
			if (width_ <= 0 || height_ <= 0) return new Color(0f, 0f, 0f, 0f);
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % width_) + width_) % width_;
				y = ((y % height_) + height_) % height_;
			}
			else
			{
				x = Mathf.Clamp(x, 0, width_ - 1);
				y = Mathf.Clamp(y, 0, height_ - 1);
			}
			return Pixels[y * width_ + x];
		}

		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != width_ * height_) throw new ArgumentException("Array size must be at least width*height");
			pixels_ = (Color[])colors.Clone();
		}

		public bool Resize(int width, int height)
		{
			width_ = width;
			height_ = height;
			pixels_ = null;
			encoded_ = null;
			return true;
		}

		/// <summary>
		/// All three Apply overloads do nothing here, whereas Unity uploads the changed pixels to
		/// the GPU; pixel reads here see SetPixel results at once, without Apply.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>The PNG it was loaded from while untouched; otherwise its kept pixels encoded as a PNG.</summary>
		public byte[] EncodeToPNG()
		{
			if (pixels_ == null && encoded_ != null && encoded_.Length > 8 && encoded_[0] == 0x89) return (byte[])encoded_.Clone();
			Color[] px = Pixels;
			byte[] raw = new byte[height_ * (width_ * 4 + 1)];
			int o = 0;
			for (int y = height_ - 1; y >= 0; y--)
			{
				raw[o++] = 0;
				for (int x = 0; x < width_; x++)
				{
					Color c = px[y * width_ + x];
					raw[o++] = ToByte(c.r);
					raw[o++] = ToByte(c.g);
					raw[o++] = ToByte(c.b);
					raw[o++] = ToByte(c.a);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, width_);
			WriteInt(header, 4, height_);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteInt(len, 0, data.Length);
			s.Write(len, 0, 4);
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			Array.Copy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			byte[] c = new byte[4];
			WriteInt(c, 0, (int)~crc);
			s.Write(c, 0, 4);
		}

		/// <summary>Reads the size from PNG or JPEG data; the pixels themselves are not decoded.</summary>
		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if (data == null || !ImageSize(data, out w, out h)) return false;
			width_ = w;
			height_ = h;
			encoded_ = data;
			// Unlike Unity, which decodes the image, this leaves the pixels unset, so GetPixel and
			// GetPixels give transparent black at the new size until pixels are set.
			pixels_ = null;
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public sealed class Sprite : Object
	{
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// This stub always returns a new Shader with the given name, unlike Unity, which returns
		/// null for a shader name it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>Keeps the shader properties it is given, by name.</summary>
	public class Material : Object
	{
		Dictionary<string, object> properties_ = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			properties_ = new Dictionary<string, object>(source.properties_);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		T Get<T>(string name, T fallback)
		{
			object v;
			return properties_.TryGetValue(name, out v) && v is T ? (T)v : fallback;
		}

		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { properties_["_MainTex"] = value; } }
		public Color color { get { return Get("_Color", Color.white); } set { properties_["_Color"] = value; } }

		public void SetFloat(string name, float value) { properties_[name] = value; }
		public void SetInt(string name, int value) { properties_[name] = (float)value; }
		public void SetColor(string name, Color color) { properties_[name] = color; }
		public void SetTexture(string name, Texture texture) { properties_[name] = texture; }
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	/// <summary>Draws nothing; maps between world and screen points by its transform and Unity's default perspective (60 degrees).</summary>
	public sealed class Camera : Behaviour
	{
		/// <summary>
		/// Fixed here; Unity's camera has an adjustable fieldOfView, and it and orthographic
		/// cameras are not modelled.
		/// </summary>
		const float FieldOfView = 60f;

		void HalfExtents(float depth, out float halfWidth, out float halfHeight)
		{
			halfHeight = (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2f) * depth;
			halfWidth = halfHeight * Screen.width / Screen.height;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hw;
			float hh;
			HalfExtents(local.z, out hw, out hh);
			return new Vector3((local.x / hw + 1f) * 0.5f * Screen.width, (local.y / hh + 1f) * 0.5f * Screen.height, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float hw;
			float hh;
			HalfExtents(position.z, out hw, out hh);
			Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * hw, (position.y / Screen.height * 2f - 1f) * hh, position.z);
			return transform.position + transform.rotation * local;
		}

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.LiveGameObjects())
				{
					if (go.tag != "MainCamera") continue;
					Camera cam = go.GetComponent<Camera>();
					if (cam != null && cam.enabled) return cam;
				}
				return null;
			}
		}
	}

	public class Renderer : Component
	{
		Material[] materials_ = new Material[0];

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		public Material sharedMaterial
		{
			get { return materials_.Length > 0 ? materials_[0] : null; }
			set { materials_ = new Material[] { value }; }
		}

		/// <summary>
		/// Unlike Unity, where reading material gives the renderer its own copy of the shared
		/// material, here both properties are the same object, so changes reach every renderer
		/// sharing it.
		/// </summary>
		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		public Material[] materials { get { return (Material[])materials_.Clone(); } set { materials_ = (Material[])value.Clone(); } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] positions_ = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		float startWidth_ = 1f;
		float endWidth_ = 1f;

		public void SetVertexCount(int count) { Array.Resize(ref positions_, count); }

		public void SetPosition(int index, Vector3 position) { positions_[index] = position; }

		public void SetWidth(float start, float end)
		{
			startWidth_ = start;
			endWidth_ = end;
		}
	}

	/// <summary>Keeps its vertex data; one sub-mesh.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] vertices_ = new Vector3[0];
		int[] triangles_ = new int[0];
		Vector2[] uv_ = new Vector2[0];
		Color[] colors_ = new Color[0];

		public Vector3[] vertices { get { return (Vector3[])vertices_.Clone(); } set { vertices_ = (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])triangles_.Clone(); } set { triangles_ = (int[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uv_.Clone(); } set { uv_ = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])colors_.Clone(); } set { colors_ = (Color[])value.Clone(); } }
		/// <summary>
		/// Always one sub-mesh here, and GetTriangles and SetTriangles ignore the submesh index,
		/// unlike Unity, which keeps separate index lists per sub-mesh.
		/// </summary>
		public int subMeshCount { get { return 1; } }

		public int[] GetTriangles(int submesh) { return triangles; }
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }

		/// <summary>
		/// Both do nothing here; Unity computes normals and bounds from the vertices.
		/// </summary>
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		/// <summary>
		/// Unlike Unity, where reading mesh gives the filter its own copy, mesh and sharedMesh here
		/// are the same object.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}
}
