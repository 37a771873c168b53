// Part of the headless host (see Program.cs): the one UI thread. Work dispatched to MAUI's
// dispatcher, posted to the SynchronizationContext (so awaits come back here) or raised by a timer
// is queued and run on the thread that reads the commands.
using System.Collections.Concurrent;

namespace HeadlessHost;

public sealed class UiThread : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly TextWriter output;
    private Thread? thread;

    public UiThread(TextWriter output) => this.output = output;

    /// <summary>Makes the calling thread the UI thread.</summary>
    public void Install()
    {
        thread = Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        DispatcherProvider.SetCurrent(this);
    }

    public IDispatcher GetForCurrentThread() => this;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    private int runningTimers;

    /// <summary>
    /// Runs queued work until the UI is idle: nothing queued for a moment, no timer (such as an
    /// animation's) running and <paramref name="busy"/> false (no busy indicator running).
    /// </summary>
    public void RunUntilIdle(Func<bool> busy)
    {
        while (true)
        {
            bool waiting = busy() || runningTimers > 0;
            if (queue.TryTake(out var work, waiting ? 100 : 150)) Run(work);
            else if (!waiting) return;
        }
    }

    private void Run(Action work)
    {
        try { work(); }
        catch (Exception ex) { output.WriteLine("error: " + ex.Message); }
    }

    private sealed class Context(UiThread ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => ui.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!ui.IsDispatchRequired) { d(state); return; }
            using var done = new ManualResetEventSlim();
            ui.Dispatch(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        private System.Threading.Timer? timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            Interlocked.Increment(ref ui.runningTimers);
            timer = new System.Threading.Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            if (timer is null) return;
            timer.Dispose();
            timer = null;
            Interlocked.Decrement(ref ui.runningTimers);
        }
    }
}
