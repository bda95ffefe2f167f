using System;

namespace VirtualPhotoOrganizer.Photo
{
	// SKELETON (to be written): the album that lists the top-level albums.
	internal class RootAlbum : Album
	{
		public static RootAlbum GetRootAlbum() { throw new NotImplementedException(); }
	}
}
