using System;
using System.Drawing;
using VirtualPhotoOrganizer.Gdi32;

namespace VirtualPhotoOrganizer.Photo
{
	// SKELETON (to be written)
	internal class AntiRedEye
	{
		public void RemoveRedEyeEffect(HBITMAP image, Rectangle area, int tolerance, int saturation) { throw new NotImplementedException(); }

		internal class AntiRedEyeArea
		{
			public AntiRedEyeArea(Rectangle selArea, int tolerance, int saturation) { throw new NotImplementedException(); }
			public Rectangle SelArea { get { throw new NotImplementedException(); } set { } }
			public void RemoveRedEyeEffect(HBITMAP image, AntiRedEye remover) { throw new NotImplementedException(); }
		}
	}
}
