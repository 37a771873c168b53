// Stands in for Syncfusion's SfView (Syncfusion.Maui.Core), which NuGet here does not serve: a
// layout whose subclass measures and arranges its children itself (MeasureContent, ArrangeContent)
// and draws itself (OnDraw). Drawing is left to the platform: the view is an IDrawable, and
// InvalidateDrawable asks a handler that draws it to draw again; with no such handler it does nothing.
using Microsoft.Maui.Layouts;

namespace Syncfusion.Maui.Core;

public enum DrawingOrder { NoDraw, BelowContent, AboveContent }

public class SfView : Layout, IDrawable
{
    public DrawingOrder DrawingOrder { get; set; } = DrawingOrder.NoDraw;

    public void InvalidateDrawable() => Handler?.Invoke(nameof(IGraphicsView.Invalidate));

    protected virtual void OnDraw(ICanvas canvas, RectF dirtyRect) { }

    void IDrawable.Draw(ICanvas canvas, RectF dirtyRect) => OnDraw(canvas, dirtyRect);

    /// <summary>Measures the children; the view takes the space it is given, or its largest child's where that is unbounded.</summary>
    protected virtual Size MeasureContent(double widthConstraint, double heightConstraint)
    {
        double width = 0, height = 0;
        foreach (var child in Children)
        {
            var size = child.Measure(widthConstraint, heightConstraint);
            width = Math.Max(width, size.Width);
            height = Math.Max(height, size.Height);
        }
        return new Size(double.IsInfinity(widthConstraint) ? width : widthConstraint,
            double.IsInfinity(heightConstraint) ? height : heightConstraint);
    }

    /// <summary>Places each child at its AbsoluteLayout bounds, at its measured size where those leave it open.</summary>
    protected virtual Size ArrangeContent(Rect bounds)
    {
        foreach (var child in Children)
        {
            var r = child is BindableObject b ? AbsoluteLayout.GetLayoutBounds(b) : new Rect(0, 0, -1, -1);
            child.Arrange(new Rect(bounds.X + r.X, bounds.Y + r.Y,
                r.Width < 0 ? child.DesiredSize.Width : r.Width, r.Height < 0 ? child.DesiredSize.Height : r.Height));
        }
        return bounds.Size;
    }

    protected override ILayoutManager CreateLayoutManager() => new Manager(this);

    private sealed class Manager(SfView view) : ILayoutManager
    {
        public Size Measure(double widthConstraint, double heightConstraint) => view.MeasureContent(widthConstraint, heightConstraint);
        public Size ArrangeChildren(Rect bounds) => view.ArrangeContent(bounds);
    }
}
