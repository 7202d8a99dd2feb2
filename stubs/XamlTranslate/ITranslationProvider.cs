// Stand-in for the translation library's provider contract (the declared type of TranslationManager.TranslationProvider).
using System.Collections.Generic;
using System.Globalization;

namespace XamlTranslate
{
    /// <summary>
    /// A source of translated texts, one table per language.
    /// </summary>
    public interface ITranslationProvider
    {
        /// <summary>
        /// The languages the provider has tables for, in the order they were added.
        /// </summary>
        IEnumerable<CultureInfo> Languages { get; }

        /// <summary>
        /// The text for key in the given language, or null when the provider has none.
        /// </summary>
        string Translate(string key, CultureInfo language);
    }
}
