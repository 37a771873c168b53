// Stands in for Syncfusion's SfCheckBox (Syncfusion.Maui.Buttons), which NuGet here does not
// serve: MAUI's check box with its text beside it; IsChecked is a bool? as in the real control.
namespace Syncfusion.Maui.Buttons;

public class SfCheckBox : HorizontalStackLayout
{
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false,
        BindingMode.TwoWay, propertyChanged: (b, _, v) => ((SfCheckBox)b).box.IsChecked = (bool?)v == true);

    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfCheckBox), "",
        propertyChanged: (b, _, v) => ((SfCheckBox)b).label.Text = (string)v);

    private readonly CheckBox box = new();
    private readonly Label label = new() { VerticalOptions = LayoutOptions.Center };

    public SfCheckBox()
    {
        Spacing = 4;
        box.CheckedChanged += (_, e) => IsChecked = e.Value;
        Add(box);
        Add(label);
    }

    public bool? IsChecked
    {
        get => (bool?)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
