/*
 * Drives the first-run setup wizard: choosing between an existing and a new account, login or
 * account creation, password recovery, picking the local synchronization folder, and a closing
 * slideshow. Screens change in two ways: assigning CurrentUserControl swaps the whole control and
 * pushes the old one on _userControlStack, while steps inside one control advance SelectedIndex
 * and push the old index on _selectedIndexStack. Previous unwinds the index stack first, then the
 * control stack. _doLogin is the common login path for both login and creation. It builds
 * _selectiveSyncVM and starts _prefetchSlideshowTask, and the synchronization step uses both, so
 * that step must come after a successful login. Errors reach the view through ErrorLabel,
 * ErrorVisibility and InformationLabel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Sync.Database;
using Telmeria.Sysatia.Sync.Miscellaneous;
using Telmeria.Sysatia.Sync.Network;
using Telmeria.Sysatia.Sync.ViewModel;
using Telmeria.Sysatia.Sync.ViewModel.SelectiveSync;
using Telmeria.Sysatia.Sync.WPF.UserControls;
using Telmeria.Sysatia.Sync.WPF.View;
using Telmeria.Sysatia.Sync.WPF.View.HowTo;
using Telmeria.Sysatia.Sync.WPF.View.SelectiveSync;
using Telmeria.Utility;
using Telmeria.WS;
using System.Windows.Navigation;
using Telmeria.Sysatia.Sync.WPF.ViewModel.Howto;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using UserControl = System.Windows.Controls.UserControl;
using Cursors = System.Windows.Input.Cursors;

namespace Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo
{
	public partial class HowToWindowViewModel : AViewModel
	{
		/// <summary>
		/// Controls left by forward navigation. Previous and a successful password recovery pop
		/// from it, and ActionPasswordSent rebuilds it.
		/// </summary>
		private Stack<UserControl> _userControlStack;
		/// <summary>
		/// Earlier SelectedIndex values for steps inside the same control; Previous pops this stack
		/// before the control stack, so index steps are undone first.
		/// </summary>
		private Stack<int> _selectedIndexStack;
		private HowToWindow _window;
		private Visibility _advancedSettingsVisibility = Visibility.Hidden;
		/// <summary>
		/// Null until _doLogin succeeds; it is then handed to the slideshow in
		/// ActionSynchronizationNextStep.
		/// </summary>
		private Task<IEnumerable<PrefetchedImage>> _prefetchSlideshowTask;
        /// <summary>
        /// Created by _doLogin for the "default" synchronized directory. SynchronizationFolder
        /// keeps its LocalPath in step, it is saved in the synchronization step, and the selection
        /// dialog applies to it.
        /// </summary>
        private SelectiveSyncViewModel _selectiveSyncVM;
        /// <summary>
        /// Account service taken from the shared Model in the constructor; used for creation,
        /// password recovery, the slideshow address and the agreements.
        /// </summary>
        private IAccountHandler _ws;

		#region Properties

		private UserControl _currentUserControl;
		public UserControl CurrentUserControl
		{
			get { return _currentUserControl; }
			// The change notification is raised on every assignment, even when the same value is
			// assigned again, so bindings refresh each time; the other plain setters below follow
			// the same pattern.
			set 
			{
				if (_currentUserControl != value)
				{
					_currentUserControl = value;	
				}

				NotifyPropertyChanged("CurrentUserControl");	
			}
		}

		private bool _haveAccount;
		/// <summary>
		/// Notifies only on a real change, and notifies DontHaveAccount too, because that property
		/// is computed from this one.
		/// </summary>
		public bool HaveAccount
		{
			get { return _haveAccount; }
			set
			{
				if (_haveAccount != value)
				{
					_haveAccount = value;
                    NotifyPropertyChanged("HaveAccount");
                    NotifyPropertyChanged("DontHaveAccount");
                }
			}
		}

        /// <summary>
        /// Inverse of HaveAccount with no field of its own; setting it to true sets HaveAccount to
        /// false.
        /// </summary>
        public bool DontHaveAccount
        {
            get { return !HaveAccount; }
            set { HaveAccount = !value; }
        }

        private string _lastName;
		public string LastName
		{
			get { return _lastName; }
			set
			{
				if (_lastName != value)
				{
					_lastName = value;
				}

                NotifyPropertyChanged("LastName");	
			}
		}

		private string _firstName;
		public string FirstName
		{
			get { return _firstName; }
			set
			{
				if (_firstName != value)
				{
					_firstName = value;
				}

                NotifyPropertyChanged("FirstName");	
			}
		}

		private string _mail;
		public string Mail
		{
			get { return _mail; }
			set
			{
				if (_mail != value)
				{
					_mail = value;
				}

                NotifyPropertyChanged("Mail");	
			}
		}

        /// <summary>
        /// Decrypted password from the stored identifiers, or null when none are stored; only the
        /// constructor sets it.
        /// </summary>
        public System.Security.SecureString PreviousPassword { get; private set; }

		private string _synchronizationFolder;
		public string SynchronizationFolder
		{
			get { return _synchronizationFolder; }
			// Only a real change notifies and forwards the path to _selectiveSyncVM. That model
			// exists only after a login, so the constructor's first assignment reaches no
			// selective-sync model.
			set
			{
				if (_synchronizationFolder != value)
				{
					_synchronizationFolder = value;

					NotifyPropertyChanged("SynchronizationFolder");

					if (_selectiveSyncVM != null) _selectiveSyncVM.LocalPath = value;
				}
			}
		}

		private int _selectedIndex;
		/// <summary>
		/// Index of the step shown inside the current control; forward steps push the old value and
		/// then add one.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex != value)
				{
					_selectedIndex = value;
				}

                NotifyPropertyChanged("SelectedIndex");	
			}
		}

		private string _miscInfo;
		public string MiscInfo
		{
			get { return _miscInfo; }
			set
			{
				if (_miscInfo != value)
				{
					_miscInfo = value;
				}

                NotifyPropertyChanged("MiscInfo");	
			}
		}

		private bool _acceptConditions;
		public bool AcceptConditions
		{
			get { return _acceptConditions; }
			set
			{
				if (_acceptConditions != value)
				{
					_acceptConditions = value;
				}

                NotifyPropertyChanged("AcceptConditions");	
			}
		}

		private string _informationLabel;
		public string InformationLabel
		{
			get { return _informationLabel; }
			set
			{
				if (_informationLabel != value)
				{
					_informationLabel = value;
				}
                NotifyPropertyChanged("InformationLabel");	
			}
		}

		private string _errorLabel;
		public string ErrorLabel
		{
			get { return _errorLabel; }
			set
			{
				if (_errorLabel != value)
				{
					_errorLabel = value;
				}
                NotifyPropertyChanged("ErrorLabel");	
			}
		}

		private Visibility _errorVisibility;
		public Visibility ErrorVisibility
		{
			get { return _errorVisibility; }
			set
			{
				if (_errorVisibility != value)
				{
					_errorVisibility = value;
				}

                NotifyPropertyChanged("ErrorVisibility");	
			}
		}

		/// <summary>
		/// A change also notifies ClassicInstallationVisibility, which is derived from the same
		/// field.
		/// </summary>
		public Visibility AdvancedSettingsVisibility
		{
			get { return _advancedSettingsVisibility; }
			set
			{
				if (_advancedSettingsVisibility != value)
				{
					_advancedSettingsVisibility = value;
					NotifyPropertyChanged("AdvancedSettingsVisibility");
					NotifyPropertyChanged("ClassicInstallationVisibility");
				}
			}
		}

		/// <summary>
		/// Opposite of AdvancedSettingsVisibility: Visible when that is Hidden, otherwise Hidden,
		/// including when it is Collapsed.
		/// </summary>
		public Visibility ClassicInstallationVisibility
		{
			get { return _advancedSettingsVisibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden; }
		}

		private bool _advancedSettingsActivated = false;
		public bool AdvancedSettingsActivated
		{
			get { return _advancedSettingsActivated; }
			set
			{
				if (_advancedSettingsActivated != value)
				{
					_advancedSettingsActivated = value;
					NotifyPropertyChanged("AdvancedSettingsActivated");
				}

				// Visibility is reapplied on every set, even when the flag did not change, so the
				// two properties stay in step.
				if (_advancedSettingsActivated)
					AdvancedSettingsVisibility = Visibility.Visible;
				else
					AdvancedSettingsVisibility = Visibility.Hidden;
			}
		}

		public IEnumerable<RegionInfo> Countries
		{
			// Read from the shared Model instance on every get.
			get { return Model.Instance.AvailableCountries; }
		}

		private RegionInfo _country;
		public RegionInfo Country
		{
			get { return _country; }
			set
			{
                ChangeProperty("Country", ref _country, value, true);
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Each command below is created on first access and the same instance is returned
		/// afterwards.
		/// </summary>
		private RelayCommand<object> _haveAccountSelected;
		public ICommand HaveAccountSelected
		{
			get
			{
				if (_haveAccountSelected == null)
				{
					_haveAccountSelected = new RelayCommand<object>((o) => HaveAccount = true);
				}

				return _haveAccountSelected;
			}
		}

		private RelayCommand<object> _dontHaveAccountSelected;
		public ICommand DontHaveAccountSelected
		{
			get
			{
				if (_dontHaveAccountSelected == null)
				{
					_dontHaveAccountSelected = new RelayCommand<object>((o) => HaveAccount = false);
				}

				return _dontHaveAccountSelected;
			}
		}

		private RelayCommand<object> _accountChoiceNextStep;
		public ICommand AccountChoiceNextStep
		{
			get
			{
				if (_accountChoiceNextStep == null)
				{
					_accountChoiceNextStep = new RelayCommand<object>(ActionAccountChoiceNextStep);
				}

				return _accountChoiceNextStep;
			}
		}

		private RelayCommand<SysatiaPasswordBox> _accountCreationNextStep;
		public ICommand AccountCreationNextStep
		{
			get
			{
				if (_accountCreationNextStep == null)
				{
                    // Enabled only while CanAccountCreationNextStep holds; the password box itself
                    // is the command parameter.
                    _accountCreationNextStep = new RelayCommand<SysatiaPasswordBox>(ActionAccountCreationNextStep, CanAccountCreationNextStep);
				}

				return _accountCreationNextStep;
			}
		}

		private RelayCommand<object> _accountCreatedNextStep;
		public ICommand AccountCreatedNextStep
		{
			get
			{
				if (_accountCreatedNextStep == null)
				{
					_accountCreatedNextStep = new RelayCommand<object>(ActionAccountCreatedNextStep);
				}

				return _accountCreatedNextStep;
			}
		}

		private RelayCommand<object> _openSysatiaWebsite;
		public ICommand OpenSysatiaWebsite
		{
			get
			{
				if (_openSysatiaWebsite == null)
				{
					_openSysatiaWebsite = new RelayCommand<object>(ActionOpenSysatiaWebsite);
				}

				return _openSysatiaWebsite;
			}
		}

		private RelayCommand<SysatiaPasswordBox> _accountLoginNextStep;
		public ICommand AccountLoginNextStep
		{
			get
			{
				if (_accountLoginNextStep == null)
				{
                    // Enabled only while a mail is entered; the password box is passed as the
                    // parameter.
                    _accountLoginNextStep = new RelayCommand<SysatiaPasswordBox>(ActionLogin, CanAccountLoginNextStep);
				}

				return _accountLoginNextStep;
			}
		}

		private RelayCommand<object> _cancelConfiguration;
		public ICommand CancelConfiguration
		{
			get 
			{
				if (_cancelConfiguration == null)
				{
					_cancelConfiguration = new RelayCommand<object>(ActionCancelConfiguration);
				}

				return _cancelConfiguration; 
			}
		}

		private RelayCommand<object> _previousCommand;
		public ICommand Previous
		{
			get 
			{
				if (_previousCommand == null)
				{
					// Enabled only while one of the two navigation stacks has an entry.
					_previousCommand = new RelayCommand<object>(ActionPreviousCommand, CanPreviousCommand);
				}

				return _previousCommand; 
			}
		}

		private RelayCommand<object> _accountCreation;
		public ICommand AccountCreation
		{
			get 
			{ 
				if (_accountCreation == null)
				{
					_accountCreation = new RelayCommand<object>(ActionAccountCreation);
				}

				return _accountCreation; 
			}
		}

		private RelayCommand<object> _forgetPassword;
		public ICommand ForgetPassword
		{
			get 
			{
				if (_forgetPassword == null)
				{
					_forgetPassword = new RelayCommand<object>(ActionForgetPassword);
				}

				return _forgetPassword; 
			}
		}

		private RelayCommand<object> _recoverPassword;
		public ICommand RecoverPassword
		{
			get 
			{ 
				if (_recoverPassword == null)
				{
                    _recoverPassword = new RelayCommand<object>(ActionRecoverPassword, CanRecoverPassword);
				}

				return _recoverPassword; 
			}
		}

		private RelayCommand<object> _passwordSent;
		public ICommand PasswordSent
		{
			get 
			{ 
				if (_passwordSent == null)
				{
					_passwordSent = new RelayCommand<object>(ActionPasswordSent);
				}

				return _passwordSent; 
			}
		}

		private RelayCommand<Window> _changeSynchronizationFolder;
		public ICommand ChangeSynchronizationFolder
		{
			get 
			{ 
				if (_changeSynchronizationFolder == null)
				{
					_changeSynchronizationFolder = new RelayCommand<Window>(ActionChangeSynchronizationFolder);
				}

				return _changeSynchronizationFolder; 
			}
		}

		private RelayCommand<object> _synchronizationNextStep;
		public ICommand SynchronizationNextStep
		{
			get 
			{
				if (_synchronizationNextStep == null)
				{
					_synchronizationNextStep = new RelayCommand<object>(ActionSynchronizationNextStep, CanSynchronizationNextStep);
				}

				return _synchronizationNextStep; 
			}
		}

		private RelayCommand<object> _validateInformation;
		public ICommand ValidateInformation
		{
			get 
			{
				if (_validateInformation == null)
				{
					_validateInformation = new RelayCommand<object>(ActionValidateInformation, CanValidateInformation);
				}

				return _validateInformation; 
			}
		}

		private RelayCommand<object> _closeWindow;
		public ICommand CloseWindow
		{
			get 
			{ 
				if (_closeWindow == null)
				{
					_closeWindow = new RelayCommand<object>(ActionCloseWindow);
				}

				return _closeWindow; 
			}
		}

        private RelayCommand<object> _openToS;

        private RelayCommand<Window> _selectFolderToSynchronize;
        
		public ICommand OpenToS
		{
			get 
			{ 
				if (_openToS == null)
				{
					_openToS = new RelayCommand<object>(OpenToSWindow);
				}

				return _openToS; 
			}
		}

		public ICommand SelectFolderToSynchronize
		{
			get 
			{ 
				if (_selectFolderToSynchronize == null)
				{
					_selectFolderToSynchronize = new RelayCommand<Window>(ActionSelectFolderToSynchronize);
				}

				return _selectFolderToSynchronize; 
			}
		}

		#endregion

		#region Constructor

		public HowToWindowViewModel(HowToWindow window)
		{
            // A major version below 6 picks Documents, otherwise Videos; for example 5.1 gives
            // Documents and 10.0 gives Videos.
            var parentFolder = Environment.OSVersion.Version.Major < 6 ? Environment.SpecialFolder.MyDocuments : Environment.SpecialFolder.MyVideos;
			_userControlStack = new Stack<UserControl>();
			_selectedIndexStack = new Stack<int>();
			_window = window;

            
            // Default folder under that parent; the folder dialog can replace it later.
            SynchronizationFolder = Path.Combine(Environment.GetFolderPath(parentFolder), "Mon sysaTia");
			
			SelectedIndex = 0;
			// Names start empty rather than null because CanAccountCreationNextStep reads their
			// Length.
			LastName = "";
			FirstName = "";
			_ws = (IAccountHandler) Model.Instance.AccountHandler;
			ErrorVisibility = Visibility.Hidden;
			Identifiers ids = Model.Instance.Option.Identifiers;
			// Stored identifiers prefill the mail and password and preselect having an account;
			// otherwise everything starts empty and the choice starts on account creation.
			if (ids.IsEmpty())
			{
				Mail = "";
                PreviousPassword = null;
				HaveAccount = false;
			}
			else
			{
				Mail = ids.Login;
                PreviousPassword = ids.DecryptedPassword;
				HaveAccount = true;
			}

			Country = RegionInfo.CurrentRegion;

            // The wizard opens on the account choice control with both stacks empty, so Previous
            // is disabled at first.
            CurrentUserControl = new HowToAccountChoice(this);
		}

		#endregion

		/// <summary>
		/// Pushes the choice control so Previous can return to it, then shows login or creation
		/// according to HaveAccount.
		/// </summary>
		private void ActionAccountChoiceNextStep(object a)
		{
			_userControlStack.Push(_currentUserControl);

			if (_haveAccount)
			{
				CurrentUserControl = new HowToAccountLogin(this);
			}
			else
			{
				CurrentUserControl = new HowToAccountCreation(this);
			}
		}

        /// <summary>
        /// A name made only of spaces and tabs counts as empty. For example, a value of two spaces
        /// and a tab has Length 3 and three blank characters, so it is rejected. The mail must also
        /// pass the email check, and the conditions must be accepted.
        /// </summary>
        private bool CanAccountCreationNextStep()
        {
            if (_lastName.Length == 0 || _lastName.Count(c => c == ' ' || c == '\t') == _lastName.Length)
                return false;
            if (_firstName.Length == 0 || _firstName.Count(c => c == ' ' || c == '\t') == _firstName.Length)
                return false;
            return _acceptConditions &&
                   new RegexUtilities().IsValidEmail(_mail);
        }

		/// <summary>
		/// Only checks that a mail is entered; its format is not checked here.
		/// </summary>
		private bool CanAccountLoginNextStep()
		{
			return _mail.Length > 0;
		}

        /// <summary>
        /// Creates the account, then logs in through _doLogin with the same mail and password. Only
        /// when both succeed is the creation control pushed and the confirmation control shown.
        /// </summary>
        private void ActionAccountCreationNextStep(SysatiaPasswordBox box)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _ws.CreateAccount(_mail, _firstName, _lastName, box.Password.Password, Country, CultureInfo.CurrentCulture);
                // A failed login stays on this screen, with the error label set by _doLogin.
                if (!_doLogin(_mail, box.Password.Password))
                    return;

                _userControlStack.Push(_currentUserControl);

                CurrentUserControl = new HowToAccountCreated();
            }
            catch (WebServiceException ex)
            {
                string err;
                // Maps the service status to the text shown. An internal error shows the service
                // message, and an existing user gets a dedicated translation. Any other status is
                // logged and shown as the message followed by the status in parentheses.
                switch (ex.Status)
                {
                    case WebserviceStatus.InternalError:
                        err = ex.Message;
                        break;
                    case WebserviceStatus.UserAlreadyExists:
                        err = Translations.ACCOUNT_ALREADY_EXISTS;
                        break;
                    default:
                        Log.Main.Error("Account creation fail : " + ex);
                        err = string.Format("{0} ({1})", ex.Message, ex.Status);
                        break;
                }

                ErrorVisibility = Visibility.Visible;
                InformationLabel = "";
                ErrorLabel = string.Format(Translations.ACCOUNT_CREATION_ERROR_MSG, err);
            }
            catch (Exception ex)
            {
                // Any other failure shows a generic message; the details go only to the log.
                ErrorLabel = Translations.ACCOUNT_CREATION_ERROR_BUGREPORTED;
                ErrorVisibility = Visibility.Visible;
                InformationLabel = "";
                Log.Main.Error("Account creation fail : " + ex);
            }
            finally
            {
                // The wait cursor is cleared on every exit, including the early return after a
                // failed login.
                Mouse.OverrideCursor = null;
            }
        }


		private void ActionOpenSysatiaWebsite(object o)
		{
			Process.Start(new ProcessStartInfo("http://sysatia.com"));
		}

		/// <summary>
		/// Moves to the next step inside the current control and saves the old index so Previous
		/// can return to it.
		/// </summary>
		private void ActionAccountCreatedNextStep(object o)
		{
			_selectedIndexStack.Push(_selectedIndex);

			SelectedIndex++;
		}

		private void ActionCancelConfiguration(object o)
		{
			// Asks for confirmation first; on yes, a logged-in session is disconnected before the
			// window closes.
			if (MessageBox.Show(Translations.ACTION_STOP_CONF, Translations.APP_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
                if (Model.Instance.IsLogged)
                {
                    Model.Instance.Disconnect();
                }
				_window.Close();
			}
		}

		/// <summary>
		/// Index steps are undone before control swaps. If indices 0 and 1 were pushed while
		/// SelectedIndex is 2, two Previous calls show 1 and then 0, and only a third pops a
		/// control. Messages are cleared either way.
		/// </summary>
		private void ActionPreviousCommand(object o)
		{
			if (_selectedIndexStack.Count == 0)
			{
				CurrentUserControl = _userControlStack.Pop();
			}
			else
			{
				SelectedIndex = _selectedIndexStack.Pop();
			}

			InformationLabel = "";
			ErrorVisibility = Visibility.Hidden;
			ErrorLabel = "";
		}

		private bool CanPreviousCommand()
		{
			// Previous stays enabled only while either stack has something to return to.
			return _userControlStack.Count > 0 || _selectedIndexStack.Count > 0;
		}

		/// <summary>
		/// Reached from the login screen. It pushes that screen so Previous returns there, and
		/// clears any message left by a login attempt.
		/// </summary>
		private void ActionAccountCreation(object o)
		{
			_userControlStack.Push(CurrentUserControl);

			CurrentUserControl = new HowToAccountCreation(this);

			InformationLabel = "";
			ErrorVisibility = Visibility.Hidden;
			ErrorLabel = "";
		}

		private bool CanLogin()
		{
			return new RegexUtilities().IsValidEmail(_mail);
		}

		/// <summary>
		/// Returns true only after Model.Login succeeds. The new identifiers are stored in the
		/// options before the attempt. A handler shows failure messages from login events, and
		/// finally always removes it, so handlers do not pile up across attempts. An exception
		/// shows a generic connection error, is logged, and yields false.
		/// </summary>
		private bool _doLogin(string login, string password)
		{
			EventHandler<LoginEventArgs> loginEv = (s, e) =>
			{
				if (e.Logged == LoginEventArgs.eLoginState.Failed)
				{
					InformationLabel = "";

					ErrorLabel = string.Format(Translations.CONNECTION_ERROR_MSG, e.Message);

					ErrorVisibility = Visibility.Visible;
				}
			};

			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				Model.Instance.LoginEvent += loginEv;
				Model.Instance.NewLogin = true;
                // The identifiers are replaced before the attempt and stay replaced even if it
                // fails.
                Model.Instance.Option.Identifiers = new Identifiers(login, password);
				// A false result leaves the labels to the login event handler above.
				if (!Model.Instance.Login(Model.Instance.Option.Identifiers))
					return false;

                // Built only after login because it needs the "default" synchronized directory;
                // the current SynchronizationFolder is its starting local path.
                _selectiveSyncVM = new SelectiveSyncViewModel(Model.Instance.PathController.GetSynchronizedDirByName("default"), SynchronizationFolder);

				InformationLabel = "";

				ErrorLabel = "";

				ErrorVisibility = Visibility.Hidden;

				// Runs on the thread pool, so the manifest and its images are fetched away from the
				// UI thread; the slideshow step receives this task.
				_prefetchSlideshowTask = Task.Factory.StartNew<IEnumerable<PrefetchedImage>>(delegate
				                                               	{
				                                               		var manifest = SlideshowManifest.Fetch(_ws.GetSlideshowUrl(CultureInfo.CurrentCulture));
				                                               		return manifest.Images.Select(i => new PrefetchedImage(i)).ToList();
				                                               	}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

				return true;
			}
			catch (Exception e)
			{
				InformationLabel = "";

				ErrorLabel = Translations.CONNECTION_ERROR;

				ErrorVisibility = Visibility.Visible;

				Log.Main.Error("Can't log in : " + e);
			}
			finally
			{
				Mouse.OverrideCursor = null;
				Model.Instance.LoginEvent -= loginEv;
			}

			return false;
		}

		private void ActionLogin(SysatiaPasswordBox box)
		{
			// Advances inside the login control only on success; a failed login keeps this step
			// with the error shown.
			if (_doLogin(_mail, box.Password.Password))
			{
				_selectedIndexStack.Push(_selectedIndex);

				SelectedIndex++;
			}
		}

		/// <summary>
		/// Pushes the current control so that both Previous and a successful recovery return to it.
		/// </summary>
		private void ActionForgetPassword(object o)
		{
			_userControlStack.Push(CurrentUserControl);

			CurrentUserControl = new HowToRecoverPassword(this);

			ErrorLabel = "";
			ErrorVisibility = Visibility.Hidden;
			InformationLabel = "";
		}

		private bool CanRecoverPassword()
		{
			return true;
		}

		/// <summary>
		/// An invalid mail does nothing and shows no message. On success the sent notice is shown
		/// and the previous control is popped back. Every exception shows the failure message, but
		/// web service errors are not logged.
		/// </summary>
		private void ActionRecoverPassword(object o)
		{
			try
			{
				RegexUtilities ru = new RegexUtilities();

				if (ru.IsValidEmail(_mail))
				{
					Mouse.OverrideCursor = Cursors.Wait;
					_ws.RecoverPasswordFromEmail(_mail);

					InformationLabel = Translations.PASSWORD_SEND_SUCCESS;
					ErrorVisibility = Visibility.Hidden;
					ErrorLabel = "";

					CurrentUserControl = _userControlStack.Pop();
				}
			}
			catch (Exception e)
			{
				if (!(e is WebServiceException))
				{
					Log.Main.Error("Password recover failed : " + e);
				}

				ErrorVisibility = Visibility.Visible;

				ErrorLabel = Translations.PASSWORD_SEND_FAILURE;

				InformationLabel = "";
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Rebuilds navigation as if the user came from account creation: the stack is cleared and
		/// a new creation control is pushed, so Previous from the login shown next leads to
		/// creation.
		/// </summary>
		private void ActionPasswordSent(object o)
		{
			_userControlStack.Clear();
			
			_userControlStack.Push(new HowToAccountCreation(this));

			CurrentUserControl = new HowToAccountLogin(this);
		}

		/// <summary>
		/// The dialog opens on the current folder. Only OK changes SynchronizationFolder, which
		/// also updates _selectiveSyncVM.
		/// </summary>
		private void ActionChangeSynchronizationFolder(Window parent)
		{
			using (var folderBrowserDialog = new FolderBrowserDialog
			                                 	{
			                                 		Description = Translations.BROWSER_TITLE,
			                                 		SelectedPath = SynchronizationFolder,
			                                 		ShowNewFolderButton = true
			                                 	})
			{
				if (folderBrowserDialog.ShowDialog(new TelmeriaWindowInteropHelper(parent)) == DialogResult.OK)
					SynchronizationFolder = folderBrowserDialog.SelectedPath;
			}
		}

		private bool CanSynchronizationNextStep()
		{
			return true;
		}

		/// <summary>
		/// Needs a prior successful login, since it uses _selectiveSyncVM and
		/// _prefetchSlideshowTask. A missing folder is created. The "default" directory then gets
		/// the folder, is activated and saved, the selective choices are saved, and the model
		/// finishes the new login.
		/// </summary>
		private void ActionSynchronizationNextStep(object o)
		{
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				if (!Directory.Exists(_synchronizationFolder))
				{
					Directory.CreateDirectory(_synchronizationFolder);
				}

                SynchronizedDir sd = Model.Instance.PathController.GetSynchronizedDirByName("default");
                sd.LocalPath = _synchronizationFolder;
                sd.IsActive = true;
                sd.Save();
                _selectiveSyncVM.Save();

                Model.Instance.FinishNewLogin();

				// The index advances before the slideshow starts; a slideshow failure is only
				// logged and does not undo the saved setup.
				_selectedIndexStack.Push(_selectedIndex);

				SelectedIndex++;

				try
				{
					_window.SlideShow.Run(_prefetchSlideshowTask);
				}
				catch (Exception e)
				{
					Log.Main.Error("Error trying to run the slideshow: {0}", e);
				}

				InformationLabel = "";

				ErrorVisibility = Visibility.Hidden;

				ErrorLabel = "";
			}
			catch (Exception e)
			{
				// When saving fails, the synchronized directories are cleaned and the model is
				// stopped before the error is logged.
				ErrorLabel = Translations.SAVING_ERROR;

				ErrorVisibility = Visibility.Visible;

				InformationLabel = "";

                Model.Instance.PathController.CleanSynchronizedDir();

                Model.Instance.Stop();

                Log.Main.Error("Login fail : " + e);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private bool CanValidateInformation()
		{
            return true;
		}

		/// <summary>
		/// Closes the wizard, then asks the model to show the synchronized directory.
		/// </summary>
		private void ActionCloseWindow(object o)
		{
			_window.Close();

            Model.Instance.ShowSynchronizedDir(true);
		}

		/// <summary>
		/// Opens the agreements window modally. Its delegate joins the text of each agreement for
		/// the chosen Country, separated by a dashed line, and TosWindowViewModel runs it on its
		/// own thread.
		/// </summary>
		private void OpenToSWindow(object o)
		{
            var w = new ToSWindow();
            new TosWindowViewModel(w, delegate
                                      {
                                          return string.Join("\n\n ------------ \n\n",_ws.GetSysatiaAgreements(Country).Select(a => a.Text));
                                      });
		    w.ShowDialog();
		}

		private void ActionSelectFolderToSynchronize(Window parent)
		{
            // The dialog edits _selectiveSyncVM directly; its choices are applied only when
            // ShowDialog returns true, not when it is cancelled or closed.
            var window = new SelectiveSync(_selectiveSyncVM);
		    window.Owner = parent;
            var res = window.ShowDialog();
		    if (res == true)
		    {
                _selectiveSyncVM.Apply();
		    }
		}

		private void PaymentDone(object sender, NavigatingCancelEventArgs e)
		{
			// Navigation to the "sysatia-app" scheme is cancelled so the browser control does not
			// try to open it.
			if (e.Uri.Scheme == "sysatia-app")
			{
				e.Cancel = true;
			}
		}
	}
}
