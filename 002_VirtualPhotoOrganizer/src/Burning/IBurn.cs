using System;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// A way of writing albums to a disc or a disc image.
	/// </summary>
	internal interface IBurn
	{
		/// <summary>
		/// True when the programs this interface needs are there.
		/// </summary>
		bool IsAvailable { get; }

		/// <summary>
		/// The drives this interface can write to.
		/// </summary>
		string[] GetDrives();

		void StartBurningProcess(BurnInfo bi);

		string ToString();
	}
}
