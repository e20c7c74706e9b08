using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using Telmeria.Sysatia.Sync.WPF.View;
using Telmeria.Utility;
using WindowsForms = System.Windows.Forms;

namespace Telmeria.Sysatia.Sync.WPF
{
    /// <summary>
    /// Runs the tray app: the main window stays hidden behind the tray icon, and the application
    /// only ends when MainWindowViewModel.IsRunning turns false, which calls Shutdown. One instance
    /// runs per user: a later launch hands its arguments to it over an IPC channel and exits.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        const string INSTANCE_OBJECT_NAME = "SingleInstance";
        static readonly string INSTANCE_PORT_NAME = "sysaTia-instance-" + Environment.UserName;

        /// <summary>Held by the running instance for as long as it lives.</summary>
        Mutex _instance;

        /// <summary>
        /// The running instance's end of the channel.
        /// </summary>
        class InstanceServer : MarshalByRefObject
        {
            readonly App _app;

            public InstanceServer(App app)
            {
                _app = app;
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }

            public bool Signal(string[] args)
            {
                return _app.Dispatcher.Invoke(() => _app.SignalExternalCommandLineArgs(args));
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool first;
            _instance = new Mutex(true, INSTANCE_PORT_NAME, out first);
            if (!first) {
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                var running = (InstanceServer)Activator.GetObject(typeof(InstanceServer), "ipc://" + INSTANCE_PORT_NAME + "/" + INSTANCE_OBJECT_NAME);
                running.Signal(e.Args);
                Shutdown();
                return;
            }
            ChannelServices.RegisterChannel(new IpcServerChannel(INSTANCE_OBJECT_NAME, INSTANCE_PORT_NAME), false);
            RemotingServices.Marshal(new InstanceServer(this), INSTANCE_OBJECT_NAME);

            Log.Main.AddLogger(LogLevel.Information, new FileLogger(Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "application.log")));
            Log.Main.AddLogger(LogLevel.Debug, new BugReportLogger(GlobalOptions.Instance.OrganizationUuid, LogLevel.Warning, 15));
            Log.Main.Info("Application starts (Version: {0}-{1}; Platform: {2})",
                typeof(App).Assembly.GetName().Version,
                Environment.Is64BitProcess ? 64 : 32, Environment.OSVersion.VersionString);

            // Everything is set up while the window initializes: tray icon, menu, model events,
            // automatic login or the connection wizard.
            MainWindow = new MainWindow();
        }

        /// <summary>
        /// Another launch is answered as a click on the tray icon.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Log.Main.Debug("Launched again ({0})", string.Join(" ", args));
            ((MainWindow)MainWindow).Systray_MouseClick(null, new WindowsForms.MouseEventArgs(WindowsForms.MouseButtons.Left, 1, 0, 0, 0));
            return true;
        }
    }
}
