namespace Updater
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	
	/// <summary>
	/// Wizard form that checks for, downloads and extracts updates.
	/// </summary>
	internal class WizardUpdater : System.Windows.Forms.Form
	{

		#region constant declaration
		private const string EXTRACTING = "Extracting ";
		private const string DOWNLOADING = "Downloading ";
		#endregion

		#region class delegate, callback etc. 
		// delegate for cancelling ongoing operation
		public delegate void CancelOperation();
		#endregion
		
		#region class events
		// event for cancelling ongoing operation
		public event CancelOperation CancelOperationNow;
		#endregion

		#region class private fields

		private System.Windows.Forms.ProgressBar pb1;
		private System.Windows.Forms.Label lbMain;
		private System.Windows.Forms.ListView lvItems;
		private System.Windows.Forms.ColumnHeader colAsm;
		private System.Windows.Forms.ColumnHeader colVersion;
		private System.Windows.Forms.ImageList ilStatus;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Label lbProgress;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.Button bNext;
        private System.Windows.Forms.Label lbAction;
		private System.ComponentModel.IContainer components;

		// bool fields to decide upon status
		private bool Cancel, AllUpdated, Errors, OneFileUpdated;

		// updates checked or not
		private bool UpdateCheckCompleted;

		// pointer to the general class, used to check for updates
		private General GInstance;
		#endregion
		
		#region class constructor

		/// <summary>
		/// Initializes a new instance of the WizardUpdater class.
		/// This is the constructor for this class. The various fields are initialized here.
		/// Location parameter is the win form location. gInst is the General instance
		/// used to check for updates and report their progress.
		/// </summary>
		public WizardUpdater(Point location, General gInst) 
		{
			//
			// Required for Win Form Designer support
			//
			Location = location;
			// Location is assigned before InitializeComponent; StartPosition Manual in the
			// designer keeps that position.
			InitializeComponent();
		    Cancel = false;
			AllUpdated = true;
			Errors = false;
			OneFileUpdated = false;
			UpdateCheckCompleted = false;

            // A failed connection check only shows a message. Construction and the event wiring
            // still go ahead.
            InternetConnection ic = new InternetConnection();
            if (!ic.CheckInternetConnection())
            {
                Messages.ShowErrorMessage("The updater could not connect to the internet");
            }

			CancelOperationNow +=
				new CancelOperation(WizardUpdater_CancelOperationNow);
			GInstance = gInst;
			GInstance.ProgressUpdate +=
				new General.UpdateProgress(GInstance_ProgressUpdate);
		}
		#endregion

		#region event handlers and delegate
		/// <summary>
		/// Fires whenever update check on one file is completed. This method
		/// inserts a ListViewItem in the list box that a file has a new update. The file object is
		/// attached to the list view object as its tag. Changes the progress bar value
		/// </summary>
		private void 
			GInstance_ProgressUpdate(int curr, int max, RemoteFileInfo rInfo)
		{
			// Maximum is set before Value because ProgressBar throws when Value is above Maximum.
			// For example, curr 5 with an old maximum of 3 would fail if Value were set first.
			pb1.Maximum = max;
			pb1.Value = curr;
			if (rInfo.NewVersion)
			{
				ListViewItem lvi = new ListViewItem(rInfo.Name);
                lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, rInfo.Version));
				// PerformUpdate, ExtractFiles and the cancel handler cast this Tag back to
				// RemoteFileInfo, so every row must carry one.
				lvi.Tag = rInfo;
                lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, rInfo.Size));
				// Items start checked, so the user only has to untick what they want to skip.
				lvi.Checked = true;
				lvItems.Items.Add(lvi);
			}
		}

		/// <summary>
		///  Fires when user clicks on cancel button
		/// </summary>
		private void WizardUpdater_CancelOperationNow()
		{
			Cancel = true; // cancel flag set
			RemoteFileInfo rInfo; // object reference to access temp files to be deleted
			// Temp files are cleaned for every listed item, whether checked or not.
			foreach (ListViewItem lvi in lvItems.Items) 
			{
				rInfo = (RemoteFileInfo)lvi.Tag;
				rInfo.CleanUp(); // deletes temp files
			}
			// Application.Exit inside the check's or the download's DoEvents left Mono's
			// Application.Run waiting with no form, so the process ends here, as Messages does.
			Environment.Exit(0); // app closed
		}

		/// <summary>
		/// Informs the user about the status of the updates.
		/// </summary>
		private void InformUserAboutUpdates()
		{
			if(lvItems.Items.Count > 0)
			{
				lbMain.Text = "The wizard has found updates to the following " +
					"products." +
					"\nPlease check those items that you wish to update and " +
					"click Next!";
				// Next stays disabled, as set in the designer, unless at least one update was
				// listed.
				bNext.Enabled = true;
				return;
			}
			Messages.NoUpdateFound();
		}

		/// <summary>
		/// This is the main logic behind the actual update. 
		/// This method goes through each selected items and
		/// calls downloader and updater classes to download and update the file. 
		/// Calls any file replacement methods necessary in the product.
		/// </summary>
		private void PerformUpdate()
		{
			RemoteFileInfo rInfo;
			Downloader dl = new Downloader(this);
			dl.ProgressUpdate +=new Downloader.UpdateProgress(dl_ProgressUpdate);
			// number of downloaded but not extracted files
			int dFiles = 0; 
			// for each item in the list box
			foreach (ListViewItem lvi in lvItems.Items) 
			{
				if (!lvi.Checked) // if file is NOT checked
				{
					AllUpdated = false;
					continue;     // to next file
				}
				// get the remote file information object attached to the list
				// view item
				rInfo = (RemoteFileInfo) lvi.Tag;
				// make any pre update steps necessary
				rInfo.LocalInfo.UpdateInfo.DoPreSteps(); 
				                                         
				lbAction.Text = DOWNLOADING + rInfo.Name;
				// Download the file
				rInfo.Downloaded = dl.DownloadFile(rInfo);
				// if downloaded
				if(rInfo.Downloaded) 
				{
					// verify version by checking HASH
					rInfo.Downloaded = rInfo.VerifyHash(); 
				}
				// if downloaded and the hash matches
				if(rInfo.Downloaded) 
				{
					// Image index 0 marks success and 1 marks failure in ilStatus.
					lvi.ImageIndex = 0;
					dFiles++;              // increse number of files to be extracted
				}
				else // download or hash check failed
				{
					lvi.ImageIndex = 1;
					Errors = true;
				}
				// let other threads to run
				Application.DoEvents();    
				if (Cancel)
				{
					// Returning here skips extraction and UpdateCompleted, so no summary is shown.
					return;
				}
			}
			lbProgress.Text = "";
			// The handler is removed before extraction because the progress bar is reused for the
			// file count.
			dl.ProgressUpdate -=  new Downloader.UpdateProgress(dl_ProgressUpdate);
			// extracting starts
			ExtractFiles(dFiles);  
		}

		/// <summary>
        /// This function is used to extract the downloaded zip file.
        /// It loops through the file list and sets the progress bar
        /// to the max number of files to be extracted. Then moves one
        /// file at a time: Change the label to extracting name_of_the_file.
        /// Unzips one file and calls the plug in functions.
		/// </summary>
		/// <param name="total"> how many files are to be extracted</param>
		private void ExtractFiles(int total)
		{
			// Set Progress bar to default start value
			pb1.Value = 0;
			// Set to be extracted File numbers as maximum 
			pb1.Maximum = total;
			RemoteFileInfo rInfo;

			foreach (ListViewItem lvi in lvItems.Items) // for each file
			{
			    // Checked items whose download failed still pass this test. The Downloaded check
			    // below keeps them from being extracted.
			    if(lvi.Checked) // if we downloaded it
			    {
			        rInfo = (RemoteFileInfo) lvi.Tag;

                    // update status with extracting msg
                    lbAction.Text = EXTRACTING + rInfo.Name; 

                    // extract the file if it was downloaded and its hash matched
                    if (!rInfo.Downloaded || !rInfo.ExtractFile())    
                    {
                        lvi.ImageIndex = 1;
                        Errors = true;
                    }
                    else
                    {
                        // A single successful extraction is enough to suppress the no-files
                        // messages.
                        OneFileUpdated = true;
                        // The file's own post steps run before the UpdateInfo post steps.
                        rInfo.DoPostSteps();
                        rInfo.LocalInfo.UpdateInfo.DoPostSteps();
                        // update progress bar for extracted file
                        pb1.Value += 1;
                    }
                    // clean up the temp files.
			        rInfo.CleanUp();
                    // let other threads to run
                    Application.DoEvents();
				    // Cancel is checked after cleanup, so the current item's temp files are always
				    // removed first.
				    if (Cancel)
				    {
					    return;
				    }
			    }
			}
			// indicate that update has completed, any error is indicated if exists
			UpdateCompleted();
		}

		/// <summary>
		/// Informs the client that update is completed
		/// </summary>
		private void UpdateCompleted()
		{
			// These checks are independent, so one run can show several messages. For example, if
			// every download fails and one item is unticked, the user sees the error,
			// done-with-errors, no-files, not-all and done messages.
			if (Errors && (!OneFileUpdated))
			{
				Messages.ShowErrorMessage("");
			}
			// some of the downloads or extracts failed
			if (Errors)
			{
				Messages.ShowUpdateDoneWithErrors();
			}
			// no files were updated
			if (!OneFileUpdated)
			{
				Messages.ShowNoFilesUpdated();
			}
			// not all updates were selected, this info is supplied
			if(!AllUpdated)
			{
				Messages.ShowUpdateDoneButNotAllFiles();
			}
			Messages.ShowUpdateDone();
		}
		#endregion

		#region downloader class event delegate
		/// <summary>
		/// This is the callback for the download progress event. This is called
		/// everytime some data is received.
		/// </summary>
		/// <param name="downloaded">Number of bytes downloaded</param>
		/// <param name="fSize">Full file size of the file being downloaded</param>
		/// <param name="dlStr">Display value of the bytes that are already downloaded.</param>
		/// <param name="fSizeStr">Display value of the file size.</param>
		private void dl_ProgressUpdate(int downloaded, int fSize, string  dlStr, string fSizeStr)
		{
            // Set the maximum size of the progress bar (the
            // start is already set to the default value 0 by now)
            pb1.Maximum = fSize;

            // Set the display for downloaded bytes
            pb1.Value = downloaded;

            // Both strings come already formatted from the downloader.
            lbProgress.Text = dlStr + " / " + fSizeStr;

		}
		#endregion

		#region ovveride methods
		/// <summary>
			/// Clean up any resources being used.
			/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion


		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Win Form Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WizardUpdater));
			this.pb1 = new System.Windows.Forms.ProgressBar();
			this.lbMain = new System.Windows.Forms.Label();
			this.lvItems = new System.Windows.Forms.ListView();
			this.colAsm = new System.Windows.Forms.ColumnHeader();
			this.colVersion = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.ilStatus = new System.Windows.Forms.ImageList(this.components);
			this.bCancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.bNext = new System.Windows.Forms.Button();
			this.lbProgress = new System.Windows.Forms.Label();
			this.lbAction = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pb1
			// 
			this.pb1.Location = new System.Drawing.Point(24, 192);
			this.pb1.Name = "pb1";
			this.pb1.Size = new System.Drawing.Size(328, 23);
			this.pb1.Step = 1;
			this.pb1.TabIndex = 0;
			// 
			// lbMain
			// 
			this.lbMain.Location = new System.Drawing.Point(16, 16);
			this.lbMain.Name = "lbMain";
			this.lbMain.Size = new System.Drawing.Size(344, 40);
			this.lbMain.TabIndex = 1;
			this.lbMain.Text = "Updater is now checking for a new version of your product";
			// 
			// lvItems
			// 
			this.lvItems.CheckBoxes = true;
			this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.colAsm,
																					  this.colVersion,
																					  this.colSize});
			this.lvItems.FullRowSelect = true;
			this.lvItems.Location = new System.Drawing.Point(32, 56);
			this.lvItems.MultiSelect = false;
			this.lvItems.Name = "lvItems";
			this.lvItems.Size = new System.Drawing.Size(312, 104);
			this.lvItems.SmallImageList = this.ilStatus;
			this.lvItems.TabIndex = 2;
			this.lvItems.View = System.Windows.Forms.View.Details;
			// 
			// colAsm
			// 
			this.colAsm.Text = "Name";
			this.colAsm.Width = 178;
			// 
			// colVersion
			// 
			this.colVersion.Text = "Version";
			this.colVersion.Width = 67;
			// 
			// colSize
			// 
			this.colSize.Text = "Size";
			this.colSize.Width = 63;
			// 
			// ilStatus
			// 
			this.ilStatus.ImageSize = new System.Drawing.Size(16, 16);
			this.ilStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilStatus.ImageStream")));
			this.ilStatus.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// bCancel
			// 
			this.bCancel.BackColor = System.Drawing.SystemColors.Control;
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bCancel.Location = new System.Drawing.Point(280, 234);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 3;
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.bNext);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 226);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(376, 40);
			this.panel1.TabIndex = 4;
			// 
			// bNext
			// 
			this.bNext.Enabled = false;
			this.bNext.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bNext.Location = new System.Drawing.Point(192, 8);
			this.bNext.Name = "bNext";
			this.bNext.TabIndex = 3;
			this.bNext.Text = "Next >";
			this.bNext.Click += new System.EventHandler(this.bNext_Click);
			// 
			// lbProgress
			// 
			this.lbProgress.Location = new System.Drawing.Point(192, 176);
			this.lbProgress.Name = "lbProgress";
			this.lbProgress.Size = new System.Drawing.Size(160, 16);
			this.lbProgress.TabIndex = 5;
			this.lbProgress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lbAction
			// 
			this.lbAction.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lbAction.Location = new System.Drawing.Point(13, 168);
			this.lbAction.Name = "lbAction";
			this.lbAction.Size = new System.Drawing.Size(179, 24);
			this.lbAction.TabIndex = 6;
			this.lbAction.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// WizardUpdater
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(376, 266);
			this.Controls.Add(this.lbAction);
			this.Controls.Add(this.lbProgress);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.lvItems);
			this.Controls.Add(this.lbMain);
			this.Controls.Add(this.pb1);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardUpdater";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Updating ...";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.WizardUpdater_Closing);
			this.Activated += new System.EventHandler(this.WizardUpdater_Activated);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		#region windows form events and delegates

		/// <summary>
		/// The form controlbox event delegates. WHenever user clicks on [x] cancels
		/// the operation. 
		/// </summary>
		private void WizardUpdater_Closing(object sender, 
			System.ComponentModel.CancelEventArgs e)
		{
			if (Messages.AbortUpdate())
			{
				CancelOperationNow();
			}
			else
				e.Cancel = true;
		}

		/// <summary>
		/// This is the event handler for windows form Cancel button 
		/// click.
		/// </summary>
		private void bCancel_Click(object sender, System.EventArgs e)
		{
			if (Messages.AbortUpdate())
			{
				CancelOperationNow();
			}
		}

		/// <summary>
		/// The next button handler. 
		/// </summary>
		private void bNext_Click(object sender, System.EventArgs e)
		{
			// Next starts the update once: its DoEvents would let a second click run it again
			bNext.Enabled = false;
			// call to downloader and the extracter plugin
			PerformUpdate();
		}

		/// <summary>
		/// The activated event handler for the windows form. 
		/// </summary>
		private void WizardUpdater_Activated(object sender, System.EventArgs e)
		{
			// if we have alredy checked for updates, return
			// this is for eliminating duplicates
			if (UpdateCheckCompleted)
			{
				return;
			}
			
			// The flag is set before the check runs because Activated fires every time the form
			// regains focus. A message box or focus change during CheckForUpdates would otherwise
			// start a second check and add duplicate list rows.
			UpdateCheckCompleted = true;
			lbAction.Text = "Checking for updates...";
			// Update info is gathered
			GInstance.CheckForUpdates(this, true);
			// Progress bar is reset
			pb1.Value = 0;
			lbAction.Text = "";
			// User is informed by asking whether to update or not
			InformUserAboutUpdates();
		}	
		#endregion
	}
}
