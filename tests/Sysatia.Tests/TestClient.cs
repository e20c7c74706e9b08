using System;
using System.IO;
using System.Linq;
using System.Threading;
using Telmeria.Sysatia.Sync;
using Telmeria.WS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sysatia.Tests
{
	/// <summary>
	/// A client of the program on its own temporary config folder and home, sharing one temporary
	/// server root with the other clients of the test. Only one client's core runs at a time.
	/// </summary>
	public class TestClient
	{
		public const string PASSWORD = "secret-pw";

		public readonly string Root;
		public readonly string Name;
		public string Mail { get { return "user@" + Path.GetFileName(Root) + ".test"; } }
		public string Conf { get { return Path.Combine(Root, Name, "conf"); } }
		public string Folder { get { return Path.Combine(Root, Name, "sysaTia"); } }
		public string Server { get { return Path.Combine(Root, "server"); } }

		TestClient(string root, string name)
		{
			Root = root;
			Name = name;
		}

		/// <summary>
		/// A new test's first client, with nothing stored yet.
		/// </summary>
		public static TestClient Fresh(string name = "a")
		{
			var root = Path.Combine(Path.GetTempPath(), "sysatia-" + Guid.NewGuid().ToString("N").Substring(0, 10));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
			return new TestClient(root, name).Use();
		}

		/// <summary>
		/// Another client on the same server.
		/// </summary>
		public TestClient Other(string name)
		{
			return new TestClient(Root, name);
		}

		/// <summary>
		/// Makes this client's core the running one, as a new start of the program does.
		/// </summary>
		public TestClient Use()
		{
			Model.Reset();
			Telmeria.Sysatia.Sync.Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY = Conf;
			GlobalOptions.Instance.ServerRoot = Server;
			GlobalOptions.Instance.TimeBetweenSynchronization = 3600;
			return this;
		}

		/// <summary>
		/// An account made and activated as the README says.
		/// </summary>
		public void CreateAccount()
		{
			((IAccountHandler)Model.Instance.AccountHandler).CreateAccount(Mail, "Ada", "Lovelace", PASSWORD, null, null);
			var account = Directory.GetFiles(Path.Combine(Server, "accounts"), "account.txt", SearchOption.AllDirectories).Single();
			File.WriteAllText(account, File.ReadAllText(account).Replace("Activated=False", "Activated=True"));
		}

		/// <summary>
		/// Logs in as the first-run wizard does, with the hub in this client's folder, and waits for
		/// the first pass.
		/// </summary>
		public TestClient LogIn()
		{
			try {
				CreateAccount();
			} catch (WebServiceException e) when (e.Status == WebserviceStatus.UserAlreadyExists) {
			}
			WaitForPass(() => {
				Model.Instance.NewLogin = true;
				Assert.True(Model.Instance.Login(new Identifiers(Mail, PASSWORD)));
				var dir = Model.Instance.PathController.GetSynchronizedDirByName("default");
				dir.LocalPath = Folder;
				dir.IsActive = true;
				dir.Save();
				Model.Instance.FinishNewLogin();
			});
			return this;
		}

		/// <summary>
		/// Runs the action and waits for the end of a pass that starts after it.
		/// </summary>
		public static void WaitForPass(Action action)
		{
			var done = new ManualResetEventSlim();
			bool started = false;
			EventHandler<SynchonizationStatusEventArgs> onStatus = (s, e) => started |= e.Status == SynchonizationStatusEventArgs.eStatus.IndexingWholeStarted;
			EventHandler<StateChangedEventArgs> onState = (s, e) => {
				if (started && e.NewState == StateManager.State.SynchonizationDone)
					done.Set();
			};
			Model.Instance.StateManager.StateChangedEvent += onState;
			try {
				Model.Instance.SynchronizationStatusEvent += onStatus;
				action();
				Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no pass ended");
			} finally {
				Model.Instance.StateManager.StateChangedEvent -= onState;
				Model.Instance.SynchronizationStatusEvent -= onStatus;
			}
		}

		public static void Synchronize()
		{
			WaitForPass(() => Model.Instance.ApiProxy.SynchronizeNow());
		}

		public string Write(string relativePath, string content)
		{
			var path = Path.Combine(Folder, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}
	}
}
