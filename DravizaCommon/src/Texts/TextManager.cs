using System;
using System.Collections.Generic;
using System.Xml;

namespace Draviza.Common.Texts
{
    /// <summary>
    /// Holds the texts of the translation files that were added, per application, language,
    /// module and key. A translation file has the form
    /// &lt;Languages&gt;&lt;Language ID="1"&gt;&lt;Module Name="MainWindow"&gt;&lt;Text Key="File"&gt;Datei&lt;/Text&gt;...
    /// </summary>
    public class TextManager
    {
        private static TextManager _instance;

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();
        private readonly SortedSet<int> _languageIDs = new SortedSet<int>();

        public static TextManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TextManager();
            }
            return _instance;
        }

        public int CurrentLanguageID { get; set; }

        /// <summary>
        /// The languages the added translation files hold.
        /// </summary>
        public IEnumerable<int> LanguageIDs
        {
            get { return _languageIDs; }
        }

        public void AddTranslationFile(string path, string application)
        {
            var document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement language in document.SelectNodes("/Languages/Language"))
            {
                _languageIDs.Add(int.Parse(language.GetAttribute("ID")));
                foreach (XmlElement module in language.SelectNodes("Module"))
                {
                    foreach (XmlElement text in module.SelectNodes("Text"))
                    {
                        _texts[MakeKey(application, int.Parse(language.GetAttribute("ID")), module.GetAttribute("Name"), text.GetAttribute("Key"))] = text.InnerText;
                    }
                }
            }
        }

        /// <summary>
        /// Lets go of the language-change handlers of text lookups. Texts are read for the current
        /// language on every lookup and no lookup registers a handler, so there is none to let go.
        /// </summary>
        public void ReleaseWeakLanguageEventHandlers()
        {
        }

        /// <summary>
        /// The text for the current language, or null where no translation file holds one.
        /// </summary>
        internal string FindText(string application, string module, string key)
        {
            string text;
            return _texts.TryGetValue(MakeKey(application, CurrentLanguageID, module, key), out text) ? text : null;
        }

        private static string MakeKey(string application, int languageID, string module, string key)
        {
            return String.Join("\u0001", application, languageID.ToString(), module, key);
        }
    }
}
