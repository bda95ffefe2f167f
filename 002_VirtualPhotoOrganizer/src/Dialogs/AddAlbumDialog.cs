/*
 * Dialog that asks for a new album's name and folder. The folder starts as the first unused
 * numbered folder under the default album folder. Until the user browses or presses a key in the
 * path box, each change to the name replaces the path's last segment with that name. AlbumName and
 * AlbumPath mirror the two text boxes through their TextChanged handlers, and Enter in either box
 * closes the dialog with OK.
 */
namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text;
	using System.IO;
	using VirtualPhotoOrganizer.Photo;
	using VirtualPhotoOrganizer.Util;
	using VirtualPhotoOrganizer.Controls;

	internal class AddAlbumDialog : System.Windows.Forms.Form
	{
		private FolderBrowserDialog fbd;
		private FileNameTextBox tbPath;
		private Button bBrowse;
		private Button bOK;
		private Button bCancel;
		private FileNameTextBox tbAlbumName;
		private Label lbAlbumName;
		private string LsNewAlbum;
		private string _AlbumName;
		private string _AlbumPath;
		private bool albumPathChanged;
		private System.ComponentModel.Container components = null;

		public AddAlbumDialog()
		{
			InitializeComponent();
			LoadLanguageStrings();

			string defaultFolder = GetDefaultFolder();
			// Set before the name so that the name's TextChanged handler has a directory to take
			// GetDirectoryName from.
			tbPath.Text = defaultFolder;
			tbAlbumName.Text = LsNewAlbum;
			// The name just replaced the folder's numbered last segment; the free folder comes back.
			tbPath.Text = defaultFolder;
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
			LsNewAlbum = VpoResourceManager.GetString("NewAlbum");
			Text = VpoResourceManager.GetString("AddAlbumTitle");
			lbAlbumName.Text = VpoResourceManager.GetString("AlbumName");
			bBrowse.Text = VpoResourceManager.GetString("Browse");
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
		}

		private string GetDefaultFolder()
		{
			Settings settings = XmlHandler.VpoSettings;

			int folderNumber = 1;
			// With default folder D and name N, this tries D\N1, then D\N2, and so on, and returns
			// the first path that does not exist yet.
			string folderName = settings.DefaultAlbumFolder + Path.DirectorySeparatorChar + LsNewAlbum + folderNumber.ToString();
			while (Directory.Exists(folderName))
			{
				folderNumber++;
				folderName = settings.DefaultAlbumFolder + Path.DirectorySeparatorChar + LsNewAlbum + 
					folderNumber.ToString();
			}
			return folderName;
		}

		public string AlbumPath
		{
			get
			{
				return _AlbumPath;
			}
		}

		public string AlbumName
		{
			get
			{
				return _AlbumName;
			}
		}

		/// <summary>
		/// Returns the text after the last separator. Example: "a\b" gives "b". The result is ""
		/// when no separator lies past index 0 or when the path ends with a separator, as in "abc"
		/// or "a\".
		/// </summary>
		private string GetFileNameFromPath(string path)
		{
			int pos = path.Length-1;
			
			for (;pos>0;pos--)
			{
				if (path[pos] == Path.DirectorySeparatorChar)
				{
					break;
				}
			}

			if ((pos!=0)&&(pos!=(path.Length-1)))
			{
				return path.Substring(pos+1);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// The path box is built as the folder variant so that backslashes can be typed, while the
		/// name box rejects them.
		/// </summary>
		private void InitializeComponent()
		{
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.fbd = new System.Windows.Forms.FolderBrowserDialog();
			this.tbPath = new VirtualPhotoOrganizer.Controls.FileNameTextBox(true);
			this.bBrowse = new System.Windows.Forms.Button();
			this.tbAlbumName = new VirtualPhotoOrganizer.Controls.FileNameTextBox(false);
			this.lbAlbumName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(392, 112);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.TabIndex = 0;
			this.bOK.Text = "OK";
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(480, 112);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 1;
			this.bCancel.Text = "Cancel";
			// 
			// tbPath
			// 
			this.tbPath.Location = new System.Drawing.Point(8, 64);
			this.tbPath.Name = "tbPath";
			this.tbPath.Size = new System.Drawing.Size(472, 20);
			this.tbPath.TabIndex = 3;
			this.tbPath.TextChanged += new System.EventHandler(this.tbPath_TextChanged);
			this.tbPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbPath_KeyDown);
			// 
			// bBrowse
			// 
			this.bBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bBrowse.Location = new System.Drawing.Point(496, 64);
			this.bBrowse.Name = "bBrowse";
			this.bBrowse.Size = new System.Drawing.Size(75, 23);
			this.bBrowse.TabIndex = 4;
			this.bBrowse.Text = "Browse";
			this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
			// 
			// tbAlbumName
			// 
			this.tbAlbumName.Location = new System.Drawing.Point(128, 24);
			this.tbAlbumName.Name = "tbAlbumName";
			this.tbAlbumName.Size = new System.Drawing.Size(184, 20);
			this.tbAlbumName.TabIndex = 2;
			this.tbAlbumName.TextChanged += new System.EventHandler(this.tbAlbumName_TextChanged);
			this.tbAlbumName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbAlbumName_KeyDown);
			// 
			// lbAlbumName
			// 
			this.lbAlbumName.Location = new System.Drawing.Point(16, 24);
			this.lbAlbumName.Name = "lbAlbumName";
			this.lbAlbumName.Size = new System.Drawing.Size(100, 23);
			this.lbAlbumName.TabIndex = 5;
			this.lbAlbumName.Text = "Album name:";
			// 
			// AddAlbumDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(584, 150);
			this.ControlBox = false;
			this.Controls.Add(this.lbAlbumName);
			this.Controls.Add(this.tbAlbumName);
			this.Controls.Add(this.tbPath);
			this.Controls.Add(this.bBrowse);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(592, 184);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(592, 184);
			this.Name = "AddAlbumDialog";
			this.Text = "AddAlbumDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void bBrowse_Click(object sender, System.EventArgs e)
		{
			if (fbd.ShowDialog()==DialogResult.OK)
			{
				tbPath.Text = fbd.SelectedPath;
				// From here on, typing a name no longer rewrites the chosen path.
				albumPathChanged = true;
			}
		}

		private void tbAlbumName_TextChanged(object sender, System.EventArgs e)
		{
			_AlbumName = tbAlbumName.Text;
			if (!albumPathChanged)
			{
				// Example: path D\New Album1 with the name changed to Trip becomes D\Trip.
				tbPath.Text = Path.GetDirectoryName(tbPath.Text) + Path.DirectorySeparatorChar + _AlbumName;
			}
		}

		private void tbPath_TextChanged(object sender, System.EventArgs e)
		{
			_AlbumPath = tbPath.Text;
		}

		private void tbAlbumName_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void tbPath_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Any key pressed in the path box, including Enter or arrow keys, counts as a manual
			// edit and stops the path from following the name.
			albumPathChanged = true;
			if (e.KeyCode == Keys.Return)
			{
				DialogResult = DialogResult.OK;
			}
		}
	}
}
