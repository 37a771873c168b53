// Stands in for Syncfusion's SfTextInputLayout (Syncfusion.Maui.Core), which NuGet here does not
// serve: its hint shown over the field it holds, built on MAUI's own layout.
namespace Syncfusion.Maui.Core;

[ContentProperty(nameof(Content))]
public class SfTextInputLayout : VerticalStackLayout
{
    public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), "",
        propertyChanged: (b, _, v) => ((SfTextInputLayout)b).hint.Text = (string)v);

    private readonly Label hint = new() { FontSize = 12, Opacity = 0.75 };
    private View? content;

    public SfTextInputLayout()
    {
        Spacing = 2;
        Add(hint);
    }

    public string Hint
    {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }

    /// <summary>The field under the hint.</summary>
    public View? Content
    {
        get => content;
        set
        {
            if (content is not null) Remove(content);
            content = value;
            if (value is not null) Add(value);
        }
    }
}
