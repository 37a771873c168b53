// Stands in for Syncfusion's licence registration (Syncfusion.Licensing), which NuGet here does
// not serve. It keeps the key it is given but can't check one, so it never treats a key as valid:
// the controls run as unlicensed ones do.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>The key last registered; null until one is.</summary>
    public static string? RegisteredKey { get; private set; }

    public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;

    /// <summary>Always false: the stand-in has no way to check a key.</summary>
    public static bool IsLicensed => false;
}
