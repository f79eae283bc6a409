/*
 * Hosts the mobile shell. An app-bar radio button per tab swaps a cached child view into
 * PartialViewContainer, and the login view is shown through a modal presenter. Before each tab
 * swap, the current child is given the chance to finish through INavigationAware.NavigateFrom.
 * requestNavigation is handed to children and to the view model as their callback, so they can ask
 * for another view by name. Start has to run after OnInitialized, because it subscribes to the
 * buttons found there. The app-bar brush is also switched whenever the user's application type
 * changes.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;
using Noesis;
using NoesisApp;
using NoesisExtensions;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Coach;
using Newtonsoft.Json.Bson;
using CV.MVVM;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using TELTALIA.Models;

namespace TELTALIA.Views.Mobile
{
    public class MainView : UserControl, IMainView
    {
        private MainViewModel _viewModel;
        private Border _partialViewContainer;
        private RadioButton _fileBrowserButton;
        private RadioButton _messagesRadioButton;
        private RadioButton _packagesButton;
        private RadioButton _settingsButton;
        private CV.MVVM.IModalViewPresenter _modalPresenter;
        private FileBrowserView _fileBrowserView;
        private PackagesView _packagesView;
        private SettingsView _settingsView;
        private PackageDetailsView _packageDetailsView;
        private LoginView _loginView;
        private MessagesView _messagesView;


        public MainView()
        {
            Initialized += OnInitialized;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/MainView.xaml");
        }
        public void OnInitialized(object sender, EventArgs args)
        {
            _partialViewContainer = FindName("PartialViewContainer") as Border;
            _fileBrowserButton = FindName("FileBrowserButton") as RadioButton;
            _messagesRadioButton = FindName("MessagesButton") as RadioButton;
            _packagesButton = FindName("PackagesButton") as RadioButton;
            _settingsButton = FindName("SettingsButton") as RadioButton;
        }
        /// <summary>
        /// Each child view is created once here, and every tab switch reuses the same instance.
        /// </summary>
        public void Start()
        {
            _fileBrowserView = new FileBrowserView();
            _packagesView = new PackagesView();
            _settingsView = new SettingsView();
            _packageDetailsView = new PackageDetailsView();
            _loginView = new LoginView();
            _messagesView = new MessagesView();
            _fileBrowserButton.Checked += delegate
            {
                // If the current child is not INavigationAware, or there is none, the swap runs at
                // once. Otherwise it runs only when that child calls back from NavigateFrom.
                var viewAwareObject = _partialViewContainer.Child as INavigationAware;
                void requestNavigationEnded() 
                {
                    _partialViewContainer.Child = _fileBrowserView;
                    _fileBrowserView.NavigateTo(requestNavigation, true);
                };
                if (viewAwareObject != null) 
                {
                    viewAwareObject.NavigateFrom(requestNavigationEnded);
                }
                else 
                {
                    requestNavigationEnded();
                }
            };
            _messagesRadioButton.Checked += delegate
            {
                var viewAwareObject = _partialViewContainer.Child as INavigationAware;
                void requestNavigationEnded() 
                {
                   
                    // Opening the messages tab clears the new-message flag before the view is
                    // shown.
                    if (_viewModel.HasNewMessage) 
                    {
                        _viewModel.HasNewMessage = false;
                    }
                    _partialViewContainer.Child = _messagesView;
                    _messagesView.NavigateTo(requestNavigation, null);
                };
                if (viewAwareObject != null) 
                {
                    viewAwareObject.NavigateFrom(requestNavigationEnded);
                }
                else 
                {
                    requestNavigationEnded();
                }
                
            };
            _packagesButton.Checked += delegate
            {
                var viewAwareObject = _partialViewContainer.Child as INavigationAware;
                void requestNavigationEnded() 
                {
                   _partialViewContainer.Child = _packagesView;
                _packagesView.NavigateTo(requestNavigation, null);
                };
                if (viewAwareObject != null) 
                {
                    viewAwareObject.NavigateFrom(requestNavigationEnded);
                }
                else 
                {
                    requestNavigationEnded();
                }
                
            };
            _settingsButton.Checked += delegate
            {
                var viewAwareObject = _partialViewContainer.Child as INavigationAware;
                void requestNavigationEnded() 
                {
                    _partialViewContainer.Child = _settingsView;
                    _settingsView.NavigateTo(requestNavigation, null);
                };
                if (viewAwareObject != null) 
                {
                    viewAwareObject.NavigateFrom(requestNavigationEnded);
                }
                else 
                {
                    requestNavigationEnded();
                }
                
            };

            // Resolved without null checks, so a missing service locator throws here. The next
            // line's lookup only yields a null view model.
            _modalPresenter = ServiceLocator.Instance.Container.GetService<IModalViewPresenter>();
            _viewModel = ServiceLocator.Instance?.Container?.GetService<MainViewModel>();

            // The view model gets the same callback as the child views, so it can also request
            // views by name.
            _viewModel.NavigateTo(requestNavigation, null);

            DataContext = _viewModel;

            _viewModel.UserSettings.PropertyChanged += UserSettings_PropertyChanged;

            // Sets the initial brush; later changes arrive through UserSettings_PropertyChanged.
            setupViewforApplicationType();
        }

        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_viewModel.UserSettings.ApplicationType)) 
            {
                setupViewforApplicationType();
            }
        }

        /// <summary>
        /// Replaces the AppBarBackground resource with a brush looked up by key. Application types
        /// other than Coach and Player leave it unchanged.
        /// </summary>
        private void setupViewforApplicationType() 
        {
            if (_viewModel.UserSettings.ApplicationType == ApplicationType.Coach) 
            {
                Resources.AddOrUpdate("AppBarBackground", FindResource("Coach_AppBarBackground") as Brush);
            } else if (_viewModel.UserSettings.ApplicationType == ApplicationType.Player) 
            {
                Resources.AddOrUpdate("AppBarBackground", FindResource("DefaultButtonBlueGradient") as Brush);
            }
        }

        /// <summary>
        /// Names are checked with independent ifs, and an unmatched name does nothing.
        /// "FileBrowserView" goes through the radio button so that its Checked handler does the
        /// swap. "PackageDetails" and "PackageBrowser" set the child directly, without calling
        /// NavigateFrom on the current child.
        /// </summary>
        private void requestNavigation(string viewName, object[] args)
        {
            if (viewName.Equals("FileBrowserView"))
            {
                _fileBrowserButton.IsChecked = true;
            }
            if (viewName.Equals("PackageDetails"))
            {
                _partialViewContainer.Child = _packageDetailsView;
                _packageDetailsView.NavigateTo(requestNavigation, args);
            }
            if (viewName.Equals("PackageBrowser"))
            {
                _partialViewContainer.Child = _packagesView;
                _packagesView.NavigateTo(requestNavigation, null);
            }
            if (viewName.Equals("LoginView"))
            {
                _modalPresenter.Show(_loginView);
                // The login view's callback ignores the requested name and arguments. Any request
                // closes the modal and returns to the file browser tab.
                _loginView.NavigateTo((loginViewName, loginArgs) =>
                {
                    _loginView.RequestNavigateFrom(() =>
                    {
                        _modalPresenter.Remove(_loginView);
                        _fileBrowserButton.IsChecked = true;
                        Debug.Log("Tu sam ");
                    });

                }, null);
            }

        }
    }
}
