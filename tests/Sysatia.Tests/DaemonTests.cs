/*
 * End-to-end tests of the Linux daemon, reached only over D-Bus. Each Daemon makes its own
 * temporary home and server folder and writes a settings.conf pointing at that server. It then
 * starts the built sysatia.exe main-loop under mono and waits until the process owns com.sysaTia
 * on the session bus. All tests share one client connection, pumped by a background thread. The
 * daemon's StateChanged signals fill a queue that WaitForPass drains, so a test can run an action
 * and block until the pass after it ends, and Dispose kills the process and waits until the bus
 * name is free.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DBus;
using Telmeria.Sysatia.Sync;
using Telmeria.Sysatia.Sync.Linux.CLI;
using Telmeria.WS;
using Xunit;

namespace Sysatia.Tests
{
	/// <summary>
	/// Parameters of the standard D-Bus PropertiesChanged signal: the interface, the changed values
	/// by name, and the names of properties whose values are only invalidated.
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

	/// <summary>
	/// The daemon as its users run it: the built sysatia.exe main-loop under Mono, with a home and a
	/// server root of its own, on the test's session bus, called over the bus only. Needs a session
	/// bus: run inside dbus-run-session with DBUS_SYSTEM_BUS_ADDRESS set to the session bus address.
	/// </summary>
	sealed class Daemon : IDisposable
	{
		public const string NAME = "com.sysaTia";

		/// <summary>
		/// One client connection for the whole test run, made on first use. A background thread
		/// opens the session bus and then keeps calling Iterate, so signals reach their handlers
		/// while test threads block on queues.
		/// </summary>
		static readonly Lazy<Bus> _client = new Lazy<Bus>(() => {
			Bus bus = null;
			var ready = new ManualResetEventSlim();
			new Thread(() => {
				bus = Bus.Session;
				// Set only after bus is assigned, so the Wait below never lets a null bus out.
				ready.Set();
				// The loop ends when the connection closes; because it is a background thread, it
				// cannot keep the test process alive.
				while (bus.IsConnected) {
					try {
						bus.Iterate();
					} catch (Exception e) when (!(e is ThreadAbortException)) {
						// A signal the client cannot read must not end the test run.
						Console.Error.WriteLine(e);
					}
				}
			}) { IsBackground = true }.Start();
			ready.Wait();
			return bus;
		});

		public static Bus Client { get { return _client.Value; } }

		/// <summary>
		/// Root is a fresh temporary folder that holds all the others. Mail is made unique through
		/// Root's name: a Root named sysatia-0123456789 gives user@sysatia-0123456789.test.
		/// </summary>
		public readonly string Root, Home, Conf, Server, Folder, Mail;
		readonly Process _process;
		/// <summary>
		/// State names from StateChanged, added on the bus thread and taken by WaitForPass.
		/// </summary>
		readonly BlockingCollection<string> _states = new BlockingCollection<string>();
		/// <summary>
		/// Kept so that Dispose removes the very delegate that was added.
		/// </summary>
		readonly StateChangedCallback _onState;
		/// <summary>
		/// The proxy that took the subscription, kept so that the removal in Dispose goes through
		/// it too.
		/// </summary>
		readonly IDBusGeneral _general;

		public Daemon()
		{
			Root = Path.Combine(Path.GetTempPath(), "sysatia-" + Guid.NewGuid().ToString("N").Substring(0, 10));
			Home = Path.Combine(Root, "home");
			Conf = Path.Combine(Home, ".config", "sysaTia");
			Server = Path.Combine(Root, "server");
			Folder = Path.Combine(Home, "sysaTia");
			Mail = "user@" + Path.GetFileName(Root) + ".test";
			Directory.CreateDirectory(Conf);
			// ServerRoot sends the daemon to this test's server folder, which is where
			// CreateAccount and Activate write.
			File.WriteAllLines(Path.Combine(Conf, "settings.conf"), new[] { "ServerRoot=" + Server, "TimeBetweenSynchronization=3600" });
			// CodeBase: the test runner may load a shadow copy, away from the daemon's assemblies.
			var exe = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;
			// UseShellExecute must be false for EnvironmentVariables to apply; the HOME given
			// points the daemon at Home rather than at the user's own home.
			var start = new ProcessStartInfo("mono", "--debug \"" + exe + "\" main-loop --verbose") { UseShellExecute = false };
			start.EnvironmentVariables["HOME"] = Home;
			start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Home, ".local", "share");
			start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
			_process = Process.Start(start);
			// Later calls need the daemon on the bus, so this waits up to 20 seconds until some
			// process owns com.sysaTia.
			Within(() => Client.NameHasOwner(NAME));
			_onState = (old, state) => _states.Add(state);
			_general = General;
			// Subscribed only once the name has an owner; every state from this point on lands in
			// _states.
			_general.StateChanged += _onState;
		}

		public T Get<T>(string path)
		{
			return Client.GetObject<T>(NAME, new ObjectPath(path));
		}

		public object Read(string path, string iface, string property)
		{
			// Reads one property through the standard org.freedesktop.DBus.Properties interface.
			return Get<Properties>(path).Get(iface, property);
		}

		public IDBusGeneral General { get { return Get<IDBusGeneral>(DBusGeneralIPC.OBJECT_PATH); } }
		public IDBusAccount Account { get { return Get<IDBusAccount>(DBusAccountIPC.OBJECT_PATH); } }

		/// <summary>
		/// An account on the daemon's server, made as the README says.
		/// </summary>
		public void CreateAccount()
		{
			// Written straight into the server folder the daemon uses, with no country or culture
			// given; the account starts out not activated.
			new WebService(Server).CreateAccount(Mail, "Ada", "Lovelace", TestClient.PASSWORD, null, null);
		}

		/// <summary>
		/// The README's activation step.
		/// </summary>
		public void Activate()
		{
			// Single assumes exactly one account exists under the server root; its Activated=False
			// line becomes Activated=True.
			var account = Directory.GetFiles(Path.Combine(Server, "accounts"), "account.txt", SearchOption.AllDirectories).Single();
			File.WriteAllText(account, File.ReadAllText(account).Replace("Activated=False", "Activated=True"));
		}

		/// <summary>
		/// Logs in through the bus with the hub in the user's folder, and waits for the first pass.
		/// </summary>
		public Daemon LogIn(bool activated = true)
		{
			// Creates the account itself, so this is only called on a daemon that has none;
			// LogIn(false) leaves the account not activated.
			CreateAccount();
			if (activated)
				Activate();
			// The login runs inside WaitForPass, so this returns only after the first pass
			// following the login has ended.
			WaitForPass(() => General.Login(Mail, TestClient.PASSWORD, Folder));
			return this;
		}

		/// <summary>
		/// Runs the action and waits for the end of a pass that starts after it, as the daemon's
		/// StateChanged signal tells.
		/// </summary>
		public void WaitForPass(Action action)
		{
			string state;
			// Drains the states queued earlier, so the end of a past pass cannot satisfy this
			// wait.
			while (_states.TryTake(out state)) {
			}
			action();
			var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
			// Take throws OperationCanceledException once the 30 seconds run out. A
			// SynchonizationDone that arrives before the new pass starts is skipped here. For
			// signals Disconnected, Started, SynchonizationDone, this loop stops at Started and
			// the next one at SynchonizationDone.
			while ((state = _states.Take(timeout)) != "Starting" && state != "Started") {
			}
			while (_states.Take(timeout) != "SynchonizationDone") {
			}
		}

		public string Write(string relativePath, string content)
		{
			// Paths are relative to the synchronized Folder; the full path returned is what the
			// item and publication calls take.
			var path = Path.Combine(Folder, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>
		/// A backup of a new folder holding one file, created through the bus; returns its object path.
		/// </summary>
		public string CreateBackup(out string folder)
		{
			folder = Path.Combine(Root, "My Docs");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "doc.txt"), "document");
			Account.CreateBackup(folder, "", "", 2, true);
			// The folder name holds a space, and the object path is expected with an underscore in
			// its place, since D-Bus object path elements allow only letters, digits and
			// underscores.
			return DBusBackup.PATH_PARENT + "/My_Docs";
		}

		public void Dispose()
		{
			// Removes the handler before the kill, so the shared client stops feeding this
			// daemon's states into a queue that nobody reads.
			_general.StateChanged -= _onState;
			_process.Kill();
			_process.WaitForExit();
			// Waits until the name is released. Otherwise the next Daemon's constructor could see
			// this process still owning com.sysaTia and go on before its own daemon is up.
			Within(() => !Client.NameHasOwner(NAME));
		}

		/// <summary>
		/// Polls every 50 milliseconds and fails the test if the condition still does not hold
		/// after 20 seconds.
		/// </summary>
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
		/// <summary>
		/// Interface names for the Properties calls, one for each kind of object.
		/// </summary>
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
			// Both streams go to one writer, so the help text is caught whichever stream it is
			// printed on; the finally block restores them for later tests.
			Console.SetOut(output);
			Console.SetError(output);
			try {
				// Main runs inside this process here. No arguments return 0, while an unknown
				// command or an unknown main-loop flag returns 1.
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
				// The value goes over the bus as a 64-bit integer, 4096L. GetAll later returns it
				// as a long too, while GetSetting returns it as text.
				d.Get<Properties>(DBusSettingsIPC.OBJECT_PATH).Set(SETTINGS, "UploadSpeedLimit", 4096L);
				var settings = d.Get<IDBusSettings>(DBusSettingsIPC.OBJECT_PATH);
				Assert.Equal("4096", settings.GetSetting("UploadSpeedLimit"));
				settings.SetSetting("UseRecycleBin", "false");
				// A setting written by name is read back as a typed bool through the Properties
				// interface.
				Assert.Equal(false, d.Read(DBusSettingsIPC.OBJECT_PATH, SETTINGS, "UseRecycleBin"));
				Assert.Equal(4096L, d.Get<Properties>(DBusSettingsIPC.OBJECT_PATH).GetAll(SETTINGS)["UploadSpeedLimit"]);
				// A cleared setting is back to its default.
				settings.SetSetting("ServerRoot", "");
				// The default expected for ServerRoot lies under Conf.
				Assert.Equal(Path.Combine(d.Conf, "server"), settings.GetSetting("ServerRoot"));
			}
		}

		[Fact]
		public void BadProxyHostOrPortIsRefused()
		{
			using (var d = new Daemon()) {
				var settings = d.Get<IDBusSettings>(DBusSettingsIPC.OBJECT_PATH);
				// A host containing a space and the port 70000, above the 65535 that TCP allows,
				// are both refused and leave ProxyEnabled false. The authenticated form then sets
				// the user name and enables the proxy.
				Assert.Contains("not a valid hostname", Assert.ThrowsAny<Exception>(() => settings.SetProxy("bad host", 3128)).Message);
				Assert.Contains("not a valid port", Assert.ThrowsAny<Exception>(() => settings.SetProxy("proxy.example", 70000)).Message);
				Assert.Equal(false, d.Read(DBusSettingsIPC.OBJECT_PATH, SETTINGS, "ProxyEnabled"));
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
				Assert.Equal(d.Mail, account.Get(ACCOUNT, "Account"));
				// The reported folder is compared in the form that
				// RootPathController.NormalizedPath gives.
				Assert.Equal(RootPathController.NormalizedPath(d.Folder), account.Get(ACCOUNT, "SynchronizedDir"));
				// TotalBytes is the quota the server wrote into the new account,
				// WebService.DEFAULT_QUOTA.
				Assert.Equal(WebService.DEFAULT_QUOTA, account.Get(ACCOUNT, "TotalBytes"));
				Assert.Equal("SynchonizationDone", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
			}
		}

		[Fact]
		public void WrongPasswordIsRefusedAndReported()
		{
			using (var d = new Daemon()) {
				d.CreateAccount();
				var messages = new BlockingCollection<string>();
				var general = d.General;
				// Each Messages signal is queued as its level and text, so the error sent by the
				// failed login can be awaited for up to 10 seconds.
				general.Messages += (level, message, path) => messages.Add(level + " " + message);
				Assert.ThrowsAny<Exception>(() => general.Login(d.Mail, "wrong", "none"));
				Assert.Contains("Error", messages.Take(new CancellationTokenSource(10000).Token));
				Assert.Equal("Disconnected", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				// LastMessages must hold exactly one Error-level message after the single failed
				// login.
				Assert.Single(general.LastMessages, m => m.Message.Level == CoreMessage.eLevel.Error);
			}
		}

		[Fact]
		public void ItemStatusOfASynchronizedFile()
		{
			using (var d = new Daemon().LogIn()) {
				var path = d.Write("a.txt", "hello");
				// The written file is taken up by the pass that SynchronizeNow starts, and only
				// after that pass is its status expected to be Synchronized.
				d.WaitForPass(() => d.Account.SynchronizeNow());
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
				// The handler's queue must yield the full path of the written file as the first
				// changed item.
				d.Account.ItemChanged += changed.Add;
				var path = d.Write("b.txt", "hello");
				d.WaitForPass(() => d.Account.SynchronizeNow());
				Assert.Equal(path, changed.Take(new CancellationTokenSource(10000).Token));
			}
		}

		[Fact]
		public void PublishGivesAUrlAndAListedPublication()
		{
			using (var d = new Daemon().LogIn(false)) {
				var path = d.Write("report.txt", "public");
				var folder = Path.GetDirectoryName(d.Write("docs/d.txt", "d"));
				d.WaitForPass(() => d.Account.SynchronizeNow());
				// The account is not activated yet, so Publish is refused. Activate then edits the
				// server's account file, and the next Publish succeeds without a new login.
				Assert.Contains("AccountNotActivated", Assert.ThrowsAny<Exception>(() => d.Account.Publish(path)).Message);
				d.Activate();
				d.Account.Publish(path);
				// The publication URL is a file URL whose local path holds a copy of the content.
				Assert.Equal("public", File.ReadAllText(new Uri(d.Account.GetPublishUrl(path)).LocalPath));
				d.Account.Unpublish(path);
				// Once the file is unpublished, its URL must read as empty.
				Assert.Equal("", d.Account.GetPublishUrl(path));
				d.Account.Publish(folder);
				var copy = new Uri(d.Account.GetPublishUrl(folder)).LocalPath;
				// A folder is published as a folder: the copy holds d.txt, and Unpublish removes
				// the whole copy.
				Assert.Equal("d", File.ReadAllText(Path.Combine(copy, "d.txt")));
				d.Account.Unpublish(folder);
				Assert.False(Directory.Exists(copy));
				d.Account.PublishWithDuration(path, 2);
				var published = d.Account.PublishedFiles.Single();
				Assert.Equal(path, published.AbsolutePath);
				// EndDate counts seconds from TimeStampedMessage.EPOCH. For a duration of 2,
				// EndDate minus now must lie between 172740 and 172800 seconds, that is 2 times
				// 86400 with 60 seconds of slack.
				Assert.InRange(published.EndDate - (long)(DateTime.UtcNow - TimeStampedMessage.EPOCH).TotalSeconds, 2 * 86400 - 60, 2 * 86400);
			}
		}

		[Fact]
		public void SynchronizedDirAndExcludedFoldersAreSet()
		{
			using (var d = new Daemon()) {
				// A second hub of the account, set up in another folder of this computer.
				d.CreateAccount();
				// A second hub named work is made on the server, with a configuration in Conf/hubs
				// that places it at Root/work.
				new WebService(d.Server).Login(d.Mail, TestClient.PASSWORD).CreateContainer("work", "Sync", null);
				var work = Path.Combine(d.Root, "work");
				Directory.CreateDirectory(Path.Combine(d.Conf, "hubs"));
				File.WriteAllLines(Path.Combine(d.Conf, "hubs", "work.conf"), new[] { "LocalPath=" + work, "IsActive=True" });
				// Logging in with a folder inside work must fail because the folders would be
				// nested, and the daemon must stay disconnected.
				Assert.Contains("cannot be inside one another", Assert.ThrowsAny<Exception>(() => d.General.Login(d.Mail, TestClient.PASSWORD, Path.Combine(work, "inner"))).Message);
				Assert.Equal("Disconnected", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				d.WaitForPass(() => d.General.Login(d.Mail, TestClient.PASSWORD, d.Folder));
				var properties = d.Get<Properties>(DBusAccountIPC.OBJECT_PATH);
				// SynchronizedDir cannot be moved onto work either, and the refused value leaves
				// the folder as it was.
				Assert.Contains("cannot be inside one another", Assert.ThrowsAny<Exception>(() => properties.Set(ACCOUNT, "SynchronizedDir", work)).Message);
				Assert.Equal(d.Folder, properties.Get(ACCOUNT, "SynchronizedDir"));
				properties.Set(ACCOUNT, "ExcludedFolders", new[] { "private" });
				Assert.Equal(new[] { "private" }, properties.Get(ACCOUNT, "ExcludedFolders"));
				// The value none clears the synchronized folder, which then reads as an empty
				// string.
				properties.Set(ACCOUNT, "SynchronizedDir", "none");
				Assert.Equal("", properties.Get(ACCOUNT, "SynchronizedDir"));
			}
		}

		[Fact]
		public void BackupIsCreatedListedAndConfigured()
		{
			using (var d = new Daemon().LogIn()) {
				string folder;
				var path = d.CreateBackup(out folder);
				// The new backup's object path must be among the children of
				// DBusBackup.PATH_PARENT.
				Assert.Contains(path, Daemon.Client.GetChildNodes(Daemon.NAME, new ObjectPath(DBusBackup.PATH_PARENT)));
				var properties = d.Get<Properties>(path);
				Assert.Equal("My Docs", properties.Get(BACKUP, "Name"));
				Assert.Equal("Monthly", properties.Get(BACKUP, "Frequency"));
				Assert.Equal("Keep", properties.Get(BACKUP, "DeletePolicy"));
				var changed = new BlockingCollection<string>();
				// Only the invalidated names are queued, joined by commas, so a signal naming
				// several properties would not equal Frequency alone.
				d.Get<PropertiesSignal>(path).PropertiesChanged += (iface, values, names) => changed.Add(string.Join(",", names));
				properties.Set(BACKUP, "Frequency", "weekly");
				properties.Set(BACKUP, "VersionsKept", 5);
				// Frequency is accepted in lower case and read back capitalized; VersionsKept
				// comes back from GetAll as an int.
				Assert.Equal("Weekly", properties.Get(BACKUP, "Frequency"));
				Assert.Equal(5, properties.GetAll(BACKUP)["VersionsKept"]);
				// The backup's first pass may signal its own changes before.
				var timeout = new CancellationTokenSource(10000).Token;
				while (changed.Take(timeout) != "Frequency") {
				}
			}
		}

		[Fact]
		public void BackupNowUploadsTheFolder()
		{
			using (var d = new Daemon().LogIn()) {
				string folder = null, path = null;
				// Creating the backup is expected to start a pass, so LastBackup is already set
				// once that pass ends.
				d.WaitForPass(() => path = d.CreateBackup(out folder));
				var last = (long)d.Read(path, BACKUP, "LastBackup");
				Assert.True(last > 0);
				File.WriteAllText(Path.Combine(folder, "more.txt"), "12345");
				// LastBackup counts seconds.
				Thread.Sleep(1100);
				// Without the sleep above, both backups could fall within the same second, and the
				// later-than check below could fail.
				d.WaitForPass(() => d.Get<IDBusBackup>(path).BackupNow());
				Assert.True((long)d.Read(path, BACKUP, "LastBackup") > last);
				// Size sums both files in the folder: 8 bytes of document plus 5 of 12345 gives
				// 13.
				Assert.Equal((long)"document12345".Length, d.Read(path, BACKUP, "Size"));
			}
		}

		[Fact]
		public void DownloadIntoANonEmptyFolderIsRefused()
		{
			using (var d = new Daemon().LogIn()) {
				string folder;
				var backup = d.Get<IDBusBackup>(d.CreateBackup(out folder));
				d.WaitForPass(() => backup.BackupNow());
				// The backed-up folder itself is not empty, so downloading into it is refused,
				// while a folder that does not exist yet is accepted.
				Assert.Contains("must be empty", Assert.ThrowsAny<Exception>(() => backup.DownloadInto(folder)).Message);
				var target = Path.Combine(d.Root, "restored");
				backup.DownloadInto(target);
				// The test polls for the restored file rather than expecting it to be there when
				// DownloadInto returns.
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
				// After Delete, no backup node remains under the parent path.
				Assert.Empty(Daemon.Client.GetChildNodes(Daemon.NAME, new ObjectPath(DBusBackup.PATH_PARENT)));
			}
		}

		[Fact]
		public void BadBackupArgumentsAreRefused()
		{
			using (var d = new Daemon().LogIn()) {
				var folder = Directory.CreateDirectory(Path.Combine(d.Root, "docs")).FullName;
				// A relative folder, a missing folder, an unknown frequency and -1 versions are
				// each refused, and no backup node appears.
				Assert.Contains("must be absolute", Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup("docs", "", "", 2, false)).Message);
				Assert.Contains("does not exists", Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(folder + "-missing", "", "", 2, false)).Message);
				Assert.Contains("sometimes", Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(folder, "", "sometimes", 2, false)).Message);
				Assert.Contains("out of the range", Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(folder, "", "", -1, false)).Message);
				Assert.Empty(Daemon.Client.GetChildNodes(Daemon.NAME, new ObjectPath(DBusBackup.PATH_PARENT)));
			}
		}

		[Fact]
		public void AccountCallsNeedALogin()
		{
			using (var d = new Daemon()) {
				// Without a login, account calls and Reconnect fail with the messages the test
				// matches, a malformed mail is refused, and Account reads as empty.
				Assert.Contains("No account is logged in", Assert.ThrowsAny<Exception>(() => d.Account.SynchronizeNow()).Message);
				Assert.Contains("No account is logged in", Assert.ThrowsAny<Exception>(() => d.Account.Publish(Path.Combine(d.Folder, "a.txt"))).Message);
				Assert.Contains("No account is logged in", Assert.ThrowsAny<Exception>(() => d.Account.CreateBackup(d.Root, "", "", 2, false)).Message);
				Assert.Contains("No account to reconnect", Assert.ThrowsAny<Exception>(() => d.General.Reconnect()).Message);
				Assert.Contains("Not a valid email address", Assert.ThrowsAny<Exception>(() => d.General.Login("not-a-mail", "pw", "none")).Message);
				Assert.Equal("", d.Read(DBusAccountIPC.OBJECT_PATH, ACCOUNT, "Account"));
			}
		}

		[Fact]
		public void ActivateReachesTheLog()
		{
			using (var d = new Daemon()) {
				// Activate is called with desktop-startup-id as platform data, and the daemon must
				// write the call and its data to application.log in Conf.
				d.Get<IApplication>(DBusApplication.OBJECT_PATH).Activate(new System.Collections.Generic.Dictionary<string, object> { { "desktop-startup-id", "t1" } });
				Assert.Contains("Activate(desktop-startup-id=t1)", File.ReadAllText(Path.Combine(d.Conf, "application.log")));
			}
		}

		[Fact]
		public void PauseStopAndReconnectChangeTheStateAndSignalIt()
		{
			using (var d = new Daemon().LogIn()) {
				var states = new BlockingCollection<string>();
				d.General.StateChanged += (old, state) => states.Add(state);
				// Paused must be the first state signalled after pausing.
				d.Account.SetPauseState(true);
				Assert.Equal("Paused", states.Take(new CancellationTokenSource(10000).Token));
				d.Account.SetPauseState(false);
				d.General.Stop();
				Assert.Equal("SynchonizationStopped", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				// Reconnect after Stop is expected to run a pass to its end.
				d.WaitForPass(() => d.General.Reconnect());
			}
		}

		[Fact]
		public void LogoutForgetsTheAccount()
		{
			using (var d = new Daemon().LogIn()) {
				d.Account.Logout();
				Assert.Equal("Disconnected", d.Read(DBusGeneralIPC.OBJECT_PATH, GENERAL, "CurrentState"));
				Assert.Equal("", d.Read(DBusAccountIPC.OBJECT_PATH, ACCOUNT, "Account"));
				// After Logout, Reconnect has no account to use, so it throws.
				Assert.ThrowsAny<Exception>(() => d.General.Reconnect());
			}
		}
	}
}
