/*
 * Tests the editor's VPOBitmap by comparing two outputs after each operation: the bitmap selected
 * into its device context and the image it returns for saving. Test photos are written pixel by
 * pixel from a colour function and opened with bounds and zoom set to the whole image. They are
 * then cropped, resized, colour-adjusted, treated for red eye or reset. Expected pixels are worked
 * out separately; for colour adjustments ByMatrix applies PhotoPropChanger's matrices. The
 * thumbnail and export tests run AlbumCreator and HTMLExporter with a silent progress view and
 * wait on an event for the callback.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
	/// <summary>The editor's image (VPOBitmap over HDC/HBITMAP), thumbnails and the HTML export's resize.</summary>
	public class ImagingTests : IDisposable
	{
		private readonly string Dir = Path.Combine(Path.GetTempPath(), "imaging_" + Guid.NewGuid().ToString("N"));

		public ImagingTests()
		{
			Directory.CreateDirectory(Dir);
			// Settings are read from ApplicationData, which follows XDG_CONFIG_HOME under Mono.
			if (!(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? "").StartsWith(Path.GetTempPath()))
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "imaging_cfg"));
		}

		public void Dispose()
		{
			// Removes the photos written by this test instance.
			Directory.Delete(Dir, true);
		}

		private static Color Pattern(int x, int y)
		{
			// Gives each pixel a different colour, so crops and offsets show. For example, (4,3)
			// gives (68, 69, 114).
			return Color.FromArgb(x * 17 % 256, y * 23 % 256, (x * y * 7 + 30) % 256);
		}

		/// <summary>A photo file whose pixels are given by color.</summary>
		private string MakePhoto(string name, int w, int h, ImageFormat format, Func<int, int, Color> color)
		{
			string path = Path.Combine(Dir, name);
			// 24 bits per pixel, with no alpha channel, for both the PNG and the JPEG sources.
			using (Bitmap b = new Bitmap(w, h, PixelFormat.Format24bppRgb))
			{
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
						b.SetPixel(x, y, color(x, y));
				b.Save(path, format);
			}
			return path;
		}

		/// <summary>Opens the photo as the editor does: view bounds and zoom set to the whole image.</summary>
		private VPOBitmap Open(string path)
		{
			VPOBitmap vb = new VPOBitmap(path);
			ShowAll(vb);
			return vb;
		}

		private static void ShowAll(VPOBitmap vb)
		{
			// Called again after Crop, Resize and Reset so that the view rectangles match the new
			// size.
			vb.PhotoBounds = new Rectangle(0, 0, vb.Width, vb.Height);
			vb.ZoomRect = new Rectangle(0, 0, vb.Width, vb.Height);
		}

		private static Bitmap View(VPOBitmap vb)
		{
			// The bitmap currently selected into the device context, as a GDI+ Bitmap whose pixels
			// can be read.
			return vb.ImageHDC.SelectedBitmap.GetGdiPlusBitmap();
		}

		private static void AssertSame(Color expected, Color actual, int delta = 0)
		{
			// Alpha is not compared. delta allows for rounding in the colour operations.
			Assert.InRange(actual.R, expected.R - delta, expected.R + delta);
			Assert.InRange(actual.G, expected.G - delta, expected.G + delta);
			Assert.InRange(actual.B, expected.B - delta, expected.B + delta);
		}

		[Fact]
		public void CropGivesTheCroppedSizeAndPixelsAndDrawsTheFrameThroughTheHdc()
		{
			VPOBitmap vb = Open(MakePhoto("p.png", 16, 12, ImageFormat.Png, Pattern));

			// The crop frame is drawn with Graphics.FromHdc(ImageHDC.Handle): the rest is shaded.
			vb.ImgCropRect = new Rectangle(4, 3, 8, 6);
			using (Bitmap view = View(vb))
			{
				// Corner (0,0) lies outside the frame, so the shading must change it. (7,5) lies
				// inside and keeps its colour.
				Assert.NotEqual(Pattern(0, 0).ToArgb(), view.GetPixel(0, 0).ToArgb());
				AssertSame(Pattern(7, 5), view.GetPixel(7, 5));
			}

			vb.Crop(new Rectangle(4, 3, 8, 6));
			ShowAll(vb);
			Assert.Equal(new Size(8, 6), new Size(vb.Width, vb.Height));
			using (Bitmap view = View(vb))
			using (Bitmap saved = vb.GetImageForSaving())
			{
				Assert.Equal(new Size(8, 6), saved.Size);
				foreach (Bitmap b in new[] { view, saved })
				{
					// After a crop at (4,3), pixel (0,0) holds the source's (4,3) and pixel (7,5)
					// holds (11,8).
					AssertSame(Pattern(4, 3), b.GetPixel(0, 0));
					AssertSame(Pattern(11, 8), b.GetPixel(7, 5));
				}
			}
		}

		[Fact]
		public void ResizeGivesTheNewSize()
		{
			VPOBitmap vb = Open(MakePhoto("p.png", 16, 12, ImageFormat.Png, Pattern));
			vb.Resize(40, 30, InterpolationMode.Bilinear);
			ShowAll(vb);
			Assert.Equal(new Size(40, 30), View(vb).Size);
			Assert.Equal(new Size(40, 30), vb.GetImageForSaving().Size);
		}

		/// <summary>(r, g, b, a, 1) times the matrix, clamped: what GDI+ does with a colour matrix.</summary>
		private static Color ByMatrix(float[][] m, Color c)
		{
			// A row vector with alpha fixed at 1, plus a trailing 1 that adds the matrix's fifth
			// row as an offset.
			float[] v = { c.R / 255f, c.G / 255f, c.B / 255f, 1, 1 };
			int[] o = new int[3];
			for (int j = 0; j < 3; j++)
			{
				float s = 0;
				for (int i = 0; i < 5; i++)
					s += v[i] * m[i][j];
				// The sum is clamped to 0..1 and then scaled: a sum of 1.2 becomes 255, and a sum
				// of 0.5 becomes 128.
				o[j] = (int)Math.Round(Math.Max(0, Math.Min(1, s)) * 255);
			}
			return Color.FromArgb(o[0], o[1], o[2]);
		}

		[Theory]
		[InlineData("grayscale", 0)]
		[InlineData("sepia", 0)]
		[InlineData("invert", 0)]
		[InlineData("brightness", 40)]
		[InlineData("brightness", -60)]
		[InlineData("contrast", 50)]
		[InlineData("contrast", -50)]
		[InlineData("saturation", 80)]
		[InlineData("gamma", 30)]
		[InlineData("gamma", -40)]
		public void AdjustmentsChangePixelsAsTheirMatrixSays(string adjustment, int percent)
		{
			VPOBitmap vb = Open(MakePhoto("p.png", 16, 12, ImageFormat.Png, Pattern));
			float[][] m;
			switch (adjustment)
			{
				case "grayscale": vb.ConvertToGrayscale(); m = PhotoPropChanger.GetGrayscaleMatrix(); break;
				case "sepia": vb.ConvertToSepia(); m = PhotoPropChanger.GetSepiaMatrix(); break;
				case "invert": vb.InvertImage(); m = PhotoPropChanger.GetInvertMatrix(); break;
				case "brightness": vb.AdjustBrightness(percent); m = PhotoPropChanger.GetBrightnessMatrix(percent); break;
				case "contrast": vb.AdjustContrast(percent); m = PhotoPropChanger.GetContrastMatrix(percent); break;
				case "saturation": vb.AdjustSaturation(percent); m = PhotoPropChanger.GetSaturationMatrix(percent); break;
				default: vb.AdjustGamma(percent); m = PhotoPropChanger.GetGammaMatrix(percent); break;
			}
			using (Bitmap view = View(vb))
			using (Bitmap saved = vb.GetImageForSaving())
			{
				for (int y = 0; y < 12; y++)
					for (int x = 0; x < 16; x++)
					{
						Color expected = ByMatrix(m, Pattern(x, y));
						// A tolerance of 1 allows for rounding in GDI+ against this float
						// computation.
						AssertSame(expected, view.GetPixel(x, y), 1);
						AssertSame(expected, saved.GetPixel(x, y), 1);
						// Besides matching the matrix, grayscale must leave R, G and B equal, and
						// invert must give 255 minus each channel.
						if (adjustment == "grayscale")
							Assert.True(view.GetPixel(x, y).R == view.GetPixel(x, y).G && view.GetPixel(x, y).G == view.GetPixel(x, y).B);
						if (adjustment == "invert")
							AssertSame(Color.FromArgb(255 - Pattern(x, y).R, 255 - Pattern(x, y).G, 255 - Pattern(x, y).B), view.GetPixel(x, y), 1);
					}
			}
		}

		private static Color RedOrGrey(int x, int y)
		{
			// Column 3 is grey and every other pixel is strongly red.
			return x == 3 ? Color.FromArgb(120, 110, 100) : Color.FromArgb(220, 30, 40);
		}

		[Fact]
		public void RedEyeRemovalLowersRedInTheAreaOnly()
		{
			VPOBitmap vb = Open(MakePhoto("p.png", 16, 12, ImageFormat.Png, RedOrGrey));
			Rectangle area = new Rectangle(2, 2, 6, 5);

			// The preview changes the view only.
			vb.PreviewAntiRedEyeEffect(area, 50, 50);
			// (4,4) is red and inside the area: the view drops to 130 while the image for saving
			// still holds 220.
			Assert.Equal(130, View(vb).GetPixel(4, 4).R);
			Assert.Equal(220, vb.GetImageForSaving().GetPixel(4, 4).R);

			vb.RemoveRedEyeEffect(area, 50, 50);
			using (Bitmap view = View(vb))
			using (Bitmap saved = vb.GetImageForSaving())
			{
				foreach (Bitmap b in new[] { view, saved })
				{
					// 220 - (220 - max(30, 40)) * 50 %
					AssertSame(Color.FromArgb(130, 30, 40), b.GetPixel(2, 2));
					AssertSame(Color.FromArgb(130, 30, 40), b.GetPixel(7, 6));
					// Column 3 is grey and is left unchanged, so only reddish pixels are treated.
					// (1,4), (8,4) and (4,7) lie just outside the area, which spans x 2 to 7 and y
					// 2 to 6.
					AssertSame(RedOrGrey(3, 4), b.GetPixel(3, 4));
					AssertSame(RedOrGrey(1, 4), b.GetPixel(1, 4));
					AssertSame(RedOrGrey(8, 4), b.GetPixel(8, 4));
					AssertSame(RedOrGrey(4, 7), b.GetPixel(4, 7));
				}
			}
		}

		[Fact]
		public void ResetBringsTheOriginalBack()
		{
			VPOBitmap vb = Open(MakePhoto("p.png", 16, 12, ImageFormat.Png, Pattern));
			// Every kind of change is stacked before Reset, a size change included, so Reset must
			// restore both the size and the pixels.
			vb.RemoveRedEyeEffect(new Rectangle(0, 0, 16, 12), 0, 100);
			vb.Crop(new Rectangle(2, 2, 10, 8));
			vb.Resize(20, 16, InterpolationMode.Bilinear);
			vb.ConvertToGrayscale();
			vb.AdjustBrightness(30);

			vb.Reset();
			ShowAll(vb);
			using (Bitmap view = View(vb))
			using (Bitmap saved = vb.GetImageForSaving())
			{
				Assert.Equal(new Size(16, 12), saved.Size);
				for (int y = 0; y < 12; y++)
					for (int x = 0; x < 16; x++)
					{
						AssertSame(Pattern(x, y), view.GetPixel(x, y));
						AssertSame(Pattern(x, y), saved.GetPixel(x, y));
					}
			}
		}

		/// <summary>A progress view that shows nothing.</summary>
		private class NoProgress : IProgressUpdate
		{
			/// <summary>
			/// Handlers are dropped, so nothing can ever request a cancel.
			/// </summary>
			public event CancelProcessDelegate CancelProcess { add { } remove { } }
			public void ShowProgressDialog() { }
			public void BeginInvokeMaxUpdate(int max, string text) { }
			public void BeginInvokeProgressUpdate(int value) { }
			public void BeginInvokeProcessFinished() { }
		}

		[Fact]
		public void AlbumCreatorMakesThumbnailsOfTheSettingsSize()
		{
			// This is the shared settings object, so it is restored in finally for other tests.
			Settings settings = XmlHandler.VpoSettings;
			int w = settings.ThumbWidth, h = settings.ThumbHeight;
			settings.ThumbWidth = 64;
			settings.ThumbHeight = 48;
			try
			{
				Directory.CreateDirectory(Path.Combine(Dir, "album"));
				Album album = new Album("A", Path.Combine(Dir, "album", "A.vpoa"));
				PhotoCollection photos = new PhotoCollection();
				photos.Add(new VirtualPhotoOrganizer.Photo.Photo(MakePhoto("wide.png", 80, 20, ImageFormat.Png, Pattern), "", "wide", "", DateTime.Now));
				photos.Add(new VirtualPhotoOrganizer.Photo.Photo(MakePhoto("tall.jpg", 10, 90, ImageFormat.Jpeg, Pattern), "", "tall", "", DateTime.Now));
				ManualResetEvent done = new ManualResetEvent(false);
				new AlbumCreator().AddPhotosToAlbum(album, photos, false, new NoProgress(), a => done.Set());
				// Waits up to 20 seconds for the callback.
				Assert.True(done.WaitOne(20000));

				// A wide source and a tall source both give a thumbnail file of exactly the 64x48
				// settings size.
				Assert.Equal(2, album.Photos.Count);
				foreach (VirtualPhotoOrganizer.Photo.Photo p in album.Photos)
					using (Image th = Image.FromFile(p.Thumbnail))
						Assert.Equal(new Size(64, 48), th.Size);
			}
			finally
			{
				settings.ThumbWidth = w;
				settings.ThumbHeight = h;
			}
		}

		[Fact]
		public void HtmlExportResizeWritesJpegsThatFitTheBox()
		{
			PhotoCollection photos = new PhotoCollection();
			photos.Add(new VirtualPhotoOrganizer.Photo.Photo(MakePhoto("wide.jpg", 80, 40, ImageFormat.Jpeg, Pattern), "", "wide", "", DateTime.Now));
			photos.Add(new VirtualPhotoOrganizer.Photo.Photo(MakePhoto("tall.png", 30, 90, ImageFormat.Png, Pattern), "", "tall", "", DateTime.Now));
			photos.Add(new VirtualPhotoOrganizer.Photo.Photo(MakePhoto("small.jpg", 20, 10, ImageFormat.Jpeg, Pattern), "", "small", "", DateTime.Now));
			ManualResetEvent done = new ManualResetEvent(false);
			string dest = Path.Combine(Dir, "html");
			// 40x30 is the box the exported images must fit.
			new HTMLExporter(photos, false, "English", new NoProgress(), ok => done.Set())
				.Export(dest, "Main", Color.White, Color.Black, 40, 30, 80, InterpolationMode.HighQualityBicubic);
			Assert.True(done.WaitOne(20000));

			string[] names = { "wide.jpg", "tall.png", "small.jpg" };
			// 80x40 scales by 0.5 to 40x20, and 30x90 by one third to 10x30. 20x10 already fits
			// and stays at 20x10, so small photos are not enlarged.
			Size[] sizes = { new Size(40, 20), new Size(10, 30), new Size(20, 10) };
			for (int i = 0; i < names.Length; i++)
				using (Image img = Image.FromFile(Path.Combine(dest, "Img", names[i])))
				{
					// Every image is written as JPEG, including the PNG source, which keeps its
					// .png name.
					Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
					Assert.Equal(sizes[i], img.Size);
					Assert.True(File.Exists(Path.Combine(dest, "Thumbs", "th_" + names[i])));
				}
		}
	}
}
