/*
 * Runs the login screen, which holds three panels: login, reset password and register. It switches
 * between them by changing their Visibility and never loads another view. The view model is
 * resolved and set as DataContext before the XAML loads, and OnInitialized then looks up the named
 * elements and wires their handlers. Password boxes are synced with the view model by hand in both
 * directions: PasswordChanged handlers push typed text into the view model, and its
 * PropertyChanged events copy values back into the boxes.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;
using Noesis;
using NoesisApp;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Shared;
using Newtonsoft.Json.Bson;
using CV.MVVM;
using System.ComponentModel;
using System.IO.IsolatedStorage;

namespace TELTALIA.Views.Mobile
{
    public class LoginView : UserControl
    {
        /// <summary>
        /// Null if the service locator or its container is missing; OnInitialized then throws when
        /// it subscribes to PropertyChanged.
        /// </summary>
        private LoginViewModel _viewModel;
        private Noesis.Button _forgotPasswordButton;
        private Noesis.Button _backButton;
        private Noesis.Button _registerButton;
        private Noesis.Button _backButtonInRegister;
        private FrameworkElement _loginContainer;
        private FrameworkElement _resetPasswordContainer;
        private FrameworkElement _registerContainer;
        private PasswordBox _passwordInput;
        private PasswordBox _passwordRegisterInput;
        private PasswordBox _passwordConfirmationRegisterInput;
        public LoginView()
        {
            // Attached before the XAML load so the handler is already in place if loading raises
            // Initialized.
            Initialized += OnInitialized;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<LoginViewModel>();
            DataContext = _viewModel;
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/LoginView.xaml");
        }
        public void OnInitialized(object sender, EventArgs args)
        {
            // Each lookup uses 'as', so a name missing from the XAML leaves a null field and the
            // matching subscription below throws.
            _forgotPasswordButton = FindName("ForgotPasswordButton") as Noesis.Button;
            _backButton = FindName("BackButton") as Noesis.Button;
            _registerButton = FindName("RegisterButton") as Noesis.Button;
            _backButtonInRegister = FindName("BackButtonInRegister") as Noesis.Button;
            _loginContainer = FindName("LoginContainer") as FrameworkElement;
            _resetPasswordContainer = FindName("ResetPasswordContainer") as FrameworkElement;
            _registerContainer = FindName("RegisterContainer") as FrameworkElement;
            _passwordInput = FindName("PasswordInput") as PasswordBox;
            _passwordRegisterInput = FindName("PasswordRegisterInput") as PasswordBox;
            _passwordConfirmationRegisterInput = FindName("PasswordConfirmationRegisterInput") as PasswordBox;

            _forgotPasswordButton.Click += goToResetPasswordPanel;
            _registerButton.Click += goToRegisterPanel;
            _backButton.Click += goToLoginPanel;
            _backButtonInRegister.Click += goToLoginPanelFromRegister;
            _passwordInput.PasswordChanged += passwordInput_PasswordChanged;
            _passwordRegisterInput.PasswordChanged += passwordRegisterInput_PasswordChanged;
            _passwordConfirmationRegisterInput.PasswordChanged += passwordConfirmationdRegisterInput_PasswordChanged;
            _viewModel.PropertyChanged += password_PropertyChanged;
            _viewModel.PropertyChanged += confirmPassword_PropertyChanged;
        }
        /// <summary>
        /// Only the callback is passed on; the view model always receives null parameters, whatever
        /// the caller supplies.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _viewModel.NavigateTo(navigationRequest, null);
        }
        /// <summary>
        /// Runs the callback at once. MainView's callback removes this view from the modal
        /// presenter and checks the file browser tab.
        /// </summary>
        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }
        public void NavigateFrom(Action navigationEnded) => navigationEnded?.Invoke();

        /// <summary>
        /// Shows the reset-password panel in place of the login panel.
        /// </summary>
        private void goToResetPasswordPanel(object sender, RoutedEventArgs args )
        {
            _loginContainer.Visibility = Visibility.Collapsed;
            _resetPasswordContainer.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Hides only the login panel, so the reset panel keeps whatever visibility it already had.
        /// </summary>
        private void goToRegisterPanel(object sender, RoutedEventArgs args)
        {
            _loginContainer.Visibility = Visibility.Collapsed;
            _registerContainer.Visibility = Visibility.Visible;
        }

        private void goToLoginPanel(object sender, RoutedEventArgs args)
        {
            _loginContainer.Visibility = Visibility.Visible;
            _resetPasswordContainer.Visibility = Visibility.Collapsed;
        }
        private void goToLoginPanelFromRegister(object sender, RoutedEventArgs args)
        {
            _loginContainer.Visibility = Visibility.Visible;
            _registerContainer.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Makes the whole control visible; the name and arguments are ignored.
        /// </summary>
        private void requestNavigation(string name, params object[] args)
        {
            Visibility = Visibility.Visible;
        }
        private void passwordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = _passwordInput.Password;
        }
        private void passwordConfirmationdRegisterInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfirmPassword = _passwordConfirmationRegisterInput.Password;
        }
        /// <summary>
        /// Writes the same Password property as the login box, so both boxes share one value, and
        /// password_PropertyChanged copies it back into both.
        /// </summary>
        private void passwordRegisterInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = _passwordRegisterInput.Password;
        }
        private void password_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Reacts only to Password, then mirrors it into both password
            // boxes.
            if (!args.PropertyName.Equals(nameof(_viewModel.Password)))
            {
                return;
            }
            _passwordInput.Password = _viewModel.Password;
            _passwordRegisterInput.Password = _viewModel.Password;

        }
        /// <summary>
        /// Only the register confirmation box is refreshed, because no other box is bound to
        /// ConfirmPassword.
        /// </summary>
        private void confirmPassword_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(_viewModel.ConfirmPassword)))
            {
                return;
            }
            _passwordConfirmationRegisterInput.Password = _viewModel.ConfirmPassword;

        }
    }
}
