/*
 * The program's one translator: the current UI language and the provider of its strings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace XamlTranslate
{
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        private TranslationManager()
        {
            CurrentLanguage = Thread.CurrentThread.CurrentUICulture;
        }

        public CultureInfo CurrentLanguage { get; set; }

        public CsvTranslationProvider TranslationProvider { get; set; }

        public IEnumerable<CultureInfo> Languages
        {
            get { return TranslationProvider != null ? TranslationProvider.Languages : Enumerable.Empty<CultureInfo>(); }
        }

        /// <summary>
        /// The key's text in the current language, else in the provider's first language, else
        /// the key itself.
        /// </summary>
        public string Translate(string key)
        {
            var text = TranslationProvider != null ? TranslationProvider.Translate(key, CurrentLanguage) : null;
            return text ?? key;
        }

        public static string TranslateString(string key)
        {
            return Instance.Translate(key);
        }
    }
}
