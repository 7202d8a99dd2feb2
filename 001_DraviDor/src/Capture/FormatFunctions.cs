using MediaCapture;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraviDor.Capture
{
    public static class FormatFunctions
    {
        /// <summary>
        /// Returns one compression type only, with duplicates removed, sorted by width then height.
        /// </summary>
        public static IEnumerable<StreamFormat> SortedFormatsForStream(CaptureStream stream)
        {
            if (stream == null || stream.SupportedFormats.Length == 0)
            {
                return Enumerable.Empty<StreamFormat>();
            }

            // Look just at uncompressed formats, and only fall back to using compressed
            // (i.e. MJPEG) if there are no uncompressed formats. Including both compressed and
            // uncompressed formats in the format list is confusing to the user. 
            IEnumerable<StreamFormat> formats = stream.SupportedFormats.Where(x => x.Compression == 0);
            if (formats.Count() == 0)
            {
                // No uncompressed formats: use whichever compression the first listed format uses.
                int comp = stream.SupportedFormats[0].Compression;
                formats = stream.SupportedFormats.Where(x => x.Compression == comp);
            }
            // Width in the high 32 bits and height in the low gives one key ordering by width,
            // then height. Example: 640x480 sorts before 640x720 and before 800x600.
            return formats.Distinct().OrderBy(x => (((ulong)x.Width << 32) | (ulong)x.Height));
        }

        /// <summary>
        /// Picks the narrowest format at least 640x480, the first of that width in sorted order,
        /// otherwise the first format; null when there are none.
        /// </summary>
        public static StreamFormat? DefaultFormat(IEnumerable<StreamFormat> formats)
        {
            if (!formats.Any())
            {
                return null;
            }
            var smallestBeyondVGA = formats.First();
            var options = formats.Where(x => x.Width >= 640 && x.Height >= 480);
            if (options.Count() > 0)
            {
                var minWidth = options.Select(x => x.Width).Min();
                smallestBeyondVGA = options.First(x => x.Width == minWidth);
            }

            return smallestBeyondVGA;
        }
    }
}
