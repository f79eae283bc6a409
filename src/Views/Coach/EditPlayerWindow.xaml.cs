/*
 * Hosts the player editor window. It derives directly from Noesis.UserControl, so it hooks the
 * Initialized event itself instead of overriding a base handler. Once initialized, it binds an
 * EditPlayerViewModel from the service locator and routes the Close button back through the
 * delegate that NavigateTo stores. Both leaving calls finish at once.
 */
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using System;

namespace TELTALIA.Views.Coach
{
    public class EditPlayerWindow : Noesis.UserControl
    {
        private EditPlayerViewModel _viewModel;
        private Button _closeButton;
        private Action<string, object[]> _navigationRequest;

        public EditPlayerWindow()
        {
            // Subscribed before the XAML loads, so the handler is in place for initialization.
            Initialized += OnInitialized;
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/EditPlayerWindow.xaml");
        }

        public void OnInitialized(object sender, Noesis.EventArgs args)
        {
            // Unsubscribes first, so this setup runs only once for this instance.
            Initialized -= OnInitialized;
            _viewModel = ServiceLocator.Instance?.Container?.GetService<EditPlayerViewModel>();
            DataContext = _viewModel;
            _closeButton = FindName("CloseButton") as Button;
            _closeButton.Click += onCloseButtonClick;
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            _viewModel.NavigateTo(navigationRequest, parameters);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private void onCloseButtonClick(object sender, Noesis.RoutedEventArgs e)
        {
            _navigationRequest("AnyView", null);
        }
    }
}
