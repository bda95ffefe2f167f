using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	/// Gives the program's texts in the language of the settings, and its embedded images.
	/// "English" is the program's own string table; other languages are read from Lang/&lt;name&gt;.dll,
	/// the DLLs that LanguageListRetriever lists, whose string table has the DLL's name.
	/// </summary>
	internal class VpoResourceManager
	{
		private const string ENGLISH = "English";

		private static ResourceManager LangReader;

		/// <summary>
		/// Reads the language of the settings again.
		/// </summary>
		public static void CreateLangReader()
		{
			LangReader = CreateLangReader(XmlHandler.VpoSettings.Language);
		}

		/// <summary>
		/// A reader of the given language's texts; English when the language DLL can't be loaded.
		/// </summary>
		public static ResourceManager CreateLangReader(string language)
		{
			if (language != null && language != ENGLISH)
			{
				try
				{
					string dll = Application.StartupPath + Path.DirectorySeparatorChar + "Lang" + Path.DirectorySeparatorChar + language + ".dll";
					return new ResourceManager(language, Assembly.LoadFrom(dll));
				}
				catch
				{
				}
			}
			return new ResourceManager(ENGLISH, typeof(VpoResourceManager).Assembly);
		}

		public static void ReleaseResoureManager(ResourceManager rm)
		{
			rm.ReleaseAllResources();
		}

		/// <summary>
		/// The text of key in the language of the settings.
		/// </summary>
		public static string GetString(string key)
		{
			if (LangReader == null)
				CreateLangReader();
			return GetString(LangReader, key);
		}

		/// <summary>
		/// The text of key in rm's language, or the English text where rm has none.
		/// </summary>
		public static string GetString(ResourceManager rm, string key)
		{
			string s = null;
			try
			{
				s = rm.GetString(key);
			}
			catch (MissingManifestResourceException)
			{
			}
			if (s == null && rm.BaseName != ENGLISH)
				s = CreateLangReader(ENGLISH).GetString(key);
			return s;
		}

		/// <summary>
		/// An image embedded in the program under its file name.
		/// </summary>
		public static Image GetImageResource(string fileName)
		{
			return Image.FromStream(typeof(VpoResourceManager).Assembly.GetManifestResourceStream(fileName));
		}

		public static Icon GetAppIcon()
		{
			return new Icon(typeof(VpoResourceManager).Assembly.GetManifestResourceStream("App.ico"));
		}
	}
}
