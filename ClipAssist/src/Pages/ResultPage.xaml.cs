/*
 * Shows the result of one text action and lets the user replace, copy, share, refine or rerun it.
 * The constructor stores the original text, the conversation history and the first result. Render
 * then redraws the tab styles, the stats line and the body for the selected tab: a word diff, the
 * result or the original. Refine builds a new history and commits it only when the call succeeds,
 * while Again reruns the unchanged history. Every output action uses the latest _result.
 */
namespace ClipAssist.Pages;

using ClipAssist.Core;
using Syncfusion.Maui.Buttons;

public partial class ResultPage : ContentPage {
    readonly TextAction _action;
    readonly string _original;
    /// <summary>
    /// This is the same list the caller passed in, and RefineAsync changes it in place, so later
    /// refines build on every accepted turn.
    /// </summary>
    readonly List<ChatMessage> _history;
    string _result;
    Mode _view;

    public ResultPage(TextAction action, string original, List<ChatMessage> history, ChatResult result) {
        InitializeComponent();
        _action = action;
        _original = original;
        _history = history;
        _result = result.Text;
        // Actions that don't replace text have no Changes tab, so they open on Result instead.
        _view = action.ReplacesText ? Mode.Changes : Mode.Result;
        Title = action.Label;
        ChangesTab.IsVisible = action.ReplacesText;
        ReplaceButton.IsVisible = App.Session.CanReplace;
        // With no paste target, Copy is the only action — give it the filled look.
        if (!App.Session.CanReplace) {
            CopyButton.Style = (Style)Application.Current!.Resources["PrimaryButton"];
        }
        Render(result.Elapsed);
    }

    // Land on Replace (the common final step) — desktop only, so the phone doesn't
    // pop its keyboard.
    protected override void OnAppearing() {
        base.OnAppearing();
        if (Ui.Desktop && App.Session.CanReplace) {
            Dispatcher.Dispatch(() => ReplaceButton.Focus());
        }
    }

    /// <summary>
    /// Returns true only after replacing. It returns false and does nothing when there is no paste
    /// target or the refine box has any text.
    /// </summary>
    public async Task<bool> TryEnterAsync() {
        if (!App.Session.CanReplace || !string.IsNullOrEmpty(RefineInput.Text)) {
            return false;
        }
        await App.Host.ReplaceAsync(_result);
        return true;
    }

    void OnTabClicked(object sender, EventArgs e) {
        _view = sender == ChangesTab ? Mode.Changes
            : sender == OriginalTab ? Mode.Original
            : Mode.Result;
        Render();
    }

    async void OnReplaceClicked(object sender, EventArgs e) {
        await App.Host.ReplaceAsync(_result);
    }

    async void OnRefineCompleted(object sender, EventArgs e) {
        await RefineAsync();
    }

    async void OnAgainClicked(object sender, EventArgs e) {
        await AgainAsync();
    }

    async void OnShareClicked(object sender, EventArgs e) {
        await Share.Default.RequestAsync(new ShareTextRequest {
            Text = _result, Title = _action.Label,
        });
    }

    async void OnCopyClicked(object sender, EventArgs e) {
        await Clipboard.Default.SetTextAsync(_result);
        Copied.IsVisible = true;
        // A second click within 1.5 s hides the label as soon as the first click's delay ends.
        await Task.Delay(1500);
        Copied.IsVisible = false;
    }

    // ---- rendering ----

    void Render(TimeSpan? elapsed = null) {
        // The diff is computed on every render, even on the Result and Original tabs, because the
        // change count needs it.
        IReadOnlyList<DiffPart> diff = WordDiff.Compare(_original, _result);
        int changes = WordDiff.CountChanges(diff);
        // Tab switches pass no elapsed time, so the stats line keeps the last run's numbers; e.g.
        // 1 change in 2.34 s shows "1 change · 2.3 s".
        if (elapsed is { } t) {
            Stats.Text = $"{changes} change{(changes == 1 ? "" : "s")} · {t.TotalSeconds:0.0} s";
        }

        ResourceDictionary rd = Application.Current!.Resources;
        foreach ((SfButton tab, Mode mode) in new[] {
            (ChangesTab, Mode.Changes), (ResultTab, Mode.Result), (OriginalTab, Mode.Original),
        }) {
            tab.Style = (Style)rd[mode == _view ? "TabButtonOn" : "TabButton"];
        }

        // Both properties are cleared first, so content from the previous view can't remain
        // alongside the new one.
        Body.FormattedText = null;
        Body.Text = null;
        switch (_view) {
            case Mode.Result:
                Body.Text = _result;
                return;
            case Mode.Original:
                Body.Text = _original;
                return;
            case Mode.Changes: {
                var fs = new FormattedString();
                foreach (DiffPart part in diff) {
                    // Removed parts are struck through on the removed colours, added parts are
                    // bold on the added colours, and unchanged parts are plain.
                    fs.Spans.Add(part.Kind switch {
                        DiffKind.Removed => new Span {
                            Text = part.Text, BackgroundColor = Ui.RemovedBg,
                            TextColor = Ui.RemovedFg, TextDecorations = Microsoft.Maui.TextDecorations.Strikethrough,
                        },
                        DiffKind.Added => new Span {
                            Text = part.Text, BackgroundColor = Ui.AddedBg,
                            TextColor = Ui.AddedFg, FontAttributes = FontAttributes.Bold,
                        },
                        _ => new Span { Text = part.Text },
                    });
                }
                Body.FormattedText = fs;
                return;
            }
        }
    }

    async Task RefineAsync() {
        string instruction = RefineInput.Text?.Trim() ?? "";
        // Blank or whitespace-only input never reaches the model.
        if (instruction.Length == 0) {
            // Desktop: Enter with nothing typed = replace. (Not on the phone.)
            if (Ui.Desktop && App.Session.CanReplace) {
                await TryEnterAsync();
            }
            return;
        }
        // This is a new list, so a failed call leaves _history untouched. It adds the shown result
        // as the assistant turn and the instruction as the next user turn.
        List<ChatMessage> next = [.. _history, new ChatMessage("assistant", _result),
            new ChatMessage("user", "Change your last result: " + instruction + ". Reply with the full revised text only.")];
        ChatResult? result = await Ui.Busy(Spinner, ErrorText,
            () => App.Ai.RunAsync(next, _action.Id + "-refine"), RefineInput);
        // A null result leaves the result, the history and the typed instruction as they were.
        if (result is null) {
            return;
        }
        // The history is replaced in place rather than reassigned, because the field is readonly
        // and the list is shared with the caller.
        _history.Clear();
        _history.AddRange(next);
        _result = result.Text;
        RefineInput.Text = "";
        Render(result.Elapsed);
    }

    async Task AgainAsync() {
        ChatResult? result = await Ui.Busy(Spinner, ErrorText,
            () => App.Ai.RunAsync(_history, _action.Id + "-again"));
        if (result is null) {
            return;
        }
        _result = result.Text;
        Render(result.Elapsed);
    }

    enum Mode { Changes, Result, Original }
}
