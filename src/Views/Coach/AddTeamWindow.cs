/*
 * Hosts the add-team form. The view model comes from the service container and becomes the
 * DataContext, and the code only wires up the Close and Discard buttons. Both buttons request the
 * same view through the delegate stored by NavigateTo, so NavigateTo has to be called before
 * either is clicked. Unloading detaches the click handlers and drops the button references.
 */
using CommandViewer.Models;
using CV;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.Models;
using TELTALIA.Ports.Repository;
using TELTALIA.Ports.RestAPI;
using TELTALIA.Util;
using TELTALIA.ViewModels.Coach;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using System;
using Microsoft.Extensions.Logging;
using TELTALIA.ViewModels.Shared;
using System.ComponentModel;
using Resources = TELTALIA.Models.Resources;
using EventArgs = Noesis.EventArgs;

namespace TELTALIA.Views.Coach
{
    public class AddTeamWindow : NoesisUserControl
    {
        #region Private Members
        private AddTeamViewModel _viewModel;
        private Noesis.Button _closeButton;
        private Noesis.Button _discardButton;
        /// <summary>
        /// Set by NavigateTo. Both click handlers call it directly, with no null check.
        /// </summary>
        private Action<string, object[]> _requestNavigation;
        #endregion

        #region Constructors

        public AddTeamWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/AddTeamWindow.xaml");
        }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(object sender, EventArgs args)
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<AddTeamViewModel>();
            DataContext = _viewModel;

            _closeButton = FindName("CloseButton") as Noesis.Button;
            _discardButton = FindName("DiscardButton") as Noesis.Button;

            _closeButton.Click += onCloseButtonClick;
            _discardButton.Click += onDiscardButtonClick;
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DataContext = _viewModel;

            // The handlers are removed before the fields are cleared, since afterwards there is no
            // reference left to unsubscribe through.
            _closeButton.Click -= onCloseButtonClick;
            _discardButton.Click -= onDiscardButtonClick;

            _closeButton = null;
            _discardButton = null;
        }

        #endregion

        #region Navigation

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _requestNavigation = navigationRequest;
            _viewModel.NavigateTo(navigationRequest, parameters);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            // Can always navigate
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
        _viewModel.NavigateFrom(navigationEnded);
        }

        #endregion

        #region Event Handling

        private void onCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Close and Discard behave the same way: each requests the same view, passing an empty
            // argument array rather than null.
            _requestNavigation("AnyView", new object[0]);
        }

        private void onDiscardButtonClick(object sender, RoutedEventArgs e)
        {
            _requestNavigation("AnyView", new object[0]);
        }

        #endregion

    }
}
