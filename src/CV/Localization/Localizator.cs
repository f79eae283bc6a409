using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CV.Localization
{
    /// <summary>
    /// Texts of the app in the selected language, read from Assets/Localization/{languageTag}.json
    /// shipped with the app (English when there is no file for the language). A text that is not
    /// a key is returned as it is.
    /// </summary>
    public class Localizator
    {
        private const string _defaultLanguageTag = "en";

        private Dictionary<string, string> _translations = new Dictionary<string, string>();

        public void LoadTranslation(string languageTag)
        {
            var file = translationFile(languageTag);
            if (!File.Exists(file))
            {
                file = translationFile(_defaultLanguageTag);
            }
            _translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
        }

        /// <summary>
        /// A missing key gives the key itself.
        /// </summary>
        public string GetTranslationByKey(string key)
        {
            return GetTranslation(key);
        }

        /// <summary>
        /// Translates a text that is a key, for example a level name; any other text, and null,
        /// comes back unchanged.
        /// </summary>
        public string GetTranslation(string text)
        {
            string translation;
            if (text != null && _translations.TryGetValue(text, out translation))
            {
                return translation;
            }
            return text;
        }

        private static string translationFile(string languageTag)
        {
            return Path.Combine(AppContext.BaseDirectory, "Assets", "Localization", languageTag + ".json");
        }
    }
}
