/*
 * Hosts the team editor window and splits its setup into two steps. OnInitialized only resolves an
 * EditTeamViewModel, while each Loaded event binds it as DataContext and wires the Close button,
 * which OnUnloaded undoes. Close reports back through the delegate that NavigateTo stores, and
 * both leaving calls complete at once.
 */
using System;
using CV.UI.UserControls;
using Microsoft.Extensions.DependencyInjection;
using Noesis;

namespace TELTALIA.Views.Coach
{
    public class EditTeamWindow : NoesisUserControl
    {
        private ViewModels.Coach.EditTeamViewModel _viewModel;
        
        private Button _closeButton;
        private ComboBox _playerPositionSelection;
        private ComboBox _playerSideSelection;

        private Action<string, object[]> _navigationRequest;
        
        public EditTeamWindow()
        {
            // Subscribed in the constructor so that every load of this instance, the first one
            // included, runs onLoaded.
            Loaded += onLoaded;
            InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/EditTeamWindow.xaml");
        }

        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            // Only resolved here; DataContext is set in onLoaded, so it is set again after each
            // unload.
            _viewModel = ServiceLocator.Instance?.Container?.GetService<ViewModels.Coach.EditTeamViewModel>();
        }

        /// <summary>
        /// Runs on every showing, so a window shown again gets back what OnUnloaded released.
        /// </summary>
        private void onLoaded(object sender, Noesis.RoutedEventArgs e)
        {
            DataContext = _viewModel;
            
            _closeButton = FindName("CloseButton") as Button;
            _closeButton.Click += onCloseButtonClick;
        }

        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs e) 
        {
            // Clearing DataContext drops the bindings to the view model; onLoaded sets them and
            // the close button again when this instance is shown again.
            DataContext = null;
            _closeButton.Click -= onCloseButtonClick;
            _closeButton = null;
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

        private void onCloseButtonClick(object sender, Noesis.EventArgs args)
        {
            // Passes an empty argument array instead of null, so a receiver can read its length
            // without a null check.
            _navigationRequest("AnyView", new object[0]);
        }
    }
}
