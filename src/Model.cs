using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using Telmeria.Sysatia.Sync.AI;
using Telmeria.Sysatia.Sync.Database;
using Telmeria.Utility;
using Telmeria.WS;

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// An account's login; the password is kept encrypted.
	/// </summary>
	public class Identifiers
	{
		public string Login { get; private set; }
		public SecureString DecryptedPassword { get; private set; }

		public Identifiers(string login, SecureString password)
		{
			Login = login ?? "";
			DecryptedPassword = password;
		}

		public Identifiers(string login, string password)
			: this(login, password == null ? null : GlobalOptions.ToSecureString(password))
		{
		}

		public bool IsEmpty()
		{
			return string.IsNullOrEmpty(Login) || DecryptedPassword == null;
		}

		internal string PlainPassword
		{
			get
			{
				if (DecryptedPassword == null)
					return null;
				IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(DecryptedPassword);
				try {
					return Marshal.PtrToStringUni(ptr);
				} finally {
					Marshal.ZeroFreeGlobalAllocUnicode(ptr);
				}
			}
		}
	}

	/// <summary>
	/// Whether an account is connected, and its identifiers, kept in CONF_DIRECTORY.
	/// </summary>
	public class Options
	{
		bool _isConnected;
		Identifiers _identifiers = new Identifiers("", (SecureString)null);

		static string FilePath
		{
			get { return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "account.conf"); }
		}

		internal Options()
		{
			if (!File.Exists(FilePath))
				return;
			var lines = File.ReadAllLines(FilePath);
			_isConnected = bool.Parse(lines[0]);
			_identifiers = new Identifiers(lines[1], lines[2].Length == 0 ? null : GlobalOptions.Unprotect(lines[2]));
		}

		void Save()
		{
			Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
			File.WriteAllLines(FilePath, new[] { _isConnected.ToString(), _identifiers.Login,
				_identifiers.DecryptedPassword == null ? "" : GlobalOptions.Protect(_identifiers.DecryptedPassword) });
		}

		public bool IsConnected
		{
			get { return _isConnected; }
			set { _isConnected = value; Save(); }
		}

		public Identifiers Identifiers
		{
			get { return _identifiers; }
			set { _identifiers = value ?? new Identifiers("", (SecureString)null); Save(); }
		}
	}

	public class Account
	{
		readonly Session _session;

		internal Account(Session session)
		{
			_session = session;
		}

		public string Email
		{
			get { return _session.Email; }
		}

		public void ResendActivationEmail()
		{
			_session.ResendActivationMail();
		}
	}

	/// <summary>
	/// Items changed on disk and not synchronized yet.
	/// </summary>
	public class DirtyObjects
	{
		readonly HashSet<string> _items = new HashSet<string>();

		public bool IsDirty(FrozenFile file)
		{
			lock (_items)
				return _items.Contains(file.FullPath);
		}

		public void MarkAsDirty(FrozenFile file)
		{
			lock (_items)
				_items.Add(file.FullPath);
		}

		internal List<string> Marked(string container)
		{
			lock (_items)
				return _items.Where(i => i.StartsWith(container + "/", StringComparison.Ordinal)).ToList();
		}

		internal void Clear(IEnumerable<string> items)
		{
			lock (_items)
				_items.ExceptWith(items);
		}
	}

	/// <summary>
	/// The program's core: the account, its containers and the synchronization engine.
	/// </summary>
	public partial class Model
	{
		static readonly object _instanceLock = new object();
		static Model _instance;

		public static Model Instance
		{
			get
			{
				lock (_instanceLock)
					return _instance ?? (_instance = new Model());
			}
		}

		/// <summary>
		/// Stops the engine and forgets the loaded settings and account, so that the next use
		/// starts afresh from CONF_DIRECTORY.
		/// </summary>
		internal static void Reset()
		{
			lock (_instanceLock) {
				if (_instance != null)
					_instance.StopEngine();
				_instance = null;
				GlobalOptions.Reset();
			}
		}

		readonly object _loginLock = new object();

		Model()
		{
			StateManager = new StateManager();
			StateManager.Resumed += TriggerSynchronization;
			PathController = new RootPathController();
			Option = new Options();
			SystemFilters = new Filters("desktop.ini", "Thumbs.db", ".DS_Store", "~$*", "*.tmp", ".~lock.*#", "*.sysatia-tmp");
			DirtyObjects = new DirtyObjects();
			Publication = new Publication();
		}

		public StateManager StateManager { get; private set; }
		public RootPathController PathController { get; private set; }
		public Options Option { get; private set; }
		public Filters SystemFilters { get; private set; }
		public DirtyObjects DirtyObjects { get; private set; }
		public Publication Publication { get; private set; }
		/// <summary>Null while no account is logged in.</summary>
		public ApiProxy ApiProxy { get; private set; }
		public Account CurrentAccount { get; private set; }
		public QuotaEventArgs CurrentQuota { get; private set; }
		internal Session Session { get; private set; }

		/// <summary>
		/// Set for a login from the first-run wizard: synchronization waits for FinishNewLogin.
		/// </summary>
		public bool NewLogin { get; set; }

		public event EventHandler<LoginEventArgs> LoginEvent;
		public event EventHandler<GreetingEventArgs> GreetingEvent;
		public event EventHandler<QuotaEventArgs> QuotaEvent;
		public event EventHandler<WarnEventArgs> WarnEvent;
		public event EventHandler<ConflictEventArgs> ConflictEvent;
		public event EventHandler<SynchonizationStatusEventArgs> SynchronizationStatusEvent;
		public event EventHandler<InitializationDoneEventArgs> InitializationDoneEvent;
		/// <summary>Raised when the user must give his identifiers again.</summary>
		public event EventHandler ConnectionRequested;

		public bool IsConnected
		{
			get { return Option.IsConnected; }
		}

		public bool IsLogged
		{
			get { return Session != null; }
		}

		public object AccountHandler
		{
			get { return new WebService(GlobalOptions.Instance.ServerRoot); }
		}

		public IEnumerable<RegionInfo> AvailableCountries
		{
			get
			{
				return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
					.Select(c => { try { return new RegionInfo(c.Name); } catch (ArgumentException) { return null; } })
					.Where(r => r != null).GroupBy(r => r.Name).Select(g => g.First())
					.OrderBy(r => r.DisplayName).ToList();
			}
		}

		public string WebAppUrl
		{
			get { return IsLogged ? Session.WebAppUrl : new Uri(GlobalOptions.Instance.ServerRoot).AbsoluteUri; }
		}

		public string UpgradeUrl
		{
			get { return new WebService(GlobalOptions.Instance.ServerRoot).UpgradeUrl; }
		}

		internal void OnWarn(WarnEventArgs e) { WarnEvent?.Invoke(this, e); }
		internal void OnConflict(ConflictEventArgs e) { ConflictEvent?.Invoke(this, e); }
		internal void OnStatus(SynchonizationStatusEventArgs e) { SynchronizationStatusEvent?.Invoke(this, e); }

		/// <summary>
		/// Logs in with the given identifiers, or the stored ones. On success the identifiers are
		/// kept, the account's containers are loaded and, unless this is a new login, the
		/// synchronization starts. A failure raises LoginEvent and leaves the program logged out.
		/// </summary>
		public bool Login(Identifiers ids = null)
		{
			ids = ids ?? Option.Identifiers;
			lock (_loginLock) {
				if (IsLogged)
					LogOut();
				StateManager.ChangeState(StateManager.State.NotLoaded);
				WebService ws = new WebService(GlobalOptions.Instance.ServerRoot);
				InitializationDoneEventArgs initialization;
				Tuple<string, bool, string> greeting;
				try {
					InstallProxy();
					if (ids.IsEmpty())
						throw new WebServiceException(WebserviceStatus.InvalidCredentials, "No identifiers to log in with.");
					Session = ws.Login(ids.Login, ids.PlainPassword);
					// A failure while the account loads is a failed login too.
					initialization = PathController.Load(Session);
					UpdateQuota();
					greeting = ws.GetGreeting();
				} catch (Exception ex) {
					Log.Main.Warn("Login failed for {0}: {1}", ids.Login, ex);
					Session = null;
					CurrentQuota = null;
					PathController.Clear();
					StateManager.ChangeState(StateManager.State.Disconnected);
					LoginEvent?.Invoke(this, new LoginEventArgs(LoginEventArgs.eLoginState.Failed, ex.Message));
					if (ex is WebServiceException && Option.IsConnected)
						ConnectionRequested?.Invoke(this, EventArgs.Empty);
					return false;
				}
				Option.Identifiers = ids;
				Option.IsConnected = true;
				CurrentAccount = new Account(Session);
				ApiProxy = new ApiProxy(this);
				Log.Main.Info("Logged in as {0}", ids.Login);
				LoginEvent?.Invoke(this, new LoginEventArgs(LoginEventArgs.eLoginState.Logged, null));
				InitializationDoneEvent?.Invoke(this, initialization);
				if (greeting != null)
					GreetingEvent?.Invoke(this, new GreetingEventArgs { Message = greeting.Item1, IsCritical = greeting.Item2, UpdateLink = greeting.Item3 });
				StateManager.ChangeState(StateManager.State.Connected);
				if (!NewLogin)
					StartEngine();
				return true;
			}
		}

		/// <summary>
		/// Ends a login from the first-run wizard, once the user set his folder up.
		/// </summary>
		public void FinishNewLogin()
		{
			NewLogin = false;
			if (IsLogged)
				StartEngine();
		}

		void LogOut()
		{
			StopEngine();
			Session = null;
			ApiProxy = null;
			CurrentAccount = null;
			CurrentQuota = null;
			PathController.Clear();
		}

		/// <summary>
		/// Logs out and forgets the identifiers.
		/// </summary>
		public void Disconnect()
		{
			lock (_loginLock) {
				LogOut();
				Option.IsConnected = false;
				Option.Identifiers = null;
				StateManager.ChangeState(StateManager.State.Disconnected);
			}
		}

		/// <summary>
		/// Stops synchronizing; the account stays logged in.
		/// </summary>
		public void Stop()
		{
			StopEngine();
			StateManager.ChangeState(IsLogged ? StateManager.State.SynchonizationStopped : StateManager.State.Disconnected);
		}

		internal void UpdateQuota()
		{
			var quota = Session.GetQuota();
			CurrentQuota = new QuotaEventArgs {
				Used = quota.Item1, Total = quota.Item2,
				Account = quota.Item2 > 0 ? QuotaEventArgs.AccountType.Limited : QuotaEventArgs.AccountType.Gold,
			};
			QuotaEvent?.Invoke(this, CurrentQuota);
		}

		/// <summary>
		/// Installs the proxy of the settings for every web request, or removes it when disabled.
		/// </summary>
		public void InstallProxy()
		{
			var options = GlobalOptions.Instance;
			if (options.ProxyEnabled && !string.IsNullOrEmpty(options.ProxyHost) && options.ProxyPort > 0) {
				var proxy = new WebProxy(options.ProxyHost, options.ProxyPort);
				if (!string.IsNullOrEmpty(options.ProxyUsername))
					proxy.Credentials = new NetworkCredential(options.ProxyUsername, options.ProxyPassword);
				WebRequest.DefaultWebProxy = proxy;
			} else {
				WebRequest.DefaultWebProxy = null;
			}
		}

		/// <summary>
		/// Opens the default hub's folder, creating it first when asked to.
		/// </summary>
		public void ShowSynchronizedDir(bool create)
		{
			var dir = PathController.GetSynchronizedDirByName("default");
			if (dir == null || dir.LocalPath == null)
				throw new RootPathController.SynchronizationDirNotFoundException("No synchronized folder.");
			if (!Directory.Exists(dir.LocalPath)) {
				if (!create)
					throw new RootPathController.SynchronizationDirNotFoundException(dir.LocalPath + " does not exist.");
				Directory.CreateDirectory(dir.LocalPath);
			}
			Process.Start(new ProcessStartInfo(dir.LocalPath) { UseShellExecute = true });
		}

		/// <summary>
		/// Downloads every file of a backup into a folder.
		/// </summary>
		public Task DownloadBackup(BackupDir backup, string localPath)
		{
			var session = Session;
			return Task.Run(() => {
				backup.IsWorking = true;
				BeginWork();
				try {
					Directory.CreateDirectory(localPath);
					foreach (var file in session.ListFiles(backup.Name).OrderBy(f => f.RelativePath, StringComparer.Ordinal)) {
						var target = RootPathController.Combine(localPath, file.RelativePath);
						if (file.Folder)
							Directory.CreateDirectory(target);
						else
							Download(session, backup.Name, file.RelativePath, null, target, file.Size);
					}
				} catch (Exception ex) {
					Log.Main.Error("Cannot download backup {0} into {1}: {2}", backup.DisplayName, localPath, ex);
					OnWarn(new WarnEventArgs(WarnEventArgs.eWarnLevel.error, backup.DisplayName, ex.Message, false));
					throw;
				} finally {
					EndWork();
					backup.IsWorking = false;
				}
			});
		}

		/// <summary>
		/// Deletes a backup and what it stores, once no pass works on it.
		/// </summary>
		public void DeleteBackup(BackupDir backup)
		{
			lock (_passLock) {
				Session.DeleteContainer(backup.Name);
				PathController.Remove(backup);
			}
			UpdateQuota();
		}
	}
}
