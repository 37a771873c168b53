/*
 * Holds a text and its one-line preview, cut at 90 characters.
 */
namespace ClipAssist.Pages;

public sealed class HistoryItem
{
    public HistoryItem(string text)
    {
        Text = text;
        // Line breaks become spaces first, so 100 characters yield 90 plus '…'.
        Preview = (text.ReplaceLineEndings(" ").Length > 90
            ? text.ReplaceLineEndings(" ")[..90] + "…"
            : text.ReplaceLineEndings(" "));
    }
    public string Text { get; }
    public string Preview { get; }
}
