/*
 * Displays the articles of a selected group and lets a coach drop a scene onto an article, which
 * adds it through the view model's AddSceneToArticleCommand. Each drag event from the shared
 * DragDropManager is hit-tested against the list. The popup of the article under the pointer opens
 * when the command accepts that scene and article, and closes when the pointer leaves or the
 * target is refused. Answers are cached per article for one drag, and every input and drag handler
 * returns at once unless the application type is Coach. Navigating in also sets the portal colour
 * resources from the organisation.
 */
using CommandViewer.Models;
using CV;
using CV.MVVM;
using TELTALIA.Models;
using TELTALIA.UI.UserControls;
using TELTALIA.ViewModels.Coach;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;
using OneOf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using EventArgs = Noesis.EventArgs;
using Point = Noesis.Point;
using UserControl = Noesis.UserControl;

namespace TELTALIA.Views.Coach
{
    public class ArticleBrowserView : UserControl, INavigationAware
    {
        #region Private Members

        IUSerSettings _userSettings;
        private ItemsControl _articleList;
        private ScrollViewer _scrollViewer;
        /// <summary>
        /// The button whose popup is currently open during a drag, or null. The previous popup is
        /// closed before a new one opens, so at most one is open at a time.
        /// </summary>
        private Button _lastArticleItemDraggedOver;
        private FrameworkElement _groupNameTextBox;
        private FrameworkElement _groupBorder;
        private FrameworkElement _articlesContainer;

        private ArticleBrowserViewModel _viewModel;
        private Action<string, object[]> _requestNavigation;
        /// <summary>
        /// Maps an article Uid to whether the dragged scene may be added to it. It is replaced with
        /// an empty dictionary at every drag start, so answers never carry over to the next drag.
        /// </summary>
        private Dictionary<long, bool> _allowedDragDropForArticle;
        #endregion
        #region Constructors

        public ArticleBrowserView()
        {
                // The handlers are attached before InitializeComponent, so they are in place
                // before the XAML is loaded.
                Initialized += OnInitialized;
                Loaded += OnLoaded;
                Unloaded += OnUnloaded;
                InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/ArticleBrowserView.xaml");
        }

        #endregion

        #region Protected Methods

        public void OnInitialized(object sender, EventArgs args)
        {
            _userSettings = ServiceLocator.Instance.Container.GetService<IUSerSettings>();

            _viewModel = ServiceLocator.Instance?.Container?.GetService<ArticleBrowserViewModel>();
            DataContext = _viewModel;

            _articleList = FindName("ArticleList") as ItemsControl;
            _scrollViewer = FindName("ScrollViewer") as ScrollViewer;
            _groupNameTextBox = FindName("GroupNameTextBox") as FrameworkElement;
            _groupBorder = FindName("GroupBorder") as FrameworkElement;
            _articlesContainer = FindName("ArticlesContainer") as FrameworkElement;

            (FindName("BackButtonInList") as Button).Click += (Object sender, RoutedEventArgs e) =>
            {
                // The view model is first allowed to finish leaving, and the package browser is
                // requested only in its completion callback. This way the request always follows
                // the view model's own navigation step.
                _viewModel.NavigateFrom(() =>
                {
                    _requestNavigation("PackageBrowser", new object[0]);
                });
            };

            // The clip that cuts the text box out of the border depends on both elements' sizes,
            // so it is rebuilt when either size changes.
            _groupNameTextBox.SizeChanged += groupNameTextBox_SizeChanged;
            _groupBorder.SizeChanged += groupBorder_SizeChanged;

            // Presses are caught with preview events, so a press on a drag icon can be marked
            // handled before the item under it reacts.
            _articleList.PreviewTouchDown += articleList_PreviewInputDown;
            _articleList.TouchUp += articleList_TouchUp;
            _articleList.PreviewMouseDown += articleList_PreviewInputDown;

            _viewModel.PropertyChanged += onViewModelPropertyChange;
        }

        /// <summary>
        /// The drag handlers are on the process-wide singleton only while this view is loaded, so
        /// an unloaded view neither reacts to drags nor is kept alive by it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Singleton<DragDropManager>.Instance.OnDrag += onDragOver;
            Singleton<DragDropManager>.Instance.OnDragStart += onDragStart;
            Singleton<DragDropManager>.Instance.OnDragDrop += onDragDrop;
            // Both onDragDrop and onDragEnd are attached to OnDragDrop, so one drop runs both, in
            // the order they were subscribed.
            Singleton<DragDropManager>.Instance.OnDragDrop += onDragEnd;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Initialized -= OnInitialized;
            Singleton<DragDropManager>.Instance.OnDrag -= onDragOver;
            Singleton<DragDropManager>.Instance.OnDragStart -= onDragStart;
            Singleton<DragDropManager>.Instance.OnDragDrop -= onDragDrop;
            Singleton<DragDropManager>.Instance.OnDragDrop -= onDragEnd;
        }
        #endregion

        #region INavigationAware
        /// <inheritdoc/>
        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            _viewModel.NavigateTo(requestNavigation, parameters);

            // Organisation colours are used only when the organisation and both of its colour
            // strings are present. Otherwise the package brush is white, the background colour is
            // fully transparent, and the status icon and buttons use the TELTALIABlue resource.
            // PortalBackgroundColor holds a Color, while the other keys hold brushes or looked-up
            // resources.
            if (_viewModel.Organisation == null ||
            string.IsNullOrEmpty(_viewModel.Organisation.OrganisationPackageColor) || 
            string.IsNullOrEmpty(_viewModel.Organisation.OrganisationBackgroundColor))
            {
                Resources["PortalPackageColor"] = new SolidColorBrush(ColorFactory.FromRgb(1f, 1f, 1f));
                Resources["PortalBackgroundColor"] = ColorFactory.FromRgba(0,0, 0, 0);
                Resources["PortalStatusIconColor"] = FindResource("TELTALIABlue");
                Resources["PortalButtonColor"] = FindResource("TELTALIABlue");
            }
            else
            {
                // The button brush reuses the package colour, and the status icon becomes opaque
                // white against the organisation background.
                Resources["PortalPackageColor"] = new SolidColorBrush(ColorFactory.FromRgb(_viewModel.Organisation.OrganisationPackageColor));
                Resources["PortalBackgroundColor"] = ColorFactory.FromRgb(_viewModel.Organisation.OrganisationBackgroundColor);
                Resources["PortalStatusIconColor"] = new SolidColorBrush(ColorFactory.FromRgba(1f, 1f, 1f, 1f));
                Resources["PortalButtonColor"] = new SolidColorBrush(ColorFactory.FromRgb(_viewModel.Organisation.OrganisationPackageColor));
            }
        }

        /// <inheritdoc/>
        public void RequestNavigateFrom(Action requestNavigation)
        {
            // Unlike the back button, which always proceeds, leaving through the navigation
            // service is decided by the view model.
            _viewModel.RequestNavigateFrom(requestNavigation);
        }

        /// <inheritdoc/>
        public void NavigateFrom(Action navigationEnded)
        {
            _viewModel.NavigateFrom(navigationEnded);
        }

        #endregion

        #region Event Handling

        private void groupNameTextBox_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            _groupBorder.Clip = GetGeometryToExcludeElementFromRendering(_groupBorder, _groupNameTextBox);
        }

        private void groupBorder_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            _groupBorder.Clip = GetGeometryToExcludeElementFromRendering(_groupBorder, _groupNameTextBox);
        }

        private void onViewModelPropertyChange(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ArticleBrowserViewModel.SelectedArticleGroup))
            {
                if (_viewModel.SelectedArticleGroup == null)
                {
                    // With no group selected, the article container has no margin. A selected
                    // group gives it a margin of 10 on every side.
                    _articlesContainer.Margin = new Thickness(0);
                }
                else 
                {
                    _articlesContainer.Margin = new Thickness(10);
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds a path that outlines the whole element except for a rectangle as wide as
        /// elementToExclude, centred horizontally and running from y = 50 down to the bottom edge.
        /// Used as the border's clip, it stops the border from drawing there. Example: a 400 × 200
        /// border and a 100-wide text box give startX 150 and endX 250, so everything is drawn
        /// except x 150–250, y 50–200.
        /// </summary>
        private Geometry GetGeometryToExcludeElementFromRendering(FrameworkElement element, FrameworkElement elementToExclude)
        {
            string width = FloatToString(element.ActualWidth);
            string height = FloatToString(element.ActualHeight);
            string startX = FloatToString((element.ActualWidth / 2) - (elementToExclude.ActualWidth / 2));
            string endX = FloatToString((element.ActualWidth / 2) + (elementToExclude.ActualWidth / 2));

            // Information about the string format can be seen here: https://docs.microsoft.com/en-us/dotnet/api/system.windows.media.geometry.parse?view=net-5.0#system-windows-media-geometry-parse(system-string)
            return Geometry.Parse("M 0 0 " +
                                // Down
                                $"L 0 {height} " +
                                // Right
                                $"L {startX} {height} " +
                                // Up
                                $"L {startX} 50 " +
                                // Right
                                $"L {endX} 50 " +
                                // Down
                                $"L {endX} {height} " +
                                // Right
                                $"L {width} {height} " +
                                // Up
                                $"L {width} 0 " +
                                // Left
                                $"L 0 0 z");
        }

        /// <summary>
        /// The invariant culture keeps a dot as the decimal separator, so 150.5 is never written as
        /// 150,5, which the path syntax would read as two separate numbers.
        /// </summary>
        private string FloatToString(float f)
        {
            return f.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        private bool isDragDropAllowed(ArticleItemViewModel articleItem, Scene scene)
        {
            // The answer is looked up by article Uid in the per-drag dictionary, with the
            // command's CanExecute as the factory. Keying by article alone is enough, because the
            // dictionary is reset at each drag start and a drag carries a single scene.
            return _allowedDragDropForArticle.GetOrCreate(articleItem.Article.Uid, () =>
            { 
                return articleItem != null &&
                _viewModel.AddSceneToArticleCommand.CanExecute(new AddSceneToArticleCommandParameter
                {
                    Scene = scene,
                    ArticleItem = articleItem
                });
            });
        }

        private void onDragStart(object data)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach) return;
            _allowedDragDropForArticle = new();
        }

        private void onDragOver(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach) return;
            // Only scene payloads are handled, and only once an organisation is loaded. Any other
            // drag leaves the popups as they are.
            if (data is Scene scene && _viewModel.Organisation != null)
            {
                // The pointer position is taken relative to the list and moved up by the vertical
                // scroll offset before the bounds test. Example: a list 300 wide and 500 high,
                // with the pointer at (120, 640) and an offset of 200, gives (120, 440), which is
                // inside. A coordinate at or below 0, or at or beyond the size, counts as outside
                // and closes the open popup.
                var pos = translateDragPosition(getPosition(_articleList)) - new Point { Y = _scrollViewer.VerticalOffset };
                if (pos.X < _articleList.ActualWidth && pos.X > 0 &&
                    pos.Y < _articleList.ActualHeight && pos.Y > 0)
                {
                    var visual = VisualTreeHelper.HitTest(_articleList, translateDragPosition(getPosition(_articleList))).VisualHit;
                    if (visual != null)
                    {
                        ContentPresenter presenter = null;

                        // Walks up from the hit visual to the nearest ContentPresenter, whose
                        // DataContext is then treated as the item. Reaching the list itself first
                        // means the pointer is not over any item.
                        var parent = visual;
                        while (parent != null)
                        {
                            if (parent is ContentPresenter)
                            {
                                presenter = parent as ContentPresenter;
                                break;
                            }
                            if (parent == _articleList)
                            {
                                break;
                            }
                            parent = VisualTreeHelper.GetParent(parent);
                        }
                        try
                        {
                            if (presenter == null)
                            {
                                if (_lastArticleItemDraggedOver != null)
                                {
                                    setPopupOpen(_lastArticleItemDraggedOver, false);
                                }
                                return;
                            }
                            // The article's button is found by the name Grid inside the
                            // presenter's first child. If that child is missing, the cast yields
                            // null and FindName throws, and the catch handles it.
                            var button = (VisualTreeHelper.GetChild(presenter, 0) as FrameworkElement).FindName("Grid") as Button;
                            if (button == null)
                            {
                                // This runs even when _lastArticleItemDraggedOver is null, in which
                                // case setPopupOpen throws and the catch below handles it.
                                setPopupOpen(_lastArticleItemDraggedOver, false);
                                _lastArticleItemDraggedOver = null;
                                return;
                            }

                            // An item is either an article or an article group. A group, or an
                            // article the command refuses, closes the open popup instead of
                            // opening a new one.
                            OneOf<ArticleItemViewModel, ArticleGroup> articleItemAtDragPosition =
                                 (OneOf<ArticleItemViewModel, ArticleGroup>)presenter.DataContext;

                            if (articleItemAtDragPosition.IsT1 || !isDragDropAllowed(articleItemAtDragPosition.AsT0, scene))
                            {
                                setPopupOpen(_lastArticleItemDraggedOver, false);
                                _lastArticleItemDraggedOver = null;
                                return;
                            }

                            // The previous popup is closed before the new one opens, which keeps
                            // at most one open when the pointer moves straight from one article to
                            // the next.
                            if (_lastArticleItemDraggedOver != null)
                            {
                                setPopupOpen(_lastArticleItemDraggedOver, false);
                            }
                            setPopupOpen(button, true);
                            _lastArticleItemDraggedOver = button;

                        } catch
                        {
                            // Any failure while resolving the target leaves no popup open and no
                            // remembered button.
                            if (_lastArticleItemDraggedOver != null)
                            {
                                setPopupOpen(_lastArticleItemDraggedOver, false);
                            }
                            _lastArticleItemDraggedOver = null;
                        }
                    }
                }
                else
                {
                    if (_lastArticleItemDraggedOver != null)
                    {
                        setPopupOpen(_lastArticleItemDraggedOver, false);
                    }
                    _lastArticleItemDraggedOver = null;
                }
            }
        }

        /// <summary>
        /// Finds the drop target in the same way as onDragOver. On an accepted article, it executes
        /// AddSceneToArticleCommand with the scene and that article, then opens the target's popup.
        /// </summary>
        private void onDragDrop(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach) return;
            if (data is Scene scene && _viewModel.Organisation != null)
            {
                var pos = translateDragPosition(getPosition(_articleList));
                if (pos.X < _articleList.ActualWidth && pos.X > 0 &&
                    pos.Y < _articleList.ActualHeight && pos.Y > 0)
                {
                    var visual = VisualTreeHelper.HitTest(_articleList, translateDragPosition(getPosition(_articleList))).VisualHit;
                    if (visual != null)
                    {
                        ContentPresenter presenter = null;

                        var parent = visual;
                        while (parent != null)
                        {
                            if (parent is ContentPresenter)
                            {
                                presenter = parent as ContentPresenter;
                                break;
                            }
                            if (parent == _articleList)
                            {
                                break;
                            }
                            parent = VisualTreeHelper.GetParent(parent);
                        }
                        try
                        {
                            if (presenter == null)
                            {
                                // A drop outside any item, or on an item without the Grid button,
                                // adds nothing.
                                return;
                            }
                            var button = (VisualTreeHelper.GetChild(presenter, 0) as FrameworkElement).FindName("Grid") as Button;
                            if (button == null)
                            {
                                return;
                            }

                            OneOf<ArticleItemViewModel, ArticleGroup> articleItemAtDragPosition =
                                (OneOf<ArticleItemViewModel, ArticleGroup>)presenter.DataContext;

                            if (articleItemAtDragPosition.IsT1 || !isDragDropAllowed(articleItemAtDragPosition.AsT0, scene))
                            {
                                setPopupOpen(_lastArticleItemDraggedOver, false);
                                _lastArticleItemDraggedOver = null;
                                return;
                            }

                            _viewModel.AddSceneToArticleCommand.Execute(new AddSceneToArticleCommandParameter
                            {
                                Scene = scene,
                                ArticleItem = articleItemAtDragPosition.AsT0
                            });

                            setPopupOpen(button, true);
                            _lastArticleItemDraggedOver = button;
                        }
                        catch
                        {
                        }
                    }
                }
                // Runs after every scene drop once an organisation is loaded, including drops
                // outside the list and drops whose try block failed. It closes the remembered
                // popup, which after a successful drop is the one just opened on the target.
                if (_lastArticleItemDraggedOver != null)
                {
                    setPopupOpen(_lastArticleItemDraggedOver, false);
                }
            }
        }

        /// <summary>
        /// Returns a new point with the same coordinates. Both drag handlers pass every position
        /// through it.
        /// </summary>
        private Point translateDragPosition(Point p)
        {
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// Opens or closes the popup named Popup inside the given button. A button without such a
        /// popup is left unchanged.
        /// </summary>
        private void setPopupOpen(Button button, bool isOpen)
        {
            Popup popup = button.FindName("Popup") as Popup;
            if (popup == null) return;
            popup.IsOpen = isOpen;
        }

        private void articleList_PreviewInputDown(object sender, InputEventArgs e)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach) return;
            // A press on a drag icon starts a drag and is marked handled, so the item does not
            // also treat it as an ordinary press. Any other press passes through.
            if (checkForDragStart(e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Check if input is drag start contact
        /// </summary>
        /// <param name="inputEventArgs">Incoming arguments that should be checked</param>
        /// <returns>True if drag start contact. Otherwise false</returns>
        private bool checkForDragStart(InputEventArgs inputEventArgs)
        {
            // Searches upward from the hit element for an element named DragIcon, stopping at the
            // list. If one is found, the PackageItemViewModel behind the enclosing Button's
            // presenter supplies the package being dragged. It is drawn with the PackageIcon
            // geometry, a transparent fill and an opaque black outline.
            var hit = VisualTreeHelper.HitTest(_articleList, inputEventArgs.GetInputPosition(_articleList)).VisualHit as Visual;
            if (hit.GetParentByName<FrameworkElement>(_articleList, "DragIcon") != null)
            {
                var package = hit.GetParentByName<FrameworkElement>(_articleList, "Button").GetParentOfType<ContentPresenter>(_articleList).Content as PackageItemViewModel;
                
                var geometry = FindResource("PackageIcon") as Geometry;
                var brush = new SolidColorBrush(Noesis.Color.FromArgb(0, 0, 0, 0));
                var borderBrush = new SolidColorBrush(Noesis.Color.FromArgb(255, 0, 0, 0));
                Singleton<DragDropManager>.Instance.StartDrag(package.Package, brush, borderBrush, geometry, inputEventArgs);
                return true;
            }
            return false; 
        }

        private void articleList_TouchUp(object sender, TouchEventArgs e)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach) return;
            // Touch captures held by the list are released when a finger lifts, so a capture does
            // not outlast the touch.
            _articleList.ReleaseAllTouchCaptures();
        }

        private void onDragEnd(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach) return;
        }

        #endregion
    }
}
