/*
 * Wraps PortalViewModel, which is resolved before the XAML loads. NavigateTo and NavigateFrom are
 * forwarded to the view model, and RequestNavigateFrom runs its callback at once.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;

using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Mobile;
using Newtonsoft.Json.Bson;
using CV.MVVM;
using System.IO.IsolatedStorage;

namespace TELTALIA.Views.Mobile
{
    public class PortalView : UserControl, INavigationAware
    {
        private PortalViewModel _viewModel;
        
        public PortalView()
        {
            Initialized += OnInitialized;
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<PortalViewModel>();
            DataContext = _viewModel;
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/PortalView.xaml");
        }
        public void OnInitialized(object sender, EventArgs args)
        {
            
        }
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _viewModel.NavigateTo(navigationRequest, parameters);
        }
        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }
        public void NavigateFrom(Action navigationEnded)
        {
            // The wrapper lambda means the view model always gets a non-null action, even if
            // navigationEnded is null.
            _viewModel.NavigateFrom(() => navigationEnded?.Invoke());
        }
    }
}
