/*
 * Loads the newsletter confirmation XAML and sets a NewsletterConfirmationViewModel from the
 * service container as its data context. Navigating in passes the host's callback and parameters
 * unchanged to that view model. Requests to leave, and the leave itself, complete at once by
 * invoking the given callback.
 */
using System;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.ViewModels.Coach;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;

namespace TELTALIA.Views.Coach
{
    public class NewsletterConfirmationWindow : NoesisUserControl
    { 
        private NewsletterConfirmationViewModel _viewModel;

        public NewsletterConfirmationWindow()
        {
            InitializeComponent();
        } 

        private void InitializeComponent()
        {
            GUI.LoadComponent(this,
                "Assets/Manager/Views/Coach/NewsletterConfirmationWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<NewsletterConfirmationViewModel>();
            DataContext = _viewModel;
        }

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
            // The view model is not told about the leave; completion is only signalled to the
            // caller.
            navigationEnded();
        }
    }
}
