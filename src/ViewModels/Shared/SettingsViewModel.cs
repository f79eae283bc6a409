/*
 * Backs the settings page. The three password fields and a warning line are bound properties,
 * ChangePasswordCommand sends the change through RegistrationService, and LogoutCommand wipes the
 * stored user and asks for the login page. UserSettings is the stored state that both commands
 * update and save. The fields and the warning are cleared on arrival, on leaving and after a
 * successful change, so nothing typed outlives the visit. NavigateTo must run before logout,
 * because it supplies the navigation callback.
 */
using System;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// The mobile settings page: change the password (current, new, confirmation) and log out.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private RegistrationService _registrationService;
        private Localizator _localizator;
        private string _password;
        private string _newPassword;
        private string _confirmPassword;
        private string _warningMessage;
        private Action<string, object[]> _requestNavigation;

        public UserSettings UserSettings { get; private set; }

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

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
                NotifyPropertyChanged("NewPassword");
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

        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }
            set
            {
                _warningMessage = value;
                NotifyPropertyChanged("WarningMessage");
            }
        }

        public ICommand ChangePasswordCommand { get; private set; }
        public ICommand LogoutCommand { get; private set; }

        public SettingsViewModel(RegistrationService registrationService, UserSettings userSettings, Localizator localizator)
        {
            _registrationService = registrationService;
            UserSettings = userSettings;
            _localizator = localizator;

            ChangePasswordCommand = new BaseCommand(execute_ChangePassword);
            LogoutCommand = new BaseCommand(execute_Logout);
        }

        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            clearPasswords();
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            clearPasswords();
            navigationEnded();
        }

        private void execute_ChangePassword(object o)
        {
            // Only the new password and its confirmation are compared here. Two null fields count
            // as equal under !=, so an untouched form passes on to the service.
            if (NewPassword != ConfirmPassword)
            {
                WarningMessage = _localizator.GetTranslationByKey("Passwords_Do_Not_Match_Message");
                return;
            }
            // The first callback runs on success and the second on failure. Either way, the
            // outcome lands in UserSettings or in WarningMessage rather than in a return value.
            _registrationService.ChangePassword(UserSettings.Email, Password, NewPassword, () =>
            {
                // These lines must read NewPassword before clearPasswords sets it to null; placed
                // after that call, NewPassword.Length would throw. The length is stored as well as
                // the text.
                UserSettings.Password = NewPassword;
                UserSettings.PasswordLength = NewPassword.Length;
                UserSettings.Save();
                clearPasswords();
            }, (code, message) =>
            {
                // The failure code and message are not shown; the user sees only the translated
                // generic text.
                WarningMessage = _localizator.GetTranslationByKey("Change_Password_Failed_Message");
            });
        }

        /// <summary>
        /// Forgets the user on this device and asks for the login.
        /// </summary>
        private void execute_Logout(object o)
        {
            // Every stored user field is reset (0, null, null, -1) and saved before the login page
            // is requested.
            UserSettings.UserId = 0;
            UserSettings.Email = null;
            UserSettings.Password = null;
            UserSettings.PasswordLength = -1;
            UserSettings.Save();
            // A null parameter array goes straight to the callback, as in MessageDetailsWindow;
            // ShareWindow passes an empty array instead.
            _requestNavigation("LoginView", null);
        }

        private void clearPasswords()
        {
            Password = null;
            NewPassword = null;
            ConfirmPassword = null;
            WarningMessage = null;
        }
    }
}
