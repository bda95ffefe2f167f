/*
 * Fixed-size dialog that shows one album's name, path and photo count beside localized captions,
 * and closes when OK is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Dialogs {
	internal class AlbumProp : Form {
		private Album Album;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label lbName;
		private System.Windows.Forms.Label lbPath;
		private System.Windows.Forms.Label lbLName;
		private System.Windows.Forms.Label lbLPath;
		private System.Windows.Forms.Label lbLPhotos;
		private System.Windows.Forms.Label lbPhotos;
		private System.ComponentModel.Container components;

		/// <summary>
		/// Order matters here: InitializeComponent creates the labels that the two later calls
		/// write to, and Album must be set before ReadAlbumData reads it.
		/// </summary>
		public AlbumProp(Album a) {
			InitializeComponent();
      this.Icon = VpoResourceManager.GetAppIcon();
			Album = a;
			LoadLanguageStrings();
			ReadAlbumData();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

    private void LoadLanguageStrings() {
      lbLName.Text = VpoResourceManager.GetString("Name");
      lbLPath.Text = VpoResourceManager.GetString("Path");
      // Only this caption gets a colon appended; the name and path captions use their strings
      // unchanged.
      lbLPhotos.Text = VpoResourceManager.GetString("Photos") + ':';
      button1.Text = VpoResourceManager.GetString("OK");
    }

		private void ReadAlbumData() {
			// The album name also replaces the designer's window title.
			this.Text = Album.AlbumName;
			lbName.Text = Album.AlbumName;
			lbPath.Text = Album.AlbumPath;
			lbPhotos.Text = Album.PhotosCount.ToString();
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent() {
      this.lbLName = new System.Windows.Forms.Label();
      this.lbLPath = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.lbName = new System.Windows.Forms.Label();
      this.lbPath = new System.Windows.Forms.Label();
      this.lbLPhotos = new System.Windows.Forms.Label();
      this.lbPhotos = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // lbLName
      // 
      this.lbLName.Location = new System.Drawing.Point(24, 40);
      this.lbLName.Name = "lbLName";
      this.lbLName.Size = new System.Drawing.Size(72, 23);
      this.lbLName.TabIndex = 0;
      this.lbLName.Text = "lbLName";
      // 
      // lbLPath
      // 
      this.lbLPath.Location = new System.Drawing.Point(24, 88);
      this.lbLPath.Name = "lbLPath";
      this.lbLPath.Size = new System.Drawing.Size(72, 23);
      this.lbLPath.TabIndex = 1;
      this.lbLPath.Text = "lbLPath";
      // 
      // button1
      // 
      this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.button1.Location = new System.Drawing.Point(144, 200);
      this.button1.Name = "button1";
      this.button1.TabIndex = 0;
      this.button1.Text = "OK";
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // lbName
      // 
      this.lbName.Location = new System.Drawing.Point(104, 40);
      this.lbName.Name = "lbName";
      this.lbName.Size = new System.Drawing.Size(248, 24);
      this.lbName.TabIndex = 3;
      this.lbName.Text = "label3";
      // 
      // lbPath
      // 
      this.lbPath.Location = new System.Drawing.Point(104, 88);
      this.lbPath.Name = "lbPath";
      this.lbPath.Size = new System.Drawing.Size(248, 56);
      this.lbPath.TabIndex = 4;
      this.lbPath.Text = "label3";
      // 
      // lbLPhotos
      // 
      this.lbLPhotos.Location = new System.Drawing.Point(24, 160);
      this.lbLPhotos.Name = "lbLPhotos";
      this.lbLPhotos.Size = new System.Drawing.Size(72, 23);
      this.lbLPhotos.TabIndex = 5;
      this.lbLPhotos.Text = "label1";
      // 
      // lbPhotos
      // 
      this.lbPhotos.Location = new System.Drawing.Point(104, 160);
      this.lbPhotos.Name = "lbPhotos";
      this.lbPhotos.Size = new System.Drawing.Size(232, 24);
      this.lbPhotos.TabIndex = 6;
      this.lbPhotos.Text = "label1";
      // 
      // AlbumProp
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(360, 238);
      this.Controls.Add(this.lbPhotos);
      this.Controls.Add(this.lbLPhotos);
      this.Controls.Add(this.lbPath);
      this.Controls.Add(this.lbName);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.lbLPath);
      this.Controls.Add(this.lbLName);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AlbumProp";
      this.Text = "AlbumProp";
      this.ResumeLayout(false);
    }
        #endregion

		private void button1_Click( object sender, System.EventArgs e ) {
			this.Close();
		}
	}
}
