/*
 * Thin view for the received-package browser. It binds the view model from the service locator and
 * forwards all three navigation calls to it. It also keeps the navigator from NavigateTo so the
 * back button can request PackageBrowser with empty arguments.
 */
using System;
using CV.MVVM;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using EventArgs = Noesis.EventArgs;

namespace TELTALIA.Views.Coach
{
    public class RecievedPackageBrowserView : UserControl, INavigationAware
    {
        private RecievedPackageBrowserViewModel _viewModel;
        private Action<string, object[]> _requestNavigation;

        public RecievedPackageBrowserView()
        {
            this.Initialized += this.OnInitialized;
            this.Unloaded += this.OnUnloaded;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/RecievedPackageBrowserView.xaml");
        }

        /// <summary>
        /// The back button uses the navigator that NavigateTo stores, so it works only after the
        /// first navigation.
        /// </summary>
        public void OnInitialized(object sender, EventArgs args)
        {
            this._viewModel = ServiceLocator.Instance?.Container?.GetService<RecievedPackageBrowserViewModel>();
            this.DataContext = _viewModel;

            (FindName("BackButtonInList") as Button).Click += (object sender, RoutedEventArgs e) => { _requestNavigation("PackageBrowser", new object[] { }); };
        }

        /// <summary>
        /// Detaches its own handlers, including this one, so a later unload of the same instance
        /// does nothing here.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Initialized -= this.OnInitialized;
            this.Unloaded -= this.OnUnloaded;
        }

        ///NAVIGATION
        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            // The navigator is stored for the back button before it is forwarded to the view
            // model.
            _requestNavigation = navigateAway;
            _viewModel.NavigateTo(navigateAway, parameters);
        }

        public void RequestNavigateFrom(Action requestNavigation)
        {
            _viewModel.RequestNavigateFrom(requestNavigation);
        }

        public void NavigateFrom(Action navigationEnded)
        {
            _viewModel.NavigateFrom(navigationEnded);
        }
    }
}
