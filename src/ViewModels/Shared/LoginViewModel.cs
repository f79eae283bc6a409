/*
 * Signs the user in, registers a new account or asks for a password reset, each through the
 * registration service with the typed Email and Password. Every failure is reported in a localized
 * warning dialog. A successful login or registration both end in logIn, which prepares the user's
 * database, loads the application configuration, copies the account data into the user settings,
 * saves them and asks for the next view. NavigateTo has to run first, because it stores the
 * navigation callback that logIn calls; it also clears both password fields but keeps the email.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using UnityEngine;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// Sign-in screen with a command for each of its panels: login, register and password reset.
    /// A login or registration sets up the user's database, saves the user's settings and leaves.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private RegistrationService _registrationService;
        private UserSettings _userSettings;
        private IDataAccessSetup _dataAccessSetup;
        private ConfigurationService _configurationService;
        private IWarningDialogPresenter _warningDialog;
        private Localizator _localizator;
        private IHCVApplication _application;
        private string _email;
        private string _password;
        private string _confirmPassword;
        /// <summary>
        /// Set by NavigateTo; logIn calls it, so the view must have been navigated to before any
        /// login or registration completes.
        /// </summary>
        private Action<string, object[]> _navigationRequest;

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                NotifyPropertyChanged("Email");
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                NotifyPropertyChanged("Password");
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                _confirmPassword = value;
                NotifyPropertyChanged("ConfirmPassword");
            }
        }

        public ICommand LoginCommand { get; private set; }
        public ICommand RegisterCommand { get; private set; }
        public ICommand ResetPasswordCommand { get; private set; }

        public LoginViewModel(RegistrationService registrationService,
            UserSettings userSettings,
            IDataAccessSetup dataAccessSetup,
            ConfigurationService configurationService,
            IWarningDialogPresenter warningDialog,
            Localizator localizator,
            IHCVApplication application)
        {
            _registrationService = registrationService;
            _userSettings = userSettings;
            _dataAccessSetup = dataAccessSetup;
            _configurationService = configurationService;
            _warningDialog = warningDialog;
            _localizator = localizator;
            _application = application;

            LoginCommand = new BaseCommand(execute_Login);
            RegisterCommand = new BaseCommand(execute_Register);
            ResetPasswordCommand = new BaseCommand(execute_ResetPassword);
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            Password = null;
            ConfirmPassword = null;
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private void execute_Login(object o)
        {
            // Application here is Unity's Application class, not the _application field; its
            // platform and the negated MobileVersion flag go to the server together with the
            // session id as text. The error detail is dropped, so every failure shows the same
            // message.
            _registrationService.VerifyCredentials(Email, Password, _userSettings.SessionId.ToString(), Application.platform,
                !_application.MobileVersion,
                logIn,
                (error) => showWarning("Login_Failed_Title", "Login_Failed_Message"));
        }

        private void execute_Register(object o)
        {
            // Checked locally before any request is sent; two null fields compare equal and pass
            // this check.
            if (Password != ConfirmPassword)
            {
                showWarning("Register_Failed_Title", "Passwords_Do_Not_Match_Message");
                return;
            }
            // Uses the same logIn callback as a login, so a new account is set up exactly like a
            // signed-in one; the failure code and message are not shown.
            _registrationService.Register(Email, Password, !_application.MobileVersion,
                logIn,
                (code, message) => showWarning("Register_Failed_Title", "Register_Failed_Message"));
        }

        private void execute_ResetPassword(object o)
        {
            // Both outcomes show a dialog under the same title; only the message key tells the
            // user whether the reset was sent.
            _registrationService.ResetPassword(Email,
                () => showWarning("Reset_Password_Title", "Reset_Password_Sent_Message"),
                (code, message) => showWarning("Reset_Password_Title", "Reset_Password_Failed_Message"));
        }

        /// <summary>
        /// The database is set up before the settings change, so that whoever listens for the new
        /// UserId, set last, finds it ready.
        /// </summary>
        private void logIn(AccountData data)
        {
            _dataAccessSetup.SetupDatabaseForUser(data.UserId);
            _configurationService.LoadApplicationConfiguration();

            _userSettings.Email = Email;
            _userSettings.Password = Password;
            // The length of the typed password is stored next to the password itself.
            _userSettings.PasswordLength = Password.Length;
            _userSettings.UserRight = data.UserRight;
            _userSettings.ApplicationType = data.ApplicationType;
            _userSettings.ExpirationDate = data.ExpirationDate;
            // A null organisation list from the server becomes an empty one, so code that
            // enumerates the settings' Organisations, such as the package browser's NavigateTo,
            // needs no null check for a user signed in here.
            _userSettings.Organisations = data.Organisations ?? new List<MemberInOrganisation>();
            _userSettings.AppBackgroundId = data.AppBackgroundId;
            _userSettings.UserId = data.UserId;
            // Saved before the navigation request, so the save has run by the time the next view
            // is asked for.
            _userSettings.Save();

            // Null is passed for the parameters, so the target view receives no arguments.
            _navigationRequest("AnyView", null);
        }

        private void showWarning(string titleKey, string messageKey)
        {
            // Both keys are looked up through the localizator, so callers pass translation keys,
            // never the displayed text.
            _warningDialog.Show(_localizator.GetTranslationByKey(titleKey), _localizator.GetTranslationByKey(messageKey));
        }
    }
}
