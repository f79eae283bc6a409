/*
 * Stores scenes in the synchronized Scene table, converting between the Scene model and its row
 * through SceneMapper. Every write goes through the SynchronizationService, and removing a scene
 * also drops its links to packages.
 */
using System.Collections.Generic;
using System.Linq;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;
using TELTALIA.Models.Mappers;

namespace TELTALIA.DataAccess
{
    public class SceneRepository : ISceneRepository
    {
        private SynchronizationService _syncService;
        private SceneMapper _sceneMapper;

        public SceneRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _sceneMapper = new SceneMapper();
        }

        /// <summary>
        /// The scene keeps its id (a downloaded article's scenes have the backend's ids).
        /// </summary>
        public void Add(Scene scene)
        {
            _syncService.Insert(_sceneMapper.ToQueryable(scene));
        }

        public IEnumerable<Scene> GetAll()
        {
            // Ordering by rowid returns scenes in the order they were inserted.
            return _syncService.Query<Models.Queryable.Scene>("SELECT * FROM Scene ORDER BY rowid")
                .Select(x => _sceneMapper.ToEntity(x)).ToList();
        }

        public void Update(Scene scene)
        {
            _syncService.Update(_sceneMapper.ToQueryable(scene));
        }

        public void Remove(Scene scene)
        {
            // The scene's SceneInPackage rows are deleted before the scene itself, inside one
            // transaction callback, so no package keeps a link to a removed scene.
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                _syncService.DeleteMany(_syncService.Query<Models.Queryable.SceneInPackage>("SELECT * FROM SceneInPackage WHERE scene_id = @scene_id",
                    new { scene_id = scene.Id.ToString() }));
                _syncService.Delete(_sceneMapper.ToQueryable(scene));
            });
        }
    }
}
