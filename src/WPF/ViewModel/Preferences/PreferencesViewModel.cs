using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telmeria.Sysatia.Sync.WPF.UserControls;
using System.Windows;
using System.Windows.Forms;
using Telmeria.Sysatia.Sync;
using System.Windows.Input;
using Telmeria.Sysatia.Sync.ViewModel.SelectiveSync;
using Telmeria.Sysatia.Sync.WPF.View.SelectiveSync;
using System.IO;
using Telmeria.Sysatia.Sync.Miscellaneous;
using Telmeria.Sysatia.Sync.Database;
using Telmeria.Sysatia.Sync.ViewModel;
using Telmeria.Sysatia.Sync.WPF.View;
using Telmeria.Utility;

namespace Telmeria.Sysatia.Sync.WPF.ViewModel.Preferences
{
    /// <summary>
    /// Edits are held in local fields and written to GlobalOptions only on Validate; Cancel
    /// discards them.
    /// </summary>
    public class PreferencesViewModel : AViewModel, IDisposable
    {
        // as documented New Time PIcker uses [0-24[
        // but in our application, 24 is wrong
        private const int MAX_HOUR = 24;

        // Sunday is index 0
        private const int MAX_DAY = 7;

        /// <summary>
        /// Owning preferences window; closed by Cancel, by a successful Validate, and by error
        /// prompts when the user picks the first button.
        /// </summary>
        private PreferencesV2 _parentWindow;

        private SelectiveSyncViewModel _selectiveSyncVM;

        /// <summary>
        /// Let the time elapse between two synchronizations (visible to GUI)
        /// </summary>
        private uint _timeBetweenSynchronization;

        /// <summary>
        /// Allow balloons to be displayed on the desktop (visible to GUI)
        /// </summary>
        private bool _allowBalloons;

        /// <summary>
        /// Allow overlay to be displayed on the desktop (visible to GUI)
        /// </summary>
        private bool _allowOverlay;

        /// <summary>
        /// Limit bandwidth (max upload and download bandwidth per connection) (visible to GUI)
        /// </summary>
        private ulong _networkBandwidthLimit;

        /// <summary>
        /// Maximum number of simultaneous downloads/uploads to proceed (visible to GUI)
        /// </summary>
        private uint _networkSimultaneousConnections;

        /// <summary>
        /// Allow bug reporting (visible to GUI)
        /// </summary>
        private bool _allowBugReporting;

        /// <summary>
        /// Planning settings (visible to GUI)
        /// </summary>
        private IEnumerable<bool> _synchronizationPlanning;

        private bool _preventGoingToSleep;

        private string _synchronizationFolder;

        /// <summary>
        /// For Visual Studio only
        /// </summary>
        [DesignOnly(true)]
        public PreferencesViewModel() { }

        public PreferencesViewModel(PreferencesV2 parentWindow)
        {
            _parentWindow = parentWindow;

            Cancel = new RelayCommand<object>(ActionCancel);
            Validate = new RelayCommand<object>(ActionValidate);
            Reset = new RelayCommand<Window>(ActionReset);
            SelectFilters = new RelayCommand<Window>(ShowSelectiveSync);
            SelectFolderToSynchronize = new RelayCommand<Window>(ShowSynchronizationFolderSelection);

            HasMultipleContainers = Model.Instance.PathController.HasMultipleContainers;

            // Both the folder and the selective sync view model are bound to the synchronized
            // directory named "default".
            _synchronizationFolder = Model.Instance.PathController.GetSynchronizedDirByName("default").LocalPath;
            _selectiveSyncVM = new SelectiveSyncViewModel(Model.Instance.PathController.GetSynchronizedDirByName("default"), null);

            SetValuesFromModel();
        }

        /// <summary>
        /// Goes through the property setters so that, after a reset, bound controls receive change
        /// notifications.
        /// </summary>
        public void SetValuesFromModel()
        {
            // do not notify here, but use setter to handle push on reset
            TimeBetweenSynchronization = GlobalOptions.Instance.TimeBetweenSynchronization;
            AllowBalloons = GlobalOptions.Instance.DisplayBalloons;
            AllowOverlay = GlobalOptions.Instance.DisplayOverlay;
            // Bandwidth is stored in bytes but shown in kilobytes: a stored 2048000 displays as
            // 2000. Validate multiplies back by 1024, so any remainder below 1024 is dropped.
            NetworkBandwidthLimit = GlobalOptions.Instance.NetworkBandwidthLimit / 1024ul;
            NetworkSimultaneousConnections = GlobalOptions.Instance.NetworkSimultaneousConnections;
            AllowBugReporting = GlobalOptions.Instance.AllowBugReporting;
            SynchronizationPlanning = GlobalOptions.Instance.Planning;
            PreventGoingToSleep = GlobalOptions.Instance.PreventGoingToSleep;

            AccountLogin = Model.Instance.Option.Identifiers.Login;

            QuotaEventArgs quotaEvent = Model.Instance.CurrentQuota;

            // Limited accounts show used and total; any other account type shows only the used
            // amount.
            AccountStatus = quotaEvent.Account == QuotaEventArgs.AccountType.Limited ?
                String.Format(Translations.ACCOUNT_QUOTA_LIMITED,
                    Measure.GetHumanFriendlyValue(quotaEvent.Used),
                    Measure.GetHumanFriendlyValue(quotaEvent.Total)
                )
                : String.Format(Translations.ACCOUNT_QUOTA_UNLIMITED,
                    Measure.GetHumanFriendlyValue(quotaEvent.Used)
                );
        }

        #region MVVM Model
        public uint TimeBetweenSynchronization
        {
            get => _timeBetweenSynchronization;
            set
            {
                ChangeProperty(nameof(TimeBetweenSynchronization), ref _timeBetweenSynchronization, value);
            }
        }

        public bool AllowBalloons
        {
            get => _allowBalloons;
            set
            {
                ChangeProperty(nameof(AllowBalloons), ref _allowBalloons, value);
            }
        }

        public bool AllowOverlay
        {
            get => _allowOverlay;
            set
            {
                ChangeProperty(nameof(AllowOverlay), ref _allowOverlay, value);
            }
        }

        public ulong NetworkBandwidthLimit
        {
            get => _networkBandwidthLimit;
            set
            {
                ChangeProperty(nameof(NetworkBandwidthLimit), ref _networkBandwidthLimit, value);
            }
        }

        public uint NetworkSimultaneousConnections
        {
            get => _networkSimultaneousConnections;
            set
            {
                ChangeProperty(nameof(NetworkSimultaneousConnections), ref _networkSimultaneousConnections, value);
            }
        }

        public bool AllowBugReporting
        {
            get => _allowBugReporting;
            set
            {
                ChangeProperty(nameof(AllowBugReporting), ref _allowBugReporting, value);
            }
        }

        public IEnumerable<bool> SynchronizationPlanning
        {
            get => _synchronizationPlanning;
            set
            {
                ChangeProperty(nameof(SynchronizationPlanning), ref _synchronizationPlanning, value);
            }
        }

        public bool PreventGoingToSleep
        {
            get => _preventGoingToSleep;
            set => ChangeProperty(nameof(PreventGoingToSleep), ref _preventGoingToSleep, value);
        }

        #endregion

        #region MVVM View

        public bool HasMultipleContainers { get; private set; }

        /// <summary>
        /// Reference folder for synchronization
        /// </summary>
        public string SynchronizationFolder
        {
            get => _synchronizationFolder;
            private set
            {
                // The selective sync view model follows the folder only when the value actually
                // changes.
                if (ChangeProperty(nameof(SynchronizationFolder), ref _synchronizationFolder, value))
                {
                    _selectiveSyncVM.LocalPath = value;
                }
            }
        }

        /// <summary>
        /// Account login
        /// </summary>
        public string AccountLogin { get; private set; }

        /// <summary>
        /// Quota remaining
        /// </summary>
        public string AccountStatus { get; private set; }
        #endregion

        #region Command

        /// <summary>
        /// When cancel event is called, options are not saved
        /// </summary>
        public ICommand Cancel { get; private set; }

        /// <summary>
        /// When validate event is called, options are saved
        /// </summary>
        public ICommand Validate { get; private set; }

        /// <summary>
        /// When reset event is called, options are loaded to default values
        /// </summary>
        public ICommand Reset { get; private set; }

        /// <summary>
        /// Select server-side file and folder to exclude
        /// </summary>
        public ICommand SelectFilters { get; private set; }

        /// <summary>
        /// Select synchronization folder
        /// </summary>
        public ICommand SelectFolderToSynchronize { get; private set; }

        #endregion

        private void ActionCancel(object o)
        {
            _parentWindow.Close();
        }

        /// <summary>
        /// Options are written before the directory; an exception thrown by the directory step
        /// leaves the options already applied.
        /// </summary>
        private void ActionValidate(object o)
        {
            try
            {
                GlobalOptions.Instance.AllowBugReporting = _allowBugReporting;
                GlobalOptions.Instance.DisplayBalloons = _allowBalloons;
                GlobalOptions.Instance.DisplayOverlay = _allowOverlay;
                GlobalOptions.Instance.NetworkBandwidthLimit = _networkBandwidthLimit * 1024ul;
                GlobalOptions.Instance.NetworkSimultaneousConnections = _networkSimultaneousConnections;
                GlobalOptions.Instance.TimeBetweenSynchronization = _timeBetweenSynchronization;
                GlobalOptions.Instance.Planning = _synchronizationPlanning;
                GlobalOptions.Instance.PreventGoingToSleep = _preventGoingToSleep;

                SynchronizedDir dir = Model.Instance.PathController.GetSynchronizedDirByName("default");

                dir.LocalPath = SynchronizationFolder;

                // Filters are saved only when changed, and items newly marked for sync are queued
                // straight away.
                if (_selectiveSyncVM.HasChanged)
                {
                    _selectiveSyncVM.Save();

                    // This will queue the element which have been just marked 'will be synchronized'
                    Model.Instance.ApiProxy.QueueEverything(5000);
                }

                dir.Save();

                _parentWindow.Close();
            }
            // This specific exception is not our problem but the end user's as it lies in his confusion
            // with his hub account
            // Thus, we should not intercept it and let him know what's wrong rather than considering
            // this is a bug on the SynchronizationFolder.
            catch (RootPathController.NestedSyncException e)
            {
                if (SysatiaMessageBox.Show(String.Format(Translations.HUB_NESTED_ERROR_MSG, e.Message), Translations.CLOSE_AND_IGNORE, Translations.BACK) == SysatiaMessageBox.ButtonRole.Validate)
                    _parentWindow.Close();
            }
            catch (ApplicationException e)
            {
                Log.Main.Warn("Got exception while saving preferences: {0}", e);

                if (SysatiaMessageBox.Show(String.Format(Translations.SAVING_ERROR, e.Message), Translations.CLOSE_AND_IGNORE, Translations.BACK) == SysatiaMessageBox.ButtonRole.Validate)
                    _parentWindow.Close();
            }
            catch (Exception e)
            {
                Log.Main.Error("Got unknown exception while saving preferences: {0}", e);

                if (SysatiaMessageBox.Show(Translations.UNKNOWN_ERROR, Translations.CLOSE_AND_IGNORE, Translations.BACK) == SysatiaMessageBox.ButtonRole.Validate)
                    _parentWindow.Close();
            }
        }

        /// <summary>
        /// Reset restores GlobalOptions defaults immediately; the folder and filters stay as they
        /// are.
        /// </summary>
        private void ActionReset(Window parent)
        {
            // The previous version was using custom option window
            if (System.Windows.MessageBox.Show(parent, Translations.REINIT_OPTIONS, Translations.APP_NAME, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                GlobalOptions.Instance.LoadDefaultValues();

                SetValuesFromModel();
            }
        }

        /// <summary>
        /// Filter changes are applied to the view model only when the dialog returns true; they are
        /// persisted later by Validate.
        /// </summary>
        private void ShowSelectiveSync(Window parent)
        {
            SelectiveSync selectiveSync = new SelectiveSync(_selectiveSyncVM) { Owner = parent };

            bool? result = selectiveSync.ShowDialog();

            if (result == true)
                _selectiveSyncVM.Apply();
        }

        private void ShowSynchronizationFolderSelection(Window parent)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = Translations.BROWSER_TITLE;
                // The dialog opens on the current folder, resolved to a full path.
                dlg.SelectedPath = new DirectoryInfo(SynchronizationFolder).FullName;
                dlg.ShowNewFolderButton = true;

                if (dlg.ShowDialog(new TelmeriaWindowInteropHelper(parent)) == DialogResult.OK)
                {
                    // The chosen path is normalized before being stored, so later comparisons use
                    // one form.
                    SynchronizationFolder = RootPathController.NormalizedPath(dlg.SelectedPath);
                }
            }
        }

        #region Release Resources

        public void Dispose()
        {
        }
        #endregion
    }
}
