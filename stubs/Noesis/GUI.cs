// Stand-in for NoesisGUI (not the real library): GUI, the static entry points - loading XAML
// files shipped under the app's output folder (LoadComponent, LoadXaml) and the software keyboard
// callback.
namespace Noesis
{
    public delegate void SoftwareKeyboardCallback(UIElement focused, bool open);

    public static class GUI
    {
        private static SoftwareKeyboardCallback _softwareKeyboardCallback;

        /// <summary>Builds the XAML file at path (relative to the app's folder) into component, a FrameworkElement.</summary>
        public static void LoadComponent(object component, string path)
        {
            XamlLoader.LoadInto((FrameworkElement)component, path);
        }

        /// <summary>The root of the XAML file at path: a new x:Class instance, or else a new element built from the file.</summary>
        public static object LoadXaml(string path)
        {
            return XamlLoader.Load(path);
        }

        public static void SetSoftwareKeyboardCallback(SoftwareKeyboardCallback callback)
        {
            _softwareKeyboardCallback = callback;
        }

        /// <summary>Acts as the focus of a text input opening (or closing) the software keyboard.</summary>
        public static void RaiseSoftwareKeyboard(UIElement focused, bool open)
        {
            _softwareKeyboardCallback?.Invoke(focused, open);
        }
    }
}
