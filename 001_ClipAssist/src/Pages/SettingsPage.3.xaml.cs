using System;
using System.Collections.Generic;
using System.Linq;
using ClipAssist.Models;
using ClipAssist.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
#if WINDOWS
using System.Runtime.InteropServices;
#endif

namespace ClipAssist.Pages;

public partial class SettingsPage : ContentPage
{
    private AppSettings _settings;
    private List<PromptItem> Prompts { get; set; }
    private bool _suppressPromptEvents;

    #region Static provider UI configuration

    private record ProviderUIConfig(
        ProviderType Type, string Name, string SdkButtonText, string CliButtonText,
        string Hint, string Description, string DocsUrl)
    {
        public string[] Models =>
            ProviderModelCatalog.GetById(ModelProviders.ToProviderId(Type)).Select(m => m.Name).ToArray();
    }

    private static readonly ProviderUIConfig[] ProviderConfigs =
    [
        new(ProviderType.Anthropic, "Anthropic",
            "Sign in with Anthropic Account", "Sign in with Anthropic Account",
            "Automatic if Anthropic CLI installed", "Claude models. Uses one-time codes: copy before authorizing.",
            "https://docs.example/clip-assist/providers.md#anthropic"),
        new(ProviderType.GitHubCopilot, "GitHub Copilot",
            "Sign in with GitHub Copilot", "Sign in with GitHub Copilot",
            "Automatic if GitHub Copilot CLI installed.", "GPT & Claude models",
            "https://docs.example/clip-assist/providers.md#github-copilot"),
        new(ProviderType.OpenAI, "OpenAI",
            "Sign in with OpenAI Account", "Sign in with OpenAI Account",
            "Automatic if Codex CLI installed", "GPT models",
            "https://docs.example/clip-assist/providers.md#openai-subscription"),
        new(ProviderType.Antigravity, "Antigravity",
            "Sign in with Antigravity Account", "Sign in with Antigravity Account",
            "Automatic if Antigravity CLI installed.", "Gemini models. Uses one-time codes: copy before authorizing.",
            "https://docs.example/clip-assist/providers.md#antigravity"),
        new(ProviderType.VercelGateway, "Vercel Gateway",
            "SDK is preferred for this provider.", "Not applicable.",
            "Automatic if Anthropic CLI installed", "Multi-model gateway. Uses Anthropic Account.",
            "https://docs.example/clip-assist/providers.md#vercel-ai-gateway"),
        new(ProviderType.CerebrasInference, "Cerebras Inference",
            "SDK is preferred for this provider.", "Not applicable.",
            "Automatic if Anthropic CLI installed", "Multi models. Uses Anthropic Account.",
            "https://docs.example/clip-assist/providers.md#cerebras-inference")
    ];

    #endregion

    public SettingsPage()
    {
        InitializeComponent();

        _settings = AppSettings.Load();
        Prompts = new List<PromptItem>(_settings.Prompts.Select(p => new PromptItem(p)));

        LoadSettings();
        PromptsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(Prompts), source: this));

        foreach (PromptItem item in Prompts)
        {
            item.PropertyChanged += (sender, args) =>
            {
                if (!_suppressPromptEvents)
                {
                    SaveSettings();
                    if (args.PropertyName == nameof(PromptItem.Name))
                    {
                        UpdateCustomIconVisibility();
                    }
                }
            };
        }
    }

    private void UpdateProviderStatus()
    {
        ClaudeStatusText.Text = AppSettings.IsProviderViaCLI(ProviderType.Anthropic) ? "Using Anthropic CLI" : "Claude CLI not found";
        CopilotStatusText.Text = AppSettings.IsProviderViaCLI(ProviderType.GitHubCopilot) ? "Using GitHub Copilot CLI" : "Copilot CLI not found";
        OpenAIStatusText.Text = AppSettings.IsProviderViaCLI(ProviderType.OpenAI) ? "Using Codex CLI" : "Codex CLI not found";

        // Show OAuth button only when there's no reliable CLI path. External CLI credentials can
        // be expired or backed by secret storage ClipAssist cannot read, and the OAuth command
        // remains the provider's onboarding and recovery path.
        AnthropicCliButton.IsVisible = !AppSettings.IsProviderViaCLI(ProviderType.Anthropic);
        CopilotCliButton.IsVisible = !AppSettings.IsProviderViaCLI(ProviderType.GitHubCopilot);
        OpenAICliButton.IsVisible = !AppSettings.IsProviderViaCLI(ProviderType.OpenAI);

        // Antigravity: CLI detection and OAuth
        var antigravityCliPath = Providers.AntigravityCliCredentialService.GetCredentialPath();
        AntigravityStatusText.Text = antigravityCliPath != null ? "Using Antigravity CLI" : "Antigravity CLI not found";
        AntigravityCliButton.IsVisible = antigravityCliPath == null;

        // Vercel Gateway: Anthropic CLI first, SDK second
        var vercelCliPath = Providers.VercelCliCredentialService.GetCredentialPath();
        VercelStatusText.Text = vercelCliPath != null ? "Using Anthropic CLI" : "Anthropic CLI not found";
        VercelCliButton.IsVisible = vercelCliPath == null;
        VercelCliButton.Text = "Sign in with Anthropic Account";
    }

    private async void OnAnthropicCliAuthClicked(object? sender, EventArgs e)
    {
        try
        {
            // Terminal must inherit the main window as its owner so FlaUI can find it for
            // focus detection. See BlockAndRestoreIfOwnWindowFocused for details.
            var window = this.Window;
            var hwnd = (window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window) is { } wuc
                ? WinRT.Interop.WindowNative.GetWindowHandle(wuc)
                : nint.Zero;
            App.BlockButtonTemporarily(AnthropicCliButton, 600);
            TerminalHelper.OpenClaudeAuth(hwnd);
            await DisplayAlert("Sign In",
                "Follow the browser prompts to authorize; the Terminal window closes automatically when done. Then restart ClipAssist to use Anthropic.",
                "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to start sign-in: {ex.Message}", "OK");
        }
    }

    private void OnBackToProvidersClicked(object? sender, EventArgs e)
    {
        App.BlockButtonTemporarily((Button)sender!, 600);
        FrostedGlass.SmoothTransitionTo(ProvidersPage);
    }

    private async void OnCopilotCliAuthClicked(object? sender, EventArgs e)
    {
        try
        {
            // Terminal must inherit the main window as its owner so FlaUI can find it for
            // focus detection. See BlockAndRestoreIfOwnWindowFocused for details.
            var window = this.Window;
            var hwnd = (window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window) is { } wuc
                ? WinRT.Interop.WindowNative.GetWindowHandle(wuc)
                : nint.Zero;
            App.BlockButtonTemporarily(CopilotCliButton, 600);
            TerminalHelper.OpenCopilotAuth(hwnd);
            await DisplayAlert("Sign In",
                "Follow the browser prompts to authorize; the Terminal window closes automatically when done. Then restart ClipAssist to use GitHub Copilot.",
                "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to start sign-in: {ex.Message}", "OK");
        }
    }

    private async void OnOpenAICliAuthClicked(object? sender, EventArgs e)
    {
        try
        {
            // Terminal must inherit the main window as its owner so FlaUI can find it for
            // focus detection. See BlockAndRestoreIfOwnWindowFocused for details.
            var window = this.Window;
            var nativeWindow = window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
            var hwnd = nativeWindow is not null
                ? WinRT.Interop.WindowNative.GetWindowHandle(nativeWindow)
                : nint.Zero;
            App.BlockButtonTemporarily(OpenAICliButton, 600);
            TerminalHelper.OpenCodexAuth(hwnd);
            App.BlockAndRestoreIfOwnWindowFocused(nativeWindow);
            await DisplayAlert("Sign In",
                "Follow the browser prompts to authorize; the Terminal window closes automatically when done. Then restart ClipAssist to use OpenAI.",
                "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to start sign-in: {ex.Message}", "OK");
        }
    }

    private async void OnAntigravityCliAuthClicked(object? sender, EventArgs e)
    {
        try
        {
            var window = this.Window;
            var nativeWindow = window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
            var hwnd = nativeWindow is not null
                ? WinRT.Interop.WindowNative.GetWindowHandle(nativeWindow)
                : nint.Zero;
            App.BlockButtonTemporarily(AntigravityCliButton, 600);
            TerminalHelper.OpenAntigravityAuth(hwnd);
            App.BlockAndRestoreIfOwnWindowFocused(nativeWindow);
            await DisplayAlert("Sign In",
                "Follow the browser prompts to authorize; the Terminal window closes automatically when done. Then restart ClipAssist to use Antigravity.",
                "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to start sign-in: {ex.Message}", "OK");
        }
    }

    private async void OnVercelCliAuthClicked(object? sender, EventArgs e)
    {
        try
        {
            var window = this.Window;
            var nativeWindow = window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
            var hwnd = nativeWindow is not null
                ? WinRT.Interop.WindowNative.GetWindowHandle(nativeWindow)
                : nint.Zero;
            App.BlockButtonTemporarily(VercelCliButton, 600);
            TerminalHelper.OpenVercelAuth(hwnd);
            App.BlockAndRestoreIfOwnWindowFocused(nativeWindow);
            await DisplayAlert("Sign In",
                "Follow the browser prompts to authorize; the Terminal window closes automatically when done. Then restart ClipAssist to use Vercel Gateway.",
                "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to start sign-in: {ex.Message}", "OK");
        }
    }

    private Color? _settingsAccentOverride;

    public Color AccentRed
    {
        get => _settingsAccentOverride ?? AppTheme.Current.AccentRed;
        set
        {
            _settingsAccentOverride = value;
            this.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
        }
    }
}
