// Stand-in for NoesisGUI (not the real library): event arguments and handler delegates of the
// element tree. Noesis has its own EventArgs and EventHandler, distinct from System's.
namespace Noesis
{
    public class EventArgs
    {
    }

    public delegate void EventHandler(object sender, EventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        /// <summary>Once set, handlers further along the route are not called.</summary>
        public bool Handled { get; set; }

        /// <summary>The element the event was raised on.</summary>
        public object Source { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class InputEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// There is no layout: the pointer is over the element the event was raised on, so a
        /// point inside relativeTo (its centre) when that element is relativeTo or lies under it,
        /// and a point outside it otherwise.
        /// </summary>
        internal Point PositionIn(UIElement relativeTo)
        {
            var element = (FrameworkElement)relativeTo;
            return VisualTreeHelper.IsUnder(Source as DependencyObject, relativeTo)
                ? new Point(element.ActualWidth / 2, element.ActualHeight / 2)
                : new Point(-1, -1);
        }
    }

    public class MouseEventArgs : InputEventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            return PositionIn(relativeTo);
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class TouchEventArgs : InputEventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            return PositionIn(relativeTo);
        }
    }

    public delegate void TouchEventHandler(object sender, TouchEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ScrollChangedEventArgs : RoutedEventArgs
    {
        internal ScrollChangedEventArgs(float verticalOffset)
        {
            VerticalOffset = verticalOffset;
        }

        public float VerticalOffset { get; }
    }

    public delegate void ScrollChangedEventHandler(object sender, ScrollChangedEventArgs e);
}
