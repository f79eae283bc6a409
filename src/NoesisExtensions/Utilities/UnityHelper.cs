using UnityEngine;

namespace NoesisExtensions.Utilities
{
    public static class UnityHelper
    {
        /// <summary>A 1x1 texture that image bytes are later loaded into.</summary>
        public static Texture2D GetEmptyTexture()
        {
            return new Texture2D(1, 1);
        }
    }
}
