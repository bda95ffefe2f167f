/*
 * A List of Image under its own type name; it adds no members.
 */
using System.Collections.Generic;
using System.Drawing;

namespace VirtualPhotoOrganizer.Photo
{
	public class ImageCollection : List<Image>
	{
		public ImageCollection()
		{
		}
	}
}
