using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace VirtualPhotoOrganizer.Gdi32
{
	/// <summary>
	/// A device context over an HBITMAP, built on System.Drawing. Handle is the handle of a Graphics
	/// over the selected bitmap, so Graphics.FromHdc(Handle) draws into that bitmap.
	/// </summary>
	internal class HDC : IDisposable
	{
		private HBITMAP _SelectedBitmap;

		private Graphics BitmapGraphics;

		private IntPtr _Handle;

		public static HDC FromBitmap(HBITMAP bitmap)
		{
			HDC hdc = new HDC();
			hdc.SelectBitmap(bitmap);
			return hdc;
		}

		/// <summary>
		/// Selects bitmap into this context; the Handle changes with it.
		/// </summary>
		public void SelectBitmap(HBITMAP bitmap)
		{
			ReleaseGraphics();

			_SelectedBitmap = bitmap;
			BitmapGraphics = Graphics.FromImage(bitmap.Bitmap);
			// Under libgdiplus the handle is the Graphics itself and stays valid while it lives;
			// it is released at once, so the Graphics can still be disposed (a busy one can't).
			_Handle = BitmapGraphics.GetHdc();
			BitmapGraphics.ReleaseHdc(_Handle);
		}

		/// <summary>
		/// Copies srcRect of the bitmap selected in src into destRect of this one, stretching it.
		/// </summary>
		public void StretchBlt(HDC src, Rectangle destRect, Rectangle srcRect)
		{
			if (srcRect.Width <= 0 || srcRect.Height <= 0 || destRect.Width <= 0 || destRect.Height <= 0)
				return;

			using (Graphics g = Graphics.FromImage(_SelectedBitmap.Bitmap))
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				g.InterpolationMode = InterpolationMode.HighQualityBilinear;
				g.DrawImage(src._SelectedBitmap.Bitmap, destRect, srcRect, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// The handle to pass to Graphics.FromHdc; valid until another bitmap is selected.
		/// </summary>
		public IntPtr Handle
		{
			get { return _Handle; }
		}

		/// <summary>
		/// The bitmap selected into this context (GetCurrentObject), e.g. to show it on screen.
		/// </summary>
		public HBITMAP SelectedBitmap
		{
			get { return _SelectedBitmap; }
		}

		private void ReleaseGraphics()
		{
			if (BitmapGraphics != null)
			{
				BitmapGraphics.Dispose();
				BitmapGraphics = null;
			}
			_Handle = IntPtr.Zero;
		}

		/// <summary>
		/// Frees the context; the selected bitmap stays and is disposed by its owner.
		/// </summary>
		public void Dispose()
		{
			ReleaseGraphics();
			_SelectedBitmap = null;
		}
	}
}
