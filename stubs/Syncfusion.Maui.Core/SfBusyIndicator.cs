// Stands in for Syncfusion's SfBusyIndicator (Syncfusion.Maui.Core), which NuGet here does not
// serve: MAUI's own activity indicator, running while IsRunning.
namespace Syncfusion.Maui.Core;

public class SfBusyIndicator : ActivityIndicator
{
    public SfBusyIndicator()
    {
        IsVisible = false;
        HeightRequest = WidthRequest = 24;
    }
}
