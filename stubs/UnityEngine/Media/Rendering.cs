// Stand-in for the Unity engine's rendering types (UnityEngine): renderers, Material, Shader, Texture,
// Texture2D, TextureFormat, Sprite, Mesh and MeshFilter. They hold what is set on them; nothing is drawn.
// Texture2D.LoadImage reads the width and height of PNG and JPEG data without decoding the pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = { new Material ("Default-Material") };

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		public Material sharedMaterial {
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new Material[] { value }; }
		}

		public Material material {
			get {
				Instance ();
				return m_Materials.Length > 0 ? m_Materials[0] : null;
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials {
			get {
				Instance ();
				return (Material[])m_Materials.Clone ();
			}
			set { m_Materials = value != null ? (Material[])value.Clone () : new Material[0]; }
		}

		// Like Unity, reading material/materials gives this renderer its own copies of the materials it
		// shares with others (a copy made of a renderer shares them again until it reads them).
		void Instance ()
		{
			for (int i = 0; i < m_Materials.Length; i++) {
				Material m = m_Materials[i];
				if (m != null && !ReferenceEquals (m.instanceOwner, this))
					m_Materials[i] = new Material (m) { name = m.name + " (Instance)", instanceOwner = this };
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public sealed class TrailRenderer : Renderer
	{
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public sealed class Mesh : Object
	{
		public Mesh ()
		{
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color> ();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture> ();
		// The renderer this material is the own copy of (see Renderer.material).
		internal Renderer instanceOwner;

		public Shader shader { get; set; }

		public int renderQueue { get; set; }

		public Material (Shader shader)
		{
			this.shader = shader;
			colors["_Color"] = Color.white;
		}

		public Material (Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			colors = new Dictionary<string, Color> (source.colors);
			textures = new Dictionary<string, Texture> (source.textures);
		}

		// A blank material (placeholder asset or a renderer's default one).
		internal Material (string name) : this ((Shader)null)
		{
			this.name = name;
		}

		internal Material () : this ("")
		{
		}

		public Color color {
			get { return GetColor ("_Color"); }
			set { SetColor ("_Color", value); }
		}

		public Texture mainTexture {
			get { return GetTexture ("_MainTex"); }
			set { SetTexture ("_MainTex", value); }
		}

		public void SetColor (string name, Color value)
		{
			colors[name] = value;
		}

		public Color GetColor (string name)
		{
			Color c;
			return colors.TryGetValue (name, out c) ? c : new Color (0f, 0f, 0f, 0f);
		}

		public void SetTexture (string name, Texture value)
		{
			textures[name] = value;
		}

		public Texture GetTexture (string name)
		{
			Texture t;
			return textures.TryGetValue (name, out t) ? t : null;
		}
	}

	public sealed class Shader : Object
	{
		// Shaders are not in the repo: Find hands out one blank shader per name.
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader> ();
		static readonly Dictionary<string, Texture> globalTextures = new Dictionary<string, Texture> ();

		internal Shader ()
		{
		}

		public static Shader Find (string name)
		{
			Shader s;
			if (!shaders.TryGetValue (name, out s)) {
				s = new Shader { name = name };
				shaders[name] = s;
			}
			return s;
		}

		public static void SetGlobalTexture (string name, Texture value)
		{
			globalTextures[name] = value;
		}
	}

	public enum TextureFormat
	{
		ARGB32 = 5,
		BGRA32 = 14
	}

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width {
			get { return m_Width; }
		}

		public virtual int height {
			get { return m_Height; }
		}
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;

		// A blank placeholder texture.
		internal Texture2D () : this (4, 4)
		{
		}

		public Texture2D (int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		public Texture2D (int width, int height, TextureFormat textureFormat, bool mipChain) : this (width, height)
		{
		}

		public Texture2D (int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this (width, height)
		{
		}

		public bool LoadImage (byte[] data)
		{
			return LoadImage (data, false);
		}

		// Takes the size from the PNG or JPEG header; the pixels are not decoded. Data of another kind
		// leaves an 8x8 texture and false, as in Unity.
		public bool LoadImage (byte[] data, bool markNonReadable)
		{
			int w, h;
			bool ok = PngSize (data, out w, out h) || JpegSize (data, out w, out h);
			if (!ok) {
				w = 8;
				h = 8;
			}
			m_Width = w;
			m_Height = h;
			pixels = null;
			return ok;
		}

		// Pixels never set read as opaque white (a blank image).
		public Color GetPixel (int x, int y)
		{
			if (pixels == null || m_Width <= 0 || m_Height <= 0)
				return Color.white;
			return pixels[Wrap (y, m_Height) * m_Width + Wrap (x, m_Width)];
		}

		public void SetPixel (int x, int y, Color color)
		{
			if (m_Width <= 0 || m_Height <= 0 || x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			if (pixels == null) {
				pixels = new Color[m_Width * m_Height];
				for (int i = 0; i < pixels.Length; i++)
					pixels[i] = Color.white;
			}
			pixels[y * m_Width + x] = color;
		}

		// Nothing is uploaded to a graphics card here.
		public void Apply ()
		{
		}

		static int Wrap (int v, int size)
		{
			v %= size;
			return v < 0 ? v + size : v;
		}

		static bool PngSize (byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G')
				return false;
			w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
			h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
			return w > 0 && h > 0;
		}

		// Walks the JPEG segments to the first start-of-frame marker, which holds the size.
		static bool JpegSize (byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
				return false;
			int i = 2;
			while (i + 3 < d.Length) {
				if (d[i] != 0xFF)
					return false;
				byte marker = d[i + 1];
				if (marker == 0xFF) {
					i++;
					continue;
				}
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) {
					i += 2;
					continue;
				}
				int len = (d[i + 2] << 8) | d[i + 3];
				bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (sof) {
					if (i + 8 >= d.Length)
						return false;
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return w > 0 && h > 0;
				}
				if (marker == 0xD9 || len < 2)
					return false;
				i += 2 + len;
			}
			return false;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect textureRect { get; private set; }

		// A blank placeholder sprite over a blank texture.
		internal Sprite ()
		{
			texture = new Texture2D ();
			textureRect = new Rect (0f, 0f, texture.width, texture.height);
		}

		Sprite (Texture2D texture, Rect rect)
		{
			this.texture = texture;
			textureRect = rect;
		}

		// The pivot only places the sprite when drawn, so it is not kept.
		public static Sprite Create (Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite (texture, rect);
		}
	}
}
