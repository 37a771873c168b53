// Part of the headless host (see Program.cs): a view's platform handler with no screen. It lays a
// layout out as a platform handler does, through the layout's own measure and arrange, gives the
// children it lays out handlers of the same kind, and carries the context whose animation manager
// animations use, ticking on the UI thread.
using Microsoft.Maui.Animations;

namespace HeadlessHost;

public sealed class HeadlessHandler(IMauiContext context) : IViewHandler
{
    public IMauiContext? MauiContext { get; private set; } = context;
    public IView? VirtualView { get; private set; }
    IElement? IElementHandler.VirtualView => VirtualView;
    public object? PlatformView { get; } = new();
    public object? ContainerView => null;
    public bool HasContainer { get; set; }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = (IView)view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;

    public Size GetDesiredSize(double widthConstraint, double heightConstraint)
    {
        if (VirtualView is not ICrossPlatformLayout layout) return Size.Zero;
        foreach (var child in (VirtualView as Layout)?.Children.OfType<View>() ?? [])
            child.Handler ??= new HeadlessHandler(MauiContext!);
        return layout.CrossPlatformMeasure(widthConstraint, heightConstraint);
    }

    public void PlatformArrange(Rect frame) =>
        (VirtualView as ICrossPlatformLayout)?.CrossPlatformArrange(new Rect(Point.Zero, frame.Size));

    /// <summary>The context of the host's views: an animation manager ticking about 60 times a second on the UI thread.</summary>
    internal static IMauiContext CreateContext(IDispatcher ui) =>
        new MauiContext(new ServiceCollection().AddSingleton<IAnimationManager>(new AnimationManager(new UiTicker(ui))).BuildServiceProvider());

    private sealed class UiTicker(IDispatcher ui) : ITicker
    {
        private IDispatcherTimer? timer;

        public bool IsRunning => timer?.IsRunning == true;
        public bool SystemEnabled => true;
        public int MaxFps { get; set; } = 60;
        public Action? Fire { get; set; }

        public void Start()
        {
            if (timer is null)
            {
                timer = ui.CreateTimer();
                timer.Tick += (_, _) => Fire?.Invoke();
            }
            timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
            timer.Start();
        }

        public void Stop() => timer?.Stop();
    }
}
