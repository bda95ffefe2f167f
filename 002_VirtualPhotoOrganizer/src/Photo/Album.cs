using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// This class is the important class in VirtualPhotoOrganizer. It can
	/// open a xml file into a PhotoCollection and SubAlbums and extract the
	/// information needed for a album.
	/// </summary>
	internal class Album
	{
		protected const float CURR_ALBUM_VERSION = 1.3f;

		protected const string ALBUM_NAME = "AlbumName";
		protected const string ALBUM_VERSION = "AlbumVersion";
		protected const string PHOTOS_COUNT = "PhotosCount";
		protected const string PHOTO = "Photo";
		protected const string SUBALBUM = "SubAlbum";
		protected const string PATH = "Path";
		protected const string THUMB = "Thumbnail";
		protected const string TITLE = "Title";
		protected const string DESCRIP = "Description";
		protected const string TIMETAKEN = "TimeTaken";
		
		protected AlbumCollection _Albums;
		protected PhotoCollection _Photos;
		protected int _PhotosCount;
		protected float AlbumVersion;
		
		protected string _AlbumName;
		protected string _AlbumPath;

		private string AlbumDir;

		/// <summary>
		/// This constructor can make a new album, and save to to target AlbuPath
		/// </summary>
		/// <param name="albumName">Name of the album.</param>
		/// <param name="albumPath">Where to save the album</param>
		public Album (string albumName, string albumPath)
		{
			AlbumVersion = CURR_ALBUM_VERSION;
			_Photos = new PhotoCollection ();
			_Albums = new AlbumCollection ();
			_AlbumName = albumName;
			_AlbumPath = albumPath;
			AlbumDir = GetAlbumDir (_AlbumPath);
		}

		/// <summary>
		/// This constructor create sa album fromm an xml file, albumPath is the path to it.
		/// </summary>
		/// <param name="albumPath">Album one wants to open</param>
		public Album (string albumPath)
		{
			// Files without an AlbumVersion element are treated as version 1.0, which makes them
			// migrate on load.
			AlbumVersion = 1.0f;

			// A count of -1 means unknown; the photo list is then read during the header pass or
			// later on demand.
			_PhotosCount = -1;
			_Albums = new AlbumCollection ();
			_AlbumPath = albumPath;
			AlbumDir = GetAlbumDir (_AlbumPath);

			if (!File.Exists (_AlbumPath))
				throw new FileNotFoundException (VpoResourceManager.GetString ("AlbumNotExist"), _AlbumPath);

			XmlReader reader = null;
			try
			{
				// Setting XmlResolver to null stops the reader from fetching external entities or
				// DTDs named in the file.
				reader = new XmlTextReader (_AlbumPath) { XmlResolver = null };
				ReadAlbumHeader (reader);
			}
			catch
			{
				// Any XML failure is taken as the older tag format, and the file is reloaded and
				// rewritten by the tag reader.
				if (reader != null && reader.ReadState != ReadState.Closed)
					reader.Close ();

				//Use TXmlReader to load the list
				LoadAlbumWithTXML ();
			}
		}

		/// <summary>
		/// Used internally
		/// </summary>
		protected Album () {}

		/// <summary>
		/// Reading headers of an album comes before photos, so this function can
		/// be called from here instead of constantly open the file
		/// </summary>
		/// <param name="reader">xml reader</param>
		protected virtual void ReadAlbumHeader (XmlReader reader)
		{
			bool photosReached = false;

			while (!photosReached && reader.Read ())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case SUBALBUM:
							AddSubAlbum (reader.ReadString ());
							break;
						case ALBUM_NAME:
							_AlbumName = reader.ReadString ();
							break;
						case ALBUM_VERSION:
							try
							{
								AlbumVersion = float.Parse (reader.ReadString (), NUMFINFO);
							}
							catch
							{
								AlbumVersion = 1f;
							}
							break;

						case PHOTOS_COUNT:
							try
							{//version 1.3 above
								_PhotosCount = XmlConvert.ToInt32 (reader.ReadString ());
							}
							catch
							{//version 1.2 and below
								_PhotosCount = -1;
							}

							if (_PhotosCount == 0)
								_Photos = new PhotoCollection ();
							break;
						case PHOTO:
							photosReached = true;

							// When the file stores a count, photo reading stops here and is
							// deferred until Photos is first used.
							if (_PhotosCount != -1)
								break;

							ReadPhotosData (reader);
							break;

						default:
							break;
					}
				}
			}

			reader.Close ();

			// Only the lazy case keeps _Photos null; older files without a count are given an
			// empty list here.
			if (_PhotosCount == -1 && _Photos == null)
				_Photos = new PhotoCollection ();

			// Saving rewrites an older file in the current format; a failed save, for example on a
			// read-only medium, is ignored.
			if(AlbumVersion < CURR_ALBUM_VERSION)
			{	
				// Migrate this to newer fileformat
				if(_Photos == null)
					LoadPhotos();
				try
				{
					SaveAlbum();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Manually reload the photo collection. Warning: This is slow. 
		/// </summary>
		public void ReloadPhotos()
		{
			LoadPhotos();
		}

		/// <summary>
		/// Load only the photos lists.
		/// </summary>
		private void LoadPhotos ()
		{
			if (!File.Exists (AlbumPath))
			{
				_Photos = new PhotoCollection ();
				MessageBox.Show (VpoResourceManager.GetString ("AlbumNotExist"));
				return;
			}
			
			XmlReader reader = null;
			try
			{
				// ReadPhotosData scans forward to the first Photo element because a fresh reader
				// is not yet interactive.
				this.ReadPhotosData (reader = new XmlTextReader (AlbumPath) { XmlResolver = null });
			}
			catch
			{
				try
				{
					//Use TXmlReader to load the list
					LoadAlbumWithTXML ();
				}
				catch
				{
					_Photos = new PhotoCollection ();
					MessageBox.Show (VpoResourceManager.GetString ("InvalidAlbum"));
					return;
				}
			}
			finally
			{
				// If the file fails to open the reader is still null here, so Close throws from
				// the finally block.
				reader.Close ();
			}
		}

		/// <summary>
		/// Adds another subalbum
		/// </summary>
		/// <param name="path">album path</param>
		protected void AddSubAlbum (string path)
		{
			try
			{
				//Check if it's relative
				if (path[0] == '.')
				{
					path = new FileInfo (Path.Combine (AlbumDir, path)).FullName;
				}
				// Opening a sub-album loads its own sub-albums recursively, and a broken sub-album
				// is skipped without notice.
				_Albums.Add (new Album (path));
			}
			catch {}
		}

		/// <summary>
		/// Reads the photos of the album.
		/// </summary>
		/// <param name="reader">XmlReader to read album.</param>
		protected virtual void ReadPhotosData (XmlReader reader)
		{
			_Photos = new PhotoCollection ();

			if (reader.ReadState != ReadState.Interactive)
			{
				// Get to the first PHOTO node
				while (reader.Read ())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == PHOTO)
					{
						break;
					}
				}
			}

			// ReadPhoto returns true while another Photo element follows, so the loop adds one
			// photo for each element.
			while (!reader.EOF && ReadPhoto (reader))
				;
		}

		/// <summary>
		/// Reads a photo from a xml stream
		/// </summary>
		/// <param name="reader">xml reader</param>
		protected bool ReadPhoto (XmlReader reader)
		{
			bool morePhots = false;

			string path = string.Empty;
			string thumb = string.Empty;
			string title = string.Empty;
			string descrip = string.Empty;
			DateTime timeTaken = DateTime.Today;

			// Fields of one photo are gathered until the next Photo element or the end of the file
			// marks where the record ends.
			while (!morePhots && reader.Read ())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
							//get out of this loop
						case PHOTO:
							morePhots = true;
							break;

						case PATH:
							path = reader.ReadString ();
							break;

						case THUMB:
							thumb = reader.ReadString ();
							break;

						case TITLE:
							title = reader.ReadString ();
							break;

						case DESCRIP:
							descrip = reader.ReadString();
							break;

						case TIMETAKEN:
							string sTime = reader.ReadString ();

							try
							{
								// Times are parsed first with invariant settings, then with the
								// current culture, then from the file creation time, then as now.
								timeTaken = DateTime.Parse (sTime, DateTimeFormatInfo.InvariantInfo);
							}
							catch
							{
								try
								{
									timeTaken = DateTime.Parse (sTime);
								}
								catch
								{
									try
									{
										timeTaken = File.GetCreationTime (AlbumDir + path);
									}
									catch
									{
										timeTaken = DateTime.Now;
									}
								}
							}
							break;
					}
				}
			}

			// Stored paths are file names only, so the album folder is put in front of them.
			_Photos.Add (new Photo (AlbumDir + path, AlbumDir + thumb, title, descrip, timeTaken));

			return morePhots;
		}

		/// <summary>
		/// Loads the album with Tag based XML, from the previous versions
		/// </summary>
		private void LoadAlbumWithTXML ()
		{
			TXmlReader tXmlReader = new TXmlReader (_AlbumPath);

			_Albums		= new AlbumCollection ();
			_Photos		= new PhotoCollection ();
			_AlbumName	= tXmlReader.GetString ("", 1, ALBUM_NAME, 1, _AlbumName);

			string[] notesList = tXmlReader.GetNodes ();
			string photoPath, thumbPath, Title, Descrip, sTime;
			DateTime timTaken;
			int photos = 0, subAlbums = 0;

			foreach (string note in notesList)
			{
				switch (note)
				{
					case PHOTO:
						photos++;

						try
						{
							photoPath = AlbumDir + tXmlReader.GetString (PHOTO, photos, PATH, 1, "");
							thumbPath = AlbumDir + tXmlReader.GetString (PHOTO, photos, THUMB, 1, "");
							Title = tXmlReader.GetString (PHOTO, photos, TITLE, 1, "");
							Descrip = tXmlReader.GetString (PHOTO, photos, DESCRIP, 1, "");
							sTime = tXmlReader.GetString (PHOTO, photos, TIMETAKEN, 1, "");

							try
							{
								timTaken = DateTime.Parse (sTime, DateTimeFormatInfo.InvariantInfo);
							}
							catch
							{
								try
								{
									timTaken = DateTime.Parse (sTime);
								}
								catch
								{
									try
									{
										timTaken = File.GetCreationTime (photoPath);
									}
									catch
									{
										timTaken = DateTime.Now;
									}
								}
							}

							_Photos.Add (new Photo (photoPath, thumbPath, Title, Descrip, timTaken));
						}
						catch {}
						break;

					case SUBALBUM:
						subAlbums++;
						photoPath = tXmlReader.GetString ("", 1, SUBALBUM, subAlbums, "");
						AddSubAlbum (photoPath);
						break;
				}
			}

			//Save this album in the currnet format
			try
			{
				SaveAlbum ();
			}
			catch { }
		}

		/// <summary>
		/// Save this album to its file.
		/// </summary>
		public virtual void SaveAlbum ()
		{
			// Forces lazily deferred photos to load so that a save never writes an empty list over
			// them.
			if (_Photos == null)
				LoadPhotos ();

			// If file exist, is read only, remove read only property before saving
			bool wasReadOnly = false;
			if (File.Exists (_AlbumPath))
			{
				FileAttributes atts = File.GetAttributes (_AlbumPath);
				if ((atts & FileAttributes.ReadOnly) != 0)
				{
					File.SetAttributes (_AlbumPath, atts & ~FileAttributes.ReadOnly);
					wasReadOnly = true;
				}

				// Delete the file
				File.Delete (_AlbumPath);
			}

			// Create new album
			XmlTextWriter writer = new XmlTextWriter (_AlbumPath, Encoding.UTF8);
			writer.Formatting = Formatting.Indented;

			//Write album to file
			writer.WriteStartDocument ();
				writer.WriteStartElement("VPO_Album");
					//Write album configuration
					writer.WriteStartElement (ALBUM_VERSION);
						writer.WriteString (CURR_ALBUM_VERSION.ToString (NUMFINFO));
					writer.WriteEndElement ();

					writer.WriteStartElement (ALBUM_NAME);
						writer.WriteString (_AlbumName);
					writer.WriteEndElement ();

					writer.WriteStartElement (PHOTOS_COUNT);
						// The count is written ahead of the photos so that later loads can skip
						// reading them until needed.
						writer.WriteString(XmlConvert.ToString (_Photos.Count));
					writer.WriteEndElement ();

					//Save album's sub album info
					SaveAlbumsToStream (writer);

					//Save album's photo data
					SavePhotosToStream (writer);
				writer.WriteEndElement ();

			writer.Close ();

			// If file was read only, add back read only property
			if (wasReadOnly)
				File.SetAttributes (_AlbumPath, File.GetAttributes (_AlbumPath) | FileAttributes.ReadOnly);
		}

		/// <summary>
		/// Save album's sub albums to a stream
		/// </summary>
		/// <param name="writer">An XmlTextWriter</param>
		protected void SaveAlbumsToStream (XmlWriter writer)
		{
			for (int i = 0; i < _Albums.Count; i++)
			{
				//Save it this way for reading purposes
				writer.WriteStartElement (SUBALBUM);
					//Save the path relative for register reasons
					writer.WriteString (GetRelativePath (AlbumDir, _Albums[i].AlbumPath));
				writer.WriteEndElement ();
			}
		}

		/// <summary>
		/// Save an album's photo to a stream
		/// </summary>
		/// <param name="writer">A stream write. Recommended: Use an XmlTextWriter</param>
		protected void SavePhotosToStream (XmlWriter writer)
		{
			for (int i = 0; i < _Photos.Count; i++)
			{
				Photo photo = _Photos[i];

				writer.WriteStartElement (PHOTO);
					writer.WriteStartElement (PATH);
						//Save only the filename. Path will be? as the beginning of the code
						writer.WriteString (Path.GetFileName(photo.Path));
					writer.WriteEndElement ();

					writer.WriteStartElement (THUMB);
						//Save only the filename. Path will be? as the beginning of the code
						writer.WriteString ("Thumbnails" + Path.DirectorySeparatorChar + Path.GetFileName (photo.Thumbnail));
					writer.WriteEndElement ();
					
					writer.WriteStartElement (TITLE);
						writer.WriteString (photo.Title);
					writer.WriteEndElement ();

					writer.WriteStartElement (DESCRIP);
						writer.WriteString (photo.Description);
					writer.WriteEndElement ();

					writer.WriteStartElement (TIMETAKEN);
						writer.WriteString (photo.TimeTaken.ToString (DateTimeFormatInfo.InvariantInfo));
					writer.WriteEndElement ();

				writer.WriteEndElement ();
			}
		}
		
		/// <summary>
		/// Gets where the album file is ie What folder is the album file in?
		/// </summary>
		/// <param name="albumPath">albumpath</param>
		/// <returns>Where the album file is</returns>
		protected string GetAlbumDir (string albumPath)
		{
			FileInfo fInfo = new FileInfo (albumPath);
			// The trailing separator lets callers append file names directly to the result.
			return fInfo.Directory.FullName + Path.DirectorySeparatorChar;
		}

		protected virtual string GetRelativePath (string baseDir, string absPath)
		{
			// Paths on different roots cannot be made relative, so the absolute path is kept.
			if (Directory.GetDirectoryRoot (baseDir) != Directory.GetDirectoryRoot (absPath))
				return absPath;

			int i = 0;

			// Compares without regard to case, as Windows paths do, to find the common prefix.
			while (Char.ToLower (baseDir[i]) == Char.ToLower (absPath[i]))
			{
				i++;

				// We reached the end?
				if (i == baseDir.Length)
				{
					// Then we know the exact path
					absPath = absPath.Substring (i);
					// For example, base C:\A\ and path C:\A\B\x.vpo give .\B\x.vpo.
					if(!absPath.StartsWith("." + Path.DirectorySeparatorChar))
					{
						if(absPath[0] != Path.DirectorySeparatorChar)
							absPath = Path.DirectorySeparatorChar + absPath;
						absPath = "." + absPath;
					}
					return absPath;
				}
			}

			// Got here? Then we want to do evil things to the path. Evil muahaha
			// Starts before the mismatch, which may be the separator after a shorter folder name (C:\A\ against C:\AB\).
			i--;
			while (baseDir[i] != Path.DirectorySeparatorChar)
				i--;

			string evilPath = absPath.Substring (i);
			baseDir = baseDir[baseDir.Length - 1] == Path.DirectorySeparatorChar ? baseDir.Substring (i, baseDir.Length - i - 1) : baseDir.Substring (i);
			int dirCount = 0;
			
			for (i = 0; i < baseDir.Length; i++)
				if (baseDir[i] == Path.DirectorySeparatorChar) dirCount++;

			StringBuilder newPath = new StringBuilder ();
			string dirUp = Path.DirectorySeparatorChar + "..";

			for (i = dirCount; i > 0; i--)
				newPath.Append (dirUp);
			
			return "." + newPath.ToString () + evilPath;
		}

		public void UpdatePhotoPaths ()
		{
			if (_Photos != null)
				foreach (Photo p in Photos)
				{
					p.Path = AlbumDir + Path.GetFileName (p.Path);
					p.Thumbnail = AlbumDir + "Thumbnails" + Path.DirectorySeparatorChar + Path.GetFileName (p.Thumbnail);
				}
		}

		#region Getters and Setters

		/// <summary>
		/// The path to the album file
		/// </summary>
		public string AlbumPath
		{
			set
			{
				_AlbumPath = value;
				// AlbumDir has to follow the path, because photo paths and relative sub-album
				// paths depend on it.
				AlbumDir = GetAlbumDir (_AlbumPath);
			}
			get
			{
				return _AlbumPath;
			}
		}

		/// <summary>
		/// Sub Albums. Note that you can calculate the path of the subAlbums with the album
		/// path, however you cannot calculate name.
		/// </summary>
		public AlbumCollection Albums
		{
			get
			{
				return _Albums;
			}
		}

		/// <summary>
		/// Name of the Album
		/// </summary>
		public string AlbumName
		{
			set
			{
				_AlbumName = value;
			}
			get
			{
				return _AlbumName;
			}
		}

		/// <summary>
		/// Photos in this album
		/// </summary>
		public PhotoCollection Photos
		{
			get
			{
				if (_Photos == null)
					LoadPhotos ();

				return _Photos;
			}
		}

		/// <summary>
		/// Returns the number of photos in the album, this is much faster than asking for the
		/// PhotoCollection and then getting the count.
		/// </summary>
		public int PhotosCount
		{
			get
			{
				// Returns the stored count without loading photos; it is -1 when the file had no
				// count.
				if (_Photos == null)
					return _PhotosCount;
				else
					return _Photos.Count;
			}
		}

		#endregion

		/// <summary>
		/// Makes a copy of the album with its name, path and photos but without its sub albums.
		/// </summary>
		public virtual Album BurnClone ()
		{
			Album a = new Album ();
			a._AlbumName = _AlbumName;
			a._AlbumPath = _AlbumPath;
			// Reading Photos loads them lazily, and the clone shares the same collection instance
			// with the original.
			a._Photos	  = Photos;
			a._Albums = new AlbumCollection ();
			return a;
		}

		static protected NumberFormatInfo NUMFINFO = NumberFormatInfo.InvariantInfo;
	}
}
