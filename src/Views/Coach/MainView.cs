using System;
using CV.MVVM;
using TELTALIA.ViewModels.Coach;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using EventArgs = Noesis.EventArgs;

namespace TELTALIA.Views.Coach
{
    /// <summary>
    /// Coach tab host: the package panel, messages and video tutorials swap in one Border as in the
    /// mobile MainView, and so does the scene editor when a scene is to be edited. The note,
    /// player, team and newsletter windows open from buttons of their own.
    /// </summary>
    public class MainView : UserControl, IMainView
    {
        private MainViewModel _viewModel;
        private Border _partialViewContainer;
        private RadioButton _packagesButton;
        private RadioButton _messagesButton;
        private RadioButton _videoTutorialsButton;
        private Button _editNoteButton;
        private Button _editPlayerButton;
        private Button _editTeamButton;
        private Button _newsletterButton;
        private IModalViewPresenter _modalPresenter;
        private IWindowContentPresenter _windowContentPresenter;
        private PackageView _packageView;
        private MessagesView _messagesView;
        private VideoTutorialsView _videoTutorialsView;
        private EditFileView _editFileView;
        private Mobile.LoginView _loginView;

        public MainView()
        {
            Initialized += OnInitialized;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/MainView.xaml");
        }

        public void OnInitialized(object sender, EventArgs args)
        {
            _partialViewContainer = FindName("PartialViewContainer") as Border;
            _packagesButton = FindName("PackagesButton") as RadioButton;
            _messagesButton = FindName("MessagesButton") as RadioButton;
            _videoTutorialsButton = FindName("VideoTutorialsButton") as RadioButton;
            _editNoteButton = FindName("EditNoteButton") as Button;
            _editPlayerButton = FindName("EditPlayerButton") as Button;
            _editTeamButton = FindName("EditTeamButton") as Button;
            _newsletterButton = FindName("NewsletterButton") as Button;
        }

        /// <summary>
        /// Creates the views, subscribes the buttons, then starts the view model and opens the
        /// package panel.
        /// </summary>
        public void Start()
        {
            _packageView = new PackageView();
            _messagesView = new MessagesView();
            _videoTutorialsView = new VideoTutorialsView();
            _editFileView = new EditFileView();
            _loginView = new Mobile.LoginView();
            _modalPresenter = ServiceLocator.Instance.Container.GetService<IModalViewPresenter>();
            _windowContentPresenter = ServiceLocator.Instance.Container.GetService<IWindowContentPresenter>();

            _packagesButton.Checked += delegate { showView(_packageView); };
            _messagesButton.Checked += delegate
            {
                _viewModel.HasNewMessage = false;
                showView(_messagesView);
            };
            _videoTutorialsButton.Checked += delegate { showView(_videoTutorialsView); };
            _editNoteButton.Click += delegate
            {
                var window = new EditNoteWindow();
                _windowContentPresenter.Open(window);
                window.NavigateTo(closeWindow);
            };
            _editPlayerButton.Click += delegate
            {
                var window = new EditPlayerWindow();
                _windowContentPresenter.Open(window);
                window.NavigateTo(closeWindow);
            };
            _editTeamButton.Click += delegate
            {
                var window = new EditTeamWindow();
                _windowContentPresenter.Open(window);
                window.NavigateTo(closeWindow);
            };
            _newsletterButton.Click += delegate
            {
                var window = new NewsletterConfirmationWindow();
                _windowContentPresenter.Open(window);
                window.NavigateTo(closeWindow);
            };

            _viewModel = ServiceLocator.Instance.Container.GetService<MainViewModel>();
            DataContext = _viewModel;
            _viewModel.NavigateTo(requestNavigation, null);
            _packagesButton.IsChecked = true;
        }

        /// <summary>
        /// The shown view finishes first; the next one is attached once it calls back.
        /// </summary>
        private void showView(INavigationAware view, params object[] parameters)
        {
            void requestNavigationEnded()
            {
                _partialViewContainer.Child = view as UIElement;
                view.NavigateTo(requestNavigation, parameters);
            }
            var viewAwareObject = _partialViewContainer.Child as INavigationAware;
            if (viewAwareObject != null)
            {
                viewAwareObject.NavigateFrom(requestNavigationEnded);
            }
            else
            {
                requestNavigationEnded();
            }
        }

        private void closeWindow(string viewName, object[] args)
        {
            if (viewName.Equals("AnyView"))
            {
                _windowContentPresenter.Close();
            }
        }

        /// <summary>
        /// "EditFile" (a scene) shows the scene editor in place of the tabs, so that any tab
        /// button leads back. Other names are ignored.
        /// </summary>
        private void requestNavigation(string viewName, object[] args)
        {
            if (viewName.Equals("EditFile"))
            {
                _packagesButton.IsChecked = false;
                showView(_editFileView, args);
            }
            if (viewName.Equals("PurchuaseCoachLicenseWindow"))
            {
                var window = new PurchuaseCoachLicenseWindow();
                _windowContentPresenter.Open(window);
                window.NavigateTo(closeWindow, args);
            }
            if (viewName.Equals("LoginView"))
            {
                // Login is shown as a modal over the tabs; any navigation request it makes closes
                // it.
                _modalPresenter.Show(_loginView);
                _loginView.NavigateTo((loginViewName, loginArgs) =>
                {
                    _loginView.RequestNavigateFrom(() => _modalPresenter.Remove(_loginView));
                }, null);
            }
        }
    }
}
