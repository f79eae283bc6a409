// Stand-in for NoesisGUI (not the real library): GUI, the static entry points - loading XAML
// files shipped under the app's output folder (LoadComponent, LoadXaml); there is no software
// keyboard, so its callback is never called.
namespace Noesis
{
    public delegate void SoftwareKeyboardCallback(UIElement focused, bool open);

    public static class GUI
    {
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
        }
    }
}
