// Stands in for Syncfusion's SfRating, RatingSettings and RatingPrecision (Syncfusion.Maui.Inputs),
// which NuGet here does not serve: a row of star buttons on MAUI's own layout, Value from 0 to ItemCount.
namespace Syncfusion.Maui.Inputs;

public enum RatingPrecision { Standard, Half, Exact }

public class RatingSettings : BindableObject
{
    public static readonly BindableProperty RatedFillProperty = BindableProperty.Create(nameof(RatedFill), typeof(Color), typeof(RatingSettings), Colors.Goldenrod);
    public static readonly BindableProperty RatedStrokeProperty = BindableProperty.Create(nameof(RatedStroke), typeof(Color), typeof(RatingSettings), Colors.Goldenrod);
    public static readonly BindableProperty UnratedStrokeProperty = BindableProperty.Create(nameof(UnratedStroke), typeof(Color), typeof(RatingSettings), Colors.Gray);

    public Color RatedFill { get => (Color)GetValue(RatedFillProperty); set => SetValue(RatedFillProperty, value); }
    public Color RatedStroke { get => (Color)GetValue(RatedStrokeProperty); set => SetValue(RatedStrokeProperty, value); }
    public Color UnratedStroke { get => (Color)GetValue(UnratedStrokeProperty); set => SetValue(UnratedStrokeProperty, value); }
}

public class SfRating : HorizontalStackLayout
{
    private double value;
    private int itemCount = 5;

    public event EventHandler<ValueChangedEventArgs>? ValueChanged;

    public RatingSettings RatingSettings { get; set; } = new();
    public RatingPrecision Precision { get; set; }
    public double ItemSize { get; set; } = 30;
    public double ItemSpacing { get => Spacing; set => Spacing = value; }

    public int ItemCount
    {
        get => itemCount;
        set { itemCount = value; Draw(); }
    }

    /// <summary>From 0 (not rated) to ItemCount; a standard precision gives whole stars.</summary>
    public double Value
    {
        get => value;
        set
        {
            var v = Math.Clamp(Precision == RatingPrecision.Standard ? Math.Round(value) : value, 0, itemCount);
            if (v == this.value) return;
            var old = this.value;
            this.value = v;
            Draw();
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, v));
        }
    }

    public SfRating() => Draw();

    private void Draw()
    {
        Clear();
        // A star is filled only once Value reaches it, so 3.5 shows three stars. Syncfusion draws
        // part of a star for half or exact precision.
        for (int i = 1; i <= itemCount; i++)
        {
            int stars = i;
            var star = new Button
            {
                Text = i <= value ? "★" : "☆",
                FontSize = ItemSize * 0.7,
                TextColor = i <= value ? RatingSettings.RatedFill : RatingSettings.UnratedStroke,
                Background = Brush.Transparent,
            };
            star.Clicked += (_, _) => Value = stars;
            Add(star);
        }
    }
}
