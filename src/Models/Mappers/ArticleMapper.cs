/*
 * Converts between the Article model and its row: the article's Uid is the row's id and
 * LastUpdated its last_updated column, and no other field is kept.
 */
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

        public Queryable.Article ToQueryable(Article article)
        {
            return new Queryable.Article
            {
                id = article.Uid,
                last_updated = article.LastUpdated
            };
        }
    }
}
