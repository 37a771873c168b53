// Stands in for Syncfusion's ConfigureSyncfusionCore (Syncfusion.Maui.Core.Hosting), which NuGet
// here does not serve. The stand-in controls are plain MAUI views and need no handlers of their own.
namespace Syncfusion.Maui.Core.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
}
