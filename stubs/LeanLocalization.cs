// Stand-in for Lean Localization (Lean.Localization): phrases per language, given by the scene
// data, and the current language's text for a phrase.
using System.Collections.Generic;

namespace Lean.Localization
{
    public class LeanLocalization
    {
        private static Dictionary<string, Dictionary<string, string>> phrases = new Dictionary<string, Dictionary<string, string>>();

        public static string CurrentLanguage = "English";

        public static void AddPhrase(string language, string name, string text)
        {
            if (!phrases.ContainsKey(language))
            {
                phrases[language] = new Dictionary<string, string>();
            }
            phrases[language][name] = text;
        }

        /// <summary>
        /// The phrase in the current language, or null where it has none.
        /// </summary>
        public static string GetTranslationText(string name)
        {
            if (phrases.TryGetValue(CurrentLanguage, out Dictionary<string, string> texts) && texts.TryGetValue(name, out string text))
            {
                return text;
            }
            return null;
        }
    }
}
