// Stand-in for NoesisGUI (not the real library): VisualTreeHelper over the stand-in's element tree
// (generated item containers included; a popup's child is not a visual child). There is no layout,
// so HitTest does not look for the element under the point: the pointer is over the element the
// latest mouse or touch event was raised on.
using System.Collections.Generic;

namespace Noesis
{
    public class HitTestResult
    {
        internal HitTestResult(DependencyObject visualHit)
        {
            VisualHit = visualHit;
        }

        public DependencyObject VisualHit { get; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            return reference?.ParentObject;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return children(reference).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return children(reference)[childIndex];
        }

        private static List<UIElement> children(DependencyObject reference)
        {
            return reference is UIElement element && !(reference is Popup) ? element.TreeChildren() : UIElement.ListOf(null);
        }

        /// <summary>VisualHit is the element the pointer is over when it lies under reference, else null.</summary>
        public static HitTestResult HitTest(Visual reference, Point point)
        {
            return new HitTestResult(IsUnder(UIElement.PointerOver, reference) ? UIElement.PointerOver : null);
        }

        /// <summary>Whether element is ancestor or lies under it.</summary>
        internal static bool IsUnder(DependencyObject element, DependencyObject ancestor)
        {
            for (DependencyObject current = element; current != null; current = current.ParentObject)
            {
                if (current == ancestor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
