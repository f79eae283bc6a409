/*
 * Hosts the level editor window. OnInitialized binds it to an EditLevelsViewModel from the service
 * locator and wires the Close and Discard buttons to one handler, which reports back through the
 * delegate that NavigateTo stores. Leaving needs no confirmation and no animation, since both
 * leaving calls invoke their callback at once.
 */
using System;
using CV.UI.UserControls;
using Microsoft.Extensions.DependencyInjection;
using Noesis;

namespace TELTALIA.Views.Coach
{
    public class EditLevelsWindow : NoesisUserControl
    {
        private EditLevelsViewModel _viewModel;
        private Action<string, object[]> _navigationRequest;
        
        private Button _closeButton;
        private Button _discardButton;
        
        public EditLevelsWindow()
        {
            InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/EditLevelsWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<EditLevelsViewModel>();
            DataContext = _viewModel;
            
            _closeButton = FindName("CloseButton") as Button;
            _discardButton = FindName("DiscardButton") as Button;
            
            _closeButton.Click += OnClose;
            _discardButton.Click += OnClose;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {
            _closeButton.Click -= OnClose;
            _discardButton.Click -= OnClose;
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
            // Close and Discard behave the same here: the name and null arguments are only passed
            // on, and the callback from EditFileView ignores both. NavigateTo must have stored the
            // delegate before any click.
            _navigationRequest("AnyView", null);
        }
    }
}
