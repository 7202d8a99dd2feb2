/*
 * Wraps an AspectRatio value so it can sit in a list control, showing translated text and
 * comparing equal to any other wrapper of the same value.
 */
namespace DraviDor.Controllers.Dialogs
{
    using DraviDor.Model;
    using XamlTranslate;

    public class AspectRatioDisplay
    {
        public AspectRatioDisplay(AspectRatio ratio)
        {
            AspectRatio = ratio;
        }

        public AspectRatio AspectRatio { get; private set; }

        /// <summary>
        /// Equality rests only on the wrapped ratio, so a fresh wrapper, such as the one the
        /// settings dialog builds for the project's current ratio, matches the list item already
        /// added.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AspectRatioDisplay))
            {
                return false;
            }

            return AspectRatio.Equals(((AspectRatioDisplay)obj).AspectRatio);
        }

        public override int GetHashCode()
        {
            return AspectRatio.GetHashCode();
        }

        /// <summary>
        /// Gives the text the list shows; any ratio outside the three cases shows as an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            switch (AspectRatio)
            {
                case AspectRatio.Standard:
                    return TranslationManager.TranslateString("ProjectSettingsAspectStandard");

                case AspectRatio.Wide:
                    return TranslationManager.TranslateString("ProjectSettingsAspectWide");

                case AspectRatio.Cinema:
                    return TranslationManager.TranslateString("ProjectSettingsAspectCinema");

                default:
                    return "";
            }
        }
    }
}
