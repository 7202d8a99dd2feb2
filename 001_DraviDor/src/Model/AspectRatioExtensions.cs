/*
 * Maps each AspectRatio value to its width-to-height proportion as a WPF Size, for example 16 by 9
 * for Wide. Any other value throws ArgumentException. Cinema's 64 by 27 is about 2.37 to 1.
 */
using System.Windows;

namespace DraviDor.Model
{
    public static class AspectRatioExtensions
    {
        public static Size AsSize(this AspectRatio ratio)
        {
            switch (ratio)
            {
                case AspectRatio.Standard:
                    return new Size(4, 3);
                case AspectRatio.Wide:
                    return new Size(16, 9);
                case AspectRatio.Cinema:
                    return new Size(64, 27);
                default:
                    throw new System.ArgumentException("Unrecognized aspect ratio: " + ratio.ToString());
            }
        }
    }
}
