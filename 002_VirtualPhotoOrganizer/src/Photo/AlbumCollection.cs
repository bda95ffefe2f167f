using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// Holds a collection of albums.
	/// </summary>
	internal class AlbumCollection : List<Album>
	{
	}
}
