/*
 * Shows a list of packages from a view model taken from the service container, or a text block in
 * its place when there are none. The view model is the DataContext, and the code here only
 * switches which of the two elements is visible each time the view model raises a change of its
 * Packages property. NavigateTo must run before either button is clicked, because Close and
 * Discard both invoke the navigation delegate it stores. The same delegate is also handed on to
 * the view model.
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
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using Resources = TELTALIA.Models.Resources;
using EventArgs = Noesis.EventArgs;
using CollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;

namespace TELTALIA.Views.Coach
{
    public class AddPackageToGroupWindow : NoesisUserControl
    {
        #region Private Members
        private AddPackageToGroupViewModel _viewModel;
        private Noesis.Button _closeButton;
        private Noesis.Button _discardButton;
        private Noesis.ListBox _packageList;
        private Noesis.TextBlock _emptyListText;
        /// <summary>
        /// Navigation delegate saved by NavigateTo and invoked by the button handler, so it stays
        /// null until the view has been navigated to.
        /// </summary>
        private Action<string, object[]> _navigationRequest;
        #endregion

        #region Constructors

        public AddPackageToGroupWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/AddPackageToGroupWindow.xaml");
        }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(object sender, EventArgs args)
        {
            // The view model is resolved once the control is initialized, not in the constructor,
            // and becomes the DataContext for the XAML bindings.
            _viewModel = ServiceLocator.Instance?.Container?.GetService<AddPackageToGroupViewModel>();
            DataContext = _viewModel;

            // The handlers below use these four elements without null checks, so the XAML has to
            // define each name with the matching element type.
            _closeButton = FindName("CloseButton") as Noesis.Button;
            _discardButton = FindName("DiscardButton") as Noesis.Button;
            _packageList = FindName("PackageList") as ListBox;
            _emptyListText = FindName("EmptyListText") as TextBlock;
            _closeButton.Click += requetsNavigation;
            _discardButton.Click += requetsNavigation;
            // Only property changes are watched. Until Packages is first raised, both elements
            // keep the visibility set in the XAML.
            _viewModel.PropertyChanged += packages_PropertyChanged;
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs args)
        {

        }
        #endregion

        #region Navigation

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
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

        private void packages_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Changes to other properties are ignored. Example: a new Packages value with 3 items
            // shows the list, while an empty collection or null shows the text.
            if (!args.PropertyName.Equals(nameof(AddPackageToGroupViewModel.Packages)))
            {
                return;
            }

            // The collection is replaced, never changed, so CollectionChanged is not subscribed.
            if (_viewModel.Packages != null)
            {
                if (_viewModel.Packages.Count != 0)
                {
                    showList();
                }
                else
                {
                    showText();
                }
            }
            else
            {
                showText();
            }
        }

        private void packages_CollectionChnaged(object sender, CollectionChangedEventArgs e)
        {
            if (_viewModel.Packages.Count != 0)
            {
                showList();
            }
            else
            {
                showText();
            }
        }

        /// <summary>
        /// Close and Discard both lead here and request the same view, passing null rather than an
        /// argument array.
        /// </summary>
        private void requetsNavigation(object sender, RoutedEventArgs args)
        {
            _navigationRequest.Invoke("AnyView", null);
        }

        /// <summary>
        /// This sets the list to Visible and the empty-list text to Hidden, and showText does the
        /// reverse.
        /// </summary>
        private void showList()
        {
            _packageList.Visibility = Visibility.Visible;
            _emptyListText.Visibility = Visibility.Hidden;
        }

        private void showText()
        {
            _packageList.Visibility = Visibility.Hidden;
            _emptyListText.Visibility = Visibility.Visible;
        }

        #endregion

    }
}
