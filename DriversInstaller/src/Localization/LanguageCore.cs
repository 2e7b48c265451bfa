/*
 * Keeps the UI language as the current thread's UI culture and swaps the matching localization
 * resource dictionary into the application's merged dictionaries. The static constructor registers
 * English and Russian and applies the first. The Language setter then loads
 * "Localization/lang.xaml" for the first culture or any unlisted one, and "lang_<name>.xaml" for
 * the others, replacing the previous dictionary in place. SetLanguageByCode picks a listed culture
 * by its two-letter name, and GetLocalizedString reads strings from whichever dictionary is
 * loaded. Subscribers to LanguageChanged are notified after each actual switch.
 */
namespace DriversInstaller.Localization
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Языковое ядро.
    /// </summary>
    public static class LanguageCore
    {
        /// <summary>
        /// Поддерживаемые языки.
        /// </summary>
        private static readonly Collection<CultureInfo> cultures;

        /// <summary>
        /// Инициализирует список языков и устанавливает язык по умолчанию.
        /// </summary>
        static LanguageCore()
        {
            // Order matters: the first entry is the default and uses the unsuffixed dictionary.
            cultures = new Collection<CultureInfo>
            {
                new CultureInfo("en"),
                new CultureInfo("ru")
            };
            // If the thread already has the "en" UI culture, the setter returns early and no
            // dictionary is added here.
            Language = Languages[0];
        }

        /// <summary>
        /// Событие, возникающее при смене языка, на случай необходимости перезагрузить код.
        /// </summary>
        public static event Action LanguageChanged;

        /// <summary>
        /// Выполняет событие.
        /// </summary>
        private static void OnLanguageChanged()
        {
            // Copying to a local keeps a handler removed on another thread from turning into a
            // null call.
            var languageChanged = LanguageChanged;
            if (languageChanged == null)
            {
                return;
            }

            languageChanged();
        }

        /// <summary>
        /// Gets the languages.
        /// </summary>
        public static Collection<CultureInfo> Languages
        {
            get
            {
                return cultures;
            }
        }

        /// <summary>
        /// Gets and sets the language.
        /// </summary>
        public static CultureInfo Language
        {
            get
            {
                return Thread.CurrentThread.CurrentUICulture;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                if (Thread.CurrentThread.CurrentUICulture.Equals(value))
                {
                    return;
                }

                // Устанавливаем язык потока для нормальной работы в других классах
                Thread.CurrentThread.CurrentUICulture = value;

                ResourceDictionary dict = new ResourceDictionary();
                // Example: "ru" loads Localization/lang_ru.xaml; "en", or an unlisted culture such
                // as "de", loads Localization/lang.xaml.
                if (Languages.Contains(value) && !Languages.First().Equals(value))
                {
                    dict.Source = new Uri("Localization/lang_" + value.Name + ".xaml", UriKind.Relative);
                }
                else
                {
                    dict.Source = new Uri("Localization/lang.xaml", UriKind.Relative);
                }

                // The old dictionary is recognised by its source prefix.
                ResourceDictionary oldDict = Application.Current.Resources.MergedDictionaries
                    .FirstOrDefault(d => d.Source != null && d.Source.OriginalString.StartsWith("Localization/lang"));
                if (oldDict == null)
                {
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }
                else
                {
                    // The same source, for example when switching between two unlisted cultures,
                    // means there is nothing to reload and no event is raised.
                    if (oldDict.Source.Equals(dict.Source))
                    {
                        return;
                    }

                    // Reinserting at the old index keeps its lookup priority relative to the other
                    // merged dictionaries.
                    int oldDictIndex = Application.Current.Resources.MergedDictionaries.IndexOf(oldDict);
                    Application.Current.Resources.MergedDictionaries.Remove(oldDict);
                    Application.Current.Resources.MergedDictionaries.Insert(oldDictIndex, dict);
                }

                OnLanguageChanged();
            }
        }

        /// <summary>
        /// Устанавливает язык по его названию.
        /// </summary>
        /// <param name="cultureName">Название языка.</param>
        internal static void SetLanguageByCode(string cultureName)
        {
            // Only two-letter names can match, so "en-US" is ignored rather than mapped to "en".
            if (string.IsNullOrEmpty(cultureName) || cultureName.Length != 2)
            {
                return;
            }

            CultureInfo culture = Languages.FirstOrDefault(ci => ci.Name == cultureName);
            if (culture != null)
            {
                Language = culture;
            }
        }

        /// <summary>
        /// Gets readable resource value by its key.
        /// </summary>
        /// <param name="key">Resource key.</param>
        /// <returns>Readable resource value.</returns>
        internal static string GetLocalizedString(string key)
        {
            // A missing key yields an empty string rather than null.
            return Application.Current.TryFindResource(key)?.ToString() ?? string.Empty;
        }
    }
}
