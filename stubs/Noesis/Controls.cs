// Stand-in for NoesisGUI (not the real library): the controls the views use - Control,
// ContentControl, UserControl, ContentPresenter, buttons (Click, Command, IsChecked with
// Checked, radio groups), TextBlock, TextBox, PasswordBox, Label, Image, Path, Popup and
// ScrollViewer. User actions are performed from outside through public members (PerformClick,
// IsChecked, Text, Password, ScrollToVerticalOffset).
using System.Collections.Generic;
using System.Windows.Input;

namespace Noesis
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        /// <summary>Any object; a UIElement content becomes this control's child.</summary>
        public object Content
        {
            get { return GetValue<object>(nameof(Content), null); }
            set
            {
                var old = Content;
                SetValue(nameof(Content), value);
                ReplaceChild(this, old as UIElement, value as UIElement);
            }
        }

        internal override List<UIElement> TreeChildren()
        {
            return ListOf(Content as UIElement);
        }
    }

    public class UserControl : ContentControl
    {
    }

    /// <summary>
    /// An ItemsControl holds each of its items in one: Content and DataContext are the item, the
    /// child is an instance of the item template.
    /// </summary>
    public class ContentPresenter : FrameworkElement
    {
        internal UIElement TemplateChild;

        public object Content
        {
            get { return GetValue<object>(nameof(Content), null); }
            set { SetValue(nameof(Content), value); }
        }

        internal override List<UIElement> TreeChildren()
        {
            return ListOf(TemplateChild);
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public ICommand Command
        {
            get { return GetValue<ICommand>(nameof(Command), null); }
            set { SetValue(nameof(Command), value); }
        }

        public object CommandParameter
        {
            get { return GetValue<object>(nameof(CommandParameter), null); }
            set { SetValue(nameof(CommandParameter), value); }
        }

        public event RoutedEventHandler Click;

        /// <summary>
        /// Acts as a user's click: raises Click, then executes Command (bindings resolved now)
        /// with CommandParameter when it can execute. Toggle buttons change IsChecked first.
        /// </summary>
        public virtual void PerformClick()
        {
            RaiseClickAndCommand();
        }

        internal void RaiseClickAndCommand()
        {
            Click?.Invoke(this, new RoutedEventArgs());
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class ToggleButton : ButtonBase
    {
        /// <summary>Setting it raises Checked when it became true.</summary>
        public bool? IsChecked
        {
            get { return GetValue<bool?>(nameof(IsChecked), false); }
            set
            {
                var old = IsChecked;
                SetValue(nameof(IsChecked), value, twoWay: true);
                var now = IsChecked;
                if (now == true && old != true)
                {
                    OnBecameChecked();
                    Checked?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        public event RoutedEventHandler Checked;

        internal virtual void OnBecameChecked()
        {
        }

        public override void PerformClick()
        {
            IsChecked = IsChecked != true;
            RaiseClickAndCommand();
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    /// <summary>Checking one unchecks the other radio buttons of the same parent.</summary>
    public class RadioButton : ToggleButton
    {
        internal override void OnBecameChecked()
        {
            foreach (var sibling in (ParentObject as UIElement)?.TreeChildren() ?? ListOf(null))
            {
                if (sibling is RadioButton radio && radio != this && radio.IsChecked == true)
                {
                    radio.IsChecked = false;
                }
            }
        }

        public override void PerformClick()
        {
            IsChecked = true;
            RaiseClickAndCommand();
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text
        {
            get { return GetValue(nameof(Text), ""); }
            set { SetValue(nameof(Text), value); }
        }
    }

    public class TextBox : Control
    {
        /// <summary>
        /// Two-way when bound: setting it writes to the bound source. Setting a different text (as
        /// typing does) raises TextChanged; a change that comes through a binding does not.
        /// </summary>
        public string Text
        {
            get { return GetValue(nameof(Text), ""); }
            set
            {
                var changed = Text != (value ?? "");
                SetValue(nameof(Text), value, twoWay: true);
                if (changed)
                {
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                }
            }
        }

        public event TextChangedEventHandler TextChanged;

        public bool IsReadOnly
        {
            get { return GetValue(nameof(IsReadOnly), false); }
            set { SetValue(nameof(IsReadOnly), value); }
        }
    }

    public class PasswordBox : Control
    {
        /// <summary>Setting a different password raises PasswordChanged.</summary>
        public string Password
        {
            get { return GetValue(nameof(Password), ""); }
            set
            {
                if (Password != (value ?? ""))
                {
                    SetValue(nameof(Password), value ?? "");
                    PasswordChanged?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        public event RoutedEventHandler PasswordChanged;
    }

    public class Label : ContentControl
    {
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source
        {
            get { return GetValue<ImageSource>(nameof(Source), null); }
            set { SetValue(nameof(Source), value); }
        }
    }

    public class Path : FrameworkElement
    {
        public Geometry Data
        {
            get { return GetValue<Geometry>(nameof(Data), null); }
            set { SetValue(nameof(Data), value); }
        }
    }

    /// <summary>Its child hangs under it (names, resources, DataContext) but is not a visual child.</summary>
    public class Popup : FrameworkElement
    {
        public bool IsOpen
        {
            get { return GetValue(nameof(IsOpen), false); }
            set { SetValue(nameof(IsOpen), value); }
        }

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

    public class ScrollViewer : ContentControl
    {
        public float VerticalOffset { get; private set; }

        /// <summary>Scrolls (offsets below 0 become 0); a change raises ScrollChanged.</summary>
        public void ScrollToVerticalOffset(float offset)
        {
            var now = offset > 0 ? offset : 0f;
            if (now != VerticalOffset)
            {
                VerticalOffset = now;
                ScrollChanged?.Invoke(this, new ScrollChangedEventArgs(now));
            }
        }

        public event ScrollChangedEventHandler ScrollChanged;
    }
}
