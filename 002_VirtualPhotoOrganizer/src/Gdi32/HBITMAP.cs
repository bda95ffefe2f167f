using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace VirtualPhotoOrganizer.Gdi32
{
	// SKELETON (to be written): a bitmap of the photo editor, built on System.Drawing.
	internal class HBITMAP : IDisposable
	{
		public HBITMAP(Bitmap bitmap) { throw new NotImplementedException(); }
		public HBITMAP(int width, int height, PixelFormat format) { throw new NotImplementedException(); }
		public HBITMAP(HBITMAP source) { throw new NotImplementedException(); }
		public int Width { get { throw new NotImplementedException(); } }
		public int Height { get { throw new NotImplementedException(); } }
		public PixelFormat PixelFormat { get { throw new NotImplementedException(); } }
		public Bitmap GetGdiPlusBitmap() { throw new NotImplementedException(); }
		public void ApplyColorMatrix(float[][] matrix) { throw new NotImplementedException(); }
		public void Dispose() { }
	}
}
