/*
 * Runs the coach messages screen. It loads its XAML and takes a MessagesViewModel from the service
 * container as its data context. It reacts to view-model changes by starting or pausing a
 * connecting animation, showing or hiding the delete button, and opening a details window for the
 * selected message. The message list and a parallel checkbox list each have their own scroll
 * viewer. Once both lists have raised Loaded, the two scroll viewers are found in the visual tree
 * and linked, so scrolling either one moves the other to the same vertical offset.
 */
using System;
using System.ComponentModel;
using CV;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;

namespace TELTALIA.Views.Coach
{
    public class MessagesView : NoesisUserControl, INavigationAware
    { 
        /// <summary>
        /// Storyboard found among the resources as "ConnectingAnimation". It is started when
        /// ConnectingToServer becomes true and paused when it becomes false.
        /// </summary>
        private Storyboard _connectingAnimation;
        private Button _deleteButton;
        private ListBox _messageList;
        private ItemsControl _checkBoxList;
        private ScrollViewer _messageScrollViewer;
        private ScrollViewer _checkBoxListScrollViewer;
        private MessagesViewModel _viewModel;
        /// <summary>
        /// Both lists share one Loaded handler. The first Loaded only sets this flag, and the next
        /// Loaded runs setupScrolling, so the scroll viewers are looked up once both lists exist.
        /// </summary>
        private bool _oneLoaded;
        private IWindowContentPresenter _widowContentPresenter;

        public MessagesView()
        {
            InitializeComponent();
        } 

        private void InitializeComponent()
        {
            GUI.LoadComponent(this,
                "Assets/Manager/Views/Coach/MessagesView.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            // The handler subscriptions below use the looked-up elements and view model directly.
            // The XAML must therefore define these names, and the container must provide
            // MessagesViewModel.
            _widowContentPresenter = ServiceLocator.Instance.Container.GetService<IWindowContentPresenter>();
            _viewModel = ServiceLocator.Instance?.Container?.GetService<MessagesViewModel>(); 
            DataContext = _viewModel; 
            _connectingAnimation =
                NoesisExtensions.Utilities.VisualTreeUtilityMethods.FindResourceInChildren<Storyboard>(this, "ConnectingAnimation"); 
            _messageList = FindName("MessageList") as ListBox;
            _checkBoxList = FindName("CheckBoxList") as ItemsControl;
            _deleteButton = FindName("DeleteButton") as Button;

            _messageList.Loaded += listLoaded;
            _checkBoxList.Loaded += listLoaded;


            // Two separate PropertyChanged handlers are attached, and each one ignores every
            // property name except its own.
            _viewModel.PropertyChanged += connectingToServer_PropertyChanged;
            _viewModel.DeleteCommand.CanExecuteChanged += deleteCommand_CanExecuteChanged;
            _viewModel.PropertyChanged += selectedMessage_PropertyChanged;
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        { 
        } 

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            // The host's navigation callback and parameters are not passed on; the view model
            // receives null for both.
            _viewModel.NavigateTo(null, null);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            // Leaving is never deferred: the callback runs at once.
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            _viewModel.NavigateFrom(null);
            navigationEnded();
        }

        private void deleteCommand_CanExecuteChanged(object sender, System.EventArgs e)
        {
            // Hidden, rather than Collapsed, keeps the button's layout space while it is not
            // shown.
            if (_viewModel.DeleteCommand.CanExecute(null))
                _deleteButton.Visibility = Visibility.Visible;
            else
                _deleteButton.Visibility = Visibility.Hidden;
        }

        private void connectingToServer_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals("ConnectingToServer"))
                return;

            if (_viewModel.ConnectingToServer)
                _connectingAnimation.Begin();
            else
                _connectingAnimation.Pause();
        }

        private void selectedMessage_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals("SelectedMessage"))
                return;

            // A null selection, for example after the list is unselected, opens nothing.
            if (_viewModel.SelectedMessage != null)
            {
                var messageDetailsWindow = new MessageDetailsWindow();
                _widowContentPresenter.Open(messageDetailsWindow);
                // The message's file id is passed as text. When the details window asks to
                // navigate anywhere, it is navigated away from. Then the presenter closes it, the
                // message list selection is cleared and the view model reloads the message list.
                messageDetailsWindow.NavigateTo(
                    (viewNAme, navigationArgs) =>
                    {
                        messageDetailsWindow.NavigateFrom(() =>
                        {
                            _widowContentPresenter.Close();
                            _messageList.UnselectAll();
                            _viewModel.UpdateMessageList();
                        });
                    }, _viewModel.SelectedMessage.File.Id.ToString());
            }
        }

        private void listLoaded(object sender, RoutedEventArgs e)
        {
            if (_oneLoaded)
                setupScrolling();
            else
                _oneLoaded = true;
        }

        private void messageScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _checkBoxListScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void checkboxListScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _messageScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void setupScrolling()
        {
            _checkBoxListScrollViewer =
                _checkBoxList.GetDescendantByType(typeof(ScrollViewer)) as ScrollViewer;

            // The message list's scroll viewer is reached through its VirtualizingStackPanel's
            // ScrollOwner, while the checkbox list's is found directly as a descendant.
            var virtualPanel = _messageList.GetDescendantByType(typeof(VirtualizingStackPanel))
                as VirtualizingStackPanel;

            _messageScrollViewer = virtualPanel.ScrollOwner;

            // Each handler copies the other viewer's new vertical offset. For example, scrolling
            // the messages to offset 120 moves the checkbox list to 120 as well.
            _messageScrollViewer.ScrollChanged += messageScrollViewerScrollChanged;
            _checkBoxListScrollViewer.ScrollChanged += checkboxListScrollViewerScrollChanged;
        }
    }
}
