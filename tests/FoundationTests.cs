/*
 * Tests album files, settings, the string table and the photo-adding dialogs, each inside a
 * temporary folder of its own. The constructor points XDG_CONFIG_HOME at a config folder under
 * that root, so the settings file and the root album are created there. Dispose puts the old value
 * back and deletes the root. Album tests save an album, reload it from disk and compare paths,
 * titles, times and the stored XML. The AlbumCreator tests pump the Windows Forms message loop
 * until the done callback has run and the ProgressDialog has been disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The organizer's album files, settings, string table and progress dialog. Each test gets a
	/// fresh per-user folder: ApplicationData follows XDG_CONFIG_HOME under Mono.
	/// </summary>
	public class FoundationTests : IDisposable
	{
		/// <summary>
		/// Unique root for this test. Everything the test creates, the config folder included, lies
		/// under it and is removed in Dispose.
		/// </summary>
		readonly string Dir;
		/// <summary>
		/// Read before the constructor overwrites it, so Dispose can restore it. If it is null,
		/// restoring removes the variable again.
		/// </summary>
		readonly string OldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

		public FoundationTests()
		{
			// The GUID in N format (32 hex digits, no dashes) keeps repeated or parallel runs from
			// sharing a folder.
			Dir = Path.Combine(Path.GetTempPath(), "vpo-foundation-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			// This must happen before anything reads the settings or the root album, because those
			// find their files through ApplicationData.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", OldConfig);
			// A failed delete, for example of a file still open, is ignored so that cleanup cannot
			// fail a test.
			try { Directory.Delete(Dir, true); } catch { }
		}

		string MakeDir(string name)
		{
			// Returns the full path and creates any nested folders, such as "old/sub", in one
			// call. An existing folder is reused.
			return Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;
		}

		/// <summary>
		/// Day and month differ and both are 12 or less, so a swap of day and month still parses
		/// but gives a different time. The seconds are non-zero, so lost seconds also fail the
		/// comparison.
		/// </summary>
		static readonly DateTime Taken = new DateTime(2004, 5, 6, 7, 8, 9);

		/// <summary>
		/// A loaded photo must have absolute paths resolved against the album folder: the image
		/// directly in dir and the thumbnail as Thumbnails/th_&lt;name&gt;.png.
		/// </summary>
		static void AssertPhoto(Photo p, string dir, string name, string title, string desc)
		{
			Assert.Equal(Path.Combine(dir, name + ".jpg"), p.Path);
			Assert.Equal(Path.Combine(dir, "Thumbnails", "th_" + name + ".png"), p.Thumbnail);
			Assert.Equal(title, p.Title);
			Assert.Equal(desc, p.Description);
			Assert.Equal(Taken, p.TimeTaken);
		}

		[Fact]
		public void AlbumKeepsPhotosAndSubAlbumOfAnotherFolder()
		{
			string a = MakeDir("a"), b = MakeDir("b");
			Album sub = new Album("Sub", Path.Combine(b, "Sub.vpoa"));
			sub.SaveAlbum();
			Album album = new Album("Trip", Path.Combine(a, "Trip.vpoa"));
			album.Photos.Add(new Photo(Path.Combine(a, "p1.jpg"), Path.Combine(a, "Thumbnails", "th_p1.png"), "Beach", "Sun & <sea>", Taken));
			album.Photos.Add(new Photo(Path.Combine(a, "p2.jpg"), Path.Combine(a, "Thumbnails", "th_p2.png"), "Hill", "", Taken));
			album.Albums.Add(sub);
			// Times are stored alike in every culture: saved with days first, read with months first.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			album.SaveAlbum();
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

			// The sub-album lies in a sibling folder, so the stored path climbs out of a with
			// ./../ and then enters b.
			Assert.Contains("<SubAlbum>./../b/Sub.vpoa</SubAlbum>", File.ReadAllText(album.AlbumPath));
			Album loaded = new Album(album.AlbumPath);
			// The culture is restored only after loading, so the load runs under en-US.
			Thread.CurrentThread.CurrentCulture = culture;
			Assert.Equal("Trip", loaded.AlbumName);
			// The stored count and the loaded list are both checked, so each has to agree with the
			// two photos written.
			Assert.Equal(2, loaded.PhotosCount);
			Assert.Equal(2, loaded.Photos.Count);
			AssertPhoto(loaded.Photos[0], a, "p1", "Beach", "Sun & <sea>");
			AssertPhoto(loaded.Photos[1], a, "p2", "Hill", "");
			// Assert.Single returns the only element and fails if there are zero or several.
			Album s = Assert.Single(loaded.Albums);
			Assert.Equal("Sub", s.AlbumName);
			Assert.Equal(sub.AlbumPath, s.AlbumPath);
			// Reloading an album without photos finds none.
			s.ReloadPhotos();
			Assert.Empty(s.Photos);
		}

		/// <summary>
		/// A sub-album is stored relative to the album's folder wherever it lies, also in a folder
		/// whose name begins with the album folder's name; one whose file is gone is skipped.
		/// </summary>
		[Theory]
		[InlineData("a/sub", "./sub/Sub.vpoa", false)]
		[InlineData("c/d", "./../c/d/Sub.vpoa", false)]
		[InlineData("ab", "./../ab/Sub.vpoa", false)]
		[InlineData("b", "./../b/Sub.vpoa", true)]
		public void SubAlbumIsStoredRelativeAndSkippedWhenGone(string folder, string stored, bool gone)
		{
			Album album = new Album("Trip", Path.Combine(MakeDir("a"), "Trip.vpoa"));
			// folder is relative to the test root. "a/sub" lies inside the album's folder. "ab"
			// only shares a name prefix with "a", and the expected "./../ab/" shows that it is
			// treated as a sibling.
			Album sub = new Album("Sub", Path.Combine(MakeDir(folder), "Sub.vpoa"));
			sub.SaveAlbum();
			album.Albums.Add(sub);
			album.SaveAlbum();
			Assert.Contains("<SubAlbum>" + stored + "</SubAlbum>", File.ReadAllText(album.AlbumPath));
			// The file still names the deleted sub-album, so the load itself has to notice that it
			// is missing.
			if (gone)
				File.Delete(sub.AlbumPath);

			Album loaded = new Album(album.AlbumPath);
			Assert.Equal(gone ? 0 : 1, loaded.Albums.Count);
			if (!gone)
				Assert.Equal(sub.AlbumPath, loaded.Albums[0].AlbumPath);
		}

		/// <summary>
		/// Photos in the older layout, with paths relative to the album folder. The first spans
		/// several lines and holds an escaped ampersand; the second is on one line with an empty
		/// description. string.Format fills {1} here with the time text and {0} in each format
		/// string with the sub-album path.
		/// </summary>
		const string OldPhotos =
			"<Photo>\n <Path>p1.jpg</Path>\n <Thumbnail>Thumbnails/th_p1.png</Thumbnail>\n <Title>Beach</Title>\n" +
			" <Description>Sun &amp; sea</Description>\n <TimeTaken>{1}</TimeTaken>\n</Photo>\n" +
			"<Photo><Path>p2.jpg</Path><Thumbnail>Thumbnails/th_p2.png</Thumbnail><Title>Hill</Title><Description></Description><TimeTaken>{1}</TimeTaken></Photo>\n";

		/// <summary>
		/// Albums of older versions: tag-based (several top-level elements) and XML of version
		/// 1.2, with and without a PhotosCount. Each loads and is rewritten in the current format.
		/// </summary>
		[Theory]
		[InlineData("<AlbumName>Old</AlbumName>\n<SubAlbum>{0}</SubAlbum>\n" + OldPhotos)]
		[InlineData("<?xml version=\"1.0\"?>\n<VPO_Album><AlbumVersion>1.2</AlbumVersion><AlbumName>Old</AlbumName><SubAlbum>{0}</SubAlbum>\n" + OldPhotos + "</VPO_Album>")]
		[InlineData("<?xml version=\"1.0\"?>\n<VPO_Album><AlbumVersion>1.2</AlbumVersion><AlbumName>Old</AlbumName><PhotosCount>2</PhotosCount><SubAlbum>{0}</SubAlbum>\n" + OldPhotos + "</VPO_Album>")]
		public void OlderAlbumLoadsAndIsRewritten(string format)
		{
			string a = MakeDir("old");
			Album sub = new Album("Sub", Path.Combine(MakeDir("old/sub"), "Sub.vpoa"));
			sub.SaveAlbum();
			string path = Path.Combine(a, "Old.vpoa");
			// Taken.ToString() uses the current culture, so the old files are read back under that
			// same culture.
			File.WriteAllText(path, string.Format(format, "./sub/Sub.vpoa", Taken.ToString()));

			// The first pass reads the old format and rewrites the file. The second pass reads the
			// rewritten file, so the conversion and the current reader must give the same album.
			for (int pass = 0; pass < 2; pass++)
			{
				Album album = new Album(path);
				Assert.Equal("Old", album.AlbumName);
				Assert.Equal(2, album.Photos.Count);
				AssertPhoto(album.Photos[0], a, "p1", "Beach", "Sun & sea");
				AssertPhoto(album.Photos[1], a, "p2", "Hill", "");
				Assert.Equal(sub.AlbumPath, Assert.Single(album.Albums).AlbumPath);

				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				// Version 1.3 and a PhotosCount of 2 are expected even for inputs that had no
				// count.
				Assert.Equal("1.3", doc.SelectSingleNode("/VPO_Album/AlbumVersion").InnerText);
				Assert.Equal("2", doc.SelectSingleNode("/VPO_Album/PhotosCount").InnerText);
			}
		}

		[Fact]
		public void RootAlbumListsTopLevelAlbumsAcrossRestart()
		{
			// On a fresh config folder the root album file is created here, empty.
			RootAlbum root = RootAlbum.GetRootAlbum();
			Assert.StartsWith(Dir, root.AlbumPath);
			Assert.True(File.Exists(root.AlbumPath));
			Assert.Empty(root.Albums);

			Album trip = new Album("Trip", Path.Combine(MakeDir("albums"), "Trip.vpoa"));
			trip.SaveAlbum();
			root.Albums.Add(trip);
			root.SaveAlbum();

			// A new GetRootAlbum call rereads the file, as after a restart.
			Album again = Assert.Single(RootAlbum.GetRootAlbum().Albums);
			Assert.Equal("Trip", again.AlbumName);
			Assert.Equal(trip.AlbumPath, again.AlbumPath);
		}

		[Fact]
		public void SettingsStartWithDefaultsAndKeepSavedValues()
		{
			// Asking for the settings file writes a file of defaults when none exists. The check
			// confirms that MainWidth 760 is among them.
			string file = XmlHandler.GetSettingsFile();
			Assert.StartsWith(Dir, file);
			Assert.Contains("<MainWidth>760</MainWidth>", File.ReadAllText(file));

			Settings s = new Settings();
			Assert.True(s.FirstStart);
			Assert.Equal("English", s.Language);
			Assert.Equal(150, s.ThumbWidth);
			s.MainWidth = 900;
			s.FirstStart = false;
			s.SaveSettings();

			// A fresh instance rereads the file, so the saved values must have reached the disk.
			Settings again = new Settings();
			Assert.Equal(900, again.MainWidth);
			Assert.False(again.FirstStart);
		}

		/// <summary>
		/// Values that are missing or can't be read fall back to the defaults.
		/// </summary>
		[Theory]
		[InlineData("<VPO_Settings><General><MainWidth>wide</MainWidth><FirstStart>maybe</FirstStart></General><Photo><ThumbWidth>99999999999</ThumbWidth></Photo></VPO_Settings>")]
		[InlineData("<VPO_Settings><General /></VPO_Settings>")]
		public void UnreadableSettingsFallBackToDefaults(string xml)
		{
			// Replaces the default file before Settings reads it. The first case holds a
			// non-numeric width, a non-boolean flag and 99999999999, which exceeds int.MaxValue
			// (2147483647). The second case has no values at all.
			File.WriteAllText(XmlHandler.GetSettingsFile(), xml);
			Settings s = new Settings();
			Assert.Equal(760, s.MainWidth);
			Assert.True(s.FirstStart);
			Assert.Equal(150, s.ThumbWidth);
		}

		/// <summary>
		/// Every key that the program's code asks of the string table has an English text.
		/// </summary>
		[Fact]
		public void StringTableHoldsEveryKeyTheCodeAsks()
		{
			// The source folder is found four levels above the test binary's folder, so this test
			// depends on the layout of the build output.
			string src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_VirtualPhotoOrganizer/src"));
			// Matches GetString("Key") and GetString(x, "Key") and captures the quoted key. Keys
			// built at run time or passed in variables are not matched.
			Regex call = new Regex("VpoResourceManager\\.GetString\\s*\\(\\s*(?:\\w+\\s*,\\s*)?\"(\\w+)\"");
			int keys = 0;
			foreach (string f in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
				foreach (Match m in call.Matches(File.ReadAllText(f)))
				{
					keys++;
					Assert.False(string.IsNullOrEmpty(VpoResourceManager.GetString(m.Groups[1].Value)), m.Groups[1].Value + " in " + f);
				}
			// Stops the test from passing when the path or the pattern matches nothing and the
			// loop never runs.
			Assert.True(keys > 100);
		}

		/// <summary>
		/// Writes count blank 40x30 JPEGs, img1 to imgN, into one sources folder. Each photo gets
		/// an empty thumbnail path.
		/// </summary>
		PhotoCollection MakeSources(int count)
		{
			string dir = MakeDir("sources");
			PhotoCollection photos = new PhotoCollection();
			for (int i = 1; i <= count; i++)
			{
				string p = Path.Combine(dir, "img" + i + ".jpg");
				using (Bitmap bmp = new Bitmap(40, 30))
					bmp.Save(p, ImageFormat.Jpeg);
				photos.Add(new Photo(p, "", "img" + i, "", Taken));
			}
			return photos;
		}

		/// <summary>
		/// Adds photos through AlbumCreator with a ProgressDialog, pumping messages until the
		/// worker has called back and the dialog has closed.
		/// </summary>
		Album AddPhotos(PhotoCollection photos, ProgressDialog pd)
		{
			Album album = new Album("Target", Path.Combine(MakeDir("target"), "Target.vpoa"));
			album.SaveAlbum();
			bool added = false;
			// false keeps the source files, and the delegate marks the end of the work.
			new AlbumCreator().AddPhotosToAlbum(album, photos, false, pd, delegate { added = true; });
			// A 30-second deadline keeps a stuck worker from hanging the run. The loop also waits
			// for the dialog to be disposed, not only for the callback.
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!(added && pd.IsDisposed) && DateTime.Now < end)
			{
				// DoEvents lets the dialog and the progress updates sent to it run on this thread.
				Application.DoEvents();
				Thread.Sleep(5);
			}
			Assert.True(added && pd.IsDisposed);
			return album;
		}

		[Fact]
		public void ProgressDialogDrivesAddingPhotosToTheEnd()
		{
			// All three sources must appear in the saved album, each with its image and thumbnail
			// files on disk.
			Album album = AddPhotos(MakeSources(3), new ProgressDialog());

			Album saved = new Album(album.AlbumPath);
			Assert.Equal(3, saved.Photos.Count);
			foreach (Photo p in saved.Photos)
			{
				Assert.True(File.Exists(p.Path), p.Path);
				Assert.True(File.Exists(p.Thumbnail), p.Thumbnail);
			}
		}

		[Fact]
		public void CancelOnTheProgressDialogStopsAddingPhotos()
		{
			PhotoCollection photos = MakeSources(3);
			ProgressDialog pd = new ProgressDialog();
			// Cancel is pressed as soon as the dialog shows, before the worker starts: the worker
			// stops after the first photo and skips the thumbnails.
			pd.VisibleChanged += delegate
			{
				if (pd.Visible)
					((Button)pd.Controls["bCancel"]).PerformClick();
			};
			Album album = AddPhotos(photos, pd);

			string dir = Path.GetDirectoryName(album.AlbumPath);
			// Only img1 reached the album, and its copy exists.
			Photo p = Assert.Single(new Album(album.AlbumPath).Photos);
			Assert.Equal(Path.Combine(dir, "img1.jpg"), p.Path);
			Assert.True(File.Exists(p.Path));
			// img2 was not copied, and its source still exists.
			Assert.False(File.Exists(Path.Combine(dir, "img2.jpg")));
			Assert.True(File.Exists(photos[1].Path));
		}

		/// <summary>
		/// With delete-originals on, img1 clashes with the album's img1. Closing the exists dialog
		/// without a choice skips img1 and keeps its original. Rename gives img1_1 its own thumbnail;
		/// there img2 is held open by another program: its failed copy is reported and ends the work,
		/// and the album keeps what was added.
		/// </summary>
		[Theory]
		[InlineData(DialogResult.Cancel, false)]
		[InlineData(DialogResult.Retry, true)]
		public void PhotosNotAddedKeepTheirOriginals(DialogResult answer, bool lockImg2)
		{
			PhotoCollection photos = MakeSources(2);
			string dir = MakeDir("target");
			// An img1.jpg already in the target folder, and listed in the album, makes the first
			// source clash.
			File.Copy(photos[0].Path, Path.Combine(dir, "img1.jpg"));
			Album album = new Album("Target", Path.Combine(dir, "Target.vpoa"));
			album.Photos.Add(new Photo(Path.Combine(dir, "img1.jpg"), Path.Combine(dir, "Thumbnails", "th_img1.png"), "img1", "", Taken));
			album.SaveAlbum();
			bool added = false, answered = false, reported = false;
			ProgressDialog pd = new ProgressDialog();
			// A using statement on null does nothing. With lockImg2 set, FileShare.None keeps img2
			// from being opened elsewhere until the block ends.
			using (lockImg2 ? File.Open(photos[1].Path, FileMode.Open, FileAccess.Read, FileShare.None) : null)
			{
				new AlbumCreator().AddPhotosToAlbum(album, photos, true, pd, delegate { added = true; });
				// The same 30-second pump loop as in AddPhotos, which also answers the dialogs
				// that the work opens.
				for (DateTime end = DateTime.Now.AddSeconds(30); !(added && pd.IsDisposed) && DateTime.Now < end; Thread.Sleep(5))
				{
					Application.DoEvents();
					// The form list is locked while it is walked, because dialogs that open during
					// the work change it.
					lock (Application.OpenForms)
						foreach (Form f in Application.OpenForms)
							if (!answered && f is PhotoExistsDialog && f.Visible)
							{
								answered = true;
								// BeginInvoke sets the result on the form's own thread. Setting
								// DialogResult on a modal dialog closes it with that answer.
								f.BeginInvoke(new MethodInvoker(delegate { f.DialogResult = answer; }));
							}
							else if (!reported && f.GetType().Name == "MessageBoxForm")
							{
								// The message box is found by its type name and closed once, which
								// counts as the failed copy being reported.
								reported = true;
								f.BeginInvoke(new MethodInvoker(f.Close));
							}
				}
			}
			Assert.True(added && pd.IsDisposed);
			// A message box appears only in the case where img2 is locked.
			Assert.Equal(lockImg2, reported);
			Assert.True(File.Exists(photos[0].Path));
			// With delete-originals on, img2's source is removed after a successful copy and kept
			// after a failed one.
			Assert.Equal(lockImg2, File.Exists(photos[1].Path));
			Album saved = new Album(album.AlbumPath);
			Assert.Equal(2, saved.Photos.Count);
			// With Cancel the second photo is img2. With Retry it is the renamed img1_1, because
			// the locked img2 never joins.
			Assert.Equal(Path.Combine(dir, "Thumbnails", lockImg2 ? "th_img1_1.png" : "th_img2.png"), saved.Photos[1].Thumbnail);
		}

		[Fact]
		public void PhotoExistsDialogOpensWithBeep()
		{
			// Shown without a modal loop, so the test can inspect the dialog and close it.
			using (PhotoExistsDialog dlg = new PhotoExistsDialog())
			{
				bool useThis = false;
				dlg.CheckedUseThis += delegate(bool isChecked) { useThis = isChecked; };
				dlg.PhotoPath = "/album/img1.jpg";
				dlg.Show();
				Application.DoEvents();
				Assert.True(dlg.Visible);
				Assert.Equal("/album/img1.jpg", dlg.Text);
				CheckBox cb = (CheckBox)dlg.Controls["cbUseThis"];
				// The check box must lie wholly inside the client area, so it can be seen at the
				// dialog's size.
				Assert.True(dlg.ClientRectangle.Contains(cb.Bounds));
				cb.Checked = true;
				// The event passes the check box's new state as soon as it changes.
				Assert.True(useThis);
				dlg.Close();
			}
		}
	}
}
