/*
 * Supplies folder paths, the server address and the mobile flag to the rest of the app; the server
 * address is settled once, in the constructor.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TELTALIA.Coach
{
    /// <summary>
    /// The app's folders are under Application.persistentDataPath. The server address is the
    /// "ServerAddress" of ApplicationSettings.json in that folder when the file has one, otherwise
    /// DefaultServerAddress.
    /// </summary>
    public class TELTALIAApplication : IHCVApplication
    {
        public const string DefaultServerAddress = "http://127.0.0.1:5080";
        private const string _settingsFileName = "ApplicationSettings.json";

        private string _applicationVersion;
        private int _bundleVersion;
        private bool _mobileVersion;

        /// <summary>
        /// Paths are built on each read and are not created on disk here; callers must create the
        /// folder before writing into it.
        /// </summary>
        public string TemporaryFolderPath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, "Temp");
            }
        }

        public string ScenesFolderPath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, "Scenes");
            }
        }

        public string ServerAddress { get; private set; }

        public bool MobileVersion
        {
            get
            {
                return _mobileVersion;
            }
        }

        public TELTALIAApplication(string applicationVersion, int bundleVersion, bool mobileVersion)
        {
            _applicationVersion = applicationVersion;
            _bundleVersion = bundleVersion;
            _mobileVersion = mobileVersion;

            ServerAddress = DefaultServerAddress;
            var settingsFile = Path.Combine(Application.persistentDataPath, _settingsFileName);
            // A missing file leaves the default; a file that is not valid JSON makes JObject.Parse
            // throw out of the constructor.
            if (File.Exists(settingsFile))
            {
                var serverAddress = JObject.Parse(File.ReadAllText(settingsFile))["ServerAddress"];
                if (serverAddress != null)
                {
                    // For a JSON string value, JToken.ToString gives the text without quotes; a
                    // nested object or array would give its JSON text instead.
                    ServerAddress = serverAddress.ToString();
                }
            }
        }
    }
}
