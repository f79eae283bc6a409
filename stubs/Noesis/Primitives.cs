// Stand-in for NoesisGUI (not the real library): value types and graphics objects of the element
// tree (Point, Vector, Thickness, Color, Visibility, brushes, Geometry, image sources). Nothing is
// drawn: these only carry their values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Noesis
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    public struct Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public static Vector operator -(Point a, Point b)
        {
            return new Vector(a.X - b.X, a.Y - b.Y);
        }
    }

    public struct Vector
    {
        public Vector(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public struct Thickness
    {
        public Thickness(float uniformLength)
        {
            Left = Top = Right = Bottom = uniformLength;
        }

        public Thickness(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }

        /// <summary>"1", "1,2" (horizontal, vertical) or "1,2,3,4"; commas or spaces.</summary>
        internal static Thickness Parse(string text)
        {
            var parts = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var values = Array.ConvertAll(parts, part => float.Parse(part, CultureInfo.InvariantCulture));
            return values.Length == 4 ? new Thickness(values[0], values[1], values[2], values[3])
                : values.Length == 2 ? new Thickness(values[0], values[1], values[0], values[1])
                : new Thickness(values[0]);
        }
    }

    public struct Color
    {
        private static readonly Dictionary<string, uint> _named = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            { "Transparent", 0x00FFFFFF },
            { "White", 0xFFFFFFFF },
            { "Black", 0xFF000000 },
            { "Red", 0xFFFF0000 },
            { "Green", 0xFF008000 },
            { "Blue", 0xFF0000FF },
        };

        public byte A { get; private set; }

        public byte R { get; private set; }

        public byte G { get; private set; }

        public byte B { get; private set; }

        /// <summary>Each component 0..255; values outside are clamped.</summary>
        public static Color FromArgb(int a, int r, int g, int b)
        {
            return new Color { A = Clamp(a), R = Clamp(r), G = Clamp(g), B = Clamp(b) };
        }

        private static byte Clamp(int value)
        {
            return (byte)Math.Max(0, Math.Min(255, value));
        }

        /// <summary>"#RRGGBB", "#AARRGGBB" or a few color names.</summary>
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (!_named.TryGetValue(text, out var argb))
            {
                var hex = text.StartsWith("#", StringComparison.Ordinal) ? text.Substring(1) : "";
                argb = uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return FromArgb((int)(argb >> 24), (int)(argb >> 16) & 0xFF, (int)(argb >> 8) & 0xFF, (int)argb & 0xFF);
        }
    }

    public abstract class Brush
    {
        internal Brush()
        {
        }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    /// <summary>A geometry keeps the path text it was made from; nothing is computed from it.</summary>
    public class Geometry
    {
        private readonly string _data;

        private Geometry(string data)
        {
            _data = data;
        }

        public static Geometry Parse(string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            return new Geometry(source.Trim());
        }

        public override string ToString()
        {
            return _data;
        }
    }

    public abstract class ImageSource
    {
        internal ImageSource()
        {
        }
    }

    /// <summary>An image source showing a Unity texture.</summary>
    public class TextureSource : ImageSource
    {
        public TextureSource(UnityEngine.Texture2D texture)
        {
        }
    }
}
