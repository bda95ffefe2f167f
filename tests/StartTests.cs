/*
 * Tests of the organizer's start-up and albums pane, run against real files: the constructor
 * points XDG_CONFIG_HOME and the default album folder at a new temporary folder, and each test
 * builds albums there, shows MainForm and drives the pane, tree and dialogs. Some calls go
 * straight to public members and others reach non-public ones through reflection. Modal dialogs
 * and message boxes are answered by WinForms timers, which tick inside the message loop the modal
 * dialog runs. Dispose closes every open form, disposes the window and the answer timer, and
 * deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VirtualPhotoOrganizer;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The start (Main's pieces, the main window) and the albums pane's actions, each test in a fresh
	/// per-user data folder (XDG_CONFIG_HOME) and album folder.
	/// </summary>
	public class StartTests : IDisposable
	{
		/// <summary>
		/// The per-instance temporary folder; it is both the per-user data folder and the default
		/// album folder.
		/// </summary>
		readonly string Dir;
		/// <summary>
		/// The settings object from XmlHandler; tests change it before showing the window and then
		/// read the saved file back through new Settings().
		/// </summary>
		readonly Settings Settings;
		/// <summary>
		/// Kept so that Dispose can dispose the window even when a test fails before closing it.
		/// </summary>
		MainForm Main;
		/// <summary>
		/// Only AnswerMessageBoxes stores its timer here, so that Dispose stops it;
		/// AnswerAddAlbum's timers stop themselves.
		/// </summary>
		Timer Answer;

		public StartTests()
		{
			// The "N" format gives 32 hex digits with no hyphens, so every instance gets a folder
			// name of its own.
			Dir = Path.Combine(Path.GetTempPath(), "vpostart" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			// Set before VpoSettings is read on the next line, so the per-user data folder is this
			// test's folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
			Settings = XmlHandler.VpoSettings;
			// The update check would ask the updater about the test runner's own folder.
			Settings.CheckForUpdates = false;
			// MakeAlbum and the AddAlbum tests then find album folders directly below Dir.
			Settings.DefaultAlbumFolder = Dir;
		}

		public void Dispose()
		{
			// Closing a form removes it from Application.OpenForms, and changing that collection
			// while it is enumerated throws, so the loop walks a copy.
			foreach(Form f in new System.Collections.ArrayList(Application.OpenForms))
				f.Close();
			if(Main != null)
				Main.Dispose();
			if(Answer != null)
				Answer.Dispose();
			// A failed delete is ignored, so cleanup cannot fail a test that has already passed.
			try { Directory.Delete(Dir, true); } catch { }
		}

		MainForm ShowMain(string albumFile)
		{
			// AlbumFileToOpen is set before Show because the start-up code opens it while the
			// window comes up.
			Main = new MainForm();
			Main.AlbumFileToOpen = albumFile;
			Main.Show();
			// Runs the messages that Show queued, so the start-up work has finished when the test
			// goes on.
			Application.DoEvents();
			return Main;
		}

		AlbumsPane Pane { get { return Main.AlbumsPane; } }

		AlbumTreeView Tree
		{
			get
			{
				// Only the pane's direct children are searched; null is returned if none of them
				// is an AlbumTreeView.
				foreach(Control c in Pane.Controls)
					if(c is AlbumTreeView)
						return (AlbumTreeView)c;
				return null;
			}
		}

		static T Field<T>(object o, string name)
		{
			// Finds a non-public instance field declared on the object's runtime type and casts
			// its value to T.
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// An album file in its own folder below Dir
		/// </summary>
		string MakeAlbum(string name)
		{
			// Each album gets a folder of its own: MakeAlbum("Trip") saves Dir/Trip/Trip.vpoa and
			// returns that path.
			Directory.CreateDirectory(Path.Combine(Dir, name));
			string path = Path.Combine(Path.Combine(Dir, name), name + ".vpoa");
			new Album(name, path).SaveAlbum();
			return path;
		}

		/// <summary>
		/// A click in the albums tree, as the tree raises it
		/// </summary>
		void ClickTree(System.Drawing.Point p)
		{
			// OnMouseDown is protected, so it is invoked through reflection; this runs the tree's
			// own mouse-down handling as a real left click with one click and no wheel delta, with
			// no pointer or focus needed.
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(Tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
		}

		/// <summary>
		/// Answers the AddAlbumDialog that AlbumsPane.AddAlbum shows with the album name (null keeps
		/// the dialog's defaults); the timer closes every dialog still open after five seconds, so
		/// the test can never hang.
		/// </summary>
		static void AnswerAddAlbum(string name)
		{
			// The timer has to be started before AddAlbum, because the modal dialog blocks the
			// caller and only the dialog's message loop lets the tick run.
			Timer t = new Timer();
			t.Interval = 50;
			int ticks = 0;
			t.Tick += delegate
			{
				foreach(Form f in Application.OpenForms)
				{
					if(f is AddAlbumDialog)
					{
						// Stopped first so that a later tick cannot answer a dialog that is
						// already closing; setting DialogResult on the modal form ends its
						// ShowDialog with OK.
						t.Stop();
						if(name != null)
							Field<TextBox>(f, "tbAlbumName").Text = name;
						f.DialogResult = DialogResult.OK;
						return;
					}
				}
				// Ticks come every 50 ms, so more than 100 of them are the five seconds named
				// above.
				if(++ticks > 100)
				{
					t.Stop();
					// Only modal forms are closed, which leaves the main window open for Dispose.
					foreach(Form f in new System.Collections.ArrayList(Application.OpenForms))
						if(f.Modal)
							f.Close();
				}
			};
			t.Start();
		}

		/// <summary>
		/// Answers each message box that comes up with answer, until the test ends
		/// </summary>
		void AnswerMessageBoxes(DialogResult answer)
		{
			// Kept in Answer because this timer never stops itself; it answers every message box
			// until Dispose disposes it.
			Timer t = Answer = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				// The message box form is matched by its type name, since the type is not public.
				foreach(Form f in new System.Collections.ArrayList(Application.OpenForms))
					if(f.GetType().Name == "MessageBoxForm")
						f.DialogResult = answer;
			};
			t.Start();
		}

		string[] RootAlbumNames()
		{
			// Names in the root album's order, which lets the move and drag tests check both
			// membership and order.
			AlbumCollection albums = RootAlbum.GetRootAlbum().Albums;
			string[] names = new string[albums.Count];
			for(int i = 0; i < names.Length; i++)
				names[i] = albums[i].AlbumName;
			return names;
		}

		[Fact]
		public void Start_WindowSizeSplitterAndToolTipsComeFromSettingsAndAreSavedOnClose()
		{
			Settings.MainWidth = 640;
			Settings.MainHeight = 480;
			Settings.MainMaximized = false;
			Settings.APSplitPos = 150;
			// With the quick album info off, the tree is expected to show no node tooltips.
			Settings.ShowQuickAlbumInfo = false;
			ShowMain(null);
			Assert.Equal(640, Main.Width);
			Assert.Equal(150, Pane.Width);
			Assert.False(Tree.ShowNodeToolTips);

			Main.Width = 700;
			Pane.Width = 180;
			Main.Close();
			// A new Settings reads back what closing the window saved, not the shared object
			// changed above.
			Settings read = new Settings();
			Assert.Equal(700, read.MainWidth);
			Assert.Equal(180, read.APSplitPos);
			// The window was shown in its normal state, so the saved state is not maximized.
			Assert.False(read.MainMaximized);
		}

		[Fact]
		public void Start_LanguageDialogOfTheFirstStartClearsFirstStart()
		{
			Settings.FirstStart = true;
			// Saved as true first, so the false read back at the end can only come from the
			// dialog's OK.
			Settings.SaveSettings();
			using(ChooseLanguageDialog dialog = new ChooseLanguageDialog(Settings))
			{
				dialog.Show();
				// Keys typed into the box (into Mono's edit field where it has one) name no language.
				ComboBox cb = Field<ComboBox>(dialog, "cbLang");
				// The characters go to the edit field where the combo box has one, and to the
				// combo box itself otherwise.
				Control edit = Field<Control>(cb, "textbox_ctrl") ?? cb;
				MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
				foreach(char c in "Klingon")
					wndProc.Invoke(edit, new object[] { Message.Create(edit.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
				// OK is clicked while the box holds text that matches no language.
				Field<Button>(dialog, "bOK").PerformClick();
			}
			Assert.False(new Settings().FirstStart);
		}

		[Fact]
		public void Start_SplashScreenClosedBeforeItsWindowIsUpOrUnderAMessageBoxCloses()
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			// The splash screen is created on a thread of its own; the loop spins until that
			// thread has set SplashScreen, and the 20-second end bounds every wait in this test.
			SplashScrn.ShowSplashScreen();
			while(SplashScrn.SplashScreen == null && DateTime.Now < end)
				;
			// Right after the splash thread has made the form: its window may not be there yet.
			SplashScrn.CloseSplashScreen(null);
			// Waits until the window exists, so the second case starts with a splash screen that
			// is fully up.
			while(!SplashScrn.SplashScreen.IsHandleCreated && DateTime.Now < end)
				System.Threading.Thread.Sleep(10);
			SplashScrn splash = SplashScrn.SplashScreen;
			// Asked again while a message box of another thread is up (the update check's error,
			// say), which leaves every other window disabled until it is answered.
			Form box = null;
			// The message box runs on a thread of its own, the way an update-check error would.
			new System.Threading.Thread(delegate() { MessageBox.Show("Update?"); }).Start();
			// OpenForms is filled by other threads too, so each pass enumerates it under a lock
			// and waits for the box's window to exist.
			while(box == null && DateTime.Now < end)
				lock(Application.OpenForms)
					foreach(Form f in Application.OpenForms)
						if(f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated)
							box = f;
			SplashScrn.CloseSplashScreen(null);
			// The second close counts as done only once the splash form is disposed, which the
			// assertion below checks.
			while(!splash.IsDisposed && DateTime.Now < end)
				System.Threading.Thread.Sleep(10);
			// The box belongs to its own thread, so Close is posted to that thread through
			// BeginInvoke.
			box.BeginInvoke(new MethodInvoker(box.Close));
			Assert.True(splash.IsDisposed);
		}

		[Fact]
		public void Start_AlbumFileOfTheCommandLineIsOpenedInTheTreeOnce()
		{
			string path = MakeAlbum("Trip");
			Album opened = null;
			// The window is built by hand rather than by ShowMain, so that OpenAlbum is subscribed
			// before Show raises it.
			Main = new MainForm();
			Main.AlbumFileToOpen = path;
			Pane.OpenAlbum += delegate(Album a) { opened = a; };
			Main.Show();
			Application.DoEvents();

			Assert.Equal(path, opened.AlbumPath);
			Assert.Equal("Trip", Tree.SelectedNode.Text);
			Assert.Equal(new string[] { "Trip" }, RootAlbumNames());

			// The same file again selects the node it already has.
			Pane.OpenAlbumFromFile(new Album(path));
			// Opening the same path a second time leaves a single node in the tree.
			Assert.Single(Tree.Nodes);
		}

		[Fact]
		public void Start_StatusBarShowsClipboardCount()
		{
			ShowMain(null);
			StatusBar bar = null;
			foreach(Control c in Main.Controls)
				if(c is StatusBar)
					bar = (StatusBar)c;
			PhotoCollection photos = new PhotoCollection();
			photos.Add(new VirtualPhotoOrganizer.Photo.Photo("a.jpg", "a.jpg", "a", "", DateTime.Now));
			VPOClipboard.CopyToClipboard(photos, new Album("x", Path.Combine(Dir, "x.vpoa")));
			// Panel 1 of the status bar carries the clipboard count, here one photo.
			Assert.Contains("1", bar.Panels[1].Text);
		}

		[Theory]
		[InlineData(99, true)]
		[InlineData(0, false)]
		[InlineData(-1, false)]
		public void Start_UpdateCheckAsksTheUpdater(int major, bool expected)
		{
			string desc = Path.Combine(Dir, "update.xml");
			// With -1 no description file is written, so the updater has nothing to compare and no
			// update is waiting.
			if(major >= 0)
				File.WriteAllText(desc, "<Update><File name=\"VirtualPhotoOrganizer.exe\"><Version major=\"" + major +
					"\" minor=\"0\"/><Download url=\"file:///x.zip\" hash=\"\" size=\"1\" type=\"zip\"/></File></Update>");
			string xml = Path.Combine(Dir, "Updater.xml");
			// The updater's config points the organizer's executable at MainForm's assembly and at
			// the description written above.
			File.WriteAllText(xml, "<Updater><File name=\"VirtualPhotoOrganizer.exe\" path=\"" +
				typeof(MainForm).Assembly.Location + "\" updatefile=\"" + desc + "\"/></Updater>");
			Assert.Equal(expected, MainForm.UpdateWaiting(xml));
		}

		[Fact]
		public void Albums_AddAlbumThenSubAlbumOfTheSelected()
		{
			ShowMain(null);
			AnswerAddAlbum("Summer");
			// The timer answers the dialog with "Summer"; the album is saved under
			// Dir/Summer/Summer.vpoa and its node is selected.
			Pane.AddAlbum();
			string summer = Path.Combine(Path.Combine(Dir, "Summer"), "Summer.vpoa");
			Assert.True(File.Exists(summer));
			Assert.Equal("Summer", Tree.SelectedNode.Text);

			AnswerAddAlbum("Beach");
			// Summer is still selected, so Beach becomes its sub-album: the root keeps only
			// Summer, and Summer's saved file lists Beach.
			Pane.AddAlbum();
			Assert.True(File.Exists(Path.Combine(Path.Combine(Dir, "Beach"), "Beach.vpoa")));
			Assert.Equal(new string[] { "Summer" }, RootAlbumNames());
			Assert.Equal("Beach", new Album(summer).Albums[0].AlbumName);

			// A click on the node already selected changes no selection; the next album is its
			// child, and the album actions then act on it.
			System.Drawing.Rectangle r = Tree.SelectedNode.Bounds;
			// Clicks the centre of the selected Day1's parent; for bounds at (20, 18) with size
			// 40×16 that is (40, 26).
			ClickTree(new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2));
			AnswerAddAlbum("Day1");
			Pane.AddAlbum();
			Assert.Equal("Day1", Tree.SelectedNode.Text);
			Assert.Same(Tree.SelectedNode.Tag, Pane.SelectedAlbum);
		}

		[Fact]
		public void Albums_AlbumsAddedWithTheDefaultsGetFoldersOfTheirOwn()
		{
			ShowMain(null);
			for(int i = 0; i < 2; i++)
			{
				// A click on empty space: the new album goes to the top level.
				ClickTree(new System.Drawing.Point(5, Tree.ClientSize.Height - 5));
				// The click 5 pixels in from the left and bottom edges is expected to hit no node,
				// so each default album goes to the top level.
				AnswerAddAlbum(null);
				Pane.AddAlbum();
				Assert.Same(Tree.SelectedNode.Tag, Pane.SelectedAlbum);
			}
			Assert.Equal(2, RootAlbum.GetRootAlbum().Albums.Count);
			string first = ((Album)Tree.Nodes[0].Tag).AlbumPath, second = ((Album)Tree.Nodes[1].Tag).AlbumPath;
			// Two albums with the dialog's default name still end up in different folders.
			Assert.NotEqual(Path.GetDirectoryName(first), Path.GetDirectoryName(second));
			Assert.True(File.Exists(first) && File.Exists(second));
		}

		[Theory]
		[InlineData("Holiday", "Holiday")]
		[InlineData("", "Trip")]
		public void Albums_RenameByLabelEdit(string label, string expected)
		{
			string path = MakeAlbum("Trip");
			ShowMain(path);
			TreeNode node = Tree.Nodes[0];
			Tree.Focus();
			// BeginEdit puts a TextBox among the tree's controls once the queued messages have
			// run.
			node.BeginEdit();
			Application.DoEvents();
			foreach(Control c in Tree.Controls)
				if(c is TextBox)
					c.Text = label;
			// false commits the edit; an empty label keeps the old name "Trip", as the second data
			// row shows.
			node.EndEdit(false);
			Application.DoEvents();
			Assert.Equal(expected, new Album(path).AlbumName);
		}

		[Fact]
		public void Albums_RenameAlbumFileAndFolder()
		{
			string path = MakeAlbum("Trip");
			Album trip = new Album(path);
			string photo = Path.Combine(Path.GetDirectoryName(path), "p.png");
			string thumb = Path.Combine(Path.Combine(Path.GetDirectoryName(path), "Thumbnails"), "th_p.png");
			Directory.CreateDirectory(Path.GetDirectoryName(thumb));
			File.WriteAllText(photo, "");
			File.WriteAllText(thumb, "");
			trip.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(photo, thumb, "p", "", DateTime.Now));
			trip.SaveAlbum();
			// A file that already holds the name Taken, so the first rename of the file fails.
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "Taken.vpoa"), "");
			ShowMain(path);
			// Answers the error box the failed rename shows, and any later box, with OK.
			AnswerMessageBoxes(DialogResult.OK);
			using(RenameDialog rd = new RenameDialog(Pane.SelectedAlbum, Pane.RootAlbum))
			{
				rd.Show();
				// The folder is renamed, but the file name is taken: the error is shown and the
				// user tries again with another name.
				Field<TextBox>(rd, "tbFileN").Text = "Taken";
				// The folder name is given once, and the retry below changes only the file name.
				Field<TextBox>(rd, "tbFolN").Text = "JourneyDir";
				Field<Button>(rd, "bOK").PerformClick();
				Field<TextBox>(rd, "tbFileN").Text = "Journey";
				Field<Button>(rd, "bOK").PerformClick();
			}
			string moved = Path.Combine(Path.Combine(Dir, "JourneyDir"), "Journey.vpoa");
			Assert.True(File.Exists(moved));
			// The old folder is gone, so the folder was moved rather than copied.
			Assert.False(Directory.Exists(Path.Combine(Dir, "Trip")));
			Assert.Equal(moved, RootAlbum.GetRootAlbum().Albums[0].AlbumPath);
			// The album the photos pane shows: photo and thumbnail both in the renamed folder.
			VirtualPhotoOrganizer.Photo.Photo p = Pane.SelectedAlbum.Photos[0];
			// The photo's path and its thumbnail's path both have to follow the folder to its new
			// name.
			Assert.True(File.Exists(p.Path));
			Assert.True(File.Exists(p.Thumbnail));
		}

		[Fact]
		public void Albums_MoveUpAndDownAreSaved()
		{
			ShowMain(MakeAlbum("A"));
			// Opening B selects it, so MoveUp and MoveDown act on B at index 1.
			Pane.OpenAlbumFromFile(new Album(MakeAlbum("B")));
			Pane.MoveUp();
			Assert.Equal(new string[] { "B", "A" }, RootAlbumNames());
			Pane.MoveDown();
			Assert.Equal(new string[] { "A", "B" }, RootAlbumNames());
		}

		[Fact]
		public void Albums_DragNodeIntoAnotherAndBackToTheTopLevel()
		{
			string a = MakeAlbum("A");
			ShowMain(a);
			Pane.OpenAlbumFromFile(new Album(MakeAlbum("B")));
			TreeNode nodeA = Tree.Nodes[0], nodeB = Tree.Nodes[1];

			// B is dropped onto A and becomes A's sub-album: the root keeps only A, and A's saved
			// file lists B.
			Tree.DropNode(nodeB, nodeA);
			Assert.Equal(new string[] { "A" }, RootAlbumNames());
			Assert.Equal("B", new Album(a).Albums[0].AlbumName);

			// A node dropped into its own sub-node stays put.
			Tree.DropNode(nodeA, nodeB);
			// B is now A's child, so dropping A into B is refused and A keeps its place.
			Assert.Same(nodeA, Tree.Nodes[0]);

			// A null target is the top level, where B is added after A and removed from A's file.
			Tree.DropNode(nodeB, null);
			Assert.Equal(new string[] { "A", "B" }, RootAlbumNames());
			Assert.Empty(new Album(a).Albums);
		}

		[Fact]
		public void Albums_NodesOfAnotherTreeAreCopiedThereButRefusedByThePane()
		{
			ShowMain(MakeAlbum("A"));
			AlbumTreeView cdTree = new AlbumTreeView();
			// Starting non-null lets Assert.Null prove that AlbumDropped was raised, with a null
			// target for the top level.
			TreeNode dropDest = new TreeNode();
			cdTree.AlbumDropped += delegate(TreeView src, TreeNode parent, TreeNode dest) { dropDest = dest; };
			cdTree.DropNode(Tree.Nodes[0], null);
			Assert.Null(dropDest);
			// The other tree gets a new album object that has the same path, and the pane's tree
			// keeps its node.
			Assert.NotSame(Tree.Nodes[0].Tag, cdTree.Nodes[0].Tag);
			Assert.Equal(((Album)Tree.Nodes[0].Tag).AlbumPath, ((Album)cdTree.Nodes[0].Tag).AlbumPath);
			Assert.Single(Tree.Nodes);

			MethodInfo enter = typeof(Control).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance);
			DragEventArgs e = new DragEventArgs(new DataObject(cdTree.Nodes[0]), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			// A node from another tree is refused on entry, while a node of the pane's own tree is
			// taken as a move.
			enter.Invoke(Tree, new object[] { e });
			Assert.Equal(DragDropEffects.None, e.Effect);
			e = new DragEventArgs(new DataObject(Tree.Nodes[0]), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			enter.Invoke(Tree, new object[] { e });
			Assert.Equal(DragDropEffects.Move, e.Effect);
		}

		[Fact]
		public void Albums_DeleteRemovesTheFilesOfTheAlbumAndItsSubAlbums()
		{
			string a = MakeAlbum("A"), b = MakeAlbum("B");
			Album album = new Album(a);
			album.Albums.Add(new Album(b));
			album.SaveAlbum();
			ShowMain(a);
			int deleted = 0;
			Pane.AlbumDeleted += delegate { deleted++; };
			// The public DeleteAlbum asks first (a message box); this is the deletion it runs.
			typeof(AlbumsPane).GetMethod("DeleteAlbum", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Album) }, null)
				.Invoke(Pane, new object[] { Pane.SelectedAlbum });
			// The private DeleteAlbum(Album) overload is chosen by its exact parameter types; one
			// event is raised for A and one for its sub-album B, so the count is 2.
			Assert.Equal(2, deleted);
			Assert.False(Directory.Exists(Path.Combine(Dir, "A")));
			Assert.False(Directory.Exists(Path.Combine(Dir, "B")));
		}

		[Fact]
		public void Albums_DeletingTheOnlyAlbumLeavesNothingSelected()
		{
			ShowMain(MakeAlbum("A"));
			// Answers the confirmation box with Yes.
			AnswerMessageBoxes(DialogResult.Yes);
			Pane.DeleteAlbum();
			Assert.Empty(Tree.Nodes);
			Assert.Null(Pane.SelectedAlbum);
			// With nothing selected, a second delete has to return without throwing.
			Pane.DeleteAlbum();
		}

		[Fact]
		public void Albums_AddedPhotosLandInTheFolderAndReachTheWindowThread()
		{
			string a = MakeAlbum("A");
			ShowMain(a);
			PhotoCollection photos = new PhotoCollection();
			foreach(string name in new string[] { "p1.png", "p2.png" })
			{
				string file = Path.Combine(Dir, name);
				using(System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(40, 30))
					bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
				// The thumbnail path is left empty, so adding the photos has to create the
				// thumbnails.
				photos.Add(new VirtualPhotoOrganizer.Photo.Photo(file, "", name, "", DateTime.Now));
			}
			int thread = -1;
			// Records which thread raises AddedPhotos, so the test can check that it arrives on
			// the window thread.
			Pane.AddedPhotos += delegate { thread = System.Threading.Thread.CurrentThread.ManagedThreadId; };
			// AddPhotosFromFiles asks through modal dialogs first; this is what it then runs.
			PhotosAdder.PhotosAddedDelegate added = (PhotosAdder.PhotosAddedDelegate)Delegate.CreateDelegate(
				typeof(PhotosAdder.PhotosAddedDelegate), Pane, "PhotosAdded");
			// The pane's private PhotosAdded is bound as the completion callback; the work runs
			// with a ProgressDialog that is never shown.
			new AlbumCreator().AddPhotosToAlbum(Pane.SelectedAlbum, photos, false, new ProgressDialog(), added);
			DateTime end = DateTime.Now.AddSeconds(20);
			// DoEvents lets a callback that is posted to this thread run; the wait gives up after
			// 20 seconds.
			while(thread == -1 && DateTime.Now < end)
				Application.DoEvents();

			Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, thread);
			Album saved = new Album(a);
			Assert.Equal(2, saved.Photos.Count);
			foreach(VirtualPhotoOrganizer.Photo.Photo p in saved.Photos)
			{
				// The photo files were placed in the album's folder, next to A.vpoa.
				Assert.Equal(Path.GetDirectoryName(a), Path.GetDirectoryName(p.Path));
				Assert.True(File.Exists(p.Thumbnail));
			}
		}

		[Fact]
		public void Albums_PropertiesExpandAndCollapse()
		{
			string a = MakeAlbum("A");
			Album album = new Album(a);
			album.Albums.Add(new Album(MakeAlbum("B")));
			album.SaveAlbum();
			ShowMain(a);

			// The menu handlers are called directly with no sender, so the pane has to act on its
			// selected album.
			Pane.miExpAll_Click(null, EventArgs.Empty);
			Assert.True(Tree.Nodes[0].IsExpanded);
			Pane.miColAll_Click(null, EventArgs.Empty);
			Assert.False(Tree.Nodes[0].IsExpanded);

			Pane.miProp_Click(null, EventArgs.Empty);
			AlbumProp prop = null;
			// The properties dialog is found among the open forms, with the album's name as its
			// title and its path in lbPath.
			foreach(Form f in Application.OpenForms)
				if(f is AlbumProp)
					prop = (AlbumProp)f;
			Assert.Equal("A", prop.Text);
			Assert.Equal(a, Field<Label>(prop, "lbPath").Text);
		}
	}
}
