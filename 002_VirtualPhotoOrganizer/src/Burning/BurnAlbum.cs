/*
 * Builds a BurnAlbum from an existing album, reusing its photos and sub-albums, with relative
 * paths that keep only the last folder and the file name.
 */
using System.IO;

namespace VirtualPhotoOrganizer.Burning {
	class BurnAlbum : Photo.Album {
		public BurnAlbum(string name, string pathOnHd)
			: base(name, pathOnHd) {
		}

		public static BurnAlbum CreateFromAlbum(Photo.Album a) {
			BurnAlbum b = new BurnAlbum(a.AlbumName, a.AlbumPath);
			b._Photos = a.Photos;
			b._Albums = a.Albums;
			return b;
		}

		/// <summary>
		/// Scans from the end for the second separator, so "C:\a\b\c.jpg" gives ".\b\c.jpg"; with
		/// one separator the result starts at it, and with none the whole path comes back.
		/// </summary>
		protected override string GetRelativePath(string baseDir, string absPath) {
			string relPath = ".";

			string s = absPath;
			int colCtr = 0;
			int lastCol = 0;
			for (int i = s.Length - 1; i >= 0; i--)
				if (s[i] == Path.DirectorySeparatorChar) {
					if (++colCtr == 2) {
						lastCol = i;
						return relPath += s.Substring(lastCol);
					}
					lastCol = i;
				}
			return s.Substring(lastCol);
		}

	}
}
