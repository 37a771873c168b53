namespace ClipAssist.Pages;

using System.ComponentModel;
using System.Runtime.CompilerServices;

// One bubble of the Ask thread: the user's question or the AI's answer.
public sealed class ChatItem(string text, bool isQuestion) : INotifyPropertyChanged {
    bool _showCopied;

    public string Text { get; } = text;
    public bool IsQuestion { get; } = isQuestion;

    // Only an answer can go into the app, and only where the host can insert.
    public bool CanInsert => !IsQuestion && App.Host.CanInsert;

    // The "Copied" note after Copy.
    public bool ShowCopied {
        get => _showCopied;
        set { _showCopied = value; Changed(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    void Changed([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

// Questions and answers of the Ask thread take their own templates.
public sealed class ChatTemplateSelector : DataTemplateSelector {
    public DataTemplate Question { get; set; } = null!;
    public DataTemplate Answer { get; set; } = null!;

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        => item is ChatItem { IsQuestion: true } ? Question : Answer;
}
