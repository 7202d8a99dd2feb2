// Stand-in for the translation library's manager: one shared instance holding the provider and the current language.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XamlTranslate
{
    /// <summary>
    /// Holds the translation provider and the current UI language. TranslateString reads the
    /// current language at call time, so a language change shows in every later lookup.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();

        private readonly object sync = new object();
        private CultureInfo currentLanguage;
        private ITranslationProvider translationProvider;

        private TranslationManager()
        {
            currentLanguage = CultureInfo.CurrentUICulture;
        }

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts as the system UI culture. A null value is ignored, so the getter never returns
        /// null.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get
            {
                lock (sync)
                {
                    return currentLanguage;
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                lock (sync)
                {
                    currentLanguage = value;
                }
            }
        }

        public ITranslationProvider TranslationProvider
        {
            get
            {
                lock (sync)
                {
                    return translationProvider;
                }
            }
            set
            {
                lock (sync)
                {
                    translationProvider = value;
                }
            }
        }

        /// <summary>
        /// The provider's languages in the order they were added; empty without a provider.
        /// </summary>
        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                var provider = TranslationProvider;
                if (provider == null)
                {
                    return Enumerable.Empty<CultureInfo>();
                }
                return provider.Languages.ToList();
            }
        }

        /// <summary>
        /// The text for key in the current language. When that table lacks the key, the first
        /// language's table is tried; when no table has it (or key is null or empty), the key
        /// itself is returned so the missing text stays visible.
        /// </summary>
        public static string TranslateString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key ?? string.Empty;
            }

            var provider = instance.TranslationProvider;
            if (provider == null)
            {
                return key;
            }

            string text = provider.Translate(key, instance.CurrentLanguage);
            if (text != null)
            {
                return text;
            }

            var first = provider.Languages.FirstOrDefault();
            if (first != null)
            {
                text = provider.Translate(key, first);
                if (text != null)
                {
                    return text;
                }
            }
            return key;
        }
    }
}
