/*
 * A mobile page that takes its view model from the service container and sets it as the data
 * context before loading its XAML, so the context is already in place when the markup loads. All
 * three navigation steps pass straight to the view model.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Shared;
using CV.MVVM;

namespace TELTALIA.Views.Mobile
{
    /// <summary>
    /// The free articles; hands navigation straight to its view model.
    /// </summary>
    public class ArticleBrowserView : UserControl, INavigationAware
    {
        private ArticleBrowserViewModel _viewModel;

        public ArticleBrowserView()
        {
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<ArticleBrowserViewModel>();
            DataContext = _viewModel;
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/ArticleBrowserView.xaml");
        }
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _viewModel.NavigateTo(navigationRequest, parameters);
        }
        public void RequestNavigateFrom(Action navigateFrom)
        {
            _viewModel.RequestNavigateFrom(navigateFrom);
        }
        public void NavigateFrom(Action navigationEnded)
        {
            // The callback is wrapped so that a null navigationEnded is skipped instead of
            // invoked.
            _viewModel.NavigateFrom(() => navigationEnded?.Invoke());
        }
    }
}
