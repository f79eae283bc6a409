// Stand-in for the Unity engine API (not Unity itself): Texture2D and the ImageConversion
// extension LoadImage. Nothing is decoded or drawn: LoadImage takes the bytes and drops them.
namespace UnityEngine
{
    public class Texture2D
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public static class ImageConversion
    {
        /// <summary>Drops the bytes; true, as nothing is decoded.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return true;
        }
    }
}
