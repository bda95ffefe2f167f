using System;
using System.Drawing;
using System.Drawing.Imaging;
using VirtualPhotoOrganizer.Gdi32;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// Removes the red-eye effect in a rectangle of a bitmap.
	/// </summary>
	internal class AntiRedEye
	{
		/// <summary>
		/// Each pixel of area (clipped to the image) whose red exceeds the larger of its green and blue
		/// by more than tolerance (0..255) loses saturation percent (0..100) of that excess.
		/// </summary>
		public unsafe void RemoveRedEyeEffect(HBITMAP image, Rectangle area, int tolerance, int saturation)
		{
			Bitmap bmp = image.Bitmap;
			area.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
			if (area.Width <= 0 || area.Height <= 0)
				return;

			BitmapData data = bmp.LockBits(area, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < data.Height; y++)
				{
					byte* p = (byte*)data.Scan0 + y * data.Stride;
					for (int x = 0; x < data.Width; x++, p += 4)
					{
						int rest = Math.Max(p[0], p[1]);
						int excess = p[2] - rest;
						if (excess > tolerance)
						{
							p[2] = (byte)(p[2] - excess * saturation / 100);
						}
					}
				}
			}
			finally
			{
				bmp.UnlockBits(data);
			}
		}

		/// <summary>
		/// A rectangle with its tolerance and saturation, so the removal can be applied again.
		/// </summary>
		internal class AntiRedEyeArea
		{
			private Rectangle _SelArea;

			private int Tolerance;

			private int Saturation;

			public AntiRedEyeArea(Rectangle selArea, int tolerance, int saturation)
			{
				_SelArea = selArea;
				Tolerance = tolerance;
				Saturation = saturation;
			}

			public Rectangle SelArea
			{
				get { return _SelArea; }
				set { _SelArea = value; }
			}

			public void RemoveRedEyeEffect(HBITMAP image, AntiRedEye remover)
			{
				remover.RemoveRedEyeEffect(image, _SelArea, Tolerance, Saturation);
			}
		}
	}
}
