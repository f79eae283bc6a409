/*
 * Builds Noesis colours from float components or from hex text, converting each channel to a byte
 * between 0 and 255.
 */
using System;
using System.Globalization;
using Noesis;

namespace NoesisExtensions.Utilities
{
    /// <summary>
    /// Colours from components between 0 and 1, or from hex text ("#RRGGBB" or "#AARRGGBB").
    /// </summary>
    public static class ColorFactory
    {
        public static Color FromRgb(float r, float g, float b)
        {
            return FromRgba(r, g, b, 1f);
        }

        public static Color FromRgba(float r, float g, float b, float a)
        {
            return Color.FromArgb(toByte(a), toByte(r), toByte(g), toByte(b));
        }

        public static Color FromRgb(string hex)
        {
            // uint.Parse throws on non-hex characters or on more than eight digits.
            var argb = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // With six digits or fewer, alpha is forced to FF, so "#336699" becomes 0xFF336699.
            // Eight digits keep their own alpha. Three digits are read as a number, not expanded.
            if (hex.TrimStart('#').Length <= 6)
            {
                argb |= 0xFF000000;
            }
            // Each shift moves one byte down: alpha is in bits 24 to 31, then red, green and blue.
            return Color.FromArgb((int)(argb >> 24), (int)(argb >> 16) & 0xFF, (int)(argb >> 8) & 0xFF, (int)argb & 0xFF);
        }

        /// <summary>
        /// Rounds component times 255 using Math.Round's default round-half-to-even, so 0.5 gives
        /// 127.5, which rounds to 128. Values are not clamped here.
        /// </summary>
        private static int toByte(float component)
        {
            return (int)Math.Round(component * 255);
        }
    }
}
