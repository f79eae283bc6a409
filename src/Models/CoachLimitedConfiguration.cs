namespace TELTALIA.Models
{
    /// <summary>
    /// Limits of a coach whose licence has expired.
    /// </summary>
    public class CoachLimitedConfiguration
    {
        public int MaxNumberOfCreatedPackages { get; set; }
    }
}
