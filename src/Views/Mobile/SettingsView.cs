/*
 * Keeps three password boxes and a warning text in step with the settings view model, and shows
 * one asterisk for each character of the stored password length. Each box is filled from its
 * view-model property at initialization and then synced both ways: a PropertyChanged for that
 * property updates the box, and typing in the box updates the property. The view model is taken
 * from the service container in the constructor and set as DataContext before the XAML loads. The
 * named elements and the modal presenter are fetched later, in OnInitialized. Navigation requests
 * from the view model come back to this view, where only LoginView opens anything.
 */
using CV;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.Models;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using System;
using System.ComponentModel;
using EventArgs = Noesis.EventArgs;

namespace TELTALIA.Views.Mobile
{
    public class SettingsView : NoesisUserControl, INavigationAware
    {
        #region Private Members

        private PasswordBox _currentPasswordBox;
        private PasswordBox _newPasswordBox;
        private PasswordBox _confirmPasswordBox;
        private TextBlock _warningMessageTextBlock;
        private TextBox _passwordPlaceolder;

        private SettingsViewModel _viewModel;
        private IModalViewPresenter _modalPresenter;

        #endregion

        #region Constructors

        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<SettingsViewModel>();
            DataContext = _viewModel;
            GUI.LoadComponent(this, "Assets/Manager/Views/Mobile/SettingsView.xaml");
        }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(object sender, EventArgs args)
        {
            _modalPresenter = ServiceLocator.Instance.Container.GetService<IModalViewPresenter>();

            _currentPasswordBox = FindName("CurrentPasswordBox") as PasswordBox;
            _newPasswordBox = FindName("NewPasswordBox") as PasswordBox;
            _confirmPasswordBox = FindName("ConfirmPasswordBox") as PasswordBox;
            _warningMessageTextBlock = FindName("WarningMessageTextBlock") as TextBlock;
            _passwordPlaceolder = FindName("PasswordPlaceholder") as TextBox;

            // The initial value is written before PasswordChanged is subscribed, so filling the
            // box does not immediately write the same value back to the view model. The other two
            // boxes follow the same order.
            _currentPasswordBox.Password = _viewModel.Password;
            _viewModel.PropertyChanged += propertyChanged_Password;
            _currentPasswordBox.PasswordChanged += currentPasswrodBox_PasswordChanged;

            _newPasswordBox.Password = _viewModel.NewPassword;
            _viewModel.PropertyChanged += propertyChanged_NewPassword;
            _newPasswordBox.PasswordChanged += newPasswrodBox_PasswordChanged;

            _confirmPasswordBox.Password = _viewModel.ConfirmPassword;
            _viewModel.PropertyChanged += propertyChanged_ConfirmPassword;
            _confirmPasswordBox.PasswordChanged += confirmPasswrodBox_PasswordChanged;

            _viewModel.PropertyChanged += propertyChanged_WarningMessage;

            // The placeholder is filled once here and rebuilt each time UserSettings reports a
            // change of PasswordLength.
            updatePasswordPlaceholder();
            _viewModel.UserSettings.PropertyChanged += propertyChanged_PasswordLength;
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs args)
        {

        }

        #endregion

        #region INavigationAware

        /// <inheritdoc/>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            // The caller's delegate and parameters are not passed on. The view model receives this
            // view's requestNavigation and null parameters, so its navigation requests end up
            // here.
            _viewModel.NavigateTo(requestNavigation, null);
        }

        /// <inheritdoc/>
        public void RequestNavigateFrom(Action navigateFrom)
        {
            // Can always navigate
            navigateFrom();
        }

        /// <inheritdoc/>
        public void NavigateFrom(Action navigationEnded)
        {
            // The view model gets an empty completion callback, and navigationEnded is called
            // straight afterwards without waiting for the view model.
            _viewModel.NavigateFrom(() => { });
            navigationEnded();
        }

        /// <summary>
        /// Handles request to navigate
        /// </summary>
        /// <param name="viewName">View name to navigate to</param>
        /// <param name="args">Navigation params if any</param>
        private void requestNavigation(string viewName, object[] args)
        {
            // Only LoginView is handled, and any other view name is ignored. The login view is
            // shown as a modal. Whatever it later asks to navigate to, it is first asked to
            // navigate away and is removed from the modal presenter once it agrees.
            if (viewName.Equals("LoginView"))
            {
                LoginView view = new LoginView();
                _modalPresenter.Show(view);
                view.NavigateTo((viewName, args) =>
                {
                    view.RequestNavigateFrom(() =>
                    {
                        _modalPresenter.Remove(view);
                    });
                }, null);
            }
        }

        #endregion

        #region Property changed handling

        private void propertyChanged_Password(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(SettingsViewModel.Password)))
            {
                return;
            }

            _currentPasswordBox.Password = _viewModel.Password;
        }

        private void currentPasswrodBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = _currentPasswordBox.Password;
        }

        private void propertyChanged_NewPassword(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(SettingsViewModel.NewPassword)))
            {
                return;
            }

            _newPasswordBox.Password = _viewModel.NewPassword;
        }

        private void newPasswrodBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.NewPassword = _newPasswordBox.Password;
        }

        private void propertyChanged_ConfirmPassword(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(SettingsViewModel.ConfirmPassword)))
            {
                return;
            }

            _confirmPasswordBox.Password = _viewModel.ConfirmPassword;
        }

        private void confirmPasswrodBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfirmPassword = _confirmPasswordBox.Password;
        }

        private void propertyChanged_WarningMessage(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(SettingsViewModel.WarningMessage)))
            {
                return;
            }

            // An empty or null message sets the block to Hidden and a non-empty one to Visible.
            if (!string.IsNullOrEmpty(_viewModel.WarningMessage))
            {
                _warningMessageTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                _warningMessageTextBlock.Visibility = Visibility.Hidden;
            }
        }

        private void propertyChanged_PasswordLength(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(UserSettings.PasswordLength)))
            {
                return;
            }
            updatePasswordPlaceholder();
        }

        private void updatePasswordPlaceholder()
        {
            // A length of -1 shows four asterisks, and any other value shows one asterisk per
            // character. Example: 6 gives ******, while 0 or any other negative value gives an
            // empty text because the loop never runs.
            if (_viewModel.UserSettings.PasswordLength == -1)
            {
                _passwordPlaceolder.Text = "****";
            }
            else
            {
                string pwHidden = "";
                for (int i = 0; i < _viewModel.UserSettings.PasswordLength; i++)
                {
                    pwHidden += "*";
                }
                _passwordPlaceolder.Text = pwHidden;
            }
        }
        #endregion
    }
}
