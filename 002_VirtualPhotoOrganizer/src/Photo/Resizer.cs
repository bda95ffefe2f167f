using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using VirtualPhotoOrganizer.Gdi32;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// Makes thumbnails and resized or cropped copies of photos.
	/// </summary>
	internal class Resizer
	{
		/// <summary>
		/// Saves a thumbnail of Settings.ThumbWidth x ThumbHeight: the photo fitted and centred, the rest
		/// white, so all thumbnails share one size. The format follows dest's extension.
		/// </summary>
		public void CreateThumbnail(string src, string dest)
		{
			Settings settings = XmlHandler.VpoSettings;
			using (Image img = Image.FromFile(src))
			using (Bitmap thumb = new Bitmap(settings.ThumbWidth, settings.ThumbHeight))
			{
				Size size = FitSize(img.Size, settings.ThumbWidth, settings.ThumbHeight);
				using (Graphics g = Graphics.FromImage(thumb))
				{
					g.Clear(Color.White);
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.DrawImage(img, new Rectangle((thumb.Width - size.Width) / 2,
						(thumb.Height - size.Height) / 2, size.Width, size.Height));
				}
				thumb.Save(dest, FormatOf(dest));
			}
		}

		/// <summary>
		/// Saves the photo fitted into Settings.ThumbWidth x ThumbHeight at its own size, with no border.
		/// </summary>
		public void CreateThumbnailWoBorders(string src, string dest)
		{
			Settings settings = XmlHandler.VpoSettings;
			using (Bitmap img = (Bitmap)Image.FromFile(src))
			{
				Size size = FitSize(img.Size, settings.ThumbWidth, settings.ThumbHeight);
				using (Bitmap thumb = Resize(img, size.Width, size.Height, InterpolationMode.HighQualityBicubic))
				{
					thumb.Save(dest, FormatOf(dest));
				}
			}
		}

		/// <summary>
		/// Saves src fitted into maxWidth x maxHeight (keeping the ratio, never enlarged) as a JPEG of the
		/// given quality (0..100).
		/// </summary>
		public void Resize(string src, string dest, int maxWidth, int maxHeight, int quality, InterpolationMode mode)
		{
			using (Bitmap img = (Bitmap)Image.FromFile(src))
			{
				Size size = FitSize(img.Size, maxWidth, maxHeight);
				using (Bitmap resized = Resize(img, size.Width, size.Height, mode))
				{
					new JpegSaver().SaveJpeg(dest, resized, quality);
				}
			}
		}

		/// <summary>
		/// A new bitmap of exactly width x height holding src stretched with the given interpolation.
		/// </summary>
		public Bitmap Resize(Bitmap src, int width, int height, InterpolationMode mode)
		{
			PixelFormat format = src.PixelFormat;
			if ((format & PixelFormat.Indexed) != 0 || format == PixelFormat.Format16bppGrayScale)
				format = PixelFormat.Format32bppArgb;

			Bitmap ret = new Bitmap(width, height, format);
			using (Graphics g = Graphics.FromImage(ret))
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				g.InterpolationMode = mode;
				g.DrawImage(src, new Rectangle(0, 0, width, height));
			}
			return ret;
		}

		/// <summary>
		/// A new bitmap holding the pixels of area of the bitmap selected in src.
		/// </summary>
		public HBITMAP Crop(HDC src, Rectangle area, PixelFormat format)
		{
			HBITMAP ret = new HBITMAP(area.Width, area.Height, format);
			using (HDC hdc = HDC.FromBitmap(ret))
			{
				hdc.StretchBlt(src, new Rectangle(0, 0, area.Width, area.Height), area);
			}
			return ret;
		}

		/// <summary>
		/// The size of size fitted into maxWidth x maxHeight keeping the ratio; a smaller one is kept.
		/// </summary>
		private static Size FitSize(Size size, int maxWidth, int maxHeight)
		{
			double scale = Math.Min(1.0, Math.Min((double)maxWidth / size.Width, (double)maxHeight / size.Height));
			return new Size(Math.Max(1, (int)Math.Round(size.Width * scale)),
				Math.Max(1, (int)Math.Round(size.Height * scale)));
		}

		private static ImageFormat FormatOf(string path)
		{
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".jpg":
				case ".jpeg":
					return ImageFormat.Jpeg;
				case ".gif":
					return ImageFormat.Gif;
				case ".bmp":
					return ImageFormat.Bmp;
				default:
					return ImageFormat.Png;
			}
		}
	}
}
