using System.Collections.ObjectModel;
using ClipAssist.Core;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Buttons;

namespace ClipAssist.Pages;

/// <summary>Free-form questions: a plain back-and-forth thread whose answers can be inserted into
/// the active app, copied or shared. The first question is asked as soon as the page opens.</summary>
public partial class AskPage : ContentPage
{
    private readonly List<ChatMessage> _history = [new ChatMessage("system", App.Settings.AskInstruction)];

    public ObservableCollection<ChatItem> Items { get; } = new();

    public AskPage(string question, string context)
    {
        InitializeComponent();
        BindingContext = this;

        // If there was a captured selection, add that text as a user message so the follow-up
        // thread can refer back to it.
        if (!string.IsNullOrWhiteSpace(context))
            _history.Add(new ChatMessage("user", $"Here is the text my question is about:\n\"\"\"\n{context}\n\"\"\""));

        // Deferred so the first question is asked after the constructor returns.
        Dispatcher.Dispatch(async () => await AskAsync(question));
    }

    private async void OnSendClicked(object sender, EventArgs e) => await AskAsync(Input.Text);

    private static ChatItem Item(object sender) => (ChatItem)((BindableObject)sender).BindingContext;

    private async void OnInsertClicked(object sender, EventArgs e) => await App.Host.InsertAsync(Item(sender).Text);

    private async void OnShareClicked(object sender, EventArgs e) =>
        await Share.Default.RequestAsync(new ShareTextRequest { Text = Item(sender).Text, Title = "Answer" });

    private async void OnCopyClicked(object sender, EventArgs e)
    {
        ChatItem it = Item(sender);
        await Clipboard.Default.SetTextAsync(it.Text);
        it.ShowCopied = true;
        await Task.Delay(1500);
        it.ShowCopied = false;
    }

    /// <summary>Send a question: optionally fold the clipboard text in, ask the AI, and add the
    /// reply to the thread.</summary>
    private async Task AskAsync(string text)
    {
        var question = text?.Trim() ?? "";
        if (question.Length is 0) return;
        Input.Text = "";

        var content = question;
        if (IncludeClipboard.IsChecked is true && Clipboard.Default.HasText)
        {
            var clip = await Clipboard.Default.GetTextAsync();
            if (!string.IsNullOrWhiteSpace(clip))
                content = $"Clipboard text:\n\"\"\"\n{clip}\n\"\"\"\n\n{question}";
            // Unchecked even when the clipboard text is blank, so each check covers a single
            // question.
            IncludeClipboard.IsChecked = false;
        }

        // The bubble shows only the typed question, never the folded-in clipboard text.
        Items.Add(new ChatItem(question, isQuestion: true));
        // Work on a copy so that _history changes only after a reply arrives; a failed request
        // leaves the thread's context untouched and the question can be asked again.
        var next = new List<ChatMessage>(_history) { new("user", content) };
        var result = await Ui.Busy(Spinner, ErrorText, () => App.Ai.RunAsync(next, "ask", default), Input);
        if (result is null) return;

        // Replacing with next keeps the system instruction first and appends the new user turn and
        // its reply.
        _history.Clear();
        _history.AddRange(next);
        _history.Add(new ChatMessage("assistant", result.Text));
        Items.Add(new ChatItem(result.Text, isQuestion: false));
        // Short pause so the new answer can be laid out before ThreadList.Height is read.
        await Task.Delay(50);
        await Scroller.ScrollToAsync(0, ThreadList.Height + 200, true);
        if (Ui.Desktop) Input.Focus();
    }
}
