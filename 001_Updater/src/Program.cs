using System;
using System.Drawing;
using System.Windows.Forms;

namespace Updater
{
	/// <summary>
	/// The updater's start: reads Updater.xml beside the exe and shows the wizard.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			General general = new General();
			general.InitializeUpdateItems(true);
			Rectangle screen = Screen.PrimaryScreen.WorkingArea;
			Point location = new Point(screen.Left + screen.Width / 4, screen.Top + screen.Height / 4);
			Application.Run(new WizardUpdater(location, general));
		}
	}
}
