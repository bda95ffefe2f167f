/*
 * Loads the application settings from the XML settings file into private fields when constructed,
 * exposes them as properties, and writes them back in SaveSettings. Values are read one element at
 * a time under /VPO_Settings/General and /VPO_Settings/Photo. Each read helper returns a fixed
 * default when its element is missing or does not parse, so a partial file still loads. Saving
 * rewrites the whole file with the same element names, and a change flagged by the Language setter
 * makes SaveSettings recreate the language reader. RegisterVPOA writes the registry keys that tie
 * the .vpoa extension to this executable.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace VirtualPhotoOrganizer.Util
{
	internal class Settings
	{
		/// <summary>
		/// Set only by the Language setter; cleared at the end of construction and after a save has
		/// recreated the language reader.
		/// </summary>
		bool LanguageChanged;

		public Settings()
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// DTDs are ignored and no resolver is set, so parsing does not fetch DTDs or external
			// entities.
			readerSettings.DtdProcessing = DtdProcessing.Ignore;
			readerSettings.XmlResolver = null;
			XPathDocument xpDoc;
			using (XmlReader reader = XmlReader.Create(XmlHandler.GetSettingsFile(), readerSettings))
			{
				xpDoc = new XPathDocument(reader);
			}
			XPathNavigator nav = xpDoc.CreateNavigator();
			
			XPathNodeIterator it = nav.Select("/VPO_Settings/General");
			// MoveNext moves onto the first matching section element; the read methods then use
			// relative XPaths, which select children of that section.
			it.MoveNext();
			this.ReadGeneralSettings(it.Current);

			it = nav.Select("/VPO_Settings/Photo");
			it.MoveNext();
			this.ReadPhotoSettings(it.Current);
	
			// Loading assigns the field directly, not through the setter, and the flag is also
			// reset here so a freshly loaded instance does not trigger a reload on its first save.
			this.LanguageChanged  = false;
		}

		public void SaveSettings()
		{
			//Create an XmlTextWriter that will send its output to a file.
			XmlTextWriter myXmlTextWriter=new XmlTextWriter(XmlHandler.GetSettingsFile(), System.Text.Encoding.UTF8);
			myXmlTextWriter.Formatting = Formatting.Indented;
			
			//Start an element.
			myXmlTextWriter.WriteStartDocument();
			myXmlTextWriter.WriteStartElement("VPO_Settings");
			SaveGeneralSettings(myXmlTextWriter);

			SavePhotoSettings(myXmlTextWriter);

			myXmlTextWriter.WriteEndElement();

			myXmlTextWriter.Close();
			// The file is closed before the language reader is recreated, and the flag is cleared
			// so a later save without a language change does not reload again.
			if (LanguageChanged)
			{
				LanguageChanged = false;
				VpoResourceManager.CreateLangReader();
			}

		}

		/// <summary>
		/// Creates the class key VirtuaPhotoOrganizer under HKEY_CLASSES_ROOT with a description, a
		/// DefaultIcon entry pointing at this executable, and a shell\open\command entry, then maps
		/// .vpoa to that class. Any exception, such as being denied write access, is swallowed, and
		/// keys already written stay in place.
		/// </summary>
		public void RegisterVPOA()
		{
			try
			{

				Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot;
				// CreateSubKey opens the key or creates it if missing; its handle is closed at
				// once, and OpenSubKey reopens the key as writable for SetValue.
				regKey.CreateSubKey("VirtuaPhotoOrganizer").Close();
				regKey = regKey.OpenSubKey("VirtuaPhotoOrganizer", true);
				regKey.SetValue("", "Virtual Photo Organizer Album");
				regKey.CreateSubKey("DefaultIcon").Close();
				regKey = regKey.OpenSubKey("DefaultIcon", true);
				// The ",0" suffix selects the first icon in the executable.
				regKey.SetValue("", System.Windows.Forms.Application.ExecutablePath + ",0");
				regKey.Close();

				regKey = Microsoft.Win32.Registry.ClassesRoot;
				regKey = regKey.OpenSubKey("VirtuaPhotoOrganizer", true);
				regKey.CreateSubKey("shell").Close();
				regKey = regKey.OpenSubKey("shell", true);
				regKey.CreateSubKey("open").Close();
				regKey = regKey.OpenSubKey("open", true);
				regKey.CreateSubKey("command").Close();
				regKey = regKey.OpenSubKey("command", true);
				// Both the executable path and %1 are quoted, so paths containing spaces stay
				// single arguments.
				regKey.SetValue("", '"' + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"");
				regKey.Close();



				regKey = Microsoft.Win32.Registry.ClassesRoot;
				regKey.CreateSubKey(".vpoa").Close();
				regKey = regKey.OpenSubKey(".vpoa", true);
				// The extension's default value names the class key created above, which links
				// .vpoa files to it.
				regKey.SetValue("", "VirtuaPhotoOrganizer");
				regKey.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the text of the first node matched relative to nav, or defaultValue if nothing
		/// matches; an element that exists but is empty gives an empty string, not the default.
		/// </summary>
		private string GetElementContentString(XPathNavigator nav, string xpath, string defaultValue)
		{
			XPathNodeIterator it = nav.Select(xpath);
			if (it.MoveNext())
			{
				return it.Current.Value;
			}
			else
				return defaultValue;
		}

		/// <summary>
		/// A missing element, or text Int32.Parse rejects (e.g. "abc" or a number outside int
		/// range), gives defaultValue.
		/// </summary>
		private int GetElementContentAsInt(XPathNavigator nav, string xpath, int defaultValue)
		{
			XPathNodeIterator it = nav.Select(xpath);
			if (it.MoveNext())
			{
				try 
				{ 
					return Int32.Parse(it.Current.Value);
				}
				catch
				{ 
					return defaultValue;
				}
			}
			else
				return defaultValue;
		}

		/// <summary>
		/// Boolean.Parse accepts "True" or "false" in any case, so it reads what bool.ToString
		/// writes on save; any other text gives the default.
		/// </summary>
		private bool GetElementContentAsBool(XPathNavigator nav, string xpath, bool defaultValue)
		{
			XPathNodeIterator it = nav.Select(xpath);
			if (it.MoveNext())
			{
				try
				{
					return Boolean.Parse(it.Current.Value);
				}
				catch
				{
					return defaultValue;
				}
			}
			else
				return defaultValue;
		}

		/// <summary>
		/// Writes &lt;nodeName&gt;content&lt;/nodeName&gt;, with the content escaped by the writer.
		/// </summary>
		private void WriteElement(XmlWriter writer, string nodeName, string content)
		{
			writer.WriteStartElement(nodeName);
			writer.WriteString(content);
			writer.WriteEndElement();
		}

		private void ReadGeneralSettings(XPathNavigator nav)
		{
			// Each element name here must match the one written in SaveGeneralSettings, otherwise
			// the saved value is never read back and its default returns on the next start.
			this._FirstStart		 			= GetElementContentAsBool(	nav,"FirstStart"	, true);
            this._Language						= GetElementContentString(	nav,"Lang"			, "English");
    		this._MainWidth						= GetElementContentAsInt(	nav,"MainWidth"		, 760);
			this._MainHeight					= GetElementContentAsInt(	nav,"MainHeight"	, 642);
			this._MainMaximized					= GetElementContentAsBool(	nav,"MainMax"		, false);
			this._PhotoEditorWidth				= GetElementContentAsInt(	nav,"PEWidth"		, 776);
			this._PhotoEditorHeight				= GetElementContentAsInt(	nav,"PEHeight"		, 640);
			this._PhotoEditorMax				= GetElementContentAsBool(	nav,"PEMax"			, false);
			// The default folder is "My Photo Albums" inside the user's personal folder.
			this._DefaultAlbumFolder			= GetElementContentString(	nav,"DefaultAlbumFolder", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + "My Photo Albums");
			this._AssocVPOA						= GetElementContentAsBool(	nav,"AssocVPOA"		, true);
			this._APSplitPos					= GetElementContentAsInt(	nav,"APSplitPos"	, 208);
			this._ShowQuickAlbumInfo			= GetElementContentAsBool(	nav,"ShowQuickAlbumInfo"	, true);
			this._ShowQuickPhotoInfo			= GetElementContentAsBool(	nav,"ShowQuickPhotoInfo"	, true);
			this._ShowSplashScreen				= GetElementContentAsBool(	nav,"ShowSplashScreen"	, true);
			this._CheckForUpdates				= GetElementContentAsBool(	nav,"AutoUpdateCheck"	, true);

            // Cuts ".xml" and anything after it, so "German.xml" becomes "German"; a value that
            // starts with ".xml" (i = 0) is kept unchanged.
            int i = this._Language.IndexOf(".xml");
            if (i > 0)
                this._Language = this._Language.Substring(0, i);

		}

		private void ReadPhotoSettings(XPathNavigator nav)
		{
			// The interval is in seconds; SlideShow multiplies it by 1000 to set its timer.
			this._SlideShowInterval				= GetElementContentAsInt(	nav,"SlideShowInterval"	, 1);
			this._ThumbWidth					= GetElementContentAsInt(	nav,"ThumbWidth"	, 150);
			this._ThumbHeight					= GetElementContentAsInt(	nav,"ThumbHeight"	, 113);
			this._ShowImgRes					= GetElementContentAsBool(	nav,"ShowImgRes"	, true);
		}

		private void SaveGeneralSettings( XmlWriter writer)
		{
			writer.WriteStartElement("General");
			// bool.ToString writes "True" or "False", which GetElementContentAsBool reads back.
			WriteElement(writer,"FirstStart", this._FirstStart.ToString());
			WriteElement(writer,"Lang", this._Language);
			WriteElement(writer,"MainWidth", this._MainWidth.ToString());
			WriteElement(writer,"MainHeight", this._MainHeight.ToString());
			WriteElement(writer,"MainMax", this._MainMaximized.ToString());
			WriteElement(writer,"PEWidth", this._PhotoEditorWidth.ToString());
			WriteElement(writer,"PEHeight", this._PhotoEditorHeight.ToString());
			WriteElement(writer,"PEMax", this._PhotoEditorMax.ToString());
			WriteElement(writer,"DefaultAlbumFolder", this._DefaultAlbumFolder);
			WriteElement(writer,"AssocVPOA", this._AssocVPOA.ToString());
			WriteElement(writer,"APSplitPos", this._APSplitPos.ToString());
			WriteElement(writer,"ShowQuickAlbumInfo", this._ShowQuickAlbumInfo.ToString());
			WriteElement(writer,"ShowQuickPhotoInfo", this._ShowQuickPhotoInfo.ToString());
			WriteElement(writer,"ShowSplashScreen", this._ShowSplashScreen.ToString());
			WriteElement(writer,"AutoUpdateCheck", this._CheckForUpdates.ToString());

			writer.WriteEndElement();
		}
		
		private void SavePhotoSettings( XmlWriter writer)
		{
			writer.WriteStartElement("Photo");
			// Element names here must match those read in ReadPhotoSettings.
			WriteElement(writer,"SlideShowInterval", this._SlideShowInterval.ToString());
			WriteElement(writer,"ThumbWidth", this._ThumbWidth.ToString());
			WriteElement(writer,"ThumbHeight", this._ThumbHeight.ToString());
			WriteElement(writer,"ShowImgRes", this._ShowImgRes.ToString());
			writer.WriteEndElement();
		}
        #region private vars
        private bool _FirstStart;
        private int _MainWidth;
        private int _MainHeight;
        private bool _MainMaximized;
        private int _PhotoEditorWidth;
        private int _PhotoEditorHeight;
        private bool _PhotoEditorMax;
        private string _DefaultAlbumFolder;
        private bool _AssocVPOA;
        private int _APSplitPos;
        private bool _ShowQuickPhotoInfo;
        private bool _ShowQuickAlbumInfo;
        private bool _ShowSplashScreen;
        private bool _CheckForUpdates;
        private string _Language;
        private int _SlideShowInterval;
        private int _ThumbWidth;
        private int _ThumbHeight;
        private bool _ShowImgRes;
#endregion

		public bool FirstStart
		{
			get
			{
				return _FirstStart;
			}
			set
			{
				_FirstStart = value;
			}
		}

		public string Language
		{
			get
			{
				return _Language;
			}
			set
			{
				// Any assignment, even of the current value, marks the language as changed for the
				// next SaveSettings.
				_Language = value;
				LanguageChanged = true;
			}
		}

		public int MainWidth
		{
			get
			{
				return _MainWidth;
			}
			set
			{
				_MainWidth = value;
			}
		}
		
		public int MainHeight
		{
			get
			{
				return _MainHeight;
			}
			set
			{
				_MainHeight = value;
			}
		}

		public bool MainMaximized
		{
			get
			{
				return _MainMaximized;
			}
			set
			{
				_MainMaximized = value;
			}
		}

		public int PhotoEditorWidth
		{
			get
			{
				return _PhotoEditorWidth;
			}
			set
			{
				_PhotoEditorWidth = value;
			}
		}
		
		public int PhotoEditorHeight
		{
			get
			{
				return _PhotoEditorHeight;
			}
			set
			{
				_PhotoEditorHeight = value;
			}
		}

		public bool PhotoEditorMax
		{
			get
			{
				return _PhotoEditorMax;
			}
			set
			{
				_PhotoEditorMax = value;
			}
		}

		public string DefaultAlbumFolder
		{
			get
			{
				return _DefaultAlbumFolder;
			}
			set
			{
				_DefaultAlbumFolder = value;
			}
		}

		public bool AssocVPOA
		{
			get
			{
				return _AssocVPOA;
			}
			set
			{
				_AssocVPOA = value;
			}
		}
	
		public int APSplitPos
		{
			get
			{
				return _APSplitPos;
			}
			set
			{
				_APSplitPos = value;
			}
		}

		public bool ShowQuickAlbumInfo
		{
			get
			{
				return _ShowQuickAlbumInfo;
			}
			set
			{
				_ShowQuickAlbumInfo = value;
			}
		}

		public bool ShowQuickPhotoInfo
		{
			get
			{
				return _ShowQuickPhotoInfo;
			}
			set
			{
				_ShowQuickPhotoInfo = value;
			}
		}

		public bool ShowSplashScreen
		{
			get
			{
				return _ShowSplashScreen;
			}
			set
			{
				_ShowSplashScreen = value;
			}
		}

		public bool CheckForUpdates
		{
			get
			{
				return _CheckForUpdates;
			}
			set
			{
				_CheckForUpdates = value;
			}
		}

		/// <summary>
		/// The interval is in seconds, with no range enforced by this setter.
		/// </summary>
		public int SlideShowInterval
		{
			get
			{
				return _SlideShowInterval;
			}
			set
			{
				_SlideShowInterval = value;
			}
		}

		public int ThumbWidth
		{
			get
			{
				return _ThumbWidth;
			}
			set
			{
				_ThumbWidth = value;
			}
		}
		
		public int ThumbHeight
		{
			get
			{
				return _ThumbHeight;
			}
			set
			{
				_ThumbHeight = value;
			}
		}

		public bool ShowImgRes
		{
			get
			{
				return this._ShowImgRes;
			}
			set
			{
				_ShowImgRes = value;
			}
		}
	}
}
