namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Tag table.
    /// </summary>
    public class Tag
    {
        public string id;
        public string name;
    }
}
