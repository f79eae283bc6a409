/*
 * Presenters that place Noesis UI elements into named Border containers of the root view, each
 * container holding one child at a time. ContainerPresenter looks the Border up by name on every
 * call, sets the child and makes it visible, and collapses the Border when that child is taken
 * out; it remembers only the last element it showed itself. Dialog presenters load their XAML on
 * each show and wire buttons that remove the dialog before running the caller's action. Preview
 * presenters wrap their content in a button whose click closes it.
 */
using System;
using System.IO;
using CV.UI.UserControls;
using Noesis;
using NoesisExtensions.Utilities;
using NoesisUnity;
using UnityEngine;

namespace CV.MVVM
{
    /// <summary>Shows a view over the app until it is removed.</summary>
    public interface IModalViewPresenter
    {
        void Show(UIElement view);
        void Remove(UIElement view);
    }

    /// <summary>Shows one window's content at a time.</summary>
    public interface IWindowContentPresenter
    {
        void Open(UIElement content);
        void Close();
    }

    /// <summary>
    /// Shows an element in a named Border of the root view; an empty container is collapsed.
    /// </summary>
    public abstract class ContainerPresenter
    {
        private readonly NoesisView _view;
        private readonly string _containerName;
        /// <summary>
        /// Several presenters can share one container, so this may no longer be the container's
        /// child; remove checks for that.
        /// </summary>
        private UIElement _shown;

        protected ContainerPresenter(NoesisView view, string containerName)
        {
            _view = view;
            _containerName = containerName;
        }

        protected void show(UIElement element)
        {
            var container = findContainer();
            // Any child already there, from this or another presenter on the same container, is
            // replaced without being collapsed first.
            container.Child = element;
            container.Visibility = Visibility.Visible;
            _shown = element;
        }

        /// <summary>Takes the element out when it is still the one shown.</summary>
        protected void remove(UIElement element)
        {
            var container = findContainer();
            // A stale element leaves the container untouched: if a newer dialog replaced this one,
            // the newer dialog stays shown and visible. Null does nothing.
            if (element != null && container.Child == element)
            {
                container.Child = null;
                container.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Takes out what this presenter showed last, when it is still shown.</summary>
        protected void close()
        {
            remove(_shown);
            // Cleared so a second close does nothing, since remove ignores null.
            _shown = null;
        }

        private Border findContainer()
        {
            // The named element must exist in the root content and be a Border; otherwise the cast
            // or the later Child access throws.
            return (Border)_view.Content.FindName(_containerName);
        }
    }

    public class ModalViewPresenter : ContainerPresenter, IModalViewPresenter
    {
        public ModalViewPresenter(NoesisView view) : base(view, "ModalContainer") { }

        public void Show(UIElement view) => show(view);

        public void Remove(UIElement view) => remove(view);
    }

    public class WindowContentPresenter : ContainerPresenter, IWindowContentPresenter
    {
        public WindowContentPresenter(NoesisView view) : base(view, "WindowContainer") { }

        public void Open(UIElement content) => show(content);

        public void Close() => close();
    }

    /// <summary>
    /// A dialog of Assets/Manager/Views/Shared, with its "TitleText" and "MessageText", shown in the
    /// root view's dialog container.
    /// </summary>
    public abstract class DialogPresenter : ContainerPresenter
    {
        protected DialogPresenter(NoesisView view) : base(view, "DialogContainer") { }

        protected FrameworkElement open(string dialogName, string title, string message)
        {
            // TitleText must exist in the XAML; a null message leaves MessageText untouched, and
            // the text input dialog passes null, so its XAML needs no MessageText.
            var dialog = (FrameworkElement)GUI.LoadXaml("Assets/Manager/Views/Shared/" + dialogName + ".xaml");
            ((TextBlock)dialog.FindName("TitleText")).Text = title;
            if (message != null)
            {
                ((TextBlock)dialog.FindName("MessageText")).Text = message;
            }
            show(dialog);
            return dialog;
        }

        /// <summary>The button closes the dialog, then runs the action.</summary>
        protected Button closeOnClick(FrameworkElement dialog, string buttonName, Action action)
        {
            var button = (Button)dialog.FindName(buttonName);
            button.Click += (sender, args) =>
            {
                // The dialog is taken out before the action runs, so whatever the action shows in
                // this container stays; remove is used, not close, so _shown is left as it was.
                remove(dialog);
                action?.Invoke();
            };
            return button;
        }
    }

    public class WarningDialogPresenter : DialogPresenter, IWarningDialogPresenter
    {
        public WarningDialogPresenter(NoesisView view) : base(view) { }

        public void Show(string title, string message) => Show(title, message, null);

        public void Show(string title, string message, Action onClose)
        {
            closeOnClick(open("WarningDialog", title, message), "OkButton", onClose);
        }

        public void Close() => close();
    }

    public class OptionDialogPresenter : DialogPresenter, IOptionDialogPresenter
    {
        public OptionDialogPresenter(NoesisView view) : base(view) { }

        public void Show(string title, string message, string yesText, string noText, Action onYes)
        {
            var dialog = open("OptionDialog", title, message);
            closeOnClick(dialog, "YesButton", onYes).Content = yesText;
            // No gets no action and only closes the dialog.
            closeOnClick(dialog, "NoButton", null).Content = noText;
        }
    }

    public class TextInputDialogPresenter : DialogPresenter, ITextInputDialogPresenter
    {
        public TextInputDialogPresenter(NoesisView view) : base(view) { }

        public void Show(string title, Action<string> onTextEntered)
        {
            var dialog = open("TextInputDialog", title, null);
            var input = (TextBox)dialog.FindName("InputTextBox");
            // The text is read when OK is clicked, not when the dialog opens.
            closeOnClick(dialog, "OkButton", () => onTextEntered(input.Text));
            closeOnClick(dialog, "CancelButton", null);
        }
    }

    public class ProgressPresenter : DialogPresenter, IProgressPresenter
    {
        public ProgressPresenter(NoesisView view) : base(view) { }

        /// <summary>
        /// No buttons are wired; the dialog stays until Close, which finds it through the _shown
        /// that open set.
        /// </summary>
        public void Show(string title, string message) => open("ProgressDialog", title, message);

        public void Close() => close();
    }

    /// <summary>A preview shows in the window container, in a button that closes it.</summary>
    public abstract class PreviewPresenter : ContainerPresenter
    {
        protected PreviewPresenter(NoesisView view) : base(view, "WindowContainer") { }

        protected void showPreview(UIElement preview)
        {
            // A new button wraps the preview on each call; a click anywhere on it closes the
            // preview.
            var button = new Button { Content = preview };
            button.Click += (sender, args) => close();
            show(button);
        }
    }

    /// <summary>Shows an animation in the scene editor.</summary>
    public class CreatorPresenter : PreviewPresenter, ICreatorPresenter
    {
        public CreatorPresenter(NoesisView view) : base(view) { }

        public void Show(string filePath)
        {
            // One CreatorControl instance serves every call, so the file path is set on it before
            // it is shown.
            Singleton<CreatorControl>.Instance.FilePath = filePath;
            showPreview(Singleton<CreatorControl>.Instance);
        }
    }

    /// <summary>Shows a picture; a video file gives no picture, there being no video player.</summary>
    public class ImagePresenter : PreviewPresenter, IImagePresenter
    {
        public ImagePresenter(NoesisView view) : base(view) { }

        public void Show(string filePath)
        {
            var texture = UnityHelper.GetEmptyTexture();
            // The whole file is read at once; a missing file makes File.ReadAllBytes throw before
            // anything is shown.
            texture.LoadImage(File.ReadAllBytes(filePath));
            showPreview(new Image { Source = new TextureSource(texture) });
        }
    }

    public class PdfPresenter : IPdfPresenter { }
}
