/*
 * Stores levels through the synchronization service, mapping model to row with LevelMapper; Update
 * and Remove find the row through the level's existing id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;
using TELTALIA.Models.Mappers;

namespace TELTALIA.DataAccess
{
    public class LevelRepository
    {
        private SynchronizationService _syncService;
        private LevelMapper _levelMapper;

        public LevelRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _levelMapper = new LevelMapper();
        }

        /// <summary>
        /// In the order they were added.
        /// </summary>
        public IEnumerable<Level> GetAll()
        {
            // ToList runs the query now, so the result is a snapshot that later changes do not
            // alter.
            return _syncService.Query<Models.Queryable.Level>("SELECT * FROM Level ORDER BY rowid")
                .Select(x => _levelMapper.ToEntity(x)).ToList();
        }

        /// <summary>
        /// The level gets a new id before it is inserted.
        /// </summary>
        public void Add(Level level)
        {
            // Any id the caller set is overwritten, and the caller's object keeps the new id, so
            // it can be passed to Update or Remove afterwards.
            level.Id = Guid.NewGuid();
            _syncService.Insert(_levelMapper.ToQueryable(level));
        }

        public void Update(Level level)
        {
            _syncService.Update(_levelMapper.ToQueryable(level));
        }

        public void Remove(Level level)
        {
            _syncService.Delete(_levelMapper.ToQueryable(level));
        }
    }
}
