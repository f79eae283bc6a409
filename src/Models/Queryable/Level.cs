namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Level table.
    /// </summary>
    public class Level
    {
        public string id;
        public string name;
        public bool can_be_removed;
        public bool can_be_renamed;
    }
}
