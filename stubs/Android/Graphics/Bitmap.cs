// Stand-in for Android.Graphics.Bitmap and BitmapFactory of Mono.Android: a decoded image knows its size; pixels are not kept.
using System;
using System.IO;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap (int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}

	public static class BitmapFactory
	{
		/// <summary>Null when the stream holds no PNG, GIF, JPEG or BMP image, as on Android.</summary>
		public static Bitmap DecodeStream (Stream stream)
		{
			if (stream == null)
				return null;
			byte[] data;
			using (var buffer = new MemoryStream ()) {
				stream.CopyTo (buffer);
				data = buffer.ToArray ();
			}
			return Decode (data);
		}

		internal static Bitmap Decode (byte[] d)
		{
			try {
				// PNG: signature, then the IHDR chunk holds width and height.
				if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
					return new Bitmap (BigEndian (d, 16), BigEndian (d, 20));
				// GIF: "GIF8", then little-endian 16-bit width and height.
				if (d.Length >= 10 && d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F' && d[3] == (byte)'8')
					return new Bitmap (d[6] | d[7] << 8, d[8] | d[9] << 8);
				// BMP: "BM", then the info header at 14 holds width and height.
				if (d.Length >= 26 && d[0] == (byte)'B' && d[1] == (byte)'M')
					return new Bitmap (BitConverter.ToInt32 (d, 18), Math.Abs (BitConverter.ToInt32 (d, 22)));
				// JPEG: walk the segments to a start-of-frame marker.
				if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) {
					int i = 2;
					while (i + 9 < d.Length) {
						if (d[i] != 0xFF) return null;
						int marker = d[i + 1];
						if (marker == 0xFF) { i++; continue; }
						int length = d[i + 2] << 8 | d[i + 3];
						if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
							return new Bitmap (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
						i += 2 + length;
					}
				}
			} catch (ArgumentException) {
			}
			return null;
		}

		static int BigEndian (byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
	}
}
