// Stand-in for the pixel side of UnityEngine.Texture2D and ImageConversion: pixels are kept as
// 8-bit RGBA (one mip level), start blank, and go to and from real PNG files.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24, RGBA32 }

	public partial class Texture2D
	{
		Color32[] m_pixels;

		/// <summary>
		/// mipChain is ignored and only one level is kept in this stub, unlike Unity, which
		/// allocates a full mip chain when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

		Color32[] Pixels { get { return m_pixels ?? (m_pixels = new Color32[width * height]); } }
		void Resize(int w, int h) { width = w; height = h; m_pixels = null; }

		public Color GetPixel(int x, int y)
		{
			if (width <= 0 || height <= 0) return Color.clear;
			return Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
		}
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}
		/// <summary>Rows from the bottom up, as Unity gives them; only level 0 is kept.</summary>
		public Color[] GetPixels(int miplevel)
		{
			var p = Pixels;
			var colors = new Color[p.Length];
			for (int i = 0; i < p.Length; i++) colors[i] = p[i];
			return colors;
		}
		public void SetPixels(Color[] colors, int miplevel)
		{
			if (colors.Length != width * height) throw new ArgumentException("SetPixels: the array does not match the texture's size");
			var p = Pixels;
			for (int i = 0; i < p.Length; i++) p[i] = colors[i];
		}
		/// <summary>
		/// Does nothing in this stub, because pixels are read straight from the stored array; Unity
		/// uploads the changed pixels to the GPU here.
		/// </summary>
		public void Apply() { }

		/// <summary>Copies from RenderTexture.active; nothing is rendered, so the copied pixels are blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var p = Pixels;
			for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
				for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
					if (x >= 0 && y >= 0) p[y * width + x] = new Color32(0, 0, 0, 0);
		}

		/// <summary>
		/// Writes 8-bit RGBA whatever the texture's format is, with the top row first as PNG
		/// requires, so the rows, which are stored bottom-up, are written in reverse order.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int row = height - 1; row >= 0; row--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					var c = Pixels[row * width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var ihdr = new byte[13];
			BigEndian(ihdr, 0, (uint)width); BigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Reads a PNG: the texture takes its size, and its pixels when they are 8-bit RGB
		/// or RGBA (other kinds stay blank). False, and no change, for anything else.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
			int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
			var idat = new MemoryStream();
			for (int pos = 8; pos + 8 <= data.Length; )
			{
				int len = (int)ReadBig(data, pos);
				string name = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (name == "IHDR")
				{
					w = (int)ReadBig(data, pos + 8); h = (int)ReadBig(data, pos + 12);
					depth = data[pos + 16]; type = data[pos + 17]; interlace = data[pos + 20];
				}
				else if (name == "IDAT") idat.Write(data, pos + 8, len);
				else if (name == "IEND") break;
				pos += 12 + len;
			}
			if (w <= 0 || h <= 0) return false;
			Resize(w, h);
			int bpp = type == 6 ? 4 : type == 2 ? 3 : 0;
			if (bpp == 0 || depth != 8 || interlace != 0) return true;
			var raw = new MemoryStream();
			idat.Position = 0;
			using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
			byte[] b = raw.ToArray();
			int stride = w * bpp;
			var prev = new byte[stride];
			var cur = new byte[stride];
			for (int row = 0; row < h && (row + 1) * (stride + 1) <= b.Length; row++)
			{
				int f = b[row * (stride + 1)];
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? cur[i - bpp] : 0, up = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
					int v = b[row * (stride + 1) + 1 + i];
					if (f == 1) v += a;
					else if (f == 2) v += up;
					else if (f == 3) v += (a + up) / 2;
					else if (f == 4) v += Paeth(a, up, c);
					cur[i] = (byte)v;
				}
				for (int x = 0; x < w; x++)
					Pixels[(h - 1 - row) * w + x] = new Color32(cur[x * bpp], cur[x * bpp + 1], cur[x * bpp + 2], bpp == 4 ? cur[x * bpp + 3] : (byte)255);
				var t = prev; prev = cur; cur = t;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}
		static uint ReadBig(byte[] d, int i) { return (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]); }
		static void BigEndian(byte[] d, int i, uint v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }
		static void Chunk(Stream s, string name, byte[] body)
		{
			var head = new byte[8];
			BigEndian(head, 0, (uint)body.Length);
			System.Text.Encoding.ASCII.GetBytes(name, 0, 4, head, 4);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + body.Length; i++)
			{
				crc ^= i < 8 ? head[i] : body[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			var tail = new byte[4];
			BigEndian(tail, 0, ~crc);
			s.Write(head, 0, 8); s.Write(body, 0, body.Length); s.Write(tail, 0, 4);
		}
	}
}
