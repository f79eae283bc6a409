/*
 * Hosts the note editor window, bound to an EditNoteViewModel from the service locator. Its single
 * Close button reports back through the delegate that NavigateTo stores and also hands to the view
 * model. Leaving completes at once, with each leaving callback called straight away.
 */
using System;
using CV.UI.UserControls;
using Microsoft.Extensions.DependencyInjection;
using Noesis;

namespace TELTALIA.Views.Coach
{
    public class EditNoteWindow : NoesisUserControl
    {
        private ViewModels.Coach.EditNoteViewModel _viewModel;
        
        private Button _closeButton;

        private Action<string, object[]> _navigationRequest;
        
        public EditNoteWindow()
        {
            InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/EditNoteWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<ViewModels.Coach.EditNoteViewModel>();
            DataContext = _viewModel;
            
            _closeButton = FindName("CloseButton") as Button;
            
            _closeButton.Click += OnClose;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {
            // Skips the detach when no button was ever stored.
            if (_closeButton != null)
            {
                _closeButton.Click -= OnClose;
            }
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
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
        
        private void OnClose(object sender, Noesis.RoutedEventArgs e)
        {
            // Sends the placeholder name AnyView with null arguments; the receiving delegate
            // decides what happens next.
            _navigationRequest("AnyView", null);
        }
    }
}
