using System;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Controls
{
	// SKELETON (to be written): the photo view beside the albums tree.
	internal class PhotosPane : UserControl
	{
	}
}
