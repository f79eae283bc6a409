// Stand-in for NoesisGUI's Unity integration (not the real library): NoesisView, the component
// that holds the root XAML of a GameObject, and the touch keyboard and IME entry points.
using Noesis;

namespace NoesisUnity
{
    public class NoesisView : UnityEngine.MonoBehaviour
    {
        private FrameworkElement _content;

        /// <summary>Path of the root XAML file, relative to AppContext.BaseDirectory.</summary>
        public string Xaml { get; set; }

        /// <summary>The root element, loaded from Xaml on first read (or by LoadXaml).</summary>
        public FrameworkElement Content
        {
            get
            {
                if (_content == null && !string.IsNullOrEmpty(Xaml))
                {
                    LoadXaml();
                }
                return _content;
            }
        }

        /// <summary>(Re)loads Content from the Xaml path.</summary>
        public void LoadXaml()
        {
            _content = (FrameworkElement)GUI.LoadXaml(Xaml);
        }
    }

    /// <summary>The on-screen keyboard; there is none in the stand-in.</summary>
    public static class TouchKeyboard
    {
        public static void Open(UIElement focused)
        {
        }

        public static void Close()
        {
        }
    }

    /// <summary>The input method editor; there is none in the stand-in.</summary>
    public static class IME
    {
        public static void Open(UIElement focused)
        {
        }

        public static void Close()
        {
        }
    }
}
