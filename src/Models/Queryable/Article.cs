using System;

namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the Article table: a downloaded article; id is the article's Uid.
    /// </summary>
    public class Article
    {
        public long id;
        public DateTime last_updated;
    }
}
