/*
 * Builds the list of selectable languages from DLLs in the Lang folder beside the application.
 * Only DLLs whose product name is VPOLangDLL are kept; each one's Comments give the display name
 * and its file name gives the DLL name. A built-in English entry is added once, just before the
 * first DLL whose name sorts after "English", or at the end. Any failure while scanning is
 * swallowed, leaving the entries gathered so far plus English.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Util
{
	class LanguageListRetriever
	{
		private const string VPO = "VPOLangDLL";
		private const string ENGLISH = "English";
		ArrayList LangFiles = new ArrayList();

		public LanguageListRetriever()
		{
			GetLangFileList();
		}

		private void GetLangFileList()
		{
			bool englishIsAvailable = false;
			try
			{
				DirectoryInfo di = new DirectoryInfo(Application.StartupPath+Path.DirectorySeparatorChar+"Lang");
				FileInfo[] fi = di.GetFiles("*.dll");
				for (int i=0;i<fi.Length;i++)
				{
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fi[i].FullName);
					if (fvi.ProductName == VPO)
					{
						// Example: files met in the order Deutsch then Français give Deutsch,
						// English, Français, since only "Français" compares greater than
						// "English".
						if ((!englishIsAvailable)&&(fvi.Comments.CompareTo(ENGLISH)>0))
						{
							LangFiles.Add(new LangDllItem(ENGLISH, ENGLISH));
							englishIsAvailable = true;
						}
						LangFiles.Add(new LangDllItem(fvi.Comments, Path.GetFileNameWithoutExtension(fi[i].Name)));
					}
				}
			}
			catch{}
			if (!englishIsAvailable)
			{
				LangFiles.Add(new LangDllItem(ENGLISH, ENGLISH));
			}
		}

		public LangDllItem[] Languages
		{
			get
			{
				// Copies the list into a new typed array on each call.
				LangDllItem[] langs = new LangDllItem[LangFiles.Count];
				for (int i=0;i<LangFiles.Count;i++)
				{
					langs[i] = (LangDllItem)(LangFiles[i]);
				}
				return langs;
			}
		}

		internal class LangDllItem
		{
			public string LangName;
			public string DllName;

			public LangDllItem(string langName, string dllName)
			{
				LangName = langName;
				DllName = dllName;
			}
			/// <summary>
			/// Leaves both names null.
			/// </summary>
			public LangDllItem(){}
		}
	}

}
