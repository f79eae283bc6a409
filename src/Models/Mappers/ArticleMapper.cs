namespace TELTALIA.Models.Mappers
{
    public class ArticleMapper
    {
        public Article ToEntity(Queryable.Article dbArticle)
        {
            return new Article
            {
                Uid = dbArticle.id,
                LastUpdated = dbArticle.last_updated
            };
        }
    }
}
