using System;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Controls
{
	// SKELETON (to be written): a pane's title bar, highlighted while its pane has focus.
	internal class PaneTitle : Control
	{
		public bool Active { get { return false; } set { } }
	}
}
