using System;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer
{
	// SKELETON (to be written): the program's start.
	internal static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
		}
	}
}
