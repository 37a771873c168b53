/*
 * Builds the item template for editable prompt entries on the settings page, and holds three value
 * converters used by bindings. Each templated item shows a bound icon and label, a Reset link
 * wired to OnResetClicked, and an editor bound to the item's "Text" that grows as text changes.
 * Styles are looked up in the page's resources first, then the application's. The converters turn
 * booleans into strings or option-selected flags, and test values for null.
 */
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using System.Globalization;

namespace ClipAssist.Pages;

public partial class SettingsPage : ContentPage
{
    private DataTemplate CreatePromptTemplate()
    {
        return new DataTemplate(() =>
        {
            var iconLabel = new Label
            {
                Style = FindResource("ActionIcon") as Style
            };
            iconLabel.SetBinding(Label.TextProperty, "Icon");

            var titleLabel = new Label
            {
                Style = FindResource("Strong") as Style
            };
            titleLabel.SetBinding(Label.TextProperty, "Label");

            var header = new HorizontalStackLayout
            {
                Spacing = 6
            };
            header.Children.Add(iconLabel);
            header.Children.Add(titleLabel);

            var resetButton = new SfButton
            {
                Text = "Reset",
                Style = FindResource("LinkButton") as Style
            };
            // Putting the reset button in the Auto column and the header in the Star column pushes
            // Reset to the right edge.
            Grid.SetColumn(resetButton, 1);
            // Every item the template creates subscribes its own button.
            resetButton.Clicked += OnResetClicked;

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            headerGrid.Children.Add(header);
            headerGrid.Children.Add(resetButton);

            var promptEditor = new Editor
            {
                FontSize = 13,
                AutoSize = EditorAutoSizeOption.TextChanges,
                MinimumHeightRequest = 60
            };
            promptEditor.SetBinding(Editor.TextProperty, "Text");

            var promptInput = new SfTextInputLayout
            {
                Hint = "Prompt",
                Content = promptEditor
            };

            var container = new VerticalStackLayout
            {
                Spacing = 6,
                Margin = new Thickness(0, 10, 0, 0)
            };
            container.Children.Add(headerGrid);
            container.Children.Add(promptInput);
            return container;
        });
    }

    /// <summary>
    /// When neither dictionary holds the key, this returns null, so the `as Style` casts give null
    /// and the control keeps its default look.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
        {
            return value;
        }
        return null;
    }
}

public class BoolToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var parts = (parameter as string)?.Split('|');
        var trueValue = parts?[0] ?? "True";
        // With parameter "On|Off", true gives "On" and false gives "Off". With no parameter, they
        // give "True" and "False". With "On" alone, false gives "False".
        var falseValue = parts?.Length > 1 ? parts[1] : "False";
        return value is true ? trueValue : falseValue;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a string equal to the parameter's first part maps back to true. With no parameter,
        // the comparison is against null and yields false.
        return value is string s && s == (parameter as string)?.Split('|')[0];
    }
}

public class BoolToIntConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The boolean acts as option index 0 or 1. Value true with parameter "1" gives true, and
        // with "0" gives false. A non-numeric parameter makes int.Parse throw.
        int spinnerIndex = value is true ? 1 : 0;
        if (parameter is string paramStr)
        {
            int selectedIndex = int.Parse(paramStr);
            return spinnerIndex == selectedIndex;
        }
        // Without a parameter, the value passes through unchanged.
        return value;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a true value with parameter "1" yields true. A false value is an option being
        // cleared: it writes nothing back, so it can't undo the pick of the other option.
        if (value is true && parameter is string paramStr)
        {
            int spinnerIndex = int.Parse(paramStr);
            if (spinnerIndex == 1)
            {
                return true;
            }
        }
        // A true value with any other parameter, such as "0", writes false.
        return value is true ? false : Binding.DoNothing;
    }
}

public class NotNullConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        bool notNull = value is not null;
        // Only the exact, case-sensitive "Invert" flips the result, so null then converts to true.
        bool invert = parameter is string s && s == "Invert";
        return invert ? !notNull : notNull;
    }
    /// <summary>
    /// One-way only; any write-back throws.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
