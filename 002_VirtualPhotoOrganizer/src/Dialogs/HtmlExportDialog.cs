/*
 * Collects the HTML export settings and starts the export. The constructor fills the interpolation
 * and language lists, checks the copy option and calls both change handlers once, so the enabled
 * controls match the defaults. OK locks the form and calls Export, which passes Album.Photos and
 * one of three HTMLExporter.Export overloads, chosen by radio button. The exporter reports back
 * through ExportDone on its worker thread. That call is passed to ShowExportResult on the form's
 * thread, which unlocks the form.
 */
namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Photo;
	using VirtualPhotoOrganizer.Util;
	using VirtualPhotoOrganizer.Controls;

	/// <summary>
	/// Takes what HTMLExporter needs to export an album as HTML pages and runs the export with a
	/// ProgressDialog: the photos are copied, resized or saved at a JPEG quality.
	/// </summary>
	internal class HtmlExportDialog : System.Windows.Forms.Form
	{
		private Album Album;
		/// <summary>
		/// Filled in the same order as cbLang's items, so Export can use cbLang.SelectedIndex
		/// directly as an index into this array.
		/// </summary>
		private LanguageListRetriever.LangDllItem[] Languages;
		private string LsDone;
		private string LsCancelled;
		private FolderBrowserDialog fbd;
		private ColorDialog cd;
		private Label lbDest;
		private TextBox tbDest;
		private Button bBrowse;
		private Label lbIndex;
		private FileNameTextBox tbIndex;
		private Label lbBgColor;
		private Button bBgColor;
		private Label lbTextColor;
		private Button bTextColor;
		private CheckBox chkDesc;
		private Label lbLang;
		private ComboBox cbLang;
		private GroupBox gbPhotos;
		private RadioButton rbCopy;
		private RadioButton rbResize;
		private Label lbWidth;
		private NumericUpDown numWidth;
		private Label lbHeight;
		private NumericUpDown numHeight;
		private Label lbResizeQ;
		private NumericUpDown numResizeQ;
		private Label lbIntMode;
		private ComboBox cbIntMode;
		private RadioButton rbDiffQ;
		private NumericUpDown numQ;
		private Button bOK;
		private Button bCancel;
		private System.ComponentModel.Container components = null;

		public HtmlExportDialog(Album album)
		{
			InitializeComponent();
			Album = album;
			LoadLanguageStrings();
			GetLanguageList();

			// The combo box holds the enum values themselves, so Export can cast SelectedItem
			// straight back to InterpolationMode; Invalid is left out.
			foreach (InterpolationMode mode in Enum.GetValues(typeof(InterpolationMode)))
			{
				if (mode != InterpolationMode.Invalid)
					cbIntMode.Items.Add(mode);
			}
			cbIntMode.SelectedItem = InterpolationMode.HighQualityBicubic;
			// rbCopy has no CheckedChanged handler, so the handlers are called by hand: with copy
			// checked, every resize and quality control starts disabled.
			rbCopy.Checked = true;
			rb_CheckedChanged(this, EventArgs.Empty);
			// tbDest starts empty, so OK starts disabled even though tbIndex already holds
			// "index.htm".
			tb_TextChanged(this, EventArgs.Empty);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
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
			LsDone = VpoResourceManager.GetString("HtmlExpDone");
			LsCancelled = VpoResourceManager.GetString("HtmlExpCancelled");
			Text = VpoResourceManager.GetString("HtmlExpTitle") + " - " + Album.AlbumName;
			lbDest.Text = VpoResourceManager.GetString("HtmlExpDest");
			bBrowse.Text = VpoResourceManager.GetString("Browse");
			lbIndex.Text = VpoResourceManager.GetString("HtmlExpIndex");
			lbBgColor.Text = VpoResourceManager.GetString("HtmlExpBgColor");
			lbTextColor.Text = VpoResourceManager.GetString("HtmlExpTextColor");
			chkDesc.Text = VpoResourceManager.GetString("HtmlExpDesc");
			lbLang.Text = VpoResourceManager.GetString("HtmlExpLang");
			gbPhotos.Text = VpoResourceManager.GetString("HtmlExpPhotos");
			rbCopy.Text = VpoResourceManager.GetString("HtmlExpCopy");
			rbResize.Text = VpoResourceManager.GetString("HtmlExpResize");
			lbWidth.Text = VpoResourceManager.GetString("HtmlExpWidth");
			lbHeight.Text = VpoResourceManager.GetString("HtmlExpHeight");
			lbResizeQ.Text = VpoResourceManager.GetString("HtmlExpQuality");
			lbIntMode.Text = VpoResourceManager.GetString("HtmlExpIntMode");
			rbDiffQ.Text = VpoResourceManager.GetString("HtmlExpDiffQ");
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
		}

		/// <summary>
		/// Lists the languages of the page texts; the program's own language is selected.
		/// </summary>
		private void GetLanguageList()
		{
			LanguageListRetriever llr = new LanguageListRetriever();
			Languages = llr.Languages;
			for (int i=0;i<Languages.Length;i++)
			{
				cbLang.Items.Add(Languages[i].LangName);
				if (Languages[i].DllName == XmlHandler.VpoSettings.Language)
					cbLang.SelectedIndex = i;
			}
			// When no language's DllName matches the program's setting, nothing was selected in
			// the loop, so the first language is used.
			if (cbLang.SelectedIndex < 0)
				cbLang.SelectedIndex = 0;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.fbd = new System.Windows.Forms.FolderBrowserDialog();
			this.cd = new System.Windows.Forms.ColorDialog();
			this.lbDest = new System.Windows.Forms.Label();
			this.tbDest = new System.Windows.Forms.TextBox();
			this.bBrowse = new System.Windows.Forms.Button();
			this.lbIndex = new System.Windows.Forms.Label();
			this.tbIndex = new VirtualPhotoOrganizer.Controls.FileNameTextBox(false);
			this.lbBgColor = new System.Windows.Forms.Label();
			this.bBgColor = new System.Windows.Forms.Button();
			this.lbTextColor = new System.Windows.Forms.Label();
			this.bTextColor = new System.Windows.Forms.Button();
			this.chkDesc = new System.Windows.Forms.CheckBox();
			this.lbLang = new System.Windows.Forms.Label();
			this.cbLang = new System.Windows.Forms.ComboBox();
			this.gbPhotos = new System.Windows.Forms.GroupBox();
			this.rbCopy = new System.Windows.Forms.RadioButton();
			this.rbResize = new System.Windows.Forms.RadioButton();
			this.lbWidth = new System.Windows.Forms.Label();
			this.numWidth = new System.Windows.Forms.NumericUpDown();
			this.lbHeight = new System.Windows.Forms.Label();
			this.numHeight = new System.Windows.Forms.NumericUpDown();
			this.lbResizeQ = new System.Windows.Forms.Label();
			this.numResizeQ = new System.Windows.Forms.NumericUpDown();
			this.lbIntMode = new System.Windows.Forms.Label();
			this.cbIntMode = new System.Windows.Forms.ComboBox();
			this.rbDiffQ = new System.Windows.Forms.RadioButton();
			this.numQ = new System.Windows.Forms.NumericUpDown();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numResizeQ)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numQ)).BeginInit();
			this.gbPhotos.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbDest
			// 
			this.lbDest.Location = new System.Drawing.Point(8, 12);
			this.lbDest.Name = "lbDest";
			this.lbDest.Size = new System.Drawing.Size(424, 16);
			this.lbDest.Text = "Destination folder:";
			// 
			// tbDest
			// 
			this.tbDest.Location = new System.Drawing.Point(8, 32);
			this.tbDest.Name = "tbDest";
			this.tbDest.Size = new System.Drawing.Size(336, 20);
			this.tbDest.TabIndex = 0;
			this.tbDest.TextChanged += new System.EventHandler(this.tb_TextChanged);
			// 
			// bBrowse
			// 
			this.bBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bBrowse.Location = new System.Drawing.Point(352, 30);
			this.bBrowse.Name = "bBrowse";
			this.bBrowse.Size = new System.Drawing.Size(80, 23);
			this.bBrowse.TabIndex = 1;
			this.bBrowse.Text = "Browse";
			this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
			// 
			// lbIndex
			// 
			this.lbIndex.Location = new System.Drawing.Point(8, 68);
			this.lbIndex.Name = "lbIndex";
			this.lbIndex.Size = new System.Drawing.Size(144, 16);
			this.lbIndex.Text = "Index file name:";
			// 
			// tbIndex
			// 
			this.tbIndex.Location = new System.Drawing.Point(160, 64);
			this.tbIndex.Name = "tbIndex";
			this.tbIndex.Size = new System.Drawing.Size(272, 20);
			this.tbIndex.TabIndex = 2;
			this.tbIndex.Text = "index.htm";
			this.tbIndex.TextChanged += new System.EventHandler(this.tb_TextChanged);
			// 
			// lbBgColor
			// 
			this.lbBgColor.Location = new System.Drawing.Point(8, 100);
			this.lbBgColor.Name = "lbBgColor";
			this.lbBgColor.Size = new System.Drawing.Size(144, 16);
			this.lbBgColor.Text = "Background colour:";
			// 
			// bBgColor
			// 
			this.bBgColor.BackColor = System.Drawing.Color.White;
			this.bBgColor.Location = new System.Drawing.Point(160, 96);
			this.bBgColor.Name = "bBgColor";
			this.bBgColor.Size = new System.Drawing.Size(48, 23);
			this.bBgColor.TabIndex = 3;
			this.bBgColor.Click += new System.EventHandler(this.bColor_Click);
			// 
			// lbTextColor
			// 
			this.lbTextColor.Location = new System.Drawing.Point(232, 100);
			this.lbTextColor.Name = "lbTextColor";
			this.lbTextColor.Size = new System.Drawing.Size(136, 16);
			this.lbTextColor.Text = "Text colour:";
			// 
			// bTextColor
			// 
			this.bTextColor.BackColor = System.Drawing.Color.Black;
			this.bTextColor.Location = new System.Drawing.Point(384, 96);
			this.bTextColor.Name = "bTextColor";
			this.bTextColor.Size = new System.Drawing.Size(48, 23);
			this.bTextColor.TabIndex = 4;
			this.bTextColor.Click += new System.EventHandler(this.bColor_Click);
			// 
			// chkDesc
			// 
			this.chkDesc.Checked = true;
			this.chkDesc.Location = new System.Drawing.Point(8, 128);
			this.chkDesc.Name = "chkDesc";
			this.chkDesc.Size = new System.Drawing.Size(424, 20);
			this.chkDesc.TabIndex = 5;
			this.chkDesc.Text = "Export the descriptions";
			// 
			// lbLang
			// 
			this.lbLang.Location = new System.Drawing.Point(8, 160);
			this.lbLang.Name = "lbLang";
			this.lbLang.Size = new System.Drawing.Size(144, 16);
			this.lbLang.Text = "Language of the pages:";
			// 
			// cbLang
			// 
			this.cbLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLang.Location = new System.Drawing.Point(160, 156);
			this.cbLang.Name = "cbLang";
			this.cbLang.Size = new System.Drawing.Size(272, 21);
			this.cbLang.TabIndex = 6;
			// 
			// gbPhotos
			// 
			this.gbPhotos.Controls.Add(this.rbCopy);
			this.gbPhotos.Controls.Add(this.rbResize);
			this.gbPhotos.Controls.Add(this.lbWidth);
			this.gbPhotos.Controls.Add(this.numWidth);
			this.gbPhotos.Controls.Add(this.lbHeight);
			this.gbPhotos.Controls.Add(this.numHeight);
			this.gbPhotos.Controls.Add(this.lbResizeQ);
			this.gbPhotos.Controls.Add(this.numResizeQ);
			this.gbPhotos.Controls.Add(this.lbIntMode);
			this.gbPhotos.Controls.Add(this.cbIntMode);
			this.gbPhotos.Controls.Add(this.rbDiffQ);
			this.gbPhotos.Controls.Add(this.numQ);
			this.gbPhotos.Location = new System.Drawing.Point(8, 188);
			this.gbPhotos.Name = "gbPhotos";
			this.gbPhotos.Size = new System.Drawing.Size(424, 168);
			this.gbPhotos.TabIndex = 7;
			this.gbPhotos.TabStop = false;
			this.gbPhotos.Text = "Photos";
			// 
			// rbCopy
			// 
			this.rbCopy.Location = new System.Drawing.Point(12, 20);
			this.rbCopy.Name = "rbCopy";
			this.rbCopy.Size = new System.Drawing.Size(400, 20);
			this.rbCopy.TabIndex = 0;
			this.rbCopy.Text = "Copy the photos";
			// 
			// rbResize
			// 
			this.rbResize.Location = new System.Drawing.Point(12, 44);
			this.rbResize.Name = "rbResize";
			this.rbResize.Size = new System.Drawing.Size(400, 20);
			this.rbResize.TabIndex = 1;
			this.rbResize.Text = "Resize the photos to fit:";
			this.rbResize.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// lbWidth
			// 
			this.lbWidth.Location = new System.Drawing.Point(32, 72);
			this.lbWidth.Name = "lbWidth";
			this.lbWidth.Size = new System.Drawing.Size(80, 16);
			this.lbWidth.Text = "Width:";
			// 
			// numWidth
			// 
			this.numWidth.Location = new System.Drawing.Point(112, 70);
			this.numWidth.Maximum = new System.Decimal(new int[] {10000, 0, 0, 0});
			this.numWidth.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.numWidth.Name = "numWidth";
			this.numWidth.Size = new System.Drawing.Size(64, 20);
			this.numWidth.TabIndex = 2;
			this.numWidth.Value = new System.Decimal(new int[] {800, 0, 0, 0});
			// 
			// lbHeight
			// 
			this.lbHeight.Location = new System.Drawing.Point(200, 72);
			this.lbHeight.Name = "lbHeight";
			this.lbHeight.Size = new System.Drawing.Size(80, 16);
			this.lbHeight.Text = "Height:";
			// 
			// numHeight
			// 
			this.numHeight.Location = new System.Drawing.Point(280, 70);
			this.numHeight.Maximum = new System.Decimal(new int[] {10000, 0, 0, 0});
			this.numHeight.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.numHeight.Name = "numHeight";
			this.numHeight.Size = new System.Drawing.Size(64, 20);
			this.numHeight.TabIndex = 3;
			this.numHeight.Value = new System.Decimal(new int[] {600, 0, 0, 0});
			// 
			// lbResizeQ
			// 
			this.lbResizeQ.Location = new System.Drawing.Point(32, 100);
			this.lbResizeQ.Name = "lbResizeQ";
			this.lbResizeQ.Size = new System.Drawing.Size(80, 16);
			this.lbResizeQ.Text = "Quality:";
			// 
			// numResizeQ
			// 
			this.numResizeQ.Location = new System.Drawing.Point(112, 98);
			this.numResizeQ.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.numResizeQ.Name = "numResizeQ";
			this.numResizeQ.Size = new System.Drawing.Size(64, 20);
			this.numResizeQ.TabIndex = 4;
			this.numResizeQ.Value = new System.Decimal(new int[] {85, 0, 0, 0});
			// 
			// lbIntMode
			// 
			this.lbIntMode.Location = new System.Drawing.Point(200, 100);
			this.lbIntMode.Name = "lbIntMode";
			this.lbIntMode.Size = new System.Drawing.Size(80, 16);
			this.lbIntMode.Text = "Interpolation:";
			// 
			// cbIntMode
			// 
			this.cbIntMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbIntMode.Location = new System.Drawing.Point(280, 98);
			this.cbIntMode.Name = "cbIntMode";
			this.cbIntMode.Size = new System.Drawing.Size(132, 21);
			this.cbIntMode.TabIndex = 5;
			// 
			// rbDiffQ
			// 
			this.rbDiffQ.Location = new System.Drawing.Point(12, 132);
			this.rbDiffQ.Name = "rbDiffQ";
			this.rbDiffQ.Size = new System.Drawing.Size(260, 20);
			this.rbDiffQ.TabIndex = 6;
			this.rbDiffQ.Text = "Save the photos at JPEG quality:";
			this.rbDiffQ.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// numQ
			// 
			this.numQ.Location = new System.Drawing.Point(280, 132);
			this.numQ.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.numQ.Name = "numQ";
			this.numQ.Size = new System.Drawing.Size(64, 20);
			this.numQ.TabIndex = 7;
			this.numQ.Value = new System.Decimal(new int[] {85, 0, 0, 0});
			// 
			// bOK
			// 
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(272, 368);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.TabIndex = 8;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(357, 368);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 9;
			this.bCancel.Text = "Cancel";
			// 
			// HtmlExportDialog
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(440, 400);
			this.Controls.Add(this.lbDest);
			this.Controls.Add(this.tbDest);
			this.Controls.Add(this.bBrowse);
			this.Controls.Add(this.lbIndex);
			this.Controls.Add(this.tbIndex);
			this.Controls.Add(this.lbBgColor);
			this.Controls.Add(this.bBgColor);
			this.Controls.Add(this.lbTextColor);
			this.Controls.Add(this.bTextColor);
			this.Controls.Add(this.chkDesc);
			this.Controls.Add(this.lbLang);
			this.Controls.Add(this.cbLang);
			this.Controls.Add(this.gbPhotos);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.bCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HtmlExportDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "HTML Export";
			((System.ComponentModel.ISupportInitialize)(this.numWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numResizeQ)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numQ)).EndInit();
			this.gbPhotos.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Starts the export with the values of the dialog. HTMLExporter shows progUpdate and calls
		/// done from its worker thread when it has finished or was cancelled.
		/// </summary>
		internal void Export(IProgressUpdate progUpdate, HTMLExporter.HtmlExportDoneDelegate done)
		{
			HTMLExporter he = new HTMLExporter(Album.Photos, chkDesc.Checked,
				Languages[cbLang.SelectedIndex].DllName, progUpdate, done);

			// Resize takes precedence, then JPEG quality; when neither is checked the photos are
			// copied unchanged by the four-argument overload.
			if (rbResize.Checked)
			{
				he.Export(tbDest.Text, tbIndex.Text, bBgColor.BackColor, bTextColor.BackColor,
					(int)numWidth.Value, (int)numHeight.Value, (int)numResizeQ.Value,
					(InterpolationMode)cbIntMode.SelectedItem);
			}
			else if (rbDiffQ.Checked)
			{
				he.Export(tbDest.Text, tbIndex.Text, bBgColor.BackColor, bTextColor.BackColor,
					(int)numQ.Value);
			}
			else
			{
				he.Export(tbDest.Text, tbIndex.Text, bBgColor.BackColor, bTextColor.BackColor);
			}
		}

		private void bOK_Click(object sender, System.EventArgs e)
		{
			// The dialog stays open, but locked, until the done callback comes.
			Enabled = false;
			// Each OK press builds a fresh ProgressDialog for this export only.
			Export(new ProgressDialog(), new HTMLExporter.HtmlExportDoneDelegate(ExportDone));
		}

		/// <summary>
		/// Called from the export thread; the message is shown on the dialog's thread.
		/// </summary>
		private void ExportDone(bool successful)
		{
			// Controls may only be touched on the thread that created them, so BeginInvoke queues
			// ShowExportResult there and returns to the worker at once.
			BeginInvoke(new HTMLExporter.HtmlExportDoneDelegate(ShowExportResult), new object[]{successful});
		}

		private void ShowExportResult(bool successful)
		{
			Enabled = true;
			MessageBox.Show(successful ? LsDone : LsCancelled, Text,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
			// After a cancel the dialog stays open with its values, so the export can be started
			// again; setting DialogResult on success closes a modally shown form.
			if (successful)
				DialogResult = DialogResult.OK;
		}

		private void bBrowse_Click(object sender, System.EventArgs e)
		{
			fbd.SelectedPath = tbDest.Text;
			if (fbd.ShowDialog() == DialogResult.OK)
				tbDest.Text = fbd.SelectedPath;
		}

		private void bColor_Click(object sender, System.EventArgs e)
		{
			// Both colour buttons share this handler; each button's BackColor is the colour
			// itself, which Export reads back.
			Button b = (Button)sender;
			cd.Color = b.BackColor;
			if (cd.ShowDialog() == DialogResult.OK)
				b.BackColor = cd.Color;
		}

		/// <summary>
		/// Enables the values of the chosen way of writing the photos.
		/// </summary>
		private void rb_CheckedChanged(object sender, System.EventArgs e)
		{
			// Each chain assigns one value to every control in it, so all four resize controls
			// follow rbResize and numQ follows rbDiffQ; with copy checked all five are disabled.
			numWidth.Enabled = numHeight.Enabled = numResizeQ.Enabled = cbIntMode.Enabled = rbResize.Checked;
			numQ.Enabled = rbDiffQ.Checked;
		}

		/// <summary>
		/// The export needs a destination folder and an index file name.
		/// </summary>
		private void tb_TextChanged(object sender, System.EventArgs e)
		{
			// For example, tbDest "C:\web" with tbIndex "" leaves OK disabled.
			bOK.Enabled = (tbDest.Text.Length > 0) && (tbIndex.Text.Length > 0);
		}
	}
}
