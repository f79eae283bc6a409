using System.IO;

namespace TELTALIA.Coach
{
    /// <summary>
    /// Creates the app's folders that do not exist yet.
    /// </summary>
    public class ApplicationFilesSetup
    {
        private IHCVApplication _application;

        public ApplicationFilesSetup(IHCVApplication application)
        {
            _application = application;
        }

        public void Setup()
        {
            Directory.CreateDirectory(_application.TemporaryFolderPath);
            Directory.CreateDirectory(_application.ScenesFolderPath);
        }
    }
}
