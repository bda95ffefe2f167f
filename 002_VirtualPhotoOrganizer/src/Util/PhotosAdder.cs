/*
 * Collects image files chosen through a file dialog, a folder dialog or a given array of paths,
 * and hands them to AlbumCreator to be added to an album. Each entry point builds a
 * PhotoCollection of Photo objects that carry the full path, the file name and the file's last
 * write time. It then asks whether to delete the originals, with No as the default button, and
 * calls AddPhotosToAlbum with a new ProgressDialog and the caller's PhotosAddedDelegate. The
 * prompt texts are loaded once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Dialogs;

namespace VirtualPhotoOrganizer.Util
{
    class PhotosAdder
    {
        /// <summary>
        /// Localized texts filled by LoadLanguageStrings and used as dialog labels and prompt
        /// texts.
        /// </summary>
        private string LsAllFormats;
        private string LsFiles;
        private string LsFolder;
        private string LsDelete;
        private string LsDeleteQ;

        /// <summary>
        /// Recieves a delegate that is executed once the photos have been added
        /// to the Album.
        /// </summary>
        public delegate void PhotosAddedDelegate(Album a);

        /// <summary>
        /// Initializes a new PhotosAdder object.
        /// </summary>
        public PhotosAdder()
        {
            LoadLanguageStrings();
        }

        /// <summary>
        /// Lets the user pick several files through the dialog, then adds the chosen names.
        /// </summary>
        public void AddPhotosFromFiles(Album a,
            PhotosAdder.PhotosAddedDelegate pad)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            // Each filter pairs a description with a semicolon list of patterns; the first entry
            // carries the localized all-formats label and covers every extension offered after it.
            ofd.Filter = LsAllFormats + @"|*.jpg;*.jpeg;*.tif;*.tiff;*.png;*.bmp;*.gif|" +
                @"JPEGs (*.jpg, *.jpeg)|*.jpg;*.jpeg|" +
                @"Tagged Image File Format (*.tif, *.tiff)|*.tif;*.tiff|" +
                @"Portable Network Graphics (*.png)|*.png|" +
                @"Windows Bitmaps (*.bmp)|*.bmp|" +
                @"CompuServe Graphics Interchange (*.gif)|*.gif";
            ofd.FilterIndex = 0;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                bool deleteOriginals = false;
                // Button2 is the default, so pressing Enter keeps the originals.
                if (MessageBox.Show(LsDeleteQ, LsDelete,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    deleteOriginals = true;
                }
                AlbumCreator ac = new AlbumCreator();
                // The dialog's file names are passed as they are, without the extension check that
                // the folder scans apply.
                ac.AddPhotosToAlbum(a, GetPhotos(ofd.FileNames), deleteOriginals,
                    new ProgressDialog(), pad);
            }
        }

        /// <summary>
        /// Adds only the photos directly inside the chosen folder, because recursion is switched
        /// off.
        /// </summary>
        public void AddPhotosFromDirectory(Album a,
            PhotosAdder.PhotosAddedDelegate pad)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // An empty folder still leads to the prompt and to an empty collection being passed
            // on.
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                bool deleteOriginals = false;
                if (MessageBox.Show(LsDeleteQ, LsDelete,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    deleteOriginals = true;
                }
                AlbumCreator ac = new AlbumCreator();
                ac.AddPhotosToAlbum(a, GetPhotos(
                    new DirectoryInfo(fbd.SelectedPath), false), deleteOriginals,
                    new ProgressDialog(), pad);
            }
        }

        /// <summary>
        /// Adds photos from the given paths: folders are searched recursively, and files count only
        /// with one of the seven image extensions.
        /// </summary>
        public void AddPhotosFromFiles(Album a,
            PhotosAdder.PhotosAddedDelegate pad, string[] files)
        {
            // verify that we have the specified photos
            PhotoCollection p = GetPhotosVerified(files);
            
            // Nothing matched, so return before asking about deletion or calling AlbumCreator.
            if (p.Count == 0) return;

            bool deleteOriginals = false;
            if (MessageBox.Show(LsDeleteQ, LsDelete,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                deleteOriginals = true;
            }
            AlbumCreator ac = new AlbumCreator();
            ac.AddPhotosToAlbum(a, p, deleteOriginals,
                new ProgressDialog(), pad);
        }

        #region Language Support

        /// <summary>
        /// Looks up each prompt text by its resource key through VpoResourceManager.
        /// </summary>
        private void LoadLanguageStrings()
        {
            LsAllFormats = VpoResourceManager.GetString("AllFormats");
            LsFiles = VpoResourceManager.GetString("Files");
            LsFolder = VpoResourceManager.GetString("PFromFol");
            LsDeleteQ = VpoResourceManager.GetString("PAdderDeleteQ");
            LsDelete = VpoResourceManager.GetString("DelOrigs");
        }

        #endregion

        /// <summary>
        /// Wraps each path as a Photo with empty strings as the second and fourth arguments, the
        /// file name as the third, and the last write time as the fifth.
        /// </summary>
        private PhotoCollection GetPhotos(string[] fileNames)
        {
            PhotoCollection result = new PhotoCollection();
            foreach (string s in fileNames)
            {
                // The last write time is read separately for each file.
                result.Add(new Photo.Photo(s, "", GetFileNameFromPath(s), "", File.GetLastWriteTime(s)));
            }
            return result;
        }

        /// <summary>
        /// With recursion on, subfolders are scanned first, so their photos come before the
        /// folder's own files in the result.
        /// </summary>
        private PhotoCollection GetPhotos(DirectoryInfo dir, bool recurseSubDirs)
        {
            PhotoCollection result = new PhotoCollection();
            if (recurseSubDirs)
            {
                DirectoryInfo[] subdirs = dir.GetDirectories();
                foreach (DirectoryInfo d in subdirs)
                {
                    result.AddRange(GetPhotos(d, true));
                }
            }

            FileInfo[] fiList = dir.GetFiles();
            string p;
            foreach (FileInfo fi in fiList)
            {
                p = fi.FullName;
                // The extension comparison ignores case through ToLower, so IMG.JPG counts, and
                // files with any other extension are skipped; all seven cases build the same kind
                // of Photo.
                switch (fi.Extension.ToLower())
                {
                    case ".jpg":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                    case ".tif":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                    case ".png":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                    case ".bmp":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                    case ".gif":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                    case ".jpeg":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                    case ".tiff":
                        result.Add(new Photo.Photo(p, String.Empty,
                            GetFileNameFromPath(p), String.Empty, File.GetLastWriteTime(p)));
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Collects photos from a mix of folder and file paths, expanding each folder with a
        /// recursive scan.
        /// </summary>
        private PhotoCollection GetPhotosVerified(string[] files)
        {
            // file might be a directory, check for this first
            // and add all photos in there

            PhotoCollection result = new PhotoCollection();
            FileInfo fi;
            foreach (string file in files)
            {
                // A folder path adds every matching photo below it, in all subfolders.
                if (Directory.Exists(file))
                {
                    result.AddRange(GetPhotos(new
                        DirectoryInfo(file), true));
                }
            
                fi = new FileInfo(file);
                // The extension is compared in lower case, so the match does not depend on how the
                // file name is capitalised.
                switch (fi.Extension.ToLower())
                {
                    case ".jpg":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                    case ".tif":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                    case ".png":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                    case ".bmp":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                    case ".gif":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                    case ".jpeg":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                    case ".tiff":
                        result.Add(new Photo.Photo(file, String.Empty,
                            GetFileNameFromPath(file), String.Empty, File.GetLastWriteTime(file)));
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the last path component; for example, Photos\a.jpg gives a.jpg.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            FileInfo fi = new FileInfo(path);
            return fi.Name;
        }
    }
}
