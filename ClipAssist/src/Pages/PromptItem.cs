/*
 * Holds one editable action row: a fixed id, label and built-in text, plus a mutable Text that
 * raises PropertyChanged so bound editors refresh. The icon is chosen from the id, using one table
 * on WinUI and another elsewhere. An id that neither table knows gives an empty icon.
 */
namespace ClipAssist.Pages;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using ClipAssist.Core;
using Microsoft.Maui.Devices;

// One action, editable in its own row.
public sealed class PromptItem(string id, string label, string builtIn, string text) : INotifyPropertyChanged {
    string _text = text;

    // Icons are native WinUI glyphs on Windows; every other platform keeps the emoji.
    public string Icon => DeviceInfo.Platform == DevicePlatform.WinUI ? Glyph(Id) : Emoji(Id);

    public string Id { get; } = id;
    public string Label { get; } = label;
    public string BuiltIn { get; } = builtIn;

    public string Text {
        get => _text;
        // The event fires on every set, even when the new value equals the old one.
        set { _text = value; Changed(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the setter above raises the event
    /// for "Text" without passing the name.
    /// </summary>
    void Changed([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    static string Glyph(string id) => id switch {
        "proofread" => "\uE73E", "rewrite" => "\uE70F", "friendly" => "\uE76E",
        "professional" => "\uE821", "concise" => "\uE8C6", "summary" => "\uE8A5",
        "keypoints" => "\uE8FD", "table" => "\uF0E2", "ask" => "\uE8F2", _ => "",
    };

    static string Emoji(string id) => id switch {
        "proofread" => "✅", "rewrite" => "✏\uFE0F", "friendly" => "😊",
        "professional" => "💼", "concise" => "✂\uFE0F", "summary" => "📄",
        "keypoints" => "📌", "table" => "▦", "ask" => "💬", _ => "",
    };
}
