// Stand-in for NoesisGUI (not the real library): Visual, UIElement and FrameworkElement - the
// element tree with names (FindName over the nearest name scope), resources (FindResource up the
// tree), inherited DataContext, visibility, sizes without a layout engine (ActualWidth is Width,
// 100 when unset, 0 when not shown), and the lifetime and input events: the tree raises the
// lifetime ones, a public Raise... method each input one. A mouse or touch event raised on an
// element puts the pointer over it (see InputEventArgs and VisualTreeHelper.HitTest).
using System;
using System.Collections.Generic;

namespace Noesis
{
    public abstract class Visual : DependencyObject
    {
        internal Visual()
        {
        }
    }

    public class UIElement : Visual
    {
        public Visibility Visibility
        {
            get { return GetValue(nameof(Visibility), Visibility.Visible); }
            set { SetValue(nameof(Visibility), value); }
        }

        /// <summary>True when this element and all its parents are Visible and no popup above is closed.</summary>
        public bool IsVisible
        {
            get
            {
                for (DependencyObject current = this; current != null; current = current.ParentObject)
                {
                    if ((current is UIElement element && element.Visibility != Visibility.Visible)
                        || (current.ParentObject is Popup popup && !popup.IsOpen))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Geometry Clip
        {
            get { return GetValue<Geometry>(nameof(Clip), null); }
            set { SetValue(nameof(Clip), value); }
        }

        public event MouseButtonEventHandler PreviewMouseDown;

        public event TouchEventHandler PreviewTouchDown;

        public event TouchEventHandler TouchUp;

        public event MouseEventHandler PreviewMouseMove;

        public event MouseButtonEventHandler PreviewMouseUp;

        public event TouchEventHandler PreviewTouchMove;

        public event TouchEventHandler PreviewTouchUp;

        /// <summary>The element the latest mouse or touch event was raised on.</summary>
        internal static UIElement PointerOver;

        /// <summary>There is no touch capture in the stand-in, so there is nothing to release.</summary>
        public void ReleaseAllTouchCaptures()
        {
        }

        /// <summary>A mouse press on this element: PreviewMouseDown tunnels from the root down to it.</summary>
        public void RaisePreviewMouseDown(MouseButtonEventArgs e)
        {
            raise(e, element => element.PreviewMouseDown?.Invoke(element, e));
        }

        /// <summary>A touch down on this element: PreviewTouchDown tunnels from the root down to it.</summary>
        public void RaisePreviewTouchDown(TouchEventArgs e)
        {
            raise(e, element => element.PreviewTouchDown?.Invoke(element, e));
        }

        /// <summary>The pointer moved over this element: PreviewMouseMove tunnels from the root down to it.</summary>
        public void RaisePreviewMouseMove(MouseEventArgs e)
        {
            raise(e, element => element.PreviewMouseMove?.Invoke(element, e));
        }

        /// <summary>A mouse release over this element: PreviewMouseUp tunnels from the root down to it.</summary>
        public void RaisePreviewMouseUp(MouseButtonEventArgs e)
        {
            raise(e, element => element.PreviewMouseUp?.Invoke(element, e));
        }

        /// <summary>A touch moved over this element: PreviewTouchMove tunnels from the root down to it.</summary>
        public void RaisePreviewTouchMove(TouchEventArgs e)
        {
            raise(e, element => element.PreviewTouchMove?.Invoke(element, e));
        }

        /// <summary>A touch up over this element: PreviewTouchUp tunnels from the root down to it.</summary>
        public void RaisePreviewTouchUp(TouchEventArgs e)
        {
            raise(e, element => element.PreviewTouchUp?.Invoke(element, e));
        }

        /// <summary>Tunnels e from the root down to this element, until a handler marks it handled.</summary>
        private void raise(RoutedEventArgs e, Action<UIElement> invoke)
        {
            e.Source = this;
            if (e is MouseEventArgs || e is TouchEventArgs)
            {
                PointerOver = this;
            }
            var route = new List<UIElement>();
            for (DependencyObject current = this; current != null; current = current.ParentObject)
            {
                if (current is UIElement element)
                {
                    route.Add(element);
                }
            }
            route.Reverse();
            foreach (var element in route)
            {
                invoke(element);
                if (e.Handled)
                {
                    return;
                }
            }
        }

        /// <summary>The elements hanging under this one (a popup's child included).</summary>
        internal virtual List<UIElement> TreeChildren()
        {
            return ListOf(null);
        }

        /// <summary>A list of the child, empty when it is null.</summary>
        internal static List<UIElement> ListOf(UIElement child)
        {
            return child == null ? new List<UIElement>() : new List<UIElement> { child };
        }

        /// <summary>
        /// Takes the old child (when it hangs there) out of parent, raising Unloaded on it, and
        /// hangs the new one under parent, raising Loaded on it when parent is loaded.
        /// </summary>
        internal static void ReplaceChild(UIElement parent, UIElement old, UIElement now)
        {
            if (old != null && old != now && old.ParentObject == parent)
            {
                old.ParentObject = null;
                FrameworkElement.RaiseLoadedTree(old, false);
            }
            if (now != null)
            {
                now.ParentObject = parent;
                if (parent is FrameworkElement parentElement && parentElement.IsLoaded)
                {
                    FrameworkElement.RaiseLoadedTree(now, true);
                }
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private ResourceDictionary _resources;

        /// <summary>Set on the root of a loaded XAML file or item template instance.</summary>
        internal Dictionary<string, object> OwnNameScope;

        internal bool IsLoaded;

        internal bool IsInitialized;

        public string Name
        {
            get { return GetValue<string>(nameof(Name), null); }
            set { SetValue(nameof(Name), value); }
        }

        /// <summary>This element's own DataContext, or else the one of its parent.</summary>
        public object DataContext
        {
            get
            {
                return HasValue(nameof(DataContext))
                    ? GetValue<object>(nameof(DataContext), null)
                    : (ParentObject as FrameworkElement)?.DataContext;
            }
            set { SetValue(nameof(DataContext), value); }
        }

        public Thickness Margin
        {
            get { return GetValue(nameof(Margin), default(Thickness)); }
            set { SetValue(nameof(Margin), value); }
        }

        /// <summary>NaN (the default) means no explicit width.</summary>
        public float Width
        {
            get { return GetValue(nameof(Width), float.NaN); }
            set { SetValue(nameof(Width), value); }
        }

        /// <summary>NaN (the default) means no explicit height.</summary>
        public float Height
        {
            get { return GetValue(nameof(Height), float.NaN); }
            set { SetValue(nameof(Height), value); }
        }

        /// <summary>There is no layout: 0 when not shown, else Width, or 100 when it is not set.</summary>
        public float ActualWidth => !IsVisible ? 0f : float.IsNaN(Width) ? 100f : Width;

        /// <summary>There is no layout: 0 when not shown, else Height, or 100 when it is not set.</summary>
        public float ActualHeight => !IsVisible ? 0f : float.IsNaN(Height) ? 100f : Height;

        public ResourceDictionary Resources => _resources ?? (_resources = new ResourceDictionary());

        public event EventHandler Initialized;

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        public event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// The element of that name in the nearest name scope: the one of the XAML file (or item
        /// template) this element came from; null when there is none.
        /// </summary>
        public object FindName(string name)
        {
            for (DependencyObject current = this; current != null; current = current.ParentObject)
            {
                if (current is FrameworkElement element && element.OwnNameScope != null)
                {
                    return name != null && element.OwnNameScope.TryGetValue(name, out var found) ? found : null;
                }
            }
            return null;
        }

        /// <summary>Looks the key up in this element's resources, then its parents' up to the root; null when missing.</summary>
        public object FindResource(object key)
        {
            for (DependencyObject current = this; current != null; current = current.ParentObject)
            {
                if (current is FrameworkElement element && element._resources != null && element._resources.Contains(key))
                {
                    return element._resources[key];
                }
            }
            return null;
        }

        /// <summary>Raises Initialized (the XAML loader does it once for every element it builds).</summary>
        internal void RaiseInitialized()
        {
            IsInitialized = true;
            Initialized?.Invoke(this, new EventArgs());
        }

        /// <summary>Raises Loaded on this element (the tree raises it on loading and on attaching).</summary>
        internal void RaiseLoaded()
        {
            IsLoaded = true;
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>Raises Unloaded on this element (the tree raises it when the element is taken out).</summary>
        internal void RaiseUnloaded()
        {
            IsLoaded = false;
            Unloaded?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>Raises Loaded (or Unloaded), parents first, on every element of the subtree not in that state yet.</summary>
        internal static void RaiseLoadedTree(UIElement root, bool loaded)
        {
            if (root is FrameworkElement element && element.IsLoaded != loaded)
            {
                if (loaded)
                {
                    element.RaiseLoaded();
                }
                else
                {
                    element.RaiseUnloaded();
                }
            }
            foreach (var child in root.TreeChildren())
            {
                RaiseLoadedTree(child, loaded);
            }
        }
    }
}
