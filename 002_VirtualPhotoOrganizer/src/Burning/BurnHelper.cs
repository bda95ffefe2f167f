using System;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Burning
{
	// SKELETON (to be written)
	internal class BurnHelper
	{
	}
}
