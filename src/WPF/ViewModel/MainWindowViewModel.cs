/*
 * Drives the main window: it exposes connect and disconnect commands gated on the model's login
 * state, and swaps the displayed user control. It opens the preferences and status windows as
 * single reused instances and builds the modal About window from assembly metadata and an embedded
 * text resource. Setting IsRunning to false shuts down the application and tears down the open
 * windows. The main window passed to the constructor is used for hiding and disposal.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Telmeria.Sysatia.Sync.ViewModel;
using Telmeria.Sysatia.Sync.WPF.UserControls;
using Telmeria.Sysatia.Sync.WPF.View;
using Telmeria.Sysatia.Sync.WPF.View.Status;
using Telmeria.Sysatia.Sync.WPF.ViewModel.Preferences;
using System.Windows.Input;
using Telmeria.Sysatia.Sync.Miscellaneous;
using Telmeria.Sysatia.Sync;
using Telmeria.Utility;

namespace Telmeria.Sysatia.Sync.WPF.ViewModel
{
    /// <summary>
    /// ViewModel for the MainWindow
    /// </summary>
    public class MainWindowViewModel : AViewModel
    {
        /// <summary>
        /// Both commands are created lazily by their property getters and then reused.
        /// </summary>
        private RelayCommand<Identifiers> _connectCommand;
        private RelayCommand<Identifiers> _disconnectCommand;

        private bool _isRunning;
        private UserControl _currentUserControl;
        /// <summary>
        /// The window this view model controls; it is hidden by HideWindow and disposed on
        /// shutdown.
        /// </summary>
        private readonly MainWindow _mainWindow;

        /// <summary>
        /// Hold the single open dialog instance; each is reset to null by its Closed handler so the
        /// next request creates a new one.
        /// </summary>
        private PreferencesV2 _preferencesDialog;
        private Window _statusDialog;

        public MainWindowViewModel(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            // Setting true only stores the flag; the shutdown path in the setter runs only for
            // false.
            IsRunning = true;
        }

        /// <summary>
        /// Connect command
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                if (_connectCommand == null)
                    _connectCommand = new RelayCommand<Identifiers>(Connect, CanConnect);

                return _connectCommand;
            }
        }

        /// <summary>
        /// DisconnectCommand
        /// </summary>
        public ICommand DisconnectCommand
        {
            get
            {
                if (_disconnectCommand == null)
                    _disconnectCommand = new RelayCommand<Identifiers>(Disconnect, CanDisconnect);

                return _disconnectCommand;
            }
        }

        private void Connect(Identifiers identifiers)
        {
        }

        /// <summary>
        /// Connect is enabled only while the model reports no logged-in session; the handler itself
        /// does nothing.
        /// </summary>
        private bool CanConnect()
        {
            return !Model.Instance.IsLogged;
        }

        /// <summary>
        /// The Identifiers argument is ignored; the model ends its session by itself.
        /// </summary>
        private void Disconnect(Identifiers identifiers)
        {
            Model.Instance.Disconnect();
        }

        /// <summary>
        /// Disconnect is enabled only while the model reports a logged-in session, the inverse of
        /// CanConnect.
        /// </summary>
        private bool CanDisconnect()
        {
            return Model.Instance.IsLogged;
        }

        /// <summary>
        /// Setting false shuts down the application, disposes the main window and closes any open
        /// preferences dialog, in that order. No change notification is raised.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;

                if (!_isRunning)
                {
                    Application.Current.Shutdown();
                    _mainWindow.Dispose();

                    if (_preferencesDialog != null)
                        _preferencesDialog.Close();
                }
            }
        }

        public UserControl CurrentUserControl
        {
            get => _currentUserControl;

            set
            {
                // Notification is raised only when a different control instance is assigned, so
                // reassigning the current one does not redraw.
                if (_currentUserControl != value)
                {
                    _currentUserControl = value;
                    NotifyPropertyChanged(nameof(CurrentUserControl));
                }
            }
        }

        /// <summary>
        /// Reuses an open preferences dialog instead of opening a second one, brings it to the
        /// front, then selects the requested tab, General by default.
        /// </summary>
        public void ShowPreferences(PreferencesV2.Tab selectedTab = PreferencesV2.Tab.General)
        {
            if (_preferencesDialog == null)
            {
                _preferencesDialog = new PreferencesV2(this);
                _preferencesDialog.Closed += (sender, args) => { _preferencesDialog = null; };
            }

            _preferencesDialog.Show();
            _preferencesDialog.Focus();

            _preferencesDialog.ActiveTab = selectedTab;
        }

        #region Status
        internal void ShowStatus()
        {
            // Same single-instance pattern as ShowPreferences: create on first call, forget on
            // close.
            if (_statusDialog == null)
            {
                _statusDialog = new StatusDialog();
                _statusDialog.Closed += (sender, args) => { _statusDialog = null; };
            }

            _statusDialog.Show();
            _statusDialog.Focus();
        }

        #endregion

        #region About
        /// <summary>
        /// Returns the first attribute of type T declared on this assembly, or null when none is
        /// declared.
        /// </summary>
        private static T GetAssemblyAttribute<T>() where T : class
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), true);
            return attributes.Length <= 0 ? null : (attributes[0] as T);
        }

        public void ShowAbout()
        {
            string product = GetAssemblyAttribute<AssemblyProductAttribute>().Product;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string copyright = GetAssemblyAttribute<AssemblyCopyrightAttribute>().Copyright;

            // open text resource
            string copyrightDescription;
            Stream ressourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Telmeria.Sysatia.Sync.WPF.Resources.CopyrightDetails.txt");
            using (StreamReader reader = new StreamReader(ressourceStream))
            {
                // The description is the translated heading, a blank line, then the full resource
                // text.
                copyrightDescription = Translations.ABOUT_COPYRIGHT + "\n\n" + reader.ReadToEnd();
            }

            // The command hands the translated terms address to the shell, which opens it with the
            // default handler.
            RelayCommand<object> onClickTerms = new RelayCommand<object>((object o) =>
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Translations.TERMS_AND_CONDITIONS_URL));
            });

            AboutWindow window = new AboutWindow(new { Name = $"{product} v{version}", Copyright = copyright, Description = copyrightDescription, ClickTermsCommand = onClickTerms });
            // Modal: the call returns only when the About window is closed.
            window.ShowDialog();
        }
        #endregion About

        #region Window Settings
        /// <summary>
        /// Hides the main window and also closes the preferences dialog if one is open.
        /// </summary>
        public void HideWindow()
        {
            _mainWindow.HideWindow();

            if (_preferencesDialog != null)
                _preferencesDialog.Close();
        }
        #endregion

    }
}
