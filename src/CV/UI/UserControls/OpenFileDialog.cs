using CV.Localization;
using Noesis;

namespace CV.UI.UserControls
{
    /// <summary>
    /// The file picker of the root view ("FileDialog"); App gives it the app's texts.
    /// </summary>
    public class OpenFileDialog : UserControl
    {
        public Localizator Localizator { get; set; }
    }
}
