/*
 * Looks up UI strings by key for a chosen language, using tables read from embedded text resources
 * rather than from system culture data. At type initialization, LoadAll builds one key-to-text
 * table for each entry in AvailableLanguages. CurrentLanguage picks which table Get reads, and Get
 * falls back to the English table and then to the key itself. Setting CurrentLanguage raises
 * LanguageChanged only when the effective code actually changes, so subscribers can re-read their
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Resin3Calculator.Services
{
    /// <summary>Very small resource-only localization. Not tied to built system CultureInfo.</summary>
    public static class Loc
    {
        private const string FallbackLanguageCode = "en";

        public sealed class LanguageInfo
        {
            public LanguageInfo(string code, string nativeName)
            {
                Code = code;
                NativeName = nativeName;
            }

            public string Code { get; }

            public string NativeName { get; }
        }

        /// <summary>All languages we ship strings for.</summary>
        public static readonly IReadOnlyList<LanguageInfo> AvailableLanguages = new List<LanguageInfo>
        {
            new LanguageInfo("en", "English"),
            new LanguageInfo("de", "Deutsch"),
            new LanguageInfo("fr", "Français"),
            new LanguageInfo("es", "Español"),
            new LanguageInfo("pl", "Polski"),
            new LanguageInfo("it", "Italiano"),
            new LanguageInfo("pt", "Português"),
            new LanguageInfo("ru", "Русский"),
            new LanguageInfo("tr", "Türkçe"),
            new LanguageInfo("zh", "中文（简体）"),
            new LanguageInfo("ja", "日本語"),
        };

        /// <summary>
        /// Static initializers run in textual order, so AvailableLanguages must stay declared above
        /// this field. LoadAll iterates that list and would find it null if the order were swapped.
        /// Every listed code gets an entry, even one whose resource is missing.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Translations = LoadAll();
        private static string _currentLanguage = FallbackLanguageCode;

        /// <summary>Raised whenever <see cref="CurrentLanguage"/> changes so live UI can re-read Loc.Get strings.</summary>
        public static event EventHandler? LanguageChanged;

        public static string CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // Blank or unknown codes resolve to English, and the dictionary lookup is
                // case-sensitive, so "DE" also becomes "en". Because LoadAll adds every listed
                // code, any code in AvailableLanguages is accepted here even if its resource had
                // no strings.
                string target = string.IsNullOrWhiteSpace(value) || !Translations.ContainsKey(value)
                    ? FallbackLanguageCode
                    : value;
                // Returning on an unchanged value keeps LanguageChanged from firing when, for
                // example, an unknown code is set while English is already active.
                if (_currentLanguage == target) return;
                _currentLanguage = target;
                LanguageChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static string Get(string key)
        {
            if (Translations.TryGetValue(_currentLanguage, out Dictionary<string, string>? dictionary)
                && dictionary.TryGetValue(key, out string? value))
            {
                return value;
            }

            if (Translations.TryGetValue(FallbackLanguageCode, out Dictionary<string, string>? fallback)
                && fallback.TryGetValue(key, out string? fallbackValue))
            {
                return fallbackValue;
            }

            // A key missing from both tables is returned as is, so an untranslated label shows its
            // key instead of throwing.
            return key;
        }

        /// <summary>
        /// The translated text is used as the format string, so its placeholders must match args,
        /// or string.Format throws a FormatException.
        /// </summary>
        public static string Format(string key, params object[] args) => string.Format(Get(key), args);

        private static Dictionary<string, Dictionary<string, string>> LoadAll()
        {
            Dictionary<string, Dictionary<string, string>> all = new Dictionary<string, Dictionary<string, string>>();
            Assembly assembly = Assembly.GetExecutingAssembly();

            foreach (LanguageInfo language in AvailableLanguages)
            {
                string resourceName = "Resin3Calculator.Resources.Strings." + language.Code + ".txt";
                Dictionary<string, string> strings = new Dictionary<string, string>();

                using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            string? line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Only lines whose very first character is '#' are comments; an
                                // indented '#' line is parsed like any other line.
                                if (line.Length == 0 || line[0] == '#') continue;

                                int separator = line.IndexOf('=');
                                // Lines with no '=', or with '=' as the first character (an empty
                                // key), are ignored. Only the first '=' splits the line, so "a.b =
                                // x=y" gives key "a.b" and text " x=y". The key is trimmed but the
                                // text keeps its spaces, and a repeated key overwrites the earlier
                                // one.
                                if (separator > 0)
                                {
                                    string key = line.Substring(0, separator).Trim();
                                    string text = line.Substring(separator + 1);
                                    strings[key] = text;
                                }
                            }
                        }
                    }
                }

                all[language.Code] = strings;
            }

            return all;
        }
    }
}
