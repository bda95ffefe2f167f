using System;
using System.IO;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;
using PhotoCollection = VirtualPhotoOrganizer.Photo.PhotoCollection;
using Album = VirtualPhotoOrganizer.Photo.Album;
using AlbumCollection = VirtualPhotoOrganizer.Photo.AlbumCollection;
using OperationAbort = VirtualPhotoOrganizer.Util.OperationAbort;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// This class does creates a directory tree for an album, as well as all of its sub-albums.  The class saves
	/// album objects into .vpoa files as needed to be read by the VPO_Viewer.  This class creates the directory
	/// structure in a burnable manner.
	/// </summary>

	abstract class AlbumBurnFileHandler
	{
		/// <summary>
		/// Registers the cancel handler before any files are written, so a cancel during tree
		/// building stops further sub-albums from being added.
		/// </summary>
		protected virtual void CreateDirectoryStructure(BurnInfo bi)
		{
			Cancel.Value = false;
			bi.UpdateInterface.CancelProcess += new VirtualPhotoOrganizer.Util.CancelProcessDelegate(UpdateInterface_CancelProcess);

			this.CreateTempDirectory();
			
			VpoDirectory cdDirectory = this.BuildCdDirectoryTree(bi.RootAlbum, bi.CreateCdRootAlbum);
			
			// A cancelled build still leaves a partial tree, so the viewer and compilation steps
			// are skipped rather than run on incomplete albums.
			if (this.Cancel.Value)
				return;
			if (bi.IncludeVpoViewer)
				AddVpoViewerToCD(cdDirectory, bi.CreateAutorun);
			
			AddFilesToCompilation(cdDirectory);
		}

		/// <summary>
		/// Creates tmp directory, deletes contents if vpo tmp directory already exists.
		/// </summary>
		protected virtual void CreateTempDirectory()
		{
			// The folder name is fixed, so any leftover folder from an earlier burn is wiped
			// before reuse.
			TempDir = Path.GetTempPath() + "VPO_Burn_TEMP";
			if (Directory.Exists(TempDir))
				Directory.Delete(TempDir, true);
			Directory.CreateDirectory(TempDir);
		}

		/// <summary>
		/// Creates the full directory structure of the album in a burnable manner.  Returns the VpoDirectory form
		/// of rootAlbum so that files can then be compiled and added to the burn process.  Set saveRootAlbum so
		/// that the albums directory structure is kept intact.  If unset, the .vpoa is not added to the CD, 
		/// and sub-albums are immediately children of the root.
		/// </summary>
		/// <param name="rootAlbum"></param>
		/// <param name="saveRootAlbum">Keep the directory structure of the Album, so sub-albums are placed into their parent directories.</param>
		/// <returns></returns>
		protected virtual VpoDirectory BuildCdDirectoryTree(Album rootAlbum, bool saveRootAlbum)
		{
			// The temp directory is recreated here as well, so this method can be called on its
			// own without a prior CreateTempDirectory call.
			CreateTempDirectory();

			// The empty name marks the CD root, with no parent directory.
			VpoDirectory ret = new VpoDirectory("", null);

			// Sub-albums are saved first and get new AlbumPath values inside the temp tree; the
			// root album is saved afterwards so its file refers to those new locations.
			AddSubAlbumsToDirectory(rootAlbum.Albums, ret);
			
			if (saveRootAlbum)
			{
				// Overwrites the root album's path so the saved copy lands at the CD root under
				// the name the autorun entry opens.
				rootAlbum.AlbumPath = TempDir + Path.DirectorySeparatorChar + ROOTALBUM;
				rootAlbum.SaveAlbum();
				ret.Files.Add(new VpoFile(rootAlbum.AlbumPath, ret));
			}
			
			return ret;
		}

		protected abstract void AddFilesToCompilation(VpoDirectory dir);

		/// <summary>
		/// Takes a subalbums and creates directories for them and updates path names to reflect
		/// their new locations
		/// </summary>
		/// <param name="albums"></param>
		/// <param name="parentDir"></param>
		protected virtual void AddSubAlbumsToDirectory(AlbumCollection albums, VpoDirectory parentDir)
		{
			for (int i = 0; i < albums.Count; i++)
			{
				if (Cancel.Value)
					return;

				// The directory is named after the folder that holds the album file, or after the
				// file itself when that folder is a drive root.
				VpoDirectory subDir = new VpoDirectory(this.GetDirectoryName(albums[i].AlbumPath), parentDir);

				// SaveTempAlbum changes AlbumPath, so it must run before any later code reads that
				// path.
				subDir.Files.Add(new VpoFile(this.SaveTempAlbum(albums[i]), subDir));
			
				// Just adding files right now, directories created all later on
				AddPhotosToDirectory(albums[i].Photos, subDir);
				AddSubAlbumsToDirectory(albums[i].Albums, subDir);

				parentDir.SubDirectories.Add(subDir);
			}
		}

		/// <summary>
		/// Saves a temp album in the temp directory, and returns the filename so the album can be added
		/// to a burn
		/// </summary>
		/// <param name="a">The album that will be saved</param>
		/// <returns>The filename that the album was saved as, so can be easily added to burn</returns>
		protected virtual string SaveTempAlbum(Album a)
		{
			string name = Path.GetFileName(a.AlbumPath);
			string parentDirName = this.GetDirectoryName(a.AlbumPath);
			string path = TempDir + Path.DirectorySeparatorChar + parentDirName;

			// Keeps sibling albums with the same folder name apart: if "Trip" exists, the next
			// goes to "Trip0", then "Trip1", and so on.
			if (Directory.Exists(path))
			{
				int i = 0;
				while (Directory.Exists(path + i.ToString()))
					i++;
				path += i.ToString();
			}

			// The album file sits one level deeper, in a folder named again after the parent, e.g.
			// Trip0\Trip\album.vpoa.
			path += Path.DirectorySeparatorChar + parentDirName + Path.DirectorySeparatorChar + name;
			a.AlbumPath = path;

			// The original album object is left holding the new temp path, but it is the burn copy
			// that gets saved.
			a = BurnAlbum.CreateFromAlbum(a);

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			a.SaveAlbum();
			return a.AlbumPath;
		}

		/// <summary>
		/// Adds the existing photos to the burnable directory, and their thumbnails to a thumbnail
		/// sub-directory.
		/// </summary>
		/// <param name="photos"></param>
		/// <param name="dir"></param>
		protected virtual void AddPhotosToDirectory(PhotoCollection photos, VpoDirectory dir)
		{			
			// Returns before reading photos[0], which would fail on an empty collection.
			if (photos.Count == 0)
				return;

			// All thumbnails are assumed to share the first photo's thumbnail folder, whose name
			// the thumbnail subdirectory takes.
			VpoDirectory thumbDir = new VpoDirectory(Directory.GetParent(photos[0].Thumbnail).Name, dir);
			dir.SubDirectories.Add(thumbDir);

			for (int i = 0; i < photos.Count; i++)
			{
				VirtualPhotoOrganizer.Photo.Photo p = photos[i];
				// Missing photos are skipped, and a thumbnail is added only when its photo exists.
				if (File.Exists(p.Path))
				{
					dir.Files.Add(new VpoFile(p.Path, dir));

					if (File.Exists(p.Thumbnail))
						thumbDir.Files.Add(new VpoFile(p.Thumbnail, thumbDir));
				}
			}
		}

		protected virtual void AddVpoViewerToCD(VpoDirectory cdRoot, bool addAutorun)
		{
			string viewerPath = Application.StartupPath + Path.DirectorySeparatorChar + VPO_VIEWER;
			// With no viewer executable present, no autorun entry is written either, even if one
			// was requested.
			if (!File.Exists(viewerPath))
				return;

			cdRoot.Files.Add(new VpoFile(viewerPath, cdRoot));

			if (addAutorun)
			{
				string autorunPath = TempDir + Path.DirectorySeparatorChar + AUTORUN_FILE;
				StreamWriter sw = new StreamWriter(autorunPath, false);
				sw.Write(AutorunContent);
				sw.Close();

				cdRoot.Files.Add(new VpoFile(autorunPath, cdRoot));
			}
		}

		protected void DoCleanup()
		{
			try
			{
				Directory.Delete(TempDir, true);
			}
			catch(Exception)
			{}
		}

		private string GetDirectoryName(string path)
		{
			DirectoryInfo info = Directory.GetParent(path);

			// A path directly under a drive root would give the root's name, so the file name
			// without extension is used instead.
			if (info.Name != info.Root.Name)
				return info.Name;

			return Path.GetFileNameWithoutExtension(path);
		}

		private void UpdateInterface_CancelProcess()
		{
			Cancel.Value = true;
		}

		string TempDir;
		const string VPO_VIEWER = "VPO_Viewer.exe";
		const string AUTORUN_FILE = "autorun.inf";
		const string ROOTALBUM = "RootAlbum.vpoa";
		/// <summary>
		/// Autorun opens the viewer with the root album file and uses an icon from the viewer
		/// executable.
		/// </summary>
		internal static string AutorunContent = "[autorun]\nopen=" + VPO_VIEWER + " \"" + ROOTALBUM + "\"\nicon=" + VPO_VIEWER + ", 3";
		OperationAbort Cancel = new OperationAbort();
	}
}
