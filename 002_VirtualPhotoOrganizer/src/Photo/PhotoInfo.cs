/*
 * Collects what the program shows about one photo of an album. The album entry supplies the path,
 * thumbnail, title, description and time taken. A FileInfo on the path supplies the file name, a
 * type label chosen by extension, and the byte size with a readable size string. The constructor
 * only calls LoadPhoto, which can be called again to point the same instance at another photo.
 * Pixel width, height and resolutions are read later: the first getter that finds its field at
 * zero calls SetBitmapData, which opens the image and fills all four fields at once.
 */
using System;

namespace VirtualPhotoOrganizer.Photo {

	#region Photo Info Class
	/// <summary>
	/// This class is used to gain information of a photo
	/// </summary>
	internal class PhotoInfo {

		#region Fields
		private string _PhotoPath;
		private string _PhotoName;
		private string _Thumbnail;
		private string _PhotoTitle;
		private string _Description;
		private string _TimeTaken;
		private string _ImageType;
		private float _FileSize;
		private string _FileSizeStr;
		private int _ImageWidth;
		private int _ImageHeight;
		private float _HorizontalResolution;
		private float _VerticalResolution;
		#endregion [Fields]

		#region Constructor
		public PhotoInfo(Album album, int photoIndex) {
			LoadPhoto(album, photoIndex);
		}
		#endregion [Constructor]

		/// <summary>
		/// Load a photo to this instance
		/// </summary>
		/// <param name="album">The album</param>
		/// <param name="photoIndex">The index of the photo</param>
		public void LoadPhoto(Album album, int photoIndex) {
			// Initialize some fields
			_ImageWidth = 0;
			// Zero marks these four as not yet read, so the lazy getters load the bitmap of the
			// new photo instead of keeping values from a previous one.
			_ImageHeight = 0;
			_HorizontalResolution = 0.0f;
			_VerticalResolution = 0.0f;

			// Name, Extension and Length below come from this FileInfo, and Length throws if the
			// file is missing.
			System.IO.FileInfo Photo = new System.IO.FileInfo(album.Photos[photoIndex].Path);
			
			// Path
			_PhotoPath = album.Photos[photoIndex].Path;
			// Name
			_PhotoName = Photo.Name;
			// ThumbPat
			_Thumbnail = album.Photos[photoIndex].Thumbnail;
			// Title
			_PhotoTitle = album.Photos[photoIndex].Title;
			// Description
			_Description = album.Photos[photoIndex].Description;
			// TimeTaken
			_TimeTaken = album.Photos[photoIndex].TimeTaken.ToString();
			// Type
			_ImageType = GetImageType(Photo);
			// Size
			_FileSize = Photo.Length;
			// String of the size
			_FileSizeStr = GetFileSizeString(_FileSize);
		}

		#region Properties
		public string PhotoPath {
			get {
				return _PhotoPath;
			}
		}

		public string PhotoName {
			get {
				return _PhotoName;
			}
		}

		public string Thumbnail {
			get {
				return _Thumbnail;
			}
		}

		public string PhotoTitle {
			get {
				return _PhotoTitle;
			}
		}

		public string Description {
			get {
				return _Description;
			}
		}

		public string TimeTaken {
			get {
				return _TimeTaken;
			}
		}

		public string ImageType {
			get {
				return _ImageType;
			}
		}

		public float FileSize {
			get {
				return _FileSize;
			}
		}

		public string FileSizeStr {
			get {
				return _FileSizeStr;
			}
		}

		public int ImageWidth {
			get {
				if(_ImageWidth == 0)
					SetBitmapData();

				return _ImageWidth;
			}
		}

		public int ImageHeight {
			get {
				if(_ImageHeight == 0)
					SetBitmapData();

				return _ImageHeight;
			}
		}

		public float HorizontalResolution {
			get {
				if(_HorizontalResolution == 0.0f)
					SetBitmapData();

				return _HorizontalResolution;
			}
		}

		public float VerticalResolution {
			get {
				if(_VerticalResolution == 0.0f)
					SetBitmapData();

				return _VerticalResolution;
			}
		}
		#endregion [Properties]

		#region Private Methods
		/// <summary>
		/// Lower-casing makes the match case-blind, so "IMG.JPG" gives "JPEG-Compliant (JPG)"; a
		/// file with no extension or any other one gets "Unknown".
		/// </summary>
		private string GetImageType(System.IO.FileInfo fi) {
			// We gonna compare the extension of the filename to know what type
			// of image it is
			switch(fi.Extension.ToLower()) {
				case ".jpg":
					return "JPEG-Compliant (JPG)";
				case ".tif":
					return "Tagged Image File Format (TIF)";
				case ".png":
					return "Portable Network Graphics (PNG)";
				case ".bmp":
					return "Windows Bitmap (BMP)";
				case ".gif":
					return "CompuServe Graphics Interchange (GIF)";
				case ".jpeg":
					return "JPEG-Compliant (JPEG)";
				case ".tiff":
					return "Tagged Image File Format (TIFF)";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Sizes from 2^20 bytes up are shown in MB and from 2^10 in KB, rounded to two decimals:
		/// 1,572,864 gives "1.5 MB", 1,536 gives "1.5 KB" and 500 gives "500 B".
		/// </summary>
		private string GetFileSizeString(float size) {
			float size2 = 0.0f;
			string s = "";

			if(size >= Math.Pow(2, 20)) {
				size2 = (float)Math.Round((size / Math.Pow(2, 20)), 2);
				s = size2.ToString()+" MB";
			} else if(size >= Math.Pow(2, 10)) {
				size2 = (float)Math.Round((size / Math.Pow(2, 10)), 2);
				s = size2.ToString()+" KB";
			} else
				s = size.ToString()+" B";

			return s;
		}

		private void SetBitmapData() {
			// The using block disposes the image, releasing the lock Image.FromFile holds on the
			// file.
			using(System.Drawing.Image img = System.Drawing.Image.FromFile(_PhotoPath)) {
				System.Drawing.Bitmap b = new System.Drawing.Bitmap(img);

				_ImageWidth = b.Width;
				_ImageHeight = b.Height;
				_HorizontalResolution = img.HorizontalResolution;
				_VerticalResolution = img.VerticalResolution;

				b.Dispose();
			}
		}

		/// <summary>
		/// Scans backward to the last separator and returns the text before it, so with '\' as
		/// separator "C:\Pics\a.jpg" gives "C:\Pics". A path with no separator after its first
		/// character gives an empty string.
		/// </summary>
		private string GetDirectoryFromFilePath(string path) {
			int i = 0;

			for(i = path.Length-1; i > 0; i--) {
				if(path[i] == System.IO.Path.DirectorySeparatorChar)
					break;
			}

			if(i != 0)
				return path.Substring(0, i);
			else
				return "";
		}
		#endregion [Private Methods]
	}
	#endregion [Photo Info Class]
}
