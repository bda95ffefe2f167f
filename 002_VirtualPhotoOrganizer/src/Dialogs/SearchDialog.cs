/*
 * Runs a text search over the photos of selected albums and lists the matches, each tagged with
 * its search result. The user checks albums in a tree and picks which photo fields to match;
 * bSearch_Click packs these options and albums into a Search object, gives it two callbacks, and
 * starts it on SearchThread. Each list item's Tag holds its SearchResult, which the preview,
 * tooltip and context-menu handlers all read back. The search button also stops a running search
 * by raising EndSearchNow and joining the thread, and closing the form does the same.
 */
namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Forms;

	using VirtualPhotoOrganizer.Util;
	using VirtualPhotoOrganizer.Photo;
	using VirtualPhotoOrganizer.Controls;

	internal class SearchDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Raised by EndSearchThread to ask the running search to stop; it is raised without a null
		/// check, so a handler must be attached whenever SearchThread is alive.
		/// </summary>
		public event EndSearch EndSearchNow;
		public delegate void EndSearch();

		private string LsPixels;
		private string LsSearch;
		private string LsAbort;

		private PhotosPane PPane;
		private AlbumsPane AlbsPane;

		/// <summary>
		/// Last pointer position over lvResults in its client coordinates, written by
		/// lvResults_MouseMove and polled by tToolTip_Tick.
		/// </summary>
		private Point MousePos;
		/// <summary>
		/// Thread of the most recent search; null until the first search, and checked with IsAlive
		/// to tell whether a search is still running.
		/// </summary>
		private Thread SearchThread;

		private System.Windows.Forms.Label lbPSelect;
		private System.Windows.Forms.Button bSearch;
		private System.Windows.Forms.CheckBox cbMatchCase;
		private System.Windows.Forms.CheckBox cbAllAlbs;
		private System.Windows.Forms.PictureBox pbAnim;
		private System.Windows.Forms.Label lbEnterText;
		private System.Windows.Forms.TextBox tbSearchText;
		private System.Windows.Forms.PictureBox pbPreview;
		private System.Windows.Forms.GroupBox gbWhat;
		private System.Windows.Forms.CheckBox cbTitle;
		private System.Windows.Forms.CheckBox cbDesc;
		private System.Windows.Forms.CheckBox cbTimeTaken;
		private System.Windows.Forms.CheckBox cbPath;
		private System.Windows.Forms.ListView lvResults;
		private System.Windows.Forms.ColumnHeader colTitle;
		private System.Windows.Forms.ColumnHeader colTime;
		private System.Windows.Forms.ColumnHeader colAlbum;
		private VirtualPhotoOrganizer.Controls.AlbumTreeView tvAlbums;
		private System.Windows.Forms.ContextMenu contMenu;
		private System.Windows.Forms.MenuItem miOpenPhoto;
		private System.Windows.Forms.MenuItem miPrint;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miPInfo;
		private System.Windows.Forms.MenuItem miOpenAlbum;
		private System.Windows.Forms.ToolTip ttPhotoInfo;
		private System.Windows.Forms.Timer tToolTip;
		private System.Windows.Forms.ContextMenu contMenuTv;
		private System.Windows.Forms.MenuItem miCheckAll;
		private System.Windows.Forms.MenuItem miUncheckAll;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Index of the result whose tooltip is currently set; -1 means none, so the next hovered
		/// item always gets a new tooltip.
		/// </summary>
		private int CurrItemIndex = -1;

		public SearchDialog(AlbumsPane albPane, PhotosPane pPane)
		{
			// Controls must exist before the images, strings and album tree below are applied to
			// them.
			InitializeComponent();
			Icon = VpoResourceManager.GetAppIcon();
			pbAnim.Image = VpoResourceManager.GetImageResource("FINDFILE16.gif");
			LoadLanguageStrings();
			AlbsPane = albPane;
			PPane = pPane;
			tvAlbums.ParseRootAlbum(albPane.RootAlbum);
			// Runs only after the tree is filled from the root album, so every album node starts
			// checked.
			miCheckAll_Click(null, null);
			MousePos = new Point();
		}

		/// <summary>
		/// Lets other code queue a delegate onto the thread that owns this form's handle without
		/// waiting for it to run.
		/// </summary>
		public IAsyncResult InvokeDelegateAsync(Delegate method, params object[] args)
		{
			return this.BeginInvoke(method, args);
		}

		/// <summary>
		/// Loads the language strings, depending on the selected language.
		/// </summary>
		private void LoadLanguageStrings()
		{
			// LsSearch and LsAbort are kept because the search button switches between these two
			// labels.
			LsSearch = VpoResourceManager.GetString("Search");
			LsPixels = VpoResourceManager.GetString("Pixels");
			LsAbort = VpoResourceManager.GetString("Abort");
			this.Text = LsSearch;
			lbEnterText.Text = VpoResourceManager.GetString("EnterText");
			lbPSelect.Text = VpoResourceManager.GetString("Select");
			gbWhat.Text = VpoResourceManager.GetString("What");
			cbTitle.Text = VpoResourceManager.GetString("PTitles");
			cbDesc.Text = VpoResourceManager.GetString("PDescs");
			cbTimeTaken.Text = VpoResourceManager.GetString("TimeT");
			cbPath.Text = VpoResourceManager.GetString("PPaths");
			cbAllAlbs.Text = VpoResourceManager.GetString("AllAlbs");
			cbMatchCase.Text = VpoResourceManager.GetString("MatchCase");
			bSearch.Text = LsSearch;
			// Column indexes follow the AddRange order in InitializeComponent: Title, Album, Time
			// taken.
			lvResults.Columns[0].Text = VpoResourceManager.GetString("Title");
			lvResults.Columns[1].Text = VpoResourceManager.GetString("Album");
			lvResults.Columns[2].Text = VpoResourceManager.GetString("TimeTaken");
			miOpenAlbum.Text = VpoResourceManager.GetString("OpenAlbum");
			miOpenPhoto.Text = VpoResourceManager.GetString("OpenPhoto");
			miPrint.Text = VpoResourceManager.GetString("Print");
			miPInfo.Text = VpoResourceManager.GetString("PInfo");
			miCheckAll.Text = VpoResourceManager.GetString("CheckAll");
			miUncheckAll.Text = VpoResourceManager.GetString("UncheckAll");
		}

		/// <summary>
		/// Ends a running local search so that the thread can be
		/// properly disposed.
		/// </summary>
		/// <returns>True if a search was ended.</returns>
		private bool EndSearchThread()
		{
			// Returns true only when a live search was stopped; Join blocks the calling thread
			// until the search thread has exited.
			if (SearchThread != null && SearchThread.IsAlive)
			{
				// End local search
				EndSearchNow();
				SearchThread.Join();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Notifies us if the search has ended and stops the busy
		/// indicator animation.
		/// </summary>
		private void SearchDialog_SearchEnded()
		{
			// Puts the button back from its abort label and hides the busy animation.
			bSearch.Text = LsSearch;
			pbAnim.Visible = false;
		}

		/// <summary>
		/// Makes it easy to check all child nodes.
		/// </summary>
		/// <param name="node">Root</param>
		/// <param name="isChecked">Check or uncheck</param>
		private void ChangeCheckedState(TreeNode node, bool isChecked)
		{
			// Sets the node and then recurses depth-first, so the whole subtree gets the same
			// state.
			node.Checked = isChecked;
			foreach(TreeNode n in node.Nodes)
				ChangeCheckedState(n, isChecked);
		}

	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lbPSelect = new System.Windows.Forms.Label();
			this.bSearch = new System.Windows.Forms.Button();
			this.cbMatchCase = new System.Windows.Forms.CheckBox();
			this.cbAllAlbs = new System.Windows.Forms.CheckBox();
			this.pbAnim = new System.Windows.Forms.PictureBox();
			this.lbEnterText = new System.Windows.Forms.Label();
			this.tbSearchText = new System.Windows.Forms.TextBox();
			this.pbPreview = new System.Windows.Forms.PictureBox();
			this.gbWhat = new System.Windows.Forms.GroupBox();
			this.cbPath = new System.Windows.Forms.CheckBox();
			this.cbTimeTaken = new System.Windows.Forms.CheckBox();
			this.cbDesc = new System.Windows.Forms.CheckBox();
			this.cbTitle = new System.Windows.Forms.CheckBox();
			this.lvResults = new System.Windows.Forms.ListView();
			this.colTitle = new System.Windows.Forms.ColumnHeader();
			this.colAlbum = new System.Windows.Forms.ColumnHeader();
			this.colTime = new System.Windows.Forms.ColumnHeader();
			this.tvAlbums = new VirtualPhotoOrganizer.Controls.AlbumTreeView();
			this.contMenu = new System.Windows.Forms.ContextMenu();
			this.miOpenPhoto = new System.Windows.Forms.MenuItem();
			this.miOpenAlbum = new System.Windows.Forms.MenuItem();
			this.miPrint = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miPInfo = new System.Windows.Forms.MenuItem();
			this.ttPhotoInfo = new System.Windows.Forms.ToolTip(this.components);
			this.tToolTip = new System.Windows.Forms.Timer(this.components);
			this.contMenuTv = new System.Windows.Forms.ContextMenu();
			this.miCheckAll = new System.Windows.Forms.MenuItem();
			this.miUncheckAll = new System.Windows.Forms.MenuItem();
			this.gbWhat.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbPSelect
			// 
			this.lbPSelect.AutoSize = true;
			this.lbPSelect.Location = new System.Drawing.Point(12, 58);
			this.lbPSelect.Name = "lbPSelect";
			this.lbPSelect.Size = new System.Drawing.Size(249, 16);
			this.lbPSelect.TabIndex = 1;
			this.lbPSelect.Text = "Please select the albums that you want to search";
			// 
			// bSearch
			// 
			this.bSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bSearch.Location = new System.Drawing.Point(69, 558);
			this.bSearch.Name = "bSearch";
			this.bSearch.TabIndex = 2;
			this.bSearch.Text = "Search";
			this.bSearch.Click += new System.EventHandler(this.bSearch_Click);
			// 
			// cbMatchCase
			// 
			this.cbMatchCase.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbMatchCase.Location = new System.Drawing.Point(13, 535);
			this.cbMatchCase.Name = "cbMatchCase";
			this.cbMatchCase.Size = new System.Drawing.Size(181, 18);
			this.cbMatchCase.TabIndex = 3;
			this.cbMatchCase.Text = "Match case";
			// 
			// cbAllAlbs
			// 
			this.cbAllAlbs.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbAllAlbs.Location = new System.Drawing.Point(13, 512);
			this.cbAllAlbs.Name = "cbAllAlbs";
			this.cbAllAlbs.Size = new System.Drawing.Size(181, 18);
			this.cbAllAlbs.TabIndex = 4;
			this.cbAllAlbs.Text = "All Albums";
			this.cbAllAlbs.CheckedChanged += new System.EventHandler(this.cbAllAlbs_CheckedChanged);
			// 
			// pbAnim
			// 
			this.pbAnim.Location = new System.Drawing.Point(229, 84);
			this.pbAnim.Name = "pbAnim";
			this.pbAnim.Size = new System.Drawing.Size(48, 50);
			this.pbAnim.TabIndex = 5;
			this.pbAnim.TabStop = false;
			this.pbAnim.Visible = false;
			// 
			// lbEnterText
			// 
			this.lbEnterText.AutoSize = true;
			this.lbEnterText.Location = new System.Drawing.Point(12, 9);
			this.lbEnterText.Name = "lbEnterText";
			this.lbEnterText.Size = new System.Drawing.Size(145, 16);
			this.lbEnterText.TabIndex = 7;
			this.lbEnterText.Text = "Please enter the search text";
			// 
			// tbSearchText
			// 
			this.tbSearchText.Location = new System.Drawing.Point(13, 28);
			this.tbSearchText.Name = "tbSearchText";
			this.tbSearchText.Size = new System.Drawing.Size(187, 20);
			this.tbSearchText.TabIndex = 8;
			this.tbSearchText.Text = "";
			this.tbSearchText.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbSearchText_KeyUp);
			// 
			// pbPreview
			// 
			this.pbPreview.Location = new System.Drawing.Point(356, 393);
			this.pbPreview.Name = "pbPreview";
			this.pbPreview.Size = new System.Drawing.Size(150, 113);
			this.pbPreview.TabIndex = 9;
			this.pbPreview.TabStop = false;
			// 
			// gbWhat
			// 
			this.gbWhat.Controls.Add(this.cbPath);
			this.gbWhat.Controls.Add(this.cbTimeTaken);
			this.gbWhat.Controls.Add(this.cbDesc);
			this.gbWhat.Controls.Add(this.cbTitle);
			this.gbWhat.Location = new System.Drawing.Point(12, 395);
			this.gbWhat.Name = "gbWhat";
			this.gbWhat.Size = new System.Drawing.Size(188, 111);
			this.gbWhat.TabIndex = 10;
			this.gbWhat.TabStop = false;
			this.gbWhat.Text = "Search what";
			// 
			// cbPath
			// 
			this.cbPath.Checked = true;
			this.cbPath.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbPath.Location = new System.Drawing.Point(6, 88);
			this.cbPath.Name = "cbPath";
			this.cbPath.Size = new System.Drawing.Size(176, 18);
			this.cbPath.TabIndex = 3;
			this.cbPath.Text = "Photo path";
			// 
			// cbTimeTaken
			// 
			this.cbTimeTaken.Checked = true;
			this.cbTimeTaken.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbTimeTaken.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbTimeTaken.Location = new System.Drawing.Point(6, 65);
			this.cbTimeTaken.Name = "cbTimeTaken";
			this.cbTimeTaken.Size = new System.Drawing.Size(176, 18);
			this.cbTimeTaken.TabIndex = 2;
			this.cbTimeTaken.Text = "Time taken";
			// 
			// cbDesc
			// 
			this.cbDesc.Checked = true;
			this.cbDesc.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbDesc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbDesc.Location = new System.Drawing.Point(6, 42);
			this.cbDesc.Name = "cbDesc";
			this.cbDesc.Size = new System.Drawing.Size(176, 18);
			this.cbDesc.TabIndex = 1;
			this.cbDesc.Text = "Photo descriptions";
			// 
			// cbTitle
			// 
			this.cbTitle.Checked = true;
			this.cbTitle.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbTitle.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbTitle.Location = new System.Drawing.Point(6, 19);
			this.cbTitle.Name = "cbTitle";
			this.cbTitle.Size = new System.Drawing.Size(176, 18);
			this.cbTitle.TabIndex = 0;
			this.cbTitle.Text = "Photo titles";
			// 
			// lvResults
			// 
			this.lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.colTitle,
																						this.colAlbum,
																						this.colTime});
			this.lvResults.FullRowSelect = true;
			this.lvResults.HideSelection = false;
			this.lvResults.Location = new System.Drawing.Point(310, 84);
			this.lvResults.MultiSelect = false;
			this.lvResults.Name = "lvResults";
			this.lvResults.Size = new System.Drawing.Size(242, 303);
			this.lvResults.TabIndex = 12;
			this.lvResults.View = System.Windows.Forms.View.Details;
			this.lvResults.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvResults_KeyDown);
			this.lvResults.DoubleClick += new System.EventHandler(this.lvResults_DoubleClick);
			this.lvResults.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvResults_MouseUp);
			this.lvResults.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvResults_MouseMove);
			this.lvResults.SelectedIndexChanged += new System.EventHandler(this.lvResults_SelectedIndexChanged);
			// 
			// colTitle
			// 
			this.colTitle.Text = "Title";
			this.colTitle.Width = 82;
			// 
			// colAlbum
			// 
			this.colAlbum.Text = "Album";
			this.colAlbum.Width = 78;
			// 
			// colTime
			// 
			this.colTime.Text = "Time taken";
			this.colTime.Width = 77;
			// 
			// tvAlbums
			// 
			this.tvAlbums.AllowDrag = false;
			this.tvAlbums.CheckBoxes = true;
			this.tvAlbums.ImageIndex = -1;
			this.tvAlbums.Location = new System.Drawing.Point(12, 84);
			this.tvAlbums.Name = "tvAlbums";
			this.tvAlbums.SelectedImageIndex = -1;
			this.tvAlbums.Size = new System.Drawing.Size(188, 302);
			this.tvAlbums.TabIndex = 13;
			this.tvAlbums.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseUp);
			// 
			// contMenu
			// 
			this.contMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miOpenPhoto,
																					 this.miOpenAlbum,
																					 this.miPrint,
																					 this.menuItem3,
																					 this.miPInfo});
			this.contMenu.Popup += new System.EventHandler(this.contMenu_Popup);
			// 
			// miOpenPhoto
			// 
			this.miOpenPhoto.Index = 0;
			this.miOpenPhoto.Text = "Open photo...";
			this.miOpenPhoto.Click += new System.EventHandler(this.miOpenPhoto_Click);
			// 
			// miOpenAlbum
			// 
			this.miOpenAlbum.Index = 1;
			this.miOpenAlbum.Text = "Open album";
			this.miOpenAlbum.Click += new System.EventHandler(this.miOpenAlbum_Click);
			// 
			// miPrint
			// 
			this.miPrint.Index = 2;
			this.miPrint.Text = "Print...";
			this.miPrint.Click += new System.EventHandler(this.miPrint_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "-";
			// 
			// miPInfo
			// 
			this.miPInfo.Index = 4;
			this.miPInfo.Text = "Photo-Info";
			this.miPInfo.Click += new System.EventHandler(this.miPInfo_Click);
			// 
			// ttPhotoInfo
			// 
			this.ttPhotoInfo.AutoPopDelay = 5000;
			this.ttPhotoInfo.InitialDelay = 500;
			this.ttPhotoInfo.ReshowDelay = 100;
			// 
			// tToolTip
			// 
			this.tToolTip.Enabled = true;
			this.tToolTip.Tick += new System.EventHandler(this.tToolTip_Tick);
			// 
			// contMenuTv
			// 
			this.contMenuTv.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.miCheckAll,
																					   this.miUncheckAll});
			this.contMenuTv.Popup += new System.EventHandler(this.contMenuTv_Popup);
			// 
			// miCheckAll
			// 
			this.miCheckAll.Index = 0;
			this.miCheckAll.Text = "Check all";
			this.miCheckAll.Click += new System.EventHandler(this.miCheckAll_Click);
			// 
			// miUncheckAll
			// 
			this.miUncheckAll.Index = 1;
			this.miUncheckAll.Text = "Uncheck all";
			this.miUncheckAll.Click += new System.EventHandler(this.miUncheckAll_Click);
			// 
			// SearchDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(564, 592);
			this.Controls.Add(this.tvAlbums);
			this.Controls.Add(this.lvResults);
			this.Controls.Add(this.gbWhat);
			this.Controls.Add(this.pbPreview);
			this.Controls.Add(this.tbSearchText);
			this.Controls.Add(this.lbEnterText);
			this.Controls.Add(this.pbAnim);
			this.Controls.Add(this.cbAllAlbs);
			this.Controls.Add(this.cbMatchCase);
			this.Controls.Add(this.bSearch);
			this.Controls.Add(this.lbPSelect);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchDialog";
			this.Text = "Search";
			this.Closed += new System.EventHandler(this.SearchDialog_FormClosed);
			this.gbWhat.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region EventHandlers

		/// <summary>
		/// Disables the tree view for album selection if
		/// all albums were selected.
		/// </summary>
		private void cbAllAlbs_CheckedChanged(object sender, System.EventArgs e)
		{
			// While all albums are searched the tree is disabled, because AddAlbumsFromNode then
			// ignores the check boxes.
			if(cbAllAlbs.Checked)
				tvAlbums.Enabled = false;
			else
				tvAlbums.Enabled = true;
		}

		/// <summary>
		/// The button doubles as an abort button: a click during a search only stops that search
		/// and starts no new one; the next click starts a search.
		/// </summary>
		private void bSearch_Click(object sender, System.EventArgs e)
		{
			// Abort if another search is running and only continue
			// if it doesn't return true, since then no search had
			// to be aborted.
			if(EndSearchThread())
				return;

			// Empty search text returns before any UI state is changed.
			if (tbSearchText.Text.Length == 0)
				return;
			
			// Get search type
			VirtualPhotoOrganizer.Util.Search.SearchType st;
			// st is declared without new, so each of its fields must be assigned before it is
			// passed on.
			st.MatchCase = cbMatchCase.Checked;
			st.Title = cbTitle.Checked;
			st.Description = cbDesc.Checked;
			st.TimeTaken = cbTimeTaken.Checked;
			st.Path = cbPath.Checked;
			AlbumCollection rElements = BuildAlbumsList();

			// Switches to the busy state and clears old results; CurrItemIndex is reset so the
			// tooltip does not refer to an index from the cleared list.
			bSearch.Text = LsAbort;
			pbAnim.Visible = true;
			lvResults.Items.Clear();
			CurrItemIndex = -1;

			// The Search receives this form, the text, the albums and the options, and reports
			// back through the two delegates set next.
			Search search = new Search(this, tbSearchText.Text, rElements, st);
			search.ResultUpdate = new VirtualPhotoOrganizer.Util.Search.SearchResultUpdate(s_ResultUpdate);
			search.SearchEnded = new VirtualPhotoOrganizer.Util.Search.SearchEndedDelegate(this.SearchDialog_SearchEnded);
			// The search runs on its own thread so the dialog keeps handling input, including an
			// abort click.
			SearchThread = new Thread(new ThreadStart(search.ExecuteSearch));
			SearchThread.Start();
		}

		/// <summary>
		/// Gets the new search results and adds them to the list view.
		/// </summary>
		/// <param name="sr">The new result info class.</param>
		private void s_ResultUpdate(Search.SearchResult sr)
		{
			// Subitem order matches the columns: title, album name, time taken.
			ListViewItem item = new ListViewItem(new string[]{sr.Photo.Title, sr.Album.AlbumName,
				sr.Photo.TimeTaken.ToString()});
			// Keeps the full result so the preview, tooltip and menu handlers can find the photo
			// and its album.
			item.Tag = sr;
			lvResults.Items.Add(item);
			lvResults.Invalidate();
		}

		/// <summary>
		/// Creates an AlbumCollection with all searched albums from the tree view.
		/// </summary>
		private VirtualPhotoOrganizer.Photo.AlbumCollection BuildAlbumsList()
		{
			// Walks every root node of the tree and its descendants.
			AlbumCollection ac = new AlbumCollection();
			foreach(TreeNode node in tvAlbums.Nodes)
				AddAlbumsFromNode(ac, node);
			return ac;
		}

		/// <summary>
		/// Resursive function to check checked tree view nodes and add them
		/// to an AlbumCollection.
		/// </summary>
		/// <param name="node">Start node.</param>
		private void AddAlbumsFromNode(AlbumCollection albs, TreeNode node)
		{
			// With all albums chosen every node is added regardless of its check state; recursion
			// continues under unchecked nodes, so a checked child of an unchecked album is still
			// searched.
			if(node.Checked || cbAllAlbs.Checked)
				albs.Add(node.Tag as Album);
			foreach(TreeNode n in node.Nodes)
				AddAlbumsFromNode(albs, n);
		}

		/// <summary>
		/// Handles the enter key explicitly in the search field.
		/// </summary>
		private void tbSearchText_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Enter runs the same path as the button, so it also stops a running search.
			if(e.KeyCode == Keys.Return)
				bSearch_Click(null, null);
		}

		/// <summary>
		/// Updates the preview pictureBox based on the current image selection.
		/// </summary>
		private void lvResults_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The previous preview is disposed before it is replaced, since an image from
			// Image.FromFile holds its file until disposed.
			if ( pbPreview.Image != null )
			{
				pbPreview.Image.Dispose();
				pbPreview.Image = null;
			}

			if(lvResults.SelectedItems.Count > 0)
			{
				Search.SearchResult sr = (Search.SearchResult)
					lvResults.SelectedItems[0].Tag;
				// The preview shows the photo's thumbnail file, not the full image.
				pbPreview.Image = Image.FromFile(sr.Photo.Thumbnail);
			}
		}

		/// <summary>
		/// Form closed, r.I.p. search.
		/// </summary>
		private void SearchDialog_FormClosed(object sender, System.EventArgs e)
		{
			// Again, stop all search threads.
			EndSearchThread();

			// Releases the preview image that lvResults_SelectedIndexChanged left in place.
			if ( pbPreview.Image != null )
				pbPreview.Image.Dispose();
		}

		/// <summary>
		/// Handles right-clicks and spawns a popup menu.
		/// </summary>
		private void lvResults_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The menu appears at the click point relative to the list.
			if(e.Button == MouseButtons.Right)
				contMenu.Show(lvResults, new System.Drawing.Point(e.X, e.Y));
		}

		/// <summary>
		/// Enables or disables items on the poup menu based on the selected item.
		/// </summary>
		private void contMenu_Popup(object sender, System.EventArgs e)
		{
			bool isEnabled;
			// Every item in this menu reads SelectedItems[0], so all of them are disabled when
			// nothing is selected.
			if(lvResults.SelectedIndices.Count == 0)
				isEnabled = false;
			else
				isEnabled = true;
			miOpenAlbum.Enabled = isEnabled;
			miOpenPhoto.Enabled = isEnabled;
			miPInfo.Enabled = isEnabled;
			miPrint.Enabled = isEnabled;
		}

		/// <summary>
		/// Prints out the current selected photo.
		/// </summary>
		private void miPrint_Click(object sender, System.EventArgs e)
		{
			Search.SearchResult sr = (Search.SearchResult)
				lvResults.SelectedItems[0].Tag;
			// Wraps the single photo in a collection for Printer; printing runs on a separate
			// thread that is not tracked or joined.
			PhotoCollection pc = new PhotoCollection();
			pc.Add(sr.Photo);
			Printer p = new Printer(pc);
			Thread PrintThread = new Thread(new ThreadStart(p.Print));
			PrintThread.Start();
		}

		/// <summary>
		/// Opens the current selected photo.
		/// </summary>
		private void miOpenPhoto_Click(object sender, System.EventArgs e)
		{
			Search.SearchResult sr = (Search.SearchResult)
				lvResults.SelectedItems[0].Tag;
			// The editor gets the album's whole photo list and the photo's position in it,
			// starting at the chosen photo.
			PhotoEditor editor = new PhotoEditor(sr.Album.Photos,
				sr.Album.Photos.IndexOf(sr.Photo), PPane);
			editor.Show();
		}

		/// <summary>
		/// Opens the parent album of the current selected photo.
		/// </summary>
		private void miOpenAlbum_Click(object sender, System.EventArgs e)
		{
			Search.SearchResult sr = (Search.SearchResult)
				lvResults.SelectedItems[0].Tag;
			// Hands the result's album to the albums pane to open.
			AlbsPane.FireOpenAlbum(sr.Album);
		}

		/// <summary>
		/// Opens up a dialog to show the current selected photo's properties.
		/// </summary>
		private void miPInfo_Click(object sender, System.EventArgs e)
		{
			Search.SearchResult sr = (Search.SearchResult)
				lvResults.SelectedItems[0].Tag;
			// Shown modally, so the search dialog waits until the info dialog closes.
			ImageInfoDialog dlgPInfo = new ImageInfoDialog(sr.Album, sr.Album.Photos.IndexOf(sr.Photo));
			dlgPInfo.ShowDialog();
		}

		/// <summary>
		/// Simulates a double click for the return key.
		/// </summary>
		private void lvResults_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Return acts like a double-click and does nothing without a selection.
			if(e.KeyCode == Keys.Return && lvResults.SelectedItems.Count > 0)
				miOpenPhoto_Click(null, null);
		}

		/// <summary>
		/// Opens the current selected photo on double-click.
		/// </summary>
		private void lvResults_DoubleClick(object sender, System.EventArgs e)
		{
			if(lvResults.SelectedItems.Count > 0)
				miOpenPhoto_Click(null, null);
		}

		/// <summary>
		/// Updates the current mouse position.
		/// </summary>
		private void lvResults_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Point is a struct, so the field itself is updated in place.
			MousePos.X = e.X;
			MousePos.Y = e.Y;
		}

		/// <summary>
		/// Checks the mouse position periodicly to determine if a new tooltip
		/// must be created for a new photo item.
		/// </summary>
		private void tToolTip_Tick(object sender, System.EventArgs e)
		{
			// Example: while the pointer stays over item 3 and CurrItemIndex is 3 nothing changes;
			// moving to item 4 builds a new tooltip and stores 4; leaving all items resets to -1
			// and removes the tooltip.
			ListViewItem item = lvResults.GetItemAt(MousePos.X, MousePos.Y);
			if(item != null)
			{
				int i = item.Index;
				if(i != CurrItemIndex)
				{
					string strToolTip;
					Search.SearchResult sr = (Search.SearchResult)lvResults.Items[i].Tag;
					PhotoInfo pInfo = new PhotoInfo(sr.Album, sr.Album.Photos.IndexOf(sr.Photo));
					// Lines are title, image type, file size, width x height with the pixels
					// label, and time taken.
					strToolTip = pInfo.PhotoTitle + '\n' + pInfo.ImageType + '\n'
						+ pInfo.FileSizeStr + '\n' + pInfo.ImageWidth
						+ " x " + pInfo.ImageHeight + ' ' + LsPixels + '\n' + pInfo.TimeTaken;
					ttPhotoInfo.SetToolTip(lvResults, strToolTip);
					CurrItemIndex = i;
				}
			}
			else
			{
				CurrItemIndex = -1;
				ttPhotoInfo.RemoveAll();
			}
		}

		/// <summary>
		/// Checks all nodes.
		/// </summary>
		private void miCheckAll_Click(object sender, System.EventArgs e)
		{
			// Same effect as the constructor's call: every node in every root subtree gets
			// checked.
			foreach(TreeNode node in tvAlbums.Nodes)
				ChangeCheckedState(node, true);
		}

		/// <summary>
		/// Unchecks all nodes.
		/// </summary>
		private void miUncheckAll_Click(object sender, System.EventArgs e)
		{
			// Clears every check box; with no album checked and all albums off, a search gets an
			// empty album collection.
			foreach(TreeNode node in tvAlbums.Nodes)
				ChangeCheckedState(node, false);
		}

		/// <summary>
		/// Handles right-clicks and spawns a popup menu.
		/// </summary>
		private void tvAlbums_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The check menu is shown at the click point relative to the tree.
			if(e.Button == MouseButtons.Right)
				contMenuTv.Show(tvAlbums, new System.Drawing.Point(e.X, e.Y));
		}

		/// <summary>
		/// Dis- or enables the menu items if the tree view is empty.
		/// </summary>
		private void contMenuTv_Popup(object sender, System.EventArgs e)
		{
			bool isEnabled;
			// Checking or unchecking is only offered when the tree has at least one root node.
			if(tvAlbums.Nodes.Count == 0)
				isEnabled = false;
			else
				isEnabled = true;
			miCheckAll.Enabled = isEnabled;
			miUncheckAll.Enabled = isEnabled;
		}

		#endregion
	}
}
