/*
 * Shows the coach package list and handles drag and drop over it through the process-wide
 * DragDropManager. Dragging a Scene or Team over a single-type package opens that item's popup,
 * and dropping runs the item's AddScene or AddTeam command. Pressing a package's drag icon starts
 * a drag of its Package. Once that drag has moved more than 30 from its start point, the view asks
 * the host to navigate to "AnyView". Inside the browser, navigation toggles visibility between the
 * package list and an embedded PackageGroupView, and other view names go to the callback saved in
 * NavigateTo. Apart from resetting the drag start point, the drag and input handlers do nothing
 * unless the application type is Coach.
 */
using System;
using System.ComponentModel;
using CV;
using CV.MVVM;
using TELTALIA.Models;
using TELTALIA.ViewModels.Shared;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;

namespace TELTALIA.Views.Coach
{
    public class PackageBrowserView : UserControl, INavigationAware
    {
        private IUSerSettings _userSettings;
        private ItemsControl _packageList;
        /// <summary>
        /// Button of the package item whose popup is open during a drag. It is closed before
        /// another item's popup opens and when the pointer leaves the list.
        /// </summary>
        private Button _lastPackageItemDragedOver;
        private FrameworkElement _packagesContainer;
        private FrameworkElement _dragIconVisibilityPlaceholder;
        private ScrollViewer _scrollViewer;
        private PackageBrowserViewModel _viewModel;
        private PackageGroupView _packageGroupView;
        /// <summary>
        /// Host callback saved by NavigateTo. requestNavigationDelegate forwards views outside the
        /// browser to it, and a far-moved Package drag uses it.
        /// </summary>
        private Action<string, object[]> _requestNavigation;
        /// <summary>
        /// Point, relative to the package list, where a drag of a Package began. onDragEnd resets
        /// it to (0,0) on each drop.
        /// </summary>
        private Point _mousePosition;

        public PackageBrowserView()
        {
            // These handlers are attached before the XAML loads, so OnInitialized runs against the
            // loaded named elements.
            Initialized += OnInitialized;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this,
                "Assets/Manager/Views/Coach/PackageBrowserView.xaml");
        }

        public void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _userSettings = ServiceLocator.Instance.Container.GetService<IUSerSettings>();
            _viewModel = ServiceLocator.Instance?.Container?.GetService<PackageBrowserViewModel>();
            DataContext = _viewModel;

            _packageList = FindName("PackageList") as ItemsControl;
            _scrollViewer = FindName("ScrollViewer") as ScrollViewer;
            _packagesContainer = FindName("PackagesContainer") as FrameworkElement;
            _dragIconVisibilityPlaceholder =
                FindName("DragIconVisibilityPlaceholder") as FrameworkElement;
            _packageGroupView = FindName("PackageGroupView") as PackageGroupView;

            // Preview events let the drag-icon check see a press before the item's own controls
            // handle it.
            _packageList.PreviewTouchDown += packageList_PreviewTouchDown;
            _packageList.TouchUp += packageList_TouchUp;
            _packageList.PreviewMouseDown += packageList_PreviewMouseDown;
        }

        /// <summary>
        /// The drag handlers are on the process-wide singleton only while this view is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Singleton<DragDropManager>.Instance.OnDrag += onDragOver;
            Singleton<DragDropManager>.Instance.OnDragDrop += onDragDrop;


            // A second drop subscription. onDragEnd resets the drag start point on every drop,
            // independent of the application type.
            Singleton<DragDropManager>.Instance.OnDragDrop += onDragEnd;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Unloaded stay subscribed, so loading the view again re-attaches the drag
            // handlers.
            Initialized -= OnInitialized;
            Singleton<DragDropManager>.Instance.OnDrag -= onDragOver;
            Singleton<DragDropManager>.Instance.OnDragDrop -= onDragDrop;
            Singleton<DragDropManager>.Instance.OnDragDrop -= onDragEnd;
        }

        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _requestNavigation = navigateAway;

            // The view model and the group view receive requestNavigationDelegate instead of the
            // host callback, so "PackageBrowser" and "PackageGroup" requests are handled here.
            _viewModel.NavigateTo(requestNavigationDelegate, parameters);

            if (_packageGroupView.Visibility == Visibility.Visible)
                _packageGroupView.NavigateTo(requestNavigationDelegate, null);

            // The drag icon placeholder is visible only while the DragDropManager reports Package
            // as a registered type.
            if (Singleton<DragDropManager>.Instance.HasRegisteredType(typeof(Package)))
                _dragIconVisibilityPlaceholder.Visibility = Visibility.Visible;
            else
                _dragIconVisibilityPlaceholder.Visibility = Visibility.Collapsed;
        }

        public void RequestNavigateFrom(Action requestNavigation)
        {
            _viewModel.RequestNavigateFrom(requestNavigation);
        }

        public void NavigateFrom(Action navigationEnded)
        {
            _viewModel.NavigateFrom(navigationEnded);
        }

        private void requestNavigationDelegate(string viewName, params object[] args)
        {
            // Every request clears the selected group first, including requests forwarded to the
            // host.
            _viewModel.SelectedGroup = null;

            // For example, "Share" goes to the host, "PackageBrowser" reloads the list and shows
            // the container, and "PackageGroup" shows the group view and passes the arguments to
            // it.
            if (!viewName.Equals("PackageBrowser") && !viewName.Equals("PackageGroup"))
            {
                _requestNavigation(viewName, args);
                return;
            }

            if (viewName.Equals("PackageBrowser"))
            {
                _viewModel.UpdatePackageList();
                _packageGroupView.Visibility = Visibility.Collapsed;
                _packagesContainer.Visibility = Visibility.Visible;
            }

            if (viewName.Equals("PackageGroup"))
            {
                _packageGroupView.Visibility = Visibility.Visible;
                _packagesContainer.Visibility = Visibility.Collapsed;

                // The group view again receives this method, so its later requests, such as
                // "PackageBrowser" to return, come back here.
                _packageGroupView.NavigateTo(requestNavigationDelegate, args);
            }
        }

        private void onDragOver(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            if (data is Scene || data is Team)
            {
                // The bounds test uses the pointer position minus the scroll offset. For example,
                // a pointer at Y 250 with offset 100 gives 150, which is inside when ActualHeight
                // exceeds 150.
                Vector pos = translateDragPosition(getPosition(_packageList)) -
                             new Point { Y = _scrollViewer.VerticalOffset };

                if (pos.X < _packageList.ActualWidth && pos.X > 0 &&
                    pos.Y < _packageList.ActualHeight && pos.Y > 0)
                {
                    // The hit test uses the pointer position without the offset subtraction.
                    var result = VisualTreeHelper.HitTest(
                        _packageList,
                        translateDragPosition(getPosition(_packageList)));

                    if (result.VisualHit != null)
                    {
                        ContentPresenter packageItem = null;
                        DependencyObject currentItem = result.VisualHit;

                        // Walks up from the hit visual to the first ContentPresenter, which is an
                        // item container. The walk stops with packageItem null if it reaches the
                        // list itself first.
                        while (currentItem != null)
                        {
                            if (currentItem is ContentPresenter)
                            {
                                packageItem = currentItem as ContentPresenter;
                                break;
                            }

                            if (currentItem == _packageList)
                                break;

                            currentItem = VisualTreeHelper.GetParent(currentItem);
                        }

                        // Any exception in this block closes and forgets the open popup.
                        try
                        {
                            // The pointer is inside the list but not over an item, so the open
                            // popup closes while the field keeps its button.
                            if (packageItem == null)
                            {
                                if (_lastPackageItemDragedOver != null)
                                    setPopupOpen(_lastPackageItemDragedOver, false);

                                return;
                            }

                            // Looks up "Grid" in the namescope of the item's first visual child
                            // and treats it as the item's Button.
                            var button =
                                (VisualTreeHelper.GetChild(packageItem, 0) as FrameworkElement).
                                FindName("Grid") as Button;
                            if (button == null)
                            {
                                setPopupOpen(_lastPackageItemDragedOver, false);
                                _lastPackageItemDragedOver = null;
                                return;
                            }

                            var packageItemVm = packageItem.DataContext as PackageItemViewModel;
                            // Only Single packages get a highlight. Another package type closes
                            // the previous popup, while a non-PackageItemViewModel context falls
                            // through to the highlight.
                            if (packageItemVm != null && packageItemVm.Package.Type != PackageType.Single)
                            {
                                setPopupOpen(_lastPackageItemDragedOver, false);
                                _lastPackageItemDragedOver = null;
                                return;
                            }

                            if (_lastPackageItemDragedOver != null)
                                setPopupOpen(_lastPackageItemDragedOver, false);

                            // One popup is open at a time: the previous one is closed before this
                            // one opens.
                            setPopupOpen(button, true);
                            _lastPackageItemDragedOver = button;
                        }
                        catch
                        {
                            if (_lastPackageItemDragedOver != null)
                                setPopupOpen(_lastPackageItemDragedOver, false);

                            _lastPackageItemDragedOver = null;
                        }
                    }
                }
                else
                {
                    if (_lastPackageItemDragedOver != null)
                        setPopupOpen(_lastPackageItemDragedOver, false);

                    _lastPackageItemDragedOver = null;
                }
            }

            // A Package drag navigates away once NoesisHelper.Norm between the start point and the
            // current point exceeds 30. A value of 31 navigates, while 30 does not.
            if (data is Package)
            {
                float distanceMoved = NoesisHelper.Norm(
                    _mousePosition,
                    getPosition(_packageList));
                if (distanceMoved > 30)
                    _requestNavigation("AnyView", null);
            }
        }

        private void onDragDrop(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            // PackageItemViewModel data passes this check, but only Scene and Team data run a
            // command below.
            if (data is Scene || data is Team || data is PackageItemViewModel)
            {
                Point pos = translateDragPosition(getPosition(_packageList));
                if (pos.X < _packageList.ActualWidth && pos.X > 0 &&
                    pos.Y < _packageList.ActualHeight && pos.Y > 0)
                {
                    var result = VisualTreeHelper.HitTest(
                        _packageList,
                        translateDragPosition(getPosition(_packageList)));

                    if (result.VisualHit != null)
                    {
                        ContentPresenter packageItem = null;
                        DependencyObject currentItem = result.VisualHit;

                        while (currentItem != null)
                        {
                            if (currentItem is ContentPresenter)
                            {
                                packageItem = currentItem as ContentPresenter;
                                break;
                            }

                            if (currentItem == _packageList)
                                break;

                            currentItem = VisualTreeHelper.GetParent(currentItem);
                        }

                        try
                        {
                            // Returning here, or after a null button, also skips the popup close
                            // at the end of the method.
                            if (packageItem == null)
                                return;

                            var button =
                                (VisualTreeHelper.GetChild(packageItem, 0) as FrameworkElement).
                                FindName("Grid") as Button;

                            if (button == null)
                                return;

                            // A data context that is not a PackageItemViewModel makes the
                            // CanExecute calls throw. The empty catch absorbs this, and the final
                            // close still runs.
                            var packageItemVm = packageItem.DataContext as PackageItemViewModel;
                            if (data is Scene && packageItemVm.AddSceneCommand.CanExecute(data))
                                packageItemVm.AddSceneCommand.Execute(data);

                            if (data is Team && packageItemVm.AddTeamCommand.CanExecute(data))
                                packageItemVm.AddTeamCommand.Execute(data);

                            // The popup opened here is recorded, and the check after this block
                            // closes it again within the same call.
                            setPopupOpen(button, true);
                            _lastPackageItemDragedOver = button;
                        }
                        catch
                        {
                        }
                    }
                }

                if (_lastPackageItemDragedOver != null)
                    setPopupOpen(_lastPackageItemDragedOver, false);
            }
        }

        /// <summary>
        /// Returns a new Point with X and Y copied unchanged.
        /// </summary>
        private Point translateDragPosition(Point p)
        {
            return new Point
            {
                X = p.X,
                Y = p.Y
            };
        }

        private void setPopupOpen(Button button, bool isOpen)
        {
            // The popup is found by the name "Popup" in the button's namescope; if there is none,
            // nothing changes.
            var popup = button.FindName("Popup") as Popup;
            if (popup == null)
                return;

            popup.IsOpen = isOpen;
        }

        private void packageList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            if (checkForDragStart(e))
                e.Handled = true;
        }

        private void packageList_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            if (checkForDragStart(e))
                e.Handled = true;
        }

        /// <summary>
        /// Hit-tests the press point. If the hit visual lies under an element named "DragIcon"
        /// within the list, the method finds the enclosing "Button", its ContentPresenter and that
        /// item's view model, then starts a drag of its Package. It returns true so the press is
        /// marked handled, and it records the start point for the distance test in onDragOver.
        /// </summary>
        private bool checkForDragStart(InputEventArgs args)
        {
            Point p = args.GetInputPosition(_packageList);
            var result = VisualTreeHelper.HitTest(_packageList, p);

            var visual = result.VisualHit as Visual;

            if (visual.GetParentByName<FrameworkElement>(_packageList, "DragIcon") != null)
            {
                var button = visual.GetParentByName<FrameworkElement>(_packageList, "Button");
                var contentPresenter = button.GetParentOfType<ContentPresenter>(_packageList);
                var packageItemViewModel = contentPresenter.Content as PackageItemViewModel;
                var dragIcon = FindResource("PackageIcon") as Geometry;
                Singleton<DragDropManager>.Instance.StartDrag(
                    packageItemViewModel.Package,
                    new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)),
                    new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)),
                    dragIcon,
                    args);

                _mousePosition = args.GetInputPosition(_packageList);
                return true;
            }

            return false;
        }

        private void packageList_TouchUp(object sender, TouchEventArgs e)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            // Releases every touch capture on the list when a touch lifts.
            _packageList.ReleaseAllTouchCaptures();
        }

        private void onDragEnd(object data, Func<UIElement, Point> getPosition)
        {
            _mousePosition = new Point(0, 0);
        }
    }
}
