/*
 * Reads and writes Article rows through the synchronization service, converting between model and
 * row with ArticleMapper.
 */
using System.Linq;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;
using TELTALIA.Models.Mappers;

namespace TELTALIA.DataAccess
{
    public class ArticleRepository : IArticleRepository
    {
        private SynchronizationService _syncService;
        private ArticleMapper _articleMapper;

        public ArticleRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _articleMapper = new ArticleMapper();
        }

        public Article GetByUid(long uid)
        {
            // The id column holds the article's uid; no match returns default.
            return _syncService.Query<Models.Queryable.Article>("SELECT * FROM Article WHERE id = @id", new { id = uid })
                .Select(x => _articleMapper.ToEntity(x))
                .FirstOrDefault();
        }

        public void Add(Article article)
        {
            // No id is generated here, unlike LevelRepository.Add, so the article must already
            // carry its uid.
            _syncService.Insert(_articleMapper.ToQueryable(article));
        }

        public void Update(Article article)
        {
            _syncService.Update(_articleMapper.ToQueryable(article));
        }
    }
}
