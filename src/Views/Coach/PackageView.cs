/*
 * Hosts a collapsible package panel for the coach views: a button that slides out one of three
 * list browsers or a package details view. The _visibility field records which panel is showing
 * and chooses the branch in NavigateTo, NavigateFrom, the button click and drag start.
 * requestNavigationDelegate is handed to every child view as its navigator. Child requests for the
 * known list and details names switch panels here, and all other names go to the outer navigator.
 * The last list request is remembered so the panel reopens on the list shown before. The details
 * view is navigated only after its show animation completes.
 */
using System;
using CV.Localization;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.Models;
using TELTALIA.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;
using EventHandler = Noesis.EventHandler;
using EventArgs = Noesis.EventArgs;

namespace TELTALIA.Views.Coach
{
    public class PackageView : UserControl, INavigationAware
    {
        /// <summary>
        /// Panel state. Button is the state set once the lists are hidden, and the click and
        /// drag-start handlers open a list only from that state.
        /// </summary>
        private enum PackageViewVisibility { None, Button, RecievedPackages, Articles, List, PackagesInGroup, Details }

        private Storyboard _showBrowserAnimation, _hideBrowserAnimation, _showPackageDetailsAnimation, _hidePackageDetailsAnimation, _showAnimation, _hideAnimation, _hideCompleteAnimation;
        private Button _packageButton;
        private TextBlock _packageListText, _closePackageText;
        private PackageViewVisibility _visibility;
        private PackageBrowserView _browserView;
        private ArticleBrowserView _articleBrowserView;
        private RecievedPackageBrowserView _recievedPackageBrowserView;
        private PackageDetailsView _detailsView;
        private Localizator _localizator;
        private Action<string, object[]> _requestNavigation;
        /// <summary>
        /// Name and arguments of the last package, article or received-package browser request.
        /// Details requests do not replace it. It is null until the first list is shown.
        /// </summary>
        private Tuple<string, object[]> _lastListRequest;
        /// <summary>
        /// Arguments of a pending details request, held until the details show animation completes
        /// and then cleared.
        /// </summary>
        private object[] _detailsArguments;

        public PackageView()
        {
            this.Initialized += this.OnInitialized;
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/PackageView.xaml");
        }

        /// <summary>
        /// The storyboards and named parts found here are used later without checks, so the XAML
        /// must define all of them. The panel starts in the Button state.
        /// </summary>
        public void OnInitialized(object sender, EventArgs args)
        {
            _localizator = ServiceLocator.Instance.Container.GetService<Localizator>();

            _showAnimation = this.FindResourceInChildren<Storyboard>("ShowAnimation");
            _hideAnimation = this.FindResourceInChildren<Storyboard>("HideAnimation");
            _showBrowserAnimation = this.FindResourceInChildren<Storyboard>("ShowPackageListAnimation"); ;
            _showPackageDetailsAnimation = this.FindResourceInChildren<Storyboard>("ShowPackageDetailsAnimation");
            _hideBrowserAnimation = this.FindResourceInChildren<Storyboard>("HidePackageListAnimation");
            _hidePackageDetailsAnimation = this.FindResourceInChildren<Storyboard>("HidePackageDetailsAnimation");
            _hideCompleteAnimation = this.FindResourceInChildren<Storyboard>("HideCompleteAnimation");
            _packageListText = FindName("PackageListText") as TextBlock;
            _closePackageText = FindName("ClosePackageText") as TextBlock;
            _detailsView = FindName("DetailsView") as PackageDetailsView;
            _browserView = FindName("BrowserView") as PackageBrowserView;
            _articleBrowserView = FindName("ArticleBrowserView") as ArticleBrowserView;
            _recievedPackageBrowserView = FindName("RecievedPackageBrowserView") as RecievedPackageBrowserView;
            _packageButton = FindName("PackageButton") as Button;

            _packageButton.Click += this.onPackageButtonClick;
            _showPackageDetailsAnimation.Completed += showPackageDetailsAnimation_Completed;
            _hidePackageDetailsAnimation.Completed += hidePackageDetailsAnimation_Completed;

            _visibility = PackageViewVisibility.Button;
        }

        /// <summary>
        /// The drag handler is on the process-wide singleton only while this view is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Singleton<DragDropManager>.Instance.OnDragStart += onDragStart;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Initialized -= this.OnInitialized;
            Singleton<DragDropManager>.Instance.OnDragStart -= onDragStart;
        }

        /// <summary>
        /// The texts are read again from the localizer on each navigation and shown in upper case.
        /// A single Package parameter opens its details directly: NavigateTo(nav, package) sends
        /// PackageDetails with that package. Any other parameters show the collapsed panel. If the
        /// details view is open, it is navigated away first and the hide-complete animation plays.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _requestNavigation = navigateAway;
            _packageListText.Text = _localizator.GetTranslationByKey("Package_List_Text").ToUpper();
            _closePackageText.Text = _localizator.GetTranslationByKey("Close_Package_List_Text").ToUpper();

            if (parameters != null && parameters.Length == 1 && parameters[0] is Package)
            {
                requestNavigationDelegate("PackageDetails", parameters);
            }
            else
            {
                if (_visibility == PackageViewVisibility.Details)
                {
                    _detailsView.NavigateFrom(() =>
                    {
                        _hideCompleteAnimation.Begin();
                        _visibility = PackageViewVisibility.Button;
                    });
                }
                else
                {
                    _showAnimation.Begin();
                    _visibility = PackageViewVisibility.Button;
                }
            }
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        /// <summary>
        /// Hides the whole panel and calls navigationEnded only when the hide animation completes.
        /// An open details view is navigated away first; in every other state the hide starts at
        /// once.
        /// </summary>
        public void NavigateFrom(Action navigationEnded)
        {
            // Removes itself, so a later hide does not invoke this navigation's callback again.
            void hideAnimation_Completed(object sender, EventArgs e)
            {
                _hideAnimation.Completed -= hideAnimation_Completed;
                navigationEnded?.Invoke();
            }

            if (_visibility == PackageViewVisibility.Details)
            {
                _detailsView.NavigateFrom(() =>
                {
                    _hideAnimation.Completed += hideAnimation_Completed;
                    _hideAnimation.Begin();
                    _visibility = PackageViewVisibility.None;
                });
            }
            else
            {
                _hideAnimation.Completed += hideAnimation_Completed;
                _hideAnimation.Begin();
                // When the article or received-package browser was the open list, it is set
                // visible again while the panel hides.
                if (_visibility == PackageViewVisibility.Articles)
                {
                    _articleBrowserView.Visibility = Visibility.Visible;
                }

                if (_visibility == PackageViewVisibility.RecievedPackages)
                {
                    _recievedPackageBrowserView.Visibility = Visibility.Visible;
                }

                _visibility = PackageViewVisibility.None;
            }

        }

        /// <summary>
        /// Toggles the panel. From Button it reopens the last list, which is PackageBrowser with
        /// empty arguments by default. From an open list it navigates that browser away, then
        /// slides the list out and returns to Button. From details it navigates the details view
        /// away and reopens the last list; that request starts the details hide animation because
        /// the state is still Details.
        /// </summary>
        private void onPackageButtonClick(object sender, RoutedEventArgs args)
        {
            if (_visibility == PackageViewVisibility.Button)
            {
                // The last list is requested first so the browser content is set before the
                // slide-in animation starts; the request also sets _visibility to that list.
                requestNavigationDelegate(GetLastListNavigationRequestOrDefault().Item1, GetLastListNavigationRequestOrDefault().Item2);
                _showBrowserAnimation.Begin();
            }
            else if (_visibility == PackageViewVisibility.Articles)
            {
                _articleBrowserView.NavigateFrom(() =>
                {
                    _hideBrowserAnimation.Begin();
                    _visibility = PackageViewVisibility.Button;
                });
            }
            else if (_visibility == PackageViewVisibility.RecievedPackages)
            {
                _recievedPackageBrowserView.NavigateFrom(() =>
                {
                    _hideBrowserAnimation.Begin();
                    _visibility = PackageViewVisibility.Button;
                });
            }
            else if (_visibility == PackageViewVisibility.List)
            {
                _browserView.NavigateFrom(() =>
                {
                    _hideBrowserAnimation.Begin();
                    _visibility = PackageViewVisibility.Button;
                });
            }
            else if (_visibility == PackageViewVisibility.Details)
            {
                _detailsView.NavigateFrom(() =>
                {
                    requestNavigationDelegate(GetLastListNavigationRequestOrDefault().Item1, GetLastListNavigationRequestOrDefault().Item2);
                });
            }
        }

        /// <summary>
        /// Returns a new default tuple on each call until a list has been requested. The two calls
        /// in the click handler therefore give a matching name and empty arguments.
        /// </summary>
        private Tuple<string, object[]> GetLastListNavigationRequestOrDefault()
        {
            if (_lastListRequest != null)
            {
                return _lastListRequest;
            }

            return new Tuple<string, object[]>("PackageBrowser", new object[] { });
        }
        /// <summary>
        /// Opens the list when a Scene or Team drag starts while the panel is collapsed, so the
        /// package lists appear during the drag. In any other state the panel is left as it is.
        /// </summary>
        private void onDragStart(object data)
        {
            if (data is Scene || data is Team)
            {
                if (_visibility == PackageViewVisibility.Button && _lastListRequest != null)
                {
                    requestNavigationDelegate(_lastListRequest.Item1, _lastListRequest.Item2);
                    _showBrowserAnimation.Begin();
                }
                else if (_visibility == PackageViewVisibility.Button && _lastListRequest == null)
                {
                    // Called with no extra arguments, so args is an empty array, not null.
                    requestNavigationDelegate("PackageBrowser");
                    _showBrowserAnimation.Begin();
                }
            }
        }

        /// <summary>
        /// Completes a PackageDetails request. The stored arguments go to the details view with
        /// this view's navigator and are then cleared. If the animation completes again without a
        /// new request, the panel falls back to PackageBrowser.
        /// </summary>
        private void showPackageDetailsAnimation_Completed(object sender, EventArgs e)
        {
            if (_detailsArguments != null)
            {
                _detailsView.NavigateTo(requestNavigationDelegate, _detailsArguments);
                _detailsArguments = null;
            }
            else
            {
                requestNavigationDelegate("PackageBrowser", null);
            }
        }

        /// <summary>
        /// Runs after every details hide, whichever list request started it, and navigates the
        /// package browser with null parameters.
        /// </summary>
        private void hidePackageDetailsAnimation_Completed(object sender, EventArgs e)
        {
            _browserView.NavigateTo(requestNavigationDelegate, null);
        }

        /// <summary>
        /// Names listed here are handled inside this view by switching panels. All other names go
        /// up to the outer navigator. Every local case first collapses the sibling panels, and
        /// the chosen branch then makes its own panel visible.
        /// </summary>
        private void requestNavigationDelegate(string viewName, params object[] args)
        {
            // The name comparisons are ordinal and case-sensitive. viewName must not be null,
            // because Equals is called on it.
            if (!viewName.Equals("PackageBrowser") 
                && !viewName.Equals("PackageDetails")
                && !viewName.Equals("ArticleBrowser")
                && !viewName.Equals("ArticleDetails")
                && !viewName.Equals("RecievedPackageBrowser")
                && !viewName.Equals("AnyView"))
            {
                _requestNavigation(viewName, args);
            }
            else
            {
                _articleBrowserView.Visibility = Visibility.Collapsed;
                _recievedPackageBrowserView.Visibility = Visibility.Collapsed;
                _detailsView.Visibility = Visibility.Collapsed;

                if (viewName.Equals("PackageBrowser"))
                {
                    _lastListRequest = new Tuple<string, object[]>(viewName, args);
                    _browserView.Visibility = Visibility.Visible;
                    _browserView.NavigateTo(requestNavigationDelegate, args);
                    // The Details check must come before the assignment below; otherwise the
                    // details hide animation would never start when leaving details for the list.
                    if (_visibility == PackageViewVisibility.Details)
                    {
                        _hidePackageDetailsAnimation.Begin();
                    }
                    _visibility = PackageViewVisibility.List;
                    // The browser's PortalBackground resource is replaced on each visit.
                    // ArticleBrowser replaces it too, with FromRgb instead of FromRgba.
                    _browserView.Resources["PortalBackground"] = new SolidColorBrush(ColorFactory.FromRgba(0.7f, 0.3f, 0.9f, 0f));
                }

                // Details requests do not update _lastListRequest, so closing details returns to
                // the list shown before. The details view itself is navigated only after the show
                // animation completes, in showPackageDetailsAnimation_Completed.
                if (viewName.Equals("PackageDetails"))
                {
                    _detailsView.Visibility = Visibility.Visible;
                    _visibility = PackageViewVisibility.Details;
                    _showPackageDetailsAnimation.Begin();
                    _detailsArguments = args;
                }

                if (viewName.Equals("ArticleBrowser"))
                {
                    _lastListRequest = new Tuple<string, object[]>(viewName, args);
                    _browserView.Visibility = Visibility.Collapsed;
                    _articleBrowserView.NavigateTo(requestNavigationDelegate, args);
                    _articleBrowserView.Visibility = Visibility.Visible;
                    if (_visibility == PackageViewVisibility.Details)
                    {
                        _hidePackageDetailsAnimation.Begin();
                    }
                    _visibility = PackageViewVisibility.Articles;
                    _browserView.Resources["PortalBackground"] = new SolidColorBrush(ColorFactory.FromRgb(0.7f, 0.3f, 0.9f));
                }

                // Unlike the other two list cases, this one leaves PortalBackground unchanged.
                if (viewName.Equals("RecievedPackageBrowser"))
                {
                    _lastListRequest = new Tuple<string, object[]>(viewName, args);
                    _recievedPackageBrowserView.NavigateTo(requestNavigationDelegate, args);
                    _recievedPackageBrowserView.Visibility = Visibility.Visible;
                    _browserView.Visibility = Visibility.Collapsed;
                    if (_visibility == PackageViewVisibility.Details)
                    {
                        _hidePackageDetailsAnimation.Begin();
                    }
                    _visibility = PackageViewVisibility.RecievedPackages;
                }

                // AnyView keeps _lastListRequest, so the next open shows the same list again.
                if (viewName.Equals("AnyView"))
                {
                    hidePackageList();
                }
            }
        }

        /// <summary>
        /// Collapses the browser at once, then slides the list out and returns to Button only after
        /// the browser's NavigateFrom reports it is done.
        /// </summary>
        private void hidePackageList()
        {
            _browserView.Visibility = Visibility.Collapsed;
            _browserView.NavigateFrom(() =>
            {
                _hideBrowserAnimation.Begin();
                _visibility = PackageViewVisibility.Button;
            });
        }
    }
}
