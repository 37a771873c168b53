/*
 * Holds process-wide static services: the host integration, the session, the settings and a lazily
 * built AI service. It opens one navigation window rooted at the actions page. ShowStart brings
 * each window back to that root on the main thread and refreshes it. Host must be set before Ai is
 * first read.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ClipAssist {

	public partial class App : Application {
		public static IHostIntegration Host { get; set; } = new BasicHost();
		public static Session Session { get; } = new Session();
		public static AppSettings Settings { get; } = new AppSettings();
		public static AiService Ai {
			// Built on first read, so the service keeps the Host and Settings it was given then;
			// assigning Host later does not reach it.
			get { return _ai ?? (_ai = new AiService(Settings, Host)); }
		}

		public App() {
			InitializeComponent();
			RequestedThemeChanged += static (_, _) => MainThread.BeginInvokeOnMainThread(Host.ThemeChanged);
		}

		protected override Window CreateWindow(IActivationState activationState) {
			return new Window(new NavigationPage(new Pages.ActionsPage())) {
				Title = "ClipAssist",
				Width = 640,
				Height = 520,
				MinimumWidth = 480,
				MinimumHeight = 460
			};
		}

		public static void ShowStart() {
			MainThread.BeginInvokeOnMainThread(async () => {
				foreach (Window window in Current?.Windows ?? Array.Empty<Window>()) {
					if (window.Page is NavigationPage nav) {
						// Modal pages are popped first because PopToRootAsync only unwinds the
						// regular navigation stack.
						if (nav.Navigation.ModalStack.Count > 0) {
							await nav.Navigation.PopModalAsync(false);
						}
						await nav.PopToRootAsync(false);
						if (nav.RootPage is Pages.ActionsPage page) {
							page.Refresh(true);
						}
					}
				}
			});
		}

		static AiService _ai;
	}
}
