/*
 * Code-behind for the coach video tutorials view. It loads its XAML through Noesis and, once
 * initialized, resolves the view model from the service locator and makes it the data context.
 * Navigation into and out of the view is forwarded to the view model, while requests to leave are
 * granted at once.
 */
using CV.Core;
using CV.Interface;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA;
using TELTALIA.Models;
using TELTALIA.ViewModels.Coach;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace TELTALIA.Views.Coach
{
    /// <summary>
    /// Interaction logic for VideoTutorialsView.xaml
    /// </summary>
    public class VideoTutorialsView : NoesisUserControl, INavigationAware
    {

        private VideoTutorialsViewModel _viewModel;
        private Action _navigationEnded;

        public VideoTutorialsView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Noesis.GUI.LoadComponent(this, "Assets/Manager/Views/Coach/VideoTutorialsView.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            // The null-conditional chain yields a null view model when the locator or its
            // container is missing. NavigateTo and NavigateFrom dereference it, so a registered
            // VideoTutorialsViewModel must have been resolved here before navigation.
            _viewModel = ServiceLocator.Instance?.Container?.GetService<VideoTutorialsViewModel>();
            DataContext = _viewModel;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {

        }

        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _viewModel.NavigateTo(navigateAway, parameters);
        }

        /// <summary>
        /// Leaving is never blocked: the callback runs immediately without asking the view model.
        /// </summary>
        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            // The view model calls back once it is left.
            _viewModel.NavigateFrom(navigationEnded);
        }
    }
}
