/*
 * Read-only lookup of background colours by integer id through the synchronization service, mapped
 * with AppBackgroundColorMapper.
 */
using System.Linq;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;
using TELTALIA.Models.Mappers;

namespace TELTALIA.DataAccess
{
    public class BackgroundColorRepository : IBackgroundColorRepository
    {
        private SynchronizationService _syncService;
        private AppBackgroundColorMapper _colorMapper;

        public BackgroundColorRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _colorMapper = new AppBackgroundColorMapper();
        }

        public AppBackgroundColor GetById(int id)
        {
            // The id is bound as a parameter; an unknown id returns default rather than throwing.
            return _syncService.Query<Models.Queryable.AppBackgroundColor>("SELECT * FROM AppBackgroundColor WHERE id = @id", new { id = id })
                .Select(x => _colorMapper.ToEntity(x))
                .FirstOrDefault();
        }
    }
}
