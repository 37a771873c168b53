// Stands in for Syncfusion's SfSegmentedControl, SfSegmentItem and SelectionIndicatorSettings
// (Syncfusion.Maui.Buttons), which NuGet here does not serve: a row of MAUI buttons, one a
// segment, the selected one drawn in the indicator's colours.
using System.Collections;

namespace Syncfusion.Maui.Buttons;

public class SfSegmentItem
{
    public string Text { get; set; } = "";
}

public class SelectionIndicatorSettings : BindableObject
{
    public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(SelectionIndicatorSettings), Brush.Gray);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SelectionIndicatorSettings), Colors.White);

    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }
}

public class SegmentSelectionChangedEventArgs(int? oldIndex, int? newIndex) : EventArgs
{
    public int? OldIndex { get; } = oldIndex;
    public int? NewIndex { get; } = newIndex;
}

public class SfSegmentedControl : HorizontalStackLayout
{
    private IEnumerable? itemsSource;
    private int? selectedIndex;
    private SelectionIndicatorSettings selectionIndicatorSettings = new();

    public SfSegmentedControl() => Spacing = 2;

    public event EventHandler<SegmentSelectionChangedEventArgs>? SelectionChanged;

    /// <summary>
    /// A plain property, read only when Draw builds the buttons, so a height set after ItemsSource
    /// takes effect at the next redraw, unlike the Syncfusion control, where changing it resizes
    /// the segments.
    /// </summary>
    public double SegmentHeight { get; set; } = 40;

    public SelectionIndicatorSettings SelectionIndicatorSettings
    {
        get => selectionIndicatorSettings;
        set { selectionIndicatorSettings = value; Draw(); }
    }

    /// <summary>SfSegmentItems, or any items shown by their text.</summary>
    public IEnumerable? ItemsSource
    {
        get => itemsSource;
        set { itemsSource = value; Draw(); }
    }

    public int? SelectedIndex
    {
        get => selectedIndex;
        set
        {
            if (selectedIndex == value) return;
            var old = selectedIndex;
            selectedIndex = value;
            Draw();
            SelectionChanged?.Invoke(this, new SegmentSelectionChangedEventArgs(old, value));
        }
    }

    private void Draw()
    {
        Clear();
        int i = 0;
        foreach (var item in itemsSource ?? Array.Empty<object>())
        {
            int index = i++;
            var on = index == selectedIndex;
            var segment = new Button
            {
                Text = item is SfSegmentItem s ? s.Text : item?.ToString(),
                HeightRequest = SegmentHeight,
                Background = on ? SelectionIndicatorSettings.Background : Brush.Transparent,
                TextColor = on ? SelectionIndicatorSettings.TextColor : null,
            };
            segment.Clicked += (_, _) => SelectedIndex = index;
            Add(segment);
        }
    }
}
