namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Package table.
    /// </summary>
    public class Package
    {
        public string id;
        public long uid;
        public string group_id;
        public string team_id;
        public string name;
        public string description;
        public string keypoints;
        public int type;
    }
}
