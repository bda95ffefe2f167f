using System;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Dialogs
{
	// SKELETON (to be written)
	internal class ProgressDialog : Form, IProgressUpdate
	{
		public event CancelProcessDelegate CancelProcess;
		public void ShowProgressDialog() { throw new NotImplementedException(); }
		public void BeginInvokeMaxUpdate(int max, string text) { throw new NotImplementedException(); }
		public void BeginInvokeProgressUpdate(int value) { throw new NotImplementedException(); }
		public void BeginInvokeProcessFinished() { throw new NotImplementedException(); }
	}
}
