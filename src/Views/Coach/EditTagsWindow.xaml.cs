/*
 * Hosts the tag editor window, bound to an EditTagsViewModel from the service locator. It has no
 * buttons of its own: the navigation delegate goes only to the view model, this class keeps no
 * copy, and both leaving calls invoke their callback immediately.
 */
using System;
using CV.UI.UserControls;
using Microsoft.Extensions.DependencyInjection;
using Noesis;

namespace TELTALIA.Views.Coach
{
    public class EditTagsWindow : NoesisUserControl
    {
        private EditTagsViewModel _viewModel;
        
        public EditTagsWindow()
        {
            InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/EditTagsWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<EditTagsViewModel>();
            DataContext = _viewModel;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {
        }
        
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            // In EditFileView, this delegate refreshes the scene's attributes and closes the
            // window whenever it is called.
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
