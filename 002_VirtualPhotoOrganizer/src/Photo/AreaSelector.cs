/*
 * Lets the user draw, move and resize a rubber-band selection over the photo editor's image box by
 * listening to the box's mouse events. SelArea is kept in the image box's client coordinates and
 * limited to ImageBounds. While the left button is held, each move erases the previous outline,
 * applies the mouse step according to the drag mode picked on hover, clamps the result and redraws
 * it. Releasing the button turns a negative width or height into a positive rectangle and raises
 * AreaSelected; a right click clears the selection.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VirtualPhotoOrganizer.Photo
{
    class AreaSelector
    {
        /// <summary>
        /// Raised on a left or right press, before the selection changes.
        /// </summary>
        public delegate void SelectionStart();
        /// <summary>
        /// Carries the selection in image pixel coordinates, as returned by SelectedArea.
        /// </summary>
        public delegate void SelectionChanged(Rectangle selImgArea);
        /// <summary>
        /// Carries SelArea in image box client coordinates, or an empty rectangle after a right
        /// click.
        /// </summary>
        public delegate void SelectionEnd(Rectangle clientArea);

        /// <summary>
        /// Which part of the selection a left drag changes: None starts a new selection, Move
        /// shifts it, and the rest move one edge or corner.
        /// </summary>
        private enum DragMode
        {
            None,
            Move,
            TopLeft,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left
        }

        /// <summary>
        /// Raised directly from the mouse handlers, so each event needs a subscriber before the
        /// selector is made active.
        /// </summary>
        public event SelectionStart AreaSelectionStarted;
        public event SelectionChanged SelectedAreaChanged;
        public event SelectionEnd AreaSelected;

        private PhotoEditor Parent;
        /// <summary>
        /// Chosen on hover and kept for the whole drag, because moves made with the button held do
        /// not recompute it.
        /// </summary>
        private DragMode DrgMode;

        /// <summary>
        /// Set only by a left press while active; it gates the drag work in MouseMove and MouseUp.
        /// </summary>
        private bool MouseDown;
        private bool _Active;
        /// <summary>
        /// Current selection in image box client coordinates; width and height may be negative
        /// during a drag.
        /// </summary>
        private Rectangle SelArea;
        /// <summary>
        /// Clip area for the outline, converted to the screen through the editor rather than the
        /// image box.
        /// </summary>
        private Rectangle _PhotoBounds;
        /// <summary>
        /// Limits for SelArea, in the same client coordinates as SelArea.
        /// </summary>
        private Rectangle _ImageBounds;
        /// <summary>
        /// Mouse position at the previous event, so each move applies only the step made since
        /// then.
        /// </summary>
        private Point MStartPos;
        /// <summary>
        /// True while an outline from this drag is on screen and must be erased before the next one
        /// is drawn.
        /// </summary>
        private bool Drawn;

        /// <summary>
        /// Hooks the image box mouse events; while inactive they only update the cursor, which then
        /// stays a cross.
        /// </summary>
        public AreaSelector(PhotoEditor parent)
        {
            Parent = parent;
            SelArea = new Rectangle();
            MStartPos = new Point();

            Parent.PbImage.MouseDown += Parent_MouseDown;
            Parent.PbImage.MouseUp += Parent_MouseUp;
            Parent.PbImage.MouseMove += Parent_MouseMove;
        }

        private void Parent_MouseDown(object sender, MouseEventArgs e)
        {
            if (_Active == false) return;
            if (e.Button == MouseButtons.Left)
            {
                MouseDown = true;
                AreaSelectionStarted();
                // Pressing outside the selection starts a new zero-size one at the cursor;
                // pressing on it keeps it so it can be moved or resized.
                if (DrgMode == DragMode.None)
                {
                    SelArea.X = e.X;
                    SelArea.Y = e.Y;
                    SelArea.Width = 0;
                    SelArea.Height = 0;
                }
                // The first move draws a fresh outline, so nothing is erased on that move.
                Drawn = false;
                MStartPos.X = e.X;
                MStartPos.Y = e.Y;
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click discards the selection and reports the empty rectangle as the
                // final area.
                AreaSelectionStarted();
                SelArea.X = 0;
                SelArea.Y = 0;
                SelArea.Width = 0;
                SelArea.Height = 0;
                AreaSelected(SelArea);
            }
        }

        private void Parent_MouseUp(object sender, MouseEventArgs e)
        {
            if (MouseDown == true)
            {
                MouseDown = false;
                // Turns a selection dragged up or left into a positive width and height before it
                // is reported.
                NormalizeSelArea();
                AreaSelected(SelArea);
            }
        }

        private void Parent_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseDown == false)
            {
                // Only hovering updates the drag mode and the cursor.
                DrgMode = GetCurrentDragMode(e.X, e.Y);
                SetCursor();
                return;
            }
            if (Drawn == true)
            {
                // Erases the previous outline: drawing the same reversible lines again restores
                // the screen, so this must run before SelArea changes.
                DrawReversibleRectangle();
            }
            // Step since the last event; for example, a previous position of (100,100) and a
            // current one of (80,90) give -20 and -10.
            int xOff = e.X - MStartPos.X;
            int yOff = e.Y - MStartPos.Y;
            switch (DrgMode)
            {
                // New selection: the far corner follows the mouse, so width or height become
                // negative when dragging up or left from the start point.
                case DragMode.None:
                    SelArea.Width += xOff;
                    SelArea.Height += yOff;
                    break;
                // Shifting keeps the size and pushes the rectangle back inside ImageBounds on each
                // side it has crossed.
                case DragMode.Move:
                    SelArea.Offset(xOff, yOff);
                    if (SelArea.X < _ImageBounds.X)
                        SelArea.X = _ImageBounds.X;
                    if (SelArea.Y < _ImageBounds.Y)
                        SelArea.Y = _ImageBounds.Y;
                    if (SelArea.Right > _ImageBounds.Right)
                        SelArea.X = _ImageBounds.Right - SelArea.Width;
                    if (SelArea.Bottom > _ImageBounds.Bottom)
                        SelArea.Y = _ImageBounds.Bottom - SelArea.Height;
                    break;
                // Moving the origin by the step while shrinking the size by the same step keeps
                // the opposite edges fixed; X=50, Width=100 and xOff=10 give X=60, Width=90, with
                // Right still at 150.
                case DragMode.TopLeft:
                    // moving the x-axis for everything that's not to the left
                    // makes decreasing movement faster
                    SelArea.X += xOff;
                    SelArea.Width -= xOff;
                    // same as above
                    SelArea.Y += yOff;
                    SelArea.Height -= yOff;
                    break;
                case DragMode.Top:
                    SelArea.Y += yOff;
                    SelArea.Height -= yOff;
                    break;
                // The top edge moves with the origin, while the right edge only changes the width.
                case DragMode.TopRight:
                    // opposite as the TopLeft
                    SelArea.Y += yOff;
                    SelArea.Height -= yOff;
                    SelArea.Width += xOff;
                    break;
                case DragMode.Right:
                    SelArea.Width += xOff;
                    break;
                case DragMode.BottomRight:
                    SelArea.Width += xOff;
                    SelArea.Height += yOff;
                    break;
                case DragMode.Bottom:
                    SelArea.Height += yOff;
                    break;
                case DragMode.BottomLeft:
                    // opposite as the TopLeft
                    SelArea.X += xOff;
                    SelArea.Width -= xOff;
                    SelArea.Height += yOff;
                    break;
                case DragMode.Left:
                    // opposite as the TopLeft
                    SelArea.X += xOff;
                    SelArea.Width -= xOff;
                    break;
            }
            // Clamping comes before drawing so the outline and the reported area match the stored
            // rectangle.
            CheckBounds();
            DrawReversibleRectangle();
            SelectedAreaChanged(SelectedArea);
            // Updating the start point makes the next step relative to this position rather than
            // to the press.
            MStartPos.X = e.X;
            MStartPos.Y = e.Y;
        }

        /// <summary>
        /// Draws the outline as reversible lines in screen coordinates, so two calls with the same
        /// SelArea leave the screen as it was.
        /// </summary>
        private void DrawReversibleRectangle()
        {
            // convert client coordinates to screen
            Rectangle screenSel = Parent.PbImage.RectangleToScreen(SelArea);
            Rectangle screenBounds = Parent.RectangleToScreen(_PhotoBounds);
            // left, top, right and bottom-limits
            int l = screenSel.Left;
            int t = screenSel.Top;
            int r = screenSel.Right;
            int b = screenSel.Bottom;
            // four flags that are used to draw particular sides of the
            // rectangle only if they should be drawn
            bool pd_top = true, pd_right = true, pd_bottom = true, pd_left = true;

            int temp;
            // A negative width or height from an up or left drag is swapped into ordered edges
            // before clipping.
            if (screenSel.Width < 0)
            {
                temp = l;
                l = r;
                r = temp;
            }
            if (screenSel.Height < 0)
            {
                temp = t;
                t = b;
                b = temp;
            }

            // A side beyond the photo area is pulled back to its border and left undrawn, so only
            // the visible part of the outline appears.
            if (l < screenBounds.Left)
            {
                l = screenBounds.Left;
                pd_left = false;
            }
            if (r > screenBounds.Right)
            {
                r = screenBounds.Right;
                pd_right = false;
            }
            if (t < screenBounds.Top)
            {
                t = screenBounds.Top;
                pd_top = false;
            }
            if (b > screenBounds.Bottom)
            {
                b = screenBounds.Bottom;
                pd_bottom = false;
            }

            Color rectCol = Color.Gray;

            if (pd_top)
                ControlPaint.DrawReversibleLine(new Point(l, t), new
                    Point(r, t), rectCol);
            if (pd_right)
                ControlPaint.DrawReversibleLine(new Point(r, t), new
                    Point(r, b), rectCol);
            if (pd_bottom)
                ControlPaint.DrawReversibleLine(new Point(l, b), new
                    Point(r, b), rectCol);
            if (pd_left)
                ControlPaint.DrawReversibleLine(new Point(l, t), new
                    Point(l, b), rectCol);
            Drawn = true;
        }

        /// <summary>
        /// Example: X=100 and Width=-20 become Width=20 and X=80, the same area with a positive
        /// size.
        /// </summary>
        private void NormalizeSelArea()
        {
            if (SelArea.Width < 0)
            {
                SelArea.Width *= -1;
                SelArea.X = SelArea.X - SelArea.Width;
            }

            if (SelArea.Height < 0)
            {
                SelArea.Height *= -1;
                SelArea.Y = SelArea.Y - SelArea.Height;
            }
        }

        /// <summary>
        /// Returns the current DragMode
        /// </summary>
        private DragMode GetCurrentDragMode(int x, int y)
        {
            // Points outside the selection mean a new selection; this includes the right and
            // bottom edge lines, which Contains excludes.
            if (SelArea.Contains(x, y) == false)
                return DragMode.None;

            // Corners win over edges: a point is a corner when its horizontal plus vertical
            // distance is under 5. With Left=50 and Top=50, the point (52,52) gives 4 and is
            // TopLeft, while (52,53) gives 5 and falls through to Top.
            if (Math.Abs(x - SelArea.Left) + Math.Abs(y - SelArea.Top) < 5)
                return DragMode.TopLeft;
            if (Math.Abs(x - SelArea.Right) + Math.Abs(y - SelArea.Top) < 5)
                return DragMode.TopRight;
            if (Math.Abs(x - SelArea.Left) + Math.Abs(y - SelArea.Bottom) < 5)
                return DragMode.BottomLeft;
            if (Math.Abs(x - SelArea.Right) + Math.Abs(y - SelArea.Bottom) < 5)
                return DragMode.BottomRight;

            // Edges match within 5 pixels, top and bottom before left and right, so a point near
            // both a horizontal and a vertical edge picks the horizontal one.
            if (Math.Abs(y - SelArea.Top) < 5)
                return DragMode.Top;
            if (Math.Abs(y - SelArea.Bottom) < 5)
                return DragMode.Bottom;
            if (Math.Abs(x - SelArea.Left) < 5)
                return DragMode.Left;
            if (Math.Abs(x - SelArea.Right) < 5)
                return DragMode.Right;

            // Any point deeper inside moves the whole selection.
            return DragMode.Move;
        }

        private void SetCursor()
        {
            // An inactive selector shows the cross cursor whatever the hover mode is.
            if (_Active == false)
            {
                Parent.Cursor = Cursors.Cross;
                return;
            }
            
            switch (DrgMode)
            {
                case DragMode.None:
                    Parent.Cursor = Cursors.Cross;
                    break;
                case DragMode.Move:
                    Parent.Cursor = Cursors.SizeAll;
                    break;
                case DragMode.TopLeft:
                    Parent.Cursor = Cursors.SizeNWSE;
                    break;
                case DragMode.Top:
                    Parent.Cursor = Cursors.SizeNS;
                    break;
                case DragMode.TopRight:
                    Parent.Cursor = Cursors.SizeNESW;
                    break;
                case DragMode.Right:
                    Parent.Cursor = Cursors.SizeWE;
                    break;
                case DragMode.BottomRight:
                    Parent.Cursor = Cursors.SizeNWSE;
                    break;
                case DragMode.Bottom:
                    Parent.Cursor = Cursors.SizeNS;
                    break;
                case DragMode.BottomLeft:
                    Parent.Cursor = Cursors.SizeNESW;
                    break;
                case DragMode.Left:
                    Parent.Cursor = Cursors.SizeWE;
                    break;
            }
        }

        /// <summary>
        /// Clips SelArea to ImageBounds; an overflow on the left or top shrinks the size by the
        /// amount cut, so the far edge stays where it is.
        /// </summary>
        private void CheckBounds()
        {
            if (SelArea.X < _ImageBounds.X)
            {
                SelArea.Width -= (_ImageBounds.X - SelArea.X);
                SelArea.X = _ImageBounds.X;
            }
            if (SelArea.Y < _ImageBounds.Y)
            {
                SelArea.Height -= (_ImageBounds.Y - SelArea.Y);
                SelArea.Y = _ImageBounds.Y;
            }

            // A positive width limits the right edge to the image: with the image right edge at
            // 210, X=180 and Width=50, Width becomes 30. A negative width limits the left end
            // instead: with ImageBounds.X=10 and X=30, a Width of -40 becomes -20, ending at 10.
            if (SelArea.Width > 0)
            {
                if (SelArea.Width > (_ImageBounds.Right - SelArea.X))
                    SelArea.Width = _ImageBounds.Right - SelArea.X;
            }
            else if (SelArea.Width < (_ImageBounds.X - SelArea.X))
            {
                SelArea.Width = _ImageBounds.X - SelArea.X;
            }

            if (SelArea.Height > 0)
            {
                if (SelArea.Height > (_ImageBounds.Bottom - SelArea.Y))
                    SelArea.Height = _ImageBounds.Bottom - SelArea.Y;
            }
            else if (SelArea.Height < (_ImageBounds.Y - SelArea.Y))
            {
                SelArea.Height = _ImageBounds.Y - SelArea.Y;
            }
        }

        /// <summary>
        /// Takes the bounds of a newly shown image and clears the selection without raising any
        /// event.
        /// </summary>
        public void NewPhoto(Rectangle imageBounds)
        {
            _ImageBounds = imageBounds;
            SelArea.X = 0;
            SelArea.Y = 0;
            SelArea.Width = 0;
            SelArea.Height = 0;
        }

        /// <summary>
        /// Stores the rectangle as given, without clamping or normalising, and reports it as the
        /// final area.
        /// </summary>
        public void SetSelectedArea(Rectangle r)
        {
            SelArea = r;
            AreaSelected(r);
        }

        /// <summary>
        /// Gets or sets the active state of the dragging functionality.
        /// </summary>
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }

        /// <summary>
        /// Gets the SelArea converted to image coordinates.
        /// </summary>
        public Rectangle SelectedArea
        {
            get
            {
                // The clamps below keep the converted rectangle within the width and height of
                // VPOImage; for example, a Right of 805 on an 800-wide image cuts Width by 5.
                Rectangle a = Parent.RectangleToImage(SelArea);
                // Since SelArea has floating point rounding errors.
                if (a.X < 0)
                    a.X = 0;
                if (a.Y < 0)
                    a.Y = 0;
                if (a.Bottom > Parent.VPOImage.Height)
                    a.Height -= a.Bottom - Parent.VPOImage.Height;
                if (a.Right > Parent.VPOImage.Width)
                    a.Width -= a.Right - Parent.VPOImage.Width;
                return a;
            }
        }

        /// <summary>
        /// Gets or sets the rectangle that represents the bounds
        /// of the selection area in relation to the PhotoEditor.
        /// </summary>
        public Rectangle PhotoEditorSelArea
        {
            get { return SelArea; }
            set { SelArea = value; }
        }

        /// <summary>
        /// Get or sets the rectangle that represents the area that
        /// is occupied by the panel holding the PbImage.
        /// </summary>
        public Rectangle PhotoBounds
        {
            get { return _PhotoBounds; }
            set { _PhotoBounds = value; }
        }

        /// <summary>
        /// Gets or sets the rectangle that represents the
        /// area that is occupied by the image.
        /// </summary>
        public Rectangle ImageBounds
        {
            get { return _ImageBounds; }
            set { _ImageBounds = value; }
        }
    }
}
