/*
 * Burns an album tree to CD by running the mkisofs and cdrecord tools. Drive discovery runs
 * cdrecord -scanbus, keeps CD-ROM lines that hold a tab-delimited SCSI id, then drops each drive
 * whose -prcap output lacks "Does write CD-R media". StartBurningProcess shows the progress dialog
 * and hands off to a thread. That thread builds the directory structure through the base class,
 * collects every file into a path list, and pipes mkisofs into cdrecord through cmd.exe. Progress
 * comes from cdrecord's stderr, and the Exited handler reports the result. A lock on this object
 * coordinates working, processStarted and cdrecord among the burn thread, the cancel handler and
 * the Exited handler.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Remoting.Contexts;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Burning
{
	[IsBurnInterface]
	class CdRecord : AlbumBurnFileHandler, IBurn
	{
		#region Quick File Handler Functions
		public bool IsAvailable
		{
			get
			{
				bool ret = false;
                
				if (File.Exists(cdrecordPath))
					ret = true;
				else
					return false;

                
				if (File.Exists(mkisofsPath))
					ret = true;
				else
					return false;

				// GetDrives runs the drive scan on first use, so this getter can start cdrecord
				// several times.
				if (ret && GetDrives().Length == 0)
					 ret = false;

				return ret;
			}
		}

		public string[] GetDrives()
		{
			// The list is cached once built, so drives added later are not seen.
			if (drives == null)
				SetupDriveList();
			return drives;
		}
		#endregion
		#region Abstract AlbumBurnFileHandler overrides
		/// <summary>
		/// Walks the tree depth-first, adding a directory's files before those of its
		/// subdirectories. Cancellation is checked only on entry to each call.
		/// </summary>
		protected override void AddFilesToCompilation(VpoDirectory dir)
		{
			if (cancel.Value)
				return;
			foreach (VpoFile file in dir.Files)
				pathList.AddFile(file);

			foreach (VpoDirectory curDir in dir.SubDirectories)
				AddFilesToCompilation(curDir);
		}
		#endregion
		#region Read CD-ROM Information
		private void InitProcess()
		{
			// One Process object is shared: IsBurner restarts it with new arguments, and the burn
			// replaces it.
			cdrecord = new Process();
			cdrecord.StartInfo.UseShellExecute = false;
			cdrecord.StartInfo.RedirectStandardInput = true;
			cdrecord.StartInfo.RedirectStandardOutput = true;
			cdrecord.StartInfo.RedirectStandardError = true;
			cdrecord.StartInfo.CreateNoWindow = true;
			cdrecord.StartInfo.FileName = cdrecordPath;
		}

		/// <summary>
		/// Sets up the list of CD-ROM drives in the system, and associates them with the defined 
		/// SCSI bus
		/// </summary>
		private void SetupDriveList()
		{
			InitProcess();
			// Nothing reads stderr of the drive queries, so it is not redirected.
			cdrecord.StartInfo.RedirectStandardError = false;
			
			cdrecord.StartInfo.Arguments = "-scanbus";
			cdrecord.Start();
			
			StringCollection drives = new StringCollection();

			string Line;
			Regex rCDRom = new Regex("CD-ROM", RegexOptions.IgnoreCase);
			
			// read info, removing non cdrom lines, and cdrom lines without ids and drive information
			while((Line = cdrecord.StandardOutput.ReadLine()) != null)
			{
				if(rCDRom.IsMatch(Line))
				{
					// Example: for "\t0,1,0\t...", the first tab is at 0, so start becomes 1 and
					// end is 6. Substring(1, 5) gives "0,1,0".
					int start = Line.IndexOf('\t', 0);
					int end = -1;
					if (start > -1)
						end = Line.IndexOf('\t', ++start);
					if (end > -1)
					{
						scsiIDs.Add(Line.Substring(start, end - start));
						drives.Add(Line);
					}
				}
			}

			// use info for id's to see if drives are writable and remove unwritable ones
			// empty cdrom drives are included because dvd burners show up as unwritable
			for(int x = 0; x < scsiIDs.Count; x++)
			{
				// Removing the same index from both collections keeps them aligned, and x-- makes
				// the item that shifted into slot x get checked next.
				if(!IsBurner(scsiIDs[x]))
				{
					scsiIDs.RemoveAt(x);
					drives.RemoveAt(x);
					x--;
				}
				else
				{
					// Reduces the line to its first quoted word plus the next quoted field.
					// Example: "'ACME ' 'CDRW X ' ..." becomes "ACME" and then "ACME CDRW X ",
					// keeping the field's trailing padding.
					string szReview = drives[x];
					int begin = szReview.IndexOf("'", 0);
					int endd = -1;
					
					if (begin > -1)
						endd = szReview.IndexOf(" ", ++begin);
					if (endd > -1)
					{
						drives[x] = szReview.Substring(begin, endd - begin);

						begin = szReview.IndexOf("' '",endd);
						endd = -1;
						if(begin > -1)
						{
							begin = begin +2;
							endd = szReview.IndexOf("' '", ++begin);
						}
						if (endd > -1)
							drives[x] = drives[x] + " " + szReview.Substring(begin, endd - begin);
					}
				}
			}

			this.drives = new string[drives.Count];
			for(int x = 0; x < this.drives.Length; x++)
				this.drives[x] = drives[x];
		}

		/// <summary>
		/// Helper function to determine if drive is a cd-r or cd-rw burner or not
		/// </summary>
		/// <param name="scsiID">SCSI drive id</param>
		/// <returns>True if burner drive, false if not</returns>
		private bool IsBurner(string scsiID)
		{
			cdrecord.StartInfo.Arguments = "-prcap -dev=" + scsiID;
			Regex burnerRegex = new Regex("Does write CD-R media", RegexOptions.IgnoreCase);

			cdrecord.Start();

			string Line;
			bool bBurner = false;
			while((Line = cdrecord.StandardOutput.ReadLine()) != null)
			{
				if(burnerRegex.IsMatch(Line))
				{
					bBurner = true;
					break;
				}
			}
			// The rest of the output is read so that cdrecord is not blocked writing it.
			cdrecord.StandardOutput.ReadToEnd();
			// Waits for exit so the shared Process is not restarted while this run is still alive.
			while(!cdrecord.HasExited)
			{
				System.Threading.Thread.Sleep(10);
			}
			return bBurner;
		}

		/// <summary>
		/// Gets a SCSI id from a drive string
		/// </summary>
		/// <param name="index">Drive index</param>
		/// <returns>SCSI Id</returns>
		private string GetDriveAddress(int index)
		{
			string result = drives[index];
			
			int space = result.IndexOf(' ',1);

			return result.Substring(1, space);
		}
		#endregion Read CD-ROM Information
		
		private string mkisofsPath = Application.StartupPath + "\\mkisofs.exe";
		private string cdrecordPath = Application.StartupPath + "\\cdrecord.exe";

		#region Initiate CD Write
		public void StartBurningProcess(BurnInfo bi)
		{
			// A call made while a burn is running returns without doing anything.
			lock(this)
				if (working)
					return;

			working = true;
			pathList = new CdRecordPathList();
			cancel.Value = false;

			bInfo = bi;
			progUpdate = bi.UpdateInterface;
			progUpdate.CancelProcess += new CancelProcessDelegate(progUpdate_CancelProcess);
			progUpdate.ShowProgressDialog();

			// The work runs off the caller's thread, so this method returns once the dialog is
			// shown.
			Thread startThread = new Thread(new ThreadStart(StartBurnProcess));
			startThread.Start();
		}
		private void StartBurnProcess()
		{
			progUpdate.BeginInvokeMaxUpdate(100, VpoResourceManager.GetString("CreatingDirStruct"));
			CreateDirectoryStructure(bInfo);

			InitProcess();
			cdrecord.StartInfo.FileName = shell;
			// Produces: cmd /c ""mkisofs" ... -volid "name" -path-list "list" | "cdrecord" ...
			// -dev=id -"". mkisofs writes the image to stdout, and the trailing "-" makes cdrecord
			// read it from stdin. bInfo.Drive indexes scsiIDs, which are aligned with the drive
			// list.
			cdrecord.StartInfo.Arguments = SHELLARGS + mkisofsPath + MKISOFSARGS + SanitizeArgument(bInfo.DiscName)
				+ "\" -path-list \"" + pathList.Path + "\" | \"" + cdrecordPath + CDRECORDARGS + scsiIDs[bInfo.Drive] + " -\"";
			cdrecord.EnableRaisingEvents = true;
			cdrecord.Exited += new EventHandler(cdrecord_Exited);
			progress = new CdRecordProgress();
			percentCompleted = 0;
			progress.ProgressUpdate += new CdRecordProgress.ProgressUpdateDelegate(progress_ProgressUpdate);
			progUpdate.BeginInvokeMaxUpdate(100, VpoResourceManager.GetString("WritingFiles"));
			lock(this)
			{
				// If cancel arrived while the structure was being built, the Exited handler is
				// called directly. It resets state and reports the abort without starting any
				// process.
				if (cancel.Value)
				{
					cdrecord_Exited(null, null);
					return;
				}
				cdrecord.Start();
				processStarted = true;
				// Under the lock, so the Exited handler cannot clear cdrecord first.
				progress.HookIntoStream(cdrecord.StandardError);
			}
		}

		/// <summary>
		/// Removes quotes and percent signs, so the disc name cannot close the quoted -volid
		/// argument or be read by cmd as a variable reference.
		/// </summary>
		private static string SanitizeArgument(string value)
		{
			if (value == null)
				return value;
			return value.Replace("\"", "").Replace("%", "");
		}
		#endregion Initiate CD Write
		#region Progress
		private void progress_ProgressUpdate(int percent)
		{
			progUpdate.BeginInvokeProgressUpdate(percentCompleted = percent);
		}
		#endregion Progress
		#region Cancel CD Write
		private void progUpdate_CancelProcess()
		{
			cancel.Value = true;

			lock(this)
			{
				if (processStarted && cdrecord != null)
				{
					progUpdate.BeginInvokeMaxUpdate(100, VpoResourceManager.GetString("Aborting"));
					Process[] processes = Process.GetProcessesByName("mkisofs");
						
					foreach(Process p in processes)
					{
						// Only mkisofs processes started at or after this burn began are killed,
						// which leaves older instances running.
						if (p.StartTime >= cdrecord.StartTime)
							p.Kill();
					}
				}
			}
		}
		#endregion Cancel CD Write
		#region Finish CD Write

		/// <summary>
		/// Runs on the Process's event thread, or on the burn thread when called directly after an
		/// early cancel.
		/// </summary>
		private void cdrecord_Exited(object sender, EventArgs e)
		{
			lock(this)
			{
				cdrecord.Dispose();
				cdrecord = null;
				working = false; 
				processStarted = false;
			}
			pathList.DeletePathList();

			string str = progress.Errors;
			Regex extentsRegex = new Regex("extents written", RegexOptions.IgnoreCase);

			// Success is judged only by "extents written" in the collected stderr. Otherwise the
			// message depends on whether cancel was set.
			if (!extentsRegex.IsMatch(str))
			{
				if (cancel.Value)
					MessageBox.Show(VpoResourceManager.GetString("UserAbort"));
				else
					MessageBox.Show(str, VpoResourceManager.GetString("BurnFailed"),
						MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
				MessageBox.Show(VpoResourceManager.GetString("Success"));
			
			progUpdate.BeginInvokeProcessFinished();

		}
		#endregion Finish CD Write
		public override string ToString()
		{
			return VpoResourceManager.GetString("Cdrecord");
		}

		private StringCollection scsiIDs = new StringCollection();
		private OperationAbort cancel = new OperationAbort();
		private CdRecordPathList pathList;
		private CdRecordProgress progress;
		private Process cdrecord;
		private IProgressUpdate progUpdate;
		private BurnInfo bInfo;
		private string[] drives;
		bool working;
		bool processStarted;
		private int percentCompleted;
		private const string shell = "C:\\Windows\\System32\\cmd.exe";
		/// <summary>
		/// The doubled quote after /c makes cmd strip one outer pair and keep the inner quoted
		/// paths intact. The MKISOFSARGS and CDRECORDARGS pieces open and close quotes to pair with
		/// it.
		/// </summary>
		private const string SHELLARGS = "/c \"\"";
		private const string MKISOFSARGS = "\" -J -joliet-long -R -U -D -graft-points -volid \"";
		private const string CDRECORDARGS = "\" -driveropts=burnfree -eject -gracetime=5 -dev=";
	}
}
