/*
 * Lets the user build a disc layout by dragging albums from the source tree (tvOrigAlbums) into
 * the disc tree (tvCDAlbums), then reordering, renaming or deleting them there. After each change
 * the running size is updated. The disc tree is turned into a BurnAlbum by BuildCdRootAlbum and
 * AddSubNodesToAlbum, which swap each sub-album for its BurnClone. That root album is saved to a
 * temp file. Each burn takes a new temp file, and every temp file is deleted when the dialog
 * closes. Mouse positions are kept in screen coordinates so tooltips can tell which tree the
 * pointer is over.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.IO;

using VirtualPhotoOrganizer.Burning;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Util;
using VirtualPhotoOrganizer.Photo;


namespace VirtualPhotoOrganizer.Dialogs
{
	internal class CdBurnDialog : Form
	{
		/// <summary>
		/// Localized words that DisplayToolTip puts into node tooltips.
		/// </summary>
		private string LsPhotos = null;
		private string LsSize = null;
		private enum Direction { Up, Down };
		private AlbumsPane AlbsPane = null;
		/// <summary>
		/// Backends from BurnHelper, in the same order as the entries in cbIBurn, so the combo's
		/// SelectedIndex indexes this array directly.
		/// </summary>
		private IBurn[] BurnInterfaces = null;
		private BurnHelper BHelper = null;
		/// <summary>
		/// Every temp file handed out for a root album, including files already given to started
		/// burns; DoCleanup deletes them all.
		/// </summary>
		private StringCollection TempFiles = null;
		/// <summary>
		/// Last pointer position in screen coordinates, written by the MouseMove handlers and read
		/// by GetSelectedTreeView.
		/// </summary>
		private Point CurrMPos;
		/// <summary>
		/// File the next BurnAlbum is built on; bBurn_Click replaces it after each burn.
		/// </summary>
		private string currTempFile = null;
		
		#region Windows Form Designer generated code

		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.TextBox tbRAName;
		private System.Windows.Forms.Label lbInstructions;
		private System.Windows.Forms.CheckBox cbVpoViewer;
		private System.Windows.Forms.CheckBox cbCreateRoot;
		private System.Windows.Forms.CheckBox cbAutorun;
		private System.Windows.Forms.Label lbRAName;
		private VirtualPhotoOrganizer.Controls.AlbumTreeView tvOrigAlbums;
		private VirtualPhotoOrganizer.Controls.AlbumTreeView tvCDAlbums;
		private System.Windows.Forms.Button bDown;
		private System.Windows.Forms.Button bUp;
		private System.Windows.Forms.ImageList ilButtons;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ComboBox cbIBurn;
		private System.Windows.Forms.Label lbIBurn;
		private System.Windows.Forms.Label lbDrive;
		private System.Windows.Forms.ComboBox cbDrive;
		private System.Windows.Forms.Label lblCurrSize;
		private System.Windows.Forms.Label lbCurrSize;
		private System.Windows.Forms.Button bBurn;
		private System.Windows.Forms.Label lbDName;
		private VirtualPhotoOrganizer.Controls.FileNameTextBox tbDName;
		
		public CdBurnDialog(AlbumsPane albsPane)
		{
			InitializeComponent();
            // Built here after InitializeComponent; MaxLength caps the disc name at 16 characters.
            this.tbDName = new VirtualPhotoOrganizer.Controls.FileNameTextBox(false);
            this.tbDName.InvalidCharacters = @"\/:*?""<>|";
            this.tbDName.Location = new System.Drawing.Point(128, 456);
            this.tbDName.MaxLength = 16;
            this.tbDName.Name = "tbDName";
            this.tbDName.Size = new System.Drawing.Size(112, 20);
            this.tbDName.TabIndex = 23;
            // LoadStrings replaces this default text.
            this.tbDName.Text = "MyAlbumsCollection";

            this.Controls.Add(this.tbDName);
			Icon = VpoResourceManager.GetAppIcon();
			// Images are added in this order so index 0 is the up arrow and index 1 the down
			// arrow.
			ilButtons.Images.Add(VpoResourceManager.GetImageResource("up.bmp"));
			ilButtons.Images.Add(VpoResourceManager.GetImageResource("down.bmp"));
			bUp.ImageIndex = 0;
			bDown.ImageIndex = 1;

            // Must run after tbDName is created, since it sets tbDName.Text.
            LoadStrings();

			CurrMPos = new Point(0, 0);
			TempFiles = new StringCollection();
			// Created before CalculateCurrentSize runs, which can save the root album to this
			// file.
			currTempFile = Path.GetTempFileName();
			TempFiles.Add(currTempFile);

			AlbsPane = albsPane;
			tvOrigAlbums.ParseRootAlbum(AlbsPane.RootAlbum);

			// Initialize the Burn related controls
			BHelper = new BurnHelper();
			BurnInterfaces = BHelper.GetAvailableBurnInterfaces();
			// Closing inside the constructor ends setup early. The drive list and size are never
			// filled in that case, and the form is disposed without raising Closed, so the temp
			// file is removed here.
			if (BurnInterfaces.Length == 0)
			{
				MessageBox.Show("No burn interfaces available");
				DoCleanup();
				this.Close();
				return;
			}

			foreach(IBurn bi in BurnInterfaces)
				cbIBurn.Items.Add(bi.ToString());

			// Changing the index from -1 raises SelectedIndexChanged, which fills the recorder
			// list through UpdateDriveList.
			cbIBurn.SelectedIndex = 0;

			CalculateCurrentSize();
		}

		private void LoadStrings()
		{
			LsSize = VpoResourceManager.GetString("Size");
			LsPhotos = VpoResourceManager.GetString("Photos");
			Text = VpoResourceManager.GetString("BurnTitle");
			lbInstructions.Text = VpoResourceManager.GetString("BurnInstructions");
			lblCurrSize.Text = VpoResourceManager.GetString("CurrSize");
			lbIBurn.Text = VpoResourceManager.GetString("BurnInt");
			lbDrive.Text = VpoResourceManager.GetString("Recorder");
			lbDName.Text = VpoResourceManager.GetString("DiscN");
			tbDName.Text = VpoResourceManager.GetString("DiscNStr");
			cbCreateRoot.Text = VpoResourceManager.GetString("CreateRootA");
			tbRAName.Text = VpoResourceManager.GetString("RootAStr");
			cbVpoViewer.Text = VpoResourceManager.GetString("AddViewer");
			cbAutorun.Text = VpoResourceManager.GetString("AddAutorun");
			bBurn.Text = VpoResourceManager.GetString("Burn");
			bCancel.Text = VpoResourceManager.GetString("Close");
		}

		/// <summary>
		/// Swaps the selected node with a neighbour under the same parent. For three siblings,
		/// moving index 1 Up removes it and reinserts it at 0. Moving index 2 Down does nothing,
		/// because lindex is also 2. It needs a selected node; the buttons are enabled only after
		/// one is selected.
		/// </summary>
		private void MoveNode(Direction dir)
		{
			TreeNode tn = tvCDAlbums.SelectedNode;
			TreeNodeCollection parentCollection = tn.Parent != null ?  tn.Parent.Nodes : tvCDAlbums.Nodes;

			int index = parentCollection.IndexOf(tn);
			int lindex = dir == Direction.Up ? 0 : parentCollection.Count - 1;
			int nindex = dir == Direction.Up ? index - 1 : index + 1;

			if (index != lindex)
			{
				parentCollection.RemoveAt(index);
				parentCollection.Insert(nindex, tn);

				// Reselect the moved node so repeated clicks keep moving the same node.
				tvCDAlbums.SelectedNode = tn;
			}
		}

        /// <summary>
        /// Refills the recorder list from the chosen backend and selects the first entry, so the
        /// backend is expected to report at least one drive.
        /// </summary>
        private void UpdateDriveList()
        {
            cbDrive.Items.Clear();

            foreach (String drive in BurnInterfaces[cbIBurn.SelectedIndex].GetDrives())
                cbDrive.Items.Add(drive);

            cbDrive.SelectedIndex = 0;
        }

		/// <summary>
		/// Builds the disc's root album from the disc tree; with root creation unchecked, it gets
		/// an empty name. Each top-level album keeps its object, but its child list is rebuilt from
		/// the tree nodes.
		/// </summary>
		private BurnAlbum BuildCdRootAlbum()
		{
			// Make the root album
			string name = cbCreateRoot.Checked ? tbRAName.Text : "";
			BurnAlbum ra = new BurnAlbum(name, currTempFile);

			foreach(TreeNode tn in tvCDAlbums.Nodes)
			{
				Album a = tn.Tag as Album;

				if (a != null)
				{
					// Cleared first because this runs on every size recalculation; without it the
					// same sub-albums would be added again each time.
					a.Albums.Clear();
					AddSubNodesToAlbum(a.Albums, tn.Nodes);
					ra.Albums.Add(a);
				}
			}

			return ra;
		}

		/// <summary>
		/// Adds the optional extras, then the albums. With a root album, it is saved to the temp
		/// file and measured as one tree with false. Without one, each top-level album is measured
		/// separately with true. Example: viewer on, autorun off, no root, two albums: total =
		/// VpoViewerSize + size(a1) + size(a2).
		/// </summary>
		private void CalculateCurrentSize()
		{
			lbCurrSize.Text = "Calculating...";

			long total = 0;
			if (cbVpoViewer.Checked)
				total += BHelper.VpoViewerSize;

			if (cbAutorun.Checked)
				total += BHelper.AutorunSize;

			BurnAlbum ra = BuildCdRootAlbum();
			if (cbCreateRoot.Checked)
			{
				ra.SaveAlbum();
				total += BHelper.GetTotalAlbumSize(ra, false);
			}
			else
				for(int i = 0; i < ra.Albums.Count; i++)
					total += BHelper.GetTotalAlbumSize(ra.Albums[i], true);

			lbCurrSize.Text = BHelper.GetFileSizeString(total);
		}

		private void DoCleanup()
		{
			// File.Delete raises no error for a file that no longer exists.
			foreach (string file in TempFiles)
				File.Delete(file);
		}

		/// <summary>
		/// Compares the last pointer position with each tree's client area in screen coordinates.
		/// The source tree is checked first; the result is null when the pointer is over neither.
		/// </summary>
		private TreeView GetSelectedTreeView()
		{
			Rectangle origTV = tvOrigAlbums.RectangleToScreen(tvOrigAlbums.ClientRectangle);

			if (origTV.Contains(CurrMPos))
				return tvOrigAlbums;

			Rectangle cdTV = tvCDAlbums.RectangleToScreen(tvCDAlbums.ClientRectangle);
			if (cdTV.Contains(CurrMPos))
				return tvCDAlbums;

			return null;
		}

		private void DisplayToolTip()
		{
			TreeView stv = GetSelectedTreeView();
			// Mono sends the dragging tree MouseMove events from outside it.
			if (stv == null) return;
			// The screen position is converted back to the tree's client coordinates to find the
			// node under the pointer.
			TreeNode tn = stv.GetNodeAt(stv.PointToClient(CurrMPos));

			if (tn != null)
			{
				// The tooltip shows name, photo count and size, and is recomputed on every mouse
				// move over a node.
				Album a = tn.Tag as Album;
				tn.ToolTipText = a.AlbumName + "\n" + a.Photos.Count.ToString() + ' ' + 
					LsPhotos + "\n" + LsSize + ' ' + BHelper.GetFileSizeString(BHelper.GetAlbumSize(a));
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lbRAName = new System.Windows.Forms.Label();
			this.cbAutorun = new System.Windows.Forms.CheckBox();
			this.cbCreateRoot = new System.Windows.Forms.CheckBox();
			this.cbVpoViewer = new System.Windows.Forms.CheckBox();
			this.lbInstructions = new System.Windows.Forms.Label();
			this.tbRAName = new System.Windows.Forms.TextBox();
			this.bCancel = new System.Windows.Forms.Button();
			this.tvOrigAlbums = new VirtualPhotoOrganizer.Controls.AlbumTreeView();
			this.tvCDAlbums = new VirtualPhotoOrganizer.Controls.AlbumTreeView();
			this.bDown = new System.Windows.Forms.Button();
			this.ilButtons = new System.Windows.Forms.ImageList(this.components);
			this.bUp = new System.Windows.Forms.Button();
			this.cbIBurn = new System.Windows.Forms.ComboBox();
			this.lbIBurn = new System.Windows.Forms.Label();
			this.lbDrive = new System.Windows.Forms.Label();
			this.cbDrive = new System.Windows.Forms.ComboBox();
			this.lblCurrSize = new System.Windows.Forms.Label();
			this.lbCurrSize = new System.Windows.Forms.Label();
			this.bBurn = new System.Windows.Forms.Button();
			this.lbDName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lbRAName
			// 
			this.lbRAName.Location = new System.Drawing.Point(40, 504);
			this.lbRAName.Name = "lbRAName";
			this.lbRAName.Size = new System.Drawing.Size(88, 20);
			this.lbRAName.TabIndex = 4;
			this.lbRAName.Text = "Name:";
			this.lbRAName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbAutorun
			// 
			this.cbAutorun.Checked = true;
			this.cbAutorun.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAutorun.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbAutorun.Location = new System.Drawing.Point(48, 560);
			this.cbAutorun.Name = "cbAutorun";
			this.cbAutorun.Size = new System.Drawing.Size(304, 24);
			this.cbAutorun.TabIndex = 6;
			this.cbAutorun.Text = "Add autorun";
			this.cbAutorun.CheckedChanged += new System.EventHandler(this.cbAutorun_CheckedChanged);
			// 
			// cbCreateRoot
			// 
			this.cbCreateRoot.Checked = true;
			this.cbCreateRoot.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbCreateRoot.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbCreateRoot.Location = new System.Drawing.Point(24, 480);
			this.cbCreateRoot.Name = "cbCreateRoot";
			this.cbCreateRoot.Size = new System.Drawing.Size(328, 24);
			this.cbCreateRoot.TabIndex = 2;
			this.cbCreateRoot.Text = "Create CD root album";
			this.cbCreateRoot.CheckedChanged += new System.EventHandler(this.cbCreateRoot_CheckedChanged);
			// 
			// cbVpoViewer
			// 
			this.cbVpoViewer.Checked = true;
			this.cbVpoViewer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbVpoViewer.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbVpoViewer.Location = new System.Drawing.Point(24, 536);
			this.cbVpoViewer.Name = "cbVpoViewer";
			this.cbVpoViewer.Size = new System.Drawing.Size(328, 24);
			this.cbVpoViewer.TabIndex = 5;
			this.cbVpoViewer.Text = "Add VPO viewer application for easy viewing";
			this.cbVpoViewer.CheckedChanged += new System.EventHandler(this.cbVpoViewer_CheckedChanged);
			// 
			// lbInstructions
			// 
			this.lbInstructions.Location = new System.Drawing.Point(16, 16);
			this.lbInstructions.Name = "lbInstructions";
			this.lbInstructions.Size = new System.Drawing.Size(544, 32);
			this.lbInstructions.TabIndex = 0;
			this.lbInstructions.Text = "Please drag the albums that you wish to burn from the listing on the right into t" +
				"he one on the left";
			// 
			// tbRAName
			// 
			this.tbRAName.Location = new System.Drawing.Point(128, 504);
			this.tbRAName.Name = "tbRAName";
			this.tbRAName.Size = new System.Drawing.Size(120, 20);
			this.tbRAName.TabIndex = 3;
			this.tbRAName.Text = "MyRootAlbum";
			// 
			// bCancel
			// 
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(312, 592);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 8;
			this.bCancel.Text = "Close";
			this.bCancel.Click += new System.EventHandler(this.BCancelClick);
			// 
			// tvOrigAlbums
			// 
			this.tvOrigAlbums.AllowDrag = true;
			this.tvOrigAlbums.HotTracking = true;
			this.tvOrigAlbums.Location = new System.Drawing.Point(304, 56);
			this.tvOrigAlbums.Name = "tvOrigAlbums";
			this.tvOrigAlbums.ShowNodeToolTips = true;
			this.tvOrigAlbums.Size = new System.Drawing.Size(256, 296);
			this.tvOrigAlbums.TabIndex = 1;
			this.tvOrigAlbums.DoubleClick += new System.EventHandler(this.tvOrigAlbums_DoubleClick);
			this.tvOrigAlbums.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvOrigAlbums_MouseMove);
			this.tvOrigAlbums.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvOrigAlbums_KeyDown);
			// 
			// tvCDAlbums
			// 
			this.tvCDAlbums.AllowDrag = true;
			this.tvCDAlbums.AllowDrop = true;
			this.tvCDAlbums.HotTracking = true;
			this.tvCDAlbums.LabelEdit = true;
			this.tvCDAlbums.Location = new System.Drawing.Point(16, 56);
			this.tvCDAlbums.Name = "tvCDAlbums";
			this.tvCDAlbums.ShowNodeToolTips = true;
			this.tvCDAlbums.Size = new System.Drawing.Size(256, 296);
			this.tvCDAlbums.TabIndex = 9;
			this.tvCDAlbums.DoubleClick += new System.EventHandler(this.tvCDAlbums_DoubleClick);
			this.tvCDAlbums.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvCDAlbums_AfterLabelEdit);
			this.tvCDAlbums.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvCDAlbums_AfterSelect);
			this.tvCDAlbums.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvCDAlbums_MouseMove);
			this.tvCDAlbums.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvCDAlbums_KeyDown);
			this.tvCDAlbums.AlbumDropped += new VirtualPhotoOrganizer.Controls.AlbumTreeView.DelegateAlbumDropped(this.tvCDAlbums_AlbumDropped);
			// 
			// bDown
			// 
			this.bDown.Enabled = false;
			this.bDown.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bDown.ImageList = this.ilButtons;
			this.bDown.Location = new System.Drawing.Point(280, 208);
			this.bDown.Name = "bDown";
			this.bDown.Size = new System.Drawing.Size(15, 15);
			this.bDown.TabIndex = 13;
			this.bDown.Click += new System.EventHandler(this.bDown_Click);
			// 
			// ilButtons
			// 
			this.ilButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilButtons.ImageSize = new System.Drawing.Size(16, 16);
			this.ilButtons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// bUp
			// 
			this.bUp.Enabled = false;
			this.bUp.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bUp.ImageList = this.ilButtons;
			this.bUp.Location = new System.Drawing.Point(280, 176);
			this.bUp.Name = "bUp";
			this.bUp.Size = new System.Drawing.Size(15, 15);
			this.bUp.TabIndex = 14;
			this.bUp.Click += new System.EventHandler(this.bUp_Click);
			// 
			// cbIBurn
			// 
			this.cbIBurn.Location = new System.Drawing.Point(144, 384);
			this.cbIBurn.Name = "cbIBurn";
			this.cbIBurn.Size = new System.Drawing.Size(272, 21);
			this.cbIBurn.TabIndex = 15;
			this.cbIBurn.SelectedIndexChanged += new System.EventHandler(this.cbIBurn_SelectedIndexChanged);
			// 
			// lbIBurn
			// 
			this.lbIBurn.Location = new System.Drawing.Point(24, 384);
			this.lbIBurn.Name = "lbIBurn";
			this.lbIBurn.Size = new System.Drawing.Size(100, 16);
			this.lbIBurn.TabIndex = 16;
			this.lbIBurn.Text = "Burn interface:";
			// 
			// lbDrive
			// 
			this.lbDrive.Location = new System.Drawing.Point(24, 416);
			this.lbDrive.Name = "lbDrive";
			this.lbDrive.Size = new System.Drawing.Size(100, 16);
			this.lbDrive.TabIndex = 17;
			this.lbDrive.Text = "Recorder:";
			// 
			// cbDrive
			// 
			this.cbDrive.Location = new System.Drawing.Point(144, 408);
			this.cbDrive.Name = "cbDrive";
			this.cbDrive.Size = new System.Drawing.Size(272, 21);
			this.cbDrive.TabIndex = 18;
			// 
			// lblCurrSize
			// 
			this.lblCurrSize.Location = new System.Drawing.Point(24, 360);
			this.lblCurrSize.Name = "lblCurrSize";
			this.lblCurrSize.Size = new System.Drawing.Size(100, 16);
			this.lblCurrSize.TabIndex = 19;
			this.lblCurrSize.Text = "Current size:";
			// 
			// lbCurrSize
			// 
			this.lbCurrSize.Location = new System.Drawing.Point(136, 360);
			this.lbCurrSize.Name = "lbCurrSize";
			this.lbCurrSize.Size = new System.Drawing.Size(208, 16);
			this.lbCurrSize.TabIndex = 20;
			this.lbCurrSize.Text = "-";
			// 
			// bBurn
			// 
			this.bBurn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bBurn.Location = new System.Drawing.Point(208, 592);
			this.bBurn.Name = "bBurn";
			this.bBurn.Size = new System.Drawing.Size(75, 23);
			this.bBurn.TabIndex = 21;
			this.bBurn.Text = "Burn";
			this.bBurn.Click += new System.EventHandler(this.bBurn_Click);
			// 
			// lbDName
			// 
			this.lbDName.Location = new System.Drawing.Point(24, 456);
			this.lbDName.Name = "lbDName";
			this.lbDName.Size = new System.Drawing.Size(100, 16);
			this.lbDName.TabIndex = 22;
			this.lbDName.Text = "Disc name:";
			// 
			// CdBurnDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(578, 624);
			this.Controls.Add(this.lbDName);
			this.Controls.Add(this.bBurn);
			this.Controls.Add(this.lbCurrSize);
			this.Controls.Add(this.lblCurrSize);
			this.Controls.Add(this.cbDrive);
			this.Controls.Add(this.lbDrive);
			this.Controls.Add(this.lbIBurn);
			this.Controls.Add(this.cbIBurn);
			this.Controls.Add(this.bUp);
			this.Controls.Add(this.bDown);
			this.Controls.Add(this.tvCDAlbums);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.cbAutorun);
			this.Controls.Add(this.cbVpoViewer);
			this.Controls.Add(this.lbRAName);
			this.Controls.Add(this.tbRAName);
			this.Controls.Add(this.cbCreateRoot);
			this.Controls.Add(this.tvOrigAlbums);
			this.Controls.Add(this.lbInstructions);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CdBurnDialog";
			this.Text = "Burn on CD/DVD";
			this.Closed += new System.EventHandler(this.CdBurnDialog_Closed);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CdBurnDialog_MouseMove);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event handlers
		private void BCancelClick(object sender, EventArgs e)
		{
			Close();
		}

		private void tvCDAlbums_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Up and down are enabled only while a disc node is selected.
			bool enable = e.Node != null ? true : false;
			bUp.Enabled = enable;
			bDown.Enabled = enable;
		}

		private void bUp_Click(object sender, EventArgs e)
		{
			MoveNode(Direction.Up);
		}

		private void bDown_Click(object sender, EventArgs e)
		{
			MoveNode(Direction.Down);
		}

		private void cbIBurn_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateDriveList();
		}

		/// <summary>
		/// Copies a node subtree into an album list, depth first. Each album is replaced by its
		/// BurnClone, and the node's Tag is pointed at the clone, so renames and later rebuilds act
		/// on the clone. Nodes without an album in their Tag are skipped together with their
		/// children.
		/// </summary>
		private void AddSubNodesToAlbum(AlbumCollection albums, TreeNodeCollection nodes)
		{
			foreach(TreeNode tn in nodes)
			{
				Album album = tn.Tag as Album;

				if (album != null)
				{
					album = album.BurnClone();
					// Children are filled into the clone before the clone is added to its parent
					// list.
					AddSubNodesToAlbum(album.Albums, tn.Nodes);
					albums.Add(album);

					tn.Tag = album;
				}
			}
		}

		private void tvCDAlbums_AlbumDropped(System.Windows.Forms.TreeView srcTV,
			System.Windows.Forms.TreeNode srcParent, System.Windows.Forms.TreeNode destNode)
		{
			CalculateCurrentSize();
		}

		private void cbCreateRoot_CheckedChanged(object sender, System.EventArgs e)
		{
			CalculateCurrentSize();
		}

		private void cbVpoViewer_CheckedChanged(object sender, System.EventArgs e)
		{
			// Autorun depends on the viewer, so unchecking the viewer disables and unchecks
			// autorun.
			if (!cbVpoViewer.Checked)
			{
				cbAutorun.Enabled = false;
				cbAutorun.Checked = false;
			}
			else
				cbAutorun.Enabled = true;

			CalculateCurrentSize();
		}

		private void cbAutorun_CheckedChanged(object sender, System.EventArgs e)
		{
			CalculateCurrentSize();
		}

        /// <summary>
        /// Packs the dialog options, a freshly built root album and a new progress dialog into a
        /// BurnInfo. It then passes this to the backend chosen in cbIBurn. Drive is the index in
        /// cbDrive, not the drive string.
        /// </summary>
        private void bBurn_Click(object sender, System.EventArgs e)
        {
			BurnInfo bInfo;
			bInfo.CreateAutorun = cbAutorun.Checked;
			bInfo.CreateCdRootAlbum = cbCreateRoot.Checked;
            bInfo.DiscName = tbDName.Text;
			bInfo.Drive = cbDrive.SelectedIndex;
			bInfo.IncludeVpoViewer = cbVpoViewer.Checked;
			bInfo.RootAlbum = BuildCdRootAlbum();
			bInfo.UpdateInterface = new ProgressDialog();

			BurnInterfaces[cbIBurn.SelectedIndex].StartBurningProcess(bInfo);
			// A new temp file is taken so later size checks do not save over the file given to the
			// started burn; the old one stays in TempFiles until close.
			currTempFile = Path.GetTempFileName();
			TempFiles.Add(currTempFile);
        }

		private void timerToolTip_Tick(object sender, System.EventArgs e)
		{
			DisplayToolTip();
		}

		/// <summary>
		/// Converted from form coordinates to screen coordinates so it can be compared with the
		/// trees' screen rectangles.
		/// </summary>
		private void CdBurnDialog_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CurrMPos.X = e.X;
			CurrMPos.Y = e.Y;
			CurrMPos = PointToScreen(CurrMPos);
		}

		private void tvOrigAlbums_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CurrMPos.X = e.X;
			CurrMPos.Y = e.Y;
			// Each tree converts from its own client space, since the event coordinates are
			// relative to the sender.
			CurrMPos = tvOrigAlbums.PointToScreen(CurrMPos);
			DisplayToolTip();
		}

		private void tvCDAlbums_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CurrMPos.X = e.X;
			CurrMPos.Y = e.Y;
			CurrMPos = tvCDAlbums.PointToScreen(CurrMPos);
			DisplayToolTip();
		}

		private void tvCDAlbums_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// An empty name is refused and the label reverts. A cancelled or unchanged edit has no
			// label and keeps the name.
			if (e.Label != null && e.Label != "")
			{
				// Sub-album nodes may by now hold a burn clone, so the rename goes to whatever
				// album the node currently carries.
				Album a = e.Node.Tag as Album;
				a.AlbumName = e.Label;
			}
			else
				e.CancelEdit = true;
		}

		private void tvCDAlbums_DoubleClick(object sender, EventArgs e)
		{
			if (tvCDAlbums.SelectedNode != null)
				AlbsPane.FireOpenAlbum(tvCDAlbums.SelectedNode.Tag as Album);
		}

		/// <summary>
		/// Enter opens the album, F2 starts a rename, and Delete drops the node and its subtree
		/// from the layout and then updates the size.
		/// </summary>
		private void tvCDAlbums_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (tvCDAlbums.SelectedNode == null)
				return;

			switch(e.KeyCode)
			{
				case Keys.Enter:
					AlbsPane.FireOpenAlbum(tvCDAlbums.SelectedNode.Tag as Album);
					break;
				case Keys.F2:
					tvCDAlbums.SelectedNode.BeginEdit();
					break;
				case Keys.Delete:
					tvCDAlbums.SelectedNode.Remove();
					CalculateCurrentSize();
					break;
			}
		}

		private void tvOrigAlbums_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && tvOrigAlbums.SelectedNode != null)
				AlbsPane.FireOpenAlbum(tvOrigAlbums.SelectedNode.Tag as Album);
		}

		private void tvOrigAlbums_DoubleClick(object sender, EventArgs e)
		{
			if (tvOrigAlbums.SelectedNode != null)
				AlbsPane.FireOpenAlbum(tvOrigAlbums.SelectedNode.Tag as Album);
		}

		private void CdBurnDialog_Closed(object sender, System.EventArgs e)
		{
			// Runs on every normal close, whether from the Close button or the window frame.
			DoCleanup();
		}
		#endregion
	}
}
