using ClipAssist.Core;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Core;

namespace ClipAssist;

/// App-wide presentation fixtures. Dark and Light colours come from the same resource keys,
/// with a "Dark" or "Light" suffix picked by the current theme.
public static class Ui
{
    public static bool Dark => Application.Current?.RequestedTheme == AppTheme.Dark;

    /// <summary>
    /// For example, "Ink" resolves to "InkDark" under the dark theme. A missing key or a non-Color
    /// value falls back to gray. Nothing is cached, so the next read follows a theme change.
    /// </summary>
    private static Color ThemeColor(string key)
        => Application.Current?.Resources.TryGetValue(key + (Dark ? "Dark" : "Light"), out var v) == true
            && v is Color col ? col : Colors.Gray;

    public static Color Ink     => ThemeColor("Ink");      // default text
    public static Color Frame   => ThemeColor("Frame");    // hairlines and details
    public static Color Teal    => ThemeColor("Teal");     // the accepted-redline / positive colour
    public static Color RemovedBg => ThemeColor("RemovedBg");
    public static Color RemovedFg => ThemeColor("RemovedFg");
    public static Color AddedBg   => ThemeColor("AddedBg");
    public static Color AddedFg   => ThemeColor("AddedFg");

    /// True when the host is a desktop.
    public static bool Desktop => App.Host.IsDesktop;

    /// <summary>
    /// A null separator splits on any whitespace. Empty or blank text gives 0, and "a  b\n c" gives
    /// 3.
    /// </summary>
    public static int Words(string text)
        => text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    /// Runs work with a busy indicator, surfacing a LiteLlmException's plain-language message inline.
    public static async Task<T?> Busy<T>(SfBusyIndicator spinner, Label error, Func<Task<T>> work,
        params VisualElement[] disable) where T : class
    {
        // Any error from an earlier run is hidden before the work starts.
        error.IsVisible = false;
        spinner.IsRunning = spinner.IsVisible = true;
        foreach (var v in disable) v.IsEnabled = false;
        try
        {
            return await work();
        }
        catch (Exception ex)
        {
            error.Text = ex is LiteLlmException ? ex.Message : "Something went wrong: " + ex.Message;
            error.IsVisible = true;
            // Failure returns null, so callers cannot tell it apart from work that returned null
            // itself.
            return null;
        }
        finally
        {
            // This runs on success and on failure alike, and it enables every listed element
            // afterwards.
            spinner.IsRunning = spinner.IsVisible = false;
            foreach (var v in disable) v.IsEnabled = true;
        }
    }
}
