/*
 * Shows the photo albums as a tree under a title bar and keeps that tree and the saved album files
 * in step. Each tree node's Tag holds its Album, and the order of nodes under a parent, or at the
 * top level, is written back into that parent's album list, or the root album's, and saved
 * whenever nodes are moved or dropped. SelAlbum tracks the album the user is working on and is set
 * by the mouse, key and selection handlers, which coordinate through the DontUpdateSelAlbum and
 * ForceSelAlbumUpdate flags. Menu items, the floating up/down buttons and drag and drop all act on
 * that selection, and the results go out through the events for opening, renaming, deleting,
 * adding and dropping photos.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using System.IO;
using VirtualPhotoOrganizer.Dialogs;

namespace VirtualPhotoOrganizer.Controls
{
	/// <summary>
	/// Handles the albumspane
	/// </summary>
	internal class AlbumsPane : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Delegate that fires on album open in the tree
		/// </summary>
		/// <param name="a"></param>
		public delegate void AlbumOpen(Album a);

		/// <summary>
		/// Rises when an album is open
		/// </summary>
		public event AlbumOpen OpenAlbum;

		/// <summary>
		/// Delegate for adding Photos
		/// </summary>
		/// <param name="a"></param>
		public delegate void AddPhotos(VirtualPhotoOrganizer.Photo.Album a);

		/// <summary>
		/// Rises when we added new photos to an album
		/// </summary>
		public event AddPhotos AddedPhotos;

		/// <summary>
		/// Delegate for album changes.
		/// </summary>
		/// <param name="a"></param>
		public delegate void AlbumNameChange(VirtualPhotoOrganizer.Photo.Album a);

		/// <summary>
		/// Rises when the album's name changes
		/// </summary>
		public event AlbumNameChange AlbumNameChanged;

		/// <summary>
		/// Delegate for album deletion
		/// </summary>
		/// <param name="a"></param>
		public delegate void AlbumDelete(VirtualPhotoOrganizer.Photo.Album a);

		/// <summary>
		/// Rises when an album is deleted
		/// </summary>
		public event AlbumDelete AlbumDeleted;

		/// <summary>
		/// Delegate to enter new photos
		/// </summary>
		public delegate void EnterPhotos();

		/// <summary>
		/// Rises when someone enter new photos
		/// </summary>
		public event EnterPhotos PhotosEnter;

		/// <summary>
		/// Delegate for dropping new photos
		/// </summary>
		/// <param name="a"></param>
		public delegate void DropPhotos(VirtualPhotoOrganizer.Photo.Album a);

		/// <summary>
		/// Rises when someone drops new photos
		/// </summary>
		public event DropPhotos PhotosDropped;
		private System.Windows.Forms.ColumnHeader chAlbumN;
		private System.Windows.Forms.ColumnHeader chPhotos;
		private System.Windows.Forms.ContextMenu contMenu;
		private System.Windows.Forms.MenuItem miAddAlbum;
		private System.Windows.Forms.MenuItem miAddPhotos;
		private System.Windows.Forms.MenuItem miFiles;
		private System.Windows.Forms.MenuItem miFolder;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem miDel;
		private System.Windows.Forms.MenuItem miRen;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miProp;
		private System.Windows.Forms.MenuItem miExpAll;
		private System.Windows.Forms.MenuItem miColAll;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.Button bUp;
		private System.Windows.Forms.ImageList ilButtons;
		private System.Windows.Forms.Button bDown;
		private System.Windows.Forms.MenuItem miUp;
		private System.Windows.Forms.MenuItem miDown;
		private System.Windows.Forms.MenuItem menuItem6;
		private PaneTitle paneTitle;
		/// <summary>
		/// The album whose Albums list holds the top-level nodes of the tree, reloaded from
		/// RootAlbum.GetRootAlbum.
		/// </summary>
		RootAlbum RAlbum;
		/// <summary>
		/// Created on first use and then reused for every PhotosAdder call, so each call reports
		/// back through PhotosAdded.
		/// </summary>
		PhotosAdder.PhotosAddedDelegate paDel;
		string LsWarning;
		string LsConfirmDel;
		string LsPhotos;
		private AlbumTreeView tvAlbums;
		/// <summary>
		/// The album the pane acts on; null when nothing is selected, which disables the
		/// album-specific menu items and hides the move buttons.
		/// </summary>
		Album SelAlbum;
		/// <summary>
		/// True between BeforeLabelEdit and AfterLabelEdit, so the Del shortcut does not delete the
		/// album while its label is being typed.
		/// </summary>
		bool Editing = false;
		/// <summary>
		/// Label text captured when an edit starts, so AfterLabelEdit can tell whether the name
		/// really changed.
		/// </summary>
		string TitleBuffer;
		/// <summary>
		/// Last mouse position over the tree, used to find the node under the pointer.
		/// </summary>
		System.Drawing.Point CurrMPos;
		/// <summary>
		/// Node whose tooltip text was last filled in, so hovering over the same node does not
		/// rebuild the text.
		/// </summary>
		TreeNode currNode = null;
		private System.Windows.Forms.MenuItem miRenFile;
		/// <summary>
		/// When true, the next AfterSelect leaves SelAlbum alone, because MouseDown sets it itself;
		/// AfterSelect clears the flag again.
		/// </summary>
		bool DontUpdateSelAlbum = false;
		/// <summary>
		/// When true, the next AfterSelect sets SelAlbum whatever its action, including expand and
		/// collapse; set before deletes and non-Ctrl key presses.
		/// </summary>
		bool ForceSelAlbumUpdate = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AlbumsPane()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The order of these adds sets the image indexes: up is 0 and down is 1, matching the
			// ImageIndex values below.
			ilButtons.Images.Add(VpoResourceManager.GetImageResource("up.bmp"));
			ilButtons.Images.Add(VpoResourceManager.GetImageResource("down.bmp"));

			this.bUp.ImageIndex = 0;
			this.bDown.ImageIndex = 1;

			

			CurrMPos = new System.Drawing.Point(0,0);
			// Fills the tree before the pane is shown, so RAlbum is never null once the
			// constructor returns.
			ReloadRootAlbum();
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
		/// The root album shown in the tree
		/// </summary>
		internal RootAlbum RootAlbum
		{
			get
			{
				return RAlbum;
			}
		}

		/// <summary>
		/// The currently selected album
		/// </summary>
		internal Album SelectedAlbum
		{
			get
			{
				return SelAlbum;
			}
		}

		/// <summary>
		/// Used to call invoke without making fireopenalbum public
		/// </summary>
		/// <param name="a">Album to open</param>
		internal void FireOpenAlbum(Album a)
		{
			// Raises OpenAlbum directly with the given album instead of reading it from the
			// selected node.
			OpenAlbum(a);
		}

		/// <summary>
		/// Reload the RootAlbum, after this op the tvAlbums gets updated.
		/// </summary>
		public void ReloadRootAlbum()
		{
			// Replaces the root album and rebuilds every node; earlier node references and
			// SelAlbum are not reset here.
			this.RAlbum = RootAlbum.GetRootAlbum();
			tvAlbums.ParseRootAlbum(this.RAlbum);
		}

		/// <summary>
		/// Adds an album wit parentnode selectedtreenode
		/// </summary>
		public void AddAlbum()
		{
			AddAlbumDialog dialog = new AddAlbumDialog();

			if(dialog.ShowDialog() == DialogResult.OK)
			{
				string path = dialog.AlbumPath;
				string name = dialog.AlbumName;

				if(!Directory.Exists(path))
				{
					// The folder is created before the album file is saved into it, so a new
					// folder path from the dialog works.
					Directory.CreateDirectory(path);
				}

				try
				{
					// The album file is named after the album, for example folder "D:\Pics" and
					// name "Trip" give "D:\Pics\Trip.vpoa".
					Album album = new Album(name,path+Path.DirectorySeparatorChar+name+ ".vpoa");
					album.SaveAlbum();

					TreeNode node = new TreeNode(album.AlbumName);
					node.Tag = album;

					// With an album selected the new one becomes a child of the selected node's
					// album; otherwise it is added at the top level under the root.
					if(SelAlbum != null)
					{
						Album parent = (Album)this.tvAlbums.SelectedNode.Tag;
						parent.Albums.Add(album);
						parent.SaveAlbum();

						this.tvAlbums.SelectedNode.Nodes.Add(node);
						node.EnsureVisible();
					}
					else
					{
						this.RAlbum.Albums.Add(album);
						this.RAlbum.SaveAlbum();

						this.tvAlbums.Nodes.Add(node);
					}
					// Selecting the new node makes it the current album, so a following Add Album
					// nests under it.
					tvAlbums.SelectedNode = node;
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}
		
		/// <summary>
		/// Open an album from file, this one comes from Finding a VPOA file on disk.
		/// </summary>
		/// <param name="a">The Album</param>
		public void OpenAlbumFromFile(Album a)
		{
			// isNew stays true only when no node in the tree has the same AlbumPath. The search
			// ends as soon as it turns false.
			bool isNew = true;
			TreeNode tn;
			Album tmp;
			foreach(TreeNode node in this.tvAlbums.Nodes)
			{
				tmp = (Album)node.Tag;
				if(tmp.AlbumPath == a.AlbumPath)
				{
					isNew = false;
					tn = node;
				}
				else
				{
					tn = ParseForAlbum(node.Nodes,a);
					if(tn != null)
					{
						isNew = false;
					}
				}

				if(!isNew)
				{
					// SelAlbum is read right after this, so opening depends on AfterSelect having
					// updated it from the new selection.
					tvAlbums.SelectedNode = tn;
					tn.EnsureVisible();
					OpenAlbum(SelAlbum);
					return;
				}
			}

			if(isNew)
			{
				// An album not yet in the tree is added at the top level and the root album is
				// saved so it is listed on the next load.
				RAlbum.Albums.Add(a);
				RAlbum.SaveAlbum();

				tn = new TreeNode(a.AlbumName);
				tn.Tag = a;
				// The album's whole sub-album tree is built under the new node before it is shown.
				this.tvAlbums.ParseSubAlbums(tn.Nodes,a.Albums);
				this.tvAlbums.Nodes.Add(tn);
				tvAlbums.SelectedNode = tn;
				tn.EnsureVisible();
				OpenAlbum(SelAlbum);
			}
		}
		/// <summary>
		/// Help meethod namely the treeitems
		/// </summary>
		/// <param name="nodes"></param>
		/// <param name="a"></param>
		/// <returns></returns>
		private TreeNode ParseForAlbum(TreeNodeCollection nodes, Album a)
		{
			// Depth-first search by AlbumPath; returns the first matching node or null when no
			// descendant matches.
			Album tmp;
			TreeNode tn;
			foreach(TreeNode node in nodes)
			{
				tmp = (Album)node.Tag;
				if(tmp.AlbumPath == a.AlbumPath)
				{
					// Found
					return node;
				}
				else
				{
					tn = ParseForAlbum(node.Nodes,a);

					if(tn != null)
					{
						return tn;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Deletes a selected album
		/// </summary>
		public void DeleteAlbum()
		{
			if(SelAlbum == null)
				return;
			if(MessageBox.Show(LsConfirmDel,LsWarning,MessageBoxButtons.YesNo,MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				
				// Removing the node below changes the selection, and this flag makes that
				// AfterSelect take the new node's album as SelAlbum.
				ForceSelAlbumUpdate = true;

				// A node with no parent is a top-level album, so it is listed in the root album;
				// otherwise its parent node's album holds it.
				if(this.tvAlbums.SelectedNode.Parent == null)
				{
					this.RAlbum.Albums.Remove(SelAlbum);
					this.RAlbum.SaveAlbum();
				}
				else
				{
					try
					{
						Album parent = (Album)this.tvAlbums.SelectedNode.Parent.Tag;
						parent.SaveAlbum();
						parent.Albums.Remove(SelAlbum);
						parent.SaveAlbum();
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.Message);
						return;
					}
				}

				// Removes the files on disk for the album and all its sub-albums before the node
				// is taken out of the tree.
				DeleteAlbum(SelAlbum);

				this.tvAlbums.SelectedNode.Remove();
				// With the last node gone no AfterSelect comes, so nothing is selected any more.
				if(this.tvAlbums.SelectedNode == null)
					SelAlbum = null;
				
				// Repositions or hides the up/down buttons for whatever node is now selected.
				AdjustButtons();
				
			}
		}
		/// <summary>
		/// Delete an album in a TreeNode
		/// </summary>
		/// <param name="a">Album</param>
		private void DeleteAlbum(Album a)
		{
			// Depth first: sub-albums are removed before this album, so their files and folders go
			// before the parent's folder is checked for emptiness.
			foreach(Album album in a.Albums)
			{
				DeleteAlbum(album);
			}

			foreach(Photo.Photo photo in a.Photos)
			{
				try
				{
					// Both the photo file and its thumbnail are deleted; a failure is shown and
					// the loop goes on with the next photo.
					File.Delete(photo.Path);
					File.Delete(photo.Thumbnail);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		
			try
			{
				// Delete the thumbnail directory
				DirectoryInfo di = new DirectoryInfo(GetDirectoryFromFilePath(a.AlbumPath)+Path.DirectorySeparatorChar+"Thumbnails");
				FileInfo[] fis = di.GetFiles();
				if(fis.Length == 0)
				{
					di.Delete();
				}		
			}
			catch{}

			DirectoryInfo tdi = new DirectoryInfo(GetDirectoryFromFilePath(a.AlbumPath));

			try
			{
				File.Delete(a.AlbumPath);

				// After the album file is removed, its folder is deleted only when no files are
				// left in it.
				FileInfo[] fis = tdi.GetFiles();
				if(fis.Length == 0)
				{
					tdi.Delete();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			// Raised once for every album removed, sub-albums included, so listeners can drop
			// views of each one.
			AlbumDeleted(a);
		}

		/// <summary>
		/// Rename an album
		/// </summary>
		public void RenameAlbum()
		{
			// Starts in-place editing of the selected node; the new name is checked and saved in
			// tvAlbums_AfterLabelEdit.
			this.tvAlbums.SelectedNode.BeginEdit();
		}

		/// <summary>
		/// Add photos from file, uses openfiledialog
		/// </summary>
		public void AddPhotosFromFiles()
		{
			PhotosAdder p = new PhotosAdder();
			if(paDel == null)
			{
				paDel = new VirtualPhotoOrganizer.Util.PhotosAdder.PhotosAddedDelegate(PhotosAdded);
			}
			// The adder calls paDel back when it has added photos to SelAlbum.
			p.AddPhotosFromFiles(SelAlbum,paDel);
		}
		/// <summary>
		/// Add photos from folder, uses Folderbrowserdialog
		/// </summary>
		public void AddPhotosFromFolder()
		{
			PhotosAdder p = new PhotosAdder();
			if(paDel == null)
			{
				paDel = new VirtualPhotoOrganizer.Util.PhotosAdder.PhotosAddedDelegate(PhotosAdded);
			}
			p.AddPhotosFromDirectory(SelAlbum,paDel);
		}
		/// <summary>
		/// Sends info to invoke. Used by PhotosAdder
		/// </summary>
		/// <param name="a"></param>
		private void PhotosAdded(VirtualPhotoOrganizer.Photo.Album a)
		{
			// BeginInvoke runs the AddedPhotos handlers on the control's thread, whatever thread
			// PhotosAdder calls back on.
			this.BeginInvoke(this.AddedPhotos,new object[]{a});
		}

		/// <summary>
		/// Parses nodes to SelAlbum
		/// </summary>
		/// <param name="node">Parent node</param>
		private void ParseNode(TreeNode node)
		{
			// Rebuilds the album's sub-album list from the current child node order, so the tree
			// order is what gets saved.
			Album album = (Album)node.Tag;

			album.Albums.Clear();

			foreach(TreeNode tn in node.Nodes)
			{
				album.Albums.Add((Album)tn.Tag);
			}
			try
			{
				album.SaveAlbum();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Parses for rootalbum
		/// </summary>
		/// <param name="nodes">Parent nodes</param>
		private void ParseNode(TreeNodeCollection nodes)
		{
			// Same as the node overload but for the top-level nodes, whose order is stored in the
			// root album.
			RAlbum.Albums.Clear();

			foreach(TreeNode tn in nodes)
			{
				RAlbum.Albums.Add((Album)tn.Tag);
			}
			RAlbum.SaveAlbum();
		}

		/// <summary>
		/// Adjusts the placing of the buttons
		/// </summary>
		private void AdjustButtons()
		{
			if(SelAlbum != null)
			{
				try
				{
					// Places the up button one button height below the top of the selected node,
					// for example node top 40 and height 15 give 55.
					bUp.Top = this.tvAlbums.SelectedNode.Bounds.Top + (bUp.Height);

					// Keeps the buttons below the title bar: with a 20-pixel title any smaller top
					// becomes 21.
					if(bUp.Top < this.paneTitle.Height)
						bUp.Top = this.paneTitle.Height + 1;

					// Puts the buttons near the right edge of the tree, for example width 208
					// gives left 208 - 30 - 4 = 174, with down right below up.
					bUp.Left = this.tvAlbums.Width - (bUp.Width*2) - 4;
					bDown.Top = bUp.Top + bUp.Height;
					bDown.Left = bUp.Left;
					bUp.Show();
					bDown.Show();
				}
				catch
				{
					// Reached when no node is selected, so there is no bounds to read and the
					// buttons are hidden.
					bUp.Hide();
					bDown.Hide();
				}
			}
			else
			{
				bUp.Hide();
				bDown.Hide();
			}
		}

		/// <summary>
		/// Move the selectednode up the tree
		/// </summary>
		internal void MoveUp()
		{
			if(SelAlbum == null)
				return;
			
			TreeNodeCollection co;
			TreeNode parent = null;
			// The expanded state is saved because the clone that replaces the node is expanded or
			// collapsed to match it.
			bool expand = this.tvAlbums.SelectedNode.IsExpanded;

			if(this.tvAlbums.SelectedNode.Parent != null)
			{
				co = this.tvAlbums.SelectedNode.Parent.Nodes;
				parent = this.tvAlbums.SelectedNode.Parent;
			}
			else
			{
				co = this.tvAlbums.Nodes;
			}

			if(co.Count > 1 && this.tvAlbums.SelectedNode.Index != 0)
			{
				// The node is moved by inserting a clone one slot earlier and removing the
				// original: at index 2 the clone goes to 1, the original shifts to 3 and is then
				// removed.
				TreeNode tmp = (TreeNode)this.tvAlbums.SelectedNode.Clone();
				co.Insert(this.tvAlbums.SelectedNode.Index-1,tmp);
				co.Remove(this.tvAlbums.SelectedNode);
				this.tvAlbums.SelectedNode = tmp;

				if(expand)
				{
					tmp.Expand();
				}
				else
				{
					tmp.Collapse();
				}

				// Saves the new order into the parent album, or into the root album for top-level
				// nodes.
				if(parent != null)
				{
					ParseNode(parent);
				}
				else
				{
					ParseNode(co);
				}
			}
		}

		/// <summary>
		/// Move the selectednode down the tree
		/// </summary>
		internal void MoveDown()
		{
			if(SelAlbum == null)
				return;
			
			TreeNodeCollection co;
			TreeNode parent = null;
			bool expand = this.tvAlbums.SelectedNode.IsExpanded;

			if(this.tvAlbums.SelectedNode.Parent != null)
			{
				co = this.tvAlbums.SelectedNode.Parent.Nodes;
				parent = this.tvAlbums.SelectedNode.Parent;
			}
			else
			{
				co = this.tvAlbums.Nodes;
			}

			// Only moves when the node is not already last among its siblings.
			if(co.Count > 1 && this.tvAlbums.SelectedNode.Index < co.Count-1)
			{
				
				TreeNode tmp = (TreeNode)this.tvAlbums.SelectedNode.Clone();
				// Inserting at Index+2 lands the clone just after the next sibling; for a node at
				// 1 the clone goes to 3, and removing the original at 1 leaves it at 2.
				co.Insert(this.tvAlbums.SelectedNode.Index+2,tmp);
				co.Remove(this.tvAlbums.SelectedNode);
				this.tvAlbums.SelectedNode = tmp;

				if(expand)
				{
					tmp.Expand();
				}
				else
				{
					tmp.Collapse();
				}

				if(parent != null)
				{
					ParseNode(parent);
				}
				else
				{
					ParseNode(co);
				}
			}
		}

		/// <summary>
		/// Load in translated strings
		/// </summary>
		public void LoadStrings()
		{
			// These three strings are used later in the delete confirmation and in the node
			// tooltips.
			LsWarning = VpoResourceManager.GetString("Warning");
			LsConfirmDel = VpoResourceManager.GetString("ConfirmDel");
			LsPhotos = VpoResourceManager.GetString("Photos");

			this.paneTitle.Text = VpoResourceManager.GetString("PaneText");
			this.miAddAlbum.Text = VpoResourceManager.GetString("AddAlbum");
			this.miAddPhotos.Text = VpoResourceManager.GetString("AddPhotos");
			this.miFiles.Text = VpoResourceManager.GetString("File");
			this.miFolder.Text = VpoResourceManager.GetString("FromFol");
			this.miRen.Text = VpoResourceManager.GetString("Rename");
			this.miDel.Text = VpoResourceManager.GetString("Delete");
			this.miProp.Text = VpoResourceManager.GetString("Properties");
			this.miExpAll.Text = VpoResourceManager.GetString("ExpandAll");
			this.miColAll.Text = VpoResourceManager.GetString("CollapseAll");
			this.miUp.Text = VpoResourceManager.GetString("MoveUp");
			this.miDown.Text = VpoResourceManager.GetString("MoveDown");
			this.miRenFile.Text = VpoResourceManager.GetString("RenAlbFileFol");
		}

		/// <summary>
		/// Gets the directory of a full path
		/// </summary>
		/// <param name="path">Full path</param>
		/// <returns>Directory</returns>
		private static string GetDirectoryFromFilePath(string path)
		{
			int pos = 0;
			// Scans back for the last separator, stopping before index 0: "D:\Pics\Trip.vpoa"
			// finds it at 7 and gives "D:\Pics".
			for(pos = path.Length-1; pos > 0;pos--)
			{
				if(path[pos] == Path.DirectorySeparatorChar)
				{
					break;
				}
			}
			if(pos != 0)
			{
				return path.Substring(0,pos);
			}
			else
			{
				// With no separator after index 0, the current directory is used instead.
				return Directory.GetCurrentDirectory();
			}
		}

		/// <summary>
		/// Gets called when an album will be opened.
		/// Invokes the OpenAlbum delegate
		/// </summary>
		private void FireOpenAlbum()
		{
			try
			{
				// Throws when no node is selected; the catch below then shows nothing.
				Album album = (Album)this.tvAlbums.SelectedNode.Tag;
				OpenAlbum(album);
			}
			catch(Exception ex)
			{
				// With no node selected there is nothing to open; any other failure is shown.
				if(this.tvAlbums.SelectedNode != null)
					MessageBox.Show(ex.Message);
			}
		}

		public void UpdateToolTipState(bool active)
		{
			// Turns tooltips on or off; MouseMove only fills tooltip text while they are on.
			this.tvAlbums.ShowNodeToolTips = active;
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contMenu = new System.Windows.Forms.ContextMenu();
			this.miAddAlbum = new System.Windows.Forms.MenuItem();
			this.miAddPhotos = new System.Windows.Forms.MenuItem();
			this.miFiles = new System.Windows.Forms.MenuItem();
			this.miFolder = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.miUp = new System.Windows.Forms.MenuItem();
			this.miDown = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miExpAll = new System.Windows.Forms.MenuItem();
			this.miColAll = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miDel = new System.Windows.Forms.MenuItem();
			this.miRen = new System.Windows.Forms.MenuItem();
			this.miRenFile = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miProp = new System.Windows.Forms.MenuItem();
			this.chAlbumN = new System.Windows.Forms.ColumnHeader();
			this.chPhotos = new System.Windows.Forms.ColumnHeader();
			this.bUp = new System.Windows.Forms.Button();
			this.ilButtons = new System.Windows.Forms.ImageList(this.components);
			this.bDown = new System.Windows.Forms.Button();
			this.paneTitle = new VirtualPhotoOrganizer.Controls.PaneTitle();
			this.tvAlbums = new VirtualPhotoOrganizer.Controls.AlbumTreeView();
			this.SuspendLayout();
			// 
			// contMenu
			// 
			this.contMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miAddAlbum,
																					  this.miAddPhotos,
																					  this.menuItem5,
																					  this.miUp,
																					  this.miDown,
																					  this.menuItem6,
																					  this.miExpAll,
																					  this.miColAll,
																					  this.menuItem4,
																					  this.miDel,
																					  this.miRen,
																					  this.miRenFile,
																					  this.menuItem1,
																					  this.miProp});
			this.contMenu.Popup += new System.EventHandler(this.contMenu_Popup);
			// 
			// miAddAlbum
			// 
			this.miAddAlbum.Index = 0;
			this.miAddAlbum.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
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
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "-";
			// 
			// miUp
			// 
			this.miUp.Index = 3;
			this.miUp.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
			this.miUp.Text = "Move up";
			this.miUp.Click += new System.EventHandler(this.miUp_Click);
			// 
			// miDown
			// 
			this.miDown.Index = 4;
			this.miDown.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.miDown.Text = "Move down";
			this.miDown.Click += new System.EventHandler(this.miDown_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 5;
			this.menuItem6.Text = "-";
			// 
			// miExpAll
			// 
			this.miExpAll.Index = 6;
			this.miExpAll.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftE;
			this.miExpAll.Text = "Expand all";
			this.miExpAll.Click += new System.EventHandler(this.miExpAll_Click);
			// 
			// miColAll
			// 
			this.miColAll.Index = 7;
			this.miColAll.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftC;
			this.miColAll.Text = "Collapse all";
			this.miColAll.Click += new System.EventHandler(this.miColAll_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 8;
			this.menuItem4.Text = "-";
			// 
			// miDel
			// 
			this.miDel.Index = 9;
			this.miDel.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.miDel.Text = "Delete";
			this.miDel.Click += new System.EventHandler(this.miDel_Click);
			// 
			// miRen
			// 
			this.miRen.Index = 10;
			this.miRen.Shortcut = System.Windows.Forms.Shortcut.F2;
			this.miRen.Text = "Rename";
			this.miRen.Click += new System.EventHandler(this.miRen_Click);
			// 
			// miRenFile
			// 
			this.miRenFile.Index = 11;
			this.miRenFile.Text = "Rename album file/folder";
			this.miRenFile.Click += new System.EventHandler(this.miRenFile_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 12;
			this.menuItem1.Text = "-";
			// 
			// miProp
			// 
			this.miProp.Index = 13;
			this.miProp.Text = "Properties";
			this.miProp.Click += new System.EventHandler(this.miProp_Click);
			// 
			// chAlbumN
			// 
			this.chAlbumN.Text = "Albumname";
			this.chAlbumN.Width = 143;
			// 
			// chPhotos
			// 
			this.chPhotos.Text = "Photos";
			// 
			// bUp
			// 
			this.bUp.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bUp.ImageList = this.ilButtons;
			this.bUp.Location = new System.Drawing.Point(184, 128);
			this.bUp.Name = "bUp";
			this.bUp.Size = new System.Drawing.Size(15, 15);
			this.bUp.TabIndex = 1;
			this.bUp.Visible = false;
			this.bUp.Click += new System.EventHandler(this.bUp_Click);
			// 
			// ilButtons
			// 
			this.ilButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilButtons.ImageSize = new System.Drawing.Size(16, 16);
			this.ilButtons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// bDown
			// 
			this.bDown.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bDown.ImageList = this.ilButtons;
			this.bDown.Location = new System.Drawing.Point(184, 144);
			this.bDown.Name = "bDown";
			this.bDown.Size = new System.Drawing.Size(15, 15);
			this.bDown.TabIndex = 2;
			this.bDown.Visible = false;
			this.bDown.Click += new System.EventHandler(this.bDown_Click);
			// 
			// paneTitle
			// 
			this.paneTitle.Active = false;
			this.paneTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.paneTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.paneTitle.Location = new System.Drawing.Point(0, 0);
			this.paneTitle.Name = "paneTitle";
			this.paneTitle.Size = new System.Drawing.Size(208, 20);
			this.paneTitle.TabIndex = 3;
			// 
			// tvAlbums
			// 
			this.tvAlbums.AllowDrag = true;
			this.tvAlbums.AllowDrop = true;
			this.tvAlbums.ContextMenu = this.contMenu;
			this.tvAlbums.Cursor = System.Windows.Forms.Cursors.Default;
			this.tvAlbums.HideSelection = false;
			this.tvAlbums.HotTracking = true;
			this.tvAlbums.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.tvAlbums.LabelEdit = true;
			this.tvAlbums.Location = new System.Drawing.Point(0, 20);
			this.tvAlbums.Name = "tvAlbums";
			this.tvAlbums.Size = new System.Drawing.Size(208, 332);
			this.tvAlbums.TabIndex = 0;
			this.tvAlbums.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvAlbums_AfterCollapse);
			this.tvAlbums.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvAlbums_DragDrop);
			this.tvAlbums.DoubleClick += new System.EventHandler(this.tvAlbums_DoubleClick);
			this.tvAlbums.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAlbums_AfterLabelEdit);
			this.tvAlbums.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAlbums_AfterSelect);
			this.tvAlbums.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseUp);
			this.tvAlbums.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseMove);
			this.tvAlbums.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvAlbums_DragEnter);
			this.tvAlbums.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAlbums_BeforeLabelEdit);
			this.tvAlbums.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvAlbums_KeyDown);
			this.tvAlbums.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvAlbums_AfterExpand);
			this.tvAlbums.AlbumDropped += new VirtualPhotoOrganizer.Controls.AlbumTreeView.DelegateAlbumDropped(this.tvAlbums_AlbumDropped);
			this.tvAlbums.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseDown);
			// 
			// AlbumsPane
			// 
			this.Controls.Add(this.bDown);
			this.Controls.Add(this.bUp);
			this.Controls.Add(this.paneTitle);
			this.Controls.Add(this.tvAlbums);
			this.Name = "AlbumsPane";
			this.Size = new System.Drawing.Size(208, 352);
			this.Enter += new System.EventHandler(this.AlbumsPane_Enter);
			this.Load += new System.EventHandler(this.AlbumsPane_Load);
			this.Leave += new System.EventHandler(this.AlbumsPane_Leave);
			this.Resize += new System.EventHandler(this.AlbumsPane_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		private void AlbumsPane_Resize(object sender, System.EventArgs e)
		{
			this.paneTitle.Width = this.Width;
			this.tvAlbums.Width = this.Width;
			// The tree fills the space under the title, for example height 352 with a 20-pixel
			// title gives 332.
			this.tvAlbums.Height = this.Height - this.paneTitle.Height;
			AdjustButtons();
		}

		private void AlbumsPane_Load(object sender, System.EventArgs e)
		{
			// Menu and prompt texts are loaded when the control loads.
			LoadStrings();
		}


		private void AlbumsPane_Enter(object sender, System.EventArgs e)
		{
			// Highlights the title while the pane has focus, and Leave clears it again.
			this.paneTitle.Active = true;
		}

		private void AlbumsPane_Leave(object sender, System.EventArgs e)
		{
			this.paneTitle.Active = false;
		}

		private void tvAlbums_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// An empty label or one equal to the text captured at edit start cancels the edit, so
			// the node keeps its old name.
			if(e.Label != "" && e.Label != TitleBuffer)
			{
				Album album = (Album)e.Node.Tag;
				album.AlbumName = e.Label;
				try
				{
					album.SaveAlbum();
					AlbumNameChanged(album);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message);
					// When saving fails, the edit is cancelled so the node keeps its old text.
					e.CancelEdit = true;
				}
			}
			else
			{
				e.CancelEdit = true;
			}
			// Cleared in every case so the Del shortcut deletes albums again.
			Editing = false;
		}

		private void tvAlbums_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				
				System.Drawing.Point p = new Point(e.X,e.Y);
				// Shows the menu at the mouse point, which is already in tree coordinates.
				contMenu.Show(tvAlbums,p);
			}
		}

		private void miAddAlbum_Click(object sender, System.EventArgs e)
		{
			AddAlbum();
		}

		private void miFiles_Click(object sender, System.EventArgs e)
		{
			AddPhotosFromFiles();
		}

		private void miFolder_Click(object sender, System.EventArgs e)
		{
			AddPhotosFromFolder();
		}

		private void miDel_Click(object sender, System.EventArgs e)
		{
			// Del is this item's shortcut, so without this check pressing Del inside a label edit
			// would delete the album.
			if(!Editing)
			{
				DeleteAlbum();
			}
		}

		private void miRen_Click(object sender, System.EventArgs e)
		{
			RenameAlbum();
		}

		private void contMenu_Popup(object sender, System.EventArgs e)
		{
			// Add Album stays enabled with nothing selected, and then adds at the top level; every
			// other album item needs a selection.
			if(this.SelAlbum != null)
			{
				miDel.Enabled = true;
				miRen.Enabled = true;
				miAddPhotos.Enabled = true;
				miProp.Enabled = true;
				miUp.Enabled = true;
				miDown.Enabled = true;
				miRenFile.Enabled = true;
			}
			else
			{
				miDel.Enabled = false;
				miRen.Enabled = false;
				miAddPhotos.Enabled = false;
				miProp.Enabled = false;
				miUp.Enabled = false;
				miDown.Enabled = false;
				miRenFile.Enabled = false;
			}
		}

		private void tvAlbums_DoubleClick(object sender, System.EventArgs e)
		{
			FireOpenAlbum();
		}

		private void tvAlbums_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Plain key presses such as arrow keys make the next AfterSelect update SelAlbum; Ctrl
			// combinations such as the move shortcuts do not.
			if(!e.Control)
			{
				ForceSelAlbumUpdate = true;
			}
			if(e.KeyCode == Keys.Return)
			{
				FireOpenAlbum();
			}
		}

		internal void miProp_Click(object sender, System.EventArgs e)
		{
			// Opens a non-modal properties window for the selected node's album.
			Album a = (Album)this.tvAlbums.SelectedNode.Tag;
			AlbumProp prop = new AlbumProp(a);
			prop.Show();
		}

		private void tvAlbums_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			Editing = true;
			TitleBuffer = e.Label;
		}

		private void tvAlbums_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Clicks == 1)
			{
				// The flag stops AfterSelect from setting SelAlbum while the node under the mouse
				// is selected, because SelAlbum is set just below.
				DontUpdateSelAlbum = true;
				CurrMPos.X = e.X;
				CurrMPos.Y = e.Y;
				// PointToClient and then PointToScreen cancel each other, so GetNodeAt gets the
				// mouse's client coordinates.
				CurrMPos = this.tvAlbums.PointToClient(CurrMPos);
				CurrMPos = this.tvAlbums.PointToScreen(CurrMPos);
				this.tvAlbums.SelectedNode = this.tvAlbums.GetNodeAt(CurrMPos);
				// No AfterSelect came when the selection stayed, so the flag would skip a later one.
				DontUpdateSelAlbum = false;
				try
				{
					SelAlbum = (Album)this.tvAlbums.SelectedNode.Tag;
				}
				catch
				{
					// A click on empty space selects no node, so the Tag read throws and SelAlbum
					// becomes null.
					SelAlbum = null;
				}
				AdjustButtons();
			}
		}

		private void timerToolTip_Tick(object sender, System.EventArgs e)
		{
			
		}

		private void tvAlbums_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CurrMPos.X = e.X;
			CurrMPos.Y = e.Y;
			CurrMPos = this.tvAlbums.PointToClient(CurrMPos);
			CurrMPos = this.tvAlbums.PointToScreen(CurrMPos);

			if(tvAlbums.ShowNodeToolTips == true)
			{
				TreeNode node = this.tvAlbums.GetNodeAt(CurrMPos);
				if(node != null)
				{
					// Tooltip text is rebuilt only when the pointer reaches a new node, using the
					// album name and its photo count.
					if(node != currNode)
					{
						Album a = (Album)node.Tag;
						node.ToolTipText = String.Format("{0}\n{1} {2}",a.AlbumName,a.PhotosCount,LsPhotos);
						currNode = node;
					}
				}
			}
		}

		internal void miExpAll_Click(object sender, System.EventArgs e)
		{
			this.tvAlbums.ExpandAll();
		}

		internal void miColAll_Click(object sender, System.EventArgs e)
		{
			this.tvAlbums.CollapseAll();
		}

		private void bUp_Click(object sender, System.EventArgs e)
		{
			MoveUp();
		}

		private void bDown_Click(object sender, System.EventArgs e)
		{
			MoveDown();
		}

		private void tvAlbums_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Expanding or collapsing moves the nodes, so the buttons are placed again beside the
			// selected node.
			AdjustButtons();
		}

		private void tvAlbums_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			AdjustButtons();
		}

		private void tvAlbums_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent(typeof(TreeNode).FullName,false))
			{
				TreeNode node = (TreeNode)e.Data.GetData(typeof(TreeNode).FullName,false);
				// A node dragged from another tree is refused; the other drag types are set up
				// below.
				if(node.TreeView != tvAlbums)
				{
					e.Effect = DragDropEffects.None;
				}
			}
			else if(e.Data.GetDataPresent(typeof(ListView.SelectedListViewItemCollection).FullName,false))
			{
				e.Effect = DragDropEffects.Copy;
				// Photos dragged from a list view are copied, and listeners are told that a photo
				// drag has entered.
				PhotosEnter();
			}
			else if(e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void tvAlbums_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent(typeof(ListView.SelectedListViewItemCollection).FullName,false))
			{
				System.Drawing.Point p = new Point(e.X,e.Y);
				// Drag coordinates are screen-based and are turned into tree coordinates before
				// finding the target node.
				p = this.tvAlbums.PointToClient(p);
				TreeNode target = this.tvAlbums.GetNodeAt(p);
				if(target == null)
					return;
				Album dest = (Album)target.Tag;
				// Appends the photos held by VPOClipboard at the end of the target album, at index
				// equal to its current photo count.
				VirtualPhotoOrganizer.Photo.VPOClipboard.CopyToAlbum(dest,dest.Photos.Count);
				PhotosDropped(dest);
			}
			else if(e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				System.Drawing.Point p = new Point(e.X,e.Y);
				p = this.tvAlbums.PointToClient(p);
				TreeNode target = this.tvAlbums.GetNodeAt(p);
				if(target == null)
					return;
				Album dest = (Album)target.Tag;

				PhotosAdder p1 = new PhotosAdder();
				if(paDel == null)
				{
					paDel = new VirtualPhotoOrganizer.Util.PhotosAdder.PhotosAddedDelegate(PhotosAdded);
				}
				// Dropped files are added to the node under the pointer through the same callback
				// as the Add Photos menu.
				p1.AddPhotosFromFiles(dest,paDel,e.Data.GetData(DataFormats.FileDrop) as string[]);
			}
		}

		private void tvAlbums_AlbumDropped(TreeView srcTV, TreeNode srcParent, TreeNode destNode)
		{
			// After a node is dragged inside the tree, both the old parent's album list and the
			// new one are rebuilt from node order and saved.
			if(srcParent != null)
			{
				ParseNode(srcParent);

				if(destNode != null)
					ParseNode(destNode);
				else
					ParseNode(tvAlbums.Nodes);
			}
			else
			{
				// A source with no parent was at the top level, so the root album list is always
				// rebuilt here.
				if(destNode != null)
					ParseNode(destNode);
				ParseNode(tvAlbums.Nodes);
			}
		}

		private void miUp_Click(object sender, System.EventArgs e)
		{
			MoveUp();
		}

		private void miDown_Click(object sender, System.EventArgs e)
		{
			MoveDown();
		}

		private void tvAlbums_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Normally SelAlbum follows the selection, except after expand or collapse and when
			// MouseDown has already set it.
			if(ForceSelAlbumUpdate != true)
			{
				if(e.Action != TreeViewAction.Collapse && e.Action != TreeViewAction.Expand)
				{
					if(DontUpdateSelAlbum != true)
					{
						SelAlbum = (Album)tvAlbums.SelectedNode.Tag;
						AdjustButtons();
						miDel.Enabled = true;
					}
					DontUpdateSelAlbum = false;
				}
			}
			else
			{
				// The forced path takes the new node's album whatever the action and clears the
				// force flag.
				SelAlbum = (Album)tvAlbums.SelectedNode.Tag;
				AdjustButtons();
				ForceSelAlbumUpdate = false;
				miDel.Enabled = true;
			}
		}

		internal void miRenFile_Click(object sender, System.EventArgs e)
		{
			// The parent album is the one holding the selected album: its parent node's album, or
			// the root album for a top-level node.
			TreeNode tn = this.tvAlbums.SelectedNode.Parent;
			Album parent;
			if(tn != null)
			{
				parent = tn.Tag as Album;
			}
			else
			{
				parent = RAlbum;
			}
			// The dialog is shown modally and disposed once it closes.
			using(RenameDialog rd = new RenameDialog(SelAlbum,parent))
			{
				rd.ShowDialog();
			}
		}
	}
}
