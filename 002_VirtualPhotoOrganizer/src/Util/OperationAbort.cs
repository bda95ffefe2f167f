using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	/// The class to hold bool value to cancel process.
	/// </summary>
	[Synchronization]
	public class OperationAbort
	{
		/// <summary>
		/// Accessed from both the UI thread and the worker threads; the Synchronization attribute
		/// serializes those accesses.
		/// </summary>
		public bool Value
		{
			get{ return abort; }
			set{ abort = value; }
		}
		// Had to be a seperate value so that the class didn't have to
		// redefine the synchronization context of the property methods
		bool abort;
	}
}
