using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using VirtualPhotoOrganizer.Gdi32;

namespace VirtualPhotoOrganizer.Photo
{
	// SKELETON (to be written)
	internal class Resizer
	{
		public void CreateThumbnail(string src, string dest) { throw new NotImplementedException(); }
		public void CreateThumbnailWoBorders(string src, string dest) { throw new NotImplementedException(); }
		public void Resize(string src, string dest, int maxWidth, int maxHeight, long quality, InterpolationMode mode) { throw new NotImplementedException(); }
		public Bitmap Resize(Bitmap src, int width, int height, InterpolationMode mode) { throw new NotImplementedException(); }
		public HBITMAP Crop(HDC src, Rectangle area, PixelFormat format) { throw new NotImplementedException(); }
	}
}
