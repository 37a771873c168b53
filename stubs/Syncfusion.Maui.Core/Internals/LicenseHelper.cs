// Stands in for Syncfusion's licence check (Syncfusion.Maui.Core.Internals), which NuGet here does
// not serve. The stand-in can't check a key, so no key is ever valid: the control runs as an
// unlicensed one, and the check says so once.
using Syncfusion.Licensing;

namespace Syncfusion.Maui.Core.Internals;

public static class LicenseHelper
{
    private static bool warned;

    /// <summary>Whether the control is licensed: never, here.</summary>
    public static bool ValidateLicense(object control, bool isInternal)
    {
        if (!SyncfusionLicenseProvider.IsLicensed && !warned)
        {
            warned = true;
            System.Diagnostics.Debug.WriteLine($"{control.GetType().Name}: no valid Syncfusion licence; running unlicensed.");
        }
        return SyncfusionLicenseProvider.IsLicensed;
    }
}
