/*
 * Runs the daemon's main loop. It sets up logging, creates the D-Bus API objects and the platform
 * layer, and starts listening. It then repeatedly takes the session bus, registers those objects,
 * claims the well-known name and pumps messages until the bus disconnects. While connected, model
 * state changes drive the account API's IsActive flag. After a disconnect it releases the name and
 * starts over, so the method never returns normally and leaves only through an exception, such as
 * failing to own the name.
 */
using System;
using System.Linq;
using Telmeria.Sysatia.Sync.Miscellaneous;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;
using Telmeria.Utility;
using Telmeria.Sysatia.Sync.IPC;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	public class Server
	{
		[CommandAction("main-loop", Description = "OPT_MAINLOOP_DESC")]
		public void MainLoop([CommandParameter(Description = "OPT_MAINLOOP_VERBOSE", Kind = ParamKind.NoValue)] bool verbose, [CommandParameter(Description = "OPT_MAINLOOP_DEBUG", Kind = ParamKind.NoValue)] bool debug)
		{
			LogLevel stdOutputLevel = LogLevel.Information;
			if (verbose)
				stdOutputLevel = LogLevel.Debug;
			// Debug is checked last, so it overrides verbose when both are set.
			if (debug)
				stdOutputLevel = LogLevel.FullDebug;

			Log.Main.PrintExceptionTrace = debug || verbose;
			Log.Main.AddLogger(stdOutputLevel, new FileLogger(System.IO.Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "application.log")));
			// Console logging is added only when standard input is a terminal.
			if (Mono.Unix.Native.Syscall.isatty(0))
				Log.Main.AddLogger(stdOutputLevel, new CallbackWriter(Console.WriteLine));
			System.Net.ServicePointManager.DefaultConnectionLimit = 20;

			var commonApi = new DBusGeneralIPC();
			var accountApi = new DBusAccountIPC();
			var settingsApi = new DBusSettingsIPC();
			var applicationApi = new DBusApplication();
			// Platform setup receives the account API's item-change callback, so it must come
			// after accountApi is created.
			LinuxPlatformManager.Setup(accountApi.RaiseItemChangedEvent);
			Log.Main.AddLogger(LogLevel.Debug, new BugReportLogger(GlobalOptions.Instance.OrganizationUuid, LogLevel.Warning, 15));

			accountApi.ListenCore();

			Log.Main.Info("Application starts (Version: {0}-{1}; Platform: {2})", 
				System.Reflection.Assembly.GetEntryAssembly().GetName().Version,
				Environment.Is64BitProcess ? 64 : 32, Environment.OSVersion.VersionString);
			Log.Main.Debug("Use native FS watcher: {0}", Environment.GetEnvironmentVariable("MONO_MANAGED_WATCHER") == null);
			while (true) {
				var bus = DBus.Bus.Session;
				commonApi.Register(bus);
				accountApi.Register(bus);
				settingsApi.Register(bus);
				applicationApi.Register(bus);
				// Allows others to connect to us
				var response = bus.RequestName("com.sysaTia");
				// Both replies mean this process holds the name; any other reply aborts the loop
				// with an exception.
				if (response != org.freedesktop.DBus.RequestNameReply.PrimaryOwner
					&& response != org.freedesktop.DBus.RequestNameReply.AlreadyOwner) {
					throw new ApplicationException("Cannot own dbus");
				}
				// Paused and every later state count as active; DistinctUntilChanged passes on
				// only actual changes.
				using (var stateSubscription = Observable.FromEventPattern<StateChangedEventArgs>(
						h => Model.Instance.StateManager.StateChangedEvent += h,
						h => Model.Instance.StateManager.StateChangedEvent -= h)
					.Select( a => a.EventArgs.NewState >= StateManager.State.Paused)
					.DistinctUntilChanged()
					.Subscribe(s => accountApi.IsActive = s))
				{
					// Login runs on the thread pool so it does not hold up the message loop below.
					if (Model.Instance.IsConnected && !Model.Instance.IsLogged)
						System.Threading.ThreadPool.QueueUserWorkItem(_ => Model.Instance.Login());
					while (bus.IsConnected) {
						// Wait for requests
						bus.Iterate();
					}
				}
				// Any error from releasing the name is ignored so the outer loop goes on to
				// reconnect.
				try {
				// Release the name
					bus.ReleaseName("com.sysaTia");
				} catch { }
			}
		}
	}
}
