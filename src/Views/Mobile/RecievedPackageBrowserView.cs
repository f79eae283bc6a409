/*
 * Shows received packages through RecievedPackageBrowserViewModel, which is resolved before the
 * XAML loads. All navigation calls are forwarded to that view model.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;
using Noesis;
using UserControl = Noesis.UserControl;
using Newtonsoft.Json.Bson;
using TELTALIA.ViewModels.Shared;
using CV.MVVM;
using System.IO.IsolatedStorage;

namespace TELTALIA.Views.Mobile
{
    public class RecievedPackageBrowserView : UserControl,INavigationAware
    {
        private RecievedPackageBrowserViewModel _viewModel;
        private Label _emptyListMessageLabel;
        public RecievedPackageBrowserView()
        {
            Initialized += OnInitialized;
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<RecievedPackageBrowserViewModel>();
            DataContext = _viewModel;

            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/RecievedPackageBrowserView.xaml");
        }
        
        public void OnInitialized(object sender, EventArgs args)
        {
            _emptyListMessageLabel = FindName("EmptyListMessageLabel") as Label;
        }
        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _viewModel.NavigateTo(navigateAway, parameters);
            // The empty-list label is set only here, after the view model's NavigateTo. A list
            // that changes later does not update it until the next entry.
            if (_viewModel.RecievedFiles.Count == 0)
            {
                _emptyListMessageLabel.Visibility = Visibility.Visible;
            }
            else
            {
                _emptyListMessageLabel.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Both exit calls go straight to the view model, which decides when the callbacks run.
        /// </summary>
        public void RequestNavigateFrom(Action requestNavigation) => _viewModel.RequestNavigateFrom(requestNavigation);

        public void NavigateFrom(Action navigationEnded) => _viewModel.NavigateFrom(navigationEnded);
    }
}
