using System;

namespace TELTALIA.Models
{
    /// <summary>
    /// A package sold or given out by the backend; Uid is the backend's id of it.
    /// </summary>
    public class Article
    {
        public long Uid { get; set; }
        public string Name { get; set; }
        public string AppleId { get; set; }
        public string GoogleId { get; set; }
        public bool ProductionReady { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
