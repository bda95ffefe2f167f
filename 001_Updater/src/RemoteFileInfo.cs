/*
 * Decides whether one local file has a newer remote version by finding the File element with the
 * same name in the update document and comparing its Version attributes with the local file's
 * version. When the remote version is newer, it reads the file's pre and post messages and code
 * and its Download attributes, and it can run the pre-steps at once. Pre-code results can replace
 * the URL, path, hash, archive type and extraction folder. ExtractFile needs Downloaded set to
 * true and the file present at DownloadPath; VerifyHash, ExtractFile and CleanUp all work on that
 * same temp path.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.BZip2;

namespace Updater
{
	/// <summary>
	/// Describes the node in the xml file corresponding to a local file.
	/// </summary>
	internal class RemoteFileInfo
	{
		public string Name {get {return _Name;}}
		internal UpdateItem LocalInfo {get {return _LocalInfo;}}
		public bool Downloaded  { get { return _Downloaded; } set { _Downloaded = value; }}
		public bool NewVersion {get {return _NewVersion;}}
		public string Size {get {return _Size;}}
		public string Version {get {return _Version;}}
		public string DownloadURL {get {return _DownloadURL;}}
		public string DownloadPath {get { return _DownloadPath;}}
		public string Hash {	get {	return _Hash;	}	}
		public string ArchiveType { get {	return _ArchiveType;}}

		UpdateItem _LocalInfo;

		XmlNode FileNode;

		string _Name;

		int Major;
		int Minor;
		int Build;
		int Revision;
		bool CompareBuild;
		bool CompareRevision;

		string PreMessage;
		string PreCode;
		string[] PreCodeRefs;

		string _DownloadURL;
		string _Size;
		string _Hash;

		string PostMessage;
		string PostCode;
		string[] PostCodeRefs;
		bool _Downloaded;

		bool _NewVersion;

		string _DownloadPath;

		string _Version;
		string _ArchiveType;


		/// <summary>
		/// NewVersion ends up false if there is no document root, no matching File element, no
		/// newer version, or a null or empty download URL.
		/// </summary>
		public RemoteFileInfo(UpdateItem localInfo, bool executePreSteps)
		{
			_LocalInfo = localInfo;
			_Name = localInfo.Name;
			CompareBuild = false;
			CompareRevision = false;
			_Downloaded = false;
			
			if(_LocalInfo.UpdateInfo.RootNode == null)
			{
				_NewVersion = false;
				return;
			}
			
			// The name is placed inside the XPath predicate as it is, and only the first matching
			// File element is used.
			FileNode = _LocalInfo.UpdateInfo.RootNode.SelectSingleNode("File[@name='" + _Name + "']");
			
			if(FileNode == null)
			{
				_NewVersion = false;
				return;
			}
			
			GetVersionInformation();
			
			_NewVersion = CompareVersions();
			
			if(_NewVersion)
			{
				_Version = GetVersionString();
				GetPrePostSteps();
				GetDownloadInfo();
				
				// Pre-steps run before the URL check so that pre-code can supply, replace or clear
				// the URL that decides NewVersion.
				if(executePreSteps)
					DoPreSteps();
				
				if(_DownloadURL != null)
				{
					if(_DownloadURL.Length == 0)
						_NewVersion = false;
				}
				else
					_NewVersion = false;
			}
		}


		/// <summary>
		/// Major decides first, then Minor; Build counts only if the remote gave a non-empty build,
		/// and Revision only if Build is also present and equal. For example, remote 1.2 against
		/// local 1.2.5 is not newer, and remote 1.2.5 against local 1.2.4 is newer. A newer result
		/// also reserves a temp file for the download.
		/// </summary>
		bool CompareVersions()
		{
			bool isNewer = false;

			if(Major != _LocalInfo.Major)
				isNewer = Major > _LocalInfo.Major;
			else if(Minor != _LocalInfo.Minor)
				isNewer = Minor > _LocalInfo.Minor;
			else if(CompareBuild)
			{
				if(Build != _LocalInfo.Build)
					isNewer = Build > _LocalInfo.Build;
				else if(CompareRevision)
					isNewer = Revision > _LocalInfo.Revision;
			}

			if(!isNewer)
				return false;

			// Path.GetTempFileName creates an empty file on disk, so every later path that drops
			// the update has to delete it.
			_DownloadPath = Path.GetTempFileName();
			return true;
		}

		/// <summary>
		/// Document-level pre-steps go first; UpdateInfo guards them so they run once. The
		/// pre-code's returned values then overwrite the download fields without condition.
		/// </summary>
		void DoPreSteps()
		{
			_LocalInfo.UpdateInfo.DoPreSteps();
			
			if(PreMessage != null)
				if(PreMessage.Length != 0)
					MessageBox.Show(PreMessage);

			if(PreCode != null)
			{
				if(PreCode.Length != 0)
				{
					CodeExecutor cx = new CodeExecutor(PreCode, PreCodeRefs, this);
					CodeExecutor.ModifiedValues modValues;
					cx.ExecuteCode(out modValues);

					_NewVersion = modValues.DownloadUpdate;
					_DownloadURL = modValues.DownloadURL;
					
					// Deletes the temp file reserved earlier before taking the new path, so the
					// old file does not stay on disk.
					if(modValues.DownloadPath != _DownloadPath)
					{
						CleanUp();
						_DownloadPath = modValues.DownloadPath;
					}
					
					_ArchiveType = modValues.ArchiveType;
					_Hash = modValues.Hash;
					_LocalInfo.ExtractionDir = modValues.ExtractionDir;
					
					// If the pre-code cancels the update, the file at the current download path is
					// removed.
					if(!_NewVersion)
						CleanUp();
				}
			}
		}

		/// <summary>
		/// Runs in the reverse order of DoPreSteps: this file's message and code first, then the
		/// document-level post-steps, which UpdateInfo runs only once.
		/// </summary>
		public void DoPostSteps()
		{
			if(PostMessage != null)
				if(PostMessage.Length != 0)
					MessageBox.Show(PostMessage);

			if(PostCode != null)
			{
				if(PostCode.Length != 0)
				{
					CodeExecutor cx = new CodeExecutor(PostCode, PostCodeRefs, this);
					cx.ExecuteCode();
				}
			}

			_LocalInfo.UpdateInfo.DoPostSteps();
		}

		/// <summary>
		/// Attribute names are matched in any letter case, and unknown attributes are ignored. A
		/// missing major or minor stays 0. Convert.ToInt32 throws on non-numeric text.
		/// </summary>
		void GetVersionInformation()
		{
			XmlNode node = FileNode.SelectSingleNode("Version");
			
			foreach(XmlAttribute att in node.Attributes)
			{
				switch(att.Name.ToLower())
				{
					case "major":
						Major = Convert.ToInt32(att.Value);
						break;
					case "minor":
						Minor = Convert.ToInt32(att.Value);
						break;
					case "build":
						
						// An empty build attribute leaves CompareBuild false, so the build number
						// takes no part in the comparison.
						if(att.Value.Length == 0)
							break;
						Build = Convert.ToInt32(att.Value);
						CompareBuild = true;
						
						break;
					case "revision":
						
						if(att.Value.Length == 0)
							break;
						
						Revision = Convert.ToInt32(att.Value);
						CompareRevision = true;
						
						break;
				}
			}
		}

		/// <summary>
		/// Elements that are absent leave their fields null, and the later steps skip null fields.
		/// </summary>
		void GetPrePostSteps()
		{
			XmlNode tempNode = FileNode.SelectSingleNode("PreMessage");

			if(tempNode != null)
				PreMessage = tempNode.InnerText;

			tempNode = FileNode.SelectSingleNode("PreCode");

			if(tempNode != null)
			{
				PreCode = tempNode.InnerText;
				if(tempNode.Attributes.Count > 0)
				{
					// Every attribute value on the code element becomes a reference, in document
					// order, whatever the attribute is named.
					PreCodeRefs = new String[tempNode.Attributes.Count];
					for(int i = 0; i < tempNode.Attributes.Count; i++)
						PreCodeRefs[i] = tempNode.Attributes[i].Value;
				}
			}

			tempNode = FileNode.SelectSingleNode("PostMessage");

			if(tempNode != null)
				PostMessage = tempNode.InnerText;

			tempNode = FileNode.SelectSingleNode("PostCode");
			if(tempNode != null)
			{
				PostCode = tempNode.InnerText;
				if(tempNode.Attributes.Count > 0)
				{
					PostCodeRefs = new String[tempNode.Attributes.Count];
					for(int i = 0; i < tempNode.Attributes.Count; i++)
						PostCodeRefs[i] = tempNode.Attributes[i].Value;
				}
			}
		}

		/// <summary>
		/// Without a Download element the URL stays null, and the constructor then clears
		/// NewVersion.
		/// </summary>
		void GetDownloadInfo()
		{
			XmlNode tempNode = FileNode.SelectSingleNode("Download");

			if(tempNode == null)
				return;

			foreach(XmlAttribute att in tempNode.Attributes)
			{
				switch(att.Name.ToLower())
				{
					case "url" :
						_DownloadURL = att.Value;
						break;
					case "hash" :
						_Hash = att.Value;
						break;
					case "size" :
						_Size = att.Value;
						break;
					case "type" :
						_ArchiveType = att.Value;
						break;
				}
			}
		}

		/// <summary>
		/// The archive type is matched in any letter case. A null or unknown type deletes the
		/// download and returns false. "none" returns true and leaves the downloaded file where it
		/// is.
		/// </summary>
		public bool ExtractFile()
		{
			if(!_Downloaded)
				return false;

			if(!File.Exists(_DownloadPath))
				return false;

			switch(_ArchiveType == null ? null : _ArchiveType.ToLower())
			{
				case "zip" : ExtractZip();break;
				case "gzip" : ExtractGZip();break;
				case "bzip2" : ExtractBZip2();break;
				case "tar" : ExtractTar();break;
				case "tar/gz" : ExtractTarGZ();break;
				case "tar/bz2" : ExtractTarBZ2();break;
				case "none" : break;
				default:
					File.Delete(_DownloadPath);
					return false;
			}

			return true;
		}

		/// <summary>
		/// The plain tar stream is extracted under ExtractionDir; after the call, CloseArchive ends
		/// reading of the archive.
		/// </summary>
		void ExtractTar()
		{
			Stream inStream = File.OpenRead(_DownloadPath);
			TarArchive tarArchive = TarArchive.CreateInputTarArchive(inStream);

			Directory.CreateDirectory(_LocalInfo.ExtractionDir);
			tarArchive.ExtractContents(_LocalInfo.ExtractionDir);
			tarArchive.CloseArchive();
		}

		/// <summary>
		/// A single-file archive is written under the local file's own name inside ExtractionDir.
		/// For example, Path C:\App\tool.exe with ExtractionDir C:\App gives C:\App\tool.exe.
		/// </summary>
		void ExtractBZip2()
		{
			Stream inStream = File.OpenRead(_DownloadPath);
			Directory.CreateDirectory(_LocalInfo.ExtractionDir);
			FileStream fs = File.Create(_LocalInfo.ExtractionDir + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(_LocalInfo.Path));

			// The false argument leaves both streams open, which is why they are closed explicitly
			// below.
			BZip2.Decompress(inStream, fs, false);

			inStream.Close();
			fs.Close();
		}

		void ExtractGZip()
		{
			GZipInputStream gzIn = new GZipInputStream(File.OpenRead(_DownloadPath));
			Directory.CreateDirectory(_LocalInfo.ExtractionDir);
			// Read and write out the file
			FileStream fs = File.Create(_LocalInfo.ExtractionDir + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(_LocalInfo.Path));
			int size = 2048;
            byte[] data = new byte[size];
            while (true)
            {
				// Copying stops once Read returns 0.
				size = gzIn.Read(data, 0, size);
				if (size > 0)
				{
					fs.Write(data, 0, size);
				} 
				else 
				{
					break;
				}
			}

			gzIn.Close();
			fs.Close();
		}

		/// <summary>
		/// basePrefix is the full extraction path with a trailing separator, so C:\AppOld\ cannot
		/// pass as being inside C:\App\. Any entry whose resolved folder or file falls outside it
		/// is skipped. For example, "..\x.dll" resolves to C:\ and is skipped, while "bin/a.dll"
		/// resolves to C:\App\bin and is kept.
		/// </summary>
		void ExtractZip()
		{
			ZipInputStream zis = new ZipInputStream(File.OpenRead(_DownloadPath));
			string basePrefix = System.IO.Path.GetFullPath(_LocalInfo.ExtractionDir + System.IO.Path.DirectorySeparatorChar);
			if(!basePrefix.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				basePrefix += System.IO.Path.DirectorySeparatorChar;
			ZipEntry entry;
			while( (entry = zis.GetNextEntry()) != null)
			{
				string directoryName = _LocalInfo.ExtractionDir + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetDirectoryName(entry.Name);
				string fileName = System.IO.Path.GetFileName(entry.Name);

				// A separator is appended so that an entry at the root, whose folder resolves to
				// the base itself, still matches the prefix.
				if(!IsWithin(basePrefix, directoryName + System.IO.Path.DirectorySeparatorChar))
					continue;
				
				// create directories if needed
				if(directoryName.Length != 0)
					Directory.CreateDirectory(directoryName);

				// An entry that names only a folder has an empty file name, so only its folder is
				// created.
				if(fileName.Length != 0)
				{
					if(!IsWithin(basePrefix, directoryName + System.IO.Path.DirectorySeparatorChar + fileName))
						continue;

					FileStream streamWriter = File.Create(directoryName + System.IO.Path.DirectorySeparatorChar + fileName);

					int size = 2048;
					byte[] data = new byte[size];
					while(true)
					{
						size = zis.Read(data, 0, data.Length);

						if(size > 0)
							streamWriter.Write(data, 0, size);
						else
							break;
					}

					streamWriter.Close();
				}
			}
			zis.Close();
		}

		/// <summary>
		/// GetFullPath collapses ".." segments before the check, and the prefix match ignores
		/// letter case.
		/// </summary>
		private static bool IsWithin(string basePrefix, string path)
		{
			string fullPath = System.IO.Path.GetFullPath(path);
			return fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase);
		}

		void ExtractTarBZ2()
		{
			BZip2InputStream bzIn = new BZip2InputStream(File.OpenRead(_DownloadPath));
			TarArchive tarArchive = TarArchive.CreateInputTarArchive(bzIn);

			Directory.CreateDirectory(_LocalInfo.ExtractionDir);
			tarArchive.ExtractContents(_LocalInfo.ExtractionDir);
			tarArchive.CloseArchive();
		}

		/// <summary>
		/// The gzip stream is decompressed on the fly, and the tar contents are read from it.
		/// </summary>
		void ExtractTarGZ()
		{
			GZipInputStream gzIn = new GZipInputStream(File.OpenRead(_DownloadPath));
			TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzIn);

			Directory.CreateDirectory(_LocalInfo.ExtractionDir);
			tarArchive.ExtractContents(_LocalInfo.ExtractionDir);
			tarArchive.CloseArchive();
		}

		/// <summary>
		/// Revision appears only when Build does. Build 5 without a revision gives "1.2.5".
		/// </summary>
		string GetVersionString()
		{
			string version;
			if(CompareBuild)
			{
				if(CompareRevision)
					version = Major.ToString() + '.' + Minor.ToString() + '.' + Build.ToString() + '.' + Revision.ToString();
				else
					version = Major.ToString() + '.' + Minor.ToString() + '.' + Build.ToString();
			}
			else
				version = Major.ToString() + '.' + Minor.ToString();
			
			return version;
		}

		/// <summary>
		/// A null or empty expected hash accepts any file, while a missing file always fails. The
		/// MD5 digest becomes lowercase hex with the dashes removed; for example, bytes AB 01 give
		/// "ab01". The expected value is compared case-insensitively.
		/// </summary>
		public bool VerifyHash()
		{
			if(_Hash == null)
				return true;

			if(_Hash.Length == 0)
				return true;

			if(!File.Exists(_DownloadPath))
				return false;

			System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			FileStream fStrem = File.OpenRead(_DownloadPath);
			byte[] hash = md5.ComputeHash(fStrem);
			fStrem.Close();
			string hashString = BitConverter.ToString(hash).Replace("-", "").ToLower();

			if(_Hash.ToLower() == hashString)
				return true;
			else
				return false;
		}

		/// <summary>
		/// File.Delete does not throw when the file is already gone, so calling this more than once
		/// is harmless.
		/// </summary>
		public void CleanUp()
		{
			if(_DownloadPath != null)
				File.Delete(_DownloadPath);
		}
	}
}
