namespace TELTALIA.Models
{
    /// <summary>
    /// One line of a team's line-up: the player on each of the six positions, or null.
    /// </summary>
    public class Line
    {
        public Player Goaltender { get; set; }
        public Player LeftDefender { get; set; }
        public Player RightDefender { get; set; }
        public Player LeftWing { get; set; }
        public Player Center { get; set; }
        public Player RightWing { get; set; }

        public bool IsEmpty
        {
            get
            {
                return Goaltender == null && LeftDefender == null && RightDefender == null
                    && LeftWing == null && Center == null && RightWing == null;
            }
        }
    }
}
