using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using DBus;
using Telmeria.Sysatia.Sync;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;
using Telmeria.Sysatia.Sync.Linux.CLI;
using Telmeria.WS;
using Xunit;

namespace Sysatia.Tests
{
	/// <summary>
	/// The daemon's objects registered as Server registers them on the session bus, called through
	/// proxies of another connection. Needs a session bus: run inside dbus-run-session with
	/// DBUS_SYSTEM_BUS_ADDRESS set to the session bus address.
	/// </summary>
	public delegate void ChangedCallback(string iface, System.Collections.Generic.Dictionary<string, object> changed, string[] invalidated);

	/// <summary>
	/// The PropertiesChanged signal as a client reads it: dbus-sharp reads a dictionary only into
	/// a Dictionary, not into the IDictionary of the daemon's Properties interface.
	/// </summary>
	[Interface("org.freedesktop.DBus.Properties")]
	public interface PropertiesSignal
	{
		event ChangedCallback PropertiesChanged;
	}

	sealed class Daemon : IDisposable
	{
		public const string NAME = "com.sysaTia";

		static readonly Lazy<Bus[]> _buses = new Lazy<Bus[]>(() => {
			var server = Iterating(() => Bus.Session);
			server.RequestName(NAME);
			return new[] { server, Iterating(() => new Bus(Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS"))) };
		});

		/// <summary>
		/// Opens a connection on a thread of its own that serves it, as the daemon's loop does.
		/// </summary>
		static Bus Iterating(Func<Bus> open)
		{
			Bus bus = null;
			Exception error = null;
			var ready = new ManualResetEventSlim();
			new Thread(() => {
				try {
					bus = open();
				} catch (Exception e) {
					error = e;
				} finally {
					ready.Set();
				}
				while (bus != null && bus.IsConnected) {
					try {
						bus.Iterate();
					} catch (Exception e) when (!(e is ThreadAbortException)) {
						// A signal the client cannot read must not end the test run.
						Console.Error.WriteLine(e);
					}
				}
			}) { IsBackground = true }.Start();
			ready.Wait();
			if (error != null)
				throw error;
			return bus;
		}

		public static Bus Server { get { return _buses.Value[0]; } }
		public static Bus Client { get { return _buses.Value[1]; } }

		public readonly TestClient User;
		readonly PlatformManager _platform = PlatformManager.Instance;
		readonly DBusGeneralIPC _general;
		readonly DBusAccountIPC _account;
		readonly DBusSettingsIPC _settings;
		readonly DBusApplication _application;

		public Daemon()
		{
			User = TestClient.Fresh();
			_general = new DBusGeneralIPC();
			_account = new DBusAccountIPC();
			_settings = new DBusSettingsIPC();
			_application = new DBusApplication();
			LinuxPlatformManager.Setup(_account.RaiseItemChangedEvent);
			_account.ListenCore();
			_general.Register(Server);
			_account.Register(Server);
			_settings.Register(Server);
			_application.Register(Server);
		}

		public T Get<T>(string path)
		{
			return Client.GetObject<T>(NAME, new ObjectPath(path));
		}

		public object Read(string path, string iface, string property)
		{
			return Get<Properties>(path).Get(iface, property);
		}

		public IDBusGeneral General { get { return Get<IDBusGeneral>(DBusGeneralIPC.OBJECT_PATH); } }
		public IDBusAccount Account { get { return Get<IDBusAccount>(DBusAccountIPC.OBJECT_PATH); } }

		/// <summary>
		/// Logs in through the bus with the hub in the user's folder, and waits for the first pass.
		/// </summary>
		public Daemon LogIn()
		{
			User.CreateAccount();
			TestClient.WaitForPass(() => General.Login(User.Mail, TestClient.PASSWORD, User.Folder));
			return this;
		}

		/// <summary>
		/// A backup of a new folder holding one file, created through the bus; returns its object path.
		/// </summary>
		public string CreateBackup(out string folder)
		{
			folder = Path.Combine(User.Root, "My Docs");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "doc.txt"), "document");
			Account.CreateBackup(folder, "", "", 2, true);
			return DBusBackup.PATH_PARENT + "/My_Docs";
		}

		public void Dispose()
		{
			_general.Dispose();
			_account.Dispose();
			_settings.Unregister(Server);
			_application.Dispose();
			PlatformManager.Instance = _platform;
		}

		public static void Within(Func<bool> condition)
		{
			var end = DateTime.UtcNow.AddSeconds(20);
			while (!condition()) {
				Assert.True(DateTime.UtcNow < end, "condition not met in time");
				Thread.Sleep(50);
			}
		}
	}

	public class DaemonTests
	{
		const string SETTINGS = "com.sysatia.settings";
		const string GENERAL = "com.sysatia.general";
		const string ACCOUNT = "com.sysatia.account";
		const string BACKUP = "com.sysatia.backup";

		[Fact]
		public void NoOrUnknownCommandPrintsTheCommands()
		{
			var output = new StringWriter();
			var previous = Console.Out;
			var previousError = Console.Error;
			Console.SetOut(output);
			Console.SetError(output);
			try {
				Assert.Equal(0, Program.Main(new string[0]));
				Assert.Equal(1, Program.Main(new[] { "no-such-command" }));
				Assert.Equal(1, Program.Main(new[] { "main-loop", "--no-such-flag" }));
			} finally {
				Console.SetOut(previous);
				Console.SetError(previousError);
			}
			Assert.Contains("main-loop", output.ToString());
			Assert.Contains(Translations.OPT_MAINLOOP_DESC, output.ToString());
			Assert.Contains(Translations.CLI_FOOTER, output.ToString());
		}

		[Fact]
		public void SettingsAreReadAndWrittenByPropertyAndByName()
		{
			using (var d = new Daemon()) {
				d.Get<Properties>(DBusSettingsIPC.OBJECT_PATH).Set(SETTINGS, "UploadSpeedLimit", 4096L);
				Assert.Equal(4096L, GlobalOptions.Instance.UploadSpeedLimit);
				var settings = d.Get<IDBusSettings>(DBusSettingsIPC.OBJECT_PATH);
				Assert.Equal("4096", settings.GetSetting("UploadSpeedLimit"));
				settings.SetSetting("UseRecycleBin", "false");
				Assert.Equal(false, d.Read(DBusSettingsIPC.OBJECT_PATH, SETTINGS, "UseRecycleBin"));
				Assert.Equal(4096L, d.Get<Properties>(DBusSettingsIPC.OBJECT_PATH).GetAll(SETTINGS)["UploadSpeedLimit"]);
			}
		}

		[Fact]
		public void BadProxyHostOrPortIsRefused()
		{
			using (var d = new Daemon()) {
				var settings = d.Get<IDBusSettings>(DBusSettingsIPC.OBJECT_PATH);
				Assert.Contains("not a valid hostname", Assert.ThrowsAny<Exception>(() => settings.SetProxy("bad host", 3128)).Message);
				Assert.Contains("not a valid port", Assert.ThrowsAny<Exception>(() => settings.SetProxy("proxy.example", 70000)).Message);
				Assert.False(GlobalOptions.Instance.ProxyEnabled);
				settings.SetAuthenticatedProxy("proxy.example", 3128, "bob", "pw");
				Assert.Equal("bob", d.Read(DBusSettingsIPC.OBJECT_PATH, SETTINGS, "ProxyUsername"));
				Assert.Equal(true, d.Read(DBusSettingsIPC.OBJECT_PATH, SETTINGS, "ProxyEnabled"));
			}
		}

		[Fact]
		public void LoginThenAccountProperties()
		{
			using (var d = new Daemon().LogIn()) {
				// dbus-sharp cannot read the structures GetAll holds here, so each property is read alone.
				var account = d.Get<Properties>(DBusAccountIPC.OBJECT_PATH);
				Assert.Equal(d.User.Mail, account.Get(ACCOUNT, "Account"));
				Assert.Equal(RootPathController.NormalizedPath(d.User.Folder), account.Get(ACCOUNT, "SynchronizedDir"));
				Assert.Equal(WebService.DEFAULT_QUOTA, account.Get(ACCOUNT, "TotalBytes"));
				Assert.Equal("SynchonizationDone", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
			}
		}

		[Fact]
		public void WrongPasswordIsRefusedAndReported()
		{
			using (var d = new Daemon()) {
				d.User.CreateAccount();
				var messages = new BlockingCollection<string>();
				var general = d.General;
				general.Messages += (level, message, path) => messages.Add(level + " " + message);
				Assert.ThrowsAny<Exception>(() => general.Login(d.User.Mail, "wrong", "none"));
				Assert.Contains("Error", messages.Take(new CancellationTokenSource(10000).Token));
				Assert.Equal("Disconnected", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				Assert.Single(general.LastMessages, m => m.Message.Level == CoreMessage.eLevel.Error);
			}
		}

		[Fact]
		public void ItemStatusOfASynchronizedFile()
		{
			using (var d = new Daemon().LogIn()) {
				var path = d.User.Write("a.txt", "hello");
				TestClient.WaitForPass(() => d.Account.SynchronizeNow());
				var status = d.Account.GetItemStatus(path);
				Assert.Equal("Synchronized", status.Status);
				Assert.True(status.CanBePublished);
				Assert.False(status.IsPublished);
			}
		}

		[Fact]
		public void ChangedItemsAreSignalled()
		{
			using (var d = new Daemon().LogIn()) {
				var changed = new BlockingCollection<string>();
				d.Account.ItemChanged += changed.Add;
				var path = d.User.Write("b.txt", "hello");
				TestClient.WaitForPass(() => d.Account.SynchronizeNow());
				Assert.Equal(path, changed.Take(new CancellationTokenSource(10000).Token));
			}
		}

		[Fact]
		public void PublishGivesAUrlAndAListedPublication()
		{
			using (var d = new Daemon().LogIn()) {
				var path = d.User.Write("report.txt", "public");
				TestClient.WaitForPass(() => d.Account.SynchronizeNow());
				d.Account.Publish(path);
				Assert.Equal("public", File.ReadAllText(new Uri(d.Account.GetPublishUrl(path)).LocalPath));
				Assert.Contains("AlreadyPublished", Assert.ThrowsAny<Exception>(() => d.Account.Publish(path)).Message);
				d.Account.Unpublish(path);
				Assert.Equal("", d.Account.GetPublishUrl(path));
				d.Account.PublishWithDuration(path, 2);
				var published = d.Account.PublishedFiles.Single();
				Assert.Equal(path, published.AbsolutePath);
				Assert.InRange(published.EndDate - (long)(DateTime.UtcNow - TimeStampedMessage.EPOCH).TotalSeconds, 2 * 86400 - 60, 2 * 86400);
			}
		}

		[Fact]
		public void SynchronizedDirAndExcludedFoldersAreSet()
		{
			using (var d = new Daemon().LogIn()) {
				var properties = d.Get<Properties>(DBusAccountIPC.OBJECT_PATH);
				properties.Set(ACCOUNT, "ExcludedFolders", new[] { "private" });
				Assert.True(Model.Instance.PathController.GetSynchronizedDirByName("default").UserFilters.IsMatch("private/a.txt"));
				properties.Set(ACCOUNT, "SynchronizedDir", "none");
				Assert.Equal("", properties.Get(ACCOUNT, "SynchronizedDir"));
				Assert.False(Model.Instance.PathController.GetSynchronizedDirByName("default").IsActive);
			}
		}

		[Fact]
		public void BackupIsCreatedListedAndConfigured()
		{
			using (var d = new Daemon().LogIn()) {
				string folder;
				var path = d.CreateBackup(out folder);
				Assert.Contains(path, Daemon.Client.GetChildNodes(Daemon.NAME, new ObjectPath(DBusBackup.PATH_PARENT)));
				var properties = d.Get<Properties>(path);
				Assert.Equal("My Docs", properties.Get(BACKUP, "Name"));
				Assert.Equal("Monthly", properties.Get(BACKUP, "Frequency"));
				Assert.Equal("Keep", properties.Get(BACKUP, "DeletePolicy"));
				var changed = new BlockingCollection<string>();
				d.Get<PropertiesSignal>(path).PropertiesChanged += (iface, values, names) => changed.Add(string.Join(",", names));
				properties.Set(BACKUP, "Frequency", "weekly");
				properties.Set(BACKUP, "VersionsKept", 5);
				Assert.Equal("Weekly", properties.Get(BACKUP, "Frequency"));
				Assert.Equal(5, properties.GetAll(BACKUP)["VersionsKept"]);
				Assert.Equal("Frequency", changed.Take(new CancellationTokenSource(10000).Token));
			}
		}

		[Fact]
		public void BackupNowUploadsTheFolder()
		{
			using (var d = new Daemon().LogIn()) {
				string folder = null, path = null;
				TestClient.WaitForPass(() => path = d.CreateBackup(out folder));
				var last = (long)d.Read(path, BACKUP, "LastBackup");
				Assert.True(last > 0);
				File.WriteAllText(Path.Combine(folder, "more.txt"), "12345");
				TestClient.WaitForPass(() => d.Get<IDBusBackup>(path).BackupNow());
				Assert.True((long)d.Read(path, BACKUP, "LastBackup") >= last);
				Assert.Equal((long)"document12345".Length, d.Read(path, BACKUP, "Size"));
			}
		}

		[Fact]
		public void DownloadIntoANonEmptyFolderIsRefused()
		{
			using (var d = new Daemon().LogIn()) {
				string folder;
				var backup = d.Get<IDBusBackup>(d.CreateBackup(out folder));
				TestClient.WaitForPass(() => backup.BackupNow());
				Assert.Contains("must be empty", Assert.ThrowsAny<Exception>(() => backup.DownloadInto(folder)).Message);
				var target = Path.Combine(d.User.Root, "restored");
				backup.DownloadInto(target);
				Daemon.Within(() => File.Exists(Path.Combine(target, "doc.txt")));
			}
		}

		[Fact]
		public void DeletedBackupLeavesTheBus()
		{
			using (var d = new Daemon().LogIn()) {
				string folder;
				var path = d.CreateBackup(out folder);
				d.Get<IDBusBackup>(path).Delete();
				Assert.Empty(Daemon.Client.GetChildNodes(Daemon.NAME, new ObjectPath(DBusBackup.PATH_PARENT)));
			}
		}

		[Fact]
		public void BadBackupArgumentsAreRefused()
		{
			using (var d = new Daemon().LogIn()) {
				var folder = Directory.CreateDirectory(Path.Combine(d.User.Root, "docs")).FullName;
				Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup("docs", "", "", 2, false));
				Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(folder + "-missing", "", "", 2, false));
				Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(folder, "", "sometimes", 2, false));
				Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(folder, "", "", -1, false));
				Assert.Empty(Model.Instance.PathController.Backups);
			}
		}

		[Fact]
		public void AccountCallsNeedALogin()
		{
			using (var d = new Daemon()) {
				Assert.ThrowsAny<Exception>(() => d.Account.SynchronizeNow());
				Assert.ThrowsAny<Exception>(() => d.Account.Publish(Path.Combine(d.User.Folder, "a.txt")));
				Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(d.User.Root, "", "", 2, false));
				Assert.ThrowsAny<Exception>(() => d.General.Reconnect());
				Assert.ThrowsAny<Exception>(() => d.General.Login("not-a-mail", "pw", "none"));
				Assert.Equal("", d.Read(DBusAccountIPC.OBJECT_PATH, ACCOUNT, "Account"));
			}
		}

		[Fact]
		public void PauseStopAndReconnectChangeTheStateAndSignalIt()
		{
			using (var d = new Daemon().LogIn()) {
				var states = new BlockingCollection<string>();
				d.General.StateChanged += (old, state) => states.Add(state);
				d.Account.SetPauseState(true);
				Assert.Equal("Paused", states.Take(new CancellationTokenSource(10000).Token));
				d.Account.SetPauseState(false);
				d.General.Stop();
				Assert.Equal("SynchonizationStopped", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				TestClient.WaitForPass(() => d.General.Reconnect());
			}
		}

		[Fact]
		public void LogoutForgetsTheAccount()
		{
			using (var d = new Daemon().LogIn()) {
				d.Account.Logout();
				Assert.Equal("Disconnected", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				Assert.Equal("", d.Read(DBusAccountIPC.OBJECT_PATH, ACCOUNT, "Account"));
				Assert.ThrowsAny<Exception>(() => d.General.Reconnect());
			}
		}
	}
}
