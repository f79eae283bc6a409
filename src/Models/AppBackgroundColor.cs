namespace TELTALIA.Models
{
    /// <summary>
    /// Colour components from 0 to 1.
    /// </summary>
    public class AppBackgroundColor
    {
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
    }
}
