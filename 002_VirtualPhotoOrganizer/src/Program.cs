using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer
{
	/// <summary>
	/// The program's start.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Shows the splash screen and, on the first start, the language dialog, registers the
		/// .vpoa extension and runs the main window. A .vpoa path given as the first argument
		/// (the registered open command passes it) is opened in the albums tree.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Settings settings = XmlHandler.VpoSettings;

			if(settings.ShowSplashScreen)
			{
				SplashScrn.ShowSplashScreen();
				WaitForSplashScreen();
			}

			// The dialog clears FirstStart and saves the settings when OK is clicked.
			if(settings.FirstStart)
			{
				using(ChooseLanguageDialog dialog = new ChooseLanguageDialog(settings))
				{
					dialog.ShowDialog();
				}
			}

			if(settings.AssocVPOA)
				settings.RegisterVPOA();

			MainForm main = new MainForm();
			if(args.Length > 0)
				main.AlbumFileToOpen = Path.GetFullPath(args[0]);

			Application.Run(main);
		}

		/// <summary>
		/// Waits, at most three seconds, until the splash screen has been built and shown on its
		/// own thread. Mono's libgdiplus lays out text with pango, which crashes when two threads
		/// build forms at the same time.
		/// </summary>
		private static void WaitForSplashScreen()
		{
			DateTime end = DateTime.Now.AddSeconds(3);
			while(DateTime.Now < end)
			{
				foreach(Form form in Application.OpenForms)
				{
					if(form is SplashScrn && form.Visible)
						return;
				}
				Thread.Sleep(20);
			}
		}
	}
}
