/*
 * Downloads one update file through a WebRequest into rInfo.DownloadPath in small chunks and
 * reports progress through the ProgressUpdate event. The wizard's cancel event sets a flag that is
 * polled between chunks. Application.DoEvents lets the UI deliver that event while the loop runs.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using Updater; 

namespace Updater
{
    class Downloader
    {
        public delegate void UpdateProgress(int downloaded, int fSize, string dlStr, string fSizeStr);
        public event UpdateProgress ProgressUpdate;

        bool Cancel = false;

        public Downloader(WizardUpdater wizUpd)
        {
            wizUpd.CancelOperationNow += new Updater.WizardUpdater.CancelOperation(wizUpd_CancelOperationNow);
        }

        /// <summary>
        /// Returns true only when the stream ends without cancellation or an exception. The target
        /// is deleted and recreated first, so after a failure it holds whatever was written.
        /// ProgressUpdate is raised without a null check, so a handler must be attached.
        /// </summary>
        public bool DownloadFile(RemoteFileInfo rInfo)
        {
            Cancel = false;
            bool completed = false;

            if (File.Exists(rInfo.DownloadPath))
            {
                File.Delete(rInfo.DownloadPath);
            }

            WebRequest wq ;
            Stream s ;
            WebResponse wr = null;
            FileStream fs = File.Create(rInfo.DownloadPath);

            byte[] buffer = new byte[999];
            try
            {
                wq = WebRequest.Create(rInfo.DownloadURL);
                wr = wq.GetResponse();
                s = wr.GetResponseStream();
                int byteSize;
                // ContentLength is -1 when the server sends no length. Convert.ToInt32 throws
                // above int range, and the catch then reports a failed download.
                int fileSize = Convert.ToInt32(wr.ContentLength);
                string fileSizeString = GetFileSizeString(fileSize);
                int byteCount = 0;

                do
                {
                    Application.DoEvents();
                    if (Cancel) break;

                    byteSize = s.Read(buffer, 0, buffer.Length);
                    fs.Write(buffer, 0, byteSize);
                    byteCount += byteSize;
                    ProgressUpdate(byteCount, fileSize, GetFileSizeString(byteCount), fileSizeString);
                }
                while (byteSize > 0);

                wr.Close();
                s.Close();
                // Throwing sends a cancelled download through the same catch as an error, so it
                // returns false.
                if (Cancel) throw new Exception();
                completed = true;
            }
            catch
            {
                completed = false;
            }
            finally
            {
                if (wr != null) wr.Close(); // also when reading failed
                fs.Close();
            }
            return completed;
        }

        private void wizUpd_CancelOperationNow()
        {
            this.Cancel = true;
        }

        /// <summary>
        /// Example: 1536 gives "1.5 KB", 3145728 gives "3 MB" and 500 gives "500 B". Values are
        /// rounded to two decimals and formatted in the current culture.
        /// </summary>
        private string GetFileSizeString(float size)
        {
            float returnValue = 0;
            string returnString = "";

            if (size >= 1048576)
            {
                returnValue = (float)Math.Round(size / 1048576, 2);
                returnString = returnValue.ToString() + " MB";
            }
            else if (size >= 1024)
            {
                returnValue = (float)Math.Round(size / 1024, 2);
                returnString = returnValue.ToString() + " KB";
            }
            else
            {
                returnString = size.ToString() + " B";
            }
            return returnString;
        }
    }
}
