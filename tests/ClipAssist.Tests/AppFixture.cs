using System.Collections.Concurrent;
using Platform = HeadlessHost.Platform;

namespace ClipAssist.Tests;

/// <summary>
/// The real app on the headless host's UI thread, pointed at the AI server stand-in (which wants
/// the key sk-test) through its own Settings page. One app a process, so its tests run one by one.
/// </summary>
public sealed class AppFixture : IDisposable
{
    private readonly BlockingCollection<string?> commands = new();
    private readonly SemaphoreSlim ready = new(0);
    private readonly StringWriter output = new();
    private readonly Platform platform;

    public AiServerFixture Ai { get; } = new("sk-test");

    public AppFixture()
    {
        Environment.SetEnvironmentVariable("CLIPASSIST_FEEDBACK_URL", Ai.Url);
        platform = new Platform(output);
        new Thread(() => platform.Run(() => { ready.Release(); return commands.Take(); })) { IsBackground = true }.Start();
        ready.Wait();
        Run("click Settings", $"type Server address = {Ai.Url}/v1", "type API key = sk-test", "click Save");
    }

    /// <summary>Carries out the commands, each once the UI is idle, and returns what they printed.</summary>
    public string Run(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (var line in lines)
        {
            commands.Add(line);
            ready.Wait();
        }
        return output.ToString();
    }

    /// <summary>Runs work on the UI thread, as the Windows host calls into a page, waits until the UI is idle and fails on an error there.</summary>
    public void OnUi(Action work)
    {
        platform.Post(work);
        var printed = Run("");
        if (printed.Contains("error: ")) throw new InvalidOperationException(printed);
    }

    public T OnUiResult<T>(Func<T> work)
    {
        T result = default!;
        OnUi(() => result = work());
        return result;
    }

    public Page Top => platform.Top()!;

    public IViewHandler CreateHandler() => platform.CreateHandler();

    public void Dispose()
    {
        commands.Add(null);
        Ai.Dispose();
    }
}

[CollectionDefinition("app")]
public sealed class AppCollection : ICollectionFixture<AppFixture>;
