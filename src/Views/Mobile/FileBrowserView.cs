/*
 * The mobile scenes page takes FileBrowserViewModel from the service container, sets it as the
 * data context and then loads its XAML. From then on it forwards NavigateTo, RequestNavigateFrom
 * and NavigateFrom unchanged to that view model.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using UserControl = Noesis.UserControl;
using TELTALIA.ViewModels.Mobile;
using CV.MVVM;

namespace TELTALIA.Views.Mobile
{
    /// <summary>
    /// The user's scenes; hands navigation straight to its view model.
    /// </summary>
    public class FileBrowserView : UserControl, INavigationAware
    {
        private FileBrowserViewModel _viewModel;

        public FileBrowserView()
        {
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            _viewModel = ServiceLocator.Instance?.Container?.GetService<FileBrowserViewModel>();
            DataContext = _viewModel;
            Noesis.GUI.LoadComponent(this, @"Assets/Manager/Views/Mobile/FileBrowserView.xaml");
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
            // The lambda lets the view model call its callback even when navigationEnded is null;
            // ?.Invoke then does nothing.
            _viewModel.NavigateFrom(() => navigationEnded?.Invoke());
        }
    }
}
