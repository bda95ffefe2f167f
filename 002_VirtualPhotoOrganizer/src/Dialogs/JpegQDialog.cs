/*
 * Asks the user for a JPEG quality from 1 to 100 and, when OK is pressed, saves the given bitmap
 * to the given path at that quality. The track bar and the numeric box mirror each other, and the
 * numeric box's value is the one passed to the saver.
 */
namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Util;
	
	internal class JpegQDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// The bitmap and target path are kept from the constructor and used only when OK is
		/// clicked.
		/// </summary>
		Bitmap Image;
		string Path;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.NumericUpDown numQ;
		private System.Windows.Forms.Label lbPQ;
		private System.Windows.Forms.Label lbHQ;
		private System.Windows.Forms.TrackBar tbQ;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public JpegQDialog(Bitmap image, string path)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			this.Image = image;
			this.Path = path;
			// Runs after InitializeComponent so the localized texts replace the designer's default
			// captions.
			LoadLanguageStrings();
		}

		/// <summary>
		/// Clean up any resources being used.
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

		private void LoadLanguageStrings()
		{
			this.Text = VpoResourceManager.GetString("JpegQTitle");
			this.lbPQ.Text = VpoResourceManager.GetString("PQ");
			this.lbHQ.Text = VpoResourceManager.GetString("HQ");
			this.bOK.Text = VpoResourceManager.GetString("OK");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.bOK = new System.Windows.Forms.Button();
			this.tbQ = new System.Windows.Forms.TrackBar();
			this.numQ = new System.Windows.Forms.NumericUpDown();
			this.lbPQ = new System.Windows.Forms.Label();
			this.lbHQ = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.tbQ)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numQ)).BeginInit();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(224, 112);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 0;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// tbQ
			// 
			this.tbQ.Location = new System.Drawing.Point(8, 48);
			this.tbQ.Maximum = 100;
			this.tbQ.Minimum = 1;
			this.tbQ.Name = "tbQ";
			this.tbQ.Size = new System.Drawing.Size(248, 45);
			this.tbQ.TabIndex = 1;
			this.tbQ.Value = 100;
			this.tbQ.Scroll += new System.EventHandler(this.tbQ_Scroll);
			// 
			// numQ
			// 
			this.numQ.Location = new System.Drawing.Point(256, 64);
			this.numQ.Minimum = new System.Decimal(new int[] {
																 1,
																 0,
																 0,
																 0});
			this.numQ.Name = "numQ";
			this.numQ.Size = new System.Drawing.Size(56, 20);
			this.numQ.TabIndex = 2;
			this.numQ.Value = new System.Decimal(new int[] {
															   100,
															   0,
															   0,
															   0});
			this.numQ.ValueChanged += new System.EventHandler(this.numQ_ValueChanged);
			// 
			// lbPQ
			// 
			this.lbPQ.Location = new System.Drawing.Point(8, 16);
			this.lbPQ.Name = "lbPQ";
			this.lbPQ.Size = new System.Drawing.Size(128, 32);
			this.lbPQ.TabIndex = 3;
			this.lbPQ.Text = "Poor Quality - Small Size";
			// 
			// lbHQ
			// 
			this.lbHQ.Location = new System.Drawing.Point(184, 16);
			this.lbHQ.Name = "lbHQ";
			this.lbHQ.Size = new System.Drawing.Size(100, 32);
			this.lbHQ.TabIndex = 4;
			this.lbHQ.Text = "High Quality - Huge Size";
			// 
			// JpegQDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 178);
			this.ControlBox = false;
			this.Controls.Add(this.lbHQ);
			this.Controls.Add(this.lbPQ);
			this.Controls.Add(this.numQ);
			this.Controls.Add(this.tbQ);
			this.Controls.Add(this.bOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(328, 184);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(328, 184);
			this.Name = "JpegQDialog";
			this.Text = "Please select your desired quality!";
			((System.ComponentModel.ISupportInitialize)(this.tbQ)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numQ)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void tbQ_Scroll(object sender, System.EventArgs e)
		{
			// Setting the numeric box raises its ValueChanged, which writes the same value back to
			// the track bar; setting TrackBar.Value from code does not raise Scroll, so the two
			// handlers do not loop.
			this.numQ.Value=this.tbQ.Value;		
		}

		private void numQ_ValueChanged(object sender, System.EventArgs e)
		{
			this.tbQ.Value = (int)this.numQ.Value;
		}

		private void bOK_Click(object sender, System.EventArgs e)
		{
			Photo.JpegSaver s = new VirtualPhotoOrganizer.Photo.JpegSaver();
			// numQ is limited to 1..100 (designer Minimum 1, default Maximum 100), the same range
			// as the track bar; because bOK has DialogResult OK, the form closes once this handler
			// returns.
			s.SaveJpeg(Path, this.Image, (int) numQ.Value);
		}

	}
}
