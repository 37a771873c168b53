// Stands in for Syncfusion's touch listeners (Syncfusion.Maui.Core.Internals), which NuGet here
// does not serve: a view registers listeners, and the platform's touches on that view, in the
// view's own coordinates, reach them through SendTouch.
using System.Runtime.CompilerServices;

namespace Syncfusion.Maui.Core.Internals;

public enum PointerActions { Pressed, Moved, Released, Cancelled }

public class PointerEventArgs(PointerActions action, Point touchPoint) : EventArgs
{
    public PointerActions Action { get; } = action;
    public Point TouchPoint { get; } = touchPoint;
}

public interface ITouchListener
{
    void OnTouch(PointerEventArgs e);
}

public static class TouchListenerExtension
{
    private static readonly ConditionalWeakTable<View, List<ITouchListener>> listeners = new();

    public static void AddTouchListener(this View view, ITouchListener listener)
    {
        var list = listeners.GetOrCreateValue(view);
        if (!list.Contains(listener)) list.Add(listener);
    }

    public static void ClearTouchListeners(this View view) => listeners.Remove(view);

    /// <summary>Delivers a touch on the view to its listeners; false when it has none.</summary>
    public static bool SendTouch(this View view, PointerActions action, Point point)
    {
        if (!listeners.TryGetValue(view, out var list) || list.Count == 0) return false;
        var e = new PointerEventArgs(action, point);
        foreach (var listener in list.ToList()) listener.OnTouch(e);
        return true;
    }
}
