namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Util;

	/// <summary>
	/// Shows the progress of a process running on a worker thread: a text, a progress bar and a
	/// Cancel button that raises CancelProcess. The BeginInvoke* members may be called from any
	/// thread; they hand their update on to the dialog's thread.
	/// </summary>
	internal class ProgressDialog : System.Windows.Forms.Form, IProgressUpdate
	{
		private System.Windows.Forms.Label lbText;
		private System.Windows.Forms.ProgressBar pbProgress;
		private System.Windows.Forms.Button bCancel;
		private bool Finished;

		public event CancelProcessDelegate CancelProcess;

		public ProgressDialog()
		{
			InitializeComponent();
			LoadLanguageStrings();
		}

		private void LoadLanguageStrings()
		{
			this.Text = VpoResourceManager.GetString("ProgressTitle");
			this.bCancel.Text = VpoResourceManager.GetString("Cancel");
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lbText = new System.Windows.Forms.Label();
			this.pbProgress = new System.Windows.Forms.ProgressBar();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbText
			// 
			this.lbText.Location = new System.Drawing.Point(12, 12);
			this.lbText.Name = "lbText";
			this.lbText.Size = new System.Drawing.Size(336, 20);
			this.lbText.TabIndex = 0;
			// 
			// pbProgress
			// 
			this.pbProgress.Location = new System.Drawing.Point(12, 36);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(336, 20);
			this.pbProgress.TabIndex = 1;
			// 
			// bCancel
			// 
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(273, 66);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 2;
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			// Set before ClientSize: Mono keeps the client size only for the border style known then.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ClientSize = new System.Drawing.Size(360, 100);
			this.ControlBox = false;
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.pbProgress);
			this.Controls.Add(this.lbText);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows the dialog without blocking; the caller starts its worker thread afterwards.
		/// </summary>
		public void ShowProgressDialog()
		{
			Show();
		}

		/// <summary>
		/// Starts a new step of the process: text is shown and the bar runs from 0 to max.
		/// </summary>
		public void BeginInvokeMaxUpdate(int max, string text)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				lbText.Text = text;
				pbProgress.Value = 0;
				pbProgress.Maximum = max;
			}));
		}

		/// <summary>
		/// Moves the bar to value; a value past the step's maximum fills the bar.
		/// </summary>
		public void BeginInvokeProgressUpdate(int value)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				pbProgress.Value = Math.Max(pbProgress.Minimum, Math.Min(value, pbProgress.Maximum));
			}));
		}

		/// <summary>
		/// Closes the dialog once the process has ended.
		/// </summary>
		public void BeginInvokeProcessFinished()
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				Finished = true;
				Close();
			}));
		}

		/// <summary>
		/// Closing the window while the process runs (by the window manager) stands for Cancel:
		/// the dialog stays until the process reports its end, as later updates need it.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (!Finished)
			{
				e.Cancel = true;
				bCancel_Click(this, EventArgs.Empty);
			}
			base.OnClosing(e);
		}

		private void bCancel_Click(object sender, System.EventArgs e)
		{
			// The process stops at its next check and then calls BeginInvokeProcessFinished.
			bCancel.Enabled = false;
			if (CancelProcess != null)
				CancelProcess();
		}
	}
}
