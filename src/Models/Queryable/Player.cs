namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Player table.
    /// </summary>
    public class Player
    {
        public string id;
        public string name;
    }
}
