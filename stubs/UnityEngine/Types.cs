// Stand-in for the Unity engine's value types and plain assets (vectors, colours, textures,
// sprites, text assets, shaders). There is no renderer: textures keep their size only.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0, 0); } }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color black { get { return new Color(0, 0, 0, 1); } }
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public enum CameraClearFlags
	{
		Color = 2,
	}

	public enum TextureFormat
	{
		BGRA32 = 14,
	}

	public class ScriptableObject : Object
	{
	}

	public class TextAsset : Object
	{
		public string text { get; set; }
	}

	public class Shader : Object
	{
		/// <summary>There is no renderer: nothing to warm up.</summary>
		public static void WarmupAllShaders()
		{
		}
	}

	public class Material : Object
	{
	}

	public class Font : Object
	{
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Takes width and height from a PNG or JPEG header; anything else is refused.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only the size is read; Unity's LoadImage also decodes the pixels into the texture.
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = BigEndian(data, 16);
				height = BigEndian(data, 20);
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF)
				{
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return true;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		static int BigEndian(byte[] b, int i)
		{
			return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
		}

		/// <summary>
		/// Pixel data is dropped here and Apply below does nothing; in Unity these put pixels into
		/// the texture and upload them.
		/// </summary>
		public void LoadRawTextureData(byte[] data)
		{
		}

		public void Apply()
		{
		}
	}

	public class Sprite : Object
	{
		public Rect rect { get; private set; }

		/// <summary>
		/// The pivot and texture are not kept; Unity's Sprite exposes both.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.name = texture.name;
			sprite.rect = rect;
			return sprite;
		}
	}
}
