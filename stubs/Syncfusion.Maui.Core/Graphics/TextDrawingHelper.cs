// Stands in for Syncfusion's text drawing helper (Syncfusion.Maui.Core), which NuGet here does not
// serve: draws a text centred in a rectangle on a MAUI Graphics canvas, in a text style.
namespace Syncfusion.Maui.Core.Graphics
{
    public sealed record TextStyle(string? FontFamily, double FontSize, FontAttributes FontAttributes, Color TextColor);
}

namespace Syncfusion.Maui.Core
{
    using Syncfusion.Maui.Core.Graphics;

    public class TextDrawingHelper
    {
        public void DrawText(ICanvas canvas, string text, TextStyle style, RectF bounds)
        {
            if (string.IsNullOrEmpty(text)) return;
            canvas.FontColor = style.TextColor;
            canvas.FontSize = (float)style.FontSize;
            canvas.Font = new Microsoft.Maui.Graphics.Font(style.FontFamily,
                style.FontAttributes.HasFlag(FontAttributes.Bold) ? FontWeights.Bold : FontWeights.Normal,
                style.FontAttributes.HasFlag(FontAttributes.Italic) ? FontStyleType.Italic : FontStyleType.Normal);
            canvas.DrawString(text, bounds, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }
}
