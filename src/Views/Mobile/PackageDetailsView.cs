/*
 * Shows one package, with the package container and a scene-details container swapped by the view
 * model's SelectedSceneInPackage. The back button works in two steps: with a scene selected it
 * clears the list selection, otherwise it asks the host for "PackageBrowser". The restore and
 * preview overlays follow the restore command's CanExecute, and NavigateFrom and
 * RequestNavigateFrom are delegated to the view model.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;
using Noesis;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Mobile;
using Newtonsoft.Json.Bson;
using CV.MVVM;
using System.IO.IsolatedStorage;
using Button = Noesis.Button;
using System.ComponentModel;
using TELTALIA.Models;

namespace TELTALIA.Views.Mobile
{
    public class PackageDetailsView : UserControl, INavigationAware
    {
        private PackageDetailsViewModel _viewModel;
        private FrameworkElement _packageContainer;
        private FrameworkElement _sceneDetailsContainer;
        private FrameworkElement _restoreContainer;
        private FrameworkElement _showPreviewButtonOverlay;
        private ListBox _sceneList;
        private Button _backButton;
        private Button _restoreButton;
        /// <summary>
        /// Set on each NavigateTo; the back button throws if it is clicked before the first
        /// NavigateTo.
        /// </summary>
        private Action<string, object[]> _requestNavigation;

        public PackageDetailsView()
        {
            Initialized += OnInitialized;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<PackageDetailsViewModel>();
            DataContext = _viewModel;
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/PackageDetailsView.xaml");
        }

        public void OnInitialized(object sender, EventArgs args)
        {
            _packageContainer = FindName("PackageContainer") as FrameworkElement;
            _sceneDetailsContainer = FindName("SceneDetailsContainer") as FrameworkElement;
            _restoreContainer = FindName("RestoreContainer") as FrameworkElement;
            _showPreviewButtonOverlay = FindName("ShowPreviewButtonOverlay") as FrameworkElement;

            _sceneList = FindName("SceneList") as ListBox;
            _backButton = FindName("BackButton") as Button;
            _restoreButton = FindName("RestoreButton") as Button;

            _backButton.Click += backButton_OnClick;
            // The overlays update only when CanExecuteChanged fires; until then they keep their
            // XAML visibility.
            _viewModel.RestoreSceneCommand.CanExecuteChanged += restoreSceneCommand_CanExecuteChanged;
            _viewModel.PropertyChanged += selectedSceneInPackage_PropertyChanged;
        }

        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _requestNavigation = navigateAway;
            _viewModel.NavigateTo(navigateAway, parameters);
            // Every entry resets to the package container, so a selection left from earlier is not
            // shown.
            _sceneDetailsContainer.Visibility = Visibility.Collapsed;
            _packageContainer.Visibility = Visibility.Visible;
        }
        public void RequestNavigateFrom(Action requestNavigation)
        {
            _viewModel.RequestNavigateFrom(requestNavigation);
        }

        public void NavigateFrom(Action navigationEnded) => _viewModel.NavigateFrom(navigationEnded);

        private void backButton_OnClick(object sender, RoutedEventArgs args)
        {
            // With a scene selected, the first press clears the list selection and the second asks
            // for the package browser. The containers switch back only if the change reaches
            // SelectedSceneInPackage.
            if (_viewModel.SelectedSceneInPackage != null)
            {
                _sceneList.UnselectAll();
                return;
            }
            // "PackageBrowser" is a name MainView handles by showing PackagesView again.
            _requestNavigation("PackageBrowser", new object[0]);
        }
        private void selectedSceneInPackage_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Compared as a literal, so it must match the view model's property name exactly.
            if (!args.PropertyName.Equals("SelectedSceneInPackage"))
            {
                return;
            }
            // The package container shows while no scene is selected, and the container named
            // SceneDetails shows once one is.
            if (_viewModel.SelectedSceneInPackage == null)
            {
                _sceneDetailsContainer.Visibility = Visibility.Collapsed;
                _packageContainer.Visibility = Visibility.Visible;
            }
            else 
            {
                _sceneDetailsContainer.Visibility = Visibility.Visible;
                _packageContainer.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Restore and preview overlays are visible only while the restore command can execute.
        /// </summary>
        private void restoreSceneCommand_CanExecuteChanged(object sender, System.EventArgs args)
        {
            if (!_viewModel.RestoreSceneCommand.CanExecute(null))
            {
                _restoreContainer.Visibility = Visibility.Collapsed;
                _showPreviewButtonOverlay.Visibility = Visibility.Collapsed;
            }
            else 
            {
                _restoreContainer.Visibility = Visibility.Visible;
                _showPreviewButtonOverlay.Visibility = Visibility.Visible;
            }
        }
    }
}
