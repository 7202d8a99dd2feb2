/*
 * Supplies the installed system font families as WPF FontFamily objects sorted by Source, used to
 * match stored family names to picker entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DraviDor.ViewModel.Pages
{
    public static class PageFonts
    {
        #region Fields

        private static IEnumerable<FontFamily> allFonts;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The query is deferred, so each enumeration rebuilds the families and creates new
        /// FontFamily objects.
        /// </summary>
        static PageFonts()
        {
            // Populate fonts on load

            allFonts =
                System.Drawing.FontFamily.Families.Select(x => new FontFamily(x.Name)).OrderBy(x => x.Source);
        }

        #endregion Constructors

        #region Properties

        public static IEnumerable<FontFamily> AllFonts
        {
            get { return allFonts; }
        }

        #endregion Properties
    }
}
