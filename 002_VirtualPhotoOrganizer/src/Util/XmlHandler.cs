using System;
using System.IO;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	/// Finds the program's per-user files and holds the one Settings instance.
	/// </summary>
	internal class XmlHandler
	{
		private const string SETTINGS_FILE = "Settings.xml";

		private static Settings _VpoSettings;

		/// <summary>
		/// The program's folder in the user's application-data folder, created when missing.
		/// </summary>
		public static string GetDataFolder()
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VirtualPhotoOrganizer");
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// The path of the settings file; a missing file is written with the defaults first.
		/// </summary>
		public static string GetSettingsFile()
		{
			string file = Path.Combine(GetDataFolder(), SETTINGS_FILE);
			if (!File.Exists(file))
			{
				// Settings falls back to its defaults for every missing element; saving writes them.
				File.WriteAllText(file, "<VPO_Settings><General /><Photo /></VPO_Settings>");
				new Settings().SaveSettings();
			}
			return file;
		}

		/// <summary>
		/// The settings of the program, read on first use.
		/// </summary>
		public static Settings VpoSettings
		{
			get
			{
				if (_VpoSettings == null)
					_VpoSettings = new Settings();
				return _VpoSettings;
			}
		}
	}
}
