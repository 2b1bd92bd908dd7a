// Stand-in for Android.Graphics.Bitmap and BitmapFactory (Xamarin.Android): pixels are not decoded; a bitmap
// keeps its size (read from the PNG/JPEG/GIF/BMP header) and the encoded image, which Compress writes out again.
using System;
using System.IO;

namespace Android.Graphics
{
	public sealed partial class Bitmap : Java.Lang.Object
	{
		Bitmap(int width, int height, Config config, byte[] encoded)
		{
			Width = width;
			Height = height;
			BitmapConfig = config;
			Encoded = encoded;
		}

		public int Width { get; }
		public int Height { get; }
		public Config BitmapConfig { get; }

		/// <summary>The encoded image this bitmap was decoded from (null for a bitmap made in code).</summary>
		public byte[] Encoded { get; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			return new Bitmap(width, height, config, null);
		}

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			bool turned = m != null && Math.Abs(m.Rotation % 180) == 90;
			return new Bitmap(turned ? height : width, turned ? width : height, source.BitmapConfig, source.Encoded);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
			=> new Bitmap(dstWidth, dstHeight, src.BitmapConfig, src.Encoded);

		/// <summary>Writes the encoded image (or, for a bitmap made in code, nothing) to the stream.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (Encoded == null)
				return false;
			stream.Write(Encoded, 0, Encoded.Length);
			return true;
		}

		internal static Bitmap Decode(byte[] data)
		{
			var size = ImageSize(data);
			return size == null ? null : new Bitmap(size.Value.Width, size.Value.Height, Config.Argb8888, data);
		}

		static (int Width, int Height)? ImageSize(byte[] d)
		{
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
				return (BigEndian(d, 16), BigEndian(d, 20));
			if (d.Length >= 10 && d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F')
				return (d[6] | d[7] << 8, d[8] | d[9] << 8);
			if (d.Length >= 26 && d[0] == (byte)'B' && d[1] == (byte)'M')
				return (BitConverter.ToInt32(d, 18), Math.Abs(BitConverter.ToInt32(d, 22)));
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) {
				int i = 2;
				while (i + 9 < d.Length) {
					if (d[i] != 0xFF)
						return null;
					byte marker = d[i + 1];
					int length = d[i + 2] << 8 | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
					i += 2 + length;
				}
			}
			return null;
		}

		static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

		public sealed partial class Config : Java.Lang.Object
		{
			readonly string name;

			Config(string name)
			{
				this.name = name;
			}

			public static Config Argb8888 { get; } = new Config("ARGB_8888");
			public static Config Rgb565 { get; } = new Config("RGB_565");

			public override string ToString() => name;
		}

		public sealed partial class CompressFormat : Java.Lang.Object
		{
			readonly string name;

			CompressFormat(string name)
			{
				this.name = name;
			}

			public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
			public static CompressFormat Png { get; } = new CompressFormat("PNG");

			public override string ToString() => name;
		}
	}

	public partial class BitmapFactory : Java.Lang.Object
	{
		/// <summary>A bitmap of the image in the stream; null when the data is no image.</summary>
		public static Bitmap DecodeStream(Stream stream)
		{
			if (stream == null)
				return null;
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			return Bitmap.Decode(buffer.ToArray());
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Bitmap.Decode(bytes);
		}

		/// <summary>Drawables are names only: a 1x1 bitmap standing for the resource.</summary>
		public static Bitmap DecodeResource(Content.Res.Resources res, int id) => Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
	}
}
