/*
 * Tests that drive the photo editor the way the photos pane opens it, checking both what the
 * picture box shows and what GetImageForSaving returns. The constructor writes album E into a
 * fresh temp folder, puts a Form holding a PhotosPane on screen and opens the album in the pane.
 * Open selects a list item and calls EditPhoto, then keeps the newest PhotoEditor in Ed; Ctl,
 * Click, ScreenAt and Drag all act on that editor. Dispose closes any editor still open, then the
 * host, and deletes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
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
	/// The photo editor as the photos pane opens it, and the photo info dialog. Album E holds
	/// p0 (80x60: red, green, blue, white quarters), p1 (100x50) and p2 (60x90), all grey but p0.
	/// </summary>
	public class EditorTests : IDisposable
	{
		/// <summary>
		/// Includes NonPublic so that Drag can reach the protected OnMouse* methods of Control.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		readonly string Dir;
		readonly Album Alb;
		readonly Form Host;
		readonly PhotosPane Pane;
		/// <summary>
		/// Not readonly because Open sets it on every call; Dispose closes it only while it is
		/// still undisposed.
		/// </summary>
		PhotoEditor Ed;

		public EditorTests()
		{
			Dir = Path.Combine(Path.GetTempPath(), "vpo-ed-" + Guid.NewGuid().ToString("N"));
			// Set before any settings are read or written, so that an application-data folder
			// resolved from here on lies inside Dir.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
			// The Thumbnails folder has to exist before AddPhoto saves thumbnails into it.
			Directory.CreateDirectory(Path.Combine(Dir, "Thumbnails"));
			Alb = new Album("E", Path.Combine(Dir, "E.vpoa"));
			AddPhoto("p0", Quarters(80, 60));
			AddPhoto("p1", Plain(100, 50, Color.Gray));
			AddPhoto("p2", Plain(60, 90, Color.Gray));
			// Written to disk so that a new Album(Alb.AlbumPath) can read the photos back, as the
			// photo info test does.
			Alb.SaveAlbum();
			Host = new Form();
			Pane = new PhotosPane();
			Pane.Dock = DockStyle.Fill;
			Host.Controls.Add(Pane);
			Host.Show();
			Pane.OpenAlbum(Alb);
		}

		public void Dispose()
		{
			// The window-size test closes the editor itself, so Ed may already be disposed here.
			if (Ed != null && !Ed.IsDisposed)
				Ed.Close();
			Host.Close();
			// A failed delete is ignored, for example while a file is still held open.
			try { Directory.Delete(Dir, true); } catch { }
		}

		static Bitmap Plain(int w, int h, Color c)
		{
			Bitmap b = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(b))
				g.Clear(c);
			return b;
		}

		/// <summary>
		/// With 80x60 this gives red at x 0..39, y 0..29, lime at x 40..79, y 0..29, blue at x
		/// 0..39, y 30..59, and white for the rest; w - w/2 also covers odd sizes.
		/// </summary>
		static Bitmap Quarters(int w, int h)
		{
			Bitmap b = Plain(w, h, Color.White);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.FillRectangle(Brushes.Red, 0, 0, w / 2, h / 2);
				g.FillRectangle(Brushes.Lime, w / 2, 0, w - w / 2, h / 2);
				g.FillRectangle(Brushes.Blue, 0, h / 2, w / 2, h - h / 2);
			}
			return b;
		}

		void AddPhoto(string name, Bitmap bmp)
		{
			string file = Path.Combine(Dir, name + ".png"), thumb = Path.Combine(Dir, "Thumbnails", name + ".jpg");
			// The photo is kept as a lossless PNG so exact colours can be asserted; the thumbnail
			// is a JPEG of the same size.
			bmp.Save(file, ImageFormat.Png);
			bmp.Save(thumb, ImageFormat.Jpeg);
			bmp.Dispose();
			Alb.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(file, thumb, name, "about " + name, new DateTime(2004, 8, 1)));
		}

		/// <summary>Double click on photo index in the pane: the editor opens.</summary>
		PhotoEditor Open(int index)
		{
			// Single throws unless the pane holds exactly one ListView.
			ListView lv = Pane.Controls.OfType<ListView>().Single();
			lv.Items[index].Selected = true;
			Pane.EditPhoto();
			// Last picks the newest editor if an earlier one is still open; DoEvents then lets
			// pending window messages run before the checks.
			Ed = Application.OpenForms.OfType<PhotoEditor>().Last();
			Application.DoEvents();
			return Ed;
		}

		T Ctl<T>(string name) where T : Control { return (T)Ed.Controls.Find(name, true).Single(); }
		void Click(string button) { Ctl<Button>(button).PerformClick(); }

		/// <summary>What the picture box shows.</summary>
		Bitmap Screen() { return new Bitmap(Ed.PbImage.Image); }

		/// <summary>
		/// fx and fy are fractions of the shown image: (0.1, 0.1) on 80x60 reads pixel (8, 6),
		/// which lies in the red quarter.
		/// </summary>
		Color ScreenAt(double fx, double fy)
		{
			using (Bitmap b = Screen())
				return b.GetPixel((int)(fx * b.Width), (int)(fy * b.Height));
		}

		/// <summary>Drags with the left button over the picture box, as the AreaSelector sees it.</summary>
		void Drag(Point from, Point to)
		{
			// Raises, in order, a move with no button, a left press, a move with the button held
			// and a release.
			MethodInfo raise(string n) => typeof(Control).GetMethod(n, Any);
			raise("OnMouseMove").Invoke(Ed.PbImage, new object[] { new MouseEventArgs(MouseButtons.None, 0, from.X, from.Y, 0) });
			raise("OnMouseDown").Invoke(Ed.PbImage, new object[] { new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0) });
			raise("OnMouseMove").Invoke(Ed.PbImage, new object[] { new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0) });
			raise("OnMouseUp").Invoke(Ed.PbImage, new object[] { new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0) });
		}

		[Fact]
		public void Editor_shows_the_photo_and_steps_through_the_album()
		{
			Open(0);
			Assert.Equal(new Size(80, 60), Ed.PbImage.Size);
			Assert.Equal(Color.Red.ToArgb(), ScreenAt(0.1, 0.1).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), ScreenAt(0.1, 0.9).ToArgb());
			// Next goes from p0 to p1 (100x50); two Prev steps go from p1 to p0 and then on to the
			// last photo, p2 (60x90).
			Click("bNext");
			Assert.Equal(new Size(100, 50), new Size(Ed.VPOImage.Width, Ed.VPOImage.Height));
			Click("bPrev");
			Click("bPrev");
			Assert.Equal(new Size(60, 90), new Size(Ed.VPOImage.Width, Ed.VPOImage.Height));
			Assert.Equal(Color.Gray.ToArgb(), ScreenAt(0.5, 0.5).ToArgb());
		}

		[Fact]
		public void A_selected_area_is_cropped_also_when_zoomed()
		{
			Open(0);
			// The lower half, then its right half, zoomed to fill the picture box
			Drag(new Point(0, 30), new Point(80, 60));
			Click("bZoomIn");
			Assert.Equal(Color.White.ToArgb(), ScreenAt(0.9, 0.5).ToArgb());
			int w = Ed.PbImage.Width, h = Ed.PbImage.Height;
			// These are picture-box coordinates of the zoomed view; a crop of 40x30 showing white
			// proves they are mapped back to photo pixels of the white quarter.
			Drag(new Point(w / 2, 0), new Point(w, h));
			Click("bCrop");
			Assert.Equal(new Size(40, 30), new Size(Ed.VPOImage.Width, Ed.VPOImage.Height));
			using (Bitmap b = Ed.VPOImage.GetImageForSaving())
			{
				Assert.Equal(new Size(40, 30), b.Size);
				Assert.Equal(Color.White.ToArgb(), b.GetPixel(2, 2).ToArgb());
			}
			Assert.Equal(Color.White.ToArgb(), ScreenAt(0.1, 0.1).ToArgb());
		}

		[Fact]
		public void Resize_gives_the_asked_size_and_Reset_restores_the_photo()
		{
			Open(0);
			// At 40x20 the red quarter covers x 0..19 and y 0..9, so pixel (5, 3) must be red.
			Ctl<NumericUpDown>("numWidth").Value = 40;
			Ctl<NumericUpDown>("numHeight").Value = 20;
			Click("bResize");
			using (Bitmap b = Ed.VPOImage.GetImageForSaving())
			{
				Assert.Equal(new Size(40, 20), b.Size);
				Assert.Equal(Color.Red.ToArgb(), b.GetPixel(5, 3).ToArgb());
			}
			Ctl<CheckBox>("cbInvert").Checked = true;
			Click("bReset");
			Assert.False(Ctl<CheckBox>("cbInvert").Checked);
			using (Bitmap b = Ed.VPOImage.GetImageForSaving())
			{
				Assert.Equal(new Size(80, 60), b.Size);
				Assert.Equal(Color.Red.ToArgb(), b.GetPixel(5, 3).ToArgb());
			}
			Assert.Equal(Color.Red.ToArgb(), ScreenAt(0.1, 0.1).ToArgb());
		}

		[Theory]
		[InlineData("tbBrightness")]
		[InlineData("tbContrast")]
		[InlineData("tbSaturation")]
		[InlineData("tbGamma")]
		[InlineData("cbGrayscale")]
		[InlineData("cbSepia")]
		[InlineData("cbInvert")]
		public void Each_adjustment_changes_the_picture_on_screen_and_when_saved(string control)
		{
			Open(0);
			Control c = Ed.Controls.Find(control, true).Single();
			// -60 moves a trackbar away from neutral. Screen pixel (8, 6) and saved pixel (5, 5)
			// both lie in red, so the preview and the saved image must apply the same change.
			if (c is TrackBar)
				((TrackBar)c).Value = -60;
			else
				((CheckBox)c).Checked = true;
			Color shown = ScreenAt(0.1, 0.1);
			Assert.NotEqual(Color.Red.ToArgb(), shown.ToArgb());
			using (Bitmap b = Ed.VPOImage.GetImageForSaving())
				Assert.Equal(shown.ToArgb(), b.GetPixel(5, 5).ToArgb());
			// Unticked, the toggle takes the effect away again
			if (c is CheckBox)
			{
				((CheckBox)c).Checked = false;
				Assert.Equal(Color.Red.ToArgb(), ScreenAt(0.1, 0.1).ToArgb());
			}
		}

		[Fact]
		public void Red_eye_removal_lowers_the_red_of_the_area_only_with_preview_first()
		{
			Open(0);
			// With preview on, the effect shows as soon as the area is selected: (0.1, 0.1) is (8,
			// 6), inside the 20x15 selection, while (0.4, 0.4) is (32, 24), outside it but still
			// red.
			Ctl<CheckBox>("cbPreview").Checked = true;
			Drag(new Point(0, 0), new Point(20, 15));
			Assert.True(ScreenAt(0.1, 0.1).R < 100);
			// Outside the selection the red is only shaded
			Assert.True(ScreenAt(0.4, 0.4).R > 200);
			Click("bRemoveRedEye");
			using (Bitmap b = Ed.VPOImage.GetImageForSaving())
			{
				Assert.True(b.GetPixel(5, 5).R < 100);
				// (30, 25) is red but outside the selection, so it stays pure red.
				Assert.Equal(Color.Red.ToArgb(), b.GetPixel(30, 25).ToArgb());
				// Green, blue and white have no red excess
				Assert.Equal(Color.White.ToArgb(), b.GetPixel(70, 50).ToArgb());
			}
			Assert.True(ScreenAt(0.1, 0.1).R < 100);
		}

		[Fact]
		public void Red_eye_removal_holds_after_a_crop_and_two_resizes_until_Reset()
		{
			Open(0);
			// Crop away the left 20 pixels: the red quarter is then x 0..19 of 60
			Drag(new Point(20, 0), new Point(80, 60));
			Click("bCrop");
			Drag(new Point(0, 0), new Point(30, 60));
			Click("bRemoveRedEye");
			// Coordinates are given on a 60 grid and scaled to the current size: after the resize
			// to 30, saved(5, 5) reads pixel (2, 2).
			Func<int, int, Color> saved = (x, y) => { using (Bitmap b = Ed.VPOImage.GetImageForSaving()) return b.GetPixel(x * b.Width / 60, y * b.Height / 60); };
			Assert.True(saved(5, 5).R < 100);
			Assert.Equal(Color.Lime.ToArgb(), saved(40, 5).ToArgb());
			foreach (int w in new[] { 30, 45 })
			{
				Ctl<NumericUpDown>("numWidth").Value = w;
				Ctl<NumericUpDown>("numHeight").Value = w;
				Click("bResize");
				Assert.True(saved(5, 5).R < 100, "after resize to " + w);
			}
			Click("bReset");
			// After Reset the image is 80x60 again, so saved(5, 5) reads (6, 5), untouched red.
			Assert.Equal(Color.Red.ToArgb(), saved(5, 5).ToArgb());
		}

		[Fact]
		public void Saving_the_photo_writes_it_and_makes_its_thumbnail_again()
		{
			Open(0);
			string thumb = Alb.Photos[0].Thumbnail;
			// The thumbnail is deleted first, so its presence afterwards shows that saving wrote
			// it again.
			File.Delete(thumb);
			Ctl<CheckBox>("cbInvert").Checked = true;
			Ed.SaveImage(Alb.Photos[0].Path, 0);
			using (Image img = Image.FromFile(Alb.Photos[0].Path))
			{
				Assert.Equal(ImageFormat.Png, img.RawFormat);
				// The .png path gives PNG, and inverted red is cyan.
				Assert.Equal(Color.Cyan.ToArgb(), ((Bitmap)img).GetPixel(5, 5).ToArgb());
			}
			using (Image t = Image.FromFile(thumb))
				Assert.Equal(new Size(XmlHandler.VpoSettings.ThumbWidth, XmlHandler.VpoSettings.ThumbHeight), t.Size);
			ListView lv = Pane.Controls.OfType<ListView>().Single();
			Bitmap th0 = (Bitmap)lv.LargeImageList.Images[0];
			// The photo's red quarter, centred in the thumbnail
			Color th = th0.GetPixel(th0.Width / 2 - 20, th0.Height / 2 - 15);
			// Inverted red is cyan, so low red and high green are expected; ranges instead of
			// exact values allow for the thumbnail's JPEG loss.
			Assert.True(th.R < 80 && th.G > 180, th.ToString());
			// The saved file is now the unedited photo
			Assert.False(Ctl<CheckBox>("cbInvert").Checked);
			Assert.Equal(Color.Cyan.ToArgb(), ScreenAt(0.1, 0.1).ToArgb());
		}

		/// <summary>
		/// Each GUID is the RawFormat GUID that the extension should produce; copy.PNG also checks
		/// that an upper-case extension is matched.
		/// </summary>
		[Theory]
		[InlineData("copy.jpg", "b96b3cae-0728-11d3-9d7b-0000f81ef32e")]
		[InlineData("copy.PNG", "b96b3caf-0728-11d3-9d7b-0000f81ef32e")]
		[InlineData("copy.bmp", "b96b3cab-0728-11d3-9d7b-0000f81ef32e")]
		[InlineData("copy.gif", "b96b3cb0-0728-11d3-9d7b-0000f81ef32e")]
		[InlineData("copy.tiff", "b96b3cb1-0728-11d3-9d7b-0000f81ef32e")]
		public void Save_as_writes_the_type_of_the_extension_and_leaves_the_album_photo(string name, string format)
		{
			Open(0);
			DateTime thumbTime = File.GetLastWriteTimeUtc(Alb.Photos[0].Thumbnail);
			Ctl<NumericUpDown>("numWidth").Value = 40;
			Ctl<NumericUpDown>("numHeight").Value = 30;
			Click("bResize");
			string path = Path.Combine(Dir, name);
			Ed.SaveImage(path, 90);
			using (Image img = Image.FromFile(path))
			{
				Assert.Equal(new Guid(format), img.RawFormat.Guid);
				Assert.Equal(new Size(40, 30), img.Size);
			}
			// Saving under another name leaves the album photo's thumbnail unwritten, and the
			// editor keeps the resized image.
			Assert.Equal(thumbTime, File.GetLastWriteTimeUtc(Alb.Photos[0].Thumbnail));
			Assert.Equal(40, Ed.VPOImage.Width);
		}

		[Fact]
		public void The_editor_window_size_is_kept_in_the_settings()
		{
			Open(1);
			// The window is set to Normal so that the new Size takes effect; closing the editor
			// writes the size to the settings file, which a new Settings reads back.
			Ed.WindowState = FormWindowState.Normal;
			Ed.Size = new Size(700, 500);
			Ed.Close();
			Settings s = new Settings();
			Assert.Equal(700, s.PhotoEditorWidth);
			Assert.Equal(500, s.PhotoEditorHeight);
			Assert.False(s.PhotoEditorMax);
			Assert.Equal(new Size(700, 500), Open(1).Size);
			// XmlHandler.VpoSettings is one shared static instance, so it is set to fixed values
			// here rather than left at 700x500 for later tests.
			XmlHandler.VpoSettings.PhotoEditorWidth = 776;
			XmlHandler.VpoSettings.PhotoEditorHeight = 640;
		}

		[Fact]
		public void Photo_info_shows_the_values_and_saves_title_and_description_in_the_album()
		{
			// A 300 dpi JPEG: libgdiplus writes no resolution, so the JFIF header gets it here.
			string jpg = Path.Combine(Dir, "p1.jpg");
			using (Bitmap b = Plain(100, 50, Color.Gray))
				b.Save(jpg, ImageFormat.Jpeg);
			byte[] data = File.ReadAllBytes(jpg);
			// Bytes 13 to 17 of a JFIF header are the density unit and the big-endian X and Y
			// densities; 300 is split into its high byte (1) and low byte (44).
			data[13] = 1; // dots per inch
			data[14] = data[16] = 300 >> 8;
			data[15] = data[17] = 300 & 0xFF;
			File.WriteAllBytes(jpg, data);
			Alb.Photos[1].Path = jpg;
			ImageInfoDialog dlg = new ImageInfoDialog(Alb, 1);
			dlg.Show();
			Func<string, string> text = n => dlg.Controls.Find(n, true).Single().Text;
			Assert.Equal("p1.jpg", text("lbName"));
			// The size label gives the file length in bytes.
			Assert.Equal(data.Length + " B", text("lbSize"));
			Assert.StartsWith("100 x 50 ", text("lbDim"));
			Assert.Contains("JPG", text("lbType"));
			Assert.Equal("300 x 300 dpi", text("lbRes"));
			dlg.Controls.Find("tbTitle", true).Single().Text = "Sunset";
			dlg.Controls.Find("tbDescr", true).Single().Text = "at the sea";
			((Button)dlg.Controls.Find("bOK", true).Single()).PerformClick();
			Assert.True(dlg.IsDisposed || !dlg.Visible);
			// A fresh Album read from the file shows that OK saved the title and description in
			// the album file itself.
			VirtualPhotoOrganizer.Photo.Photo p = new Album(Alb.AlbumPath).Photos[1];
			Assert.Equal("Sunset", p.Title);
			Assert.Equal("at the sea", p.Description);
		}
	}
}
