using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface IArticleRepository
    {
        /// <summary>
        /// The downloaded copy of the article, or null.
        /// </summary>
        Article GetByUid(long uid);
        void Add(Article article);
        void Update(Article article);
    }
}
