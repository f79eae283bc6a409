// Stand-in for NoesisGUI (not the real library): DependencyObject, the base of the element tree.
// Properties of the stand-in's elements live in a small store holding, per property, a value or
// a {Binding} that is evaluated whenever the property is read.
using System.Collections.Generic;

namespace Noesis
{
    public abstract class DependencyObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The element this one hangs under (logical and visual at once).</summary>
        internal DependencyObject ParentObject;

        internal bool HasValue(string name)
        {
            return _values.ContainsKey(name);
        }

        internal T GetValue<T>(string name, T defaultValue)
        {
            if (!_values.TryGetValue(name, out var value))
            {
                return defaultValue;
            }
            if (value is BindingExpression binding)
            {
                return binding.TryEvaluate(this, name, out var bound) && ValueConverter.TryConvert(bound, typeof(T), out var converted)
                    ? (T)converted
                    : defaultValue;
            }
            return (T)value;
        }

        /// <summary>
        /// Sets a value. On a property that binds two-way (twoWay), a binding writes the value to
        /// its source instead when it can; otherwise the value replaces the binding.
        /// </summary>
        internal void SetValue<T>(string name, T value, bool twoWay = false)
        {
            if (twoWay && _values.TryGetValue(name, out var old) && old is BindingExpression binding && binding.TryWriteBack(this, value))
            {
                return;
            }
            _values[name] = value;
        }

        internal void SetBinding(string name, BindingExpression binding)
        {
            _values[name] = binding;
        }
    }
}
