// Stand-in for Unity's rendering objects (Unity engine, not available here): renderers, meshes, materials with
// their properties, textures (PNG/JPEG through StbImageSharp/StbImageWriteSharp), fonts, text meshes and cameras.
// Nothing is drawn; each keeps what the scripts set on it.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		/// <summary>
		/// Unity's material getter gives this renderer its own copy of the shared material, while
		/// this stub returns the shared one itself.
		/// </summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Unity's mesh getter duplicates the shared mesh on first access; this stub hands back the
		/// shared mesh.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Mesh : Object { }

	public class Shader : Object
	{
		/// <summary>
		/// This stub returns a new Shader for any name, while Unity returns null when no shader has
		/// that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			properties = new Dictionary<string, object>(source.properties);
		}

		public bool HasProperty(string propertyName) { return properties.ContainsKey(propertyName); }
		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return get(propertyName, 0f); }
		public Color GetColor(string propertyName) { return get(propertyName, new Color(0, 0, 0, 0)); }
		public Texture GetTexture(string propertyName) { return get<Texture>(propertyName, null); }

		T get<T>(string propertyName, T fallback)
		{
			object value;
			return properties.TryGetValue(propertyName, out value) && value is T ? (T)value : fallback;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		byte[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}

		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult image;
			try
			{
				image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (System.Exception)
			{
				return false;
			}
			width = image.Width;
			height = image.Height;
			pixels = image.Data;
			return true;
		}

		public byte[] EncodeToJPG(int quality)
		{
			var stream = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
			return stream.ToArray();
		}
	}

	public class Font : Object
	{
		public Material material;
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text;
		public float characterSize = 1f;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public float tabSize = 4f;
		public Font font;
	}

	public class Camera : Behaviour { }
}
