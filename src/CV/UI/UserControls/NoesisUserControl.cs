using Noesis;

namespace CV.UI.UserControls
{
    /// <summary>
    /// A user control whose subclasses override OnInitialized and OnUnloaded instead of
    /// subscribing to Initialized and Unloaded themselves.
    /// </summary>
    public class NoesisUserControl : UserControl
    {
        public NoesisUserControl()
        {
            Initialized += OnInitialized;
            Unloaded += OnUnloaded;
        }

        protected virtual void OnInitialized(object sender, EventArgs args)
        {
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs args)
        {
        }
    }
}
