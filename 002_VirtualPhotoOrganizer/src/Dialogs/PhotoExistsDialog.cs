/*
 * Modal prompt for a photo that already exists in the album. Overwrite, Skip and Rename close it
 * with DialogResult Yes, No and Retry. The checkbox reports through CheckedUseThis whether that
 * choice should apply to the rest of the operation. The dialog beeps with the exclamation sound
 * when it loads.
 */
namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Util;

	internal class PhotoExistsDialog : System.Windows.Forms.Form
	{
		private Button bOverwrite;
		private Button bRename;
		private Button bSkip;
		private CheckBox cbUseThis;
		private Label lbMain;
		public delegate void UseThisChecked ( bool isChecked );
		public event UseThisChecked CheckedUseThis;
		private System.ComponentModel.Container components = null;

		public PhotoExistsDialog()
		{
			InitializeComponent();
			LoadStrings();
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

		private void LoadStrings()
		{
			lbMain.Text = VpoResourceManager.GetString("Main");
			bOverwrite.Text = VpoResourceManager.GetString("mOverwr");
			bSkip.Text = VpoResourceManager.GetString("Skip");
			bRename.Text = VpoResourceManager.GetString("mRename");
			cbUseThis.Text = VpoResourceManager.GetString("UseThis");
		}

		/// <summary>
		/// Write-only. The path becomes the window title, which the main label calls "the above
		/// photo".
		/// </summary>
		public string PhotoPath
		{
			set
			{
				this.Text = value;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.bOverwrite = new System.Windows.Forms.Button();
			this.bRename = new System.Windows.Forms.Button();
			this.bSkip = new System.Windows.Forms.Button();
			this.cbUseThis = new System.Windows.Forms.CheckBox();
			this.lbMain = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// bOverwrite
			// 
			this.bOverwrite.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.bOverwrite.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOverwrite.Location = new System.Drawing.Point(88, 80);
			this.bOverwrite.Name = "bOverwrite";
			this.bOverwrite.Size = new System.Drawing.Size(88, 23);
			this.bOverwrite.TabIndex = 0;
			this.bOverwrite.Text = "&Overwrite";
			// 
			// bRename
			// 
			this.bRename.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.bRename.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bRename.Location = new System.Drawing.Point(296, 80);
			this.bRename.Name = "bRename";
			this.bRename.Size = new System.Drawing.Size(88, 23);
			this.bRename.TabIndex = 1;
			this.bRename.Text = "&Rename";
			// 
			// bSkip
			// 
			this.bSkip.DialogResult = System.Windows.Forms.DialogResult.No;
			this.bSkip.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bSkip.Location = new System.Drawing.Point(192, 80);
			this.bSkip.Name = "bSkip";
			this.bSkip.Size = new System.Drawing.Size(88, 23);
			this.bSkip.TabIndex = 2;
			this.bSkip.Text = "&Skip";
			// 
			// cbUseThis
			// 
			this.cbUseThis.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbUseThis.Location = new System.Drawing.Point(24, 112);
			this.cbUseThis.Name = "cbUseThis";
			this.cbUseThis.Size = new System.Drawing.Size(424, 24);
			this.cbUseThis.TabIndex = 3;
			this.cbUseThis.Text = "Use this action for the entire operation";
			this.cbUseThis.CheckedChanged += new System.EventHandler(this.cbUseThis_CheckedChanged);
			// 
			// lbMain
			// 
			this.lbMain.Location = new System.Drawing.Point(16, 16);
			this.lbMain.Name = "lbMain";
			this.lbMain.Size = new System.Drawing.Size(432, 56);
			this.lbMain.TabIndex = 4;
			this.lbMain.Text = "The above photo already exists in the album. - Do you wish to overwrite the exist" +
				"ing file, skip this photo, or rename it so that it can be added to the album?";
			// 
			// PhotoExistsDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ClientSize = new System.Drawing.Size(464, 142);
			this.ControlBox = false;
			this.Controls.Add(this.lbMain);
			this.Controls.Add(this.cbUseThis);
			this.Controls.Add(this.bSkip);
			this.Controls.Add(this.bRename);
			this.Controls.Add(this.bOverwrite);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PhotoExistsDialog";
			this.Text = "PhotoExistsDialog";
			this.Load += new System.EventHandler(this.PhotoExistsDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void cbUseThis_CheckedChanged(object sender, System.EventArgs e)
		{
			// Raised on every toggle, so the subscriber's last value matches the box's final
			// state.
			CheckedUseThis(cbUseThis.Checked);
		}

		private void PhotoExistsDialog_Load(object sender, System.EventArgs e)
		{
			WinAPI.MessageBeep(WinAPI.MB_ICONEXCLAMATION);
		}
	}
}
