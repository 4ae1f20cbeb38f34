/*
 * The program's start: keeps one running instance, opens the log, loads the settings and the
 * strings of the chosen language, lets RegisterHelper decide the licence, then shows MainWindow.
 */
using System;
using System.Windows;
using IxveTor.UI;

namespace IxveTor {
	public partial class App : Application {
		protected override void OnStartup(StartupEventArgs e) {
			base.OnStartup(e);
			// A second start brings the running instance forward and ends.
			if (!SingleInstance.InitializeAsFirstInstance("PrireVel Screen Recorder")) {
				Shutdown();
				return;
			}

			DebugHelper.Init(AppSettings.LogFilePath);
			SettingsManager.LoadSettings();
			AppSettings.HasAccessError = SettingsManager.TryWriteAccess() != FileOperationResult.Success;

			ResourceStringHelper.SetLanguage(AppRecSettings.Settings.UseLanguage);
			var err = ResourceStringHelper.LoadAllResourceStrings();
			if (err != 0) {
				DebugHelper.WriteLine((err > 0) ? "Load specified language failed, use default language." : "Load resource strings failed, use default strings.");
			}

			RegisterHelper.CheckRegistration();

			new IxveTor.MainWindow().Show();
		}

		private void Application_Activated(object sender, EventArgs e) {
			IxveTor.MainWindow.StaticMainWin?.OnAppActivated();
		}

		private void Application_Deactivated(object sender, EventArgs e) {
			IxveTor.MainWindow.StaticMainWin?.OnAppDeactivated();
		}

		private void Application_Exit(object sender, ExitEventArgs e) {
			SingleInstance.Cleanup();
			DebugHelper.WaitForOnlineLog();
		}
	}
}
