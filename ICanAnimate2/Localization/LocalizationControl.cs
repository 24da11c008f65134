/*
 * Sets up UI translation. English, Russian and Chinese tables are loaded from CSV files embedded
 * in the assembly and installed as the TranslationManager's provider. The current language is then
 * snapped to the nearest language that has a table, both at startup and on each ChangeLanguageTo
 * call.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using XamlTranslate;
using System.Reflection;

namespace ICanAnimate2.Localization
{
    public static class LocalizationControl
    {
        public static void Init()
        {
            var translationProvider = new CsvTranslationProvider();
            AddLanguage(translationProvider, "en", "ICanAnimate2.Localization.ICanAnimate2_en.csv");
            AddLanguage(translationProvider, "ru", "ICanAnimate2.Localization.ICanAnimate2_ru.csv");
            AddLanguage(translationProvider, "zh", "ICanAnimate2.Localization.ICanAnimate2_zh.csv");

            TranslationManager.Instance.TranslationProvider = translationProvider;
            TranslationManager.Instance.CurrentLanguage = FindClosestLanguage(TranslationManager.Instance.CurrentLanguage, TranslationManager.Instance.Languages);
        }

        public static void ChangeLanguageTo(CultureInfo language)
        {
            // A null culture leaves the current language unchanged.
            if (language != null)
            {
                TranslationManager.Instance.CurrentLanguage = FindClosestLanguage(language, TranslationManager.Instance.Languages);
            }
        }

        private static void AddLanguage(CsvTranslationProvider translationProvider, string cultureCode, string resourceName)
        {
            var language = new CultureInfo(cultureCode);
            // The resource name must match the embedded file's full manifest name, namespace
            // included.
            var table = new CsvTranslationTable(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));

            translationProvider.AddLanguage(language, table);
        }

        /// <summary>
        /// Tries an exact match, then the desired culture's parent, then the first available
        /// language; it returns null only when none are available. Example: en-GB matches nothing
        /// exactly, but its parent en is available, so en is chosen; fr-FR falls through to the
        /// first language listed.
        /// </summary>
        private static CultureInfo FindClosestLanguage(CultureInfo desired, IEnumerable<CultureInfo> available)
        {
            foreach (var lang in available)
            {
                if (lang.Equals(desired))
                {
                    return lang;
                }
            }

            foreach (var lang in available)
            {
                var parent = desired.Parent;
                if (parent != null && parent.Equals(lang))
                {
                    return lang;
                }
            }

            foreach (var lang in available)
            {
                return lang;
            }

            return null;
        }
    }
}
