namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Line table; each position holds a Player id or null.
    /// </summary>
    public class Line
    {
        public string id;
        public string team_id;
        public string goaltender;
        public string left_defender;
        public string right_defender;
        public string left_wing;
        public string center;
        public string right_wing;
    }
}
