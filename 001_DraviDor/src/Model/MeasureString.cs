/*
 * Measures the rendered width of text with GDI+ paths, falling back to sans-serif when the family
 * cannot be created or has no usable style.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DraviDor.Model
{
	public static class MeasureString
	{
		public static FontStyle? GetValidStyle(FontFamily family, FontStyle style)
		{
			if (family.IsStyleAvailable(style))
				return style;
			else {
				// Tried in this order, so the first style the family supports wins; null means
				// none is available.
				var styles = new FontStyle[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Underline, FontStyle.Strikeout };
				foreach (var s in styles) {
					if (family.IsStyleAvailable(s))
						return s;
				}
				return null;
			}
		}

		public static FontFamily GetFontFamilyOrDefault(string familyName)
		{
			try {
				return new FontFamily(familyName);
			} catch {
				//Exceptional case, can't find font by that name
				return FontFamily.GenericSansSerif;
			}
		}

		public static double Measure(string text, string fontFamily, double fontHeight)
		{
			var family = GetFontFamilyOrDefault(fontFamily);
			var style = GetValidStyle(family, FontStyle.Regular);
			if (style == null) {
				family = FontFamily.GenericSansSerif;
				style = FontStyle.Regular;
			}

			var renderFlags = StringFormat.GenericTypographic;

			using GraphicsPath path = new GraphicsPath();
			path.AddString(text, family, (int)style, (float)fontHeight, new Point(0, 0), renderFlags);

			// Path bounds ignore trailing blanks, so each trailing space is priced as the width
			// gained by putting a space between two dots. For example, 20 for ". ." minus 14 for
			// ".." gives 6, and three spaces add 18.
			int trailingSpaces = text.Length - text.TrimEnd(' ').Length;
			float trailingSpacesWidth = 0;
			if (trailingSpaces > 0) {
				using GraphicsPath twoDotsPath = new GraphicsPath();
				twoDotsPath.AddString("..", family, (int)FontStyle.Regular, (float)fontHeight, new Point(0, 0), renderFlags);

				using GraphicsPath dotSpaceDotPath = new GraphicsPath();
				dotSpaceDotPath.AddString(". .", family, (int)FontStyle.Regular, (float)fontHeight, new Point(0, 0), renderFlags);

				float trailingSpaceWidth = dotSpaceDotPath.GetBounds().Width - twoDotsPath.GetBounds().Width;
				trailingSpacesWidth = trailingSpaces * trailingSpaceWidth;
			}

			// Right rather than Width keeps any offset of the first glyph from the origin.
			return path.GetBounds().Right + trailingSpacesWidth ;
		}
	}
}
