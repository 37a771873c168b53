/*
 * Starts the WinUI host for the MAUI app with one instance per session, where a later launch
 * signals the running one and exits before any UI loads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace ClipAssist.WinUI
{
    public partial class App : MauiWinUIApplication, Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        /// <summary>
        /// A static field keeps the owned mutex referenced for the whole process lifetime.
        /// </summary>
        private static System.Threading.Mutex? _single;

        public App()
        {
            _single = new System.Threading.Mutex(true, "Local\\ClipAssist.Single", out bool created);
            if (!created)
            {
                // Signal the running instance, then exit quietly
                try { System.Threading.EventWaitHandle.OpenExisting(WinHost.WindowsHost.ShowEventName).Set(); }
                catch (System.Threading.WaitHandleCannotBeOpenedException) { }
                Environment.Exit(0);
            }

            this.InitializeComponent();
        }

        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
