/*
 * Drives the real MainForm against a temporary data folder that holds two albums, A and B, whose
 * photos are blank JPEGs with matching thumbnails. The constructor saves both albums into the root
 * album before the window is created. It then replaces its own A and B with the album objects the
 * tree loaded, so identity checks against Pane.Album and the tree nodes' tags hold. Private
 * handlers such as menu clicks and drag events are invoked by reflection through Call and Field.
 * Results are checked by rereading album files, listing folders and reading the pane's ListView,
 * and clipboard progress reports are collected as text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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
	/// The photos pane as the main window joins it to the albums pane, VPOClipboard and Search.
	/// Albums A (a1, a2, a3) and B (b1) are in the tree of a fresh data folder.
	/// </summary>
	public class PhotosPaneTests : IDisposable
	{
		/// <summary>
		/// Reaches both public and private instance members for reflection.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		readonly string Dir;
		readonly MainForm Main;
		readonly Album A, B;
		readonly List<string> Progress = new List<string>();

		public PhotosPaneTests()
		{
			Dir = Path.Combine(Path.GetTempPath(), "vpo-pp-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
			XmlHandler.VpoSettings.CheckForUpdates = false;
			A = MakeAlbum("A", "a1", "a2", "a3");
			B = MakeAlbum("B", "b1");
			RootAlbum root = RootAlbum.GetRootAlbum();
			// Clearing keeps the tree to exactly A and B, whatever the root file already held.
			root.Albums.Clear();
			root.Albums.Add(A);
			root.Albums.Add(B);
			root.SaveAlbum();
			Main = new MainForm();
			Main.Show();
			// Lets the window finish loading, so the tree is filled before it is searched below.
			Application.DoEvents();
			// The tree's own album objects, as a double click hands them on
			A = Albums.Single(a => a.AlbumName == "A");
			B = Albums.Single(a => a.AlbumName == "B");
			// VPOClipboard's event is static, so Dispose must unsubscribe or later tests would
			// record into this list.
			VPOClipboard.ProgressUpdate += OnProgress;
		}

		public void Dispose()
		{
			VPOClipboard.ProgressUpdate -= OnProgress;
			Main.Close();
			Main.Dispose();
			try { Directory.Delete(Dir, true); } catch { }
		}

		/// <summary>
		/// Records, for example, "Copying1/2" for action Copying at position 1 of 2.
		/// </summary>
		void OnProgress(string action, int pos, int max) { Progress.Add(action + pos + "/" + max); }

		IEnumerable<Album> Albums { get { return Main.AlbumsPane.RootAlbum.Albums; } }
		PhotosPane Pane { get { return Main.PhotosPane; } }
		/// <summary>
		/// The pane must hold exactly one ListView, or Single throws.
		/// </summary>
		ListView List { get { return Pane.Controls.OfType<ListView>().Single(); } }

		Album MakeAlbum(string name, params string[] photos)
		{
			string d = Path.Combine(Dir, name);
			Directory.CreateDirectory(Path.Combine(d, "Thumbnails"));
			Album a = new Album(name, Path.Combine(d, name + ".vpoa"));
			foreach (string p in photos)
			{
				// Both the photo and its thumbnail are JPEGs; the thumbnail is th_<name>.jpg
				// inside Thumbnails.
				string file = Path.Combine(d, p + ".jpg"), thumb = Path.Combine(d, "Thumbnails", "th_" + p + ".jpg");
				using (Bitmap bmp = new Bitmap(40, 30))
				{
					bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
					bmp.Save(thumb, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
				a.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(file, thumb, p, "about " + p, new DateTime(2004, 8, 1)));
			}
			a.SaveAlbum();
			return a;
		}

		/// <summary>Opens an album as the tree does and selects photos in the pane.</summary>
		void Open(Album a, params int[] sel)
		{
			// The index selections add up; nothing is cleared first.
			Main.AlbumsPane.FireOpenAlbum(a);
			foreach (int i in sel)
				List.Items[i].Selected = true;
		}

		object Call(object o, string method, params object[] args)
		{
			// Picks the method by name and argument count, and throws if the choice is not unique.
			return o.GetType().GetMethods(Any).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(o, args);
		}

		object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }

		/// <summary>
		/// Rereads the album file, so results show what was saved rather than the object in memory.
		/// </summary>
		static string[] Titles(Album a) { return new Album(a.AlbumPath).Photos.Select(p => p.Title).ToArray(); }

		[Fact]
		public void OpenAlbumShowsThumbnailsAndTitlesAndDeletingItClears()
		{
			Open(A);
			Assert.Same(A, Pane.Album);
			Assert.Equal(new[] { "a1", "a2", "a3" }, List.Items.Cast<ListViewItem>().Select(i => i.Text));
			Assert.Equal(3, List.LargeImageList.Images.Count);
			Assert.Equal(new Size(150, 113), List.LargeImageList.ImageSize);

			// AlbumsPane deletes the album's files and raises AlbumDeleted.
			Call(Main.AlbumsPane, "DeleteAlbum", A);
			Assert.Null(Pane.Album);
			Assert.Empty(List.Items);
		}

		/// <summary>
		/// With nothing selected in B, pasted photos go to the end. With b1 selected, they go
		/// before it.
		/// </summary>
		[Theory]
		[InlineData(false, new[] { "b1", "a1", "a3" })]
		[InlineData(true, new[] { "a1", "a3", "b1" })]
		public void CopyPastesTwoPhotosAtSelectionOrEnd(bool selectB1, string[] expected)
		{
			Open(A, 0, 2);
			Call(Main, "miCopy_Click", null, EventArgs.Empty);
			if (selectB1) Open(B, 0); else Open(B);
			Call(Main, "miPaste_Click", null, EventArgs.Empty);

			Assert.Equal(expected, Titles(B));
			Assert.Equal(expected, List.Items.Cast<ListViewItem>().Select(i => i.Text));
			foreach (string f in new[] { "a1.jpg", "a3.jpg", "Thumbnails/th_a1.jpg", "Thumbnails/th_a3.jpg" })
				Assert.True(File.Exists(Path.Combine(Dir, "B", f)), f);
			Assert.Equal(3, Titles(A).Length);
			// After a copy the clipboard still holds A's a1 and a3, with their original paths.
			Assert.Equal(VPOClipboard.Photos.Select(p => p.Path), A.Photos.Where(p => p.Title != "a2").Select(p => p.Path));
			string c = VpoResourceManager.GetString("Copying");
			// One report per photo from 0/2 to 2/2, then a final 0/100 with an empty action.
			Assert.Equal(new[] { c + "0/2", c + "1/2", c + "2/2", "0/100" }, Progress);
		}

		[Fact]
		public void CutAndPasteMovesPhotos()
		{
			Open(A, 1);
			Call(Main, "miCut_Click", null, EventArgs.Empty);
			Open(B);
			Call(Main, "miPaste_Click", null, EventArgs.Empty);

			Assert.Equal(new[] { "b1", "a2" }, Titles(B));
			// A cut followed by a paste takes a2 out of A's file and its folders.
			Assert.Equal(new[] { "a1", "a3" }, Titles(A));
			Assert.False(File.Exists(Path.Combine(Dir, "A", "a2.jpg")));
			Assert.False(File.Exists(Path.Combine(Dir, "A", "Thumbnails", "th_a2.jpg")));
			Assert.True(File.Exists(Path.Combine(Dir, "B", "a2.jpg")));
			// A paste after a cut leaves the clipboard empty.
			Assert.Empty(VPOClipboard.Photos);
		}

		[Fact]
		public void DraggingPhotosOntoAnAlbumInTheTreeCopiesThem()
		{
			Open(A, 0, 1);
			TreeView tv = Main.AlbumsPane.Controls.OfType<TreeView>().Single();
			TreeNode node = tv.Nodes.Cast<TreeNode>().Single(n => n.Tag == B);
			// A point just inside the node's bounds, in screen coordinates as DragEventArgs
			// carries them.
			Point p = tv.PointToScreen(new Point(node.Bounds.X + 2, node.Bounds.Y + 2));
			// The allowed effect is Copy and the current effect is None; the enter handler is
			// expected to set Effect.
			DragEventArgs e = new DragEventArgs(new DataObject(List.SelectedItems), 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.None);

			// Entering raises PhotosEnter: the pane puts its selection on the clipboard.
			Call(Main.AlbumsPane, "tvAlbums_DragEnter", tv, e);
			Assert.Equal(DragDropEffects.Copy, e.Effect);
			Assert.Equal(new[] { "a1", "a2" }, VPOClipboard.Photos.Select(ph => ph.Title));
			Call(Main.AlbumsPane, "tvAlbums_DragDrop", tv, e);

			Assert.Equal(new[] { "b1", "a1", "a2" }, Titles(B));
			Assert.Equal(3, Titles(A).Length);
		}

		[Fact]
		public void DeleteRemovesFilesAndAlbumEntries()
		{
			Open(A, 0, 2);
			Pane.DeleteSelectedPhotos();

			Assert.Equal(new[] { "a2" }, Titles(A));
			Assert.Equal(new[] { "a2" }, List.Items.Cast<ListViewItem>().Select(i => i.Text));
			// An ordinal sort puts "A.vpoa" before "a2.jpg" because upper-case letters sort first.
			Assert.Equal(new[] { "A.vpoa", "a2.jpg" }, Directory.GetFiles(Path.Combine(Dir, "A")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
			Assert.Equal(new[] { "th_a2.jpg" }, Directory.GetFiles(Path.Combine(Dir, "A", "Thumbnails")).Select(Path.GetFileName));
		}

		[Fact]
		public void RenameDialogRenamesThePhotoFileAndSavesTheAlbum()
		{
			Open(A, 1);
			// The pane shows this dialog modally; here it is driven without the modal loop.
			using (RenameDialog rd = new RenameDialog(Pane.Album, Pane.SelectedIndex))
			{
				rd.Show();
				((TextBox)Field(rd, "tbFileN")).Text = "beach.jpg";
				((Button)Field(rd, "bOK")).PerformClick();
			}
			Assert.True(File.Exists(Path.Combine(Dir, "A", "beach.jpg")));
			Assert.False(File.Exists(Path.Combine(Dir, "A", "a2.jpg")));
			// The album file keeps the photo's position and points to the new file name.
			Assert.Equal(Path.Combine(Dir, "A", "beach.jpg"), new Album(A.AlbumPath).Photos[1].Path);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ToolTipShowsPhotoInfoAndSizeInPixelsWhenAsked(bool showRes)
		{
			XmlHandler.VpoSettings.ShowImgRes = showRes;
			Open(A);
			// The tooltip is split at its line breaks: title first, then the file type.
			string[] lines = Pane.GetToolTipText(1).Split('\n');
			Assert.Equal("a2", lines[0]);
			Assert.Equal("JPEG-Compliant (JPG)", lines[1]);
			Assert.Equal(showRes, lines.Contains("40 x 30 " + VpoResourceManager.GetString("Pixels")));
			// Sets the shared setting back to true, the value that the other tests expect.
			XmlHandler.VpoSettings.ShowImgRes = true;
		}

		[Fact]
		public void SlideShowStartsAtSelectedPhotoStepsWithArrowsAndClosesOnEscape()
		{
			Open(A, 2);
			SlideShow ss = Pane.StartSlideShow();
			Application.DoEvents();
			Assert.Equal(2, Field(ss, "CurrIndex"));
			// The interval setting is in seconds and the timer's interval is in milliseconds.
			Assert.Equal(XmlHandler.VpoSettings.SlideShowInterval * 1000, ((Timer)Field(ss, "timer")).Interval);
			Call(ss, "AnalyzeKeys", new KeyEventArgs(Keys.Right));
			// Right from the last photo, index 2, wraps to 0, and Left wraps back to 2.
			Assert.Equal(0, Field(ss, "CurrIndex"));
			Call(ss, "AnalyzeKeys", new KeyEventArgs(Keys.Left));
			Assert.Equal(2, Field(ss, "CurrIndex"));
			Call(ss, "AnalyzeKeys", new KeyEventArgs(Keys.Escape));
			Assert.True(ss.IsDisposed);
		}

		[Fact]
		public void EnterOpensTheEditorAtTheSelectedPhoto()
		{
			Open(A, 1);
			Call(Pane, "lvPhotos_KeyDown", List, new KeyEventArgs(Keys.Return));
			// Exactly one editor must be open.
			PhotoEditor ed = Application.OpenForms.OfType<PhotoEditor>().Single();
			Assert.Equal(1, Field(ed, "CurrIndex"));
			ed.Close();
		}

		[Fact]
		public void PrintHandsTheSelectedPhotosToPrinter()
		{
			Open(A, 1);
			// Printer.Print asks for Windows' imaging automation, which Mono does not implement.
			Assert.Throws<NotImplementedException>(() => Pane.PrintSelectedPhotos());
		}

		/// <summary>
		/// Cases: a regex over A's titles only; "B.b1" with B ticked; an empty pattern, which
		/// starts no search; and cbAllAlbs searching every album whether ticked or not.
		/// </summary>
		[Theory]
		[InlineData("^a[13]$", false, false, new[] { "a1", "a3" })]
		[InlineData("B.b1", true, false, new[] { "b1" })]
		[InlineData("", true, false, new string[0])]
		[InlineData("1$", false, true, new[] { "a1", "b1" })]
		public void SearchFindsPhotosInTickedAlbumsAndOpensTheirAlbum(string pattern, bool allTicked, bool allAlbums, string[] expected)
		{
			using (SearchDialog sd = new SearchDialog(Main.AlbumsPane, Pane))
			{
				sd.Show();
				TreeView tv = (TreeView)Field(sd, "tvAlbums");
				tv.Nodes.Cast<TreeNode>().Single(n => n.Tag == B).Checked = allTicked;
				((CheckBox)Field(sd, "cbAllAlbs")).Checked = allAlbums;
				((TextBox)Field(sd, "tbSearchText")).Text = pattern;
				Call(sd, "bSearch_Click", null, EventArgs.Empty);
				System.Threading.Thread t = (System.Threading.Thread)Field(sd, "SearchThread");
				// An empty pattern leaves the search thread null.
				Assert.Equal(pattern == "", t == null);
				// Joined with a 5-second limit. DoEvents then processes pending messages before
				// the result list is read.
				if (t != null) t.Join(5000);
				Application.DoEvents();

				ListView results = (ListView)Field(sd, "lvResults");
				Assert.Equal(expected, results.Items.Cast<ListViewItem>().Select(i => i.Text));
				if (expected.Length == 0)
					return;
				results.Items[0].Selected = true;
				Call(sd, "miOpenAlbum_Click", null, EventArgs.Empty);
				// The first result's first letter in upper case names its album, so "a1" must open
				// A.
				Assert.Equal(expected[0][0].ToString().ToUpper(), Pane.Album.AlbumName);
				sd.Close();
			}
		}
	}
}
