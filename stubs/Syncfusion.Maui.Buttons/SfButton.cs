// Stands in for Syncfusion's SfButton (Syncfusion.Maui.Buttons), which NuGet here does not serve:
// MAUI's own button, with its Text, Clicked and styles.
namespace Syncfusion.Maui.Buttons;

public class SfButton : Button
{
}
