/*
 * Shows a borderless splash window on its own thread and message loop, and keeps it up at least
 * until the first 1.5-second timer tick. CloseSplashScreen, called from another thread, queues
 * CloseMethod onto the splash thread. If the tick has already passed, CloseMethod activates the
 * owner form and disposes the splash at once; otherwise it sets a flag so the tick finishes the
 * close. The static This and parent fields are shared by the calling thread and the splash thread.
 */
using System;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Dialogs
{
    public class SplashScrn : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set when a close request arrives before the timer ticks; the tick then finishes the
        /// close.
        /// </summary>
        private bool CloseNow;

        /// <summary>
        /// The running splash, or null before Init runs or after CloseMethod ends it; read from
        /// other threads.
        /// </summary>
        private static SplashScrn This;
        /// <summary>
        /// Owner form to activate when the close finally runs; cleared once it has been activated.
        /// </summary>
        private static Form parent;

        #region APIs

        private System.Windows.Forms.PictureBox pbBanner;
        private System.Windows.Forms.Label lbVersion;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel llbVpo;
        private System.Windows.Forms.Timer tClose;
        private System.ComponentModel.IContainer components;

        #endregion

        private SplashScrn()
        {
            InitializeComponent();

            CloseNow = false;

            // Starts the minimum display time; the tick disables the timer, and CloseMethod uses
            // the disabled timer as its test that the time has passed.
            tClose.Enabled = true;
            pbBanner.Image = Util.VpoResourceManager.GetImageResource("banner.jpg");
            lbVersion.Text = "Version" + ' ' + Application.ProductVersion;
        }

        private static void Init()
        {
            This = new SplashScrn();
            // Blocks this thread in the splash's message loop until the form is closed or
            // disposed.
            Application.Run(This);
        }

        public static void ShowSplashScreen()
        {
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(Init));
            t.Name = "SplashThread";
            t.Start();
        }

        /// <summary>
        /// Does nothing when no splash exists or its window handle has not been created yet.
        /// </summary>
        public static void CloseSplashScreen(Form owner)
        {
            SplashScrn splash = This;
            if (splash != null && splash.IsHandleCreated)
            {
                parent = owner;
                splash.BeginInvoke(new MethodInvoker(splash.CloseMethod));
            }
        }

        private void CloseMethod()
        {
            if (tClose.Enabled == false)
            {
                // If this variable is not null, the splash detected that it was
                // closed in the middle of the timer's close time, it got set to true
                // and the main form never got to show itself, so show it.
                if (parent != null)
                {
                    // Invoke runs Activate on the owner's own thread rather than on the splash
                    // thread.
                    parent.Invoke(new MethodInvoker(
                        delegate { parent.Activate(); }));
                    parent = null;
                }
                Close();
                // Under Mono a message box on another thread disables this window, and Close
                // leaves a disabled window open; Dispose ends it and the splash thread's loop.
                Dispose();
                This = null;
                return;
            }
            // Too early: the tick calls back here once it has disabled the timer.
            CloseNow = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
        	{
                if (components != null)
        		{
                    components.Dispose();
        		}
            }
            base.Dispose(disposing);
        }

        #region Properties

        /// <summary>
        /// Retrieves the splash screen itself, returns null if there is no splash
        /// screen active.
        /// </summary>
        public static SplashScrn SplashScreen
        {
            get { return SplashScrn.This; }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pbBanner = new System.Windows.Forms.PictureBox();
            this.lbVersion = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.llbVpo = new System.Windows.Forms.LinkLabel();
            this.tClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // pbBanner
            // 
            this.pbBanner.Location = new System.Drawing.Point(0, 0);
            this.pbBanner.Name = "pbBanner";
            this.pbBanner.Size = new System.Drawing.Size(500, 70);
            this.pbBanner.TabIndex = 0;
            this.pbBanner.TabStop = false;
            // 
            // lbVersion
            // 
            this.lbVersion.Location = new System.Drawing.Point(8, 80);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new System.Drawing.Size(480, 16);
            this.lbVersion.TabIndex = 1;
            this.lbVersion.Text = "Version *";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 104);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(480, 23);
            this.label1.TabIndex = 2;
            this.label1.Text = "Copyright © 2005 by Norraren";
            // 
            // llbVpo
            // 
            this.llbVpo.ActiveLinkColor = System.Drawing.Color.Blue;
            this.llbVpo.Location = new System.Drawing.Point(8, 128);
            this.llbVpo.Name = "llbVpo";
            this.llbVpo.Size = new System.Drawing.Size(480, 23);
            this.llbVpo.TabIndex = 3;
            this.llbVpo.TabStop = true;
            this.llbVpo.Text = "http://project-homepage.example";
            this.llbVpo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llbVpo_LinkClicked);
            // 
            // tClose
            // 
            this.tClose.Interval = 1500;
            this.tClose.Tick += new System.EventHandler(this.tClose_Tick);
            // 
            // SplashScrn
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(500, 160);
            this.Controls.Add(this.llbVpo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbVersion);
            this.Controls.Add(this.pbBanner);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScrn";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScrn";
            this.ResumeLayout(false);

        }
        #endregion

        private void llbVpo_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://project-homepage.example");
            // Resets the visited state so the link keeps its unvisited colour after each click.
            llbVpo.LinkVisited = false;
        }

        private void tClose_Tick(object sender, System.EventArgs e)
        {
            // Disabling the timer first lets CloseMethod's check succeed when it is called next.
            tClose.Enabled = false;
            if (CloseNow == true)
            {
                CloseMethod();
            }
        }
    }
}
