using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Finds the burn interfaces and works out the sizes the burn dialog shows.
	/// </summary>
	internal class BurnHelper
	{
		/// <summary>
		/// Creates one instance of every class marked [IsBurnInterface] and returns those whose
		/// programs are there.
		/// </summary>
		public IBurn[] GetAvailableBurnInterfaces()
		{
			ArrayList list = new ArrayList();
			foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
			{
				if (t.IsDefined(typeof(IsBurnInterface), false) && typeof(IBurn).IsAssignableFrom(t))
				{
					IBurn burn = (IBurn)Activator.CreateInstance(t);
					if (burn.IsAvailable)
						list.Add(burn);
				}
			}
			return (IBurn[])list.ToArray(typeof(IBurn));
		}

		/// <summary>
		/// Size of VPO_Viewer.exe in the program folder; 0 when it is not there.
		/// </summary>
		public long VpoViewerSize
		{
			get { return GetFileSize(Application.StartupPath + Path.DirectorySeparatorChar + "VPO_Viewer.exe"); }
		}

		/// <summary>
		/// Size of the autorun.inf that AlbumBurnFileHandler writes (plain ASCII text).
		/// </summary>
		public long AutorunSize
		{
			get { return AlbumBurnFileHandler.AutorunContent.Length; }
		}

		/// <summary>
		/// Size of the album and of all its sub-albums, at every depth.
		/// </summary>
		/// <param name="album">The album</param>
		/// <param name="includePhotos">False for the disc's root album, which holds only the list
		/// of albums: its own photos are not counted, its file and its sub-albums are.</param>
		public long GetTotalAlbumSize(Album album, bool includePhotos)
		{
			long size = includePhotos ? GetAlbumSize(album) : GetFileSize(album.AlbumPath);
			for (int i = 0; i < album.Albums.Count; i++)
				size += GetTotalAlbumSize(album.Albums[i], true);
			return size;
		}

		/// <summary>
		/// Size of the album file, its photos and their thumbnails, as they go on the disc: a
		/// thumbnail counts only when its photo is there.
		/// </summary>
		public long GetAlbumSize(Album album)
		{
			long size = GetFileSize(album.AlbumPath);
			foreach (VirtualPhotoOrganizer.Photo.Photo p in album.Photos)
			{
				if (File.Exists(p.Path))
					size += GetFileSize(p.Path) + GetFileSize(p.Thumbnail);
			}
			return size;
		}

		/// <summary>
		/// Uses 1024-based units, as PhotoInfo does: 1536 gives "1.5 KB", 1023 gives "1023 B".
		/// </summary>
		public string GetFileSizeString(long size)
		{
			if (size >= (1L << 30))
				return Math.Round(size / Math.Pow(2, 30), 2).ToString() + " GB";
			if (size >= (1L << 20))
				return Math.Round(size / Math.Pow(2, 20), 2).ToString() + " MB";
			if (size >= (1L << 10))
				return Math.Round(size / Math.Pow(2, 10), 2).ToString() + " KB";
			return size.ToString() + " B";
		}

		private static long GetFileSize(string path)
		{
			return File.Exists(path) ? new FileInfo(path).Length : 0;
		}
	}
}
