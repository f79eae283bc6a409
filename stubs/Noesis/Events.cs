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
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class InputEventArgs : RoutedEventArgs
    {
        internal Point Position;
    }

    public class MouseButtonEventArgs : InputEventArgs
    {
        public MouseButtonEventArgs(Point position)
        {
            Position = position;
        }

        /// <summary>The position given to the constructor (there is no layout).</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class TouchEventArgs : InputEventArgs
    {
        public TouchEventArgs(Point position)
        {
            Position = position;
        }

        /// <summary>The position given to the constructor (there is no layout).</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }

    public delegate void TouchEventHandler(object sender, TouchEventArgs e);

    public class KeyEventArgs : InputEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum Key
    {
        None,
        Back,
        Tab,
        Enter,
        Escape,
        Space,
        Delete
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs()
        {
        }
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
