/*
 * Wraps a transition type with the UI culture it was built for, so it can be shown in the
 * transition combo box. Value equality over both fields lets a freshly built container select the
 * matching combo item. The label comes from `TranslationManager`; the stored culture is used only
 * in equality and hashing.
 */
using DraviDor.Model;
using System;
using System.Globalization;
using XamlTranslate;

namespace DraviDor.Controllers.ClipsScreenCtrl {
    public class TransitionContainer {
        private CultureInfo uiLanguage;
        public TransitionType TransitionType { get; private set; }

        public TransitionContainer(TransitionType transitionType, CultureInfo uiLanguage) {
            TransitionType = transitionType;
            this.uiLanguage = uiLanguage;
        }

        /// <summary>
        /// Because the culture is part of equality, containers built before a language change do
        /// not match items built after it.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || !(obj is TransitionContainer)) return false;
            else {
                var languageEquals = object.Equals(((TransitionContainer)obj).uiLanguage, uiLanguage);
                return
                    ((TransitionContainer)obj).TransitionType.Equals(TransitionType) &&
                    languageEquals;
            }
        }

        public override int GetHashCode() {
            // A null culture hashes as 0, matching the null handling of `object.Equals` above.
            var langHash = uiLanguage != null ? uiLanguage.GetHashCode() : 0;
            return TransitionType.GetHashCode() ^ langHash;
        }

        public override string ToString() {
            switch (TransitionType) {
                case TransitionType.None:
                    return TranslationManager.TranslateString("TransitionTypeNone");
                case TransitionType.Crossfade:
                    return TranslationManager.TranslateString("TransitionTypeCrossfade");
                case TransitionType.WipeLeftToRight:
                    return TranslationManager.TranslateString("TransitionTypeWipeLeftToRight");
                case TransitionType.WipeRightToLeft:
                    return TranslationManager.TranslateString("TransitionTypeWipeRightToLeft");
                // Transition types without a case here show an empty label.
                default:
                    return "";
            }
        }
    }
}
