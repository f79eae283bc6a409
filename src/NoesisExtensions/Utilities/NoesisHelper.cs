/*
 * Geometry helper that returns the Euclidean distance between two Noesis points as a float.
 */
using System;
using Noesis;

namespace NoesisExtensions.Utilities
{
    public static class NoesisHelper
    {
        /// <summary>The distance between two points.</summary>
        public static float Norm(Point a, Point b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }
}
