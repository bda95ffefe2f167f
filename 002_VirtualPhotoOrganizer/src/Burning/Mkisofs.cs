/*
 * Builds an ISO image from an album by running mkisofs.exe from the application's folder.
 * StartBurningProcess asks for the destination file on the calling thread, then hands off to
 * StartBurnProcess on a worker thread. The worker prepares the directory structure and path list,
 * starts mkisofs, and feeds its stderr to CdRecordProgress. The Exited handler reports success,
 * failure with the collected errors, or user abort, and then resets state. The fields mkisofs,
 * working and processStarted are touched by the calling thread, the worker, the exit handler and
 * the cancel handler, so they are read and written under lock(this).
 */
using System;
using VirtualPhotoOrganizer.Util;
using VirtualPhotoOrganizer.Photo;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Burning
{
	[IsBurnInterface]
	class Mkisofs : AlbumBurnFileHandler, IBurn
	{
		/// <summary>
		/// The string ends with an opening quote that the escaped volume name fills, and outputFile
		/// supplies the closing quote.
		/// </summary>
		private const string STDARGS = "-J -joliet-long -R -U -graft-points -D -volid \"";
		private CdRecordPathList pathList;
		private CdRecordProgress progress;
		private Process mkisofs;
		private IProgressUpdate progUpdate;
		private string mkisofsPath = Application.StartupPath + @"\mkisofs.exe";
		private OperationAbort cancel = new OperationAbort();
		private BurnInfo bInfo;
		private string outputFile;
		/// <summary>
		/// Set while a run is in progress so that a second StartBurningProcess call returns at
		/// once. Cleared by the exit handler.
		/// </summary>
		private bool working;
		/// <summary>
		/// Tells the exit handler whether ExitCode can be read, and tells the cancel handler
		/// whether there is a process to kill.
		/// </summary>
		private bool processStarted;
		
		public Mkisofs()
		{
		}

		protected override void AddFilesToCompilation(VpoDirectory dir)
		{
			// The cancel flag is checked once per directory on entry. A cancel therefore stops the
			// recursion at the next directory, but the current directory's files are still added.
			if (cancel.Value) return;
			foreach (VpoFile file in dir.Files)
			{
				pathList.AddFile(file);
			}
			foreach (VpoDirectory sub in dir.SubDirectories)
			{
				this.AddFilesToCompilation(sub);
			}
		}

		/// <summary>
		/// Prepares a value for use inside a double-quoted argument. Each quote is escaped, with
		/// any backslashes before it doubled. Trailing backslashes are doubled so they do not
		/// escape the closing quote. Example: a"b becomes a\"b, and x\ becomes x\\. Null gives an
		/// empty string.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			if (value == null) return "";
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			return Regex.Replace(escaped, @"(\\+)$", "$1$1");
		}

		private void StartBurnProcess()
		{
			progUpdate.BeginInvokeMaxUpdate(100, VpoResourceManager.GetString("CreatingDirStruct"));
			
			CreateDirectoryStructure(bInfo);

			mkisofs = new Process();
			mkisofs.StartInfo.UseShellExecute = false;
			mkisofs.StartInfo.RedirectStandardInput = true;
			mkisofs.StartInfo.RedirectStandardOutput = true;
			mkisofs.StartInfo.RedirectStandardError = true;
			mkisofs.StartInfo.CreateNoWindow = true;
			mkisofs.StartInfo.FileName = mkisofsPath;

			// With disc name V, output F and path list P, this gives: -J ... -volid "V" -o "F"
			// -path-list "P".
			mkisofs.StartInfo.Arguments = STDARGS + EscapeArgument(bInfo.DiscName) + outputFile + "\" -path-list \"" + pathList.Path + '"';
			mkisofs.EnableRaisingEvents = true;
			mkisofs.Exited += new System.EventHandler(mkisofs_Exited);

			progress = new CdRecordProgress();
			progress.ProgressUpdate += new CdRecordProgress.ProgressUpdateDelegate(progress_ProgressUpdate);
			
			progUpdate.BeginInvokeMaxUpdate(100, VpoResourceManager.GetString("WritingISO"));
			
			lock (this)
			{
				// If the user cancelled during preparation, the process is never started. The exit
				// handler runs directly with processStarted false, so it reads no ExitCode and
				// shows the abort message.
				if (cancel.Value)
				{
					mkisofs_Exited(null, null);
					return;
				}
				mkisofs.Start();
				processStarted = true;
				// Stderr is read on its own thread until mkisofs closes it; this drains the pipe and
				// feeds progress. Under the lock, so the Exited handler cannot clear mkisofs first.
				progress.HookIntoStream(mkisofs.StandardError);
			}
		}

		public bool IsAvailable
		{
			get
			{
				if (File.Exists(mkisofsPath))
				{
					return true;
				}else return false;
			}
		}

		public string[] GetDrives()
		{
			// Returns one empty entry, because output goes to an ISO file chosen in
			// StartBurningProcess rather than to a drive.
			return new String[] {""};
		}

		public void StartBurningProcess(BurnInfo bi)
		{
			lock (this)
			{
				// don't invoke more than once
				if (working) return;
			}

			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Title = VpoResourceManager.GetString("SelDestFile");
				sfd.Filter = VpoResourceManager.GetString("IsoFiles")+"|*.iso";
				sfd.AddExtension = true;
				sfd.OverwritePrompt = true;
				if (sfd.ShowDialog() == DialogResult.OK)
				{
					// Begins with the quote that closes the -volid value in the argument string
					// built in StartBurnProcess.
					outputFile = "\" -o \"" + sfd.FileName;
				}
				else
				{
					// Without a file nothing starts, and working stays false, so the method can be
					// called again.
					MessageBox.Show(VpoResourceManager.GetString("ValidFile"), "", 
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
			}
			working = true;

			pathList = new CdRecordPathList();
			cancel.Value = false;
			this.bInfo = bi;
			progUpdate = bi.UpdateInterface;
			progUpdate.CancelProcess += new CancelProcessDelegate(progUpdate_CancelProcess);
			progUpdate.ShowProgressDialog();
			// Preparation and the process start run off the calling thread; progress reaches the
			// UI through the BeginInvoke methods.
			Thread t = new Thread(new ThreadStart(this.StartBurnProcess));
			t.Start();
		}

		private void mkisofs_Exited(object sender, EventArgs e)
		{
			bool failed;
			lock (this)
			{
				// A process that was never started has no exit code.
				failed = processStarted && mkisofs.ExitCode != 0;
				mkisofs.Dispose();
				mkisofs = null;
				working = false;
				processStarted = false;
			}
			// The temporary path list is deleted once mkisofs has exited or was skipped.
			pathList.DeletePathList();

			// A failed run shows the collected stderr text. A run killed by the cancel handler
			// also exits nonzero, but shows the abort message because cancel is set.
			if (!cancel.Value && failed)
			{
				MessageBox.Show(progress.Errors, VpoResourceManager.GetString("BurnFailed"),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (!cancel.Value)
			{
				MessageBox.Show(VpoResourceManager.GetString("Success"));
			}		
			else
			{
				MessageBox.Show(VpoResourceManager.GetString("UserAbort"));
			}
			progUpdate.BeginInvokeProcessFinished();
		}

		private void progress_ProgressUpdate(int percent)
		{
			progUpdate.BeginInvokeProgressUpdate(percent);
		}

		private void progUpdate_CancelProcess()
		{
			// The flag is set before taking the lock, so the worker sees it even if the lock is
			// busy, and it skips the start or stops recursing.
			this.cancel.Value = true;
			lock (this)
			{
				// Only a running process is killed. Killing it raises Exited, which reports the
				// abort.
				if (this.processStarted && this.mkisofs != null)
				{
					this.mkisofs.Kill();
				}
			}
		}

		public override string ToString()
		{
			return VpoResourceManager.GetString("Mkisofs");
		}
	}
}
