using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Graphics;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.RadialMenu
{
	/// <summary>
	/// The center button: it opens and closes the ring (its rear view), goes back from a sub menu,
	/// and moves the menu when dragged.
	/// </summary>
	internal class RoundButtonView : SfView, ITouchListener
	{
		#region Fields

		/// <summary>
		/// A press that moves further than this is a drag, not a tap.
		/// </summary>
		private const double dragThreshold = 10;
		private readonly SfRadialMenu radialMenu;
		internal RearView? rearView;
		internal TextDrawingHelper textHelper = new TextDrawingHelper();
		/// <summary>
		/// True at the top level; false inside a sub menu, where the button shows its back text or view.
		/// </summary>
		internal bool showCenterButton = true;
		private Point pressPoint;
		private bool isPressed, isDragging;

		#endregion

		public RoundButtonView(SfRadialMenu radialMenu)
		{
			this.radialMenu = radialMenu;
			DrawingOrder = DrawingOrder.BelowContent;
			// The ring starts closed; opening scales it up.
			rearView = new RearView(radialMenu, this) { Scale = 0 };
			InitializeCircularRearView();
			this.AddTouchListener(this);
		}

		#region Methods

		/// <summary>
		/// Puts the rear view first among the menu's children, under the button.
		/// </summary>
		internal void InitializeCircularRearView()
		{
			if (rearView == null)
				return;
			radialMenu.circularRearView = rearView;
			if (!radialMenu.Children.Contains(rearView))
				radialMenu.Children.Insert(0, rearView);
		}

		internal void UpdateCenterView(View? oldView, View? newView)
		{
			if (oldView != null)
				Children.Remove(oldView);
			RemoveAndAddViews();
		}

		/// <summary>
		/// Shows the center view at the top level and the back view inside a sub menu.
		/// </summary>
		internal void RemoveAndAddViews()
		{
			var shown = showCenterButton ? radialMenu.CenterButtonView : radialMenu.CenterButtonBackView;
			foreach (var view in Children.ToList())
			{
				if (view != shown)
					Children.Remove(view);
			}
			if (shown != null && !Children.Contains(shown))
				Children.Add(shown);
			Invalidate();
		}

		internal void ReverseView()
		{
			showCenterButton = true;
			RemoveAndAddViews();
		}

		internal void Invalidate()
		{
			InvalidateMeasure();
			InvalidateDrawable();
		}

		/// <summary>
		/// Whether a point in the rear view's coordinates lies on this button, which sits at its center.
		/// </summary>
		internal bool IsTouchPointInsideBounds(Point point)
		{
			var center = new Point(radialMenu.actualRearViewRect.Width / 2, radialMenu.actualRearViewRect.Height / 2);
			return point.Distance(center) <= radialMenu.CenterButtonSize / 2;
		}

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			foreach (var child in Children)
				child.Measure(radialMenu.CenterButtonSize, radialMenu.CenterButtonSize);
			return new Size(radialMenu.CenterButtonSize, radialMenu.CenterButtonSize);
		}

		protected override Size ArrangeContent(Rect bounds)
		{
			foreach (var child in Children)
				child.Arrange(new Rect(0, 0, bounds.Width, bounds.Height));
			return bounds.Size;
		}

		protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
		{
			var thickness = (float)radialMenu.CenterButtonStrokeThickness;
			var rect = new RectF(dirtyRect.X + thickness / 2, dirtyRect.Y + thickness / 2, dirtyRect.Width - thickness, dirtyRect.Height - thickness);
			canvas.Alpha = radialMenu.IsEnabled ? 1 : 0.38f;
			canvas.FillColor = radialMenu.CenterButtonBackgroundColor;
			canvas.FillRoundedRectangle(rect, radialMenu.CenterButtonRadius);
			if (thickness > 0)
			{
				canvas.StrokeColor = (radialMenu.CenterButtonStroke as SolidColorBrush)?.Color ?? Colors.Transparent;
				canvas.StrokeSize = thickness;
				canvas.DrawRoundedRectangle(rect, radialMenu.CenterButtonRadius);
			}
			// A center view or back view, when set, shows instead of the text.
			if (Children.Count > 0)
				return;
			var style = showCenterButton
				? new TextStyle(radialMenu.CenterButtonFontFamily, radialMenu.CenterButtonFontSize, radialMenu.CenterButtonFontAttributes, radialMenu.CenterButtonTextColor)
				: new TextStyle(radialMenu.CenterButtonBackFontFamily, radialMenu.CenterButtonBackFontSize, radialMenu.CenterButtonBackFontAttributes, radialMenu.CenterButtonBackTextColor);
			textHelper.DrawText(canvas, showCenterButton ? radialMenu.CenterButtonText : radialMenu.CenterButtonBackText, style, rect);
		}

		/// <summary>
		/// A tap opens or closes the ring, or goes back from a sub menu; a press that moves drags
		/// the menu where dragging is enabled.
		/// </summary>
		public void OnTouch(PointerEventArgs e)
		{
			if (!radialMenu.IsEnabled)
				return;
			switch (e.Action)
			{
				case PointerActions.Pressed:
					isPressed = true;
					isDragging = false;
					pressPoint = e.TouchPoint;
					break;
				case PointerActions.Moved when isPressed && radialMenu.IsDragEnabled:
					if (!isDragging && e.TouchPoint.Distance(pressPoint) > dragThreshold)
					{
						isDragging = true;
						radialMenu.OnDragBegin();
					}
					// The point is in this button's coordinates, and the button follows the drag,
					// so its distance from where the press began is the movement still to make.
					if (isDragging && radialMenu.isDragged)
						radialMenu.UpdateDragPosition(new Point(e.TouchPoint.X - pressPoint.X, e.TouchPoint.Y - pressPoint.Y));
					break;
				case PointerActions.Released when isPressed:
					isPressed = false;
					if (isDragging)
					{
						isDragging = false;
						if (radialMenu.isDragged)
							radialMenu.OnDragEnd();
					}
					else
						OnTapped();
					break;
				case PointerActions.Cancelled:
					isPressed = isDragging = false;
					break;
			}
		}

		private void OnTapped()
		{
			if (!showCenterButton)
			{
				// Navigating is raised before the first animation, so a cancelled back is known here.
				radialMenu.ReverseScaleView();
				if (!radialMenu.isBackCancelled && rearView?.drillDownLevel <= 1)
					ReverseView();
				return;
			}
			radialMenu.IsOpen = !radialMenu.IsOpen;
		}

		#endregion
	}
}
