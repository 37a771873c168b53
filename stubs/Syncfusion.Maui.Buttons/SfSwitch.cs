// Stands in for Syncfusion's SfSwitch (Syncfusion.Maui.Buttons), which NuGet here does not serve:
// MAUI's own switch, with IsOn as a bool? as in the real control.
namespace Syncfusion.Maui.Buttons;

public class SfSwitch : Switch
{
    public bool? IsOn
    {
        get => IsToggled;
        set => IsToggled = value == true;
    }
}
