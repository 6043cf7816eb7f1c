/*
 * Shows a capture item's rendered image, zoomed or shrunk to fit, and lets the user set a clip
 * rectangle on it by clicking, dragging or using the keyboard. Setting CaptureItem has its primary
 * child render into an ImageObjects set. RefreshOverlay then copies that image, darkens it outside
 * resizable objects and outlines snap objects. Mouse events run a small state machine in MouseMode
 * (None, Click, Move, Resize, Pan), and every mouse point is converted through _Scale and
 * ImageObjects into image-object coordinates. _Scale is written by OnPaint in shrink mode and by
 * ScaleImage otherwise, so painting and hit-testing stay in step.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Diagnostics;

namespace Solveto.ClickRecorder
{
	/// <summary>
	/// A PictureBox with enhanced mouse processing.
	/// </summary>
	public class CaptureItemPictureBox : PictureBox
	{
		public CaptureItemPictureBox()
		{
			SetStyle(ControlStyles.Selectable, true);	// To receive key events
			TabStop = true;

			// Parent is still null here, so the ShrinkToFit setter skips the scroll reset and only
			// sets Normal size mode, no docking and scale 1.
			ShrinkToFit = false;
			ScaleImage = 1.0;

			// ResizePen is static, so every instance sets the same shared pen.
			ResizePen.DashStyle = DashStyle.Dash;
		}

		public CaptureItemPictureBox(CaptureOptions opt)
			: this()
		{
			CaptureOptions = opt;
		}

		protected MainForm MainForm
		{
			// The cast throws if the hosting form is not a MainForm; outside any form it yields
			// null.
			get { return (MainForm)FindForm(); }
		}

		//==========================================================
		#region Image Drawing

		/// <summary>
		/// Dispose the image
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The overlay and the ImageObjects set are released only on explicit disposal,
				// before the base PictureBox disposes.
				DisposeImge();
			}
			base.Dispose(disposing);
		}

		private CaptureItem _captureItem;		// CaptureItem to be rendered
		/// <summary>
		/// This item does the rendering; it falls back to the CaptureItem itself when no primary
		/// child is found.
		/// </summary>
		private CaptureItem PrimaryChildItem;	// A primary child of the CaptureItem
		/// <summary>
		/// Clip edits go through this; when the primary child is not a CaptureTargetItem they are
		/// silently ignored.
		/// </summary>
		private CaptureTargetItem ControlItem;		// The same as above, but may be NULL
		public CaptureOptions CaptureOptions;	// Rendering options
		/// <summary>
		/// Holds the rendered base image and the hit-testable objects, and converts between
		/// client-derived and image coordinates.
		/// </summary>
		private ImageObjects ImageObjects;

		/// <summary>
		/// CaptureItem to be rendered
		/// </summary>
		public CaptureItem CaptureItem
		{
			get { return _captureItem; }
			set
			{
				_captureItem = value;

				if (value != null)
				{
					PrimaryChildItem = value.PrimaryChildRecursiveOrSelf;
					if (PrimaryChildItem == null)
						PrimaryChildItem = value;
				}
				else
				{
					PrimaryChildItem = value;
				}

				ControlItem = PrimaryChildItem as CaptureTargetItem;

				// Every assignment, including null or the same item, discards and rebuilds the
				// whole image.
				RefreshImage();
			}
		}

		/// <summary>
		/// Dispose Overlay image.
		/// </summary>
		private void DisposeOverlay()
		{
			if (Image == null)
				return;

			// When Image is the base image owned by ImageObjects, it is left alone so that
			// ImageObjects can dispose it.
			ImageObjects objects = ImageObjects;
			if (objects != null && objects.GetImage() == Image)
				return;

			Image.Dispose();
			Image = null;
		}

		/// <summary>
		/// Dispose Overlay image and binded CaptureControl image.
		/// </summary>
		private void DisposeImge()
		{
			// The overlay goes first, while ImageObjects is still set, so the base-image check
			// above still works. Image is then cleared before objects.Dispose so the control never
			// holds a disposed base image.
			DisposeOverlay();

			ImageObjects objects = ImageObjects;
			if (objects != null)
			{
				ImageObjects = null;
				Image = null;
				objects.Dispose();
			}
		}

		private bool _ShrinkToFit;
		private bool _ShowControls;

		private Matrix GetTransformMatrix(bool fClient)
		{
			ImageObjects objects = ImageObjects;
			// Matrix.Scale then Translate prepend, so the offset is applied before scaling: offset
			// (10,20) and scale 2 map (15,25) to (5,5) and then to (10,10). With fClient false
			// only the translation applies, which suits drawing on the bitmap itself.
			Matrix m = new Matrix();
			if (fClient)
			{
				float scale = (float)_Scale;
				m.Scale(scale, scale);
			}
			Point pt = objects.ImageOffset;
			m.Translate(-pt.X, -pt.Y);
			return m;
		}

		private void ShowError(Exception err)
		{
			MainForm.ShowErrorRes("ImageError", err);
		}

		private void RefreshImage()
		{
			DisposeImge();

			CaptureItem item = _captureItem;
			if (item == null)
				return;

			try
			{
				// Rendering errors go to the form's error display instead of propagating to the
				// caller.
				ImageObjects = new ImageObjects();
				PrimaryChildItem.RenderImages(ImageObjects, CaptureItem.RenderOptions.Editor);
				RefreshOverlay();
			}
			catch (Exception excp)
			{
				ShowError(excp);
			}
		}

		private static Pen GridPen = new Pen(Color.Blue, 1.0F);
		private static Pen ResizePen = new Pen(Color.Black, 1.0F);
		private static Pen RubberBundPen = new Pen(Color.Black, 1.0F);
		/// <summary>
		/// Half-transparent (alpha 128) fill used to dim everything outside a resizable object.
		/// </summary>
		private static Brush DarkenBrush = new SolidBrush(Color.FromArgb(128, 32, 64, 0));

		private static void DrawGrabHandle(Graphics g, int x, int y, int size, bool primary, bool enabled)
		{
			// Centres a square of the given size on (x,y): size 5 gives size2 2, a square from x-2
			// to x+3.
			int size2 = size / 2;
			Rectangle rc = new Rectangle(x - size2, y - size2, size, size);
			ControlPaint.DrawGrabHandle(g, rc, primary, enabled);
		}

		private void DrawGrabHandles(Graphics g, Rectangle rect, bool primary, bool enabled)
		{
			// The nominal 5 pixels is divided by scale so handles stay about 5 screen pixels:
			// scale 2 gives 2, scale 0.5 gives 10.
			int size = (int)(5 / _Scale);
			DrawGrabHandle(g, rect.Left, rect.Top, size, primary, enabled);
			DrawGrabHandle(g, rect.Left, rect.Bottom, size, primary, enabled);
			DrawGrabHandle(g, rect.Right, rect.Top, size, primary, enabled);
			DrawGrabHandle(g, rect.Right, rect.Bottom, size, primary, enabled);
			int x = (rect.Left + rect.Right) / 2;
			int y = (rect.Top + rect.Bottom) / 2;
			DrawGrabHandle(g, x, rect.Top, size, primary, enabled);
			DrawGrabHandle(g, x, rect.Bottom, size, primary, enabled);
			DrawGrabHandle(g, rect.Left, y, size, primary, enabled);
			DrawGrabHandle(g, rect.Right, y, size, primary, enabled);
		}

		private void DrawRectangleWithGrabHandles(Graphics g, Rectangle rect, bool primary, bool enabled)
		{
			g.DrawRectangle(ResizePen, rect);
			DrawGrabHandles(g, rect, primary, enabled);
		}

		private void RefreshOverlay()
		{
			try
			{
				ImageObjects objects = ImageObjects;
				if (objects == null)
				{
					DisposeOverlay();
					return;
				}

				Image img = objects.GetImage();
				if (img == null)
				{
					DisposeOverlay();
					return;
				}

				bool fConvert = false;
				// The drawing target is chosen here: an existing overlay is reused, an indexed
				// image is copied into 32bpp, and anything else is cloned. The base image itself
				// is never drawn on.
				if (Image != null)
				{
					img = Image;
				}
				else if ((img.PixelFormat & PixelFormat.Indexed) == PixelFormat.Indexed)
				{
					// Graphics.FromImage cannot draw on indexed pixel formats, so a blank 32bpp
					// bitmap of the same size is created and the base image is copied in below.
					img = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppRgb);
					fConvert = true;
				}
				else
				{
					img = (Image)img.Clone();
				}

				using (Graphics g = Graphics.FromImage(img))
				{
					if (fConvert)
					{
						g.DrawImageUnscaled(objects.GetImage(), 0, 0);
					}

					// No scale here: object bounds only need the ImageOffset subtracted to land on
					// bitmap pixels.
					using (Matrix m = GetTransformMatrix(false))
						g.Transform = m;

					foreach (ImageObject item in ImageObjects)
					{
						if (item.IsResizable)
						{
							// Darken outside
							Region savedClip = g.Clip;
							// Excluding the object's bounds and then filling the remaining clip
							// area darkens everything except the object. The saved clip is
							// restored so the next object starts unclipped.
							g.ExcludeClip(item.Bounds);
							g.FillRectangle(DarkenBrush, g.ClipBounds);
							g.Clip = savedClip;
							savedClip.Dispose();
						}
						else if (item.IsSnap && ShowControls)
						{
							// Snap line
							g.DrawRectangle(GridPen, item.Bounds);
						}
					}
				}

				Image = img;

				// The status bar shows the target's clip converted to image coordinates, or the
				// whole image when there is no clip.
				MainForm.StatusRectangle = (ControlItem != null && ControlItem.HasClip)
					? objects.ToImage(ControlItem.ClipBounds)
					: new Rectangle(Point.Empty, img.Size);
			}
			catch (Exception excp)
			{
				ShowError(excp);
			}
		}

		/// <summary>
		/// Draw image
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Image == null)
			{
				base.OnPaint(e);
				return;
			}

			Size ClientSize = this.ClientSize;
			Size ImageSize = Image.Size;

			// OnPaint also writes _Scale, which the mouse conversions read afterwards.
			if (_ShrinkToFit)
			{
				// Shrink
				if (ImageSize.Width > ClientSize.Width || ImageSize.Height > ClientSize.Height)
				{
					// Need a shrink

					float xDiff = (float)ClientSize.Width / (float)ImageSize.Width;
					// The smaller ratio wins so the whole image fits with its aspect ratio kept.
					// An 800x600 image in a 400x400 client gives 0.5 and 0.667, so the width fits
					// and the result is 400x300 at scale 0.5.
					float yDiff = (float)ClientSize.Height / (float)ImageSize.Height;

					if (xDiff < yDiff)
					{
						// Fit in width
						ImageSize.Width = ClientSize.Width;
						ImageSize.Height = (int)(ImageSize.Height * xDiff);
						_Scale = xDiff;
					}
					else
					{
						// Fit in height
						ImageSize.Width = (int)(ImageSize.Width * yDiff);
						ImageSize.Height = ClientSize.Height;
						_Scale = yDiff;
					}
				}
				else
				{
					// No need to shring
					_Scale = 1;
				}
			}
			else
			{
				// Zoom
				ImageSize.Width = (int)(ImageSize.Width * _Scale);
				ImageSize.Height = (int)(ImageSize.Height * _Scale);

				// In zoom mode the control resizes to the scaled image, so the scrolling parent's
				// range follows the zoom.
				this.Size = ImageSize;
			}

			Rectangle dstRect = new Rectangle(0, 0, ImageSize.Width, ImageSize.Height);

			Graphics g = e.Graphics;
			// Nearest-neighbour sampling keeps individual pixels sharp when zoomed in.
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.PixelOffsetMode = PixelOffsetMode.None;

			g.DrawImage(Image, dstRect);
		}

		/// <summary>
		/// Kept in image-object coordinates; it is drawn through GetTransformMatrix(true).
		/// </summary>
		private Rectangle _RubberBund;

		private Rectangle RubberBund
		{
			set
			{
				// The band is drawn straight onto the screen, not into the image, so the old band
				// is erased by invalidating its area and painting immediately before the new one
				// is drawn.
				ImageObjects objects = ImageObjects;

				Image image = Image;
				Logging.Assert(image != null, "Image");

				using (Graphics g = CreateGraphics())
				using (Matrix matrixMouse = GetTransformMatrix(true))
				{
					g.PixelOffsetMode = PixelOffsetMode.None;

					g.Transform = matrixMouse;

					if (!_RubberBund.IsEmpty)
					{
						Point[] pts = new Point[2];
						pts[0] = _RubberBund.Location;
						pts[1] = new Point(_RubberBund.Right, _RubberBund.Bottom);
						matrixMouse.TransformPoints(pts);
						// Padding by ceil(scale) covers the pen width at any zoom. At scale 2, an
						// old band at client (10,10)-(50,30) invalidates (8,8)-(54,34).
						int s = (int)Math.Ceiling(_Scale);
						Rectangle rc = Rectangle.FromLTRB(pts[0].X - s, pts[0].Y - s, pts[1].X + s * 2, pts[1].Y + s * 2);
						Invalidate(rc);
						Update();
					}

					_RubberBund = value;

					if (MouseMode == MouseModeValue.Resize)
						MainForm.StatusRectangle = objects.ToImage(value);

					if (_RubberBund.IsEmpty)
						return;

					g.DrawRectangle(RubberBundPen, _RubberBund);
				}
			}
		}

		#endregion
		#region Zooming

		/// <summary>
		/// Scroll if the point is out of window
		/// </summary>
		private void AutoScroll(Point pt)
		{
			// In shrink mode the whole image is visible, so there is nothing to scroll.
			if (_ShrinkToFit)
				return;

			if (pt.X < 0) pt.X = 0;
			if (pt.Y < 0) pt.Y = 0;

			// AutoScrollPosition reads as negative offsets, so subtracting it turns the parent's
			// client area into the visible part of this control. Scrolled 100 right, it reads
			// (-100,0) and the visible area starts at x=100.
			ScrollableControl scroll = (ScrollableControl)Parent;
			Rectangle client = scroll.ClientRectangle;
			Point autopos = scroll.AutoScrollPosition;
			client.Offset(-autopos.X, -autopos.Y);
			if (client.Contains(pt))
				return;

			// The band is cleared first because scrolling would shift its on-screen pixels away
			// from its stored position.
			RubberBund = Rectangle.Empty;

			// Move horizontaly
			if (pt.X > client.Right)
				autopos.X -= 16;
			else if (pt.X < client.Left)
			{
				// Each mouse move scrolls 16 pixels; scrolling back is clamped at the origin.
				if ((autopos.X += 16) > 0)
					autopos.X = 0;
			}

			// Move verticaly
			if (pt.Y > client.Bottom)
				autopos.Y -= 16;
			else if (pt.Y < client.Top)
			{
				if ((autopos.Y += 16) > 0)
					autopos.Y = 0;
			}

			// Apply it
			autopos.X = -autopos.X;
			// The setter takes positive offsets, the opposite sign of what the getter returned.
			autopos.Y = -autopos.Y;
			scroll.AutoScrollPosition = autopos;

			Update();
		}

		/// <summary>
		/// Display pixels per image pixel.
		/// </summary>
		private double _Scale = 1.0;

		/// <summary>
		/// Shrink image if out of window
		/// </summary>
		public bool ShrinkToFit
		{
			get { return _ShrinkToFit; }
			set
			{
				// Any mode switch returns to the top-left and resets scale to 1; in shrink mode
				// OnPaint then recomputes it from the client size.
				ScrollableControl scroll = (ScrollableControl)Parent;
				if (scroll != null)
					scroll.AutoScrollPosition = new Point(0, 0);

				_ShrinkToFit = value;

				if (_ShrinkToFit)
				{
					SizeMode = PictureBoxSizeMode.StretchImage;
					this.Dock = DockStyle.Fill;
				}
				else
				{
					SizeMode = PictureBoxSizeMode.Normal;
					this.Dock = DockStyle.None;
				}

				_Scale = 1.0;
			}
		}

		/// <summary>
		/// Get/Set the scale of the image
		/// </summary>
		public double ScaleImage
		{
			get { return _Scale; }
			set
			{
				// Leaving shrink mode must come first, because that setter resets _Scale to 1 and
				// would overwrite the new value.
				ShrinkToFit = false;
				_Scale = value;
				Invalidate();
			}
		}

		public bool ShowControls
		{
			get { return _ShowControls; }
			set
			{
				_ShowControls = value;
				// Snap outlines are baked into the overlay only while this is set, so the image is
				// rebuilt.
				RefreshImage();
			}
		}

		#endregion
		#region Mouse processing

		/// <summary>
		/// Click means pressed but not yet moved past the system drag size, Move and Resize are
		/// active drags, and Pan lasts while Space is held.
		/// </summary>
		private enum MouseModeValue
		{
			None,
			Pan,
			Click,
			Move,	// to move
			Resize,	// to reisze
		};

		/// <summary>
		/// A click on an unfocused control only focuses it; OnMouseUp selects an object only when
		/// the control already had focus.
		/// </summary>
		private bool WasFocusedOnMouseDown;
		/// <summary>
		/// Press position in client pixels, used to measure drag distance and move offsets.
		/// </summary>
		private MouseEventArgs LastMouseDown;
		/// <summary>
		/// The same press, converted to image-object coordinates and snapped.
		/// </summary>
		private Point MouseDownPoint;
		private MouseModeValue MouseMode;
		/// <summary>
		/// Object under the press, or null over empty image.
		/// </summary>
		private ImageObject MouseDownObject;

		/// <summary>
		/// Convert the mouse point to the original image coordinate.
		/// </summary>
		private Point GetImagePoint(MouseEventArgs e)
		{
			ImageObjects objects = ImageObjects;
			Debug.Assert(objects != null, "ImageObjects");

			Point pt;
			int size = 4;

			// To image coordinate
			pt = new Point((int)(e.X / _Scale), (int)(e.Y / _Scale));
			size = (int)(size / _Scale);
			objects.FromImage(ref pt);

			// Holding Ctrl skips snapping.
			if ((Control.ModifierKeys & Keys.Control) != 0)
				return pt;

			return objects.Snap(pt, size);
		}

		private void StartDrag(MouseEventArgs e)
		{
			if (Image == null)
				return;
			if (_captureItem == null)
				return;

			ImageObject target = MouseDownObject;
			// Empty space or an object that cannot move starts a rectangle draw; a movable object
			// starts a move.
			if (target == null || !target.IsMovable)
			{
				MouseMode = MouseModeValue.Resize;
				MainForm.StatusHelpTextResName = "StatusHelpResize";
			}
			else
			{
				MouseMode = MouseModeValue.Move;
			}
			Focus();
		}

		private void DrawDrag(MouseEventArgs e)
		{
			// Scroll if it is out of window
			AutoScroll(new Point(e.X, e.Y));

			Point pt = GetImagePoint(e);
			ImageObject target = MouseDownObject;

			switch (MouseMode)
			{
			case MouseModeValue.Move:
				Logging.Assert(target != null && target.IsMovable, "target.IsMovable");

				RubberBund = Rectangle.Empty;

				Point ptMove = new Point(e.X - LastMouseDown.X, e.Y - LastMouseDown.Y);

				// The offset is measured from the original press, not from the last move, and
				// converted to image pixels: 20 client pixels at scale 2 becomes 10.
				ptMove.X = (int)(ptMove.X / _Scale);
				ptMove.Y = (int)(ptMove.Y / _Scale);

				Graphics g = CreateGraphics();
				try
				{
					using (Matrix m = GetTransformMatrix(true))
						g.Transform = m;
					target.MoveFromOriginal(g, ptMove.X, ptMove.Y);
					// The field is written, not the property, so nothing is erased or drawn; it
					// keeps the moved bounds for EndDrag to commit.
					_RubberBund = target.Bounds;
					_RubberBund.Offset(ptMove);

					Size mouseSize = SystemInformation.CursorSize;
					mouseSize.Width = (int)(mouseSize.Width / _Scale);
					mouseSize.Height = (int)(mouseSize.Height / _Scale);
				}
				finally
				{
					g.Dispose();
				}
				break;

			case MouseModeValue.Resize:
				ImageUserAreaObject obj = (MouseDownObject as ImageUserAreaObject);
				// A user-area object builds the rectangle from its own anchor; otherwise the
				// rectangle spans the press and current points in either order.
				RubberBund = (obj != null) ? obj.MakeRectangle(pt)
					: DrawingHelper.RectangleFromLTRBAnyOrder(MouseDownPoint.X, MouseDownPoint.Y, pt.X, pt.Y);
				break;

			default:
				Logging.Fail("Invalid MouseMode: " + MouseMode);
				break;
			}
		}

		private void SetUserArea(Rectangle rect)
		{
			// If target exists but not selectable, do nothing
			if (MouseDownObject != null && !MouseDownObject.IsSelectable)
				return;

			if (ControlItem == null)
				return;

			ControlItem.ClipBounds = rect;
			MainForm.OnSelectedItemChanged();
		}

		private void MoveUserArea(int dx, int dy, int dw, int dh)
		{
			CaptureTargetItem item = ControlItem;
			if (item == null)
				return;

			Rectangle rc = item.ClipBounds;
			rc.X += dx;
			rc.Y += dy;
			// Width and height deltas change the size while X and Y stay fixed.
			rc.Width += dw;
			rc.Height += dh;
			item.ClipBounds = rc;

			MainForm.OnSelectedItemChanged();
		}

		private void MoveUserArea(int dx, int dy, bool fSize)
		{
			// Shift resizes and a plain arrow key moves: Shift+Right adds 1 to width, Right alone
			// adds 1 to X.
			if (fSize)
				MoveUserArea(0, 0, dx, dy);
			else
				MoveUserArea(dx, dy, 0, 0);
		}

		private void EndDrag(MouseEventArgs e)
		{
			// With a mouse event, the last position is drawn and the band committed as the clip;
			// CancelDrag passes null to skip the commit.
			if (e != null)
			{
				DrawDrag(e);
				SetUserArea(_RubberBund);
			}

			MouseMode = MouseModeValue.None;

			LastMouseDown = null;
			MouseDownObject = null;
			RubberBund = Rectangle.Empty;

			// Rebuilding redraws the overlay from the item, so it shows the committed or restored
			// state.
			RefreshImage();

			MainForm.StatusHelpTextResName = null;
		}

		private void CancelDrag()
		{
			switch (MouseMode)
			{
			case MouseModeValue.Move:
				ImageObject target = MouseDownObject;
				// Offset 0 returns a moved object to its original place before the shared Resize
				// path ends the drag; other modes ignore Escape.
				if (target != null && target.IsMovable)
					target.MoveFromOriginal(null, 0, 0);
				goto case MouseModeValue.Resize;

			case MouseModeValue.Resize:
				EndDrag(null);
				break;
			}
		}

		#region Mouse Events

		/// <summary>
		/// Mouse capture and so on.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// No rendered objects means nothing to hit-test.
			if (ImageObjects == null)
				return;

			WasFocusedOnMouseDown = Focused;
			if (!WasFocusedOnMouseDown)
				Focus();

			LastMouseDown = e;
			MouseDownPoint = GetImagePoint(e);

			// While panning, the press only records the anchor point that OnMouseMove scrolls
			// against.
			if (MouseMode == MouseModeValue.Pan)
				return; // Panning

			if (MouseMode != MouseModeValue.None)
			{
				// A second press during a drag cancels that drag instead of starting a new one.
				Logging.Fail("MouseDown in a row: " + MouseMode);
				CancelDrag();
				return;
			}

			ImageObject target = ImageObjects.Find(MouseDownPoint);
			MouseDownObject = target;

			Cursor = (target != null) ? target.Cursor : Cursors.Cross;
			Cursor.Current = Cursor;

			MouseMode = MouseModeValue.Click;
		}

		/// <summary>
		/// Drag the object.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			switch (MouseMode)
			{
			case MouseModeValue.None:
				if (ImageObjects == null)
					return;

				// When idle, the cursor follows whatever object is under the mouse.
				Point pt = GetImagePoint(e);
				ImageObject target = ImageObjects.Find(pt);
				Cursor = (target != null) ? target.Cursor : Cursors.Cross;
				break;

			case MouseModeValue.Pan:
				if (LastMouseDown == null)
					return;

				Point MovePoint = GetImagePoint(e);
				Point diff = MovePoint - new Size(MouseDownPoint);
				if (diff.IsEmpty)
					return;

				ScrollableControl scroll = (ScrollableControl)Parent;
				Point autopos = scroll.AutoScrollPosition;
				// The new positive offset is the current offset minus the image-space movement:
				// scrolled 100 with a diff of +10 gives 90, so the content follows the mouse.
				autopos.X = -(autopos.X + diff.X);
				autopos.Y = -(autopos.Y + diff.Y);
				scroll.AutoScrollPosition = autopos;
				Update();
				break;

			case MouseModeValue.Click:
				Point ptMove = new Point(e.X - LastMouseDown.X, e.Y - LastMouseDown.Y);
				Size drag = SystemInformation.DragSize;

				// A drag starts only once movement reaches the system drag size in either
				// direction on either axis.
				if (ptMove.X >= drag.Width || ptMove.X <= -drag.Width
					|| ptMove.Y >= drag.Height || ptMove.Y <= -drag.Height)
				{
					StartDrag(e);
					DrawDrag(e);
				}
				break;

			case MouseModeValue.Move:
			case MouseModeValue.Resize:
				DrawDrag(e);
				break;

			default:
				Logging.Fail("Invalid MouseMode: " + MouseMode);
				break;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			switch (MouseMode)
			{
			case MouseModeValue.Click:
				if (WasFocusedOnMouseDown && CaptureItem != null)
				{
					ImageObject target = MouseDownObject;
					// A plain click selects the clicked object's bounds as the clip, or an empty
					// rectangle over empty image.
					SetUserArea((target != null) ? target.Bounds : Rectangle.Empty);
					RefreshImage();
				}
				MouseMode = MouseModeValue.None;
				break;

			case MouseModeValue.Move:
			case MouseModeValue.Resize:
				EndDrag(e);
				MouseMode = MouseModeValue.None;
				break;

			case MouseModeValue.None:
			case MouseModeValue.Pan:
				break;

			default:
				Logging.Fail("Invalid MouseMode: " + MouseMode);
				MouseMode = MouseModeValue.None;
				break;
			}

			// Cleared so Pan mode ignores mouse moves until the next press.
			LastMouseDown = null;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			switch (e.KeyCode)
			{
			case Keys.Escape:
				CancelDrag();
				break;

			case Keys.Space:
				if (MouseMode != MouseModeValue.None)
					break;
				// Panning starts only when no click or drag is in progress.
				MouseMode = MouseModeValue.Pan;
				Cursor = Cursors.Hand;
				break;

			case Keys.Add:
				if (ShrinkToFit)
				{
					ScaleImage = 1.0;
				}
				else if (ScaleImage < 4.0)
				{
					ScaleImage = ScaleImage * 2.0;
				}
				break;

			case Keys.Subtract:
				if (ShrinkToFit)
				{
					// already shrinked, do nothing
				}
				else if (ScaleImage <= 1.0)
				{
					// Zooming out halves the scale down to 1; below that it switches to
					// shrink-to-fit.
					ShrinkToFit = true;
				}
				else
				{
					ScaleImage = ScaleImage / 2.0;
				}
				break;

			// Move x,y,w,h
			case Keys.Left: MoveUserArea(-1, 0, e.Shift); break;
			// Arrow keys nudge the clip by one image pixel; with Shift they change its size
			// instead.
			case Keys.Right: MoveUserArea(+1, 0, e.Shift); break;
			case Keys.Up: MoveUserArea(0, -1, e.Shift); break;
			case Keys.Down: MoveUserArea(0, +1, e.Shift); break;

			case Keys.Next:
			case Keys.Prior:
			case Keys.Home:
			case Keys.End:
			case Keys.Separator:
				// These keys are consumed here with no effect.
				break;
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);

			switch (e.KeyCode)
			{
			case Keys.Space:
				// Releasing Space ends panning only if it is still active, and restores the cross
				// cursor.
				if (MouseMode == MouseModeValue.Pan)
				{
					MouseMode = MouseModeValue.None;
					Cursor = Cursors.Cross;
				}
				break;
			}
		}

		#endregion
		#endregion
	}
}
