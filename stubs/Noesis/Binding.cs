// Stand-in for NoesisGUI (not the real library): {Binding Path} evaluated on read against the
// element's inherited DataContext (or the nearest ancestor of a type, for RelativeSource
// AncestorType), with write-back to the source for two-way properties, and the value conversions
// that bindings and the XAML loader use.
using System;
using System.Globalization;
using System.Reflection;

namespace Noesis
{
    internal sealed class BindingExpression
    {
        /// <summary>A dotted path of public properties; "" or "." is the DataContext itself.</summary>
        internal string Path = "";

        /// <summary>When set, the source is the nearest ancestor whose type (or a base type) has this name.</summary>
        internal string AncestorType;

        internal bool TryEvaluate(DependencyObject target, string property, out object value)
        {
            // A DataContext binding reads from the DataContext the element would inherit.
            value = AncestorType != null ? findAncestor(target.ParentObject)
                : property == nameof(FrameworkElement.DataContext) ? (target.ParentObject as FrameworkElement)?.DataContext
                : (target as FrameworkElement)?.DataContext;
            var segments = Path == "." ? new string[0] : Path.Split('.', StringSplitOptions.RemoveEmptyEntries);
            foreach (var segment in segments)
            {
                var member = value == null ? null : FindProperty(value.GetType(), segment.Trim());
                if (member == null || !member.CanRead)
                {
                    return false;
                }
                value = member.GetValue(value);
            }
            return value != null || segments.Length > 0;
        }

        /// <summary>Sets the source property the path ends at; false when there is none to set.</summary>
        internal bool TryWriteBack(DependencyObject target, object value)
        {
            var lastDot = Path.LastIndexOf('.');
            if (Path.Trim('.').Length == 0
                || !new BindingExpression { Path = lastDot < 0 ? "." : Path.Substring(0, lastDot), AncestorType = AncestorType }.TryEvaluate(target, "", out var owner)
                || owner == null)
            {
                return false;
            }
            var member = FindProperty(owner.GetType(), Path.Substring(lastDot + 1).Trim());
            if (member == null || !member.CanWrite || !ValueConverter.TryConvert(value, member.PropertyType, out var converted))
            {
                return false;
            }
            member.SetValue(owner, converted);
            return true;
        }

        private DependencyObject findAncestor(DependencyObject ancestor)
        {
            for (var type = ancestor?.GetType(); type != null; type = type.BaseType)
            {
                if (type.Name == AncestorType)
                {
                    return ancestor;
                }
            }
            return ancestor == null ? null : findAncestor(ancestor.ParentObject);
        }

        /// <summary>The most derived public instance property of that name (hidden ones are skipped).</summary>
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }
    }

    /// <summary>Conversions of bound, written and XAML text values to property types.</summary>
    internal static class ValueConverter
    {
        /// <summary>Text is read as XAML writes it: numbers, bool, enums, colors, geometries.</summary>
        internal static bool TryConvert(object value, Type targetType, out object result)
        {
            result = value;
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (value == null)
            {
                return !targetType.IsValueType || underlying != null;
            }
            targetType = underlying ?? targetType;
            if (targetType.IsInstanceOfType(value))
            {
                return true;
            }
            var text = (value as string)?.Trim();
            try
            {
                result = targetType == typeof(string) ? Convert.ToString(value, CultureInfo.InvariantCulture)
                    : text == null ? Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture)
                    : targetType.IsEnum ? Enum.Parse(targetType, text, true)
                    : targetType == typeof(Color) ? Color.Parse(text)
                    : targetType == typeof(Geometry) ? Geometry.Parse(text)
                    : Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                result = null;
                return false;
            }
        }
    }
}
