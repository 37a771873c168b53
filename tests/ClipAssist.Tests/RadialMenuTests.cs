/*
 * Drives an SfRadialMenu on the app fixture's UI thread by sending press, move and release events
 * straight to its two child views: Children[1], the center button, and Children[0], the ring of
 * items behind it. MakeMenu builds a three-item menu whose second item has a sub-item, and logs
 * every event as a string in the shared events list. Each test then asserts on that list. LayOut
 * stands in for a measure and arrange pass, and must run again after navigation before the ring's
 * children are read. A DispatchProxy canvas records fill paints so the test can check which
 * segment colors get drawn.
 */
using System.Reflection;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.RadialMenu;

namespace ClipAssist.Tests;

/// <summary>The radial menu on the headless host's UI thread, touched through its own touch listeners.</summary>
[Collection("app")]
public class RadialMenuTests(AppFixture app)
{
    /// <summary>
    /// The order of entries matters, since the tests compare the whole list.
    /// </summary>
    readonly List<string> events = [];
    SfRadialMenu menu = null!;

    View Round => (View)menu.Children[1];
    View Rear => (View)menu.Children[0];

    SfRadialMenuItem[] MakeMenu()
    {
        SfRadialMenuItem[] items = [new() { Text = "Copy" }, new() { Text = "More", Items = [new() { Text = "Sub" }] }, new() { Text = "Paste" }];
        app.OnUi(() =>
        {
            menu = new SfRadialMenu { Handler = app.CreateHandler() };
            foreach (var item in items)
            {
                menu.Items!.Add(item);
                item.ItemTapped += (s, _) => events.Add("tapped " + ((SfRadialMenuItem)s!).Text);
            }
            menu.Opened += (_, _) => events.Add("opened");
            menu.Navigated += (_, _) => events.Add("navigated");
            menu.CenterButtonBackTapped += (_, _) => events.Add("back");
            menu.DragBegin += (_, _) => events.Add("drag begin");
            // The logged value is the horizontal distance of the drag. For example, a drag from x
            // 28 to x 58 logs "drag end 30".
            menu.DragEnd += (_, e) => events.Add($"drag end {e.NewValue.X - e.OldValue.X}");
            LayOut();
        });
        return items;
    }

    // The platform's layout pass.
    void LayOut()
    {
        ((IView)menu).Measure(400, 400);
        ((IView)menu).Arrange(new Rect(0, 0, 400, 400));
    }

    /// <summary>
    /// Press and release go to the same point inside one UI call, so the menu reads them as a tap
    /// and not a drag.
    /// </summary>
    void Tap(View view, Point point) => app.OnUi(() =>
    {
        view.SendTouch(PointerActions.Pressed, point);
        view.SendTouch(PointerActions.Released, point);
    });

    [Fact]
    public void The_center_button_opens_the_ring_and_a_touch_on_an_item_taps_it()
    {
        var items = MakeMenu();
        // While the ring is closed, a press where the first item sits is not handled, because
        // SendTouch returns false.
        Assert.False(app.OnUiResult(() => Rear.SendTouch(PointerActions.Pressed, items[0].Frame.Center)));
        Tap(Round, new Point(28, 28));
        Assert.True(menu.IsOpen);
        Assert.Equal(["opened"], events);

        Tap(Rear, items[2].Frame.Center);
        Assert.Equal(["opened", "tapped Paste"], events);

        // Closing pulses the center button and leaves it at its full size.
        Tap(Round, new Point(28, 28));
        Assert.False(menu.IsOpen);
        Assert.Equal(1, Round.Scale);
    }

    public record Fruit(string Name);

    [Fact]
    public void The_ring_follows_its_current_collections_only()
    {
        MakeMenu();
        // Reads the item texts from the ring on the UI thread, in the ring's own order.
        List<string> Ring() => app.OnUiResult(() => ((Layout)Rear).Children.OfType<SfRadialMenuItem>().Select(i => i.Text).ToList());
        var old = menu.Items!;
        app.OnUi(() =>
        {
            // Once Items is replaced, clearing the old collection must not change the ring. Only
            // Cut remains.
            menu.Items = [new() { Text = "Cut" }];
            old.Clear();
        });
        Assert.Equal(["Cut"], Ring());
        // Items is set to null before the ItemsSource case, so that case starts with no Items set.
        app.OnUi(() => menu.Items = null);

        System.Collections.ObjectModel.ObservableCollection<object> first = [new Fruit("Apple")], second = [new Fruit("Pear"), new Fruit("Plum")];
        app.OnUi(() =>
        {
            menu.DisplayMemberPath = "Name";
            menu.ItemsSource = first;
            // Adding Fig to the replaced source is ignored, and removing Pear from the current one
            // leaves Plum, so the ring shows only ["Plum"].
            menu.ItemsSource = second;
            first.Add(new Fruit("Fig"));
            second.RemoveAt(0);
        });
        Assert.Equal(["Plum"], Ring());
    }

    [Fact]
    public void An_item_with_items_navigates_into_them_and_the_back_button_returns()
    {
        var items = MakeMenu();
        Tap(Round, new Point(28, 28));
        Tap(Rear, items[1].Frame.Center);
        // Navigation swaps the ring, so the new one is laid out before its children are read. The
        // pattern check returns an empty list if Children[0] isn't a Layout.
        app.OnUi(LayOut);
        Assert.Equal(["Sub"], app.OnUiResult(() => menu.Children[0] is Layout rear ? rear.Children.OfType<SfRadialMenuItem>().Select(i => i.Text).ToList() : []));

        Tap(Round, new Point(28, 28));
        app.OnUi(LayOut);
        // A tap on the center button while inside a sub-menu goes back, which raises back and then
        // a second navigated, and the menu stays open.
        Assert.Equal(["opened", "tapped More", "navigated", "back", "navigated"], events);
        Assert.Equal(["Copy", "More", "Paste"], ((Layout)Rear).Children.OfType<SfRadialMenuItem>().Select(i => i.Text));
        Assert.True(menu.IsOpen);
    }

    // A platform's canvas, recording the paint each fill is set to.
    public class FillRecorder : DispatchProxy
    {
        public List<Paint?> Fills { get; } = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == nameof(ICanvas.SetFillPaint)) Fills.Add((Paint?)args![0]);
            // A call that returns a value type gets a default instance, because a null can't be
            // turned into that result. Void and reference-typed calls get null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    [Fact]
    public void Segments_are_painted_in_the_rim_color_unless_an_item_has_a_background_of_its_own()
    {
        var items = MakeMenu();
        var canvas = DispatchProxy.Create<ICanvas, FillRecorder>();
        app.OnUi(() =>
        {
            menu.RimColor = Colors.Orange;
            items[2].BackgroundColor = Colors.Navy;
            ((IDrawable)Rear).Draw(canvas, new RectF(0, 0, 400, 400));
        });
        // The assertion expects exactly three fills, one per item in order. Only the third item
        // has its own background, so it gets Navy and the other two get RimColor.
        Assert.Equal([Colors.Orange, Colors.Orange, Colors.Navy], ((FillRecorder)(object)canvas).Fills.Select(f => (f as SolidPaint)?.Color));
    }

    [Fact]
    public void A_drag_of_the_center_button_raises_drag_begin_and_end()
    {
        MakeMenu();
        app.OnUi(() =>
        {
            Round.SendTouch(PointerActions.Pressed, new Point(28, 28));
            Round.SendTouch(PointerActions.Moved, new Point(58, 28));
            Round.SendTouch(PointerActions.Released, new Point(58, 28));
        });
        // A move between press and release makes the gesture a drag, so the menu does not open.
        Assert.Equal(["drag begin", "drag end 30"], events);
        Assert.False(menu.IsOpen);
    }
}
