using System;

namespace CV.MVVM
{
    public interface IWarningDialogPresenter
    {
        void Show(string title, string message);
        void Show(string title, string message, Action onClose);
        void Close();
    }

    public interface IOptionDialogPresenter
    {
        void Show(string title, string message, string yesText, string noText, Action onYes);
    }

    public interface IProgressPresenter
    {
        void Show(string title, string message);
        void Close();
    }

    public interface ITextInputDialogPresenter
    {
        void Show(string title, Action<string> onTextEntered);
    }

    /// <summary>Shows the scene editor.</summary>
    public interface ICreatorPresenter
    {
        /// <summary>Opens the animation in the file for viewing.</summary>
        void Show(string filePath);
    }

    /// <summary>Shows a picture or a video.</summary>
    public interface IImagePresenter
    {
        /// <summary>Shows the picture or video in the file.</summary>
        void Show(string filePath);
    }

    /// <summary>Shows a PDF; handed on to the view models, no caller here.</summary>
    public interface IPdfPresenter { }
}
