/*
 * Builds the system tray menu and keeps its items in step with the shared Model singleton. The
 * constructor creates each item, wires its click handler and subscribes to the state manager's
 * state changes and the model's quota events. Those two handlers change item visibility,
 * enablement and the quota text. Clicks then either go to the main window view model, change Model
 * state, open a URL or show the connection window.
 */
using System;
using System.Windows.Forms;
using Telmeria.Sysatia.Sync.Miscellaneous;
using Telmeria.Sysatia.Sync.WPF.View.HowTo;
using Telmeria.Sysatia.Sync.WPF.ViewModel;
using System.Reflection;
using System.Diagnostics;

namespace Telmeria.Sysatia.Sync.WPF.View.Systray
{
    public class SystrayContextMenu : ContextMenu
    {
        /// <summary>
        /// Static, so it serializes SpawnConnectionWindow across every instance of this menu.
        /// </summary>
        private static readonly object _lock = new object();

        private readonly MenuItem _connect;
        private readonly MenuItem _disconnect;
        private readonly MenuItem _offlineMode;
        private readonly MenuItem _syncNow;
        private readonly MenuItem _webAppLink;
        private readonly MenuItem _preferences;
        private readonly MenuItem _status;
        private readonly MenuItem _about;
        private readonly MenuItem _quota;
        private readonly MenuItem _upgrade;
        private readonly MenuItem _quit;

        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Null while no connection window is open; SpawnConnectionWindow sets it and
        /// HowToWindow_Closing clears it.
        /// </summary>
        private HowToWindow _howToWindow;

        public SystrayContextMenu(MainWindowViewModel viewModel)
        { 
            _viewModel = viewModel;

            // The handler only flips Visible and Enabled on the items, so the starting flags set
            // below stay in force until the first state change arrives.
            Model.Instance.StateManager.StateChangedEvent += StateManager_StateChangedEvent;

            // Create menu items
            _connect = new MenuItem(Translations.ACTION_CONNECT);
            _connect.Click += ConnectClick;

            _disconnect = new MenuItem(Translations.ACTION_DISCONNECT);
            _disconnect.Click += DisconnectClick;

            // Starts with empty text; UpdateOfflineLabel fills it right away from the current
            // paused flag.
            _offlineMode = new MenuItem("") {Enabled = false};
            _offlineMode.Click += OfflineModeClick;
            UpdateOfflineLabel();

            _syncNow = new MenuItem(Translations.SYNCHRONIZE_NOW) {Enabled = false};
            _syncNow.Click += SyncNowClick;

            _status = new MenuItem(Translations.SYNCHRONIZATION_STATUS) {Enabled = false};
            _status.Click += StatusClick;

            _webAppLink = new MenuItem(Translations.WEBAPP_LINK) { Enabled = true };
            _webAppLink.Click += WebAppLinkClick;

            _preferences = new MenuItem(Translations.SETTINGS) {Enabled = false};
            _preferences.Click += PreferencesClick;

            // Hidden until a quota event arrives or the state moves past Disconnected.
            _quota = new MenuItem(Translations.QUOTA_UNKNOWN) {Enabled = false, Visible = false};

            _upgrade = new MenuItem(Translations.GET_MORE_SPACE) {Enabled = false};
            _upgrade.Click += UpgradeClick;
            _upgrade.Visible = false;

            _quit = new MenuItem(Translations.BTN_QUIT);
            _quit.Click += QuitClick;

            _about = new MenuItem(Translations.ABOUT);
            _about.Click += _about_Click;

            Model.Instance.QuotaEvent += OnModelQuotaEvent;


            // Setup menu items
            MenuItems.Add(_connect);
            MenuItems.Add(_offlineMode);
            MenuItems.Add(_syncNow);
            MenuItems.Add("-");
            MenuItems.Add(_webAppLink);
            MenuItems.Add(_preferences);
            MenuItems.Add(_status);
            MenuItems.Add("-");
            MenuItems.Add(_quota);
            MenuItems.Add(_upgrade);
            MenuItems.Add("-");
            MenuItems.Add(_disconnect);
            MenuItems.Add(_about);
            MenuItems.Add(_quit);
        }

        /// <summary>
        /// Reads only attributes declared directly on the executing assembly (inherit is false) and
        /// returns the first match cast to T, or null when there is none.
        /// </summary>
        private static T GetAssemblyAttribute<T>() where T : class
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (T), false);
            return attributes.Length > 0 ? attributes[0] as T : null;
        }

        private void _about_Click(object sender, EventArgs e)
        {
            _viewModel.ShowAbout();
        }

        private static void UpgradeClick(object sender, EventArgs e)
        {
            // Process.Start with a URL opens it in the system's default handler.
            Process.Start(Model.Instance.UpgradeUrl);
        }

        private void WebAppLinkClick(object sender, EventArgs e)
        {
            Process.Start(Model.Instance.WebAppUrl);
        }

        /// <summary>
        /// Does nothing unless the state is Disconnected. An open window is reused, and Show plus
        /// Activate bring it to the front.
        /// </summary>
        public void SpawnConnectionWindow()
        {
            lock (_lock)
            {
                if (Model.Instance.StateManager.CurrentState != StateManager.State.Disconnected)
                    return;
                if (_howToWindow == null)
                {
                    // Closing clears the field through HowToWindow_Closing, so the next call builds a fresh
                    // window instead of showing a closed one.
                    _howToWindow = new HowToWindow();
                    _howToWindow.Closing += HowToWindow_Closing;
                }

                _howToWindow.Show();
                _howToWindow.Activate();
            }
        }

        void OnModelQuotaEvent(object sender, QuotaEventArgs e)
        {
            // Gold accounts get the unlimited label and no upgrade entry; other accounts see used
            // over total and the upgrade item.
            if (e.Account == QuotaEventArgs.AccountType.Gold)
            {
                _quota.Text = Translations.QUOTA_UNLIMITED;
                _upgrade.Visible = false;
            }
            else
            {
                _quota.Text = String.Format(Translations.QUOTA_USED,
                                            Measure.GetHumanFriendlyValue(e.Used, 2),
                                            Measure.GetHumanFriendlyValue(e.Total, 2));

                _upgrade.Visible = true;
            }

            // The quota item is shown in both branches, even if a later Disconnected state hides
            // it again.
            _quota.Visible = true;
        }

        void StateManager_StateChangedEvent(object sender, StateChangedEventArgs e)
        {
            // Disconnected shows only Connect and hides the quota item. NotLoaded shows Disconnect
            // but leaves the actions disabled and resets the quota to unknown. Every other state
            // enables everything.
            switch (e.NewState)
            {
                case StateManager.State.Disconnected:
                    _connect.Visible = true;
                    _disconnect.Visible = false;
                    _offlineMode.Enabled = false;
                    _syncNow.Enabled = false;
                    _preferences.Enabled = false;
                    _upgrade.Enabled = false;
                    _status.Enabled = false;
                    _quota.Visible = false;
                    break;
                case StateManager.State.NotLoaded:
                    _connect.Visible = false;
                    _disconnect.Visible = true;
                    _offlineMode.Enabled = false;
                    _syncNow.Enabled = false;
                    _preferences.Enabled = false;
                    _upgrade.Enabled = false;
                    _quota.Visible = true;
                    _status.Enabled = false;
                    _quota.Text = Translations.QUOTA_UNKNOWN;
                    break;
                default:
                    _connect.Visible = false;
                    _disconnect.Visible = true;
                    _offlineMode.Enabled = true;
                    // Of those other states, only Starting keeps Sync Now disabled.
                    _syncNow.Enabled = e.NewState != StateManager.State.Starting;
                    _preferences.Enabled = true;
                    _upgrade.Enabled = true;
                    _status.Enabled = true;
                    _quota.Visible = true;
                    break;
            }
        }

        void OfflineModeClick(object sender, EventArgs e)
        {
            // Toggling needs a live API proxy; without one the click is ignored.
            if (Model.Instance.ApiProxy != null)
            {
                Model.Instance.StateManager.IsPaused = !Model.Instance.StateManager.IsPaused;
                _viewModel.HideWindow();
                // The label is refreshed here because state change events do not update it.
                UpdateOfflineLabel();
            }
        }

        private void UpdateOfflineLabel()
        {
            _offlineMode.Text = Model.Instance.StateManager.IsPaused ? Translations.ACTION_RESUME_SYNC : Translations.ACTION_STOP_SYNC;
        }

        void HowToWindow_Closing(object sender, EventArgs e)
        {
            // Dropping the reference makes the next SpawnConnectionWindow build a new window
            // rather than show a closed one.
            _howToWindow = null;
        }

        private void ConnectClick(object sender, EventArgs e)
        {
            // The guard stops a second connection window from opening while already logged in.
            if (!Model.Instance.IsLogged)
                SpawnConnectionWindow();
        }

        private void DisconnectClick(object sender, EventArgs e)
        {
            if (Model.Instance.IsLogged)
                _viewModel.DisconnectCommand.Execute(null);
        }

        private void SyncNowClick(object sender, EventArgs e)
        {
            // The proxy is called without a null check, so this handler relies on the item staying
            // disabled in the states before the proxy is usable.
            Model.Instance.ApiProxy.SynchronizeNow();
        }

        private void PreferencesClick(object sender, EventArgs e)
        {
            _viewModel.ShowPreferences(PreferencesV2.Tab.General);
        }

        private void StatusClick(object sender, EventArgs e)
        {
            _viewModel.ShowStatus();
        }

        private void QuitClick(object sender, EventArgs e)
        {
            // The || short-circuits, so a disconnected app quits without a prompt, and in other
            // states only a Yes answer quits.
            if (Model.Instance.StateManager.CurrentState == StateManager.State.Disconnected ||
                System.Windows.Forms.MessageBox.Show(Translations.ACTION_QUIT, Translations.APP_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Quitting is signalled only by clearing the view model's running flag, and this
                // menu does no other shutdown.
                _viewModel.IsRunning = false;
            }
        }
    }
}
