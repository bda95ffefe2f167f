namespace VirtualPhotoOrganizer
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Controls;
	using VirtualPhotoOrganizer.Dialogs;
	using VirtualPhotoOrganizer.Photo;
	using VirtualPhotoOrganizer.Util;

	/// <summary>
	/// Edits the photos of a collection one at a time through a VPOBitmap. The picture box is
	/// sized to the shown part of the photo (ZoomArea, in image coordinates) and centred in its
	/// panel, so the AreaSelector's image bounds start at 0,0 of the picture box.
	/// </summary>
	internal class PhotoEditor : System.Windows.Forms.Form
	{
		private PhotoCollection Photos;
		private int CurrIndex;
		private PhotosPane PPane;
		private VPOBitmap _VPOImage;
		private AreaSelector Selector;
		/// <summary>
		/// The shown part of the photo, in the coordinates of the cropped and resized image.
		/// </summary>
		private Rectangle ZoomArea;
		/// <summary>
		/// The selection in image coordinates and in picture box coordinates; empty when none.
		/// </summary>
		private Rectangle SelArea;
		private Rectangle SelClientArea;
		/// <summary>
		/// Set while the controls are set from code, so their change events leave the photo alone.
		/// </summary>
		private bool LoadingValues;
		private string LsBrightness, LsContrast, LsSaturation, LsGamma, LsSelection, LsPixels;

		private System.Windows.Forms.PictureBox pbImage;
		private System.Windows.Forms.Panel panelPhoto;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Panel panelTools;
		private System.Windows.Forms.Label lbStatus;
		private System.Windows.Forms.Button bPrev;
		private System.Windows.Forms.Button bNext;
		private System.Windows.Forms.Button bZoomIn;
		private System.Windows.Forms.Button bZoomOut;
		private System.Windows.Forms.Button bSave;
		private System.Windows.Forms.Button bSaveAs;
		private System.Windows.Forms.Button bReset;
		private System.Windows.Forms.Label lbSelHint;
		private System.Windows.Forms.Button bCrop;
		private System.Windows.Forms.Label lbWidth;
		private System.Windows.Forms.Label lbHeight;
		private System.Windows.Forms.Label lbInterpolation;
		private System.Windows.Forms.NumericUpDown numWidth;
		private System.Windows.Forms.NumericUpDown numHeight;
		private System.Windows.Forms.ComboBox cbInterpolation;
		private System.Windows.Forms.Button bResize;
		private System.Windows.Forms.Label lbBrightness;
		private System.Windows.Forms.Label lbContrast;
		private System.Windows.Forms.Label lbSaturation;
		private System.Windows.Forms.Label lbGamma;
		private System.Windows.Forms.TrackBar tbBrightness;
		private System.Windows.Forms.TrackBar tbContrast;
		private System.Windows.Forms.TrackBar tbSaturation;
		private System.Windows.Forms.TrackBar tbGamma;
		private System.Windows.Forms.CheckBox cbGrayscale;
		private System.Windows.Forms.CheckBox cbSepia;
		private System.Windows.Forms.CheckBox cbInvert;
		private System.Windows.Forms.Label lbRedEye;
		private System.Windows.Forms.Label lbTolerance;
		private System.Windows.Forms.Label lbRESaturation;
		private System.Windows.Forms.NumericUpDown numTolerance;
		private System.Windows.Forms.NumericUpDown numRESaturation;
		private System.Windows.Forms.CheckBox cbPreview;
		private System.Windows.Forms.Button bRemoveRedEye;
		private System.ComponentModel.Container components = null;

		public PhotoEditor(PhotoCollection photos, int index, PhotosPane photosPane)
		{
			InitializeComponent();
			this.Icon = VpoResourceManager.GetAppIcon();
			Photos = photos;
			CurrIndex = index;
			PPane = photosPane;
			LoadLanguageStrings();

			Settings s = XmlHandler.VpoSettings;
			this.Size = new Size(s.PhotoEditorWidth, s.PhotoEditorHeight);
			if (s.PhotoEditorMax)
				this.WindowState = FormWindowState.Maximized;

			// The selector hooks the picture box's mouse events and raises its three events
			// without a null check, so all three are handled.
			Selector = new AreaSelector(this);
			Selector.Active = true;
			Selector.AreaSelectionStarted += new AreaSelector.SelectionStart(Selector_AreaSelectionStarted);
			Selector.SelectedAreaChanged += new AreaSelector.SelectionChanged(Selector_SelectedAreaChanged);
			Selector.AreaSelected += new AreaSelector.SelectionEnd(Selector_AreaSelected);

			LoadPhoto();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void LoadLanguageStrings()
		{
			this.Text = VpoResourceManager.GetString("PhotoEditor");
			bPrev.Text = VpoResourceManager.GetString("Prev");
			bNext.Text = VpoResourceManager.GetString("Next");
			bZoomIn.Text = VpoResourceManager.GetString("ZoomIn");
			bZoomOut.Text = VpoResourceManager.GetString("ZoomOut");
			bSave.Text = VpoResourceManager.GetString("Save");
			bSaveAs.Text = VpoResourceManager.GetString("SaveAs");
			bReset.Text = VpoResourceManager.GetString("Reset");
			lbSelHint.Text = VpoResourceManager.GetString("SelectAreaHint");
			bCrop.Text = VpoResourceManager.GetString("Crop");
			lbWidth.Text = VpoResourceManager.GetString("Width");
			lbHeight.Text = VpoResourceManager.GetString("Height");
			lbInterpolation.Text = VpoResourceManager.GetString("Interpolation");
			bResize.Text = VpoResourceManager.GetString("Resize");
			LsBrightness = VpoResourceManager.GetString("Brightness");
			LsContrast = VpoResourceManager.GetString("Contrast");
			LsSaturation = VpoResourceManager.GetString("Saturation");
			LsGamma = VpoResourceManager.GetString("Gamma");
			LsSelection = VpoResourceManager.GetString("Selection");
			LsPixels = VpoResourceManager.GetString("Pixels");
			cbGrayscale.Text = VpoResourceManager.GetString("Grayscale");
			cbSepia.Text = VpoResourceManager.GetString("Sepia");
			cbInvert.Text = VpoResourceManager.GetString("Invert");
			lbRedEye.Text = VpoResourceManager.GetString("RedEye");
			lbTolerance.Text = VpoResourceManager.GetString("Tolerance");
			lbRESaturation.Text = LsSaturation;
			cbPreview.Text = VpoResourceManager.GetString("Preview");
			bRemoveRedEye.Text = VpoResourceManager.GetString("RemoveRedEye");
		}

		/// <summary>
		/// The picture box that shows the photo; the AreaSelector hooks its mouse events.
		/// </summary>
		public PictureBox PbImage
		{
			get
			{
				return pbImage;
			}
		}

		/// <summary>
		/// The photo being edited.
		/// </summary>
		public VPOBitmap VPOImage
		{
			get
			{
				return _VPOImage;
			}
		}

		/// <summary>
		/// Turns a rectangle in picture box client coordinates into the coordinates of the
		/// (cropped and resized) image, through the shown part of the photo.
		/// </summary>
		public Rectangle RectangleToImage(Rectangle pbClientRect)
		{
			double scaleW = (double)ZoomArea.Width / (double)pbImage.Width;
			double scaleH = (double)ZoomArea.Height / (double)pbImage.Height;

			return new Rectangle(ZoomArea.X + (int)Math.Round(pbClientRect.X * scaleW),
				ZoomArea.Y + (int)Math.Round(pbClientRect.Y * scaleH),
				(int)Math.Round(pbClientRect.Width * scaleW),
				(int)Math.Round(pbClientRect.Height * scaleH));
		}

		/// <summary>
		/// Loads the photo at CurrIndex; every edit of the previous photo is dropped.
		/// </summary>
		private void LoadPhoto()
		{
			if (_VPOImage != null)
				_VPOImage.Dispose();
			_VPOImage = new VPOBitmap(Photos[CurrIndex].Path);
			ResetControls();
		}

		/// <summary>
		/// Sets the controls to an unedited photo and shows the whole photo.
		/// </summary>
		private void ResetControls()
		{
			LoadingValues = true;
			tbBrightness.Value = 0;
			tbContrast.Value = 0;
			tbSaturation.Value = 0;
			tbGamma.Value = 0;
			cbGrayscale.Checked = false;
			cbSepia.Checked = false;
			cbInvert.Checked = false;
			cbPreview.Checked = false;
			LoadingValues = false;
			UpdateAdjustmentLabels();
			ShowWholeImage();
		}

		private void ShowWholeImage()
		{
			numWidth.Value = _VPOImage.Width;
			numHeight.Value = _VPOImage.Height;
			ZoomArea = new Rectangle(0, 0, _VPOImage.Width, _VPOImage.Height);
			LayoutPhoto();
		}

		/// <summary>
		/// Fits ZoomArea into the photo panel (a whole photo is never enlarged), sizes the picture
		/// box and the preview to it and clears the selection, whose coordinates no longer hold.
		/// </summary>
		private void LayoutPhoto()
		{
			Size area = panelPhoto.ClientSize;
			double scale = Math.Min((double)area.Width / ZoomArea.Width,
				(double)area.Height / ZoomArea.Height);
			if (scale > 1 && ZoomArea.Width == _VPOImage.Width && ZoomArea.Height == _VPOImage.Height)
				scale = 1;
			int w = Math.Max(1, (int)(ZoomArea.Width * scale));
			int h = Math.Max(1, (int)(ZoomArea.Height * scale));
			pbImage.Bounds = new Rectangle((area.Width - w) / 2, (area.Height - h) / 2, w, h);

			_VPOImage.PhotoBounds = new Rectangle(0, 0, w, h);
			_VPOImage.ZoomRect = ZoomArea;

			Selector.PhotoBounds = RectangleToClient(panelPhoto.RectangleToScreen(panelPhoto.ClientRectangle));
			Selector.NewPhoto(new Rectangle(0, 0, w, h));
			ClearSelection();
			UpdateStatus();
			ShowImage();
		}

		private void ClearSelection()
		{
			SelArea = Rectangle.Empty;
			SelClientArea = Rectangle.Empty;
			if (_VPOImage.AntiRedEyePreview)
				_VPOImage.EndAntiRedEyePreview();
			if (_VPOImage.Cropping)
				_VPOImage.Cropping = false;
			bCrop.Enabled = false;
			bRemoveRedEye.Enabled = false;
		}

		private void UpdateStatus()
		{
			string s = (CurrIndex + 1) + "/" + Photos.Count + "   " + Path.GetFileName(Photos[CurrIndex].Path)
				+ "   " + _VPOImage.Width + " x " + _VPOImage.Height + ' ' + LsPixels;
			if (SelArea.IsEmpty == false)
				s += "   " + LsSelection + ' ' + SelArea.X + ", " + SelArea.Y + "  " + SelArea.Width + " x " + SelArea.Height;
			lbStatus.Text = s;
		}

		private void UpdateAdjustmentLabels()
		{
			lbBrightness.Text = LsBrightness + ' ' + tbBrightness.Value;
			lbContrast.Text = LsContrast + ' ' + tbContrast.Value;
			lbSaturation.Text = LsSaturation + ' ' + tbSaturation.Value;
			lbGamma.Text = LsGamma + ' ' + tbGamma.Value;
		}

		/// <summary>
		/// Shows a copy of the VPOBitmap's view, which has the picture box's size; reading
		/// ImageHDC redraws it when an edit is pending. The copy is 32 bpp: under Mono a 24 bpp
		/// bitmap (as JPEG photos give) is not drawn on screen.
		/// </summary>
		private void ShowImage()
		{
			Image old = pbImage.Image;
			pbImage.Image = new Bitmap(_VPOImage.ImageHDC.SelectedBitmap.Bitmap);
			if (old != null)
				old.Dispose();
		}

		private void panelPhoto_Resize(object sender, System.EventArgs e)
		{
			if (_VPOImage != null)
				LayoutPhoto();
		}

		#region Area selection
		private void Selector_AreaSelectionStarted()
		{
			// The overlay of the old selection is taken away at once, before the selector draws
			// its outline over the picture box.
			if (_VPOImage.Cropping || _VPOImage.AntiRedEyePreview)
			{
				ClearSelection();
				ShowImage();
				pbImage.Refresh();
			}
		}

		private void Selector_SelectedAreaChanged(Rectangle selImgArea)
		{
			SelArea = selImgArea;
			UpdateStatus();
		}

		/// <summary>
		/// An empty area (a right click) clears the selection; else the VPOBitmap shades the rest
		/// of the photo and, with Preview ticked, shows the red-eye removal in the area.
		/// </summary>
		private void Selector_AreaSelected(Rectangle clientArea)
		{
			ClearSelection();
			if (clientArea.Width > 0 && clientArea.Height > 0)
			{
				SelClientArea = clientArea;
				SelArea = Selector.SelectedArea;
				_VPOImage.ImgCropRect = clientArea;
				if (cbPreview.Checked)
					PreviewRedEye();
				bCrop.Enabled = true;
				bRemoveRedEye.Enabled = true;
			}
			UpdateStatus();
			ShowImage();
		}
		#endregion

		#region Editing
		private void PreviewRedEye()
		{
			_VPOImage.PreviewAntiRedEyeEffect(SelClientArea, (int)numTolerance.Value, (int)numRESaturation.Value);
		}

		private void bCrop_Click(object sender, System.EventArgs e)
		{
			_VPOImage.Crop(SelArea);
			ShowWholeImage();
		}

		private void bResize_Click(object sender, System.EventArgs e)
		{
			_VPOImage.Resize((int)numWidth.Value, (int)numHeight.Value,
				(InterpolationMode)Enum.Parse(typeof(InterpolationMode), (string)cbInterpolation.SelectedItem));
			ShowWholeImage();
		}

		private void tbAdjustment_ValueChanged(object sender, System.EventArgs e)
		{
			UpdateAdjustmentLabels();
			if (LoadingValues)
				return;
			if (sender == tbBrightness)
				_VPOImage.AdjustBrightness(tbBrightness.Value);
			else if (sender == tbContrast)
				_VPOImage.AdjustContrast(tbContrast.Value);
			else if (sender == tbSaturation)
				_VPOImage.AdjustSaturation(tbSaturation.Value);
			else
				_VPOImage.AdjustGamma(tbGamma.Value);
			ShowImage();
		}

		/// <summary>
		/// The VPOBitmap toggles each effect on every call, so the check boxes only report a
		/// change by the user.
		/// </summary>
		private void cbEffect_CheckedChanged(object sender, System.EventArgs e)
		{
			if (LoadingValues)
				return;
			if (sender == cbGrayscale)
				_VPOImage.ConvertToGrayscale();
			else if (sender == cbSepia)
				_VPOImage.ConvertToSepia();
			else
				_VPOImage.InvertImage();
			ShowImage();
		}

		private void RedEyeSettings_Changed(object sender, System.EventArgs e)
		{
			if (LoadingValues || SelClientArea.IsEmpty)
				return;
			if (cbPreview.Checked)
				PreviewRedEye();
			else if (_VPOImage.AntiRedEyePreview)
				_VPOImage.EndAntiRedEyePreview();
			ShowImage();
		}

		private void bRemoveRedEye_Click(object sender, System.EventArgs e)
		{
			// The VPOBitmap ends the preview and the crop shading itself.
			_VPOImage.RemoveRedEyeEffect(SelArea, (int)numTolerance.Value, (int)numRESaturation.Value);
			Selector.NewPhoto(new Rectangle(0, 0, pbImage.Width, pbImage.Height));
			ClearSelection();
			UpdateStatus();
			ShowImage();
		}

		private void bReset_Click(object sender, System.EventArgs e)
		{
			_VPOImage.Reset();
			ResetControls();
		}
		#endregion

		#region Navigation and zoom
		private void bPrev_Click(object sender, System.EventArgs e)
		{
			// Stepping back from the first photo wraps to the last, as in the slide show.
			if (CurrIndex != 0) CurrIndex--;
			else CurrIndex = Photos.Count - 1;
			LoadPhoto();
		}

		private void bNext_Click(object sender, System.EventArgs e)
		{
			if (CurrIndex < Photos.Count - 1) CurrIndex++;
			else CurrIndex = 0;
			LoadPhoto();
		}

		/// <summary>
		/// Shows the selected area, or with no selection the middle half of the shown part.
		/// </summary>
		private void bZoomIn_Click(object sender, System.EventArgs e)
		{
			if (SelArea.Width > 0 && SelArea.Height > 0)
				ZoomArea = SelArea;
			else
				ZoomArea = new Rectangle(ZoomArea.X + ZoomArea.Width / 4, ZoomArea.Y + ZoomArea.Height / 4,
					Math.Max(1, ZoomArea.Width / 2), Math.Max(1, ZoomArea.Height / 2));
			LayoutPhoto();
		}

		/// <summary>
		/// Doubles the shown part around its centre, kept inside the photo.
		/// </summary>
		private void bZoomOut_Click(object sender, System.EventArgs e)
		{
			int w = Math.Min(_VPOImage.Width, ZoomArea.Width * 2);
			int h = Math.Min(_VPOImage.Height, ZoomArea.Height * 2);
			int x = Math.Max(0, Math.Min(_VPOImage.Width - w, ZoomArea.X - (w - ZoomArea.Width) / 2));
			int y = Math.Max(0, Math.Min(_VPOImage.Height - h, ZoomArea.Y - (h - ZoomArea.Height) / 2));
			ZoomArea = new Rectangle(x, y, w, h);
			LayoutPhoto();
		}
		#endregion

		#region Saving
		private void bSave_Click(object sender, System.EventArgs e)
		{
			SaveImage(Photos[CurrIndex].Path, 0);
		}

		private void bSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = @"JPEGs (*.jpg, *.jpeg)|*.jpg;*.jpeg|" +
				@"Portable Network Graphics (*.png)|*.png|" +
				@"Windows Bitmaps (*.bmp)|*.bmp|" +
				@"CompuServe Graphics Interchange (*.gif)|*.gif|" +
				@"Tagged Image File Format (*.tif, *.tiff)|*.tif;*.tiff";
			sfd.FileName = Path.GetFileName(Photos[CurrIndex].Path);
			sfd.InitialDirectory = Path.GetDirectoryName(Photos[CurrIndex].Path);
			if (sfd.ShowDialog(this) == DialogResult.OK)
				SaveImage(sfd.FileName, 0);
			sfd.Dispose();
		}

		/// <summary>
		/// The file type follows the extension; anything unknown is written as JPEG.
		/// </summary>
		private static ImageFormat GetImageFormat(string path)
		{
			switch (Path.GetExtension(path).ToLower())
			{
				case ".png":
					return ImageFormat.Png;
				case ".bmp":
					return ImageFormat.Bmp;
				case ".gif":
					return ImageFormat.Gif;
				case ".tif":
				case ".tiff":
					return ImageFormat.Tiff;
				default:
					return ImageFormat.Jpeg;
			}
		}

		/// <summary>
		/// Writes the edited photo to path in the type of its extension. A JPEG with
		/// jpegQuality 0 asks for the quality: JpegQDialog saves the image when OK is clicked.
		/// </summary>
		internal void SaveImage(string path, int jpegQuality)
		{
			Bitmap img = _VPOImage.GetImageForSaving();
			ImageFormat format = GetImageFormat(path);
			if (format.Equals(ImageFormat.Jpeg) == false)
				img.Save(path, format);
			else if (jpegQuality == 0)
			{
				JpegQDialog dlg = new JpegQDialog(img, path);
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			else
				new JpegSaver().SaveJpeg(path, img, jpegQuality);
			img.Dispose();
			PhotoSaved(path);
		}

		/// <summary>
		/// When the photo's own file was written, its thumbnail is made again, the photos pane
		/// shows it and the saved file is loaded as the unedited photo. A copy saved elsewhere
		/// leaves the album as it is.
		/// </summary>
		private void PhotoSaved(string path)
		{
			Photo.Photo p = Photos[CurrIndex];
			if (Path.GetFullPath(path) != Path.GetFullPath(p.Path))
				return;
			new Resizer().CreateThumbnail(p.Path, p.Thumbnail);
			PPane.RefreshPhotos();
			LoadPhoto();
		}
		#endregion

		private void PhotoEditor_Closed(object sender, System.EventArgs e)
		{
			Settings s = XmlHandler.VpoSettings;
			s.PhotoEditorMax = this.WindowState == FormWindowState.Maximized;
			if (this.WindowState == FormWindowState.Normal)
			{
				s.PhotoEditorWidth = this.Width;
				s.PhotoEditorHeight = this.Height;
			}
			s.SaveSettings();
			_VPOImage.Dispose();
		}

		#region Windows Form Designer generated code
		private Label NewLabel(Control parent, string name, int x, int y, int width)
		{
			Label l = new Label();
			l.Name = name;
			l.Location = new Point(x, y);
			l.Size = new Size(width, 16);
			parent.Controls.Add(l);
			return l;
		}

		private Button NewButton(Control parent, string name, int x, int y, int width, EventHandler click)
		{
			Button b = new Button();
			b.FlatStyle = FlatStyle.System;
			b.Name = name;
			b.Location = new Point(x, y);
			b.Size = new Size(width, 24);
			b.Click += click;
			parent.Controls.Add(b);
			return b;
		}

		private NumericUpDown NewNumeric(Control parent, string name, int x, int y, int min, int max, int value, EventHandler changed)
		{
			NumericUpDown n = new NumericUpDown();
			n.Name = name;
			n.Location = new Point(x, y);
			n.Size = new Size(72, 20);
			n.Minimum = min;
			n.Maximum = max;
			n.Value = value;
			if (changed != null)
				n.ValueChanged += changed;
			parent.Controls.Add(n);
			return n;
		}

		private TrackBar NewTrackBar(string name, int y)
		{
			TrackBar t = new TrackBar();
			t.Name = name;
			t.AutoSize = false;
			t.Location = new Point(4, y);
			t.Size = new Size(184, 28);
			t.Minimum = -100;
			t.Maximum = 100;
			t.TickFrequency = 25;
			t.SmallChange = 5;
			t.LargeChange = 20;
			t.ValueChanged += new EventHandler(this.tbAdjustment_ValueChanged);
			panelTools.Controls.Add(t);
			return t;
		}

		private CheckBox NewCheckBox(string name, int y, EventHandler changed)
		{
			CheckBox c = new CheckBox();
			c.Name = name;
			c.Location = new Point(8, y);
			c.Size = new Size(180, 20);
			c.CheckedChanged += changed;
			panelTools.Controls.Add(c);
			return c;
		}

		private void InitializeComponent()
		{
			this.pbImage = new System.Windows.Forms.PictureBox();
			this.panelPhoto = new System.Windows.Forms.Panel();
			this.panelTop = new System.Windows.Forms.Panel();
			this.panelTools = new System.Windows.Forms.Panel();
			this.lbStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pbImage
			// 
			this.pbImage.Name = "pbImage";
			this.pbImage.TabStop = false;
			// 
			// panelPhoto
			// 
			this.panelPhoto.BackColor = System.Drawing.Color.DimGray;
			this.panelPhoto.Controls.Add(this.pbImage);
			this.panelPhoto.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPhoto.Name = "panelPhoto";
			this.panelPhoto.Resize += new System.EventHandler(this.panelPhoto_Resize);
			// 
			// panelTop
			// 
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(776, 32);
			this.bPrev = NewButton(panelTop, "bPrev", 4, 4, 80, new EventHandler(this.bPrev_Click));
			this.bNext = NewButton(panelTop, "bNext", 88, 4, 80, new EventHandler(this.bNext_Click));
			this.bZoomIn = NewButton(panelTop, "bZoomIn", 184, 4, 80, new EventHandler(this.bZoomIn_Click));
			this.bZoomOut = NewButton(panelTop, "bZoomOut", 268, 4, 80, new EventHandler(this.bZoomOut_Click));
			this.bSave = NewButton(panelTop, "bSave", 364, 4, 80, new EventHandler(this.bSave_Click));
			this.bSaveAs = NewButton(panelTop, "bSaveAs", 448, 4, 80, new EventHandler(this.bSaveAs_Click));
			this.bReset = NewButton(panelTop, "bReset", 544, 4, 80, new EventHandler(this.bReset_Click));
			// 
			// panelTools
			// 
			this.panelTools.AutoScroll = true;
			this.panelTools.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelTools.Name = "panelTools";
			this.panelTools.Size = new System.Drawing.Size(216, 560);
			this.lbSelHint = NewLabel(panelTools, "lbSelHint", 8, 4, 180);
			this.lbSelHint.Size = new System.Drawing.Size(180, 30);
			this.bCrop = NewButton(panelTools, "bCrop", 8, 36, 180, new EventHandler(this.bCrop_Click));
			this.lbWidth = NewLabel(panelTools, "lbWidth", 8, 68, 100);
			this.numWidth = NewNumeric(panelTools, "numWidth", 112, 66, 1, 20000, 1, null);
			this.lbHeight = NewLabel(panelTools, "lbHeight", 8, 92, 100);
			this.numHeight = NewNumeric(panelTools, "numHeight", 112, 90, 1, 20000, 1, null);
			this.lbInterpolation = NewLabel(panelTools, "lbInterpolation", 8, 114, 180);
			this.cbInterpolation = new System.Windows.Forms.ComboBox();
			this.cbInterpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbInterpolation.Items.AddRange(new object[] {
				"NearestNeighbor", "Bilinear", "Bicubic", "HighQualityBilinear", "HighQualityBicubic"});
			this.cbInterpolation.Location = new System.Drawing.Point(8, 132);
			this.cbInterpolation.Name = "cbInterpolation";
			this.cbInterpolation.SelectedIndex = 4;
			this.cbInterpolation.Size = new System.Drawing.Size(180, 21);
			this.panelTools.Controls.Add(this.cbInterpolation);
			this.bResize = NewButton(panelTools, "bResize", 8, 158, 180, new EventHandler(this.bResize_Click));
			this.lbBrightness = NewLabel(panelTools, "lbBrightness", 8, 188, 180);
			this.tbBrightness = NewTrackBar("tbBrightness", 204);
			this.lbContrast = NewLabel(panelTools, "lbContrast", 8, 232, 180);
			this.tbContrast = NewTrackBar("tbContrast", 248);
			this.lbSaturation = NewLabel(panelTools, "lbSaturation", 8, 276, 180);
			this.tbSaturation = NewTrackBar("tbSaturation", 292);
			this.lbGamma = NewLabel(panelTools, "lbGamma", 8, 320, 180);
			this.tbGamma = NewTrackBar("tbGamma", 336);
			this.cbGrayscale = NewCheckBox("cbGrayscale", 366, new EventHandler(this.cbEffect_CheckedChanged));
			this.cbSepia = NewCheckBox("cbSepia", 386, new EventHandler(this.cbEffect_CheckedChanged));
			this.cbInvert = NewCheckBox("cbInvert", 406, new EventHandler(this.cbEffect_CheckedChanged));
			this.lbRedEye = NewLabel(panelTools, "lbRedEye", 8, 432, 180);
			this.lbRedEye.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			this.lbTolerance = NewLabel(panelTools, "lbTolerance", 8, 454, 100);
			this.numTolerance = NewNumeric(panelTools, "numTolerance", 112, 452, 0, 255, 50, new EventHandler(this.RedEyeSettings_Changed));
			this.lbRESaturation = NewLabel(panelTools, "lbRESaturation", 8, 478, 100);
			this.numRESaturation = NewNumeric(panelTools, "numRESaturation", 112, 476, 0, 100, 80, new EventHandler(this.RedEyeSettings_Changed));
			this.cbPreview = NewCheckBox("cbPreview", 498, new EventHandler(this.RedEyeSettings_Changed));
			this.bRemoveRedEye = NewButton(panelTools, "bRemoveRedEye", 8, 520, 180, new EventHandler(this.bRemoveRedEye_Click));
			// 
			// lbStatus
			// 
			this.lbStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lbStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(776, 20);
			this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PhotoEditor
			// 
			// No scaling by font: the window takes the size kept in the settings.
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(768, 606);
			this.Controls.Add(this.panelPhoto);
			this.Controls.Add(this.panelTools);
			this.Controls.Add(this.panelTop);
			this.Controls.Add(this.lbStatus);
			this.MinimumSize = new System.Drawing.Size(480, 400);
			this.Name = "PhotoEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Closed += new System.EventHandler(this.PhotoEditor_Closed);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
