/*
 * Describes one local file: it resolves the file's path, uses the file's own folder as the default
 * extraction folder, and reads the file's version numbers for RemoteFileInfo to compare against.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace Updater
{
	/// <summary>
	/// Encapsulates the properties of a local file.
	/// </summary>
	internal class UpdateItem
	{
		public string Name {get {return _Name;}}
		public string Path {get { return _Path;}}
		public int Major {get {return _Major;}}
		public int Minor {get {return _Minor;}}
		public int Build {get {return _Build;}}
		public int Revision {get {return _Revision;}}
		public string UpdateURL {get {return _UpdateURL;}}
		public string ExtractionDir { get { return _ExtractionDir; } set { _ExtractionDir = value; } }
		public UpdateInfo UpdateInfo { get { return _UpdateInfo; } set { _UpdateInfo = value; } }

		string _Name;
		string _Path;
		int _Major;
		int _Minor;
		int _Build;
		int _Revision;
		string _UpdateURL;
		string _ExtractionDir;

		UpdateInfo _UpdateInfo;
		
		public UpdateItem(string name, string path, string url, bool exitOnError)
		{
			_Name = name;

			// A leading backslash means a path relative to the startup folder, so "\plugins\a.dll"
			// becomes StartupPath plus "\plugins\a.dll".
			if(path[0] == '\\')//File is located in the application's directory
				_Path = Application.StartupPath + path;
			else
				_Path = path;

			// Backslashes are turned into the platform's separator, so GetDirectoryName sees the
			// right folder.
			_Path = _Path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			
			_ExtractionDir = System.IO.Path.GetDirectoryName(_Path);
			
			_UpdateURL = url;

			GetVersionInfo(exitOnError);
		}
		
		void GetVersionInfo(bool exitOnError)
		{
			if(!File.Exists(_Path))
				Messages.ShowErrorMessage("The file \"" + _Path + "\" could not be found", exitOnError);
			
			FileVersionInfo vi = FileVersionInfo.GetVersionInfo(_Path);

			_Major = vi.FileMajorPart;
			_Minor = vi.FileMinorPart;
			_Build = vi.FileBuildPart;
			// Revision comes from FilePrivatePart, the fourth part of the file version.
			_Revision = vi.FilePrivatePart;
		}
	}
}
