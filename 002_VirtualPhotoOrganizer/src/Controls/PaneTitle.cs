using System;
using System.Drawing;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Controls
{
	/// <summary>
	/// A pane's title bar, drawn highlighted while its pane has focus.
	/// </summary>
	internal class PaneTitle : Control
	{
		bool _Active = false;

		public PaneTitle()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// True while the pane has focus: the title is drawn in the active caption colours
		/// </summary>
		public bool Active
		{
			get
			{
				return _Active;
			}
			set
			{
				_Active = value;
				Invalidate();
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color back = _Active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption;
			Color fore = _Active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
			using(Brush b = new SolidBrush(back))
			{
				e.Graphics.FillRectangle(b, ClientRectangle);
			}
			Rectangle r = new Rectangle(4, 0, Width - 4, Height);
			TextRenderer.DrawText(e.Graphics, Text, Font, r, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}
}
