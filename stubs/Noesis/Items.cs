// Stand-in for NoesisGUI (not the real library): panels, decorators and items controls. An items
// control shows a ScrollViewer around a VirtualizingStackPanel holding one generated
// ContentPresenter per item (Content and DataContext = the item, child = an ItemTemplate
// instance), generated again when the panel's children are read after the items changed.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Noesis
{
    /// <summary>A panel's children; adding hangs the child under the panel, removing takes it out.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item ?? throw new System.ArgumentNullException(nameof(item)));
            UIElement.ReplaceChild(_owner, null, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            UIElement.ReplaceChild(_owner, old, null);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            old.ForEach(child => UIElement.ReplaceChild(_owner, child, null));
        }

        /// <summary>Holds exactly these elements: the dropped ones are taken out, only the new ones attached.</summary>
        internal void ResetTo(List<UIElement> elements)
        {
            var old = this.ToList();
            Items.Clear();
            old.Except(elements).ToList().ForEach(child => UIElement.ReplaceChild(_owner, child, null));
            foreach (var child in elements)
            {
                Items.Add(child);
                if (!old.Contains(child))
                {
                    UIElement.ReplaceChild(_owner, null, child);
                }
            }
        }
    }

    public abstract class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        /// <summary>Set when this panel holds the generated items of an ItemsControl.</summary>
        internal ItemsControl ItemsOwner;

        protected Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get
            {
                ItemsOwner?.EnsureContainers(_children);
                return _children;
            }
        }

        public Brush Background
        {
            get { return GetValue<Brush>(nameof(Background), null); }
            set { SetValue(nameof(Background), value); }
        }

        internal override List<UIElement> TreeChildren()
        {
            return Children.ToList();
        }
    }

    public class Grid : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class VirtualizingStackPanel : Panel
    {
        /// <summary>The ScrollViewer this panel scrolls in: the nearest one above it.</summary>
        public ScrollViewer ScrollOwner
        {
            get
            {
                var current = ParentObject;
                while (current != null && !(current is ScrollViewer))
                {
                    current = current.ParentObject;
                }
                return current as ScrollViewer;
            }
        }
    }

    public class Decorator : FrameworkElement
    {
        public UIElement Child
        {
            get { return GetValue<UIElement>(nameof(Child), null); }
            set
            {
                var old = Child;
                SetValue(nameof(Child), value);
                ReplaceChild(this, old, value);
            }
        }

        internal override List<UIElement> TreeChildren()
        {
            return ListOf(Child);
        }
    }

    public class Border : Decorator
    {
        public Brush Background
        {
            get { return GetValue<Brush>(nameof(Background), null); }
            set { SetValue(nameof(Background), value); }
        }
    }

    public class ItemsControl : Control
    {
        private ScrollViewer _scrollViewer;
        private List<object> _generatedFor = new List<object>();
        private bool _generating;

        public IEnumerable ItemsSource
        {
            get { return GetValue<IEnumerable>(nameof(ItemsSource), null); }
            set { SetValue(nameof(ItemsSource), value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return GetValue<DataTemplate>(nameof(ItemTemplate), null); }
            set { SetValue(nameof(ItemTemplate), value); }
        }

        /// <summary>The items shown now: those of ItemsSource, none when it is not set.</summary>
        internal List<object> CurrentItems()
        {
            return (ItemsSource ?? new object[0]).Cast<object>().ToList();
        }

        internal override List<UIElement> TreeChildren()
        {
            if (_scrollViewer == null)
            {
                _scrollViewer = new ScrollViewer { Content = new VirtualizingStackPanel { ItemsOwner = this } };
                ReplaceChild(this, null, _scrollViewer);
            }
            return ListOf(_scrollViewer);
        }

        /// <summary>Brings the item containers in line with the current items, keeping those of items still there.</summary>
        internal void EnsureContainers(UIElementCollection containers)
        {
            var items = CurrentItems();
            if (_generating || items.SequenceEqual(_generatedFor))
            {
                return;
            }
            _generating = true;
            try
            {
                var oldItems = new List<object>(_generatedFor);
                var oldContainers = containers.ToList();
                var newContainers = new List<UIElement>();
                foreach (var item in items)
                {
                    var index = oldItems.FindIndex(old => Equals(old, item));
                    if (index >= 0)
                    {
                        newContainers.Add(oldContainers[index]);
                        oldItems.RemoveAt(index);
                        oldContainers.RemoveAt(index);
                    }
                    else
                    {
                        newContainers.Add(createContainer(item));
                    }
                }
                containers.ResetTo(newContainers);
                _generatedFor = items;
            }
            finally
            {
                _generating = false;
            }
        }

        private ContentPresenter createContainer(object item)
        {
            var presenter = new ContentPresenter { Content = item, DataContext = item };
            presenter.ParentObject = this;
            presenter.TemplateChild = ItemTemplate?.Build(presenter);
            presenter.ParentObject = null;
            ReplaceChild(presenter, null, presenter.TemplateChild);
            return presenter;
        }
    }

    public abstract class Selector : ItemsControl
    {
        /// <summary>Two-way when bound; setting it to null clears the selection.</summary>
        public object SelectedItem
        {
            get { return GetValue<object>(nameof(SelectedItem), null); }
            set { SetValue(nameof(SelectedItem), value, twoWay: true); }
        }

        /// <summary>The index of SelectedItem in the items, -1 when none; an index out of range selects nothing.</summary>
        public int SelectedIndex
        {
            get { return CurrentItems().IndexOf(SelectedItem); }
            set
            {
                var items = CurrentItems();
                SelectedItem = value >= 0 && value < items.Count ? items[value] : null;
            }
        }
    }

    public class ListBox : Selector
    {
        public void UnselectAll()
        {
            SelectedItem = null;
        }
    }

    public class ComboBox : Selector
    {
    }
}
