/*
 * Shows one message in a window opened by MessagesView. OnInitialized resolves the view model and
 * wires the close button, and OnUnloaded detaches the button and clears the element references.
 * NavigateTo stores the opener's callback, forwards the parameters, then picks an icon for the
 * message's file type. Clicking close reports "AnyView" back through the stored callback.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;
using Noesis;
using NoesisApp;
using Button = Noesis.Button;
using TextBlock = Noesis.TextBlock;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Shared;
using Newtonsoft.Json.Bson;
using CV.MVVM;
using CV.UI.UserControls;

namespace TELTALIA.Views.Mobile
{
    public class MessageDetailsView : NoesisUserControl
    {
        private MessageDetailsViewModel _viewModel;
        private Button _closeButton;
        private Path _iconPath;
        private TextBlock _iconText;
        private Action<string, object[]> _navigationRequest;
        public MessageDetailsView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/MessageDetailsView.xaml");
        }
        protected override void OnInitialized(object sender, EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<MessageDetailsViewModel>();
            DataContext = _viewModel;

            _closeButton = FindName("CloseButton") as Button;
            _iconPath = FindName("IconPath") as Path;
            _iconText = FindName("IconText") as TextBlock;
            _closeButton.Click += closeButton_Click;
        }
        /// <summary>
        /// After this runs the element fields are null, so NavigateTo works only while the control
        /// is loaded.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _closeButton.Click -= closeButton_Click;
            _closeButton = null;
            _iconPath = null;
            _iconText = null;
        }
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            _viewModel.NavigateTo(navigationRequest, parameters);
            // Message is read after the view model's NavigateTo has received the parameters, and a
            // null Message throws here. Unknown types leave the icon as the XAML sets it.
            switch (_viewModel.Message.FileType)
            {
                case RecievedFileType.Animation:
                    _iconPath.Data = FindResource("AnimationsIcon") as Geometry;
                    break;
                case RecievedFileType.Picture:
                    _iconPath.Data = FindResource("PicturesIcon") as Geometry;
                    break;
                case RecievedFileType.Video:
                    _iconPath.Data = FindResource("VideosIcon") as Geometry;
                    break;
                case RecievedFileType.Package:
                    _iconPath.Data = FindResource("PackageIcon") as Geometry;
                    // Only packages hide the icon text; the other types leave it as it is.
                    _iconText.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }
        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }
        public void NavigateFrom(Action navigationEnded) => navigationEnded?.Invoke();
        private void closeButton_Click(object sender, RoutedEventArgs args)
        {
            // "AnyView" is the name MessagesView checks before closing the window.
            _navigationRequest("AnyView", new object[0]);
        }
    }
}
