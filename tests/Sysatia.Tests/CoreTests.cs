/*
 * xUnit tests of the sync client, run inside the test process. Each test starts from
 * TestClient.Fresh(), then drives the GlobalOptions and Model singletons and checks their events,
 * their states and the files under the client's configuration and server folders. Actions expected
 * to start a synchronization pass are wrapped in TestClient.WaitForPass. Calls to client.Use()
 * come between a change and its check, so every value asserted afterwards must outlast that call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Telmeria.Sysatia.Sync;
using Telmeria.Utility;
using Telmeria.WS;
using Xunit;

namespace Sysatia.Tests
{
	public class CoreTests
	{
		[Fact]
		public void SettingsPersistAcrossRestarts()
		{
			var client = TestClient.Fresh();
			string changed = null;
			// The handler keeps only the name of the latest change, so the assertion right after
			// it proves that setting UploadSpeedLimit raised PropertyChanged with that name.
			GlobalOptions.Instance.PropertyChanged += (s, e) => changed = e.PropertyName;
			GlobalOptions.Instance.UploadSpeedLimit = 2048;
			Assert.Equal("UploadSpeedLimit", changed);
			GlobalOptions.Instance.UseRecycleBin = false;
			GlobalOptions.Instance.ProxyPassword = GlobalOptions.ToSecureString("hunter2");
			// Each value set above is read back after Use(). The proxy password must come back
			// whole, at 7 characters, the length of the text that was set, while that text never
			// appears in settings.conf.
			client.Use();
			Assert.Equal(2048, GlobalOptions.Instance.UploadSpeedLimit);
			Assert.False(GlobalOptions.Instance.UseRecycleBin);
			Assert.Equal(7, GlobalOptions.Instance.ProxyPassword.Length);
			Assert.DoesNotContain("hunter2", File.ReadAllText(Path.Combine(client.Conf, "settings.conf")));
			// LoadDefaultValues must undo the saved false and give UseRecycleBin true again.
			GlobalOptions.Instance.LoadDefaultValues();
			Assert.True(GlobalOptions.Instance.UseRecycleBin);
		}

		[Fact]
		public void BadSettingsAreRefused()
		{
			TestClient.Fresh();
			Assert.Throws<ArgumentException>(() => GlobalOptions.Instance.GetSettingValue("NoSuchSetting"));
			Assert.Throws<ArgumentException>(() => GlobalOptions.Instance.SetSettingValue("NoSuchSetting", "1"));
			// Unknown setting names raise ArgumentException, while a known name given text that
			// does not parse as its type raises FormatException.
			Assert.Throws<FormatException>(() => GlobalOptions.Instance.SetSettingValue("ProxyPort", "many"));
			// Planning is assigned an array of 23 flags, and the test expects that length to be
			// refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => GlobalOptions.Instance.Planning = new bool[23]);
		}

		[Fact]
		public void ProxyIsInstalledAndRemoved()
		{
			TestClient.Fresh();
			GlobalOptions.Instance.ProxyHost = "proxy.invalid";
			GlobalOptions.Instance.ProxyPort = 3128;
			GlobalOptions.Instance.ProxyUsername = "bob";
			GlobalOptions.Instance.ProxyEnabled = true;
			Model.Instance.InstallProxy();
			// With ProxyEnabled set, InstallProxy must set the process-wide
			// WebRequest.DefaultWebProxy to a WebProxy built from the host and port, with the user
			// name carried in a NetworkCredential.
			var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
			Assert.Equal(new Uri("http://proxy.invalid:3128/"), proxy.Address);
			Assert.Equal("bob", ((NetworkCredential)proxy.Credentials).UserName);
			GlobalOptions.Instance.ProxyEnabled = false;
			Model.Instance.InstallProxy();
			// After disabling, installing again must clear the default proxy to null rather than
			// leave the previous one in place.
			Assert.Null(WebRequest.DefaultWebProxy);
		}

		[Fact]
		public void AccountLogsInAndWrongPasswordIsRefused()
		{
			var client = TestClient.Fresh();
			client.CreateAccount();
			LoginEventArgs failure = null;
			// Captures the arguments of the failed login so that the state it reported can be
			// checked.
			Model.Instance.LoginEvent += (s, e) => failure = e;
			Assert.False(Model.Instance.Login(new Identifiers(client.Mail, "wrong")));
			Assert.Equal(LoginEventArgs.eLoginState.Failed, failure.Logged);
			Assert.Equal(StateManager.State.Disconnected, Model.Instance.StateManager.CurrentState);
			Assert.False(Model.Instance.IsLogged);

			// After a successful login the client is expected to be in SynchonizationDone and to
			// report a Limited account.
			client.LogIn();
			Assert.True(Model.Instance.IsLogged);
			Assert.Equal(StateManager.State.SynchonizationDone, Model.Instance.StateManager.CurrentState);
			Assert.Equal(QuotaEventArgs.AccountType.Limited, Model.Instance.CurrentQuota.Account);
		}

		[Fact]
		public void StoredIdentifiersLogInAfterRestartUntilDisconnected()
		{
			var client = TestClient.Fresh().LogIn();
			client.Use();
			Assert.True(Model.Instance.IsConnected);
			// account.conf keeps the identifiers for later use, but it must not hold the password
			// as it was written.
			Assert.DoesNotContain(TestClient.PASSWORD, File.ReadAllText(Path.Combine(client.Conf, "account.conf")));
			// Login() without arguments uses the stored identifiers, and WaitForPass waits out the
			// pass that this starts.
			TestClient.WaitForPass(() => Assert.True(Model.Instance.Login()));
			Assert.Equal(client.Mail, Model.Instance.Option.Identifiers.Login);
			Model.Instance.Disconnect();
			// After Disconnect and Use(), the identifiers are gone, so Login() without arguments
			// has nothing to use and returns false.
			client.Use();
			Assert.False(Model.Instance.IsConnected);
			Assert.True(Model.Instance.Option.Identifiers.IsEmpty());
			Assert.False(Model.Instance.Login());
		}

		[Fact]
		public void GreetingReachesTheUser()
		{
			var client = TestClient.Fresh();
			client.CreateAccount();
			Directory.CreateDirectory(client.Server);
			// Written in the server's greeting.txt format: one Key=value per line, with values
			// percent-escaped, so %20 reads back as a space.
			File.WriteAllText(Path.Combine(client.Server, "greeting.txt"), "Message=Maintenance%20ce%20soir\nCritical=True\n");
			GreetingEventArgs greeting = null;
			Model.Instance.GreetingEvent += (s, e) => greeting = e;
			client.LogIn();
			Assert.Equal("Maintenance ce soir", greeting.Message);
			Assert.True(greeting.IsCritical);
		}

		[Fact]
		public void BugReportIsSentOnlyWhenAllowedAndAtTheThreshold()
		{
			var client = TestClient.Fresh();
			var logger = new BugReportLogger("org-1", LogLevel.Warning, 2);
			var reports = Path.Combine(client.Server, "bugreports");
			// AllowBugReporting is still off, so even an Error must not create the bugreports
			// folder.
			logger.Write(LogLevel.Error, "not allowed");
			Assert.False(Directory.Exists(reports));
			GlobalOptions.Instance.AllowBugReporting = true;
			// Once reporting is allowed, Information lines only wait, and no report is written
			// yet.
			logger.Write(LogLevel.Information, "first");
			logger.Write(LogLevel.Information, "second");
			Assert.False(Directory.Exists(reports));
			// The Warning sends a single report. It holds the Organization header, a blank line,
			// then only the 2 latest lines: first has been dropped, and second and third remain.
			logger.Write(LogLevel.Warning, "third");
			var report = File.ReadAllLines(Directory.GetFiles(reports).Single());
			Assert.Equal(new[] { "Organization: org-1", "", "second", "third" }, report);
		}

		[Fact]
		public void PausingStopsPassesAndResumingRunsOne()
		{
			TestClient.Fresh().LogIn();
			// Setting IsPaused must switch the state to Paused at once, without waiting for a
			// pass.
			Model.Instance.StateManager.IsPaused = true;
			Assert.Equal(StateManager.State.Paused, Model.Instance.StateManager.CurrentState);
			// Unpausing is expected to start one pass, which WaitForPass waits out; Stop then
			// leaves the state at SynchonizationStopped.
			TestClient.WaitForPass(() => Model.Instance.StateManager.IsPaused = false);
			Model.Instance.Stop();
			Assert.Equal(StateManager.State.SynchonizationStopped, Model.Instance.StateManager.CurrentState);
		}
	}
}
