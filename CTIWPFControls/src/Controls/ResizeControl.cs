/*
 * Lets the user resize this control by dragging eight grip rectangles from its template. Pressing
 * a grip captures the mouse and stores a per-grip reference in _origin through GetOrigin. Each
 * move while captured passes the pointer to SetDimensions, which derives a new Width and/or Height
 * and clamps it to the limits; _origin is then refreshed so the next move measures from this one.
 * The _middleTop and _topRight grips also shift the offsets of the main view model's custom
 * balloon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using NorreVio.ViewModel;

namespace CTIWPFControls.Controls
{
	public class ResizeControl : UserControl
	{
		private Control _resizableControl;
		private Rectangle _topLeft;
		private Rectangle _middleTop;
		private Rectangle _topRight;
		private Rectangle _middleRight;
		private Rectangle _bottomRight;
		private Rectangle _middleBottom;
		private Rectangle _bottomLeft;
		private Rectangle _middleLeft;
		private Point _origin = new Point();

		static ResizeControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeControl), new FrameworkPropertyMetadata(typeof(ResizeControl)));
		}

		public ResizeControl()
		{

		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A missing element yields null, while an element that is not a Control makes the cast
			// throw.
			_resizableControl = (Control)this.Template.FindName("resizable", this);

			_topLeft = GetRectangle("n");
			_middleTop = GetRectangle("m");
			_topRight = GetRectangle("o");
			_middleRight = GetRectangle("q");
			_bottomRight = GetRectangle("s");
			_middleBottom = GetRectangle("r");
			_bottomLeft = GetRectangle("p");
			_middleLeft = GetRectangle("l");
		}

		/// <summary>
		/// Grips missing from the template return null and get no handlers. Releasing the left
		/// button ends the capture, so later moves stop resizing.
		/// </summary>
		private Rectangle GetRectangle(string name)
		{
			Rectangle rect = this.Template.FindName(name, this) as Rectangle;
			if (rect != null)
			{
				rect.MouseLeftButtonDown += OnMouseDown;
				rect.MouseLeftButtonUp += (sender, e) => ((Rectangle)sender).ReleaseMouseCapture();
				rect.MouseMove += OnMouseMove;
			}

			return rect;
		}

		/// <summary>
		/// Returns the reference that the matching SetDimensions branch expects: either the pointer
		/// coordinate on an axis, or the distance to the right or bottom edge (Width - X, Height -
		/// Y). An axis the grip ignores stays 0.
		/// </summary>
		private Point GetOrigin(Point p, Rectangle r)
		{
			Point pOrigin = new Point(0, 0);

			if (r == this._topLeft)
			{
				pOrigin.X = p.X;
			}
			else if (r == this._middleTop)
			{
				pOrigin.Y = p.Y;
				pOrigin.X = p.X;
			} // middle-top
			else if (r == this._topRight)
			{
				pOrigin.Y = p.Y;
			}
			else if (r == this._middleRight)
			{
				pOrigin.Y = p.Y;
				pOrigin.X = this.Width - p.X;
			}
			else if (r == this._bottomRight)
			{
				pOrigin.X = this.Width - p.X;
			}
			else if (r == this._middleBottom)
			{
				pOrigin.X = this.Width - p.X;
				pOrigin.Y = this.Height - p.Y;
			}
			else if (r == this._bottomLeft)
			{
				pOrigin.Y = this.Height - p.Y;
			}
			else if (r == this._middleLeft)
			{
				pOrigin.Y = this.Height - p.Y;
				pOrigin.X = p.X;
			}

			return pOrigin;
		}

		private void SetDimensions(Point p, Rectangle r)
		{
			// Zero marks an axis this grip does not change, and the clamping below leaves that
			// dimension alone.
			double newWidth = 0;
			double newHeight = 0;

			if (r == this._topLeft)
			{
				// Width shrinks by the pointer's horizontal movement since the last event: Width
				// 300, previous X 10 and current X 14 give 296.
				newWidth = this.Width - (p.X - _origin.X);
			}
			else if (r == this._middleTop)
			{
				newHeight = this.Height - _origin.Y;

				newWidth = this.Width - _origin.X;

				// The balloon moves only when it already has a positive offset and the new size
				// lies strictly inside the limits.
				if (ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset > 0)
				{
					if (newHeight < this.MaxHeight && newHeight > this.MinHeight)
					{
						ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset = ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset + p.Y;
					}
				}

				if (ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.HorizontalOffset > 0)
				{
					if (newWidth < this.MaxWidth && newWidth > this.MinWidth)
					{
						ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.HorizontalOffset = ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.HorizontalOffset + p.X;
					}
				}
			} // middle-top
			else if (r == this._topRight)
			{
				newHeight = this.Height - p.Y;

				if (ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset > 0)
				{
					if (newHeight <= this.MaxHeight && newHeight > this.MinHeight)
					{
						ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset = ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset + p.Y;
					}
				}
			}
			else if (r == this._middleRight)
			{
				// _origin.X holds the previous distance to the right edge, so the width follows
				// the pointer. With Width 300 and the pointer at 290 the origin is 10; moving the
				// pointer to 300 gives 310.
				newWidth = p.X + _origin.X;
				newHeight = this.Height - (p.Y - _origin.Y);
			}
			else if (r == this._bottomRight)
			{
				newWidth = p.X + _origin.X;
			}
			else if (r == this._middleBottom)
			{
				newHeight = this.Height - _origin.Y;
				newWidth = this.Width - _origin.X;
			}
			else if (r == this._bottomLeft)
			{
				newHeight = p.Y + _origin.Y;
			}
			else if (r == this._middleLeft)
			{
				newWidth = this.Width - (p.X - _origin.X);
				newHeight = p.Y + _origin.Y;
			}

			// Results outside the range are clamped: anything above MaxWidth becomes MaxWidth, and
			// any nonzero value below MinWidth, negative values included, becomes MinWidth. An
			// exact 0 leaves Width untouched.
			if (newWidth >= this.MinWidth)
			{
				if (newWidth <= this.MaxWidth)
				{
					this.Width = newWidth;
				}
				else
				{
					this.Width = this.MaxWidth;
				}
			}
			else
			{
				if (newWidth != 0)
				{
					this.Width = this.MinWidth;
				}
			}

			if (newHeight >= this.MinHeight)
			{
				if (newHeight <= this.MaxHeight)
				{
					this.Height = newHeight;
				}
				else
				{
					this.Height = this.MaxHeight;
				}
			}
			else
			{
				if (newHeight != 0)
				{
					this.Height = this.MinHeight;
				}
			}
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			Rectangle r = (Rectangle)sender;

			this._origin = GetOrigin(e.GetPosition(this), r);
			// Capturing the mouse keeps MouseMove events coming to this rectangle even while the
			// pointer is outside its thin area.
			r.CaptureMouse();
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			Rectangle r = (Rectangle)sender;

			// Only the grip holding capture resizes; middle-top and middle-bottom recompute the
			// origin first so SetDimensions uses the current pointer, the others use the previous one.
			if (r.IsMouseCaptured)
			{
				if (r == this._middleTop || r == this._middleBottom)
				{
					this._origin = GetOrigin(e.GetPosition(this), r);
				}
				SetDimensions(e.GetPosition(this), r);
				this._origin = GetOrigin(e.GetPosition(this), r);
			}
		}
	}
}
