namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the PlayerInTeam table; keyed by both columns.
    /// </summary>
    public class PlayerInTeam
    {
        public string player_id;
        public string team_id;
    }
}
