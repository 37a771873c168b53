// Part of the headless host (see Program.cs): stand-ins for the MAUI Essentials services the
// platform would give (preferences, secure storage, clipboard, share, file picker, app and device
// info), installed through the Essentials' own SetDefault/SetCurrent hooks.
using System.Reflection;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace HeadlessHost;

public sealed class Essentials(TextWriter output)
{
    public MemoryClipboard Clipboard { get; } = new();
    public PathFilePicker FilePicker { get; } = new();

    public void Install()
    {
        // Values live only in memory and are lost when the host exits, unlike MAUI's Preferences,
        // which persist on the device.
        Set(typeof(Preferences), "SetDefault", new MemoryPreferences());
        Set(typeof(SecureStorage), "SetDefault", new MemorySecureStorage());
        Set(typeof(Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard), "SetDefault", Clipboard);
        Set(typeof(Share), "SetDefault", new PrintingShare(output));
        Set(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", FilePicker);
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
    }

    private static void Set(Type service, string hook, object implementation) =>
        service.GetMethod(hook, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
}

public sealed class MemoryPreferences : IPreferences
{
    private readonly Dictionary<string, object?> values = new();

    private static string Key(string key, string? sharedName) => (sharedName ?? "") + "\0" + key;

    public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey(Key(key, sharedName));
    public void Remove(string key, string? sharedName = null) => values.Remove(Key(key, sharedName));
    public void Clear(string? sharedName = null)
    {
        foreach (var k in values.Keys.Where(k => k.StartsWith((sharedName ?? "") + "\0")).ToList()) values.Remove(k);
    }
    /// <summary>
    /// Takes any T, whereas MAUI's Preferences throws for a type it cannot store.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName = null) => values[Key(key, sharedName)] = value;
    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        values.TryGetValue(Key(key, sharedName), out var v) && v is T t ? t : defaultValue;
}

/// <summary>
/// Keeps values as plain strings in memory, with none of the encryption or persistence of the
/// platform's secure storage.
/// </summary>
public sealed class MemorySecureStorage : ISecureStorage
{
    private readonly Dictionary<string, string> values = new();

    public Task<string?> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var v) ? v : null);
    public Task SetAsync(string key, string value) { values[key] = value; return Task.CompletedTask; }
    public bool Remove(string key) => values.Remove(key);
    public void RemoveAll() => values.Clear();
}

public sealed class MemoryClipboard : IClipboard
{
    private string? text;

    public bool HasText => !string.IsNullOrEmpty(text);
    /// <summary>
    /// Raised only by SetTextAsync here, never by a copy made outside the program, which the
    /// platform clipboard would report.
    /// </summary>
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    public Task<string?> GetTextAsync() => Task.FromResult(text);
    public Task SetTextAsync(string? value)
    {
        text = value;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
}

/// <summary>Prints what the share sheet would be given.</summary>
public sealed class PrintingShare(TextWriter output) : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        output.WriteLine($"share ({request.Title}): {request.Text}");
        return Task.CompletedTask;
    }
    public Task RequestAsync(ShareFileRequest request) => Print(request.File?.FullPath ?? "");
    public Task RequestAsync(ShareMultipleFilesRequest request) => Print(string.Join(", ", request.Files?.Select(f => f.FullPath) ?? []));
    private Task Print(string files)
    {
        output.WriteLine("share files: " + files);
        return Task.CompletedTask;
    }
}

/// <summary>Picks the path the <c>file</c> command gave; none before that.</summary>
public sealed class PathFilePicker : IFilePicker
{
    public string? Path { get; set; }

    public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult(Path is null ? null : new FileResult(Path));
    public async Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        await PickAsync(options) is { } file ? [file] : null;
}

public sealed class HostAppInfo : IAppInfo
{
    public string PackageName => "ClipAssist";
    public string Name => "ClipAssist";
    public Version Version => typeof(ClipAssist.App).Assembly.GetName().Version!;
    public string VersionString => Version.ToString();
    public string BuildString => Version.Revision.ToString();
    /// <summary>
    /// Does nothing, where the platform opens the app's settings page.
    /// </summary>
    public void ShowSettingsUI() { }
    /// <summary>
    /// Always Light, whatever the system theme is.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

public sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "headless";
    public string Manufacturer => "";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.Create(OperatingSystem.IsLinux() ? "Linux" : Environment.OSVersion.Platform.ToString());
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Virtual;
}
