/*
 * Scene content kinds: Animation is 0, Picture 1, Video 2.
 */
namespace TELTALIA.Models
{
    public enum SceneType
    {
        Animation,
        Picture,
        Video
    }
}
