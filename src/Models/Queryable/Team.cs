namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Team table. An original team has original_team_id equal to its id, a clone the
    /// id of its original.
    /// </summary>
    public class Team
    {
        public string id;
        public string original_team_id;
    }
}
