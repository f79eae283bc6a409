/*
 * Shows a package's details for the coach, with a PackageDetailsViewModel from the service
 * container as its data context. Navigating in shows a loading label and checks the scenes radio
 * button. It then schedules the view model's NavigateTo through MainThreadTaskScheduler with the
 * argument 10, and that task hides the label again. Navigation requests from the view model open
 * an AddTeam or Share window through the window presenter; any other name goes to the host
 * callback. The view also repaints its container when the user's AppBackgroundId setting changes,
 * and it shows or hides the restore and preview-overlay elements with RestoreSceneCommand.
 */
using System;
using System.ComponentModel;
using NoesisExtensions.Utilities;
using CV;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using ColorFactory = NoesisExtensions.Utilities.ColorFactory;

namespace TELTALIA.Views.Coach
{
    public class PackageDetailsView : UserControl, INavigationAware
    {
        private Button _showPreviewButton;
        private Label _sceneLoadingLabel;
        private RadioButton _scenesRadioButton;
        private FrameworkElement _restoreContainer;
        private FrameworkElement _showPreviewButtonOverlay;
        private Grid _container;
        private ListBox _sceneList;
        private PackageDetailsViewModel _viewModel;
        private Label _loadingLabel;
        private Action<string, object[]> _navigateAway;
        private IUSerSettings _userSettings;
        private IWindowContentPresenter _widowContentPresenter;
        private IBackgroundColorRepository _backgroundColorRepository;

        public PackageDetailsView()
        {
            Initialized += OnInitialized;
            Unloaded += OnUnloaded;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this,
                "Assets/Manager/Views/Coach/PackageDetailsView.xaml");
        }

        public void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _widowContentPresenter =
                ServiceLocator.Instance.Container.GetService<IWindowContentPresenter>();
            _userSettings = ServiceLocator.Instance.Container.GetService<IUSerSettings>();
            _backgroundColorRepository =
                ServiceLocator.Instance.Container.GetService<IBackgroundColorRepository>();
            _viewModel =
                ServiceLocator.Instance?.Container?.GetService<PackageDetailsViewModel>();

            DataContext = _viewModel;

            _restoreContainer = FindName("RestoreContainer") as FrameworkElement;
            _showPreviewButtonOverlay =
                FindName("ShowPreviewButtonOverlay") as FrameworkElement;
            _showPreviewButton = FindName("ShowPreviewButton") as Button;
            _container = FindName("Container") as Grid;
            _sceneList = FindName("SceneList") as ListBox;
            _sceneLoadingLabel = FindName("SceneLoadingLabel") as Label;
            _scenesRadioButton = FindName("ScenesRadioButton") as RadioButton;
            _loadingLabel = FindName("LoadingLabel") as Label;

            _showPreviewButton.Click += showPreviewButton_Click;
            _viewModel.RestoreSceneCommand.CanExecuteChanged += restoreSceneCommand_CanExecuteChanged;

            // Only AppBackgroundId changes matter. An id of 0 leaves the background as it is. Any
            // other id, for example 3, looks up that repository entry and paints the container
            // with its R, G and B values.
            _userSettings.PropertyChanged += (o, e) =>
            {
                if (!e.PropertyName.Equals("AppBackgroundId"))
                    return;

                if (_userSettings.AppBackgroundId != 0)
                {
                    AppBackgroundColor color =
                        _backgroundColorRepository.GetById(_userSettings.AppBackgroundId);

                    _container.Background = new SolidColorBrush(ColorFactory.FromRgb(color.R, color.G, color.B));
                }
            };
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Both of its own handlers are removed, including Unloaded itself.
            Initialized -= OnInitialized;
            Unloaded -= OnUnloaded;
        }

        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _navigateAway = navigateAway;

            _loadingLabel.Visibility = Visibility.Visible;
            _scenesRadioButton.IsChecked = true;
            // The first scene is selected here, and the scheduled task unselects all scenes before
            // the view model navigates.
            _sceneList.SelectedIndex = 0;

            MainThreadTaskScheduler.ScheduleTask(() =>
            {
                _sceneList.UnselectAll();

                _viewModel.NavigateTo(
                    navigateToView,
                    parameters);
                _loadingLabel.Visibility = Visibility.Hidden;
            }, 10);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            _viewModel.RequestNavigateFrom(navigateFrom);
        }

        public void NavigateFrom(Action navigationEnded)
        {
            _viewModel.NavigateFrom(navigationEnded);
        }

        /// <summary>
        /// "AddTeam" opens a modal. When the modal requests navigation, it is navigated away from
        /// and closed, and the lines are refreshed only if the first result is a Team. For example,
        /// results {team} refresh the lines, while empty results just close the modal. "Share"
        /// closes its window on any request, without navigating away from it.
        /// </summary>
        private void navigateToView(string viewName, object[] args)
        {
            if (viewName.Equals("AddTeam"))
            {
                var addTeamModal = new AddTeamWindow();

                _widowContentPresenter.Open(addTeamModal);
                addTeamModal.NavigateTo((viewNAme, resultArgs) =>
                {
                    addTeamModal.NavigateFrom(() =>
                    {
                        _widowContentPresenter.Close();
                        if (resultArgs.Length > 0)
                        {
                            if (resultArgs[0] is Team)
                                _viewModel.RefreshLinesCommand.Execute(null);
                        }
                    });
                }, args);
                return;
            }

            if (viewName.Equals("Share"))
            {
                var shareWindow = new ShareWindow();

                _widowContentPresenter.Open(shareWindow);
                shareWindow.NavigateTo((shareViewName, shareArgs) =>
                {
                    _widowContentPresenter.Close();
                }, args);
                return;
            }

            // Every other view name goes to the host callback saved in NavigateTo.
            _navigateAway(viewName, args);
        }

        private void showPreviewButton_Click(object sender, RoutedEventArgs args)
        {
            // The loading label is shown first. The scheduled task then runs the preview command
            // if it can execute, and collapses the label in either case.
            _sceneLoadingLabel.Visibility = Visibility.Visible;
            MainThreadTaskScheduler.ScheduleTask(() =>
            {
                if (_viewModel.OpenPreviewCommand.CanExecute(null))
                    _viewModel.OpenPreviewCommand.Execute(null);
                _sceneLoadingLabel.Visibility = Visibility.Collapsed;
            }, 10);
        }

        private void restoreSceneCommand_CanExecuteChanged(object sender, System.EventArgs args)
        {
            // The restore container and the preview-button overlay always share one visibility,
            // following RestoreSceneCommand.
            if (_viewModel.RestoreSceneCommand.CanExecute(null))
            {
                _restoreContainer.Visibility = Visibility.Visible;
                _showPreviewButtonOverlay.Visibility = Visibility.Visible;
            }
            else
            {
                _restoreContainer.Visibility = Visibility.Collapsed;
                _showPreviewButtonOverlay.Visibility = Visibility.Collapsed;
            }
        }
    }
}
