/*
 * Reads the updater's XML configuration into a collection of update items and checks each one
 * against its remote update information. InitializeUpdateItems must run first to fill the
 * collection that CheckForUpdates walks. That loop reports each checked item through
 * ProgressUpdate. It stops early once Cancel is set, either by the wizard's cancel event or by a
 * progress handler. The public CheckForUpdates overload wires these together into a silent check
 * that only answers whether any item has a newer version.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace Updater
{
    public class General
    {
        /// <summary>
        /// The constructor prefixes the startup folder, and the public CheckForUpdates overload
        /// replaces the whole value with its argument.
        /// </summary>
        private string Updatefile = "Updater.xml";

        UpdateItemCollection _UpdateItems;

        internal delegate void UpdateProgress(int curr, int max, RemoteFileInfo rInfo);
        internal event UpdateProgress ProgressUpdate;

        bool Cancel = false;
        bool UpdateAvailable = false;

        public General()
        {
            Updatefile = Application.StartupPath + Path.DirectorySeparatorChar + Updatefile;
        }

        #region Initialisation

        /// <summary>
        /// Initializes updater by reading the xml file found in the applications root
        /// </summary>
        /// <param name="exitOnError">If true, aborts the update if an error occurs</param>
        internal void InitializeUpdateItems(bool exitOnError)
        {
            // Starts from an empty collection, so a configuration that fails to load leaves no
            // items rather than stale ones.
            _UpdateItems = new UpdateItemCollection();

            string fileLocation;
            string fileName;
            string updateURL;

            XmlNodeList nodes = GetFileNodes(exitOnError);
            if (nodes == null) return;

            foreach (XmlNode node in nodes)
            {
                fileName = ""; fileLocation = ""; updateURL = "";
                foreach (XmlAttribute att in node.Attributes)
                {
                    // Attribute names match case-insensitively; a repeated attribute keeps its
                    // last value, and unknown ones are ignored.
                    switch (att.Name.ToLower())
                    {
                        case "name":
                            fileName = att.Value;
                            break;
                        case "path":
                            fileLocation = att.Value;
                            break;
                        case "updatefile":
                            updateURL = att.Value;
                            break;
                        default:
                            break;
                    }
                }

                // A File node missing any of the three attributes, or with one empty, is skipped
                // without a message.
                if (fileName.Length > 0 &&
                    fileLocation.Length > 0 &&
                    updateURL.Length > 0)
                {
                    _UpdateItems.Add(new UpdateItem(fileName, fileLocation, updateURL, exitOnError));
                }
            }
        }


        /// <summary>
        /// Gets the 'File' nodes found in the xml configuration file which is read by
        /// this updater utility
        /// </summary>
        /// <returns>The xml nodes</returns>
        private XmlNodeList GetFileNodes(bool exitOnError)
        {
            XmlTextReader tReader = null;
            try
            {
                tReader = new XmlTextReader(Updatefile);
                XmlDocument doc = new XmlDocument();
                doc.Load(tReader);
                XmlNode docElement = doc.DocumentElement;
                tReader.Close();
                return docElement.SelectNodes("File");
            }
            catch
            {
                if (tReader != null) tReader.Close();
                Messages.ShowErrorMessage("The updater configuration file \"Updater.xml\" could not be opened", exitOnError);
                return null;
            }
        }

        #endregion

        #region Properties

        internal UpdateItemCollection UpdateItems
        {
            set { _UpdateItems = value; }
            get { return this._UpdateItems; }
        }

        #endregion
        
        #region update info 

        /// <summary>
        /// Items sharing an update URL share one UpdateInfo, so each URL is fetched once. uic holds
        /// the items already seen and is searched for a match before a new UpdateInfo is created.
        /// ProgressUpdate is raised without a null check, so a handler must be attached.
        /// </summary>
        internal void CheckForUpdates(WizardUpdater upd, bool executePreSteps)
        {
            Cancel = false;
            if (upd != null)
                upd.CancelOperationNow += new Updater.WizardUpdater.CancelOperation(upd_CancelOperationNow);

            UpdateItemCollection uic = new UpdateItemCollection();
            bool found = false;
            RemoteFileInfo rInfo = null;
            int counter = 0;
            foreach (UpdateItem ui in _UpdateItems)
            {
                found = false;
                Application.DoEvents();
                // Cancel is checked before each item, so it takes effect between items. DoEvents
                // first lets a pending cancel click be delivered.
                if (Cancel) break;

                foreach (UpdateItem uix in uic)
                {
                    if (uix.UpdateURL == ui.UpdateURL)
                    {
                        ui.UpdateInfo = uix.UpdateInfo;
                        uic.Add(ui);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    ui.UpdateInfo = new UpdateInfo(ui.UpdateURL);
                    uic.Add(ui);
                }

                // check for update
                if (ui.UpdateInfo.RootNode != null)
                {
                    rInfo = new RemoteFileInfo(ui, executePreSteps);
                    // The counter only advances for items whose root node loaded, while max is the
                    // total. Example: with three items, where the second has no root node, the
                    // calls are (1, 3) and (2, 3).
                    ProgressUpdate(++counter, _UpdateItems.Count, rInfo);
                }
            }
            // Detaching with a new delegate works because delegates to the same method on the same
            // object compare equal.
            if (upd != null)
                upd.CancelOperationNow -= new Updater.WizardUpdater.CancelOperation(upd_CancelOperationNow);
        }

        /// <summary>
        /// With connect true it may try to establish a connection; otherwise it only tests the
        /// current state. Without a connection it returns false, and configuration errors do not
        /// end the process.
        /// </summary>
        public bool CheckForUpdates(bool connect, string updateFile)
        {
            Updatefile = updateFile; // override initialised update file
            InternetConnection ic = new InternetConnection();
            if (connect)
            {
                if (!ic.CheckInternetConnection()) return false;
            }
            else
            {
                if (!ic.CheckForInternetConnectivity()) return false;
            }            

            InitializeUpdateItems(false); // do not exit on error if no xml thingy found
            ProgressUpdate += new UpdateProgress(General_ProgressUpdate);
            CheckForUpdates(null, false);
            ProgressUpdate -= new UpdateProgress(General_ProgressUpdate);

            // Nothing here resets UpdateAvailable, so once set it stays true for later calls on
            // the same instance.
            return UpdateAvailable;
        }

        private void General_ProgressUpdate(int curr, int max, RemoteFileInfo rInfo)
        {
            rInfo.CleanUp(); // nothing is downloaded here: drop the temporary file of a newer version
            // The first newer version is enough: setting Cancel stops the loop before the next
            // item.
            if (rInfo.NewVersion)
            {
                UpdateAvailable = true;
                Cancel = true;
            }
        }

        #endregion

        private void upd_CancelOperationNow()
        {
            this.Cancel = true;
        }
    }
}
