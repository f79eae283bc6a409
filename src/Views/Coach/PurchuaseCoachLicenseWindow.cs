/*
 * Wraps a license purchase view model in a window control. The view model is resolved from the
 * service locator on initialization and receives each NavigateTo. Leaving needs no confirmation or
 * animation, so both leave callbacks run immediately.
 */
using System;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.ViewModels.Coach;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using EventArgs = Noesis.EventArgs;

namespace TELTALIA.Views.Coach
{
    public class PurchuaseCoachLicenseWindow : NoesisUserControl, INavigationAware
    {
        private PurchuaseCoachLicenseViewModel _viewModel;

        public PurchuaseCoachLicenseWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/PurchuaseCoachLicenseWindow.xaml");
        }

        protected override void OnInitialized(object sender, EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<PurchuaseCoachLicenseViewModel>();
            DataContext = _viewModel;
        }

        /// <summary>
        /// Nothing is detached here, so the view model stays set as DataContext after unload.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs args)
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
            navigationEnded();
        }
    }
}
