/*
 * Runs the HTML export from start to finish on three PNGs of different shapes whose descriptions
 * contain angle brackets, writing into a per-test out folder. Each test fills HtmlExportDialog's
 * controls by name, calls its Export with a Progress recorder and polls for the done callback.
 * While it polls it closes the first message box that appears. Progress can raise CancelProcess
 * when a given value is reported, which drives the cancel test. Finished records that the worker
 * reported its end.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The HTML export as the program runs it: HtmlExportDialog's values handed to HTMLExporter, whose
	/// worker thread reports to an IProgressUpdate (here a recorder that can press Cancel).
	/// </summary>
	public class HtmlExportTests : IDisposable
	{
		class Progress : IProgressUpdate
		{
			public event CancelProcessDelegate CancelProcess;
			/// <summary>
			/// At -1 no cancel is raised, as long as the reported values are non-negative.
			/// </summary>
			public int CancelAt = -1;
			public bool Finished;
			public void ShowProgressDialog() { }
			public void BeginInvokeMaxUpdate(int max, string text) { }
			/// <summary>
			/// CancelProcess is raised inside the progress report itself, on whichever thread
			/// reports the progress.
			/// </summary>
			public void BeginInvokeProgressUpdate(int value) { if (value == CancelAt) CancelProcess(); }
			public void BeginInvokeProcessFinished() { Finished = true; }
		}

		readonly string Dir = Path.Combine(Path.GetTempPath(), "vpo-html-" + Guid.NewGuid().ToString("N"));
		readonly string Dest;
		readonly Album Album;

		public HtmlExportTests()
		{
			// Settings are redirected to this test's folder before the dialog or the exporter
			// reads them.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
			Dest = Path.Combine(Dir, "out");
			string albumDir = Path.Combine(Dir, "album");
			Directory.CreateDirectory(albumDir);
			Album = new Album("Trip", Path.Combine(albumDir, "Trip.vpoa"));
			// Landscape, portrait and square sizes, so thumbnails and resizing are checked for
			// each orientation.
			int[,] sizes = { { 400, 300 }, { 300, 400 }, { 200, 200 } };
			for (int i = 0; i < 3; i++)
			{
				string file = Path.Combine(albumDir, "p" + (i + 1) + ".png");
				using (Bitmap b = new Bitmap(sizes[i, 0], sizes[i, 1]))
				{
					using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.SteelBlue);
					b.Save(file, ImageFormat.Png);
				}
				// The path file + ".th" is not created here; the export writes its own thumbnails
				// to Thumbs. The < and > in each description test HTML escaping.
				Album.Photos.Add(new Photo(file, file + ".th", "Title " + (i + 1), "Desc <" + (i + 1) + ">", DateTime.Now));
			}
		}

		public void Dispose()
		{
			try { Directory.Delete(Dir, true); } catch { }
		}

		static T Find<T>(Form f, string name) where T : Control
		{
			// Searches the child controls recursively and takes the first match. It throws if
			// there is none.
			return (T)f.Controls.Find(name, true)[0];
		}

		/// <summary>Set when Export has closed a message box of the worker thread.</summary>
		bool Reported;

		/// <summary>Sets the dialog up, runs the export and returns the done callback's value.</summary>
		bool Export(Progress progress, Action<HtmlExportDialog> setUp)
		{
			bool result = false;
			using (ManualResetEvent done = new ManualResetEvent(false))
			using (HtmlExportDialog dlg = new HtmlExportDialog(Album))
			{
				Find<TextBox>(dlg, "tbDest").Text = Dest;
				setUp(dlg);
				dlg.Export(progress, s => { result = s; done.Set(); });
				// Up to 600 waits of 50 ms, about 30 seconds in all. Any message box is closed
				// between the waits.
				for (int i = 0; i < 600 && !done.WaitOne(50); i++)
					lock (Application.OpenForms)
						foreach (Form f in Application.OpenForms)
							if (!Reported && f.GetType().Name == "MessageBoxForm")
							{
								Reported = true;
								f.BeginInvoke(new MethodInvoker(f.Close));
							}
				// WaitOne(0) checks the event without blocking.
				Assert.True(done.WaitOne(0), "export did not finish");
			}
			// Every test, including the cancel and missing-file cases, needs the finished report.
			Assert.True(progress.Finished);
			return result;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CopyExportWritesIndexPhotoPagesImagesAndThumbnails(bool descriptions)
		{
			Assert.True(Export(new Progress(), d => Find<CheckBox>(d, "chkDesc").Checked = descriptions));

			string index = File.ReadAllText(Path.Combine(Dest, "index.htm"));
			for (int i = 1; i <= 3; i++)
			{
				string name = "p" + i + ".png";
				Assert.Contains("<a href=\"" + name + ".htm\"><img src=\"Thumbs/th_" + name + "\">", index);
				// The copy export writes each image byte for byte as the source.
				Assert.Equal(File.ReadAllBytes(Album.Photos[i - 1].Path), File.ReadAllBytes(Path.Combine(Dest, "Img", name)));
				using (Image th = Image.FromFile(Path.Combine(Dest, "Thumbs", "th_" + name)))
					Assert.True(th.Width <= XmlHandler.VpoSettings.ThumbWidth && th.Height <= XmlHandler.VpoSettings.ThumbHeight);

				string page = File.ReadAllText(Path.Combine(Dest, name + ".htm"));
				Assert.Contains("<img src=\"Img/" + name + "\">", page);
				Assert.Contains("<a href=\"index.htm\">Thumbnails</a>", page);
				// The first page has no Previous link and the last page has no Next link.
				Assert.Equal(i > 1, page.Contains("<a href=\"p" + (i - 1) + ".png.htm\">Previous</a>"));
				Assert.Equal(i < 3, page.Contains("<a href=\"p" + (i + 1) + ".png.htm\">Next</a>"));
				// The description appears HTML-encoded, and only when the check box was ticked.
				Assert.Equal(descriptions, page.Contains("Desc &lt;" + i + "&gt;"));
			}
			// The export works on a copy: the album's own photos keep their paths.
			Assert.StartsWith(Path.Combine(Dir, "album"), Album.Photos[0].Path);
		}

		[Fact]
		public void ResizeExportWritesPhotosThatFitTheBox()
		{
			Assert.True(Export(new Progress(), d =>
			{
				Find<RadioButton>(d, "rbResize").Checked = true;
				Find<NumericUpDown>(d, "numWidth").Value = 100;
				Find<NumericUpDown>(d, "numHeight").Value = 80;
			}));
			// Each image fits the 100x80 box with one side on its edge: 400x300 scales by 0.25 to
			// 100x75, 300x400 by 0.2 to 60x80, and 200x200 by 0.4 to 80x80.
			foreach (string f in Directory.GetFiles(Path.Combine(Dest, "Img")))
				using (Image img = Image.FromFile(f))
					Assert.True(img.Width <= 100 && img.Height <= 80 && (img.Width == 100 || img.Height == 80), f + " " + img.Size);
			Assert.Equal(3, Directory.GetFiles(Path.Combine(Dest, "Img")).Length);
		}

		[Fact]
		public void QualityExportWritesJpegs()
		{
			Assert.True(Export(new Progress(), d => Find<RadioButton>(d, "rbDiffQ").Checked = true));
			string[] files = Directory.GetFiles(Path.Combine(Dest, "Img"));
			Assert.Equal(3, files.Length);
			foreach (string f in files)
				using (Image img = Image.FromFile(f))
					Assert.Equal(ImageFormat.Jpeg.Guid, img.RawFormat.Guid);
		}

		[Fact]
		public void CancelStopsAfterTheCurrentPhoto()
		{
			// Cancel is raised at the progress report with value 1. The photo in progress is still
			// finished, so two images exist, and the thumbnails and the index are not written.
			Assert.False(Export(new Progress { CancelAt = 1 }, d => { }));
			Assert.Equal(2, Directory.GetFiles(Path.Combine(Dest, "Img")).Length);
			Assert.False(Directory.Exists(Path.Combine(Dest, "Thumbs")));
			Assert.False(File.Exists(Path.Combine(Dest, "index.htm")));
		}

		/// <summary>
		/// A photo whose file is gone is reported; the export ends without success.
		/// </summary>
		[Fact]
		public void MissingPhotoIsReportedAndEndsTheExport()
		{
			// The second photo's file is removed, so the export fails partway through its photos.
			File.Delete(Album.Photos[1].Path);
			Assert.False(Export(new Progress(), d => { }));
			Assert.True(Reported);
			Assert.False(File.Exists(Path.Combine(Dest, "index.htm")));
		}
	}
}
