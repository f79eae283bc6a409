/*
 * Lists messages. The view model is resolved before the XAML loads and becomes its DataContext.
 * Two PropertyChanged handlers react to the view model: one plays a connecting animation while
 * ConnectingToServer is true, the other opens a MessageDetailsView in the window presenter
 * whenever SelectedMessage becomes non-null. When that details view reports "AnyView", the window
 * is closed, the list selection is cleared and the message list is refreshed.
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
using TELTALIA.ViewModels.Mobile;
using CV.UI.UserControls;
using System.ComponentModel;

namespace TELTALIA.Views.Mobile
{
    public class MessagesView : NoesisUserControl, INavigationAware
    {
        private ScrollViewer _messageScrollViewer;
        private ScrollViewer _checkBoxListScrollViewer;
        
        private ListBox _messageList;
        private Storyboard _connectingAnimation;
        private ViewModels.Mobile.MessagesViewModel _viewModel;
        private IWindowContentPresenter _widowContentPresenter;
        public MessagesView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<ViewModels.Mobile.MessagesViewModel>();
            DataContext = _viewModel;

            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/MessagesView.xaml");
        }

        protected override void OnInitialized(object sender, EventArgs args)
        {
            _widowContentPresenter = ServiceLocator.Instance.Container.GetService<IWindowContentPresenter>();
            _connectingAnimation = FindResource("ConnectingAnimation") as Storyboard;
            _messageList = FindName("MessageList") as ListBox;
            _viewModel.PropertyChanged += connectingToServer_PropertyChanged;
            _viewModel.PropertyChanged += selectedMessage_PropertyChanged;
        }

        /// <summary>
        /// The host's callback and parameters are both dropped; the view model receives null for
        /// each.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _viewModel.NavigateTo(null, null);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded) => navigationEnded?.Invoke();

        private void connectingToServer_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(_viewModel.ConnectingToServer)))
            {
                return;
            }
            if (_viewModel.ConnectingToServer)
            {
                _connectingAnimation.Begin();
            }
            else 
            {
                // The animation is paused rather than stopped.
                _connectingAnimation.Pause();
            }
        }
        private void selectedMessage_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(_viewModel.SelectedMessage)))
            {
                return;
            }
            // A null selection opens nothing, so clearing the selection does not reopen the
            // window.
            if (_viewModel.SelectedMessage != null)
            {
                // A new details view is created for each selection and opened before NavigateTo is
                // called on it.
                var messageDetailsView = new MessageDetailsView();
                _widowContentPresenter.Open(messageDetailsView);
                messageDetailsView.NavigateTo((viewName, viewArgs) => 
                {
                    // Any other requested name is ignored, and the window stays open.
                    if (viewName.Equals("AnyView")) 
                    {
                        _widowContentPresenter.Close();
                        _messageList.UnselectAll();
                        _viewModel.UpdateMessageList();
                    }
                }, _viewModel.SelectedMessage.File.Id.ToString());
            }
        }
    }
}
