using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace VirtualPhotoOrganizer.Gdi32
{
	/// <summary>
	/// A bitmap of the photo editor. There is no gdi32 here, so it holds its own System.Drawing
	/// bitmap (libgdiplus under Mono); an HDC selects it to draw into it.
	/// </summary>
	internal class HBITMAP : IDisposable
	{
		private Bitmap _Bitmap;

		/// <summary>
		/// Copies the pixels of bitmap; indexed formats become 32 bpp ARGB, since nothing can draw into them.
		/// </summary>
		public HBITMAP(Bitmap bitmap)
		{
			Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			if (UsableFormat(bitmap.PixelFormat) == bitmap.PixelFormat)
			{
				_Bitmap = bitmap.Clone(rect, bitmap.PixelFormat);
				return;
			}

			// libgdiplus' Clone keeps an indexed format, so the pixels are drawn over instead.
			_Bitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(_Bitmap))
			{
				g.DrawImage(bitmap, rect);
			}
		}

		/// <summary>
		/// A new black bitmap; like CreateCompatibleBitmap, a side of 0 gives a bitmap of 1.
		/// </summary>
		public HBITMAP(int width, int height, PixelFormat format)
		{
			_Bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), UsableFormat(format));
		}

		/// <summary>
		/// Copies the pixels of source.
		/// </summary>
		public HBITMAP(HBITMAP source) : this(source._Bitmap)
		{
		}

		private static PixelFormat UsableFormat(PixelFormat format)
		{
			if ((format & PixelFormat.Indexed) != 0 || format == PixelFormat.Format16bppGrayScale)
				return PixelFormat.Format32bppArgb;
			return format;
		}

		public int Width
		{
			get { return _Bitmap.Width; }
		}

		public int Height
		{
			get { return _Bitmap.Height; }
		}

		public PixelFormat PixelFormat
		{
			get { return _Bitmap.PixelFormat; }
		}

		/// <summary>
		/// The bitmap itself, for HDC and the pixel work of this assembly.
		/// </summary>
		internal Bitmap Bitmap
		{
			get { return _Bitmap; }
		}

		/// <summary>
		/// A copy of the pixels as a new Bitmap, owned by the caller.
		/// </summary>
		public Bitmap GetGdiPlusBitmap()
		{
			return _Bitmap.Clone(new Rectangle(0, 0, _Bitmap.Width, _Bitmap.Height), _Bitmap.PixelFormat);
		}

		/// <summary>
		/// Multiplies every pixel, as the row vector (r, g, b, a, 1) scaled to 0..1, by the 5x5 matrix and
		/// clamps the result, as GDI+ does. Done on the locked bits: libgdiplus' ImageAttributes wraps
		/// negative results around instead of clamping them.
		/// </summary>
		public unsafe void ApplyColorMatrix(float[][] matrix)
		{
			float[] m = new float[25];
			for (int i = 0; i < 5; i++)
				for (int j = 0; j < 5; j++)
					m[i * 5 + j] = (i == 4) ? matrix[i][j] * 255f : matrix[i][j];

			Rectangle rect = new Rectangle(0, 0, _Bitmap.Width, _Bitmap.Height);
			BitmapData data = _Bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < data.Height; y++)
				{
					byte* p = (byte*)data.Scan0 + y * data.Stride;
					for (int x = 0; x < data.Width; x++, p += 4)
					{
						float b = p[0], g = p[1], r = p[2], a = p[3];
						p[2] = Clamp(r * m[0] + g * m[5] + b * m[10] + a * m[15] + m[20]);
						p[1] = Clamp(r * m[1] + g * m[6] + b * m[11] + a * m[16] + m[21]);
						p[0] = Clamp(r * m[2] + g * m[7] + b * m[12] + a * m[17] + m[22]);
						p[3] = Clamp(r * m[3] + g * m[8] + b * m[13] + a * m[18] + m[23]);
					}
				}
			}
			finally
			{
				_Bitmap.UnlockBits(data);
			}
		}

		private static byte Clamp(float v)
		{
			if (v <= 0f)
				return 0;
			if (v >= 255f)
				return 255;
			return (byte)(v + 0.5f);
		}

		public void Dispose()
		{
			if (_Bitmap != null)
			{
				_Bitmap.Dispose();
				_Bitmap = null;
			}
		}
	}
}
