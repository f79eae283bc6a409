/*
 * Shows one received message in a Noesis window. The constructor loads the XAML, and OnInitialized
 * takes the view model from the service container and finds the named parts. NavigateTo saves the
 * navigation callback, lets the view model load the message, and then picks the icon geometry from
 * the message's file type. The close button sends "AnyView" through the saved callback.
 */
using System;
using CV.UI.UserControls;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;

namespace TELTALIA.Views.Coach
{
    /// <summary>
    /// Window for one received message; its icon depends on the file type.
    /// </summary>
    public class MessageDetailsWindow : NoesisUserControl
    {
        private MessageDetailsViewModel _viewModel;
        private Button _closeButton;
        private Path _iconPath;
        private Action<string, object[]> _navigationRequest;

        public MessageDetailsWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/MessageDetailsWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            // When the locator or its container is missing, the ?. chain gives null, and
            // DataContext is then set to null.
            _viewModel = ServiceLocator.Instance?.Container?.GetService<MessageDetailsViewModel>();
            DataContext = _viewModel;

            _closeButton = FindName("CloseButton") as Button;
            _iconPath = FindName("IconPath") as Path;
            // The handler is attached here and detached in OnUnloaded.
            _closeButton.Click += OnClose;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {
            _closeButton.Click -= OnClose;
        }

        /// <summary>
        /// The view model loads the message (parameters: its file id) before the icon is chosen.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            _viewModel.NavigateTo(navigationRequest, parameters);
            // Package, Picture and Video each get their own icon; every other file type falls
            // through to AnimationsIcon. If the resource found is not a Geometry, the `as` cast
            // sets Data to null.
            _iconPath.Data = FindResource(_viewModel.Message.FileType == RecievedFileType.Package ? "PackageIcon"
                : _viewModel.Message.FileType == RecievedFileType.Picture ? "PicturesIcon"
                : _viewModel.Message.FileType == RecievedFileType.Video ? "VideosIcon" : "AnimationsIcon") as Geometry;
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private void OnClose(object sender, Noesis.RoutedEventArgs e)
        {
            _navigationRequest("AnyView", null);
        }
    }
}
