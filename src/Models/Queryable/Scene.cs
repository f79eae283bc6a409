namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Scene table.
    /// </summary>
    public class Scene
    {
        public string id;
        public string name;
        public string description;
        public string keypoints;
        public int type;
        public int flags;
        public bool is_hidden;
    }
}
