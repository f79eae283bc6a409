// Stand-in for NoesisGUI (not the real library): value types and graphics objects of the element
// tree (Point, Vector, Thickness, Color, Visibility, brushes, Geometry, image sources). Nothing is
// drawn: these only carry their values.
using System;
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

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }
    }

    public struct Color
    {
        public byte A { get; private set; }

        public byte R { get; private set; }

        public byte G { get; private set; }

        public byte B { get; private set; }

        /// <summary>Each component 0..255; values outside are clamped.</summary>
        public static Color FromArgb(int a, int r, int g, int b)
        {
            return new Color { A = clamp(a), R = clamp(r), G = clamp(g), B = clamp(b) };
        }

        private static byte clamp(int value)
        {
            return (byte)Math.Max(0, Math.Min(255, value));
        }

        /// <summary>"#RRGGBB".</summary>
        internal static Color Parse(string text)
        {
            var rgb = int.Parse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromArgb(255, rgb >> 16, (rgb >> 8) & 0xFF, rgb & 0xFF);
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
