// Stands in for Syncfusion's SfTabView and SfTabItem (Syncfusion.Maui.TabView), which NuGet here
// does not serve: a row of tab headers over the selected item's content, on MAUI's own layouts.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.TabView;

public class SfTabItem
{
    public string Header { get; set; } = "";
    public View? Content { get; set; }
}

public class SfTabView : Grid
{
    private readonly HorizontalStackLayout headers = new() { Spacing = 4 };
    private readonly ContentView body = new();
    private int selectedIndex;

    public SfTabView()
    {
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowDefinitions.Add(new RowDefinition(GridLength.Star));
        this.Add(headers, 0, 0);
        this.Add(body, 0, 1);
        Items.CollectionChanged += (_, _) => Show();
    }

    public ObservableCollection<SfTabItem> Items { get; } = new();

    public int SelectedIndex
    {
        get => selectedIndex;
        set { selectedIndex = value; Show(); }
    }

    private void Show()
    {
        headers.Clear();
        for (int i = 0; i < Items.Count; i++)
        {
            int index = i;
            var header = new Button { Text = Items[i].Header, FontAttributes = i == selectedIndex ? FontAttributes.Bold : FontAttributes.None };
            header.Clicked += (_, _) => SelectedIndex = index;
            headers.Add(header);
        }
        body.Content = selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex].Content : null;
    }
}
