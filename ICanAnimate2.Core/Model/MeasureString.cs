/*
 * Measures the drawn width of a string in a named font, falling back to a generic sans-serif
 * family when the name or its styles are unavailable. The width comes from the bounds of the
 * outline path. Trailing spaces add no outline, so their width is estimated separately.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ICanAnimate2.Model
{
    public static class MeasureString
    {
        public static FontStyle? GetValidStyle(FontFamily family, FontStyle style)
        {
            if (family.IsStyleAvailable(style))
                return style;
            // Tried in order; the first style the family supports is returned, or null when it
            // supports none of them.
            FontStyle[] stylesToTry = { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Underline, FontStyle.Strikeout };
            foreach (var s in stylesToTry)
            {
                if (family.IsStyleAvailable(s))
                    return s;
            }
            return null;
        }

        public static FontFamily GetFontFamilyOrDefault(string familyName)
        {
            try
            {
                return new FontFamily(familyName);
            }
            catch
            {
                return FontFamily.GenericSansSerif;
            }
        }

        public static double Measure(string text, string fontFamily, double fontHeight)
        {
            FontFamily family = GetFontFamilyOrDefault(fontFamily);
            FontStyle? style = GetValidStyle(family, FontStyle.Regular);
            if (style == null)
            {
                family = FontFamily.GenericSansSerif;
                style = FontStyle.Regular;
            }

            // GenericTypographic avoids the extra padding that the default string format adds
            // around text.
            var sf = StringFormat.GenericTypographic;
            GraphicsPath graphicsPath = new GraphicsPath();
            graphicsPath.AddString(
                text,
                family,
                (int)style.Value,
                (float)fontHeight,
                new Point(0, 0),
                sf);

            // Only trailing space characters are counted; tabs and other whitespace are not
            // measured.
            int numTrailing = text.Length - text.TrimEnd(' ').Length;
            float trailingDashWidth = 0f;
            if (numTrailing > 0)
            {
                GraphicsPath pathOneDashPlusOneSpace = new GraphicsPath();
                pathOneDashPlusOneSpace.AddString(
                   "..",
                   family,
                   (int)FontStyle.Regular,
                   (float)fontHeight,
                   new Point(0, 0),
                   sf);
                GraphicsPath pathTwoDashesPlusTwoSpaces = new GraphicsPath();
                pathTwoDashesPlusTwoSpaces.AddString(
                   ". .",
                   family,
                   (int)FontStyle.Regular,
                   (float)fontHeight,
                   new Point(0, 0),
                   sf);

                // The two strings differ only by one space between the same glyphs, so the
                // difference in bounds is the width of one space. Three trailing spaces add three
                // times that width.
                float trailingPair = pathTwoDashesPlusTwoSpaces.GetBounds().Width - pathOneDashPlusOneSpace.GetBounds().Width;
                pathOneDashPlusOneSpace.Dispose();
                pathTwoDashesPlusTwoSpaces.Dispose();
                trailingDashWidth = numTrailing * trailingPair;
            }

            // Uses the right edge rather than the width, so any offset of the first glyph from the
            // origin is included.
            double width = graphicsPath.GetBounds().Right + trailingDashWidth;
            graphicsPath.Dispose();
            return width;
        }
    }
}
