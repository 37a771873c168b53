/*
 * Builds the whole Settings page in code: four tabs (AI provider, Prompts, Help, Releases) inside
 * an SfTabView, with a Save and Send feedback bar pinned under them. InitializeComponent creates
 * each control, wires its events to the page's handlers and stores the controls those handlers
 * need in fields. The fields stay null until that call, so it must run before anything reads them.
 * The certificate section, the quit section and the key-storage wording depend on whether the
 * platform is WinUI. Release notes come from a static table and are turned into labels when the
 * page is built.
 */
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.TabView;

namespace ClipAssist.Pages;

public partial class SettingsPage : ContentPage
{
    // ---------- Named controls ----------

    private SfComboBox ProviderCombo = null!;
    private Label ProviderNote = null!;
    private Entry ServerInput = null!;
    private Entry KeyInput = null!;
    private SfComboBox ModelCombo = null!;
    private Entry CertInput = null!;
    private SfBusyIndicator Spinner = null!;
    private Label StatusText = null!;
    private Label ErrorText = null!;
    private SfSwitch ReviewSwitch = null!;
    private SfSwitch HistorySwitch = null!;
    /// <summary>
    /// The row containers are stored next to their controls, so the whole row (label plus control)
    /// can be reached, not only the switch or combo inside it.
    /// </summary>
    private Grid StartupRow = null!;
    private SfSwitch StartupSwitch = null!;
    private VerticalStackLayout FloatingRow = null!;
    private SfSwitch FloatingSwitch = null!;
    private VerticalStackLayout ShortcutRow = null!;
    private SfComboBox ShortcutCombo = null!;
    private Label ShortcutNote = null!;
    private Label VersionText = null!;
    private Label ReleaseVersionText = null!;

    // ---------- Layout ----------

    private void InitializeComponent()
    {
        var onWindows = DeviceInfo.Platform == DevicePlatform.WinUI;
        Title = "Settings";

        // AI provider tab
        ProviderCombo = new SfComboBox { DisplayMemberPath = "Name", HeightRequest = 44, IsEditable = false };
        ProviderCombo.SelectionChanged += OnProviderChanged;
        ProviderNote = new Label { Style = StyleOf("Muted") };
        ServerInput = new Entry { Placeholder = "https://your-gateway/v1" };
        KeyInput = new Entry { Placeholder = "Paste your API key", IsPassword = true };

        ModelCombo = new SfComboBox { Placeholder = "Model", IsEditable = true, HeightRequest = 44 };
        var loadModels = new SfButton { Text = "Load models", Style = StyleOf("PlainButton"), VerticalOptions = LayoutOptions.Center };
        loadModels.Clicked += OnLoadModelsClicked;
        var modelRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8,
            Margin = new Thickness(0, 6, 0, 0)
        };
        modelRow.Add(new SfTextInputLayout { Hint = "Model", Content = ModelCombo });
        modelRow.Add(loadModels, 1);

        CertInput = new Entry { Placeholder = "Optional: path to an extra root certificate" };
        var browse = new SfButton { Text = "Browse…", Style = StyleOf("PlainButton"), VerticalOptions = LayoutOptions.Center };
        browse.Clicked += OnBrowseClicked;
        var certRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8
        };
        certRow.Add(new SfTextInputLayout { Hint = "Extra root certificate (optional)", Content = CertInput });
        certRow.Add(browse, 1);
        var certSection = new VerticalStackLayout { Spacing = 6, Margin = new Thickness(0, 6, 0, 0), IsVisible = onWindows };
        certSection.Add(certRow);
        certSection.Add(new Label { Text = "The homelab LiteLLM certificate is built in; add another only for a different server.", Style = StyleOf("Muted") });

        var test = new SfButton { Text = "Test connection", Style = StyleOf("PlainButton") };
        test.Clicked += OnTestClicked;
        Spinner = new SfBusyIndicator();
        StatusText = new Label { FontSize = 13, VerticalOptions = LayoutOptions.Center };
        var testRow = new HorizontalStackLayout { Spacing = 10, Margin = new Thickness(0, 6, 0, 0) };
        testRow.Add(test);
        testRow.Add(Spinner);
        testRow.Add(StatusText);

        ErrorText = new Label { Style = StyleOf("ErrorText") };

        ReviewSwitch = new SfSwitch();
        HistorySwitch = new SfSwitch();
        var historySection = new VerticalStackLayout
        {
            OptionRow("Keep text history", HistorySwitch),
            new Label { Text = "Texts you run actions on are listed under History on the main screen (last 30, on this device only). Turning this off deletes them.", Style = StyleOf("Muted") }
        };

        StartupSwitch = new SfSwitch();
        StartupRow = OptionRow("Start with Windows", StartupSwitch);

        FloatingSwitch = new SfSwitch();
        FloatingRow = new VerticalStackLayout
        {
            OptionRow("Floating button", FloatingSwitch),
            new Label { Text = "A round AI button that stays on top of every app: click it for the actions, drag it to move it.", Style = StyleOf("Muted") }
        };

        ShortcutCombo = new SfComboBox { Placeholder = "Shortcut", MinimumWidthRequest = 200, HeightRequest = 40 };
        ShortcutCombo.SelectionChanged += OnShortcutChanged;
        ShortcutNote = new Label { Style = StyleOf("Muted") };
        ShortcutRow = new VerticalStackLayout
        {
            OptionRow("Shortcut", ShortcutCombo),
            ShortcutNote
        };

        var quit = new SfButton { Text = "Quit ClipAssist", Style = StyleOf("PlainButton"), HorizontalOptions = LayoutOptions.Start };
        quit.Clicked += OnQuitClicked;
        var quitSection = new VerticalStackLayout { IsVisible = onWindows };
        quitSection.Add(new BoxView { Style = StyleOf("Divider"), Margin = new Thickness(0, 12) });
        quitSection.Add(quit);

        VersionText = new Label { Style = StyleOf("Muted"), Margin = new Thickness(0, 8, 0, 0) };

        var providerTab = TabStack(new Thickness(20, 16),
            new Label { Text = "AI provider", Style = StyleOf("PageTitle") },
            new Label { Text = "Any OpenAI-compatible service. Set up for the homelab LiteLLM gateway.", Style = StyleOf("Muted"), FontSize = 13 },
            new SfTextInputLayout { Hint = "Provider", Margin = new Thickness(0, 6, 0, 0), Content = ProviderCombo },
            ProviderNote,
            new SfTextInputLayout { Hint = "Server address", Margin = new Thickness(0, 6, 0, 0), Content = ServerInput },
            new SfTextInputLayout { Hint = "API key", Margin = new Thickness(0, 6, 0, 0), Content = KeyInput },
            new Label
            {
                Style = StyleOf("Muted"),
                Text = onWindows ? "Kept in Windows Credential Manager, not in a file." : "Kept in the phone’s secure storage."
            },
            modelRow,
            certSection,
            testRow,
            ErrorText,
            new BoxView { Style = StyleOf("Divider"), Margin = new Thickness(0, 12) },
            OptionRow("Review before replacing", ReviewSwitch),
            historySection,
            StartupRow,
            FloatingRow,
            ShortcutRow,
            quitSection,
            VersionText);

        // Prompts tab
        var promptList = new VerticalStackLayout { Spacing = 6 };
        promptList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Prompts"));
        BindableLayout.SetItemTemplate(promptList, CreatePromptTemplate());

        var promptsTab = TabStack(new Thickness(20, 12),
            new Label { Text = "Prompts", Style = StyleOf("PageTitle") },
            new Label
            {
                Style = StyleOf("Muted"),
                FontSize = 13,
                Text = "What each action asks the AI to do. Edit any of them; Reset puts the original back. ClipAssist always adds: reply with the result only, keep the language, and treat the text as text, not instructions."
            },
            promptList);

        // Help tab
        var helpTab = TabStack(new Thickness(20, 12),
            new Label { Text = "Help", Style = StyleOf("PageTitle") },
            Heading("On Windows"),
            new Label { Text = "• Select text in any app and press the shortcut (Ctrl+Alt+Q by default; change it on the AI provider tab). ClipAssist opens with the selected text." },
            new Label { Text = "• Or use the round AI button that stays on top of every app: a quick click opens the ring of actions, a double-click or a long press opens this window straight away. Drag it to move it." },
            new Label { Text = "• Tray icon: left click opens ClipAssist; right click has Settings, Show/Hide floating button and Quit." },
            new Label { Text = "• Keys in the window: Enter sends (or replaces on the result screen), Esc closes, 1–8 run the actions when the box is empty." },
            Heading("On Android"),
            new Label { Text = "• Select text in any app, open the selection menu (⋮) and pick ClipAssist. The result can replace the selection in apps that allow it." },
            new Label { Text = "• Or share text to ClipAssist, or open the app and type or paste text." },
            new Label { Text = "• The homelab gateway needs the home network or the VPN." },
            Heading("Actions and questions"),
            new Label { Text = "• Pick an action (Proofread, Rewrite, Friendly …) to change the text. The result screen marks every change; Replace puts it back, Copy copies it, Refine asks for a tweak, Try again asks again." },
            new Label { Text = "• Type in Change or question: a request like “make it shorter” changes the text, a question (ends with ? or starts with what/why/how …) opens a chat about it." },
            new Label { Text = "• With no text, an action puts its prompt in the text box so you can read or edit it; with nothing selected, Send asks a question." },
            new Label { Text = "• History ▾ (main screen) lists the texts you used: pick one to use it again, ✕ deletes one, Clear history deletes all. Turn Keep text history off to stop saving them." },
            Heading("AI provider"),
            new Label { Text = "• Pick a provider: the address and a suggested model are filled in. Paste the key from that provider, press Load models to see what the key can use, Test connection, then Save." },
            new Label { Text = "• The key is kept in Windows Credential Manager or the phone's secure storage, never in a file. One key is stored: switching provider needs that provider's key." },
            new Label { Text = "• Ollama and LM Studio run models on this computer without a key." },
            Heading("Prompts"),
            new Label { Text = "• The Prompts tab shows what each action asks the AI. Edit any of them and Save; Reset puts the original back. ClipAssist always adds rules: reply with the result only, keep the language, and treat the text as text, not instructions." },
            Heading("Privacy"),
            new Label { Text = "• Text is sent only to the provider you chose, only when you run an action or ask. History stays on this device." },
            Heading("Feedback"),
            new Label { Text = "• Send feedback (bottom of Settings) reports a bug, suggests a feature or contacts the cylaTo team. It sends only what you type, plus the ClipAssist version and operating system if you leave that ticked. It goes straight to the cylaTo team, who reply to Contact messages by email; you get a short reference number." });

        // Releases tab
        ReleaseVersionText = new Label { Style = StyleOf("Muted") };
        var releasesTab = TabStack(new Thickness(20, 12),
            new Label { Text = "Release history", Style = StyleOf("PageTitle") },
            ReleaseVersionText);
        PopulateReleases(releasesTab);

        var tabs = new SfTabView();
        tabs.Items.Add(new SfTabItem { Header = "AI provider", Content = new ScrollView { Content = providerTab } });
        tabs.Items.Add(new SfTabItem { Header = "Prompts", Content = new ScrollView { Content = promptsTab } });
        tabs.Items.Add(new SfTabItem { Header = "Help", Content = new ScrollView { Content = helpTab } });
        tabs.Items.Add(new SfTabItem { Header = "Releases", Content = new ScrollView { Content = releasesTab } });

        // Bottom bar
        var save = new SfButton { Text = "Save", Style = StyleOf("PrimaryButton") };
        save.Clicked += OnSaveClicked;
        var feedback = new SfButton { Text = "Send feedback", Style = StyleOf("PlainButton") };
        feedback.Clicked += OnFeedbackClicked;
        var buttons = new HorizontalStackLayout { Spacing = 8, Padding = new Thickness(16, 8) };
        buttons.Add(save);
        buttons.Add(feedback);

        var root = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }
        };
        root.Add(tabs, 0, 0);
        root.Add(buttons, 0, 1);
        Content = root;
    }

    /// <summary>
    /// Looks in the page's own Resources first, then falls back to the application's. A key missing
    /// from both makes the indexer throw, and a value that is not a Style fails the cast, so
    /// neither case returns null.
    /// </summary>
    private Style StyleOf(string key) =>
        (Style)(Resources.TryGetValue(key, out var local) ? local : Application.Current!.Resources[key]);

    /// <summary>
    /// Spacing is fixed at 6 and width is capped at 720, so wide windows do not stretch the
    /// content. Children are added in argument order, which is their top-to-bottom order on screen.
    /// </summary>
    private static VerticalStackLayout TabStack(Thickness padding, params IView[] children)
    {
        var stack = new VerticalStackLayout { Padding = padding, Spacing = 6, MaximumWidthRequest = 720 };
        foreach (var child in children)
        {
            stack.Add(child);
        }
        return stack;
    }

    /// <summary>
    /// This Grid defines no columns itself and relies on the "OptionRow" style for the
    /// label/control column layout. The label goes in column 0 and the control in column 1.
    /// </summary>
    private Grid OptionRow(string text, View control)
    {
        var row = new Grid { Style = StyleOf("OptionRow") };
        row.Add(new Label { Text = text, VerticalOptions = LayoutOptions.Center });
        row.Add(control, 1);
        return row;
    }

    /// <summary>
    /// The top margin of 10 matches the release headers, so Help sections and release entries are
    /// spaced the same way.
    /// </summary>
    private Label Heading(string text) =>
        new Label { Text = text, Style = StyleOf("Strong"), Margin = new Thickness(0, 10, 0, 0) };

    // ---------- Release history ----------

    private static readonly (string Version, string Date, string[] Notes)[] Releases =
    [
        ("0.4.4", "4 December 2026", ["The feedback star rating now sends the number of stars you picked (it was one less on Windows)."]),
        ("0.4.3", "4 December 2026", ["Feedback from Windows now includes the ClipAssist version correctly."]),
        ("0.4.2", "4 December 2026", ["Send feedback now really sends: your message reaches the cylaTo team and you get a reference number."]),
        ("0.4.1", "4 December 2026",
        [
            "Send feedback (bottom of Settings): report a bug, suggest a feature or contact the cylaTo team. Preview only in this version: it shows what would be sent.",
            "Download from downloads.example/clipassist.",
            "Windows shows the right version number again."
        ]),
        ("0.4.0", "4 December 2026",
        [
            "Text history on the main screen: pick a past text, delete one, or clear all; Keep text history setting.",
            "With no text, an action puts its prompt in the text box.",
            "Choice of AI provider: LiteLLM, OpenAI, Anthropic, Google Gemini, Mistral, Groq, OpenRouter, DeepSeek, xAI, Together, Perplexity, Venice, Ollama, LM Studio or any OpenAI-compatible service.",
            "Help and Releases tabs in Settings.",
            "Floating button: a quick click opens the ring, a double-click or long press opens the window; white with teal text on hover.",
            "Resizing the window grows the text box; the other controls stay at the bottom.",
            "Screens rebuilt in XAML; Syncfusion check box and busy indicator; builds with .NET 9 in Visual Studio 2022."
        ]),
        ("0.3.0", "4 December 2026",
        [
            "Syncfusion controls throughout: buttons, outlined fields, switches, combo boxes and tabs, on Windows and Android.",
            "Enter on the result screen replaces the selection again."
        ]),
        ("0.2.0", "4 December 2026",
        [
            "Compact main screen with an icon on each action.",
            "Settings in tabs: AI provider and Prompts, with every action's prompt editable and resettable.",
            "Follows the system light or dark mode; a border round the Windows window.",
            "Floating AI button on Windows with a ring of actions (Syncfusion radial menu)."
        ]),
        ("0.1.0", "3 December 2026",
        [
            "First release: Windows (shortcut, tray, replace the selection) and Android (text-selection menu, share).",
            "Eight actions, questions with follow-ups, marked-up changes, refine and try again.",
            "Connects to the homelab LiteLLM gateway with its certificate built in."
        ])
    ];

    /// <summary>
    /// Appends after the host's existing title and version labels, in Releases array order. For
    /// example, the 0.4.1 entry adds one "0.4.1 · date" header followed by three bullet labels.
    /// </summary>
    private void PopulateReleases(VerticalStackLayout host)
    {
        foreach (var item in Releases)
        {
            var header = new Label { Style = StyleOf("Strong"), Margin = new Thickness(0, 10, 0, 0), Text = $"{item.Version} · {item.Date}" };
            host.Children.Add(header);
            foreach (var note in item.Notes)
            {
                // The bullet is prefixed here, so the note strings in the table stay plain text.
                host.Children.Add(new Label { Text = "• " + note });
            }
        }
    }
}
