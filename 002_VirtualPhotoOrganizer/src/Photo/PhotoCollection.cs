using System;
using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// Holds a collection of photos.
	/// </summary>
	internal class PhotoCollection : List<Photo>, ICloneable
	{
		/// <summary>
		/// Makes a new copy of this collection
		/// </summary>
		/// <returns>The Collection clone</returns>
		public object Clone()
		{
			// Each Photo is rebuilt so that changing a clone's paths never alters the photos in
			// the source album.
			PhotoCollection clone = new PhotoCollection ();
			
			foreach (Photo p in this)
				clone.Add (new Photo (p.Path, p.Thumbnail, p.Title, p.Description, p.TimeTaken));
			
			return clone;
		}
	}
}
