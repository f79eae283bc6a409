using System;
using Noesis;

namespace NoesisExtensions.Utilities
{
    /// <summary>
    /// Look-ups over the visual tree. A search upwards stops at stopAt, which is not examined.
    /// </summary>
    public static class VisualTreeUtilityMethods
    {
        /// <summary>The resource of that key in the element's resources or those of its descendants.</summary>
        public static T FindResourceInChildren<T>(this FrameworkElement element, string key) where T : class
        {
            if (element.Resources.Contains(key))
            {
                return element.Resources[key] as T;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                var found = child == null ? null : child.FindResourceInChildren<T>(key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The visual itself or the nearest parent named name.</summary>
        public static T GetParentByName<T>(this Visual visual, Visual stopAt, string name) where T : FrameworkElement
        {
            for (DependencyObject current = visual; current != null && current != stopAt; current = VisualTreeHelper.GetParent(current))
            {
                if (current is T element && element.Name == name)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>The element itself or the nearest parent of type T.</summary>
        public static T GetParentOfType<T>(this FrameworkElement element, Visual stopAt) where T : class
        {
            for (DependencyObject current = element; current != null && current != stopAt; current = VisualTreeHelper.GetParent(current))
            {
                if (current is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The first descendant (depth first) of that type, or null.</summary>
        public static Visual GetDescendantByType(this Visual element, Type type)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as Visual;
                if (child == null)
                {
                    continue;
                }
                if (type.IsInstanceOfType(child))
                {
                    return child;
                }
                var found = child.GetDescendantByType(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Where a mouse press or touch happened, relative to relativeTo.</summary>
        public static Point GetInputPosition(this InputEventArgs args, UIElement relativeTo)
        {
            if (args is MouseButtonEventArgs mouse)
            {
                return mouse.GetPosition(relativeTo);
            }
            if (args is TouchEventArgs touch)
            {
                return touch.GetPosition(relativeTo);
            }
            return new Point(0, 0);
        }
    }
}
