/*
 * Shows one album photo's file details and lets the user edit its title and description. The
 * constructor builds the controls, fills their captions from the resource strings and then fills
 * the values from a PhotoInfo made from the album and index. The album and index are kept so that
 * the OK handler writes the edits back to the same photo before saving the album. Cancel only
 * closes with DialogResult.Cancel and leaves the album untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	/// Shows a photo's PhotoInfo values; the title and the description can be changed and are
	/// saved in the album when OK is clicked.
	/// </summary>
	internal class ImageInfoDialog : Form
	{
		/// <summary>
		/// Kept from the constructor because bOK_Click writes into Alb.Photos[PhotoIndex], so the
		/// album must still hold the photo at this index when OK is clicked.
		/// </summary>
		private Album Alb;
		private int PhotoIndex;
		private System.Windows.Forms.Label lbLName;
		private System.Windows.Forms.Label lbLPath;
		private System.Windows.Forms.Label lbLType;
		private System.Windows.Forms.Label lbLSize;
		private System.Windows.Forms.Label lbLDim;
		private System.Windows.Forms.Label lbLRes;
		private System.Windows.Forms.Label lbLTimeTaken;
		private System.Windows.Forms.Label lbLTitle;
		private System.Windows.Forms.Label lbLDescr;
		private System.Windows.Forms.Label lbName;
		private System.Windows.Forms.Label lbPath;
		private System.Windows.Forms.Label lbType;
		private System.Windows.Forms.Label lbSize;
		private System.Windows.Forms.Label lbDim;
		private System.Windows.Forms.Label lbRes;
		private System.Windows.Forms.Label lbTimeTaken;
		private System.Windows.Forms.TextBox tbTitle;
		private System.Windows.Forms.TextBox tbDescr;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// photoIndex must be a valid index into album.Photos and the photo's file must exist,
		/// because PhotoInfo reads its length and its image data.
		/// </summary>
		public ImageInfoDialog(Album album, int photoIndex)
		{
			// Must come first: the calls below set Text on controls that exist only once it has
			// run.
			InitializeComponent();
			this.Icon = VpoResourceManager.GetAppIcon();
			Alb = album;
			PhotoIndex = photoIndex;
			LoadLanguageStrings();
			ReadPhotoInfo();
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
			this.Text = VpoResourceManager.GetString("PInfo");
			lbLName.Text = VpoResourceManager.GetString("Name");
			lbLPath.Text = VpoResourceManager.GetString("Path");
			lbLType.Text = VpoResourceManager.GetString("ImgType");
			lbLSize.Text = VpoResourceManager.GetString("Size");
			lbLDim.Text = VpoResourceManager.GetString("ImgDimensions");
			lbLRes.Text = VpoResourceManager.GetString("ImgResolution");
			// Only these two captions get a colon added; the others have it in the string table.
			lbLTimeTaken.Text = VpoResourceManager.GetString("TimeTaken") + ':';
			lbLTitle.Text = VpoResourceManager.GetString("Title") + ':';
			lbLDescr.Text = VpoResourceManager.GetString("Desc");
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
		}

		private void ReadPhotoInfo()
		{
			PhotoInfo pi = new PhotoInfo(Alb, PhotoIndex);
			lbName.Text = pi.PhotoName;
			lbPath.Text = pi.PhotoPath;
			lbType.Text = pi.ImageType;
			lbSize.Text = pi.FileSizeStr;
			// For example, a width of 640 and a height of 480 give "640 x 480 " followed by the
			// localized Pixels word.
			lbDim.Text = pi.ImageWidth + " x " + pi.ImageHeight + ' ' + VpoResourceManager.GetString("Pixels");
			// The two resolutions are joined as given, so 72 and 72 give "72 x 72 dpi".
			lbRes.Text = pi.HorizontalResolution + " x " + pi.VerticalResolution + " dpi";
			lbTimeTaken.Text = pi.TimeTaken;
			tbTitle.Text = pi.PhotoTitle;
			tbDescr.Text = pi.Description;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Each label is added to Controls here, which is why InitializeComponent adds only the
		/// text boxes and buttons itself.
		/// </summary>
		private Label NewLabel(string name, int x, int y, int width, int height)
		{
			Label l = new Label();
			l.Name = name;
			l.Location = new Point(x, y);
			l.Size = new Size(width, height);
			this.Controls.Add(l);
			return l;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.lbLName = NewLabel("lbLName", 16, 16, 96, 20);
			this.lbName = NewLabel("lbName", 120, 16, 280, 20);
			this.lbLPath = NewLabel("lbLPath", 16, 40, 96, 20);
			this.lbPath = NewLabel("lbPath", 120, 40, 280, 32);
			this.lbLType = NewLabel("lbLType", 16, 76, 96, 20);
			this.lbType = NewLabel("lbType", 120, 76, 280, 20);
			this.lbLSize = NewLabel("lbLSize", 16, 100, 96, 20);
			this.lbSize = NewLabel("lbSize", 120, 100, 280, 20);
			this.lbLDim = NewLabel("lbLDim", 16, 124, 96, 20);
			this.lbDim = NewLabel("lbDim", 120, 124, 280, 20);
			this.lbLRes = NewLabel("lbLRes", 16, 148, 96, 20);
			this.lbRes = NewLabel("lbRes", 120, 148, 280, 20);
			this.lbLTimeTaken = NewLabel("lbLTimeTaken", 16, 172, 96, 20);
			this.lbTimeTaken = NewLabel("lbTimeTaken", 120, 172, 280, 20);
			this.lbLTitle = NewLabel("lbLTitle", 16, 204, 96, 20);
			this.lbLDescr = NewLabel("lbLDescr", 16, 236, 96, 20);
			this.tbTitle = new System.Windows.Forms.TextBox();
			this.tbDescr = new System.Windows.Forms.TextBox();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			// 
			// tbTitle
			// 
			this.tbTitle.Location = new System.Drawing.Point(120, 200);
			this.tbTitle.Name = "tbTitle";
			this.tbTitle.Size = new System.Drawing.Size(280, 20);
			this.tbTitle.TabIndex = 0;
			// 
			// tbDescr
			// 
			this.tbDescr.AcceptsReturn = true;
			this.tbDescr.Location = new System.Drawing.Point(120, 232);
			this.tbDescr.Multiline = true;
			this.tbDescr.Name = "tbDescr";
			this.tbDescr.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbDescr.Size = new System.Drawing.Size(280, 72);
			this.tbDescr.TabIndex = 1;
			// 
			// bOK
			// 
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(120, 320);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 2;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(216, 320);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 3;
			this.bCancel.Text = "Cancel";
			// 
			// ImageInfoDialog
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(416, 356);
			this.Controls.Add(this.tbTitle);
			this.Controls.Add(this.tbDescr);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.bCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImageInfoDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Stores the title and description in the photo and writes the album file.
		/// </summary>
		private void bOK_Click(object sender, System.EventArgs e)
		{
			Photo.Photo p = Alb.Photos[PhotoIndex];
			p.Title = tbTitle.Text;
			p.Description = tbDescr.Text;
			// If saving throws, the DialogResult and Close below are never reached, so the dialog
			// stays open with the photo already changed in memory.
			Alb.SaveAlbum();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
