using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace IxveTor.UI
{
    /// <summary>
    /// The texts of the program. One file per language in the folder "Languages" beside the program,
    /// named by the language code (en-US.xml):
    /// &lt;Language Name="English"&gt;&lt;String Key="OK"&gt;OK&lt;/String&gt;...&lt;/Language&gt;
    /// No WPF types here: the tests run it under Mono.
    /// </summary>
    public static class ResourceStringHelper
    {
        const string DefaultLanguage = "en-US";

        static string language = DefaultLanguage;
        static Dictionary<string, string> strings = new Dictionary<string, string>();

        static string LanguagesFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages"); }
        }

        /// <summary>
        /// The text of the key in the current language, or the key itself when it is missing.
        /// </summary>
        public static string GetResourceString(string key)
        {
            string text;
            if (key != null && strings.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        /// <summary>
        /// The key whose text in the current language is the given text, or the text itself.
        /// </summary>
        internal static string GetResourceKey(string text)
        {
            if (strings.ContainsKey(text))
            {
                return text;
            }
            foreach (var pair in strings)
            {
                if (pair.Value == text)
                {
                    return pair.Key;
                }
            }
            return text;
        }

        /// <summary>
        /// Chooses the language (a code like "en-US") that LoadAllResourceStrings loads.
        /// </summary>
        public static void SetLanguage(string code)
        {
            language = code;
        }

        /// <summary>
        /// Loads the texts of the chosen language. Returns 0 when it loaded, above 0 when it failed
        /// and English was loaded instead, below 0 when nothing loaded (the keys show).
        /// </summary>
        public static int LoadAllResourceStrings()
        {
            var loaded = LoadLanguageFile(language);
            if (loaded != null)
            {
                strings = loaded;
                return 0;
            }
            loaded = (language == DefaultLanguage) ? null : LoadLanguageFile(DefaultLanguage);
            if (loaded != null)
            {
                strings = loaded;
                return 1;
            }
            strings = new Dictionary<string, string>();
            return -1;
        }

        /// <summary>
        /// The languages found in the language folder: display name to language code.
        /// </summary>
        public static Dictionary<string, string> LoadLanguageList()
        {
            var list = new Dictionary<string, string>();
            if (!Directory.Exists(LanguagesFolder))
            {
                return list;
            }
            foreach (var file in Directory.GetFiles(LanguagesFolder, "*.xml"))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(file);
                    list[doc.DocumentElement.GetAttribute("Name")] = Path.GetFileNameWithoutExtension(file);
                }
                catch (Exception)
                {
                    // A broken file is no language.
                }
            }
            return list;
        }

        static Dictionary<string, string> LoadLanguageFile(string code)
        {
            var file = Path.Combine(LanguagesFolder, code + ".xml");
            if (string.IsNullOrEmpty(code) || !File.Exists(file))
            {
                return null;
            }
            try
            {
                var doc = new XmlDocument();
                doc.Load(file);
                var result = new Dictionary<string, string>();
                foreach (XmlElement item in doc.DocumentElement.GetElementsByTagName("String"))
                {
                    result[item.GetAttribute("Key")] = item.InnerText;
                }
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
