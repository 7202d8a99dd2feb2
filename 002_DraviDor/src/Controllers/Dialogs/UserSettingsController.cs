/*
 * Shows the settings dialog. The language combo lists every available language in its own name,
 * with the current one preselected. Picking another writes it to `CurUILanguage`, and the close
 * button dismisses the dialog.
 */
namespace DraviDor.Controllers.Dialogs {
    using Model;
    using View3.Dialogs;
    using System;
    using System.Threading;
    using XamlTranslate;
    using WpfHelpers;
    using System.Windows.Controls;
    using System.Windows;
    using Utility;
    using System.Globalization;

    public static class UserSettingsController {
        /// <summary>
        /// Wraps a culture so the combo displays its native name through `ToString`.
        /// </summary>
        private class LanguageEntry {
            private CultureInfo cultureInfo;
            public CultureInfo CultureInfo {
                get {
                    return cultureInfo;
                }
            }

            public LanguageEntry(CultureInfo cultureInfo) {
                this.cultureInfo = cultureInfo;
            }

            public override string ToString() {
                return cultureInfo.NativeName;
            }
        }

        public static void Build(CancellationToken lifetime, View3.Dialogs.UserSettings view, ScreenState screenState, AppCommands commands) {
            foreach (var language in TranslationManager.Instance.Languages) {
                var languageEntry = new LanguageEntry(language);
                view.languageCombo.Items.Add(languageEntry);

                // The current language is selected before the selection handler is attached, so
                // filling the combo does not write the language back.
                if (TranslationManager.Instance.CurrentLanguage.Equals(language)) {
                    view.languageCombo.SelectedItem = languageEntry;
                }
            }

            WpfEventObserver.SelectionChanged(lifetime, view.languageCombo, () => {
                // The selected item is always a `LanguageEntry`, since only those are added above.
                screenState.ViewState.CurUILanguage.Current = ((LanguageEntry)view.languageCombo.SelectedItem).CultureInfo;
            });

            view.closeButton.WhenClicked(lifetime, () => {
                screenState.ShowDialog(ModalDialog.None);
            });
        }
    }
}
