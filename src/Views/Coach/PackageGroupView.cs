/*
 * Shows the packages of one group in the coach application and serves as a drop target and drag
 * source for them. OnInitialized resolves the view model, user settings and window presenter from
 * the service locator, then wires the close button and the press handlers. NavigateTo must run
 * before the close button or any navigation is used, because it stores the outer navigator. While
 * the view is loaded it listens to the shared DragDropManager. Dragging a Scene or Team over a
 * list item opens that item's popup, dropping a Scene on an item runs the item's AddSceneCommand,
 * and pressing an item's drag icon starts dragging its Package.
 */
using System;
using CV;
using CV.MVVM;
using CV.UI.UserControls;
using TELTALIA.Models;
using TELTALIA.ViewModels;
using TELTALIA.ViewModels.Coach;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;
using UnityEngine;
using Visual = Noesis.Visual;
using EventArgs = Noesis.EventArgs;
using GUI = Noesis.GUI;

namespace TELTALIA.Views.Coach
{
    public class PackageGroupView : UserControl, INavigationAware
    {
        private IUSerSettings _userSettings;
        private PackageGroupViewModel _viewModel;
        private Button _closeButton;
        private FrameworkElement _dragIconVisibilityPlaceholder;
        private ItemsControl _packageList;
        /// <summary>
        /// Button of the list item whose popup the drag handlers last opened, or null. The handlers
        /// close this popup before opening another, so they track one popup at a time.
        /// </summary>
        private Button _lastPackageItemDragedOver;
        /// <summary>
        /// Outer navigator passed to NavigateTo and null until then. The close button and every
        /// view name other than AddPackageToGroup depend on NavigateTo having run.
        /// </summary>
        private Action<string, object[]> _requestNavigation;
        /// <summary>
        /// Created once in OnInitialized and reused each time the add-package window is opened.
        /// </summary>
        private AddPackageToGroupWindow _addPackageToGroupWindow;
        private IWindowContentPresenter _widowContentPresenter;

        public PackageGroupView()
        {
            this.Initialized += this.OnInitialized;
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            GUI.LoadComponent(this, "Assets/Manager/Views/Coach/PackageGroupView.xaml");
        }

        /// <summary>
        /// Runs after the XAML is loaded. The named elements are required, because the results of
        /// the FindName casts are dereferenced directly.
        /// </summary>
        public void OnInitialized(object sender, EventArgs args)
        {
            _widowContentPresenter = ServiceLocator.Instance.Container.GetService<IWindowContentPresenter>();
            _viewModel = ServiceLocator.Instance?.Container?.GetService<PackageGroupViewModel>();
            _userSettings = ServiceLocator.Instance.Container.GetService<IUSerSettings>();

            this.DataContext = _viewModel;

            _closeButton = FindName("CloseButton") as Button;
            _packageList = FindName("PackageList") as ItemsControl;
            _dragIconVisibilityPlaceholder = FindName("DragIconVisibilityPlaceholder") as FrameworkElement;

            //Button Events
            _closeButton.Click += (object sender, RoutedEventArgs e) => { _requestNavigation("PackageBrowser", null); };

            _addPackageToGroupWindow = new AddPackageToGroupWindow();

            // Touch and mouse presses both go through the same preview handler, so a drag can
            // start before the press reaches the list's items.
            _packageList.PreviewTouchDown += packageList_PreviewInputDown;
            _packageList.PreviewMouseDown += packageList_PreviewInputDown;
        }

        /// <summary>
        /// The drag handlers are on the process-wide singleton only while this view is loaded. They
        /// also return early when the view is not visible.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Singleton<DragDropManager>.Instance.OnDrag += onDragOver;
            Singleton<DragDropManager>.Instance.OnDragDrop += onDragDrop;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Initialized -= this.OnInitialized;
            Singleton<DragDropManager>.Instance.OnDrag -= onDragOver;
            Singleton<DragDropManager>.Instance.OnDragDrop -= onDragDrop;
        }

        /// <summary>
        /// Gives the view model navigateToView instead of the outer navigator, so the add-package
        /// window is handled here and every other name still goes outward. The placeholder is
        /// collapsed when the DragDropManager has a registration for the Package type and shown
        /// otherwise, and this is checked again on each navigation.
        /// </summary>
        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            _viewModel.NavigateTo(navigateToView, parameters);

            if (Singleton<DragDropManager>.Instance.HasRegisteredType(typeof(Package)))
            {
                _dragIconVisibilityPlaceholder.Visibility = Visibility.Collapsed;
            }
            else
            {
                _dragIconVisibilityPlaceholder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Defers to the view model, which decides when the callback runs.
        /// </summary>
        public void RequestNavigateFrom(Action requestNavigation)
        {
            _viewModel.RequestNavigateFrom(requestNavigation);
        }

        /// <summary>
        /// Defers to the view model, which decides when navigationEnded is called.
        /// </summary>
        public void NavigateFrom(Action navigationEnded)
        {
            _viewModel.NavigateFrom(navigationEnded);
        }

        /// <summary>
        /// For AddPackageToGroup, opens the add-package window in the presenter, then navigates it
        /// with a callback. When the window requests any navigation, that callback navigates the
        /// window away and closes the presenter once this finishes; the name the window requests is
        /// ignored. PackageBrowser and all other names are forwarded unchanged to the outer
        /// navigator.
        /// </summary>
        private void navigateToView(string viewName, object[] args)
        {
            if (viewName.Equals("AddPackageToGroup"))
            {
                _widowContentPresenter.Open(_addPackageToGroupWindow);

                _addPackageToGroupWindow.NavigateTo
                (
                    (string viewNAme, object[] args) =>
                    {
                        _addPackageToGroupWindow.NavigateFrom(() => { _widowContentPresenter.Close(); });
                    }, args
                );
            }
            else if (viewName.Equals("PackageBrowser"))
            {
                _requestNavigation(viewName, args);
            }
            else _requestNavigation(viewName, args);
        }

        /// <summary>
        /// Runs for every drag movement the shared manager reports, but acts only in the coach
        /// application, while the view is visible and for Scene or Team payloads. It tracks the
        /// list item under the pointer and keeps that item's popup open while its package is of
        /// type Single.
        /// </summary>
        private void onDragOver(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            if (!IsVisible)
                return;

            if (data is Scene || data is Team)
            {
                Point point = translateDragPosition(getPosition(_packageList));
                // The bounds are strict. With ActualWidth 300, X = 300 or X = 0 counts as outside,
                // and the else branch closes and clears any tracked popup.
                if (point.X < _packageList.ActualWidth && point.X > 0 && point.Y < _packageList.ActualHeight && point.Y > 0)
                {
                    HitTestResult hitTestResult = VisualTreeHelper.HitTest(_packageList, translateDragPosition(getPosition(_packageList)));
                    DependencyObject d = hitTestResult.VisualHit;
                    if (d != null)
                    {
                        ContentPresenter contentPresenter = null;
                        // Walks up from the hit element until it reaches a ContentPresenter, taken
                        // as the item container, or the list itself. Reaching the list first
                        // leaves contentPresenter null.
                        while (d != null)
                        {
                            if (d is ContentPresenter)
                            {
                                contentPresenter = d as ContentPresenter;
                                break;
                            }

                            if (d == _packageList)
                                break;

                            d = VisualTreeHelper.GetParent(d);
                        }

                        // Any exception from the lookups below closes the tracked popup and clears
                        // the reference, so a failed movement leaves no tracked popup open.
                        try
                        {
                            // The pointer is over the list but not over an item: the tracked popup
                            // is closed, but the reference is kept.
                            if (contentPresenter == null)
                            {
                                if (_lastPackageItemDragedOver != null)
                                    setPopupOpen(_lastPackageItemDragedOver, false);
                                return;
                            }

                            var container = VisualTreeHelper.GetChild(contentPresenter, 0) as FrameworkElement;
                            // The item template's button is looked up by the name Grid, and that
                            // button holds the named Popup that setPopupOpen toggles.
                            var button = container.FindName("Grid") as Button;

                            if (button == null)
                            {
                                setPopupOpen(_lastPackageItemDragedOver, false);
                                _lastPackageItemDragedOver = null;
                                return;
                            }
                            var packageInList = contentPresenter.DataContext as PackageInGroupViewModel;
                            if (packageInList != null)
                            {
                                // Only packages of type Single get a popup. Any other type closes
                                // the tracked popup and clears the reference.
                                if (packageInList.Package.Type != PackageType.Single)
                                {
                                    setPopupOpen(_lastPackageItemDragedOver, false);
                                    _lastPackageItemDragedOver = null;
                                    return;
                                }
                            }
                            // Closing before opening leaves one popup open as the pointer moves
                            // between items. Moving within the same item closes and reopens the
                            // same popup.
                            if (_lastPackageItemDragedOver != null)
                                setPopupOpen(_lastPackageItemDragedOver, false);
                            // When the button exists but its DataContext is not a
                            // PackageInGroupViewModel, no popup opens and the previous reference
                            // is kept.
                            if (packageInList != null)
                            {
                                setPopupOpen(button, true);
                                _lastPackageItemDragedOver = button;
                            }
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
        }

        /// <summary>
        /// Uses the same filtering, bounds check and hit-test walk as onDragOver, but runs on
        /// release. A Scene dropped on an item runs that item's AddSceneCommand when CanExecute
        /// allows it. A Team drop only touches the popup. The package type is not checked here; the
        /// command's CanExecute decides. Exceptions are written to the Unity log instead of being
        /// rethrown.
        /// </summary>
        private void onDragDrop(object data, Func<UIElement, Point> getPosition)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            if (!IsVisible)
                return;

            if (data is Scene || data is Team)
            {
                Point point = translateDragPosition(getPosition(_packageList));
                if (point.X < _packageList.ActualWidth && point.X > 0 && point.Y < _packageList.ActualHeight && point.Y > 0)
                {
                    HitTestResult hitTestResult = VisualTreeHelper.HitTest(_packageList, translateDragPosition(getPosition(_packageList)));
                    DependencyObject d = hitTestResult.VisualHit;
                    if (d != null)
                    {
                        ContentPresenter contentPresenter = null;
                        while (d != null)
                        {
                            if (d is ContentPresenter)
                            {
                                contentPresenter = d as ContentPresenter;
                                break;
                            }

                            if (d == _packageList)
                                break;

                            d = VisualTreeHelper.GetParent(d);
                        }

                        try
                        {
                            if (contentPresenter == null)
                            {
                                return;
                            }

                            var container = VisualTreeHelper.GetChild(contentPresenter, 0) as FrameworkElement;
                            var button = container.FindName("Grid") as Button;

                            if (button == null)
                            {
                                return;
                            }

                            var packageInList = contentPresenter.DataContext as PackageInGroupViewModel;
                            if (data is Scene)
                            {
                                if (packageInList.AddSceneCommand.CanExecute(data))
                                    packageInList.AddSceneCommand.Execute(data);
                            }

                            // The popup opened here is closed again by the check after the block,
                            // because _lastPackageItemDragedOver now points to this button. The
                            // drop therefore ends with no popup open from this view.
                            setPopupOpen(button, true);
                            _lastPackageItemDragedOver = button;
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e.Message);
                            Debug.Log(e.StackTrace);
                        }
                    }
                }
                // Runs for every Scene or Team drop while the view is visible, including drops
                // outside the list. It closes the tracked popup without clearing the reference.
                if (_lastPackageItemDragedOver != null)
                    setPopupOpen(_lastPackageItemDragedOver, false);
            }
        }

        /// <summary>
        /// Returns a new Point with the same coordinates, so both drag handlers use the position
        /// exactly as getPosition reports it relative to the list.
        /// </summary>
        private Point translateDragPosition(Point p)
        {
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// Does nothing when the button has no element named Popup.
        /// </summary>
        private void setPopupOpen(Button button, bool isOpen)
        {
            var popup = button.FindName("Popup") as Popup;
            if (popup == null)
                return;
            popup.IsOpen = isOpen;
        }

        /// <summary>
        /// Marking the preview event handled when a drag starts keeps the press from being
        /// processed further by the item under it.
        /// </summary>
        private void packageList_PreviewInputDown(object sender, InputEventArgs e)
        {
            if (_userSettings.ApplicationType != ApplicationType.Coach)
                return;

            if (checkForDragStart(e))
                e.Handled = true;
        }

        /// <summary>
        /// Hit-tests at the press position and looks below the list for an ancestor named DragIcon;
        /// only presses on that icon start a drag. The enclosing element named Button leads to the
        /// item's ContentPresenter, whose Content supplies the Package. That Package goes to the
        /// DragDropManager together with two brushes and the PackageIcon geometry resource.
        /// </summary>
        private bool checkForDragStart(InputEventArgs args)
        {
            var hitTestResult = VisualTreeHelper.HitTest(_packageList, args.GetInputPosition(_packageList));
            Visual visual = hitTestResult.VisualHit as Visual;
            var dragIcon = visual.GetParentByName<FrameworkElement>(_packageList, "DragIcon");
            if (dragIcon != null)
            {
                FrameworkElement button = visual.GetParentByName<FrameworkElement>(_packageList, "Button");
                PackageInGroupViewModel packageInGroup = button.GetParentOfType<ContentPresenter>(_packageList).Content as PackageInGroupViewModel;
                Geometry packageIconDrawing = FindResource("PackageIcon") as Geometry;

                Singleton<DragDropManager>.Instance.StartDrag(packageInGroup.Package, new SolidColorBrush(ColorFactory.FromRgba(0, 0, 0, 0)), new SolidColorBrush(ColorFactory.FromRgba(0, 0, 0, 1)), packageIconDrawing, args);

                return true;
            }
            else return false;
        }
    }
}
