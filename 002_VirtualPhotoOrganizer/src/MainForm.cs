/*
 * Builds the main window and keeps the albums pane and photos pane in step. The constructor
 * applies the saved window size, maximized state, pane width and tooltip state, subscribes to the
 * static clipboard events (Dispose unsubscribes them) and loads the translated captions. Album
 * events from the albums pane are forwarded to the photos pane, and most menu items pass straight
 * to one of the two panes. Load opens a requested album file. Shown starts the splash-closing
 * timer and a background update check that hands its result back to the UI thread with
 * BeginInvoke. Closing writes the size, state and pane width back to the settings and saves them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer
{
	/// <summary>
	/// The main window: the albums pane on the left, a splitter, the photos pane, a status bar
	/// and the main menu that reaches every job.
	/// </summary>
	internal class MainForm : System.Windows.Forms.Form
	{
		private AlbumsPane albumsPane;
		private System.Windows.Forms.Splitter splitter;
		private PhotosPane photosPane;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel sbpProgress;
		private System.Windows.Forms.StatusBarPanel sbpClipboard;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem miAlbum;
		private System.Windows.Forms.MenuItem miAddAlbum;
		private System.Windows.Forms.MenuItem miAddPhotos;
		private System.Windows.Forms.MenuItem miFiles;
		private System.Windows.Forms.MenuItem miFolder;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miUp;
		private System.Windows.Forms.MenuItem miDown;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miExpAll;
		private System.Windows.Forms.MenuItem miColAll;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miDel;
		private System.Windows.Forms.MenuItem miRen;
		private System.Windows.Forms.MenuItem miRenFile;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem miProp;
		private System.Windows.Forms.MenuItem miExportHTML;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miPhotos;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miCut;
		private System.Windows.Forms.MenuItem miPaste;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem miDelPhotos;
		private System.Windows.Forms.MenuItem miRenPhoto;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem miPInfo;
		private System.Windows.Forms.MenuItem miPrint;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem miSlideShow;
		private System.Windows.Forms.MenuItem miEditor;
		private System.Windows.Forms.MenuItem miTools;
		private System.Windows.Forms.MenuItem miSearch;
		private System.Windows.Forms.MenuItem miBurn;
		private System.Windows.Forms.Timer tSplash;
		/// <summary>
		/// Counts checks for the splash screen while it is not yet up; tSplash_Tick gives up once
		/// it passes 100, which is about ten seconds at the 100 ms interval.
		/// </summary>
		int splashWait;
		/// <summary>
		/// The shared settings object from XmlHandler; the constructor reads it and
		/// MainForm_Closing writes it back and saves it.
		/// </summary>
		Settings settings;
		/// <summary>
		/// Format string for the clipboard panel, with {0} for the item count; LoadStrings sets it.
		/// </summary>
		string LsClipboard;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A .vpoa file to open in the albums tree once the window has loaded, or null.
		/// </summary>
		internal string AlbumFileToOpen;

		public MainForm()
		{
			InitializeComponent();

			// Width and Height are set before the window is maximized, so a maximized window still
			// restores to the saved normal size; MainForm_Closing saves the size only in the
			// Normal state, to match.
			settings = XmlHandler.VpoSettings;
			this.Icon = VpoResourceManager.GetAppIcon();
			this.Width = settings.MainWidth;
			this.Height = settings.MainHeight;
			if(settings.MainMaximized)
				this.WindowState = FormWindowState.Maximized;
			// The albums pane is docked to the left, so its width is the splitter position;
			// MainForm_Closing saves it back to APSplitPos.
			this.albumsPane.Width = settings.APSplitPos;
			this.albumsPane.UpdateToolTipState(settings.ShowQuickAlbumInfo);

			// Both clipboard events are raised with no null check; they are detached on Dispose.
			VPOClipboard.ProgressUpdate += new VPOClipboard.UpdateProgress(VPOClipboard_ProgressUpdate);
			VPOClipboard.ClipboardChanged += new VPOClipboard.ChangedClipb(VPOClipboard_ClipboardChanged);

			// Replaces the English captions set by the designer; because it is public, it can be
			// called again to re-read every caption.
			LoadStrings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Removing a new delegate instance works because delegate equality compares target
				// and method. Without this, the static events would keep this form reachable and
				// keep calling it after it is disposed.
				VPOClipboard.ProgressUpdate -= new VPOClipboard.UpdateProgress(VPOClipboard_ProgressUpdate);
				VPOClipboard.ClipboardChanged -= new VPOClipboard.ChangedClipb(VPOClipboard_ClipboardChanged);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The albums pane on the left
		/// </summary>
		internal AlbumsPane AlbumsPane
		{
			get
			{
				return albumsPane;
			}
		}

		/// <summary>
		/// The photos pane beside the albums pane
		/// </summary>
		internal PhotosPane PhotosPane
		{
			get
			{
				return photosPane;
			}
		}

		/// <summary>
		/// Load in translated strings
		/// </summary>
		public void LoadStrings()
		{
			// Used by VPOClipboard_ClipboardChanged as the format for the clipboard count.
			LsClipboard = VpoResourceManager.GetString("ClipboardCount");

			this.miAlbum.Text = VpoResourceManager.GetString("Album");
			this.miAddAlbum.Text = VpoResourceManager.GetString("AddAlbum");
			this.miAddPhotos.Text = VpoResourceManager.GetString("AddPhotos");
			this.miFiles.Text = VpoResourceManager.GetString("File");
			this.miFolder.Text = VpoResourceManager.GetString("FromFol");
			this.miUp.Text = VpoResourceManager.GetString("MoveUp");
			this.miDown.Text = VpoResourceManager.GetString("MoveDown");
			this.miExpAll.Text = VpoResourceManager.GetString("ExpandAll");
			this.miColAll.Text = VpoResourceManager.GetString("CollapseAll");
			this.miDel.Text = VpoResourceManager.GetString("Delete");
			this.miRen.Text = VpoResourceManager.GetString("Rename");
			this.miRenFile.Text = VpoResourceManager.GetString("RenAlbFileFol");
			this.miProp.Text = VpoResourceManager.GetString("Properties");
			this.miExportHTML.Text = VpoResourceManager.GetString("ExportHTML");
			this.miExit.Text = VpoResourceManager.GetString("Exit");
			this.miPhotos.Text = VpoResourceManager.GetString("Photos");
			this.miCopy.Text = VpoResourceManager.GetString("Copy");
			this.miCut.Text = VpoResourceManager.GetString("Cut");
			this.miPaste.Text = VpoResourceManager.GetString("Paste");
			this.miDelPhotos.Text = VpoResourceManager.GetString("Delete");
			this.miRenPhoto.Text = VpoResourceManager.GetString("Rename");
			this.miPInfo.Text = VpoResourceManager.GetString("PInfo");
			this.miPrint.Text = VpoResourceManager.GetString("Print");
			this.miSlideShow.Text = VpoResourceManager.GetString("SlideShow");
			this.miEditor.Text = VpoResourceManager.GetString("OpenInEditor");
			this.miTools.Text = VpoResourceManager.GetString("Tools");
			this.miSearch.Text = VpoResourceManager.GetString("Search");
			this.miBurn.Text = VpoResourceManager.GetString("BurnTitle");
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.albumsPane = new VirtualPhotoOrganizer.Controls.AlbumsPane();
			this.splitter = new System.Windows.Forms.Splitter();
			this.photosPane = new VirtualPhotoOrganizer.Controls.PhotosPane();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.sbpProgress = new System.Windows.Forms.StatusBarPanel();
			this.sbpClipboard = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miAlbum = new System.Windows.Forms.MenuItem();
			this.miAddAlbum = new System.Windows.Forms.MenuItem();
			this.miAddPhotos = new System.Windows.Forms.MenuItem();
			this.miFiles = new System.Windows.Forms.MenuItem();
			this.miFolder = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miUp = new System.Windows.Forms.MenuItem();
			this.miDown = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miExpAll = new System.Windows.Forms.MenuItem();
			this.miColAll = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miDel = new System.Windows.Forms.MenuItem();
			this.miRen = new System.Windows.Forms.MenuItem();
			this.miRenFile = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miProp = new System.Windows.Forms.MenuItem();
			this.miExportHTML = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.miPhotos = new System.Windows.Forms.MenuItem();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.miCut = new System.Windows.Forms.MenuItem();
			this.miPaste = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miDelPhotos = new System.Windows.Forms.MenuItem();
			this.miRenPhoto = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.miPInfo = new System.Windows.Forms.MenuItem();
			this.miPrint = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.miSlideShow = new System.Windows.Forms.MenuItem();
			this.miEditor = new System.Windows.Forms.MenuItem();
			this.miTools = new System.Windows.Forms.MenuItem();
			this.miSearch = new System.Windows.Forms.MenuItem();
			this.miBurn = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpClipboard)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miAlbum,
																					 this.miPhotos,
																					 this.miTools});
			// 
			// miAlbum
			// 
			this.miAlbum.Index = 0;
			this.miAlbum.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.miAddAlbum,
																					this.miAddPhotos,
																					this.menuItem1,
																					this.miUp,
																					this.miDown,
																					this.menuItem2,
																					this.miExpAll,
																					this.miColAll,
																					this.menuItem3,
																					this.miDel,
																					this.miRen,
																					this.miRenFile,
																					this.menuItem4,
																					this.miProp,
																					this.miExportHTML,
																					this.menuItem5,
																					this.miExit});
			this.miAlbum.Text = "Album";
			this.miAlbum.Popup += new System.EventHandler(this.miAlbum_Popup);
			// 
			// miAddAlbum
			// 
			this.miAddAlbum.Index = 0;
			this.miAddAlbum.Text = "Add Album";
			this.miAddAlbum.Click += new System.EventHandler(this.miAddAlbum_Click);
			// 
			// miAddPhotos
			// 
			this.miAddPhotos.Index = 1;
			this.miAddPhotos.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miFiles,
																						this.miFolder});
			this.miAddPhotos.Text = "Add Photos";
			// 
			// miFiles
			// 
			this.miFiles.Index = 0;
			this.miFiles.Text = "From File";
			this.miFiles.Click += new System.EventHandler(this.miFiles_Click);
			// 
			// miFolder
			// 
			this.miFolder.Index = 1;
			this.miFolder.Text = "From Folder";
			this.miFolder.Click += new System.EventHandler(this.miFolder_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "-";
			// 
			// miUp
			// 
			this.miUp.Index = 3;
			this.miUp.Text = "Move up";
			this.miUp.Click += new System.EventHandler(this.miUp_Click);
			// 
			// miDown
			// 
			this.miDown.Index = 4;
			this.miDown.Text = "Move down";
			this.miDown.Click += new System.EventHandler(this.miDown_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 5;
			this.menuItem2.Text = "-";
			// 
			// miExpAll
			// 
			this.miExpAll.Index = 6;
			this.miExpAll.Text = "Expand all";
			this.miExpAll.Click += new System.EventHandler(this.miExpAll_Click);
			// 
			// miColAll
			// 
			this.miColAll.Index = 7;
			this.miColAll.Text = "Collapse all";
			this.miColAll.Click += new System.EventHandler(this.miColAll_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 8;
			this.menuItem3.Text = "-";
			// 
			// miDel
			// 
			this.miDel.Index = 9;
			this.miDel.Text = "Delete";
			this.miDel.Click += new System.EventHandler(this.miDel_Click);
			// 
			// miRen
			// 
			this.miRen.Index = 10;
			this.miRen.Text = "Rename";
			this.miRen.Click += new System.EventHandler(this.miRen_Click);
			// 
			// miRenFile
			// 
			this.miRenFile.Index = 11;
			this.miRenFile.Text = "Rename album file/folder";
			this.miRenFile.Click += new System.EventHandler(this.miRenFile_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 12;
			this.menuItem4.Text = "-";
			// 
			// miProp
			// 
			this.miProp.Index = 13;
			this.miProp.Text = "Properties";
			this.miProp.Click += new System.EventHandler(this.miProp_Click);
			// 
			// miExportHTML
			// 
			this.miExportHTML.Index = 14;
			this.miExportHTML.Text = "Export to HTML";
			this.miExportHTML.Click += new System.EventHandler(this.miExportHTML_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 15;
			this.menuItem5.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 16;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// miPhotos
			// 
			this.miPhotos.Index = 1;
			this.miPhotos.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miCopy,
																					 this.miCut,
																					 this.miPaste,
																					 this.menuItem6,
																					 this.miDelPhotos,
																					 this.miRenPhoto,
																					 this.menuItem7,
																					 this.miPInfo,
																					 this.miPrint,
																					 this.menuItem8,
																					 this.miSlideShow,
																					 this.miEditor});
			this.miPhotos.Text = "Photos";
			// 
			// miCopy
			// 
			this.miCopy.Index = 0;
			this.miCopy.Text = "Copy";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miCut
			// 
			this.miCut.Index = 1;
			this.miCut.Text = "Cut";
			this.miCut.Click += new System.EventHandler(this.miCut_Click);
			// 
			// miPaste
			// 
			this.miPaste.Index = 2;
			this.miPaste.Text = "Paste";
			this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// miDelPhotos
			// 
			this.miDelPhotos.Index = 4;
			this.miDelPhotos.Text = "Delete";
			this.miDelPhotos.Click += new System.EventHandler(this.miDelPhotos_Click);
			// 
			// miRenPhoto
			// 
			this.miRenPhoto.Index = 5;
			this.miRenPhoto.Text = "Rename";
			this.miRenPhoto.Click += new System.EventHandler(this.miRenPhoto_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 6;
			this.menuItem7.Text = "-";
			// 
			// miPInfo
			// 
			this.miPInfo.Index = 7;
			this.miPInfo.Text = "Photo info";
			this.miPInfo.Click += new System.EventHandler(this.miPInfo_Click);
			// 
			// miPrint
			// 
			this.miPrint.Index = 8;
			this.miPrint.Text = "Print";
			this.miPrint.Click += new System.EventHandler(this.miPrint_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 9;
			this.menuItem8.Text = "-";
			// 
			// miSlideShow
			// 
			this.miSlideShow.Index = 10;
			this.miSlideShow.Text = "Slide show";
			this.miSlideShow.Click += new System.EventHandler(this.miSlideShow_Click);
			// 
			// miEditor
			// 
			this.miEditor.Index = 11;
			this.miEditor.Text = "Open in editor";
			this.miEditor.Click += new System.EventHandler(this.miEditor_Click);
			// 
			// miTools
			// 
			this.miTools.Index = 2;
			this.miTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.miSearch,
																					this.miBurn});
			this.miTools.Text = "Tools";
			// 
			// miSearch
			// 
			this.miSearch.Index = 0;
			this.miSearch.Text = "Search";
			this.miSearch.Click += new System.EventHandler(this.miSearch_Click);
			// 
			// miBurn
			// 
			this.miBurn.Index = 1;
			this.miBurn.Text = "Burn on CD/DVD";
			this.miBurn.Click += new System.EventHandler(this.miBurn_Click);
			// 
			// albumsPane
			// 
			this.albumsPane.Dock = System.Windows.Forms.DockStyle.Left;
			this.albumsPane.Location = new System.Drawing.Point(0, 0);
			this.albumsPane.Name = "albumsPane";
			this.albumsPane.Size = new System.Drawing.Size(208, 574);
			this.albumsPane.TabIndex = 0;
			this.albumsPane.OpenAlbum += new VirtualPhotoOrganizer.Controls.AlbumsPane.AlbumOpen(this.albumsPane_OpenAlbum);
			this.albumsPane.AddedPhotos += new VirtualPhotoOrganizer.Controls.AlbumsPane.AddPhotos(this.albumsPane_AddedPhotos);
			this.albumsPane.AlbumNameChanged += new VirtualPhotoOrganizer.Controls.AlbumsPane.AlbumNameChange(this.albumsPane_AlbumNameChanged);
			this.albumsPane.AlbumDeleted += new VirtualPhotoOrganizer.Controls.AlbumsPane.AlbumDelete(this.albumsPane_AlbumDeleted);
			this.albumsPane.PhotosEnter += new VirtualPhotoOrganizer.Controls.AlbumsPane.EnterPhotos(this.albumsPane_PhotosEnter);
			this.albumsPane.PhotosDropped += new VirtualPhotoOrganizer.Controls.AlbumsPane.DropPhotos(this.albumsPane_PhotosDropped);
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(208, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(4, 574);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;
			// 
			// photosPane
			// 
			this.photosPane.Dock = System.Windows.Forms.DockStyle.Fill;
			this.photosPane.Location = new System.Drawing.Point(212, 0);
			this.photosPane.Name = "photosPane";
			this.photosPane.Size = new System.Drawing.Size(540, 574);
			this.photosPane.TabIndex = 2;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 574);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbpProgress,
																						 this.sbpClipboard});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(752, 22);
			this.statusBar.TabIndex = 3;
			// 
			// sbpProgress
			// 
			this.sbpProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			// 
			// sbpClipboard
			// 
			this.sbpClipboard.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(752, 596);
			this.Controls.Add(this.photosPane);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.albumsPane);
			this.Controls.Add(this.statusBar);
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Virtual Photo Organizer";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpClipboard)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			if(AlbumFileToOpen != null)
			{
				// Runs before the window is first shown, so the album is already in the tree when
				// the window appears.
				this.albumsPane.OpenAlbumFromFile(new Album(AlbumFileToOpen));
			}
		}

		private void MainForm_Shown(object sender, System.EventArgs e)
		{
			if(settings.ShowSplashScreen)
			{
				// The splash comes up on its own thread and may not be there yet.
				splashWait = 0;
				tSplash = new System.Windows.Forms.Timer();
				tSplash.Interval = 100;
				tSplash.Tick += new EventHandler(tSplash_Tick);
				tSplash.Start();
				// One immediate check means a splash that is already up closes without waiting for
				// the first 100 ms tick.
				tSplash_Tick(null, EventArgs.Empty);
			}

			if(settings.CheckForUpdates)
			{
				Thread t = new Thread(new ThreadStart(CheckForUpdates));
				// A background thread does not keep the process alive, so closing the window
				// during a slow check still ends the program.
				t.IsBackground = true;
				t.Name = "UpdateCheck";
				t.Start();
			}
		}

		/// <summary>
		/// Closes the splash screen once it is up (waits at most ten seconds)
		/// </summary>
		private void tSplash_Tick(object sender, System.EventArgs e)
		{
			SplashScrn splash = SplashScrn.SplashScreen;
			// The || short-circuits, so splashWait only grows while the splash is missing. For
			// example, with no splash at all, the direct call makes it 1, and the 100th timer tick
			// makes it 101 and stops the timer.
			if((splash != null && splash.IsHandleCreated) || ++splashWait > 100)
			{
				tSplash.Stop();
				SplashScrn.CloseSplashScreen(this);
			}
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A minimized or maximized window keeps the last saved normal size, so restoring it
			// later does not reuse a screen-sized or iconic size.
			settings.MainMaximized = this.WindowState == FormWindowState.Maximized;
			if(this.WindowState == FormWindowState.Normal)
			{
				settings.MainWidth = this.Width;
				settings.MainHeight = this.Height;
			}
			settings.APSplitPos = this.albumsPane.Width;
			settings.SaveSettings();
		}

		#region Update check

		/// <summary>
		/// The updater's description of the files to update, beside the exe
		/// </summary>
		internal static string UpdaterXml
		{
			get
			{
				// For example, a startup folder C:\Vpo gives C:\Vpo\Updater.xml.
				return Application.StartupPath + Path.DirectorySeparatorChar + "Updater.xml";
			}
		}

		/// <summary>
		/// Asks the updater whether an update is waiting; runs off the UI thread.
		/// </summary>
		private void CheckForUpdates()
		{
			// Runs on the "UpdateCheck" thread started in MainForm_Shown.
			if(UpdateWaiting(UpdaterXml))
			{
				// The window may have been closed while the updater was asked.
				try
				{
					// The message box must run on the UI thread, so OfferUpdate is posted rather
					// than called here. BeginInvoke throws InvalidOperationException when the
					// window's handle no longer exists.
					this.BeginInvoke(new MethodInvoker(OfferUpdate));
				}
				catch(InvalidOperationException)
				{
				}
			}
		}

		/// <summary>
		/// Whether the updater finds a newer version for a file of its list. A failed check
		/// counts as no update, so the start stays quiet.
		/// </summary>
		/// <param name="updaterXml">The updater's list of files</param>
		internal static bool UpdateWaiting(string updaterXml)
		{
			try
			{
				// Any exception from the updater is caught below and turns into false.
				return new Updater.General().CheckForUpdates(false, updaterXml);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Offers to start Updater.exe beside the exe
		/// </summary>
		private void OfferUpdate()
		{
			if(MessageBox.Show(VpoResourceManager.GetString("UpdateAvailable"),VpoResourceManager.GetString("UpdateTitle"),MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
			{
				StartUpdater();
			}
		}

		/// <summary>
		/// Starts Updater.exe beside the exe; under Mono through the mono runtime
		/// </summary>
		internal static Process StartUpdater()
		{
			string path = Application.StartupPath + Path.DirectorySeparatorChar + "Updater.exe";
			// Type.GetType("Mono.Runtime") is non-null only under Mono. There the exe is run
			// through the mono command, with its path quoted so that spaces in the path survive.
			if(Type.GetType("Mono.Runtime") != null)
				return Process.Start("mono", "\"" + path + "\"");
			return Process.Start(path);
		}

		#endregion

		#region Albums pane events

		private void albumsPane_OpenAlbum(Album a)
		{
			photosPane.OpenAlbum(a);
		}

		private void albumsPane_AddedPhotos(Album a)
		{
			photosPane.RefreshAlbum(a);
		}

		private void albumsPane_AlbumNameChanged(Album a)
		{
			photosPane.RefreshAlbum(a);
		}

		private void albumsPane_AlbumDeleted(Album a)
		{
			photosPane.CloseAlbum(a);
		}

		private void albumsPane_PhotosEnter()
		{
			photosPane.EnterPhotos();
		}

		private void albumsPane_PhotosDropped(Album a)
		{
			photosPane.RefreshAlbum(a);
		}

		#endregion

		#region Clipboard events

		private void VPOClipboard_ProgressUpdate(string action, int pos, int max)
		{
			if(this.InvokeRequired)
			{
				// Events from a worker thread are re-posted to the UI thread with the same
				// arguments. BeginInvoke does not wait, so the thread raising the event is not
				// held up by the status bar.
				this.BeginInvoke(new VPOClipboard.UpdateProgress(VPOClipboard_ProgressUpdate),new object[]{action,pos,max});
				return;
			}
			// An empty action ends the progress display.
			if(action == null || action == "")
				this.sbpProgress.Text = "";
			else
				this.sbpProgress.Text = String.Format("{0} {1}/{2}",action,pos,max);
		}

		private void VPOClipboard_ClipboardChanged(int count)
		{
			if(this.InvokeRequired)
			{
				this.BeginInvoke(new VPOClipboard.ChangedClipb(VPOClipboard_ClipboardChanged),new object[]{count});
				return;
			}
			// A count of 0 clears the panel; a count of 5 puts 5 into the translated format
			// string.
			this.sbpClipboard.Text = count > 0 ? String.Format(LsClipboard,count) : "";
		}

		#endregion

		#region Album menu

		/// <summary>
		/// Popup runs each time the Album menu opens, so the enabled states follow the current
		/// selection; Add album, Expand all, Collapse all and Exit stay enabled.
		/// </summary>
		private void miAlbum_Popup(object sender, System.EventArgs e)
		{
			// As in the albums pane's context menu, the album items need a selected album.
			bool sel = this.albumsPane.SelectedAlbum != null;
			miAddPhotos.Enabled = sel;
			miUp.Enabled = sel;
			miDown.Enabled = sel;
			miDel.Enabled = sel;
			miRen.Enabled = sel;
			miRenFile.Enabled = sel;
			miProp.Enabled = sel;
			miExportHTML.Enabled = sel;
		}

		private void miAddAlbum_Click(object sender, System.EventArgs e)
		{
			albumsPane.AddAlbum();
		}

		private void miFiles_Click(object sender, System.EventArgs e)
		{
			albumsPane.AddPhotosFromFiles();
		}

		private void miFolder_Click(object sender, System.EventArgs e)
		{
			albumsPane.AddPhotosFromFolder();
		}

		private void miUp_Click(object sender, System.EventArgs e)
		{
			albumsPane.MoveUp();
		}

		private void miDown_Click(object sender, System.EventArgs e)
		{
			albumsPane.MoveDown();
		}

		private void miExpAll_Click(object sender, System.EventArgs e)
		{
			// Calls the albums pane's own handler, so the menu bar and the pane's context menu
			// share one code path.
			albumsPane.miExpAll_Click(sender, e);
		}

		private void miColAll_Click(object sender, System.EventArgs e)
		{
			albumsPane.miColAll_Click(sender, e);
		}

		private void miDel_Click(object sender, System.EventArgs e)
		{
			albumsPane.DeleteAlbum();
		}

		private void miRen_Click(object sender, System.EventArgs e)
		{
			albumsPane.RenameAlbum();
		}

		private void miRenFile_Click(object sender, System.EventArgs e)
		{
			albumsPane.miRenFile_Click(sender, e);
		}

		private void miProp_Click(object sender, System.EventArgs e)
		{
			albumsPane.miProp_Click(sender, e);
		}

		private void miExportHTML_Click(object sender, System.EventArgs e)
		{
			// The Popup handler keeps this item disabled when no album is selected, so
			// SelectedAlbum is not null here.
			HtmlExportDialog hed = new HtmlExportDialog(albumsPane.SelectedAlbum);
			hed.ShowDialog(this);
			// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
			// disposed here.
			hed.Dispose();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#endregion

		#region Photos and tools menus

		private void miCopy_Click(object sender, System.EventArgs e)
		{
			photosPane.Copy();
		}

		private void miCut_Click(object sender, System.EventArgs e)
		{
			photosPane.Cut();
		}

		private void miPaste_Click(object sender, System.EventArgs e)
		{
			photosPane.Paste();
		}

		private void miDelPhotos_Click(object sender, System.EventArgs e)
		{
			photosPane.DeletePhotos();
		}

		private void miRenPhoto_Click(object sender, System.EventArgs e)
		{
			photosPane.RenamePhoto();
		}

		private void miPInfo_Click(object sender, System.EventArgs e)
		{
			photosPane.ShowPhotoInfo();
		}

		private void miPrint_Click(object sender, System.EventArgs e)
		{
			photosPane.PrintPhotos();
		}

		private void miSlideShow_Click(object sender, System.EventArgs e)
		{
			photosPane.StartSlideShow();
		}

		private void miEditor_Click(object sender, System.EventArgs e)
		{
			photosPane.EditPhoto();
		}

		private void miSearch_Click(object sender, System.EventArgs e)
		{
			SearchDialog sd = new SearchDialog(albumsPane, photosPane);
			// Modeless, so the main window stays usable while searching; WinForms disposes a
			// modeless form when the user closes it.
			sd.Show();
		}

		private void miBurn_Click(object sender, System.EventArgs e)
		{
			// With no burn interface the dialog says so and closes itself in its constructor.
			CdBurnDialog dialog = new CdBurnDialog(albumsPane);
			if (!dialog.IsDisposed)
				dialog.ShowDialog();
		}

		#endregion
	}
}
