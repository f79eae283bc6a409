using System;
using System.IO;
using Newtonsoft.Json;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// Fills the app's one Configuration object from the settings file shipped with the app.
    /// </summary>
    public class ConfigurationService
    {
        private const string _configurationFile = "Assets/Settings/Configuration.json";

        private Configuration _configuration;

        public ConfigurationService(Configuration configuration)
        {
            _configuration = configuration;
        }

        public void LoadApplicationConfiguration()
        {
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, _configurationFile)), _configuration);
        }
    }
}
