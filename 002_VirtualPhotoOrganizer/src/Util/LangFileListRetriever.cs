using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace VirtualPhotoOrganizer.Util
{
    /// <summary>
    ///  Scans application folder for language files to be used in application
    /// </summary>
    class LangFileListRetriever
    {
        /// <summary>
        /// Stays empty when the Lang folder is missing or unreadable, since the scan swallows every
        /// exception.
        /// </summary>
        private ArrayList LangFiles = new ArrayList();

        public LangFileListRetriever()
        {
            GetLangFileList();
        }        

        /// <summary>
        /// Scan application folder to get list of language files and puts
        /// all files with "xml" extension into an array
        /// </summary>
        private void GetLangFileList()
        {
            try
            {
                DirectoryInfo dirInfo;
                FileInfo[] fileInfo;

                dirInfo = new DirectoryInfo(Application.StartupPath + "\\Lang");
                fileInfo = dirInfo.GetFiles("*.xml");

                foreach (FileInfo file in fileInfo)
                {
                    // Drops the last four characters, the length of ".xml", so "English.xml" gives
                    // "English". Files matched by the pattern with a longer extension would lose a
                    // wrong suffix.
                    LangFiles.Add(file.Name.Substring(0,file.Name.Length-4));                    
                }
                 
            }

            catch
            {}
        }

        public string[] LanguageFiles
        {
            get
            {
                // Returns a new array on each read, so callers cannot change the stored list.
                string[] lang = new string[LangFiles.Count];

                for (int i = 0; i < LangFiles.Count; i++)
                {
                    lang[i] = LangFiles[i].ToString();
                }

                return lang;
            }
        }
    }
}
