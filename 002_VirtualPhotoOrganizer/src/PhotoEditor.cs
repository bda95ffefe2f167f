using System;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer
{
	// SKELETON (to be written)
	internal class PhotoEditor : Form
	{
		public PhotoEditor(PhotoCollection photos, int index, PhotosPane photosPane) { throw new NotImplementedException(); }
		public PictureBox PbImage { get { throw new NotImplementedException(); } }
		public VPOBitmap VPOImage { get { throw new NotImplementedException(); } }
		public Rectangle RectangleToImage(Rectangle pbClientRect) { throw new NotImplementedException(); }
	}
}
