using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Util {

	/// <summary>
	/// Copies photos into an album's folder on a worker thread. It reports progress through
	/// IProgressUpdate and stops at the next checkpoint once CancelProcess sets Cancel.
	/// </summary>
	internal class AlbumCreator {

		private string LsCopy;
		private string LsThumb;
		private string LsDeleting;
		private string LsExists;
		private string LsOverwrite;

		private PhotoExistsDialog PExDlg;
		private bool PermUseThisAction;

		private PhotosAdder.PhotosAddedDelegate paDel;

		private OperationAbort Cancel = new OperationAbort();
		private IProgressUpdate ProgUpdate;

		private Album Album;
		private PhotoCollection Photos;
		private bool DelOrigs;

		public AlbumCreator() {
			LoadStrings();
			Cancel.Value = false;
		}

		#region Methods
		// Add photos to album
		public void AddPhotosToAlbum(Album album, PhotoCollection photos, bool deleteOriginals,
      IProgressUpdate progUpdate, PhotosAdder.PhotosAddedDelegate pad) {
			// These fields must be set before the thread starts, because the worker reads them
			// instead of taking parameters.
			Album = album;
			Photos = photos;
			DelOrigs = deleteOriginals;
			paDel = pad;
			ProgUpdate = progUpdate;

			ProgUpdate.CancelProcess += new CancelProcessDelegate(CancelProcess);
			ProgUpdate.ShowProgressDialog();
			// The call returns before any copying is done. The caller learns the work is finished
			// through paDel, invoked in FinishPhotoAdd.
			Thread addThread = new Thread(new ThreadStart(AddPhotosToAlbum));
			addThread.Start();
		}

		/// <summary>
		/// Runs in three phases: copy, then thumbnails, then deleting originals. indToDel holds
		/// positions in Photos, not in Album.Photos, of sources that must not be deleted.
		/// </summary>
		private void AddPhotosToAlbum() {
			try {
			// Get the directory of the album
			string directory = GetDirectoryFromFilePath(Album.AlbumPath);
			string thumbDir = directory + System.IO.Path.DirectorySeparatorChar + "Thumbnails" + System.IO.Path.DirectorySeparatorChar;
			string thumbPath = thumbDir + "th_";
			string filename = string.Empty, thumbName = string.Empty;

			int count = 0;

			// This will be the collection to add photos
			PhotoCollection newPhotos = new PhotoCollection();
			// This will be a list to add al the indices of the photos that we didnt add to the collection, it may
			// be because they dont exist or some another reason
			List<int> indToDel = new List<int>();

			// Check if the Thumbnail directory exists, and if not create it
			if(!Directory.Exists(thumbDir))
				Directory.CreateDirectory(thumbDir);

			// Here we configure this two for not asking many times
			DialogResult action = DialogResult.None;
			// Reset on every run, so a "use this for all" choice from an earlier run is not
			// applied again.
			PermUseThisAction = false;

			ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsCopy);

			foreach(Photo.Photo ph in Photos) {
				FileInfo fi = new FileInfo(ph.Path);

				// Lets first make sure the source exists
				if(!fi.Exists) {
					// A missing source is excluded from deletion. Reading Length on a missing file
					// throws, so the message box shows the system's not-found text.
					indToDel.Add(count);

					try {
						// If fi.Length cause exception, it means that the file doesnt exist
						long tes = fi.Length;
					} catch(Exception exc) {
						// Show de message
						MessageBox.Show(exc.Message);
					}
				} else {
					// Set the Photo Filename and the thumbnail path
					filename = fi.Name;
					// The thumbnail name comes from the source file name. For example,
					// C:\x\IMG_1.jpg gives Thumbnails\th_IMG_1.png.
					thumbName = thumbPath + Path.GetFileNameWithoutExtension(ph.Path) + ".png";

					// Now lets see if its in a different directory from the Album
					// If its in the same we dont do anything but removing the photo from the main list
					if(fi.Directory.FullName != directory) {
						// Check if the file already exists in the album folder
						if(!File.Exists(directory + System.IO.Path.DirectorySeparatorChar + filename)) {
							File.Copy(ph.Path, directory + System.IO.Path.DirectorySeparatorChar + filename, true);
							Album.Photos.Add(new Photo.Photo(directory + System.IO.Path.DirectorySeparatorChar + filename, thumbName, ph.Title, ph.Description, ph.TimeTaken));
							newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
						} else {
							// Ask what to do
							if(!PermUseThisAction) {
								if(this.PExDlg == null)
									PExDlg = new PhotoExistsDialog();

								// The handler is attached only while the dialog is open, so
								// reusing PExDlg does not stack handlers.
								PExDlg.CheckedUseThis += new PhotoExistsDialog.UseThisChecked(PExDlg_CheckedUseThis);
								PExDlg.PhotoPath = directory + System.IO.Path.DirectorySeparatorChar + filename;
								action = PExDlg.ShowDialog();
								PExDlg.CheckedUseThis -= new PhotoExistsDialog.UseThisChecked(PExDlg_CheckedUseThis);
							}

							// When PermUseThisAction is set, the dialog is skipped and action
							// keeps the previous answer for every later conflict.
							switch(action) {
								case DialogResult.Yes:
									// Before deleting it, we need first to delete it from the album photos, thats because the timestamp will
									// be the same (in case of the same name), and if we dont do this it will generate an exception in the next line
									DeletePhotoFromAlbum(Album, directory + System.IO.Path.DirectorySeparatorChar + filename);
									// Lets overwrite
									File.Copy(ph.Path, directory + System.IO.Path.DirectorySeparatorChar + filename, true);
									Album.Photos.Add(new Photo.Photo(directory + System.IO.Path.DirectorySeparatorChar + filename, thumbName, ph.Title, ph.Description, ph.TimeTaken));
									newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
									break;

								case DialogResult.No:
									// Here we just cancel the operation with this photo
									indToDel.Add(count);
									break;

								case DialogResult.Retry:
									// Here we rename it, and then we will add it
									int ex = 0;

									// For example, IMG.jpg is tried as IMG_1.jpg, then IMG_2.jpg,
									// until a free name is found. The title gets the same suffix.
									while(File.Exists(directory + System.IO.Path.DirectorySeparatorChar + filename)) {
										ex++;
										filename = fi.Name.Substring(0, fi.Name.Length-fi.Extension.Length) + '_' + ex.ToString()+fi.Extension;
									}
									// The renamed photo gets its own thumbnail, not the one of the photo already there.
									thumbName = thumbPath + Path.GetFileNameWithoutExtension(filename) + ".png";

									// Add the photo with the new filename
									File.Copy(ph.Path, directory + System.IO.Path.DirectorySeparatorChar + filename, true);
									Album.Photos.Add(new Photo.Photo(directory + System.IO.Path.DirectorySeparatorChar + filename, thumbName, ph.Title + '_' + ex.ToString(), ph.Description, ph.TimeTaken));
									newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
									break;

								default:
									// The dialog was closed without a choice: the photo is skipped and its original kept
									indToDel.Add(count);
									break;
							}
						}
					} else {
						// Some times the newPhotos collection will contain some new photos added
						// So lets check if the photo is already on the album (Only photos thats in the Album folder)
						bool addP = true;

						// Compares paths exactly, so this is case-sensitive.
						foreach(Photo.Photo ap in Album.Photos)
							if(ap.Path == ph.Path)
								addP = false;

						if(addP) {
							Album.Photos.Add(new Photo.Photo(directory + System.IO.Path.DirectorySeparatorChar + filename, thumbName, ph.Title, ph.Description, ph.TimeTaken));
							newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
						}

						// We dont need to copy these photos to the Album folder, so just remove them from the list
						indToDel.Add(count);
					}
				}

				// count is the position in Photos and must advance on every branch, so that
				// indToDel lines up with the delete loop.
				count++;
				ProgUpdate.BeginInvokeProgressUpdate(count);

				// Photos copied before a cancel stay in the album and are saved by FinishPhotoAdd.
				if (this.Cancel.Value == true)
					break;
			}

			// if Cancel is true, we skip the thumbnails and the deleting
			if(!this.Cancel.Value) {
				// Create the thumbnails of the new added photos
				Resizer resizer = new Resizer();
				count = 0;

				ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsThumb);
				foreach(Photo.Photo ap in newPhotos) {
					resizer.CreateThumbnail(ap.Path, ap.Thumbnail);

					count++;
					ProgUpdate.BeginInvokeProgressUpdate(count);

					if(this.Cancel.Value)
						break;
				}

				// Now lets see if we need to remove some Original Photos
				// if Cancel is true, we dont need to delete anything so just skip this part
				if(!this.Cancel.Value) {
					bool del = false;

					if(DelOrigs) {
						// Every source whose position is not in indToDel is deleted.
						ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsDeleting);
						count = 0;
						foreach(Photo.Photo ph in Photos) {
							for(int a = 0; a < indToDel.Count; a++) {
								if(indToDel[a] == count) {
									del=true;
									break;
								} else 
									del = false;
							}

							if(!del) {
								try {
									// A failed delete is reported, and the loop goes on with the
									// next photo.
									File.Delete(ph.Path);
								} catch(Exception exc) {
									MessageBox.Show(exc.Message);
								}
							}
							
							count++;
							ProgUpdate.BeginInvokeProgressUpdate(count);

							if(this.Cancel.Value)
								break;
						}
					}
				}
			}
			} catch(Exception exc) {
				// A failure, such as a locked source, a full disk or a damaged photo, is reported and ends
				// the work as a cancel does.
				MessageBox.Show(exc.Message);
			}

			// Also runs after a cancel or a failure, so partial additions are saved and the caller is notified.
			FinishPhotoAdd(Album);
		}

		private void FinishPhotoAdd(Album album) {
			album.SaveAlbum();
			ProgUpdate.BeginInvokeProcessFinished();
			paDel.Invoke(album);
			// Cleared so the same instance can run again.
			Cancel.Value = false;
		}

		private void LoadStrings() {
      LsCopy = VpoResourceManager.GetString("CopyingPhotos");
      LsThumb = VpoResourceManager.GetString("ProgThumbs");
      LsDeleting = VpoResourceManager.GetString("Deleting");
      LsExists = VpoResourceManager.GetString("HTMLOverwrite");
      LsOverwrite = VpoResourceManager.GetString("OverwriteQ");
		}

		/// <summary>
		/// Returns the text before the last separator. For example, C:\a\b.vpo gives C:\a. With no
		/// separator after index 0, it returns the current working directory.
		/// </summary>
		public static string GetDirectoryFromFilePath(string path) {
			int i = 0;

			for(i = path.Length-1; i > 0; i--) {
				if(path[i] == Path.DirectorySeparatorChar)
					break;
			}

			if(i != 0)
				return path.Substring(0, i);
			else
				return Directory.GetCurrentDirectory();
		}

		/// <summary>
		/// Removes only the first entry whose path matches exactly.
		/// </summary>
		private void DeletePhotoFromAlbum(Album a, string photoPath) {
			int i = 0;

			foreach(Photo.Photo ph in a.Photos) {
				if(ph.Path == photoPath) {
					a.Photos.RemoveAt(i);
					break;
				}

				i++;
			}
		}
		#endregion

		#region Events
		private void CancelProcess() {
			Cancel.Value = true;
		}

		private void PExDlg_CheckedUseThis(bool isChecked) {
			PermUseThisAction = isChecked;
		}
		#endregion
	}
}
