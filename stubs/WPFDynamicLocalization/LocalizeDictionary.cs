// Stand-in for WPFDynamicLocalization.Engine.LocalizeDictionary: the culture and the texts the
// program loads from its language file; a key it lacks comes back as the key itself.
using System.Collections.Generic;
using System.Globalization;

namespace WPFDynamicLocalization.Engine
{
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public Dictionary<string, string> RecourceDictionary { get; set; } = new Dictionary<string, string>();

        public T GetLocalizedObject<T>(string dictionaryOrKey, string keyOrDictionary) where T : class
        {
            return (T)GetLocalizedObject(dictionaryOrKey, keyOrDictionary, null, Culture);
        }

        /// <summary>Callers pass dictionary and key in either order, so both are tried.</summary>
        public object GetLocalizedObject(string dictionary, string key, string assembly, CultureInfo culture)
        {
            string text;
            if (RecourceDictionary != null && (RecourceDictionary.TryGetValue(key, out text) || RecourceDictionary.TryGetValue(dictionary, out text)))
                return text;
            return key;
        }
    }
}
