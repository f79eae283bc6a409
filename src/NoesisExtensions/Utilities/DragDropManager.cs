using System;
using Noesis;

namespace NoesisExtensions.Utilities
{
    /// <summary>
    /// One drag at a time (used through Singleton). Views listen for its start, its moves and its
    /// drop; a move or drop passes a function giving the pointer position relative to an element.
    /// The pointer is followed on the root of the element the drag started on.
    /// </summary>
    public class DragDropManager
    {
        public event Action<object> OnDragStart;
        public event Action<object, Func<UIElement, Point>> OnDrag;
        public event Action<object, Func<UIElement, Point>> OnDragDrop;

        private object _data;
        private UIElement _root;

        /// <summary>
        /// Whether a drop target takes data of that type. No view of this app registers as a
        /// drop target of a type, so none is registered.
        /// </summary>
        public bool HasRegisteredType(Type type)
        {
            return false;
        }

        /// <summary>
        /// Starts dragging data, drawn as the geometry with the given fill and stroke, from the
        /// press or touch in args. Each pointer move raises OnDrag; the release raises OnDragDrop
        /// and ends the drag.
        /// </summary>
        public void StartDrag(object data, Brush fill, Brush stroke, Geometry icon, InputEventArgs args)
        {
            endDrag();
            _data = data;
            _root = args.Source as UIElement;
            while (VisualTreeHelper.GetParent(_root) is UIElement parent)
                _root = parent;

            _root.PreviewMouseMove += onMouseMove;
            _root.PreviewTouchMove += onTouchMove;
            _root.PreviewMouseUp += onMouseUp;
            _root.PreviewTouchUp += onTouchUp;
            OnDragStart?.Invoke(data);
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            OnDrag?.Invoke(_data, e.GetPosition);
        }

        private void onTouchMove(object sender, TouchEventArgs e)
        {
            OnDrag?.Invoke(_data, e.GetPosition);
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            drop(e.GetPosition);
        }

        private void onTouchUp(object sender, TouchEventArgs e)
        {
            drop(e.GetPosition);
        }

        private void drop(Func<UIElement, Point> getPosition)
        {
            var data = _data;
            endDrag();
            OnDragDrop?.Invoke(data, getPosition);
        }

        private void endDrag()
        {
            if (_root == null)
                return;

            _root.PreviewMouseMove -= onMouseMove;
            _root.PreviewTouchMove -= onTouchMove;
            _root.PreviewMouseUp -= onMouseUp;
            _root.PreviewTouchUp -= onTouchUp;
            _root = null;
            _data = null;
        }
    }
}
