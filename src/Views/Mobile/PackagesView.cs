/*
 * Hosts three sub-tabs (free packages, received packages and portal) inside SubViewContainer. The
 * sub-views are created once in OnInitialized, and each radio button's Checked handler calls
 * naigateToView. That method lets the current sub-view finish NavigateFrom before the new one is
 * attached. _currentView remembers the last sub-view, so re-entering shows the same tab again.
 * Requests from sub-views pass through requestNavigation to the host's callback.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UnityEngine;
using EventArgs = Noesis.EventArgs;
using Noesis;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Shared;
using Newtonsoft.Json.Bson;
using CV.MVVM;
using System.IO.IsolatedStorage;

namespace TELTALIA.Views.Mobile
{
    public class PackagesView : UserControl, INavigationAware
    {
        private RadioButton _freePackagesRadioButton;
        private RadioButton _recievedPackagesRadioButton;
        private RadioButton _portalRadioButton;
        private ArticleBrowserView _articleBrowserView;
        private RecievedPackageBrowserView _recievedPackageBrowserView;
        private PortalView _portalView;
        private Noesis.Border _subViewContainer;
        private Action<string, object[]> _navigationRequest;
        /// <summary>
        /// Stays null until the first sub-view is attached. NavigateFrom dereferences it, so it
        /// throws if called before any NavigateTo.
        /// </summary>
        private INavigationAware _currentView;

        public PackagesView()
        {
            Initialized += OnInitialized;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/PackagesView.xaml");
        }
        public void OnInitialized(object sender, EventArgs args)
        {
            _subViewContainer = FindName("SubViewContainer") as Border;
            _freePackagesRadioButton = FindName("FreePackagesRadioButton") as RadioButton;
            _recievedPackagesRadioButton = FindName("RecievedPackagesRadioButton") as RadioButton;
            _portalRadioButton = FindName("PortalRadioButton") as RadioButton;

            _articleBrowserView = new ArticleBrowserView();
            _recievedPackageBrowserView = new RecievedPackageBrowserView();
            _portalView = new PortalView();

            _freePackagesRadioButton.Checked += delegate
            {
                naigateToView(_articleBrowserView);
            };
            _recievedPackagesRadioButton.Checked += delegate
            {
                naigateToView(_recievedPackageBrowserView);
            };
            _portalRadioButton.Checked += delegate
            {
                naigateToView(_portalView);
            };

           
        }

        /// <summary>
        /// On first entry, checking the free-packages button raises Checked, which attaches that
        /// view. On later entries the remembered view is passed through NavigateFrom and NavigateTo
        /// again.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            if (_currentView == null)
            {
                _freePackagesRadioButton.IsChecked = true;

            }
            else if (_currentView == _articleBrowserView)
            {
                naigateToView(_articleBrowserView);
            }
            else if( _currentView == _recievedPackageBrowserView)
            {
                naigateToView(_recievedPackageBrowserView);

            }
            else if (_currentView == _portalView)
            {
                naigateToView(_portalView);
            }

        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded) => _currentView.NavigateFrom( () => navigationEnded?.Invoke() );

        private void requestNavigation(string viewName, object[] args)
        {
            // Forwards to the callback stored in NavigateTo; a request before the first NavigateTo
            // throws.
            _navigationRequest(viewName, args);

        }
        /// <summary>
        /// Example: while the portal is current, choosing received packages calls the portal's
        /// NavigateFrom, and its completion sets _currentView, swaps the child and calls
        /// NavigateTo.
        /// </summary>
        private void naigateToView(INavigationAware navigationAwareView)
        {
            void navigateToHandler()
            {
                _currentView = navigationAwareView;
                // A view that is not a UserControl would leave the container empty.
                _subViewContainer.Child = navigationAwareView as UserControl;
                // No parameters are passed, so the sub-view receives an empty array.
                navigationAwareView.NavigateTo(requestNavigation);
            }
            if (_currentView != null)
            {
                _currentView.NavigateFrom(navigateToHandler);
            }
            else 
            {
                navigateToHandler();
            }
            
        }
    }
}
