using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Syncfusion.Licensing;
using Syncfusion.Maui.Core.Hosting;

namespace ClipAssist {
	public static class MauiProgram {
		public static MauiApp CreateMauiApp() {
			const string license = "YOUR_SYNCFUSION_LICENSE_KEY";
			if (license.Length > 0) {
				SyncfusionLicenseProvider.RegisterLicense(license);
			}
			// Must be set before the builder runs, so App and anything it creates use the Windows
			// host instead of BasicHost.
#if WINDOWS
			App.Host = WinHost.WindowsHost.Instance;
#endif
			MauiAppBuilder builder = MauiApp.CreateBuilder(true);
			builder
				.UseMauiApp<App>()
				.ConfigureSyncfusionCore()
				.ConfigureFonts(fonts => {
					fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
					fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				})
#if WINDOWS
				.ConfigureLifecycleEvents(events => {
					// Hands each native window to the Windows host as it is created, so it can
					// apply window and shortcut hooks.
					events.AddWindows(w => w.OnWindowCreated(window => WinHost.WindowsHost.Instance.OnWindowCreated(window)));
				})
#endif
				;
			return builder.Build();
		}
	}
}
