/*
 * Loads English, Russian and Chinese translation tables from CSV files embedded in the assembly
 * and installs them as the XamlTranslate translation provider. After that, both Init and
 * ChangeLanguageTo map a requested culture to the closest entry in the manager's Languages, so the
 * current language is one that has a table. Init must run before ChangeLanguageTo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using XamlTranslate;

namespace DraviDor.Localization {
    public static class LocalizationControl {
        public static void Init() {
            var translationProvider = new CsvTranslationProvider();
            AddLanguage(translationProvider, "en", "DraviDor.Localization.DraviDor_en.csv");
            AddLanguage(translationProvider, "ru", "DraviDor.Localization.DraviDor_ru.csv");
            AddLanguage(translationProvider, "zh", "DraviDor.Localization.DraviDor_zh.csv");
            TranslationManager.Instance.TranslationProvider = translationProvider;
            // The manager's CurrentLanguage before this call is the desired culture. For example,
            // "ru-RU" matches no entry exactly, but its Parent "ru" does, so "ru" is chosen.
            TranslationManager.Instance.CurrentLanguage = FindClosestLanguage(
                TranslationManager.Instance.CurrentLanguage,
                TranslationManager.Instance.Languages);
        }

        public static void ChangeLanguageTo(CultureInfo language) {
            // A null culture is ignored, and the current language stays as it was.
            if (language != null) {
                TranslationManager.Instance.CurrentLanguage = FindClosestLanguage(
                    language, TranslationManager.Instance.Languages);
            }
        }

        private static void AddLanguage(CsvTranslationProvider translationProvider, string cultureCode, string resourceName) {
            var cultureInfo = new CultureInfo(cultureCode);
            // The resource name must match the manifest name of the embedded file, namespace
            // prefix included. GetManifestResourceStream returns null when no resource has that
            // name.
            var csvTranslationTable = new CsvTranslationTable(
                Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
            translationProvider.AddLanguage(cultureInfo, csvTranslationTable);
        }

        /// <summary>
        /// Checks three ways in order: exact match, then the desired culture's immediate parent,
        /// then the first available culture. Only one parent level is checked, so a grandparent
        /// culture never matches. The method returns null only when available is empty.
        /// </summary>
        private static CultureInfo FindClosestLanguage(CultureInfo desired, IEnumerable<CultureInfo> available) {
            foreach (var lang in available) {
                if (lang.Equals(desired)) { return lang; }
            }
            foreach (var lang in available) {
                if (desired.Parent != null && desired.Parent.Equals(lang)) { return lang; }
            }
            foreach (var lang in available) {
                // If we don't specifically stumble upon an entirely acceptable language, just run with the first
                // available, to ensure we default to something that's actually translated.
                return lang;
            }
            return null;
        }
    }
}
