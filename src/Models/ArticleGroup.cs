using System.Collections.Generic;

namespace TELTALIA.Models
{
    /// <summary>
    /// A group of articles of an organisation; Uid 0 is the portal's own group.
    /// </summary>
    public class ArticleGroup
    {
        public long Uid { get; set; }
        public string Name { get; set; }
        public IEnumerable<Article> Articles { get; set; }
    }
}
