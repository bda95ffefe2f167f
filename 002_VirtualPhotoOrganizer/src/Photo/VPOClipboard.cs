using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// This class is a custom clipboard used by the Photos View.
	/// </summary>
	internal class VPOClipboard
	{
		/// <summary>
		/// Tells what actions the clipboard can do.
		/// </summary>
		public enum Action { Copy, Move }

		public delegate void UpdateProgress (string action, int pos, int max);
		public static event UpdateProgress ProgressUpdate;

		public delegate void ChangedClipb (int count);
		public static event ChangedClipb ClipboardChanged;

		private static PhotoCollection _Photos;
		private static Album _SrcAlbum;
		private static Action _Action;

		/// <summary>
		/// Copy photos to this custom clipboad.
		/// </summary>
		/// <param name="photos">Selected photos.</param>
		/// <param name="srcAlbum">The album that the photos are in.</param>
		public static void CopyToClipboard (PhotoCollection photos, Album srcAlbum)
		{
			_Photos = photos;
			_SrcAlbum = srcAlbum;
			_Action = Action.Copy;
			// Raises the event with no null check, so a handler must be attached before any
			// clipboard operation.
			ClipboardChanged (photos.Count);
		}

		/// <summary>
		/// Move photos to this custom clipboad.
		/// </summary>
		/// <param name="photos">Selected photos.</param>
		/// <param name="srcAlbum">The album that the photos are in</param>
		public static void CutToClipboard (PhotoCollection photos, Album srcAlbum)
		{
			_Photos = photos;
			_SrcAlbum = srcAlbum;
			_Action = Action.Move;
			ClipboardChanged (photos.Count);
		}

		/// <summary>
		/// Copy the photos to album album at position pos 
		/// </summary>
		/// <param name="album">Album to put the photos</param>
		/// <param name="pos">Position in album</param>
		public static void CopyToAlbum (Album album, int pos)
		{
			// Clear Deleting Array
			DontDel.Clear ();

			//Load strings if necessary
			if (!LoadedStrings)
				LoadStrings ();

			// clone vars
			PhotoCollection clon = (PhotoCollection)_Photos.Clone ();

			//Dir of album
			string dir = AlbumCreator.GetDirectoryFromFilePath (album.AlbumPath) + Path.DirectorySeparatorChar;
			
			bool error = false;
			PhotoExistsDialog pExDlg = null;
			DialogResult res = DialogResult.None;

			// Resets the sticky choice of the exists dialog so that it lasts for a single paste
			// only.
			PermUseThisAction = false;

			//For progress
			int count = clon.Count;
			int cur = 0;

			string sAction;

			if(ClipboardAction == VPOClipboard.Action.Copy)
				sAction = LsCopy;
			else
				sAction = LsMove;

			//Initalize Progress
			ProgressUpdate (sAction, 0, count);

			foreach (Photo p in clon)
			{
				// Move Photo to album
				FileInfo fi = new FileInfo (p.Path);
				
				// Filename.ext
				string fileNameExt = fi.Name;

				// Thumbnails
				string thumbNameExt = THUMBS_STUB + fileNameExt;

				// Thumbnails sit in a Thumbnails subfolder beside the album file, named with the
				// th_ prefix.
				if (!Directory.Exists (dir + "Thumbnails"))
					Directory.CreateDirectory (dir + "Thumbnails");

				// Check if file already exists and what to do
				if (!File.Exists (dir + fileNameExt))
				{
					// Copy file
					try
					{
						// Move Photo and Thumbnail
						File.Copy (p.Path, dir + fileNameExt, true);
						File.Copy (p.Thumbnail, dir + thumbNameExt, true);
						error = false;
					}
					catch (Exception ex)
					{
						MessageBox.Show (ex.Message);
						error = true;
					}
				}
				else
				{
					// When "use this" was ticked, res still holds the last dialog answer and is
					// applied to every later clash.
					if (!PermUseThisAction)
					{
						if (pExDlg == null)
							pExDlg = new PhotoExistsDialog ();

						pExDlg.PhotoPath = dir + fileNameExt;
						pExDlg.CheckedUseThis += new PhotoExistsDialog.UseThisChecked (pExDlg_CheckedUseThis);

						res = pExDlg.ShowDialog ();

						pExDlg.CheckedUseThis -= new PhotoExistsDialog.UseThisChecked (pExDlg_CheckedUseThis);
					}

					switch (res)
					{
						case DialogResult.Yes: // Replace file
							// Remove entry in album
							foreach (Photo ph in album.Photos)
							{
								FileInfo fi2 = new FileInfo (ph.Path);

								if (fi2.Name == fileNameExt)
								{
									int k = album.Photos.IndexOf (ph);
									album.Photos.RemoveAt (k);
									// A photo removed before the insert point shifts the later
									// entries down, so pos is reduced to keep the insert position.
									if (k >= pos)
									{
										//We are still in album.photo's loop
										//Since we are adding this photo to the album the
										//position to add the next one has to change.
										break;
									}
									else
									{
										pos--;
										break;
									}
								}
							}

							// Copy file
							try
							{
								File.Copy (p.Path, dir + fileNameExt, true);
								File.Copy (p.Thumbnail, dir + thumbNameExt, true);
								error = false;
							}
							catch (Exception ex)
							{
								MessageBox.Show (ex.Message);
								error = true;
							}
							break;

						case DialogResult.No: // Skip file
							error = true;
							break;

						case DialogResult.Retry: // Rename file
							// Check if file with this new filename exists
							int c = 0;
							// Appends _1, _2 and so on before the extension until the name is
							// free, for example a.jpg becomes a_1.jpg and then a_2.jpg.
							while (File.Exists (dir + fileNameExt))
							{
								c++;

								fileNameExt = fi.Name.Substring (0, fi.Name.Length - fi.Extension.Length) + '_' + c.ToString () + fi.Extension;
							}

							// Copy file
							try
							{
								File.Copy (p.Path, dir + fileNameExt, true);
								File.Copy (p.Thumbnail, dir + THUMBS_STUB + fileNameExt, true);
								error = false;
							}
							catch (Exception ex)
							{
								MessageBox.Show (ex.Message);
								error = true;
							}
							break;
						// Any other dialog result keeps the error flag from the previous photo, so
						// the outcome depends on that earlier photo.
						default:
							break;
					}
				}

				//Update progress bad
				ProgressUpdate (sAction, ++cur, count);

				// Paths are rewritten on the clone only, which leaves the clipboard photos
				// pointing at their source files.
				if (!error)
				{
					//Update photo's path
					p.Path = dir + fileNameExt;
					p.Thumbnail = dir + THUMBS_STUB + fileNameExt;
				
					//insert photo in new album
					album.Photos.Insert (pos++, p);
				}
				else
				{
					//Photo copy gave error, do NOT delete this.
					DontDel.Add (cur - 1);
				}
			}

			if (pExDlg != null)
				pExDlg.Dispose ();

			// save album
			album.SaveAlbum ();

			//And clear progress bar
			ProgressUpdate ("", 0, 100);
		}
		
		/// <summary>
		/// Move the photos to album album at position pos 
		/// </summary>
		/// <param name="album">Album to put the photos</param>
		/// <param name="pos">Position in album</param>
		public static void MoveToAlbum (Album album, int pos)
		{
			// Moving into the same album would delete the only copy of each file, so that case is
			// refused.
			if (album.AlbumPath == _SrcAlbum.AlbumPath)
			{
				MessageBox.Show (LsSameAlbum);
				return;
			}

			// DontDel is filled by CopyToAlbum with clipboard indices that must not be deleted
			// from the source.
			CopyToAlbum (album, pos);

			//Ok, time to delete the photos :)
			for (int i = 0; i < _Photos.Count; i++)
			{
				bool skip = false;

				foreach (int j in DontDel)
				{
					if (j == i)
					{
						skip = true;
						// Removing the entry and then breaking out at once avoids changing the
						// list while it is being enumerated.
						DontDel.Remove (j);
						break;
					}
				}

				if (!skip)
				{
					try
					{
						// The lookup relies on the clipboard holding the same Photo instances as
						// the source album, not clones.
						int srcPos = _SrcAlbum.Photos.IndexOf (_Photos[i]);
						File.Delete (_SrcAlbum.Photos[srcPos].Path);
						File.Delete (_SrcAlbum.Photos[srcPos].Thumbnail);
						_SrcAlbum.Photos.Remove (_Photos[i]);
					}
					catch (Exception ex)
					{
						MessageBox.Show (ex.Message);
					}
				}
			}

			//Clear photos
			_Photos.Clear ();
			_SrcAlbum.SaveAlbum ();

			//update clipboard count :-)
			ClipboardChanged (0);
			//And clear progress bar
			ProgressUpdate ("", 0, 100);
		}

		/// <summary>
		/// Load strings from resource
		/// </summary>
		public static void LoadStrings ()
		{
			//For "Clipboard"
			LsCopy	    = VpoResourceManager.GetString ("Copying");
			LsMove	    = VpoResourceManager.GetString ("Move");
			LsSameAlbum = VpoResourceManager.GetString ("SameAlbum");

			LoadedStrings = true;
		}

		//Getters and Setters
		public static PhotoCollection Photos
		{
			get {return _Photos;}
		}

		public static Album SrcAlbum
		{
			get {return _SrcAlbum;}
		}

		public static Action ClipboardAction
		{
			get {return _Action;}
		}

		//Handling
		private static void pExDlg_CheckedUseThis (bool isChecked)
		{
			// Set by the dialog's checkbox so that later clashes reuse the answer without showing
			// the dialog again.
			PermUseThisAction = isChecked;
		}

		private static ArrayList DontDel = new ArrayList ();
		
		private static bool PermUseThisAction = false;
		private static string LsCopy, LsMove, LsSameAlbum;
		private static bool LoadedStrings = false;
		private static string THUMBS_STUB = "Thumbnails" + Path.DirectorySeparatorChar + "th_";
	}	
}
