// Part of the headless host (see Program.cs): starts the real program and carries out the typed
// commands on its pages in place of a screen, mouse and keyboard.
using System.Reflection;
using System.Text;
using ClipAssist;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.TabView;

namespace HeadlessHost;

public sealed class Platform
{
    private readonly TextWriter output;
    private readonly UiThread ui;
    private readonly Essentials essentials;
    private Window? window;

    public Platform(TextWriter output)
    {
        this.output = output;
        ui = new UiThread(output);
        essentials = new Essentials(output);
    }

    /// <summary>
    /// Makes the calling thread the UI thread, starts the app, then carries out each command
    /// <paramref name="read"/> gives, once the UI is idle, until it gives null or quit.
    /// </summary>
    public void Run(Func<string?> read)
    {
        ui.Install();
        essentials.Install();
        var mauiApp = MauiProgram.CreateMauiApp();
        var app = (IApplication)mauiApp.Services.GetRequiredService<IApplication>();
        window = (Window)app.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
        Idle();
        while (read() is { } line && line.Trim() != "quit")
        {
            if (line.Trim().Length > 0)
            {
                output.WriteLine("> " + line);
                // Each command is queued on the UI thread, as input would be on a device, so
                // awaits in the page's handlers resume on that thread.
                ui.Dispatch(() => Execute(line.Trim()));
            }
            Idle();
        }
    }

    /// <summary>A platform handler for a view the host shows, with animations that run on the UI thread.</summary>
    public IViewHandler CreateHandler() => new HeadlessHandler(handlerContext ??= HeadlessHandler.CreateContext(ui));

    private IMauiContext? handlerContext;

    /// <summary>Queues work for the UI thread; it runs once the next command (an empty line will do) is read.</summary>
    public void Post(Action work) => ui.Dispatch(work);

    private void Idle() => ui.RunUntilIdle(() => Top() is { } page && All(page).OfType<SfBusyIndicator>().Any(s => s.IsRunning));

    private NavigationPage Nav => (NavigationPage)window!.Page!;

    /// <summary>The page on top: the last modal, else the navigation stack's current page.</summary>
    public Page? Top() => Nav.Navigation.ModalStack.LastOrDefault() ?? Nav.CurrentPage;

    private void Execute(string line)
    {
        var (verb, rest) = line.IndexOf(' ') is var i and > 0 ? (line[..i], line[(i + 1)..].Trim()) : (line, "");
        // "type FIELD = " (nothing after the sign) empties the field.
        var (field, value) = (rest + " ").IndexOf(" = ") is var e and >= 0 ? (rest[..e].Trim(), (rest + " ")[(e + 3)..].TrimEnd(' ')) : (rest, "");
        var page = Top()!;
        switch (verb)
        {
            case "show": Show(page); break;
            case "select":
                App.Session.Set(Unescape(rest), "Headless host", true);
                App.ShowStart();
                break;
            case "type":
                switch (Field(page, field))
                {
                    // The whole text is set in one step, so TextChanged fires once, where typing
                    // on a device raises it for each keystroke.
                    case InputView input: input.Text = Unescape(value); break;
                    case SfComboBox combo: combo.Text = Unescape(value); break;
                    default: Missing("field", field); break;
                }
                break;
            case "enter":
                // Raises Completed as pressing Return in the entry would.
                if (Field(page, field) is Entry entry) entry.SendCompleted(); else Missing("entry", field);
                break;
            case "click":
                if (Visible(page).OfType<Button>().FirstOrDefault(b => b.Text == rest || Glyph(b) + " " + b.Text == rest) is { } button)
                {
                    // A device ignores a tap on a disabled button; here the command prints that
                    // instead and raises no Clicked.
                    if (button.IsEnabled) button.SendClicked(); else output.WriteLine($"{rest} is disabled");
                }
                else Missing("button", rest);
                break;
            case "pick": Pick(page, field, value); break;
            case "toggle": Toggle(page, rest); break;
            case "tab":
                if (Visible(page).OfType<SfTabView>().FirstOrDefault() is { } tabs && tabs.Items.ToList().FindIndex(t => t.Header == rest) is >= 0 and var index)
                    tabs.SelectedIndex = index;
                else Missing("tab", rest);
                break;
            case "rate":
                if (Visible(page).OfType<SfRating>().FirstOrDefault() is { } rating) rating.Value = double.Parse(rest);
                else Missing("rating", "");
                break;
            case "file": essentials.FilePicker.Path = rest; break;
            case "clipboard": output.WriteLine("clipboard: " + essentials.Clipboard.GetTextAsync().Result); break;
            case "copy": essentials.Clipboard.SetTextAsync(Unescape(rest)); break;
            case "back":
                _ = Nav.Navigation.ModalStack.Count > 0 ? Nav.Navigation.PopModalAsync() : Nav.PopAsync();
                break;
            default:
                output.WriteLine("commands: show, select TEXT, type FIELD = TEXT, enter FIELD, click TEXT, pick FIELD = ITEM, toggle LABEL, tab HEADER, rate N, file PATH, clipboard, copy TEXT, back, quit");
                break;
        }
    }

    private static string Unescape(string text) => text.Replace("\\n", "\n");

    private void Missing(string what, string name) => output.WriteLine($"no {what} \"{name}\" on this page");

    // ---- finding controls ----

    private static IEnumerable<Element> Children(Element e) => e switch
    {
        SfTabView tabs => tabs.SelectedIndex < tabs.Items.Count && tabs.Items[tabs.SelectedIndex].Content is { } c ? [tabs, c] : [tabs],
        SfComboBox or SfSegmentedControl or SfRating or SfCheckBox => [],
        IVisualTreeElement v => v.GetVisualChildren().OfType<Element>(),
        _ => [],
    };

    private static IEnumerable<Element> All(Element root) =>
        new[] { root }.Concat(Children(root).Where(c => c != root).SelectMany(All));

    /// <summary>What a person could see: elements whose every ancestor is visible, in screen order.</summary>
    private static IEnumerable<Element> Visible(Element root) =>
        root is VisualElement { IsVisible: false } ? [] : new[] { root }.Concat(Children(root).Where(c => c != root).SelectMany(Visible));

    private static string Hint(Element e) => e.Parent is SfTextInputLayout layout ? layout.Hint.TrimEnd(' ', '*') : "";

    /// <summary>A field by its x:Name, hint or placeholder.</summary>
    private static Element? Field(Page page, string name) =>
        page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page) as Element
        ?? Visible(page).FirstOrDefault(e => e is InputView or SfComboBox && (Hint(e) == name || Placeholder(e) == name));

    private static string Placeholder(Element e) => e switch
    {
        InputView input => input.Placeholder ?? "",
        SfComboBox combo => combo.Placeholder ?? "",
        _ => "",
    };

    private static string Glyph(Button b) => b.ImageSource is FontImageSource f ? f.Glyph : "";

    private void Pick(Page page, string field, string item)
    {
        switch (Field(page, field))
        {
            case SfComboBox combo when combo.Items().FirstOrDefault(i => combo.Display(i) == item) is { } found:
                combo.SelectedItem = found;
                return;
            case SfSegmentedControl segments when segments.ItemsSource?.Cast<object>().ToList()
                    .FindIndex(i => (i as SfSegmentItem)?.Text == item || i.ToString() == item) is >= 0 and var index:
                segments.SelectedIndex = index;
                return;
        }
        Missing("item", $"{field} = {item}");
    }

    private void Toggle(Page page, string label)
    {
        foreach (var e in Visible(page))
        {
            if (e is SfCheckBox box && box.Text == label) { box.IsChecked = box.IsChecked != true; return; }
            // An option row: its label, and the switch beside it.
            if (e is Grid row && row.Children.OfType<Label>().Any(l => l.Text == label) && row.Children.OfType<Switch>().FirstOrDefault() is { } sw)
            {
                sw.IsToggled = !sw.IsToggled;
                return;
            }
        }
        Missing("switch or check box", label);
    }

    // ---- show ----

    private void Show(Page page)
    {
        var lines = new List<string> { $"== {page.Title}" };
        foreach (var e in Visible(page).Skip(1))
        {
            switch (e)
            {
                case Label label when label.Parent is not SfTextInputLayout && Text(label) is { Length: > 0 } text: lines.Add(text); break;
                case InputView input:
                    var shown = input is Entry { IsPassword: true } && input.Text?.Length > 0 ? "••••" : input.Text;
                    lines.Add($"[{Either(Hint(input), input.Placeholder)}] {shown}");
                    break;
                case SfComboBox combo: lines.Add($"[{Either(Hint(combo), combo.Placeholder)} ▾] {combo.Text}"); break;
                case Button button when Glyph(button) is var glyph:
                    lines.Add($"({(glyph.Length > 0 ? glyph + " " : "")}{button.Text}{(button.IsEnabled ? "" : ", disabled")})");
                    break;
                case Switch sw: lines[^1] += sw.IsToggled ? "  [on]" : "  [off]"; break;
                case SfCheckBox box: lines.Add($"[{(box.IsChecked == true ? "x" : " ")}] {box.Text}"); break;
                case SfSegmentedControl segments:
                    lines.Add(string.Join(" | ", segments.ItemsSource?.Cast<object>().Select((s, n) =>
                        n == segments.SelectedIndex ? $"[{(s as SfSegmentItem)?.Text ?? s}]" : (s as SfSegmentItem)?.Text ?? s.ToString()) ?? []));
                    break;
                case SfRating rating: lines.Add($"rating: {rating.Value} of {rating.ItemCount}"); break;
                case SfTabView tabs:
                    lines.Add("tabs: " + string.Join(" | ", tabs.Items.Select((t, n) => n == tabs.SelectedIndex ? $"[{t.Header}]" : t.Header)));
                    break;
                case ActivityIndicator { IsRunning: true }: lines.Add("(working…)"); break;
            }
        }
        output.WriteLine(string.Join(Environment.NewLine, lines));
    }

    private static string Either(string a, string? b) => a.Length > 0 ? a : b ?? "";

    /// <summary>A label's text; marked-up changes as [-removed-] and {+added+}.</summary>
    private static string Text(Label label)
    {
        if (label.FormattedText is not { } formatted) return label.Text ?? "";
        var sb = new StringBuilder();
        foreach (var span in formatted.Spans)
            sb.Append(span.TextDecorations.HasFlag(TextDecorations.Strikethrough) ? $"[-{span.Text}-]"
                : span.FontAttributes.HasFlag(FontAttributes.Bold) ? $"{{+{span.Text}+}}" : span.Text);
        return sb.ToString();
    }
}
