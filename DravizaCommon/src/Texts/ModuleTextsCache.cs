/*
 * Caches looked-up module texts per key, and empties the cache whenever TextManager's current
 * language differs from the language the cache was filled for.
 */
using System.Collections.Generic;

namespace Draviza.Common.Texts
{
    /// <summary>
    /// ModuleTexts that keeps the texts it has looked up, until the language changes.
    /// </summary>
    public class ModuleTextsCache : ModuleTexts
    {
        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();
        private int _languageID;

        public ModuleTextsCache(string application, string module)
            : base(application, module)
        {
        }

        public override string GetText(string key, string defaultText)
        {
            int languageID = TextManager.GetInstance().CurrentLanguageID;
            if (languageID != _languageID)
            {
                _cache.Clear();
                _languageID = languageID;
            }
            string text;
            if (!_cache.TryGetValue(key, out text))
            {
                // Looks up with a null default so a missing text is cached as null and each call's
                // own defaultText is applied on return, instead of the first caller's default
                // staying fixed to the key.
                text = base.GetText(key, null);
                _cache[key] = text;
            }
            return text ?? defaultText;
        }
    }
}
