using System;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// What the burn dialog hands to a burn interface.
	/// </summary>
	internal struct BurnInfo
	{
		public bool CreateAutorun;
		public bool CreateCdRootAlbum;
		public string DiscName;
		public int Drive;
		public bool IncludeVpoViewer;
		public Album RootAlbum;
		public IProgressUpdate UpdateInterface;
	}
}
