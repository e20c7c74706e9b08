using System;
using System.IO;
using System.Windows;
using Telmeria.Sysatia.Sync.WPF.View;
using Telmeria.Utility;

namespace Telmeria.Sysatia.Sync.WPF
{
    /// <summary>
    /// Runs the tray app: the main window stays hidden behind the tray icon, and the application
    /// only ends when MainWindowViewModel.IsRunning turns false, which calls Shutdown.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.Main.AddLogger(LogLevel.Information, new FileLogger(Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "application.log")));
            Log.Main.AddLogger(LogLevel.Debug, new BugReportLogger(GlobalOptions.Instance.OrganizationUuid, LogLevel.Warning, 15));
            Log.Main.Info("Application starts (Version: {0}-{1}; Platform: {2})",
                typeof(App).Assembly.GetName().Version,
                Environment.Is64BitProcess ? 64 : 32, Environment.OSVersion.VersionString);

            // Everything is set up while the window initializes: tray icon, menu, model events,
            // automatic login or the connection wizard.
            MainWindow = new MainWindow();
        }
    }
}
