using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CV.MVVM;
using SqliteExtensions.Synchronization;
using TELTALIA.DataAccess;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// The main view of both editions: asks for the login when nobody is logged in, tells of new
    /// messages and of changes to synchronize, and synchronizes on request and once after a login.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private SynchronizationService _synchronizationService;
        private IDataAccessSetup _dataAccessSetup;
        private IShareService _shareService;
        private bool _hasNewMessage;
        private bool _hasNewChanges;
        private Action<string, object[]> _requestNavigation;

        public IUSerSettings UserSettings { get; private set; }

        public bool HasNewMessage
        {
            get
            {
                return _hasNewMessage;
            }
            set
            {
                _hasNewMessage = value;
                NotifyPropertyChanged("HasNewMessage");
            }
        }

        /// <summary>
        /// Set when SynchronizationService tells of new local or server changes; cleared by a
        /// synchronization that leaves nothing to synchronize.
        /// </summary>
        public bool HasNewChanges
        {
            get
            {
                return _hasNewChanges;
            }
            private set
            {
                _hasNewChanges = value;
                NotifyPropertyChanged("HasNewChanges");
            }
        }

        public ICommand SynchronizeCommand { get; private set; }

        public MainViewModel(IUSerSettings userSettings, SynchronizationService synchronizationService, IDataAccessSetup dataAccessSetup, IShareService shareService)
        {
            UserSettings = userSettings;
            _synchronizationService = synchronizationService;
            _dataAccessSetup = dataAccessSetup;
            _shareService = shareService;

            _synchronizationService.NewChanges += source => HasNewChanges = true;
            _synchronizationService.SynchronizationCompleted += result => HasNewChanges = _synchronizationService.HasUnsynchronizedChanges();
            UserSettings.PropertyChanged += userSettings_PropertyChanged;

            SynchronizeCommand = new RelayCommand(execute_Synchronize, canExecute_Synchronize, this);
        }

        /// <summary>
        /// Asks for "LoginView" when nobody is logged in, otherwise for the file browser.
        /// </summary>
        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            if (UserSettings.UserId == 0)
            {
                _requestNavigation("LoginView", null);
                return;
            }
            checkForMessages();
            _requestNavigation("FileBrowserView", null);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        /// <summary>
        /// A login ends with the new UserId, once the user's database is set up.
        /// </summary>
        private void userSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserId" && UserSettings.UserId != 0 && _dataAccessSetup.IsDatabaseSetup)
            {
                execute_Synchronize(null);
                checkForMessages();
            }
        }

        private bool canExecute_Synchronize(object o)
        {
            return _dataAccessSetup.IsDatabaseSetup && !_synchronizationService.SynchronizationInProgress;
        }

        private void execute_Synchronize(object o)
        {
            _synchronizationService.Synchronize(
                result => { },
                (step, error) => { });
        }

        private void checkForMessages()
        {
            _shareService.GetRecievedFiles(files => HasNewMessage = files.Any(), (code, message) => { });
        }
    }
}
