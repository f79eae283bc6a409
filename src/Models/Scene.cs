using System;

namespace TELTALIA.Models
{
    /// <summary>
    /// A file of the user: an animation, a picture or a video. A purchased scene the user deletes
    /// is only hidden.
    /// </summary>
    public class Scene
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Keypoints { get; set; }
        public SceneType Type { get; set; }
        public SceneFlags Flags { get; set; }
        public bool IsHidden { get; set; }
    }
}
