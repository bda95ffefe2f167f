using System;

namespace VirtualPhotoOrganizer.Photo
{
	// SKELETON (to be written): reads the tag-based album files of older versions.
	internal class TXmlReader
	{
		public TXmlReader(string path) { throw new NotImplementedException(); }
		public string GetString(string parentTag, int parentIndex, string tag, int tagIndex, string defaultValue) { throw new NotImplementedException(); }
		public string[] GetNodes() { throw new NotImplementedException(); }
	}
}
