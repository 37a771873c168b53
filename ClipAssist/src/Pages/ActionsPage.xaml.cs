namespace ClipAssist.Pages;

using ClipAssist.Core;

// The main screen: App.Session's text, the actions, and the change-or-question box.
public partial class ActionsPage : ContentPage {
    // The Session.Version shown; -1 so the first refresh shows the session's text.
    int _version = -1;
    // True while the page itself puts text in the editor, so that is not taken as an edit.
    bool _showing;

    public ActionsPage() {
        InitializeComponent();
        Refresh(false);
    }

    // Back from Settings, the actions' prompts and the history setting may have changed.
    protected override void OnAppearing() {
        base.OnAppearing();
        Refresh(false);
    }

    /// <summary>
    /// Shows a new Session text when one has arrived, and the current actions. With startOver the
    /// page is as on a fresh start: no change request, history or error left over.
    /// </summary>
    public void Refresh(bool startOver) {
        BindableLayout.SetItemsSource(ActionList, App.Settings.Actions.Select(a => new PromptItem(a.Id, a.Label, a.Prompt, a.Prompt)).ToList());
        HistoryButton.IsVisible = App.Settings.KeepHistory;
        if (App.Session.Version != _version) {
            _version = App.Session.Version;
            Show(App.Session.Text);
        }
        ShowSource();
        if (startOver) {
            AskInput.Text = "";
            HistoryPanel.IsVisible = false;
            ErrorText.IsVisible = false;
            // Desktop only, so the phone doesn't pop its keyboard.
            if (Ui.Desktop) {
                Dispatcher.Dispatch(() => (App.Session.HasText ? (VisualElement)AskInput : TextInput).Focus());
            }
        }
    }

    /// <summary>Runs the action with this id on the text (the floating button's ring).</summary>
    public async Task RunActionByIdAsync(string id) {
        TextAction? action = App.Settings.Actions.FirstOrDefault(a => a.Id == id);
        if (action is not null) {
            await RunAsync(action);
        }
    }

    /// <summary>Keys 1–8 run the actions while the change box is empty and the text box isn't being typed in.</summary>
    public async Task<bool> TryShortcutAsync(int digit) {
        IReadOnlyList<TextAction> actions = App.Settings.Actions;
        if (!string.IsNullOrEmpty(AskInput.Text) || TextInput.IsFocused || digit < 1 || digit > actions.Count) {
            return false;
        }
        await RunAsync(actions[digit - 1]);
        return true;
    }

    void Show(string text) {
        _showing = true;
        TextInput.Text = text;
        _showing = false;
    }

    void ShowSource() {
        int words = Ui.Words(App.Session.Text);
        SourceText.Text = App.Session.Source.Length > 0 ? "From " + App.Session.Source : "";
        WordCount.Text = $"{words} word{(words == 1 ? "" : "s")}";
    }

    void OnTextChanged(object sender, TextChangedEventArgs e) {
        if (!_showing) {
            App.Session.Edit(e.NewTextValue);
        }
        ShowSource();
    }

    async void OnActionClicked(object sender, EventArgs e) {
        await RunActionByIdAsync(((PromptItem)((BindableObject)sender).BindingContext).Id);
    }

    async Task RunAsync(TextAction action) {
        string text = App.Session.Text;
        // With no text, the action's prompt goes in the text box to read or edit.
        if (!App.Session.HasText) {
            TextInput.Text = action.Prompt;
            return;
        }
        List<ChatMessage> messages = TextActions.Messages(action.Prompt, text);
        App.Settings.AddHistory(text);
        ChatResult? result = await Ui.Busy(Spinner, ErrorText, () => App.Ai.RunAsync(messages, action.Id), ActionList, SendButton);
        if (result is null) {
            return;
        }
        if (!App.Settings.ReviewBeforeReplace && App.Session.CanReplace && action.ReplacesText) {
            await App.Host.ReplaceAsync(result.Text);
            return;
        }
        await Navigation.PushAsync(new ResultPage(action, text, messages, result));
    }

    async void OnSendClicked(object sender, EventArgs e) {
        string words = AskInput.Text?.Trim() ?? "";
        if (words.Length == 0) {
            return;
        }
        AskInput.Text = "";
        // A question, or anything typed with no text to change, opens the chat.
        if (!App.Session.HasText || TextActions.IsQuestion(words)) {
            await Navigation.PushAsync(new AskPage(words, App.Session.Text));
            return;
        }
        await RunAsync(new TextAction("change", "Change", words, true));
    }

    async void OnSettingsClicked(object sender, EventArgs e) {
        await Navigation.PushAsync(new SettingsPage());
    }

    // ---- history ----

    void OnHistoryClicked(object sender, EventArgs e) {
        HistoryPanel.IsVisible = !HistoryPanel.IsVisible;
        ShowHistory();
    }

    void ShowHistory() {
        BindableLayout.SetItemsSource(HistoryList, App.Settings.History.Select(h => new HistoryItem(h)).ToList());
    }

    static HistoryItem Item(object sender) => (HistoryItem)((BindableObject)sender).BindingContext;

    void OnHistoryPicked(object sender, EventArgs e) {
        TextInput.Text = Item(sender).Text;
        HistoryPanel.IsVisible = false;
    }

    void OnHistoryDeleteClicked(object sender, EventArgs e) {
        App.Settings.RemoveHistory(Item(sender).Text);
        ShowHistory();
    }

    void OnClearHistoryClicked(object sender, EventArgs e) {
        App.Settings.ClearHistory();
        HistoryPanel.IsVisible = false;
    }
}
