// Stands in for Syncfusion's SfComboBox (Syncfusion.Maui.Inputs), which NuGet here does not serve:
// a MAUI entry showing the selected item by its DisplayMemberPath, with the items to pick from;
// when IsEditable, typed text picks the item it names, or stands alone as Text.
using System.Collections;

namespace Syncfusion.Maui.Inputs;

public class ComboBoxSelectionChangedEventArgs(object? removed, object? added) : EventArgs
{
    public IList<object> RemovedItems { get; } = removed is null ? [] : [removed];
    public IList<object> AddedItems { get; } = added is null ? [] : [added];
}

public class SfComboBox : ContentView
{
    private readonly Entry entry = new() { IsReadOnly = true };
    private object? selectedItem;
    private bool showing;

    public SfComboBox()
    {
        Content = entry;
        entry.TextChanged += (_, e) =>
        {
            if (showing) return;
            // Typed text selects the item it names, and no item when it names none.
            var named = Items().FirstOrDefault(i => Display(i) == e.NewTextValue);
            if (!Equals(named, selectedItem)) Select(named, show: false);
        };
    }

    public event EventHandler<ComboBoxSelectionChangedEventArgs>? SelectionChanged;

    public IEnumerable? ItemsSource { get; set; }

    /// <summary>The items' property shown for each; the item's own text when empty.</summary>
    public string DisplayMemberPath { get; set; } = "";

    public bool IsEditable
    {
        get => !entry.IsReadOnly;
        set => entry.IsReadOnly = !value;
    }

    public string Placeholder
    {
        get => entry.Placeholder;
        set => entry.Placeholder = value;
    }

    public string Text
    {
        get => entry.Text ?? "";
        set => entry.Text = value;
    }

    public object? SelectedItem
    {
        get => selectedItem;
        set => Select(value, show: true);
    }

    public IEnumerable<object> Items() => ItemsSource?.Cast<object>() ?? [];

    public string Display(object? item) =>
        item is null ? "" : DisplayMemberPath.Length == 0 ? item.ToString() ?? ""
            : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString() ?? "";

    private void Select(object? item, bool show)
    {
        if (Equals(item, selectedItem)) return;
        var old = selectedItem;
        selectedItem = item;
        if (show)
        {
            showing = true;
            entry.Text = Display(item);
            showing = false;
        }
        SelectionChanged?.Invoke(this, new ComboBoxSelectionChangedEventArgs(old, item));
    }
}
