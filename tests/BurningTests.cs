using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Burning;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The burn dialog's sizes (BurnHelper) and disc tree, and an ISO image written through Mkisofs.
	/// </summary>
	public class BurningTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "vpo_burntest_" + Guid.NewGuid().ToString("N"));
		readonly string albums;

		public BurningTests()
		{
			albums = Path.Combine(dir, "albums");
			Directory.CreateDirectory(albums);
			Environment.SetEnvironmentVariable("HOME", dir);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, ".config"));
		}

		public void Dispose()
		{
			try { Directory.Delete(dir, true); } catch { }
		}

		/// <summary>The progress dialog's part; Hook runs on every BeginInvokeMaxUpdate.</summary>
		class TestProgress : IProgressUpdate
		{
			public event CancelProcessDelegate CancelProcess { add { } remove { } }
			public Action Hook = delegate { };
			public void ShowProgressDialog() { }
			public void BeginInvokeMaxUpdate(int max, string text) { Hook(); }
			public void BeginInvokeProgressUpdate(int value) { }
			public void BeginInvokeProcessFinished() { }
		}

		/// <summary>An album folder with its .vpoa file, photos of the given sizes and a Thumbnails folder.</summary>
		static Album MakeAlbum(string parentDir, string name, params int[] photoSizes)
		{
			string adir = Path.Combine(parentDir, name);
			Directory.CreateDirectory(Path.Combine(adir, "Thumbnails"));
			Album a = new Album(name, Path.Combine(adir, name + ".vpoa"));
			for (int i = 0; i < photoSizes.Length; i++)
			{
				string p = Path.Combine(adir, "p" + i + ".jpg"), t = Path.Combine(adir, "Thumbnails", "p" + i + ".jpg");
				File.WriteAllBytes(p, new byte[photoSizes[i]]);
				File.WriteAllBytes(t, new byte[10 + i]);
				a.Photos.Add(new Photo(p, t, "title" + i, "", DateTime.Now));
			}
			a.SaveAlbum();
			return a;
		}

		/// <summary>
		/// The disc's root album as CdBurnDialog builds it from its tree: album A, and album B
		/// holding C, as burn clones.
		/// </summary>
		BurnAlbum MakeDiscRoot()
		{
			Album a = MakeAlbum(albums, "A", 1000, 2000);
			Album b = MakeAlbum(albums, "B", 3000);
			Album c = MakeAlbum(Path.Combine(albums, "B"), "C", 500);
			b.Albums.Add(c);
			b.SaveAlbum();
			BurnAlbum ra = new BurnAlbum("Disc root", Path.Combine(albums, "root.tmp"));
			ra.Albums.Add(a.BurnClone());
			Album bc = b.BurnClone();
			bc.Albums.Add(c.BurnClone());
			ra.Albums.Add(bc);
			ra.SaveAlbum();
			return ra;
		}

		static string Run(string file, string args)
		{
			Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}

		static void SetField(object o, string name, object value)
		{
			o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
		}

		static object GetField(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// Runs Mkisofs' Exited handler as the process raises it and returns the caption of the
		/// message box that it shows.
		/// </summary>
		static string ExitedCaption(Mkisofs m)
		{
			string caption = null;
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.Modal) { caption = f.Text; t.Stop(); f.Close(); return; }
			};
			t.Start();
			typeof(Mkisofs).GetMethod("mkisofs_Exited", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(m, new object[] { GetField(m, "mkisofs"), EventArgs.Empty });
			t.Dispose();
			return caption;
		}

		[Fact]
		public void BurnsDiscRootAlbumIntoIsoThatOpensAgain()
		{
			BurnAlbum ra = MakeDiscRoot();
			// With the root album on, the dialog shows the root file plus every album below it.
			long onDisk = Directory.GetFiles(albums, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
			Assert.Equal(onDisk, new BurnHelper().GetTotalAlbumSize(ra, false));

			BurnInfo bi;
			bi.CreateAutorun = true;
			bi.CreateCdRootAlbum = true;
			bi.DiscName = "My \"Disc\"";
			bi.Drive = 0;
			bi.IncludeVpoViewer = true;
			bi.RootAlbum = ra;
			TestProgress progress = new TestProgress();
			bi.UpdateInterface = progress;

			// StartBurningProcess asks for the file in a SaveFileDialog and then runs StartBurnProcess on
			// a thread; the test sets what it leaves behind and runs StartBurnProcess itself. Its
			// Exited handler shows a MessageBox, so events are switched off once the process exists and
			// the test runs the handler itself.
			string iso = Path.Combine(dir, "out.iso");
			Mkisofs m = new Mkisofs();
			SetField(m, "mkisofsPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mkisofs.exe"));
			SetField(m, "outputFile", "\" -o \"" + iso);
			SetField(m, "pathList", new CdRecordPathList());
			SetField(m, "bInfo", bi);
			SetField(m, "progUpdate", progress);
			progress.Hook = () => { Process p = (Process)GetField(m, "mkisofs"); if (p != null) p.EnableRaisingEvents = false; };
			typeof(Mkisofs).GetMethod("StartBurnProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, null);
			Assert.True(((Process)GetField(m, "mkisofs")).WaitForExit(30000));
			Assert.Equal("", ExitedCaption(m)); // the success message has no caption

			Assert.Contains("Volume id: My \"Disc\"", Run("isoinfo", "-d -i \"" + iso + "\""));
			string[] entries = Run("isoinfo", "-R -f -i \"" + iso + "\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			string[] expected = { "/RootAlbum.vpoa", "/A", "/A/A.vpoa", "/A/p0.jpg", "/A/p1.jpg", "/A/Thumbnails", "/A/Thumbnails/p0.jpg",
				"/A/Thumbnails/p1.jpg", "/B", "/B/B.vpoa", "/B/p0.jpg", "/B/Thumbnails", "/B/Thumbnails/p0.jpg", "/B/C", "/B/C/C.vpoa",
				"/B/C/p0.jpg", "/B/C/Thumbnails", "/B/C/Thumbnails/p0.jpg" };
			// No VPO_Viewer.exe beside the program here, so neither it nor autorun.inf is on the disc.
			Assert.Equal(expected.OrderBy(s => s), entries.OrderBy(s => s));

			// The albums on the disc open as albums again, their photos beside them.
			string copy = Path.Combine(dir, "disc");
			foreach (string e in entries.Where(s => s.Contains(".")))
			{
				string target = copy + e;
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				Process p = Process.Start(new ProcessStartInfo("sh", "-c 'isoinfo -R -i \"" + iso + "\" -x \"" + e + "\" > \"" + target + "\"'") { UseShellExecute = false });
				p.WaitForExit();
			}
			Album root = new Album(Path.Combine(copy, "RootAlbum.vpoa"));
			Assert.Equal("Disc root", root.AlbumName);
			Assert.Equal(new[] { "A", "B" }, root.Albums.Select(a => a.AlbumName));
			Album c = root.Albums[1].Albums[0];
			Assert.Equal("C", c.AlbumName);
			Assert.Equal(500, new FileInfo(c.Photos[0].Path).Length);
			Assert.True(File.Exists(c.Photos[0].Thumbnail));
			Assert.Equal(2, root.Albums[0].Photos.Count);

			// An ISO that mkisofs cannot write (here into a folder that is not there) is reported as failed.
			SetField(m, "outputFile", "\" -o \"" + Path.Combine(dir, "missing", "out.iso"));
			SetField(m, "pathList", new CdRecordPathList());
			typeof(Mkisofs).GetMethod("StartBurnProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, null);
			Assert.True(((Process)GetField(m, "mkisofs")).WaitForExit(30000));
			Assert.Equal(VpoResourceManager.GetString("BurnFailed"), ExitedCaption(m));
		}

		[Fact]
		public void DiscTreeKeepsTheNameOnAnUnchangedEditAndIgnoresADoubleClickWithoutSelection()
		{
			// The two handlers use only the disc tree.
			CdBurnDialog d = (CdBurnDialog)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(CdBurnDialog));
			GC.SuppressFinalize(d);
			SetField(d, "tvCDAlbums", new AlbumTreeView());
			typeof(CdBurnDialog).GetMethod("tvCDAlbums_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(d, new object[] { null, EventArgs.Empty });
			// Windows and Mono give no label when an edit is cancelled or leaves the name as it was.
			TreeNode n = new TreeNode("A") { Tag = new Album("A", Path.Combine(albums, "A.vpoa")) };
			typeof(CdBurnDialog).GetMethod("tvCDAlbums_AfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(d, new object[] { null, new NodeLabelEditEventArgs(n) });
			Assert.Equal("A", ((Album)n.Tag).AlbumName);
		}

		[Fact]
		public void NoBurnInterfaceWithoutMkisofsBesideTheProgram()
		{
			// Here the program folder is the test host's, which holds neither mkisofs.exe nor cdrecord.exe.
			Assert.False(File.Exists(Path.Combine(Application.StartupPath, "mkisofs.exe")));
			Assert.Empty(new BurnHelper().GetAvailableBurnInterfaces());
		}

		[Fact]
		public void AlbumSizeCountsExistingPhotosWithThumbnailsAndNotSubAlbums()
		{
			BurnAlbum ra = MakeDiscRoot();
			Album b = ra.Albums[1];
			BurnHelper bh = new BurnHelper();
			long bFile = new FileInfo(b.AlbumPath).Length;
			Assert.Equal(bFile + 3000 + 10, bh.GetAlbumSize(b));
			// A photo whose file is gone is left out with its thumbnail, as the disc leaves it out.
			File.Delete(b.Photos[0].Path);
			Assert.Equal(bFile, bh.GetAlbumSize(b));
			// Without a root album the dialog adds each album with its sub-albums.
			Album c = b.Albums[0];
			Assert.Equal(bFile + new FileInfo(c.AlbumPath).Length + 500 + 10, bh.GetTotalAlbumSize(b, true));
		}

		[Theory]
		[InlineData(1023L, "1023 B")]
		[InlineData(1536L, "1.5 KB")]
		[InlineData(1572864L, "1.5 MB")]
		[InlineData(3L << 30, "3 GB")]
		public void FileSizeStringUses1024BasedUnits(long size, string expected)
		{
			Assert.Equal(expected.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator),
				new BurnHelper().GetFileSizeString(size));
		}
	}
}
