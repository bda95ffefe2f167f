/*
 * Dialog that renames either one photo file or an album's .vpoa file together with the folder
 * holding it. The chosen constructor sets the mode, and AssignProperties fills the boxes with the
 * current names and hides the folder box for photos. OK runs SaveChanges, which renames on disk,
 * updates the model's paths and saves the owning album. The dialog closes only when SaveChanges
 * succeeds; any exception is shown in a message box and leaves the dialog open for another try.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace VirtualPhotoOrganizer.Dialogs
{
	internal class RenameDialog : Form
	{
		RenameType RenType;
		Photo.Album Alb;
		Photo.Album ParentAlb;
		Photo.Photo EdPhoto;

		string OrigFileN;
		string OrigFolN;

		private enum RenameType {Photo, Album}

		private System.Windows.Forms.Label lbFileN;
		private System.Windows.Forms.Label lbFolderN;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.TextBox tbFileN;
		private System.Windows.Forms.TextBox tbFolN;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RenameDialog(Photo.Album a, int photoIndex)
		{
			InitializeComponent();
			RenType = RenameType.Photo;
			EdPhoto = a.Photos[photoIndex];
			Alb = a;
			AssignProperties();
			LoadStrings();
			this.Text = Util.VpoResourceManager.GetString("EnterNewName");
		}
		public RenameDialog(Photo.Album a, Photo.Album parent)
		{
			InitializeComponent();
			RenType = RenameType.Album;			
			Alb = a;
			ParentAlb = parent;
			AssignProperties();
			LoadStrings();
			this.Text = Util.VpoResourceManager.GetString("EnterNewNameMul");
		}

		void LoadStrings()
		{
			bOK.Text			= Util.VpoResourceManager.GetString("OK");
			bCancel.Text		= Util.VpoResourceManager.GetString("Cancel");
			lbFileN.Text		= Util.VpoResourceManager.GetString("NewFileN");
			lbFolderN.Text		= Util.VpoResourceManager.GetString("NewFolN");
		}

		void AssignProperties()
		{
			switch(RenType)
			{
				case RenameType.Album:
					tbFileN.Text = Path.GetFileName(Alb.AlbumPath);
					// For albums the folder box shows the name of the directory holding the .vpoa
					// file.
					tbFolN.Text = Directory.GetParent(Alb.AlbumPath).Name;
					OrigFileN = tbFileN.Text;
					OrigFolN = tbFolN.Text;
					break;
				case RenameType.Photo:
					tbFileN.Text = Path.GetFileName(EdPhoto.Path);
					tbFolN.Visible = false;
					lbFolderN.Visible = false;
					OrigFileN = tbFileN.Text;
					break;
			}
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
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

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbFileN = new System.Windows.Forms.TextBox();
			this.lbFileN = new System.Windows.Forms.Label();
			this.lbFolderN = new System.Windows.Forms.Label();
			this.tbFolN = new System.Windows.Forms.TextBox();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.tbFileN.Location = new System.Drawing.Point(136, 24);
			this.tbFileN.Name = "tbFileN";
			this.tbFileN.Size = new System.Drawing.Size(136, 20);
			this.tbFileN.TabIndex = 0;
			this.tbFileN.Text = "textBox1";
			this.lbFileN.Location = new System.Drawing.Point(16, 24);
			this.lbFileN.Name = "lbFileN";
			this.lbFileN.Size = new System.Drawing.Size(112, 32);
			this.lbFileN.TabIndex = 1;
			this.lbFileN.Text = "New filename:";
			this.lbFolderN.Location = new System.Drawing.Point(16, 56);
			this.lbFolderN.Name = "lbFolderN";
			this.lbFolderN.Size = new System.Drawing.Size(112, 32);
			this.lbFolderN.TabIndex = 2;
			this.lbFolderN.Text = "New foldername:";
			this.tbFolN.Location = new System.Drawing.Point(136, 56);
			this.tbFolN.Name = "tbFolN";
			this.tbFolN.Size = new System.Drawing.Size(136, 20);
			this.tbFolN.TabIndex = 3;
			this.tbFolN.Text = "textBox2";
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(80, 96);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.TabIndex = 4;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(184, 96);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 5;
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ClientSize = new System.Drawing.Size(336, 126);
			this.ControlBox = false;
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.tbFolN);
			this.Controls.Add(this.lbFolderN);
			this.Controls.Add(this.lbFileN);
			this.Controls.Add(this.tbFileN);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameDialog";
			this.Text = "RenameDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Closes without touching the disk or the album.
		/// </summary>
		private void bCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void bOK_Click(object sender, System.EventArgs e)
		{
			if(SaveChanges())
			{
				Close();
			}
		}

		bool SaveChanges()
		{
			switch(RenType)
			{
					#region Album
				case RenameType.Album:
					DirectoryInfo parDir;
					try
					{
						parDir = Directory.GetParent(Alb.AlbumPath);
						// DirectoryInfo.MoveTo updates parDir itself, so parDir.FullName below
						// already names the renamed folder.
						ChangeDirName(parDir, tbFolN.Text);
						// The album follows its folder at once, so a failed file rename below can be retried.
						Alb.AlbumPath = Path.Combine(parDir.FullName, Path.GetFileName(Alb.AlbumPath));

						// The check ignores case, so "Trip.VPOA" is kept while "Trip" becomes
						// "Trip.vpoa".
						if(!tbFileN.Text.ToLower().EndsWith(".vpoa"))
						{
							tbFileN.Text += ".vpoa";
						}
						ChangeFileName(new FileInfo(parDir.FullName+Path.DirectorySeparatorChar+Path.GetFileName(Alb.AlbumPath)), tbFileN.Text);
						string newAlbPath = parDir.FullName;
						// A drive root such as "C:\" already ends in a separator, giving
						// "C:\Trip.vpoa" rather than a doubled separator.
						if(newAlbPath[newAlbPath.Length-1] == Path.DirectorySeparatorChar)
						{
							newAlbPath += tbFileN.Text;
						}
						else
						{
							newAlbPath += Path.DirectorySeparatorChar + tbFileN.Text;
						}
						Alb.AlbumPath = newAlbPath;
						// Photo paths are refreshed for the new location before the parent album,
						// not this one, is saved.
						Alb.UpdatePhotoPaths();
						ParentAlb.SaveAlbum();
					}
					catch(Exception e)
					{
						MessageBox.Show(e.Message);
						return false;
					}
					break;
					#endregion
					#region Photo
				case RenameType.Photo:
					FileInfo CurFile;
					try
					{
						CurFile = new FileInfo(EdPhoto.Path);
						ChangeFileName(CurFile, tbFileN.Text);
						// FileInfo.MoveTo updates CurFile, so FullName is the new path; if no
						// rename happened it is still the old one.
						EdPhoto.Path = CurFile.FullName;
						Alb.SaveAlbum();
					}
					catch(Exception e)
					{
						MessageBox.Show(e.Message);
						return false;
					}
					break;
					#endregion
			}
			return true;
		}

		void ChangeDirName(DirectoryInfo origDir, string newName)
		{
			// An unchanged or empty name leaves the folder untouched.
			if(origDir.Name != newName && newName.Length > 0)
			{
				origDir.MoveTo(origDir.Parent.FullName+Path.DirectorySeparatorChar+newName);
			}
		}
		void ChangeFileName(FileInfo origFile, string newName)
		{
			// Names of four characters or fewer are ignored, so "a.jp" does nothing while "x.jpg"
			// is moved; an unchanged name is skipped too.
			if(origFile.Name != newName && newName.Length > 4)
			{
				origFile.MoveTo(origFile.DirectoryName+Path.DirectorySeparatorChar+newName);
			}
		}
	}
}
