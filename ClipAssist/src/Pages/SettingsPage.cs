/*
 * Loads the stored connection, prompt and host options into the controls when the page appears,
 * and writes them back only when Save is pressed, then leaves the page. Test and Load models read
 * the values currently shown in the controls rather than the stored ones. The chosen provider
 * fills in its own server URL and model, except while the page is loading or when the provider is
 * "custom". Host capabilities decide which rows are shown.
 */
using ClipAssist.Core;

namespace ClipAssist.Pages;

public partial class SettingsPage : ContentPage
{
    /// <summary>
    /// True only while OnAppearing selects the stored provider, so OnProviderChanged updates the
    /// note and placeholder but keeps the stored server URL and model.
    /// </summary>
    bool _loading;

    /// <summary>
    /// Built once per page: each default action gets its saved override, or its built-in prompt if
    /// none is saved, and an extra "ask" row is appended with the same fallback.
    /// </summary>
    public List<PromptItem> Prompts { get; } = TextActions.Defaults.Select(d => new PromptItem(d.Id, d.Label, d.Prompt, App.Settings.GetPrompt(d.Id) ?? d.Prompt))
        .Append(new("ask", "Ask (nothing selected)",
            "You are a helpful assistant. Answer clearly and briefly. Use plain text unless a list or table helps.",
            App.Settings.GetPrompt("ask") ?? "You are a helpful assistant. Answer clearly and briefly. Use plain text unless a list or table helps."))
        .ToList();

    public SettingsPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // Binding to the page itself lets the XAML reach Prompts.
        BindingContext = this;
        StartupRow.IsVisible = App.Host.SupportsStartWithWindows;
        FloatingRow.IsVisible = App.Host.SupportsFloatingButton;
        ShortcutRow.IsVisible = App.Host.ShortcutOptions.Count > 0;
        if (ShortcutRow.IsVisible)
        {
            ShortcutCombo.ItemsSource = App.Host.ShortcutOptions.ToList();
            ShortcutCombo.SelectedItem = App.Host.ShortcutText;
        }
        VersionText.Text = $"ClipAssist {AppInfo.Current.VersionString} · {App.Host.Platform}";
        ReleaseVersionText.Text = $"This is ClipAssist {AppInfo.Current.VersionString}.";
        // Providers marked DesktopOnly are left out when the app is not running on a desktop.
        ProviderCombo.ItemsSource = AiProviders.All.Where(p => Ui.Desktop || !p.DesktopOnly).ToList();
    }

    /// <summary>
    /// Falls back to the stored provider when nothing is picked, for example when the stored
    /// provider was filtered out of the list.
    /// </summary>
    ClipAssist.Core.AiProvider SelectedProvider => ProviderCombo.SelectedItem as AiProvider ?? App.Settings.Provider;

    void OnProviderChanged(object? sender, EventArgs e)
    {
        var p = SelectedProvider;
        ProviderNote.Text = p.Note;
        KeyInput.Placeholder = p.NeedsKey ? "Paste your API key" : "Not needed for this provider";
        // A "custom" provider keeps whatever URL and model the user entered.
        if (_loading || p.Id == "custom") return;
        ServerInput.Text = p.Url;
        // A provider with a fixed model makes it the only choice. Otherwise the list is cleared so
        // that ModelText falls back to typed text or the default.
        if (p.Model.Length > 0) SetModels([p.Model], p.Model);
        else { ModelCombo.ItemsSource = new List<string>(); ModelCombo.SelectedItem = null; ModelCombo.Text = ""; }
        StatusText.Text = "";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _loading = true;
        // If the stored provider is not in the filtered list, this sets null and SelectedProvider
        // falls back to the stored one.
        ProviderCombo.SelectedItem = (ProviderCombo.ItemsSource as List<AiProvider>)?.FirstOrDefault(p => p.Id == App.Settings.Provider.Id);
        ProviderNote.Text = App.Settings.Provider.Note;
        _loading = false;
        HistorySwitch.IsOn = App.Settings.KeepHistory;
        ServerInput.Text = App.Settings.ServerUrl;
        KeyInput.Text = await App.Settings.GetApiKeyAsync();
        CertInput.Text = App.Settings.CertPath;
        ReviewSwitch.IsOn = App.Settings.ReviewBeforeReplace;
        StartupSwitch.IsOn = App.Host.StartWithWindows;
        FloatingSwitch.IsOn = App.Host.FloatingButton;
        // Only the stored model is listed until Load models fetches the full list.
        SetModels([App.Settings.Model], App.Settings.Model);
    }

    void OnResetClicked(object? sender, EventArgs e)
    {
        // The sender is a button inside a prompt row, and its BindingContext is that row's
        // PromptItem.
        var item = (PromptItem)((BindableObject)sender!).BindingContext;
        item.Text = item.BuiltIn;
    }

    void OnShortcutChanged(object? sender, EventArgs e)
    {
        // Skipping the current value stops the reassignment below from applying the shortcut a
        // second time.
        if (ShortcutCombo.SelectedItem is not string choice || choice == App.Host.ShortcutText) return;
        var applied = App.Host.SetShortcut(choice);
        // SetShortcut may pick another shortcut. For example, if the choice is taken, the note
        // names the one that was applied.
        ShortcutNote.Text = applied == choice ? "" : $"{choice} is in use by another app, so ClipAssist uses {applied}.";
        ShortcutCombo.SelectedItem = applied;
    }

    async void OnBrowseClicked(object? sender, EventArgs e)
    {
        var pick = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = "Root certificate (.crt, .pem, .cer)" });
        if (pick is not null) CertInput.Text = pick.FullPath;
    }

    void OnQuitClicked(object? sender, EventArgs e) => App.Host.Quit();

    async void OnFeedbackClicked(object? sender, EventArgs e) => await Navigation.PushAsync(new FeedbackPage());

    async void OnLoadModelsClicked(object? sender, EventArgs e) => await LoadModelsAsync();

    async void OnTestClicked(object? sender, EventArgs e) => await TestAsync();

    async void OnSaveClicked(object? sender, EventArgs e) => await SaveAsync();

    void SetModels(IReadOnlyList<string> models, string selected)
    {
        // Keep the configured model selectable even before "Load models" has populated the list.
        List<string> list = models.Contains(selected) ? models.ToList() : [selected, .. models];
        ModelCombo.ItemsSource = list;
        ModelCombo.SelectedItem = selected;
    }

    /// <summary>
    /// Built from the unsaved control values, so Test and Load models use what is on screen.
    /// </summary>
    ConnectionSettings Current() => new(ServerInput.Text?.Trim() ?? "", KeyInput.Text?.Trim() ?? "", ModelText(), SelectedProvider.NeedsKey, SelectedProvider.IsGateway);

    // Precedence: picked → typed → the default model ("chat").
    string ModelText()
    {
        if (ModelCombo.SelectedItem is string picked) return picked;
        string typed = ModelCombo.Text?.Trim() ?? "";
        return typed is { Length: > 0 } ? typed : ConnectionSettings.DefaultModel;
    }

    async Task LoadModelsAsync()
    {
        // The certificate path is written to settings before the request, so the call uses it even
        // without Save.
        App.Settings.CertPath = CertInput.Text ?? "";
        var conn = Current();
        // When Busy yields null, the method returns and leaves the list and status unchanged.
        if (await Ui.Busy(Spinner, ErrorText, () => App.Ai.ModelsAsync(conn)) is not { } models) return;
        // The current model stays selected even if the server did not list it.
        SetModels(models, conn.Model);
        StatusText.Text = $"{models.Count} models";
    }

    async Task TestAsync()
    {
        App.Settings.CertPath = CertInput.Text ?? "";
        StatusText.Text = "";
        var conn = Current();
        if (await Ui.Busy(Spinner, ErrorText, () => App.Ai.TestAsync(conn)) is not { } result) return;
        StatusText.Text = $"Connected. Reply in {result.Elapsed.TotalSeconds:0.0} s.";
    }

    async Task SaveAsync()
    {
        var conn = Current();
        App.Settings.ServerUrl = conn.ServerUrl;
        App.Settings.Model = conn.Model;
        App.Settings.CertPath = CertInput.Text ?? "";
        App.Settings.Provider = SelectedProvider;
        // A null switch state counts as off.
        App.Settings.ReviewBeforeReplace = ReviewSwitch.IsOn == true;
        App.Settings.KeepHistory = HistorySwitch.IsOn == true;
        await App.Settings.SetApiKeyAsync(conn.ApiKey);
        if (App.Host.SupportsStartWithWindows) App.Host.StartWithWindows = StartupSwitch.IsOn == true;
        foreach (var p in Prompts) App.Settings.SetPrompt(p.Id, p.Text, p.BuiltIn);
        // The floating button is only set when its value actually changes.
        if (App.Host.SupportsFloatingButton && App.Host.FloatingButton != (FloatingSwitch.IsOn == true))
            App.Host.FloatingButton = FloatingSwitch.IsOn == true;
        await Navigation.PopAsync();
    }
}
