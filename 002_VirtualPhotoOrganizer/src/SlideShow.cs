/*
 * Shows a collection of photos as a borderless, maximized slide show, starting at a given index.
 * OnShown loads and draws the first photo and starts the timer. Each tick, arrow key or button
 * then moves CurrIndex with wrap-around, reloads that file from disk and redraws it. Drawing goes
 * into an off-screen bitmap first: the bitmap is filled black, and the photo is either scaled down
 * to fit or centered at its own size, then the bitmap is copied to the window. Paint repaints from
 * that buffer. Key presses on the form and on every button go to AnalyzeKeys, and Leave and Enter
 * pause and resume the timer.
 */
namespace VirtualPhotoOrganizer
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Util;

	internal class SlideShow : System.Windows.Forms.Form
	{
		private Brush BlackBrush = new SolidBrush(Color.Black);
		private Photo.PhotoCollection Photos;
		private int CurrIndex;
		/// <summary>
		/// Holds the timer state saved on Leave, so that Enter restarts the timer only if the show
		/// was playing.
		/// </summary>
		private bool PlayingOnLeave;
		/// <summary>
		/// The window graphics, the off-screen bitmap and the bitmap's graphics are created
		/// together on the first DrawPhoto, then reused until SlideShow_Closed disposes them.
		/// </summary>
		private Graphics grHwnd;
		private Graphics grBuffer;
		private Bitmap buffer;
		/// <summary>
		/// Holds the currently decoded photo; LoadPhoto disposes it before loading the next one, so
		/// only one is held at a time.
		/// </summary>
		private System.Drawing.Image photo;
		private System.Windows.Forms.Button bLeft;
		private System.Windows.Forms.Button bRight;
		private System.Windows.Forms.ImageList ilButtons;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Button bPause;
		private System.Windows.Forms.Button bPlay;
		private System.Windows.Forms.Button bStop;
		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;

		public SlideShow(Photo.PhotoCollection photos, int index)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The order of these Add calls fixes the image indexes assigned below: 0 left, 1
			// pause, 2 play, 3 stop, 4 right.
			ilButtons.Images.Add( VpoResourceManager.GetImageResource("left.bmp") );
			ilButtons.Images.Add( VpoResourceManager.GetImageResource("pause.bmp") );
			ilButtons.Images.Add( VpoResourceManager.GetImageResource("play.bmp") );
			ilButtons.Images.Add( VpoResourceManager.GetImageResource("stop.bmp") );
			ilButtons.Images.Add( VpoResourceManager.GetImageResource("right.bmp") );
			bLeft.ImageIndex = 0;
			bPause.ImageIndex = 1;
			bPlay.ImageIndex = 2;
			bStop.ImageIndex = 3;
			bRight.ImageIndex = 4;
			Photos = photos;
			CurrIndex = index;
			// The setting is in seconds and the timer expects milliseconds, so a setting of 3
			// gives 3000.
			timer.Interval = XmlHandler.VpoSettings.SlideShowInterval * 1000;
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

		private void LoadPhoto()
		{
			Photo.Photo p = this.Photos[this.CurrIndex];
			if (this.photo!=null) this.photo.Dispose();
			this.photo = Image.FromFile(p.Path);
		}

		private void DrawPhoto()
		{
			// There is nothing to draw until LoadPhoto has run.
			if (this.photo==null) return;
			Rectangle r = new Rectangle(0,0, ClientRectangle.Width, ClientRectangle.Height);
			if (this.grHwnd==null)
			{
				this.grHwnd = Graphics.FromHwnd(this.Handle);
				// The buffer is created once, sized to the form at the moment of the first draw.
				this.buffer = new Bitmap(this.Width, this.Height);
				this.grBuffer = Graphics.FromImage(this.buffer);
			}
			// Clears the whole client area to black so the margins around a smaller or letterboxed
			// photo don't keep the previous photo.
			grBuffer.FillRectangle(this.BlackBrush, r);
			if (photo. Height > this.ClientRectangle.Height || photo.Width > this.ClientRectangle.Width)
			{ // image is larger than screen dimension;
				// Compares height/width ratios; e.g. a 4000x2000 photo (0.5) on a 1920x1080 client
				// (0.5625) is relatively wider, so it becomes 1920 wide and 2000*1920/4000 = 960
				// high, moved down by (1080-960)/2 = 60.
				double imageRatio =  (double) this.photo.Height / (double) this.photo.Width;
				if (imageRatio < (double)ClientRectangle.Height / (double) ClientRectangle.Width)
				{ // image is wider than screen
					r.Width = this.ClientRectangle.Width;
					r.Height = this.photo.Height * this.ClientRectangle.Width/ this.photo.Width;
					r.Offset(0, (ClientRectangle.Height - r.Height)/2);					
				} 
				else
				{ // image is higher than screen
					// Fits to height; e.g. a 1000x2000 photo on 1920x1080 becomes 1080 high and
					// 1000*1080/2000 = 540 wide, with a left margin of (1920-540)/2 = 690.
					r.Height = this.ClientRectangle.Height;
					r.Width = this.photo.Width * this.ClientRectangle.Height / this.photo.Height;
					r.Offset( (ClientRectangle.Width - r.Width)/2, 0);					
				}
			}
			else
			{ // image can be shown at src size;
				// Photos that fit are never scaled up; e.g. an 800x600 photo on 1920x1080 is
				// placed at (560, 240).
				r.Width = this.photo.Width;
				r.Height = this.photo.Height;
				r.Offset( (ClientRectangle.Width - r.Width)/2, (ClientRectangle.Height - r.Height)/2);					
			}
			// Draws the full source rectangle into r, scaling as needed, then copies the whole
			// buffer to the window in one call.
			this.grBuffer.DrawImage(this.photo, r,0,0,photo.Width, photo.Height,GraphicsUnit.Pixel);
			this.grHwnd.DrawImage(this.buffer, ClientRectangle);
		}

		private void NextPhoto()
		{
			// Goes from the last photo back to the first.
			if (this.CurrIndex < this.Photos.Count-1) this.CurrIndex++;
			else this.CurrIndex=0;
			LoadPhoto();
			DrawPhoto();
		}

		private void PreviousPhoto()
		{
			// Goes from the first photo to the last.
			if (this.CurrIndex != 0) this.CurrIndex--;
			else this.CurrIndex= this.Photos.Count-1;
			LoadPhoto();
			DrawPhoto();
		}

		/// <summary>
		/// Key handling shared by the form and each button, because a focused button gets key
		/// presses instead of the form. Escape closes, Space toggles the timer, Left/Up go back,
		/// Right/Down go forward, and any other key is ignored.
		/// </summary>
		private void AnalyzeKeys(System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					this.Close();
					break;
				case Keys.Space:
					if (!this.timer.Enabled) this.timer.Enabled = true;
					else this.timer.Enabled = false;
					break;
				case Keys.Left:
				case Keys.Up:
					this.PreviousPhoto();
					break;
				case Keys.Down:
				case Keys.Right:
					this.NextPhoto();
					break;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.panelButtons = new System.Windows.Forms.Panel();
			this.bRight = new System.Windows.Forms.Button();
			this.ilButtons = new System.Windows.Forms.ImageList(this.components);
			this.bStop = new System.Windows.Forms.Button();
			this.bPlay = new System.Windows.Forms.Button();
			this.bPause = new System.Windows.Forms.Button();
			this.bLeft = new System.Windows.Forms.Button();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = 1000;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// panelButtons
			// 
			this.panelButtons.BackColor = System.Drawing.Color.White;
			this.panelButtons.Controls.Add(this.bRight);
			this.panelButtons.Controls.Add(this.bStop);
			this.panelButtons.Controls.Add(this.bPlay);
			this.panelButtons.Controls.Add(this.bPause);
			this.panelButtons.Controls.Add(this.bLeft);
			this.panelButtons.Location = new System.Drawing.Point(0, 0);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(168, 32);
			this.panelButtons.TabIndex = 0;
			// 
			// bRight
			// 
			this.bRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bRight.ImageList = this.ilButtons;
			this.bRight.Location = new System.Drawing.Point(136, 8);
			this.bRight.Name = "bRight";
			this.bRight.Size = new System.Drawing.Size(24, 16);
			this.bRight.TabIndex = 4;
			this.bRight.TabStop = false;
			this.bRight.Click += new System.EventHandler(this.bRight_Click);
			this.bRight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bRight_KeyDown);
			// 
			// ilButtons
			// 
			this.ilButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilButtons.ImageSize = new System.Drawing.Size(15, 15);
			this.ilButtons.TransparentColor = System.Drawing.Color.White;
			// 
			// bStop
			// 
			this.bStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bStop.ImageList = this.ilButtons;
			this.bStop.Location = new System.Drawing.Point(104, 8);
			this.bStop.Name = "bStop";
			this.bStop.Size = new System.Drawing.Size(24, 16);
			this.bStop.TabIndex = 3;
			this.bStop.TabStop = false;
			this.bStop.Click += new System.EventHandler(this.bStop_Click);
			this.bStop.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bStop_KeyDown);
			// 
			// bPlay
			// 
			this.bPlay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bPlay.ImageList = this.ilButtons;
			this.bPlay.Location = new System.Drawing.Point(72, 8);
			this.bPlay.Name = "bPlay";
			this.bPlay.Size = new System.Drawing.Size(24, 16);
			this.bPlay.TabIndex = 2;
			this.bPlay.TabStop = false;
			this.bPlay.Click += new System.EventHandler(this.bPlay_Click);
			this.bPlay.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bPlay_KeyDown);
			// 
			// bPause
			// 
			this.bPause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bPause.ImageList = this.ilButtons;
			this.bPause.Location = new System.Drawing.Point(40, 8);
			this.bPause.Name = "bPause";
			this.bPause.Size = new System.Drawing.Size(24, 16);
			this.bPause.TabIndex = 1;
			this.bPause.TabStop = false;
			this.bPause.Click += new System.EventHandler(this.bPause_Click);
			this.bPause.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bPause_KeyDown);
			// 
			// bLeft
			// 
			this.bLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bLeft.ImageList = this.ilButtons;
			this.bLeft.Location = new System.Drawing.Point(8, 8);
			this.bLeft.Name = "bLeft";
			this.bLeft.Size = new System.Drawing.Size(24, 16);
			this.bLeft.TabIndex = 0;
			this.bLeft.TabStop = false;
			this.bLeft.Click += new System.EventHandler(this.bLeft_Click);
			this.bLeft.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bLeft_KeyDown);
			// 
			// SlideShow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.panelButtons);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SlideShow";
			this.Text = "SlideShow";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SlideShow_Paint);
			this.Closed += new System.EventHandler(this.SlideShow_Closed);
			this.Enter += new System.EventHandler(this.SlideShow_Enter);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SlideShow_KeyDown);
			this.MouseHover += new System.EventHandler(this.SlideShow_MouseHover);
			this.Leave += new System.EventHandler(this.SlideShow_Leave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SlideShow_MouseDown);
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private void SlideShow_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Repaints only the invalidated area from the buffer; before the first draw there is
			// no buffer, and the form's black background shows.
			if (this.buffer!=null)
				e.Graphics.DrawImage(this.buffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
		}

		private void SlideShow_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.AnalyzeKeys(e);
		}

		private void bStop_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void bLeft_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.AnalyzeKeys(e);
		}

		private void bPause_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.AnalyzeKeys(e);		
		}

		private void bPlay_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.AnalyzeKeys(e);			
		}

		private void bStop_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.AnalyzeKeys(e);			
		}

		private void bRight_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.AnalyzeKeys(e);			
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown (e);
			// Loading waits until the form is shown, so the window handle and the maximized client
			// size exist when DrawPhoto needs them.
			LoadPhoto();
			DrawPhoto();
			this.timer.Enabled = true;
		}

		private void SlideShow_MouseHover(object sender, System.EventArgs e)
		{
			// Hovering hides the cursor and the button panel; a mouse press shows both again.
			Cursor.Hide();
			this.panelButtons.Hide();
		}

		private void SlideShow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Cursor.Show();
			this.panelButtons.Show();
		}

		private void SlideShow_Leave(object sender, System.EventArgs e)
		{
			Cursor.Show();
			PlayingOnLeave = this.timer.Enabled;
			if (this.timer.Enabled) this.timer.Stop();
		}

		private void SlideShow_Enter(object sender, System.EventArgs e)
		{
			if (PlayingOnLeave) this.timer.Start();
		}

		private void SlideShow_Closed(object sender, System.EventArgs e)
		{
			Cursor.Show();
			this.BlackBrush.Dispose();
			this.grHwnd.Dispose();
			this.grBuffer.Dispose();
			this.buffer.Dispose();
			if (this.photo!=null) this.photo.Dispose();
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Stopping the timer around NextPhoto makes the next interval count from when the new
			// photo has been drawn, not from the previous tick.
			this.timer.Stop();
			this.NextPhoto();
			this.timer.Start();
		}

		private void bPlay_Click(object sender, System.EventArgs e)
		{
			this.timer.Enabled = true;
		}

		private void bPause_Click(object sender, System.EventArgs e)
		{
			this.timer.Enabled = false;
		}

		private void bLeft_Click(object sender, System.EventArgs e)
		{
			this.PreviousPhoto();
		}

		private void bRight_Click(object sender, System.EventArgs e)
		{
			this.NextPhoto();
		}

	}
}
