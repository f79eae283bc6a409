using CV.Localization;
using Noesis;

namespace CV.UI.UserControls
{
    /// <summary>
    /// The scene editor, one per app (Singleton); App gives it the app's texts at start.
    /// </summary>
    public class CreatorControl : UserControl
    {
        private Localizator _localizator;

        /// <summary>The scene file it shows.</summary>
        public string FilePath { get; set; }

        public void UpdateTranslation(Localizator localizator)
        {
            _localizator = localizator;
        }
    }
}
