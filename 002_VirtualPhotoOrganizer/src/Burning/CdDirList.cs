/*
 * Builds an in-memory directory tree for a CD and writes a temp list file that maps each CD path
 * to its file on disk. Each VpoDirectory name ends in a separator, so PathOnCD just prepends every
 * ancestor's name up to the null root. The ParentDirectory setters keep the old and new parents'
 * child lists in step. CdRecordPathList writes one line per AddFile, and reading Path closes the
 * writer so the list is complete.
 */
using System;
using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Virtual directory for the temporary cd directory tree.
	/// </summary>
	public class VpoDirectory
	{
		string DirName;
		List<VpoFile> FileList = new List<VpoFile>();
		List<VpoDirectory> SubDirs = new List<VpoDirectory>();
		VpoDirectory ParentDir;
		
		/// <summary>
		/// An empty name stays empty, so a nameless root adds nothing to its descendants' paths;
		/// the parent's SubDirectories list is filled only by the ParentDirectory setter, not here.
		/// </summary>
		public VpoDirectory(string name, VpoDirectory parentDir)
		{
			DirName = name.Length > 0 ? name+System.IO.Path.DirectorySeparatorChar : "";
			ParentDir = parentDir;
		}

		public string Name
		{
			get{return DirName;}
			set{DirName = value + System.IO.Path.DirectorySeparatorChar;}
		}
		public string NameWOSeperator
		{
			get{return DirName.Substring(0, DirName.Length-1);}
		}
		public string PathOnCD
		{
			get
			{
				string res = Name;
				for(VpoDirectory cur = ParentDir; cur != null; cur = cur.ParentDirectory)
				{
					res = cur.Name + res;
				}
				return res;
			}
		}

		public VpoDirectory ParentDirectory
		{
			get{return ParentDir;}
			set
			{
				if(ParentDir != null)
				{
					ParentDir.SubDirs.Remove(this);
				}
				ParentDir = value;
				if(value != null)
				{
					ParentDir.SubDirs.Add(this);
				}
			}
		}

		public List<VpoDirectory> SubDirectories
		{
			get{return SubDirs;}
		}
		public List<VpoFile> Files
		{
			get{return FileList;}
		}
	}

	/// <summary>
	/// Virtual file for the temporary cd directory tree.
	/// </summary>
	public class VpoFile
	{
		string Path;
		VpoDirectory Parent;
		string _FileName;

		public VpoFile(string path, VpoDirectory parentDir)
		{
			Path = path;
			Parent = parentDir;			
			_FileName = System.IO.Path.GetFileName(path);
		}

		VpoDirectory AppendParentDir(ref string path, VpoDirectory parentDir)
		{
			path = parentDir.Name + path;
			return parentDir.ParentDirectory;
		}

		public string FullPathOnHD
		{
			get{return Path;}
			set{Path = value;}
		}
		public string PathOnCD
		{
			get
			{
				string res = _FileName;				
				// Example: "a.jpg" in "Photos\" under a nameless root gives "Photos\a.jpg".
				for(VpoDirectory cur = Parent; cur != null; cur = cur.ParentDirectory)
				{
					res = cur.Name + res;
				}
				return res;
			}
		}
		public VpoDirectory ParentDirectory
		{
			get {return Parent;}
			set
			{
				if(Parent != null)
				{
					Parent.Files.Remove(this);
				}
				Parent = value;
				if(value != null)
				{
					Parent.Files.Add(this);
				}
			}
		}
		public string FileName
		{
			get{return _FileName;}
			set{_FileName = value;}
		}
	}

	/// <summary>
	/// Temporary list file mapping paths on the cd to paths on the hard disk.
	/// </summary>
	internal class CdRecordPathList
	{
		System.IO.StreamWriter sw;
		/// <summary>
		/// GetTempFileName already creates the empty file on disk when the object is built.
		/// </summary>
		string path = System.IO.Path.GetTempFileName();
		public CdRecordPathList()
		{
			sw = new System.IO.StreamWriter(path);
		}

		/// <summary>
		/// Runs only if DeletePathList was not called, since the public call suppresses
		/// finalization.
		/// </summary>
		~CdRecordPathList()
		{
			DeletePathList(false);
		}

		public void DeletePathList()
		{
			DeletePathList(true);
		}

		private void DeletePathList(bool userCall)
		{
			if(sw != null)
			{
				sw.Close();
			}
			if(System.IO.File.Exists(path))
			{
				try
				{
					System.IO.File.Delete(path);
				}
				catch{}
			}
			if(userCall)
			{
				GC.SuppressFinalize(this);
			}
		}
	
		public void AddFile(VpoFile file)
		{
			// Backslashes become forward slashes on both sides, giving e.g.
			// "Photos/a.jpg=C:/pics/a.jpg".
			sw.WriteLine( string.Concat(file.PathOnCD.Replace('\\', '/'), '=', file.FullPathOnHD.Replace('\\', '/')) );
		}
	
		public string Path
		{
			// Closing flushes the buffered lines, so read Path only after the last AddFile.
			get
			{
				if(sw != null)
				{
					sw.Close();
					sw = null;
				}
				return path;
			}
		}
	}
}
