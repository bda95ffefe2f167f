using System;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	/// Raised when the user asks to cancel a running process.
	/// </summary>
	internal delegate void CancelProcessDelegate();

	/// <summary>
	/// A view of a long process's progress. The BeginInvoke* members are called from worker
	/// threads and hand their update on to the UI thread.
	/// </summary>
	internal interface IProgressUpdate
	{
		event CancelProcessDelegate CancelProcess;

		void ShowProgressDialog();

		void BeginInvokeMaxUpdate(int max, string text);

		void BeginInvokeProgressUpdate(int value);

		void BeginInvokeProcessFinished();
	}
}
