/*
 * A text box that swallows typed characters not allowed in file names, beeps, and shows a
 * localized tooltip listing them. The folder variant lets a backslash through so that whole paths
 * can be typed.
 */
namespace VirtualPhotoOrganizer.Controls
{
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Util;

	internal class FileNameTextBox : System.Windows.Forms.TextBox
	{
		ToolTip TtCharInfo;
		string InvalidChars;
		string TtString;
		bool ShowToolTip;

		public FileNameTextBox(bool isFolder)
		{
			if (!isFolder)
			{
				InvalidChars = @"\/:*?""<>|";
				TtString = "\n\\ / : * ? \" < > |";
			}
			else
			{
				InvalidChars = @"/:*?""<>|";
				TtString = "\n / : * ? \" < > |";
			}
			ShowToolTip = true;
			TtCharInfo = new ToolTip();
			TtString = VpoResourceManager.GetString("InvalidPathChars") + TtString;
			TtCharInfo.ShowAlways = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			for (int i=0;i<InvalidChars.Length;i++)
			{
				if (e.KeyChar == InvalidChars[i])
				{
					// Marking the key press handled keeps the character out of the text. Pasted
					// text does not pass through OnKeyPress.
					e.Handled = true;
					if (ShowToolTip)
					{
						TtCharInfo.SetToolTip(this, TtString);
					}
					WinAPI.MessageBeep(WinAPI.MB_OK);
					break;
				}
			}

			base.OnKeyPress (e);
		}

		public string InvalidCharacters
		{
			get
			{
				return InvalidChars;
			}
			set
			{
				InvalidChars = value;
				// The tooltip lists the default characters, so it is switched off once a custom
				// set replaces them.
				ShowToolTip = false;
			}
		}
	}
}
