// Stand-in for the Unity engine API (not Unity itself): Texture2D and the ImageConversion
// extension LoadImage. Nothing is decoded or drawn: LoadImage keeps the bytes and reports
// whether they start like a PNG or JPEG file.
namespace UnityEngine
{
    public class Texture2D
    {
        private readonly int _width;
        private readonly int _height;
        internal byte[] ImageData;

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Keeps the bytes in the texture; true when they look like PNG or JPEG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null)
            {
                return false;
            }
            bool isPng = data.Length >= 8
                && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47
                && data[4] == 0x0D && data[5] == 0x0A && data[6] == 0x1A && data[7] == 0x0A;
            bool isJpeg = data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!isPng && !isJpeg)
            {
                return false;
            }
            tex.ImageData = data;
            return true;
        }
    }
}
