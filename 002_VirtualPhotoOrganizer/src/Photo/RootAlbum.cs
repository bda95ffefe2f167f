using System;
using System.IO;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// The album that lists the top-level albums of the tree as its sub albums. Its file lies in
	/// the program's per-user data folder and holds no photos.
	/// </summary>
	internal class RootAlbum : Album
	{
		private const string ROOT_ALBUM_FILE = "RootAlbum.vpoa";
		private const string ROOT_ALBUM_NAME = "RootAlbum";

		/// <summary>
		/// Makes a new, empty root album to be saved at albumPath.
		/// </summary>
		public RootAlbum(string albumName, string albumPath)
			: base(albumName, albumPath)
		{
		}

		/// <summary>
		/// Opens the root album file at albumPath with its sub albums.
		/// </summary>
		public RootAlbum(string albumPath)
			: base(albumPath)
		{
		}

		/// <summary>
		/// Loads the root album from the data folder; a missing file is created empty first.
		/// </summary>
		public static RootAlbum GetRootAlbum()
		{
			string path = Path.Combine(XmlHandler.GetDataFolder(), ROOT_ALBUM_FILE);
			if (File.Exists(path))
				return new RootAlbum(path);

			RootAlbum ra = new RootAlbum(ROOT_ALBUM_NAME, path);
			ra.SaveAlbum();
			return ra;
		}
	}
}
