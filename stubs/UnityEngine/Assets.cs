// Stand-in for Unity's textures, materials, renderers, sound and particles, GL and Graphics (not the
// engine): nothing is drawn or heard. A texture keeps its size; EncodeToPNG gives a real PNG of blank
// pixels and LoadImage reads a PNG's size.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
	}

	public abstract class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public class Texture2D : Texture
	{
		private bool m_rgb;

		/// <summary>A blank placeholder (Resources.Load of a missing image) is 2x2.</summary>
		internal Texture2D() : this(2, 2) { }

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
			m_rgb = format == TextureFormat.RGB24;
		}

		/// <summary>There is no screen to read from; the pixels stay blank.</summary>
		public void ReadPixels(Rect source, int dest_x, int dest_y) { }

		public void Apply(bool update_mipmaps) { }

		public byte[] EncodeToPNG() { return Png.encode(m_width, m_height, m_rgb ? 3 : 4); }

		/// <summary>
		/// Takes the size of a PNG and returns true; other data gives Unity's 8x8 error image and false.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			int width;
			int height;
			if (!Png.read_size(data, out width, out height))
			{
				m_width = 8;
				m_height = 8;
				return false;
			}
			m_width = width;
			m_height = height;
			m_rgb = false;
			return true;
		}
	}

	/// <summary>PNG files of blank pixels, and the size of a PNG.</summary>
	internal static class Png
	{
		private static readonly byte[] s_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static uint[] s_crc_table;

		/// <summary>8 bits a channel; 3 channels is RGB, 4 is RGBA.</summary>
		internal static byte[] encode(int width, int height, int channels)
		{
			MemoryStream png = new MemoryStream();
			png.Write(s_signature);
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(0), width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = (byte)(channels == 3 ? 2 : 6);
			write_chunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + width * channels];
				for (int y = 0; y < height; ++y)
				{
					zlib.Write(row);
				}
			}
			write_chunk(png, "IDAT", pixels.ToArray());
			write_chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		internal static bool read_size(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(s_signature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
			{
				return false;
			}
			width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
			height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			return true;
		}

		private static void write_chunk(Stream png, string type, byte[] data)
		{
			byte[] number = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
			png.Write(number);
			byte[] type_bytes = Encoding.ASCII.GetBytes(type);
			png.Write(type_bytes);
			png.Write(data);
			uint crc = crc32(0xFFFFFFFFu, type_bytes);
			crc = crc32(crc, data) ^ 0xFFFFFFFFu;
			BinaryPrimitives.WriteUInt32BigEndian(number, crc);
			png.Write(number);
		}

		private static uint crc32(uint crc, byte[] data)
		{
			if (s_crc_table == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; ++n)
				{
					uint c = n;
					for (int k = 0; k < 8; ++k)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				s_crc_table = table;
			}
			foreach (byte value in data)
			{
				crc = s_crc_table[(crc ^ value) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}
	}

	public class Material : Object
	{
		internal readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		internal Material() { }

		public void SetTexture(string property_name, Texture texture) { m_textures[property_name] = texture; }
	}

	public class Renderer : Component
	{
		[SerializeField] internal bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
	}

	/// <summary>A sound asset; a blank placeholder named as the code expects.</summary>
	public class AudioClip : Object
	{
		internal AudioClip() { }
	}

	public class AudioSource : Behaviour
	{
		private static readonly List<string> s_played = new List<string>();

		/// <summary>Stand-in only: the names of the clips played with PlayOneShot, oldest first.</summary>
		public static List<string> played_clips { get { return s_played; } }

		/// <summary>Nothing is heard; the clip's name is recorded in played_clips.</summary>
		public void PlayOneShot(AudioClip clip, float volume_scale)
		{
			if (clip != null)
			{
				s_played.Add(clip.name);
			}
		}
	}

	/// <summary>No particles are drawn; duration is the view's m_duration (Unity's default 5 s).</summary>
	public class ParticleSystem : Component
	{
		[SerializeField] internal float m_duration = 5.0f;

		public float duration { get { return m_duration; } }

		public void Play() { }
		public void Stop() { }
		public void Clear() { }
		public void Emit(int count) { }
	}

	public static class GL
	{
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screen_rect, Texture texture, Rect source_rect, int left_border, int right_border, int top_border, int bottom_border) { }
	}
}
