using System;
using System.Drawing;

namespace VirtualPhotoOrganizer.Gdi32
{
	// SKELETON (to be written): a device context over an HBITMAP, built on System.Drawing.
	internal class HDC : IDisposable
	{
		public static HDC FromBitmap(HBITMAP bitmap) { throw new NotImplementedException(); }
		public void SelectBitmap(HBITMAP bitmap) { throw new NotImplementedException(); }
		public void StretchBlt(HDC src, Rectangle destRect, Rectangle srcRect) { throw new NotImplementedException(); }
		public IntPtr Handle { get { throw new NotImplementedException(); } }
		public void Dispose() { }
	}
}
