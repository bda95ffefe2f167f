using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using VirtualPhotoOrganizer.Dialogs;

namespace VirtualPhotoOrganizer.Controls
{
	/// <summary>
	/// Shows the photos of the opened album as thumbnails with their titles.
	/// </summary>
	internal class PhotosPane : System.Windows.Forms.UserControl
	{
		private PaneTitle paneTitle;
		private System.Windows.Forms.ListView lvPhotos;
		private System.Windows.Forms.ImageList ilThumbs;
		private System.Windows.Forms.ToolTip ttPhotoInfo;
		private System.Windows.Forms.ContextMenu contMenu;
		private System.Windows.Forms.MenuItem miEdit;
		private System.Windows.Forms.MenuItem miSlideShow;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miCut;
		private System.Windows.Forms.MenuItem miPaste;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miDel;
		private System.Windows.Forms.MenuItem miRen;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miPrint;
		private System.Windows.Forms.MenuItem miInfo;
		Album CurAlbum;
		PhotosAdder.PhotosAddedDelegate paDel;
		ListViewItem currItem = null;
		string LsPhotos;
		string LsPixels;
		string LsWarning;
		string LsConfirmDel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public PhotosPane()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Every thumbnail is made at the size of the settings, so the list icons share it.
			Settings s = XmlHandler.VpoSettings;
			ilThumbs.ImageSize = new Size(s.ThumbWidth, s.ThumbHeight);
			LoadStrings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The album shown, null when none is open
		/// </summary>
		internal Album Album
		{
			get
			{
				return CurAlbum;
			}
		}

		/// <summary>
		/// The selected photos in the order of the album
		/// </summary>
		internal PhotoCollection SelectedPhotos
		{
			get
			{
				PhotoCollection pc = new PhotoCollection();
				// The same Photo instances as in the album: a cut finds them there again.
				foreach(int i in lvPhotos.SelectedIndices)
				{
					pc.Add(CurAlbum.Photos[i]);
				}
				return pc;
			}
		}

		/// <summary>
		/// Index of the first selected photo, -1 when none is selected
		/// </summary>
		internal int SelectedIndex
		{
			get
			{
				if(lvPhotos.SelectedIndices.Count == 0)
					return -1;
				return lvPhotos.SelectedIndices[0];
			}
		}

		/// <summary>
		/// Load in translated strings
		/// </summary>
		public void LoadStrings()
		{
			LsPhotos = VpoResourceManager.GetString("Photos");
			LsPixels = VpoResourceManager.GetString("Pixels");
			LsWarning = VpoResourceManager.GetString("Warning");
			LsConfirmDel = VpoResourceManager.GetString("ConfirmDelPhotos");

			this.miEdit.Text = VpoResourceManager.GetString("OpenInEditor");
			this.miSlideShow.Text = VpoResourceManager.GetString("SlideShow");
			this.miCopy.Text = VpoResourceManager.GetString("Copy");
			this.miCut.Text = VpoResourceManager.GetString("Cut");
			this.miPaste.Text = VpoResourceManager.GetString("Paste");
			this.miDel.Text = VpoResourceManager.GetString("Delete");
			this.miRen.Text = VpoResourceManager.GetString("Rename");
			this.miPrint.Text = VpoResourceManager.GetString("Print");
			this.miInfo.Text = VpoResourceManager.GetString("PInfo");
			SetTitle();
		}

		/// <summary>
		/// The title shows the album's name, or "Photos" with no album open.
		/// </summary>
		private void SetTitle()
		{
			if(CurAlbum != null)
				this.paneTitle.Text = CurAlbum.AlbumName;
			else
				this.paneTitle.Text = LsPhotos;
		}

		/// <summary>
		/// Shows the photos of an album
		/// </summary>
		/// <param name="a">The album, null shows none</param>
		public void OpenAlbum(Album a)
		{
			CurAlbum = a;
			RefreshPhotos();
		}

		/// <summary>
		/// Shows the photos again when album a is the one shown (photos added or dropped).
		/// </summary>
		public void RefreshAlbum(Album a)
		{
			if(CurAlbum != null && a != null && a.AlbumPath == CurAlbum.AlbumPath)
			{
				CurAlbum = a;
				RefreshPhotos();
			}
		}

		/// <summary>
		/// Clears the pane when album a, which is being deleted, is shown.
		/// </summary>
		public void CloseAlbum(Album a)
		{
			if(CurAlbum != null && a.AlbumPath == CurAlbum.AlbumPath)
			{
				OpenAlbum(null);
			}
		}

		/// <summary>
		/// Rebuilds the list from the album's photos and their thumbnail files.
		/// </summary>
		public void RefreshPhotos()
		{
			lvPhotos.BeginUpdate();
			lvPhotos.Items.Clear();
			currItem = null;
			ilThumbs.Images.Clear();

			if(CurAlbum != null)
			{
				int i = 0;
				foreach(Photo.Photo p in CurAlbum.Photos)
				{
					ilThumbs.Images.Add(LoadThumbnail(p.Thumbnail));
					lvPhotos.Items.Add(new ListViewItem(p.Title, i++));
				}
			}
			lvPhotos.EndUpdate();
			SetTitle();
		}

		/// <summary>
		/// Reads a thumbnail into memory, so the file is not held open; a missing or broken file
		/// gives a blank one.
		/// </summary>
		private Image LoadThumbnail(string path)
		{
			try
			{
				using(Image img = Image.FromFile(path))
				{
					return new Bitmap(img);
				}
			}
			catch
			{
				return new Bitmap(ilThumbs.ImageSize.Width, ilThumbs.ImageSize.Height);
			}
		}

		/// <summary>
		/// Copies the selected photos to the clipboard
		/// </summary>
		public void Copy()
		{
			if(lvPhotos.SelectedIndices.Count > 0)
				VPOClipboard.CopyToClipboard(SelectedPhotos, CurAlbum);
		}

		/// <summary>
		/// Cuts the selected photos to the clipboard, the paste moves them
		/// </summary>
		public void Cut()
		{
			if(lvPhotos.SelectedIndices.Count > 0)
				VPOClipboard.CutToClipboard(SelectedPhotos, CurAlbum);
		}

		/// <summary>
		/// Pastes the clipboard's photos before the selected photo, or at the end.
		/// </summary>
		public void Paste()
		{
			if(CurAlbum == null || VPOClipboard.Photos == null || VPOClipboard.Photos.Count == 0)
				return;

			int pos = SelectedIndex;
			if(pos == -1)
				pos = CurAlbum.Photos.Count;

			if(VPOClipboard.ClipboardAction == VPOClipboard.Action.Copy)
				VPOClipboard.CopyToAlbum(CurAlbum, pos);
			else
				VPOClipboard.MoveToAlbum(CurAlbum, pos);
			RefreshPhotos();
		}

		/// <summary>
		/// Asks, then deletes the selected photos
		/// </summary>
		public void DeletePhotos()
		{
			if(lvPhotos.SelectedIndices.Count == 0)
				return;
			if(MessageBox.Show(LsConfirmDel, LsWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				DeleteSelectedPhotos();
			}
		}

		/// <summary>
		/// Deletes the selected photos' files and thumbnails and takes them out of the album.
		/// </summary>
		internal void DeleteSelectedPhotos()
		{
			foreach(Photo.Photo p in SelectedPhotos)
			{
				// A photo whose files cannot be deleted is reported and stays in the album.
				try
				{
					File.Delete(p.Path);
					File.Delete(p.Thumbnail);
					CurAlbum.Photos.Remove(p);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
			try
			{
				CurAlbum.SaveAlbum();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			RefreshPhotos();
		}

		/// <summary>
		/// Renames the selected photo's file (RenameDialog saves the album)
		/// </summary>
		public void RenamePhoto()
		{
			if(SelectedIndex == -1)
				return;
			using(RenameDialog rd = new RenameDialog(CurAlbum, SelectedIndex))
			{
				rd.ShowDialog();
			}
		}

		/// <summary>
		/// Shows the info of the selected photo, whose title may change there
		/// </summary>
		public void ShowPhotoInfo()
		{
			if(SelectedIndex == -1)
				return;
			int i = SelectedIndex;
			using(ImageInfoDialog dlg = new ImageInfoDialog(CurAlbum, i))
			{
				dlg.ShowDialog();
			}
			lvPhotos.Items[i].Text = CurAlbum.Photos[i].Title;
		}

		/// <summary>
		/// Prints the selected photos, a failure is reported
		/// </summary>
		public void PrintPhotos()
		{
			if(SelectedIndex == -1)
				return;
			try
			{
				PrintSelectedPhotos();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Sends the selected photos to the Printer
		/// </summary>
		internal void PrintSelectedPhotos()
		{
			Printer p = new Printer(SelectedPhotos);
			p.Print();
		}

		/// <summary>
		/// Starts the slide show at the selected photo, or at the first one
		/// </summary>
		/// <returns>The slide show shown, null with no photos</returns>
		public SlideShow StartSlideShow()
		{
			if(CurAlbum == null || CurAlbum.Photos.Count == 0)
				return null;
			int i = SelectedIndex;
			if(i == -1)
				i = 0;
			SlideShow ss = new SlideShow(CurAlbum.Photos, i);
			// Under Mono the form is maximized (and scaled to its font) only after it first draws,
			// and its drawing buffer keeps that first size: it gets the whole screen from the start.
			ss.WindowState = FormWindowState.Normal;
			ss.StartPosition = FormStartPosition.Manual;
			ss.AutoScale = false;
			ss.Bounds = Screen.FromControl(this).Bounds;
			ss.Show();
			return ss;
		}

		/// <summary>
		/// Opens the selected photo in the photo editor
		/// </summary>
		public void EditPhoto()
		{
			if(SelectedIndex == -1)
				return;
			PhotoEditor editor = new PhotoEditor(CurAlbum.Photos, SelectedIndex, this);
			editor.Show();
		}

		/// <summary>
		/// Puts the selected photos on the clipboard as they are dragged onto the tree
		/// (AlbumsPane's PhotosEnter); its drop pastes them.
		/// </summary>
		public void EnterPhotos()
		{
			Copy();
		}

		/// <summary>
		/// Receives the end of PhotosAdder's work, from any thread
		/// </summary>
		private void PhotosAdded(Album a)
		{
			this.BeginInvoke(new PhotosAdder.PhotosAddedDelegate(RefreshAlbum), new object[]{a});
		}

		/// <summary>
		/// The tooltip text of a photo, from PhotoInfo
		/// </summary>
		internal string GetToolTipText(int index)
		{
			PhotoInfo pInfo = new PhotoInfo(CurAlbum, index);
			// For example "Beach\nJPEG-Compliant (JPG)\n1.5 MB\n800 x 600 Pixels\n01.08.2004 12:00:00".
			string s = pInfo.PhotoTitle + '\n' + pInfo.ImageType + '\n' + pInfo.FileSizeStr + '\n';
			if(XmlHandler.VpoSettings.ShowImgRes)
				s += pInfo.ImageWidth + " x " + pInfo.ImageHeight + ' ' + LsPixels + '\n';
			return s + pInfo.TimeTaken;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.paneTitle = new VirtualPhotoOrganizer.Controls.PaneTitle();
			this.lvPhotos = new System.Windows.Forms.ListView();
			this.ilThumbs = new System.Windows.Forms.ImageList(this.components);
			this.ttPhotoInfo = new System.Windows.Forms.ToolTip(this.components);
			this.contMenu = new System.Windows.Forms.ContextMenu();
			this.miEdit = new System.Windows.Forms.MenuItem();
			this.miSlideShow = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.miCut = new System.Windows.Forms.MenuItem();
			this.miPaste = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miDel = new System.Windows.Forms.MenuItem();
			this.miRen = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miPrint = new System.Windows.Forms.MenuItem();
			this.miInfo = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// paneTitle
			// 
			this.paneTitle.Active = false;
			this.paneTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.paneTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.paneTitle.Location = new System.Drawing.Point(0, 0);
			this.paneTitle.Name = "paneTitle";
			this.paneTitle.Size = new System.Drawing.Size(400, 20);
			this.paneTitle.TabIndex = 1;
			// 
			// lvPhotos
			// 
			this.lvPhotos.AllowDrop = true;
			this.lvPhotos.ContextMenu = this.contMenu;
			this.lvPhotos.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvPhotos.HideSelection = false;
			this.lvPhotos.LargeImageList = this.ilThumbs;
			this.lvPhotos.Location = new System.Drawing.Point(0, 20);
			this.lvPhotos.Name = "lvPhotos";
			this.lvPhotos.Size = new System.Drawing.Size(400, 332);
			this.lvPhotos.TabIndex = 0;
			this.lvPhotos.View = System.Windows.Forms.View.LargeIcon;
			this.lvPhotos.DoubleClick += new System.EventHandler(this.lvPhotos_DoubleClick);
			this.lvPhotos.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvPhotos_KeyDown);
			this.lvPhotos.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvPhotos_ItemDrag);
			this.lvPhotos.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvPhotos_DragEnter);
			this.lvPhotos.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvPhotos_DragDrop);
			this.lvPhotos.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvPhotos_MouseMove);
			// 
			// ilThumbs
			// 
			this.ilThumbs.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilThumbs.ImageSize = new System.Drawing.Size(150, 113);
			// 
			// contMenu
			// 
			this.contMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miEdit,
																					 this.miSlideShow,
																					 this.menuItem1,
																					 this.miCopy,
																					 this.miCut,
																					 this.miPaste,
																					 this.menuItem2,
																					 this.miDel,
																					 this.miRen,
																					 this.menuItem3,
																					 this.miPrint,
																					 this.miInfo});
			this.contMenu.Popup += new System.EventHandler(this.contMenu_Popup);
			// 
			// miEdit
			// 
			this.miEdit.Index = 0;
			this.miEdit.Text = "Open in editor";
			this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
			// 
			// miSlideShow
			// 
			this.miSlideShow.Index = 1;
			this.miSlideShow.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.miSlideShow.Text = "Slide show";
			this.miSlideShow.Click += new System.EventHandler(this.miSlideShow_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "-";
			// 
			// miCopy
			// 
			this.miCopy.Index = 3;
			this.miCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.miCopy.Text = "Copy";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miCut
			// 
			this.miCut.Index = 4;
			this.miCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.miCut.Text = "Cut";
			this.miCut.Click += new System.EventHandler(this.miCut_Click);
			// 
			// miPaste
			// 
			this.miPaste.Index = 5;
			this.miPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.miPaste.Text = "Paste";
			this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 6;
			this.menuItem2.Text = "-";
			// 
			// miDel
			// 
			this.miDel.Index = 7;
			this.miDel.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.miDel.Text = "Delete";
			this.miDel.Click += new System.EventHandler(this.miDel_Click);
			// 
			// miRen
			// 
			this.miRen.Index = 8;
			this.miRen.Shortcut = System.Windows.Forms.Shortcut.F2;
			this.miRen.Text = "Rename";
			this.miRen.Click += new System.EventHandler(this.miRen_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 9;
			this.menuItem3.Text = "-";
			// 
			// miPrint
			// 
			this.miPrint.Index = 10;
			this.miPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.miPrint.Text = "Print";
			this.miPrint.Click += new System.EventHandler(this.miPrint_Click);
			// 
			// miInfo
			// 
			this.miInfo.Index = 11;
			this.miInfo.Text = "Photo info";
			this.miInfo.Click += new System.EventHandler(this.miInfo_Click);
			// 
			// PhotosPane
			// 
			this.Controls.Add(this.lvPhotos);
			this.Controls.Add(this.paneTitle);
			this.Name = "PhotosPane";
			this.Size = new System.Drawing.Size(400, 352);
			this.Enter += new System.EventHandler(this.PhotosPane_Enter);
			this.Leave += new System.EventHandler(this.PhotosPane_Leave);
			this.ResumeLayout(false);

		}
		#endregion

		private void PhotosPane_Enter(object sender, System.EventArgs e)
		{
			this.paneTitle.Active = true;
		}

		private void PhotosPane_Leave(object sender, System.EventArgs e)
		{
			this.paneTitle.Active = false;
		}

		private void contMenu_Popup(object sender, System.EventArgs e)
		{
			// Items that work on the selection are enabled only when photos are selected.
			bool sel = SelectedIndex != -1;
			miEdit.Enabled = sel;
			miCopy.Enabled = sel;
			miCut.Enabled = sel;
			miDel.Enabled = sel;
			miRen.Enabled = sel;
			miPrint.Enabled = sel;
			miInfo.Enabled = sel;
			miSlideShow.Enabled = CurAlbum != null && CurAlbum.Photos.Count > 0;
			miPaste.Enabled = CurAlbum != null && VPOClipboard.Photos != null && VPOClipboard.Photos.Count > 0;
		}

		private void lvPhotos_DoubleClick(object sender, System.EventArgs e)
		{
			EditPhoto();
		}

		private void lvPhotos_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Return)
			{
				EditPhoto();
			}
		}

		private void lvPhotos_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// The tree takes the selected items' collection as photos; its PhotosEnter puts
			// them on the clipboard.
			lvPhotos.DoDragDrop(lvPhotos.SelectedItems, DragDropEffects.Copy);
		}

		private void lvPhotos_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only files are taken, and only with an album open.
			if(CurAlbum != null && e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private void lvPhotos_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(CurAlbum == null || !e.Data.GetDataPresent(DataFormats.FileDrop))
				return;
			PhotosAdder pa = new PhotosAdder();
			if(paDel == null)
			{
				paDel = new PhotosAdder.PhotosAddedDelegate(PhotosAdded);
			}
			pa.AddPhotosFromFiles(CurAlbum, paDel, e.Data.GetData(DataFormats.FileDrop) as string[]);
		}

		private void lvPhotos_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!XmlHandler.VpoSettings.ShowQuickPhotoInfo)
				return;
			ListViewItem item = lvPhotos.GetItemAt(e.X, e.Y);
			// The text is built again only when the pointer moves onto another photo.
			if(item == currItem)
				return;
			currItem = item;
			if(item == null)
			{
				ttPhotoInfo.RemoveAll();
				return;
			}
			try
			{
				ttPhotoInfo.SetToolTip(lvPhotos, GetToolTipText(item.Index));
			}
			catch
			{
				// A photo file that is missing gives no tooltip.
				ttPhotoInfo.RemoveAll();
			}
		}

		private void miEdit_Click(object sender, System.EventArgs e)
		{
			EditPhoto();
		}

		private void miSlideShow_Click(object sender, System.EventArgs e)
		{
			StartSlideShow();
		}

		private void miCopy_Click(object sender, System.EventArgs e)
		{
			Copy();
		}

		private void miCut_Click(object sender, System.EventArgs e)
		{
			Cut();
		}

		private void miPaste_Click(object sender, System.EventArgs e)
		{
			Paste();
		}

		private void miDel_Click(object sender, System.EventArgs e)
		{
			DeletePhotos();
		}

		private void miRen_Click(object sender, System.EventArgs e)
		{
			RenamePhoto();
		}

		private void miPrint_Click(object sender, System.EventArgs e)
		{
			PrintPhotos();
		}

		private void miInfo_Click(object sender, System.EventArgs e)
		{
			ShowPhotoInfo();
		}
	}
}
