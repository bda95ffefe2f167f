using System;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Dialogs
{
	// SKELETON (to be written)
	internal class ImageInfoDialog : Form
	{
		public ImageInfoDialog(Album album, int photoIndex) { throw new NotImplementedException(); }
	}
}
