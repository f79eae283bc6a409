using System;
using Noesis;

namespace NoesisExtensions.Utilities
{
    /// <summary>
    /// One drag at a time (used through Singleton). Views listen for its start, its moves and its
    /// drop; a move or drop passes a function giving the pointer position relative to an element.
    /// Moves and drops need pointer moves, which no host here reports, so a drag only starts.
    /// </summary>
    public class DragDropManager
    {
        public event Action<object> OnDragStart;
        public event Action<object, Func<UIElement, Point>> OnDrag;
        public event Action<object, Func<UIElement, Point>> OnDragDrop;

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
        /// press or touch in args.
        /// </summary>
        public void StartDrag(object data, Brush fill, Brush stroke, Geometry icon, InputEventArgs args)
        {
            OnDragStart?.Invoke(data);
        }
    }
}
