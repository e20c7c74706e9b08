/*
 * Hidden main window that runs the application from the system tray. On initialization it builds
 * an animated tray icon, subscribes to model, state and publication events, and either logs in
 * with stored identifiers or opens the connection window. Model events become balloon tips through
 * ShowBalloonTip, which keeps one click action in _balloonClickedHandler, so each new balloon
 * replaces the previous action. State changes switch the icon between its animation and fixed
 * images, and a one-second timer writes upload and download progress into the tray tooltip.
 * Closing only hides the window; Dispose detaches the model and tray subscriptions and disposes
 * the icon and timer.
 */
using Telmeria.Utility;
using Telmeria.Sysatia.Sync.WPF.View.Systray;
using Telmeria.Sysatia.Sync.WPF.Properties;
using Telmeria.Sysatia.Sync.WPF.ViewModel;
using System;
using System.Windows;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Telmeria.Sysatia.Sync.AI;
using Telmeria.Sysatia.Sync.AI.Publication;

using WindowsForms = System.Windows.Forms;
using Telmeria.Sysatia.Sync.Miscellaneous;
using System.IO;
using System.Windows.Interop;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using System.ComponentModel;

namespace Telmeria.Sysatia.Sync.WPF.View
{
	public partial class MainWindow : Window, IDisposable
	{
		private AnimatedNotifyIcon _animatedIcon;
		private readonly static object WarnEventLock = new object();
		private MainWindowViewModel _mainWindowViewModel;
		private System.Timers.Timer _progressTimer;
		/// <summary>
		/// Click action of the balloon last shown, if any; stored so the next balloon can detach it
		/// before attaching its own.
		/// </summary>
		private EventHandler _balloonClickedHandler;
		private EventHandler _connectionRequestedHandler;

		public MainWindow()
		: base()
		{
			_balloonClickedHandler = null;
			// Attached before InitializeComponent so the handler is in place whenever Initialized
			// is raised.
			this.Initialized += MainWindow_Initialized;
			InitializeComponent();
		}

		/// <summary>
		/// Relies on MainWindow_Initialized having run, since it dereferences the icon and timer
		/// created there.
		/// </summary>
		public void Dispose()
		{
			_animatedIcon.Icon.BalloonTipClicked -= Icon_BalloonTipClicked;
			_animatedIcon.Icon.MouseClick -= Systray_MouseClick;
			_animatedIcon.Icon.MouseDoubleClick -= Systray_MouseClick;
			Model.Instance.WarnEvent -= Model_WarnEvent;
			Model.Instance.ConflictEvent -= Model_ConflictEvent;
			Model.Instance.SynchronizationStatusEvent -= Model_SynchronizationStatusEvent;
			Model.Instance.InitializationDoneEvent -= Model_InitializationDoneEvent;
			Model.Instance.GreetingEvent -= Instance_GreetingEvent;
			Model.Instance.StateManager.StateChangedEvent -= StateManager_StateChangedEvent;
			Model.Instance.ConnectionRequested -= _connectionRequestedHandler;
			Model.Instance.Publication.PublicationEvent -= Publication_PublicationEvent;
			Closing -= MainWindow_Closing;
			_animatedIcon.Dispose();
			_progressTimer.Dispose();
		}

		private void MainWindow_Initialized(object sender, EventArgs e)
		{
			// HideWindow below also removes the window from the taskbar, leaving the tray icon as
			// the entry point.
			this.WindowState = WindowState.Minimized;

			_mainWindowViewModel = new MainWindowViewModel(this);

			System.Drawing.Icon[] animationIcons = new[]
			{
				Properties.Resources.hbc_systr_syn01,
				Properties.Resources.hbc_systr_syn02,
				Properties.Resources.hbc_systr_syn03,
			};
			// The last argument is 0.5 / 3 × 1000 ≈ 166.7, half a second divided across the three
			// animation icons.
			_animatedIcon = new AnimatedNotifyIcon(animationIcons, Translations.BALLOON_DISCONNECTED, Translations.APP_NAME, "",
				0.5f / animationIcons.Length * 1000)
			{
				TemporaryIcon = Properties.Resources.hbc_systr_ncntd,
			};
			// A balloon click also behaves like a left tray click (Icon_BalloonTipClicked), in
			// addition to any action ShowBalloonTip attaches.
			_animatedIcon.Icon.BalloonTipClicked += Icon_BalloonTipClicked;

			// The same menu instance supplies SpawnConnectionWindow for first start, tray clicks
			// and ConnectionRequested; Systray_MouseClick casts ContextMenu back to this type.
			var menu = new SystrayContextMenu(_mainWindowViewModel);
			_animatedIcon.Icon.ContextMenu = menu;
			_animatedIcon.Icon.MouseClick += Systray_MouseClick;
			_animatedIcon.Icon.MouseDoubleClick += Systray_MouseClick;

			// Created but not started; IndexingWholeStarted starts it. Elapsed is raised on a
			// thread-pool thread.
			_progressTimer = new System.Timers.Timer(1000.0);
			_progressTimer.Elapsed += _progressTimer_Elapsed;

			HideWindow();

			// Applies the current state once before subscribing, so the icon reflects a state
			// reached before this window existed; the handler ignores both arguments.
			StateManager_StateChangedEvent(null, null);

			Model.Instance.WarnEvent += Model_WarnEvent;
			Model.Instance.ConflictEvent += Model_ConflictEvent;
			Model.Instance.SynchronizationStatusEvent += Model_SynchronizationStatusEvent;
			Model.Instance.InitializationDoneEvent += Model_InitializationDoneEvent;
			Model.Instance.GreetingEvent += Instance_GreetingEvent;
			Model.Instance.StateManager.StateChangedEvent += StateManager_StateChangedEvent;

			// Auto-login only when stored options say connected and identifiers exist; otherwise
			// the user is asked to connect.
			if (Model.Instance.Option.IsConnected && !Model.Instance.Option.Identifiers.IsEmpty())
			{
				Model.Instance.NewLogin = false;
				Model.Instance.Login(Model.Instance.Option.Identifiers);
			}
			else
			{
				menu.SpawnConnectionWindow();
			}

			// From here on, closing the window only hides it.
			Closing += MainWindow_Closing;

			// Kept in a field so that Dispose can remove it.
			_connectionRequestedHandler = (s, _e) => menu.SpawnConnectionWindow();
			Model.Instance.ConnectionRequested += _connectionRequestedHandler;
			ShellExtensionIPC.StartServer();
		}

		private void StateManager_StateChangedEvent(object sender, StateChangedEventArgs e)
		{
			// Sleep is blocked only while synchronizing with PreventGoingToSleep on; e.g.
			// Synchonizing with the option off still allows sleep.
			bool isWorking = false;

			// States not listed leave the icon and text unchanged; Synchonizing only starts the
			// animation, leaving the tooltip to the progress timer.
			switch (Model.Instance.StateManager.CurrentState) {
			case StateManager.State.Disconnected:
			case StateManager.State.SynchonizationStopped:
				_animatedIcon.Stop();
				_animatedIcon.Icon.Text = Translations.BALLOON_DISCONNECTED;
				_animatedIcon.TemporaryIcon = Properties.Resources.hbc_systr_ncntd;
				break;
			case StateManager.State.Connected:
				_animatedIcon.Stop();
				_animatedIcon.Icon.Text = Translations.BALLOON_SYNC_STOP;
				_animatedIcon.TemporaryIcon = Properties.Resources.hbc_systr_hbcok_pause;
				break;
			case StateManager.State.SynchonizationDone:
				_animatedIcon.Stop();
				_animatedIcon.Icon.Text = Translations.APP_NAME;
				_animatedIcon.TemporaryIcon = Properties.Resources.hbc_systr_hbcok;
				break;
			case StateManager.State.Synchonizing:
				isWorking = true;
				_animatedIcon.Start();
				break;
			}

			// Update prevent entering sleep state
			ShellIntegration.AllowSleepMode(isWorking == false ||
			                                GlobalOptions.Instance.PreventGoingToSleep == false);
		}

		private void Instance_GreetingEvent(object sender, GreetingEventArgs e)
		{
			string message = e.Message;

			EventHandler action = null;
			// A critical greeting without text gets the generic critical message; critical ones
			// show as warnings, so DisplayBalloons cannot hide them.
			if (String.IsNullOrEmpty(e.Message) && e.IsCritical)
			{
				message = Translations.GREETING_CRITICAL;
			}
			if (!String.IsNullOrEmpty(e.UpdateLink))
			{
				message += Translations.GREETING_UPDATE;
				action = (_s, _e) =>
					{
						// Runs only when the balloon is clicked, using the link captured from this
						// event.
						Process.Start(e.UpdateLink);
					};
			}

			ShowBalloonTip(Translations.APP_NAME, message, e.IsCritical
			               ? WindowsForms.ToolTipIcon.Warning
			               : WindowsForms.ToolTipIcon.Info, action);
		}

		private void Model_InitializationDoneEvent(object sender, InitializationDoneEventArgs e)
		{
			// Subscribed here so publication balloons only start once the model has initialised; a
			// second InitializationDoneEvent (a later login) replaces the subscription.
			Model.Instance.Publication.PublicationEvent -= Publication_PublicationEvent;
			Model.Instance.Publication.PublicationEvent += Publication_PublicationEvent;

			// Deleted or missing dirs raise the icon to Warning; new dirs alone stay Info, which
			// DisplayBalloons can suppress.
			var kind = WindowsForms.ToolTipIcon.Info;
			var message = new StringBuilder();

			if (e.NewSynchronizedDirs.Count > 0) {
				message.AppendLine("Il y a des nouveaux hubs.");
			}
			if (e.DeletedSynchronizedDirs.Count > 0) {
				message.AppendLine("Des hubs ont été supprimés de votre sysaTia. Vos fichiers locaux ont été laissés tels quels.");
				kind = WindowsForms.ToolTipIcon.Warning;
			}
			if (e.SyncPathMissingSynchronizedDirs.Count > 0) {
				message.AppendLine("Des hubs sont manquants.");
				kind = WindowsForms.ToolTipIcon.Warning;
			}

			// Shown only if some change was found; a click opens preferences on the SyncDirs tab.
			if (message.Length > 0)
			{
				message.AppendLine("Cliquez ici pour ouvrir la configuration");
				ShowBalloonTip("Il y a des changements dans les hubs.",
				               message.ToString(),
				               kind,
				               (_s, _e) => _mainWindowViewModel.ShowPreferences(
				               	PreferencesV2.Tab.SyncDirs));
			}
		}

		private void Publication_PublicationEvent(object sender, PublicationEventArgs args)
		{
			EventHandler action = null;
			// Kinds not listed keep icon None and an empty message; ShowBalloonTip treats None
			// like Info.
			var icon = WindowsForms.ToolTipIcon.None;
			string message = "";
			string fileName = Path.GetFileName(args.Target.RelativePath);

			switch (args.Kind)
			{
			case PublicationEventKind.Published:
				icon = WindowsForms.ToolTipIcon.Info;
				message = string.Format(Translations.PUBLISHED, fileName);
				break;
			case PublicationEventKind.Unpublished:
				icon = WindowsForms.ToolTipIcon.Info;
				message = string.Format(Translations.UNPUBLISHED, fileName);
				break;
			case PublicationEventKind.AlreadyPublished:
				icon = WindowsForms.ToolTipIcon.Warning;
				message = string.Format(Translations.ALREADY_PUBLISHED, fileName);
				break;
			case PublicationEventKind.NotPublished:
				icon = WindowsForms.ToolTipIcon.Warning;
				message = string.Format(Translations.NOT_PUBLISHED, fileName);
				break;
			case PublicationEventKind.AccountNotActivated:
				icon = WindowsForms.ToolTipIcon.Warning;
				message = Translations.ACCOUNT_NOT_ACTIVATED;
				// The only kind with a click action: resending the activation mail.
				action = ResendActivationMail_Clicked;
				break;
			case PublicationEventKind.Error:
				icon = WindowsForms.ToolTipIcon.Error;
				message = string.Format(Translations.PUBLISH_ERROR, fileName);
				break;
			}

			ShowBalloonTip(Translations.APP_NAME, message, icon, action);

			// The shell is notified of the item's absolute path, built from the synchronized dir
			// found by its container name.
			SynchronizedDir syncDir = Model.Instance.PathController.GetSynchronizedDirByName(args.Target.IContainer.Name);
			string absPath = RootPathController.Combine(syncDir.LocalPath, args.Target.RelativePath);
			ShellIntegration.NotifyItem(absPath);
		}

		private void Model_ConflictEvent(object sender, ConflictEventArgs e)
		{
			_animatedIcon.TemporaryIcon = Properties.Resources.hbc_systr_unsyn;

			string friendlyConflict = Translations.CONFLICT_DETECTED_DETAIL;
			// Takes the text after the last '/'; with no '/' LastIndexOf gives -1 and the whole
			// path is kept, e.g. "a/b/c.txt" gives "c.txt".
			string fileName = e.First.RelativePath.Substring(e.First.RelativePath.LastIndexOf('/') + 1);

			// Unlisted kinds keep the generic detail text; whichever is chosen is formatted with
			// the file name as argument 0.
			switch (e.Kind)
			{
			case ConflictEventArgs.ConflictKind.Casing:
				friendlyConflict = Translations.CASE_CONFLICT_ERROR;
				break;
			case ConflictEventArgs.ConflictKind.IllegalCharacter:
				friendlyConflict = Translations.ILLEGAL_NAME_ERROR;
				break;
			case ConflictEventArgs.ConflictKind.IllegalName:
				friendlyConflict = Translations.UNSOLVED_NAME_ERROR;
				break;
			case ConflictEventArgs.ConflictKind.TooLongName:
				friendlyConflict = Translations.TOO_LONG_NAME_ERROR;
				break;
			}

			// Calls the icon directly, bypassing ShowBalloonTip, so it ignores DisplayBalloons; a
			// previous click action is detached, since a click on this balloon has none.
			if (_balloonClickedHandler != null)
			{
				_animatedIcon.Icon.BalloonTipClicked -= _balloonClickedHandler;
				_balloonClickedHandler = null;
			}
			_animatedIcon.Icon.ShowBalloonTip(15000,
			                                  Translations.CONFLICT_DETECTED,
			                                  String.Format(friendlyConflict, fileName),
			                                  WindowsForms.ToolTipIcon.Warning);
		}

		private void Icon_BalloonTipClicked(object sender, EventArgs e)
		{
			// A balloon click acts as a left click, so the outcome depends on the current state.
			Systray_MouseClick(null, new WindowsForms.MouseEventArgs(WindowsForms.MouseButtons.Left, 0, 0, 0, 0));
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			HideWindow();
			// Cancelling keeps the instance alive so OpenWindow can show it again; a closed WPF
			// window cannot be shown.
			e.Cancel = true;
		}

		private void Model_WarnEvent(object sender, WarnEventArgs e)
		{
			// Unknown levels fall back to a modal error box. With Persist set, the message also
			// becomes the tooltip until something else sets it.
			switch (e.WarnLevel) {
			case WarnEventArgs.eWarnLevel.info:
				ShowBalloonTip(e.Title, e.Message, WindowsForms.ToolTipIcon.Info);
				break;

			case WarnEventArgs.eWarnLevel.warning:
				ShowBalloonTip(e.Title, e.Message, WindowsForms.ToolTipIcon.Warning);
				break;

			case WarnEventArgs.eWarnLevel.error:
				ShowBalloonTip(e.Title, e.Message, WindowsForms.ToolTipIcon.Error);
				break;

			default:
				MessageBox.Show(e.Message, e.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				break;
			}

			if (e.Persist)
				_animatedIcon.Icon.Text = e.Message;
		}

		private void ResendActivationMail_Clicked(object sender, EventArgs args)
		{
			// Any failure is only logged, so the confirmation box appears only when resending
			// returned without an exception.
			try
			{
				Model.Instance.CurrentAccount.ResendActivationEmail();
				MessageBox.Show(Translations.ACTIVATION_MAIL_RESENT, Translations.APP_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Log.Main.Error("Got unexpected exception: {0}", ex);
			}
		}

		private void ShowBalloonTip(string title, string message, WindowsForms.ToolTipIcon icon, EventHandler action = null)
		{
			// Detaching first keeps at most one action attached at a time.
			if (_balloonClickedHandler != null)
			{
				_animatedIcon.Icon.BalloonTipClicked -= _balloonClickedHandler;
			}

			int displayDelay = 0;

			// Error and Warning switch to the warning image and always show, for 15 s and 10 s;
			// Info and None show for 5 s, and only when DisplayBalloons is on.
			switch (icon)
			{
			case WindowsForms.ToolTipIcon.Error:
				_animatedIcon.TemporaryIcon = Properties.Resources.hbc_systr_wrning;
				displayDelay = 15000;
				break;

			case WindowsForms.ToolTipIcon.Warning:
				_animatedIcon.TemporaryIcon = Properties.Resources.hbc_systr_wrning;
				displayDelay = 10000;
				break;

			case WindowsForms.ToolTipIcon.None:
			case WindowsForms.ToolTipIcon.Info:
				if (!GlobalOptions.Instance.DisplayBalloons)
					return;
				displayDelay = 5000;
				break;
			}

			// An action raises the duration to at least 10 s: Info with action becomes 10000,
			// Error stays 15000.
			_balloonClickedHandler = action;
			if (_balloonClickedHandler != null)
			{
				displayDelay = Math.Max(displayDelay, 10000);
				_animatedIcon.Icon.BalloonTipClicked += _balloonClickedHandler;
			}

			_animatedIcon.Icon.ShowBalloonTip(displayDelay, title, message, icon);
		}

		private void Model_SynchronizationStatusEvent(object sender, SynchonizationStatusEventArgs e)
		{
			switch (e.Status) {
			// Starts progress polling and asks the shell to refresh each synchronized dir root.
			case SynchonizationStatusEventArgs.eStatus.IndexingWholeStarted:
				_progressTimer.Start();
				foreach (var syncDir in Model.Instance.PathController.SynchronizedDirs)
				{
					ShellIntegration.NotifyDirectory(syncDir.LocalPath);
				}
				break;

			case SynchonizationStatusEventArgs.eStatus.Modified:
				// Path and permission exceptions are swallowed, so one bad path does not stop
				// event handling; other exceptions are logged.
				try
				{
					ShellIntegration.NotifyItem(e.Target.LocalPath);

					string path = e.Target.LocalPath;
					// BEWARE syncDir Can be an absolute path
					string syncDir = new DirectoryInfo(e.Target.Container.LocalPath.TrimEnd('/')).FullName;

					// Walks up from the item, notifying each parent until the sync root: with root
					// C:\Sync, C:\Sync\a\b.txt notifies C:\Sync\a, then C:\Sync. An unmatched root
					// walks to the drive root, where GetDirectoryName returns null.
					do
					{
						path = Path.GetDirectoryName(path);
						if (path == null) {
							Log.Main.Warn("Reached root directory for notifying " + e.Target.LocalPath);
							break;
						}
						path = path.TrimEnd('/');
						ShellIntegration.NotifyDirectory(path);
					} while (path != syncDir);
				}
				catch (UnauthorizedAccessException) { }
				catch (SecurityException) { }
				catch (PathTooLongException) { }
				catch (NotSupportedException) { }
				catch (ArgumentException) { }
				catch (Exception ex)
				{
					Log.Main.Error("Unexpected exception for file {0}: {1}", e.Target.FullPath, ex);
				}
				break;

			case SynchonizationStatusEventArgs.eStatus.DiskSpaceNeeded:
				// Reported at error level, so it shows as a 15 s balloon; Persist is false,
				// leaving the tooltip alone.
				string sizeNeeded = Telmeria.Sysatia.Sync.Miscellaneous.Measure.GetHumanFriendlyValue(e.BytesNeeded);
				Model_WarnEvent(this, new WarnEventArgs(WarnEventArgs.eWarnLevel.error, Translations.APP_NAME,
					string.Format(Translations.DISK_SPACE_NEEDED, sizeNeeded, e.Target.LocalPath), false));
				break;

			case SynchonizationStatusEventArgs.eStatus.QuotaExceeded:
				Model_WarnEvent(this, new WarnEventArgs(WarnEventArgs.eWarnLevel.error, Translations.APP_NAME,
					Translations.QUOTA_EXCEEDED, false));
				break;

			case SynchonizationStatusEventArgs.eStatus.Skipped:
				Model_WarnEvent(this, new WarnEventArgs(WarnEventArgs.eWarnLevel.warning, Translations.APP_NAME,
					string.Format(Translations.FILE_SKIPPED, e.Target.RelativePath, e.Message), false));
				break;

			case SynchonizationStatusEventArgs.eStatus.IndexingWholeError:
				Model_WarnEvent(this, new WarnEventArgs(WarnEventArgs.eWarnLevel.error, Translations.APP_NAME,
					string.Format(Translations.INDEX_WHOLE_FAILED, e.Target.LocalPath, e.Message), false));
				break;
			}
		}

		private void _progressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				AI.SynchronizationStatus status = Model.Instance.ApiProxy.GetSynchronizationStatus();
				var progress = new List<string>();

				// Each direction is listed only when its total is nonzero, avoiding division by
				// zero; e.g. 25 of 100 MB uploaded gives "↑ 25.0%". With both totals zero, the
				// tooltip keeps its text.
				if (status.TotalBytesToUpload != 0)
				{
					progress.Add (string.Format ("↑ {0:F1}% ({1}/{2})",
						status.BytesUploaded * 100.0 / status.TotalBytesToUpload,
						Miscellaneous.Measure.GetHumanFriendlyValue (status.BytesUploaded, 1),
						Miscellaneous.Measure.GetHumanFriendlyValue (status.TotalBytesToUpload, 1)));
				}

				if (status.TotalBytesToDownload != 0)
				{
					progress.Add (string.Format ("↓ {0:F1}% ({1}/{2})",
						status.BytesDownloaded * 100.0 / status.TotalBytesToDownload,
						Miscellaneous.Measure.GetHumanFriendlyValue (status.BytesDownloaded, 1),
						Miscellaneous.Measure.GetHumanFriendlyValue (status.TotalBytesToDownload, 1)));
				}

				if (progress.Count > 0) {
					_animatedIcon.Icon.Text = String.Join("\n", progress);
				}
			}
			catch (NullReferenceException)
			{
				// Really don't expect this to happen
				_progressTimer.Stop();
			}
		}

		public void HideWindow()
		{
			Hide();
			ShowInTaskbar = false;
		}

		public void OpenWindow()
		{
			ShowInTaskbar = true;
			ShowActivated = true;
			// Topmost is set briefly so the window comes in front, then cleared so it does not
			// stay above other windows.
			Topmost = true;
			Activate();
			WindowState = WindowState.Normal;
			Show();
			Topmost = false;
		}

		public void Systray_MouseClick(object sender, WindowsForms.MouseEventArgs e)
		{
			// Only left clicks act: Disconnected opens the connection window,
			// SynchonizationStopped does nothing, other states open the synchronized dir.
			if (e.Button == WindowsForms.MouseButtons.Left)
			{
				try {
					switch (Model.Instance.StateManager.CurrentState)
					{
					case StateManager.State.Disconnected:
						((SystrayContextMenu)_animatedIcon.Icon.ContextMenu).SpawnConnectionWindow();
						break;
					case StateManager.State.SynchonizationStopped:
						break;
					default:
						Model.Instance.ShowSynchronizedDir(true);
						break;
					}
				} catch (RootPathController.SynchronizationDirNotFoundException) { }
				catch (Exception ex)
				{
					Log.Main.Error(ex.ToString());
				}
			}
		}
	}

	/* This class is simple AS HELL but needed because interop needs
	 * esoteric boilerplate to access the window's HWND and cooperate
	 * with WindowsForms native dialogs.
	 */
	class TelmeriaWindowInteropHelper : WindowsForms.IWin32Window, IWin32Window
	{
		private WindowInteropHelper _actual;

		public TelmeriaWindowInteropHelper(Window w)
		{
			_actual = new WindowInteropHelper(w);
		}

		/// <summary>
		/// Read on each access, so it returns IntPtr.Zero until the window has an HWND.
		/// </summary>
		public IntPtr Handle {
			get {
				return _actual.Handle;
			}
		}
	}
}
