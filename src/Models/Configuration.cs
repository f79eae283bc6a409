namespace TELTALIA.Models
{
    /// <summary>
    /// Application settings, filled by ConfigurationService.LoadApplicationConfiguration.
    /// </summary>
    public class Configuration
    {
        public CoachLimitedConfiguration CoachLimitedConfiguration { get; set; }
        /// <summary>
        /// Shown as it is in the sales screen's price texts.
        /// </summary>
        public string CoachVersionPrice { get; set; }
    }
}
