using System.Text.RegularExpressions;

namespace ClipAssist.Core;

public enum DiffKind { Unchanged, Removed, Added }

/// <summary>A run of the diff: its text, whitespace included.</summary>
public sealed record DiffPart(DiffKind Kind, string Text);

/// <summary>
/// A word-level diff of an original and a result. Words and the whitespace between them are
/// compared as tokens, so the unchanged and removed runs rebuild the original and the unchanged
/// and added runs the result.
/// </summary>
public static partial class WordDiff
{
    [GeneratedRegex(@"\s+|\S+")]
    private static partial Regex Token();

    public static IReadOnlyList<DiffPart> Compare(string original, string result)
    {
        var a = Token().Matches(original ?? "").Select(m => m.Value).ToArray();
        var b = Token().Matches(result ?? "").Select(m => m.Value).ToArray();

        // The common head and tail need no table.
        int head = 0;
        while (head < a.Length && head < b.Length && a[head] == b[head]) head++;
        int tail = 0;
        while (tail < a.Length - head && tail < b.Length - head && a[^(tail + 1)] == b[^(tail + 1)]) tail++;
        int n = a.Length - head - tail, m = b.Length - head - tail;

        // lcs[i, j]: the longest common subsequence of the middle parts from i and j on.
        var lcs = new int[n + 1, m + 1];
        for (int i = n - 1; i >= 0; i--)
            for (int j = m - 1; j >= 0; j--)
                lcs[i, j] = a[head + i] == b[head + j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

        var parts = new List<DiffPart>();
        void Add(DiffKind kind, string text)
        {
            if (parts.Count > 0 && parts[^1].Kind == kind) parts[^1] = parts[^1] with { Text = parts[^1].Text + text };
            else parts.Add(new DiffPart(kind, text));
        }
        for (int k = 0; k < head; k++) Add(DiffKind.Unchanged, a[k]);
        int x = 0, y = 0;
        while (x < n || y < m)
        {
            if (x < n && y < m && a[head + x] == b[head + y]) { Add(DiffKind.Unchanged, a[head + x]); x++; y++; }
            // On a tie the removal goes first, so a replaced word shows struck out before its successor.
            else if (x < n && (y == m || lcs[x + 1, y] >= lcs[x, y + 1])) { Add(DiffKind.Removed, a[head + x]); x++; }
            else { Add(DiffKind.Added, b[head + y]); y++; }
        }
        for (int k = a.Length - tail; k < a.Length; k++) Add(DiffKind.Unchanged, a[k]);
        return parts;
    }

    /// <summary>The changes: each stretch of removed and added runs with no unchanged text between counts once.</summary>
    public static int CountChanges(IReadOnlyList<DiffPart> diff) =>
        diff.Where((p, i) => p.Kind != DiffKind.Unchanged && (i == 0 || diff[i - 1].Kind == DiffKind.Unchanged)).Count();
}
