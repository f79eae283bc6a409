/*
 * Hosts the share view model in a Noesis window. The constructor loads the XAML, and on
 * initialization the view model is fetched from the service container and made the data context.
 * NavigateTo saves the navigation callback and passes it on to the view model together with its
 * parameters. The close button sends "AnyView" through that saved callback.
 */
using System;
using CV.UI.UserControls;
using TELTALIA.ViewModels.Coach;
using Microsoft.Extensions.DependencyInjection;
using Noesis;

namespace TELTALIA.Views.Coach
{
    /// <summary>
    /// Window for sharing a package or a scene with another user; the view model asks to leave
    /// once it is shared, the close button at any time.
    /// </summary>
    public class ShareWindow : NoesisUserControl
    {
        private ShareViewModel _viewModel;
        private Button _closeButton;
        private Action<string, object[]> _navigationRequest;

        public ShareWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/ShareWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<ShareViewModel>();
            DataContext = _viewModel;

            _closeButton = FindName("CloseButton") as Button;
            _closeButton.Click += OnClose;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {
            _closeButton.Click -= OnClose;
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            _viewModel.NavigateTo(navigationRequest, parameters);
        }

        private void OnClose(object sender, Noesis.RoutedEventArgs e)
        {
            // An empty array is passed here, where MessageDetailsWindow passes null.
            _navigationRequest("AnyView", new object[0]);
        }
    }
}
