using System;
using System.Collections.Generic;
using DBus;
using Telmeria.Sysatia.Sync.Miscellaneous;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	/// <summary>
	/// The daemon's state: login, state changes and the messages of the core.
	/// </summary>
	[ExportInterfaceMembersOnly]
	public class DBusGeneralIPC : DBusProperties, IDBusGeneral, IDisposable
	{
		public const string OBJECT_PATH = "/com/sysatia/General";
		const string INTERFACE = "com.sysatia.general";
		/// <summary>
		/// How many messages LastMessages keeps.
		/// </summary>
		const int KEPT_MESSAGES = 100;

		readonly Queue<TimeStampedMessage> _messages = new Queue<TimeStampedMessage>();
		DBusRegistration _registration;
		bool _listening;

		public event CoreMessageCallback Messages;
		public event StateChangedCallback StateChanged;

		public DBusGeneralIPC()
		{
			RegisterThis();
		}

		/// <summary>
		/// Listens to the model on the first call, once the platform manager is set up.
		/// </summary>
		internal void Register(Bus bus)
		{
			if (!_listening) {
				_listening = true;
				ListenCore();
			}
			Dispose();
			_registration = bus.RegisterWithHandle(new ObjectPath(OBJECT_PATH), this);
		}

		public void Dispose()
		{
			if (_registration != null) {
				_registration.Dispose();
				_registration = null;
			}
		}

		void ListenCore()
		{
			var model = Model.Instance;
			model.StateManager.StateChangedEvent += (s, e) => {
				StateChanged?.Invoke(e.OldState.ToString(), e.NewState.ToString());
				RaisePropertiesChanged(INTERFACE, new Dictionary<string, object> { { "CurrentState", e.NewState.ToString() } });
			};
			model.WarnEvent += (s, e) => AddMessage((CoreMessage.eLevel)Enum.Parse(typeof(CoreMessage.eLevel), e.WarnLevel.ToString(), true),
				string.IsNullOrEmpty(e.Title) ? e.Message : e.Title + ": " + e.Message, null);
			model.ConflictEvent += (s, e) => AddMessage(CoreMessage.eLevel.Warning,
				string.Format("Conflict ({0}) on {1}", e.Kind, e.First?.LocalPath), e.First?.LocalPath);
			model.SynchronizationStatusEvent += (s, e) => {
				// The start and end of a pass are told by StateChanged.
				if (e.Status == SynchonizationStatusEventArgs.eStatus.IndexingWholeStarted)
					return;
				var level = CoreMessage.eLevel.Info;
				if (e.Status == SynchonizationStatusEventArgs.eStatus.IndexingWholeError)
					level = CoreMessage.eLevel.Error;
				else if (e.Status == SynchonizationStatusEventArgs.eStatus.DiskSpaceNeeded || e.Status == SynchonizationStatusEventArgs.eStatus.QuotaExceeded)
					level = CoreMessage.eLevel.Warning;
				var text = e.Status.ToString();
				if (e.BytesNeeded > 0)
					text += " (" + Measure.GetHumanFriendlyValue(e.BytesNeeded) + ")";
				if (!string.IsNullOrEmpty(e.Message))
					text += ": " + e.Message;
				AddMessage(level, text, e.Target?.LocalPath);
			};
			model.GreetingEvent += (s, e) => AddMessage(e.IsCritical ? CoreMessage.eLevel.Critical : CoreMessage.eLevel.Info, e.Message, null);
			model.LoginEvent += (s, e) => {
				if (e.Logged == LoginEventArgs.eLoginState.Failed)
					AddMessage(CoreMessage.eLevel.Error, e.Message, null);
			};
		}

		void AddMessage(CoreMessage.eLevel level, string text, string targetPath)
		{
			var message = new CoreMessage { Level = level, Message = text ?? string.Empty, TargetPath = targetPath ?? string.Empty };
			lock (_messages) {
				_messages.Enqueue(new TimeStampedMessage { TimeStamp = (long)(DateTime.UtcNow - TimeStampedMessage.EPOCH).TotalSeconds, Message = message });
				while (_messages.Count > KEPT_MESSAGES)
					_messages.Dequeue();
			}
			Messages?.Invoke(message.Level, message.Message, message.TargetPath);
		}

		#region IDBusGeneral implementation

		public string CurrentState
		{
			get
			{
				return Model.Instance.StateManager.CurrentState.ToString();
			}
		}

		public long CurrentUploadSpeed
		{
			get
			{
				var proxy = Model.Instance.ApiProxy;
				return proxy == null ? 0 : proxy.CurrentUploadSpeed;
			}
		}

		public long CurrentDownloadSpeed
		{
			get
			{
				var proxy = Model.Instance.ApiProxy;
				return proxy == null ? 0 : proxy.CurrentDownloadSpeed;
			}
		}

		public TimeStampedMessage[] LastMessages
		{
			get
			{
				lock (_messages)
					return _messages.ToArray();
			}
		}

		/// <summary>
		/// Logs in as a new login: the synchronized folder is set before synchronization starts.
		/// "none" or an empty folder disables the synchronized folder.
		/// </summary>
		public void Login(string email, string password, string synchronizedDir)
		{
			var model = Model.Instance;
			if (model.IsLogged)
				throw new InvalidOperationException("An account is already logged in.");
			if (!new RegexUtilities().IsValidEmail(email))
				throw new ArgumentException("Not a valid email address.", "email");
			if (!string.IsNullOrEmpty(synchronizedDir) && synchronizedDir != "none" && !System.IO.Path.IsPathRooted(synchronizedDir))
				throw new ArgumentException("Path must be absolute", "synchronizedDir");

			string failure = null;
			EventHandler<LoginEventArgs> onLogin = (s, e) => failure = e.Message;
			model.LoginEvent += onLogin;
			model.NewLogin = true;
			try {
				if (!model.Login(new Identifiers(email, password)))
					throw new InvalidOperationException(failure ?? "Login failed.");
				try {
					DBusAccountIPC.SetSynchronizedDir(synchronizedDir);
				} catch {
					// A refused folder is a failed login: nothing synchronizes another folder.
					model.Disconnect();
					throw;
				}
			} finally {
				model.LoginEvent -= onLogin;
				// Starts the synchronization when logged in, and ends the new login in any case.
				model.FinishNewLogin();
			}
		}

		/// <summary>
		/// Logs in again with the stored identifiers, which restarts a stopped synchronization.
		/// </summary>
		public void Reconnect()
		{
			if (Model.Instance.Option.Identifiers.IsEmpty())
				throw new InvalidOperationException("No account to reconnect.");
			if (!Model.Instance.Login())
				throw new InvalidOperationException("Login failed.");
		}

		public void Stop()
		{
			Model.Instance.Stop();
		}

		#endregion
	}
}
