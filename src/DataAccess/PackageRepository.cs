/*
 * Stores packages, their groups and their ordered scene lists through the synchronization service,
 * mapping rows with PackageMapper and SceneMapper. Groups are packages too: a member points at its
 * group through group_id, and the listing queries keep calendar copies out. Multi-step writes run
 * inside ExecuteInTransactionIfAlreadyExists, and AddPackageToGroup raises AddedPackageToGroup
 * after its write, so listeners read stored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;
using TELTALIA.Models.Mappers;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// A package's group is its group_id; a package whose id is also in PackageInCalendar is a
    /// calendar copy and belongs to no list of packages.
    /// </summary>
    public class PackageRepository : IPackageRepository
    {
        private SynchronizationService _syncService;
        private PackageMapper _packageMapper;
        private SceneMapper _sceneMapper;

        /// <summary>
        /// Arguments are the package, then the group; raised only by AddPackageToGroup, not when a
        /// package leaves a group.
        /// </summary>
        public event Action<Package, Package> AddedPackageToGroup;

        public PackageRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _packageMapper = new PackageMapper();
            _sceneMapper = new SceneMapper();
        }

        public IEnumerable<Package> GetTopPackages()
        {
            // Ordering by rowid lists packages in the order their rows were inserted.
            return _syncService.Query<Models.Queryable.Package>(@"
                SELECT * FROM Package
                WHERE group_id IS NULL AND id NOT IN (SELECT id FROM PackageInCalendar)
                ORDER BY rowid")
                .Select(x => _packageMapper.ToEntity(x)).ToList();
        }

        public IEnumerable<Package> GetPackagesInGroup(Package group)
        {
            // Ids are bound as Guid.ToString() text, as in every query here, so stored ids must be
            // in that form.
            return _syncService.Query<Models.Queryable.Package>("SELECT * FROM Package WHERE group_id = @group_id ORDER BY rowid",
                new { group_id = group.Id.ToString() })
                .Select(x => _packageMapper.ToEntity(x)).ToList();
        }

        public int GetCreatedPackageCount()
        {
            // Rows are loaded and counted in memory; only Single-type packages that are not
            // calendar copies count.
            return _syncService.Query<Models.Queryable.Package>(@"
                SELECT * FROM Package
                WHERE type = @type AND id NOT IN (SELECT id FROM PackageInCalendar)",
                new { type = (int)PackageType.Single }).Count;
        }

        public Package GetById(Guid id)
        {
            // Unlike GetByUid, this does not skip calendar copies, so it finds a calendar entry's
            // package by the entry's id.
            return _syncService.Query<Models.Queryable.Package>("SELECT * FROM Package WHERE id = @id", new { id = id.ToString() })
                .Select(x => _packageMapper.ToEntity(x))
                .FirstOrDefault();
        }

        public Package GetByUid(long uid)
        {
            // Several matches give the first row returned; no match gives default.
            return _syncService.Query<Models.Queryable.Package>("SELECT * FROM Package WHERE uid = @uid AND id NOT IN (SELECT id FROM PackageInCalendar)",
                new { uid = uid })
                .Select(x => _packageMapper.ToEntity(x))
                .FirstOrDefault();
        }

        /// <summary>
        /// The package gets a new id before it is inserted.
        /// </summary>
        public void Add(Package package)
        {
            package.Id = Guid.NewGuid();
            _syncService.Insert(_packageMapper.ToQueryable(package));
        }

        public void Update(Package package)
        {
            _syncService.Update(_packageMapper.ToQueryable(package));
        }

        /// <summary>
        /// Removes the package with its scene links and calendar row. Packages in a removed group
        /// are moved to the top level.
        /// </summary>
        public void Remove(Package package)
        {
            // Scenes themselves stay; only the package's links go. Removing a group G that holds A
            // and B leaves A and B with group_id null, so GetTopPackages lists them again.
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                var id = package.Id.ToString();
                _syncService.DeleteMany(_syncService.Query<Models.Queryable.SceneInPackage>("SELECT * FROM SceneInPackage WHERE package_id = @package_id",
                    new { package_id = id }));
                _syncService.DeleteMany(_syncService.Query<Models.Queryable.PackageInCalendar>("SELECT * FROM PackageInCalendar WHERE id = @id",
                    new { id = id }));
                var packagesInGroup = _syncService.Query<Models.Queryable.Package>("SELECT * FROM Package WHERE group_id = @group_id",
                    new { group_id = id });
                foreach (var packageInGroup in packagesInGroup)
                {
                    // Only the loaded row objects change; UpdateMany writes them back, and
                    // receives an empty list when the package had no members.
                    packageInGroup.group_id = null;
                }
                _syncService.UpdateMany(packagesInGroup);
                _syncService.Delete(_packageMapper.ToQueryable(package));
            });
        }

        public void AddPackageToGroup(Package group, Package package)
        {
            package.GroupId = group.Id;
            // The caller's object is changed and saved before the event fires.
            Update(package);
            AddedPackageToGroup?.Invoke(package, group);
        }

        public void RemovePackageFropGroup(Package group, Package package)
        {
            package.GroupId = null;
            // A cleared GroupId puts the package back among the top packages; no event is raised.
            Update(package);
        }

        public IEnumerable<SceneInPackage> GetAllScenesInPackage(Package package)
        {
            // The inner join drops links to scenes that no longer exist; each SceneInPackage
            // carries only its Scene, in link insertion order, and a scene linked twice appears
            // twice.
            return _syncService.Query<Models.Queryable.Scene>(@"
                SELECT s.*
                FROM
                    SceneInPackage sip
                    INNER JOIN Scene s ON s.id = sip.scene_id
                WHERE sip.package_id = @package_id
                ORDER BY sip.rowid", new { package_id = package.Id.ToString() })
                .Select(x => new SceneInPackage { Scene = _sceneMapper.ToEntity(x) }).ToList();
        }

        public void UpdateSceneInPackage(Package package, IEnumerable<SceneInPackage> scenesInPackage)
        {
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                var packageId = package.Id.ToString();
                _syncService.DeleteMany(_syncService.Query<Models.Queryable.SceneInPackage>("SELECT * FROM SceneInPackage WHERE package_id = @package_id",
                    new { package_id = packageId }));
                // Old links are deleted and the new ones inserted in list order, so their rowids
                // follow it: passing S2 then S1 reads back as S2, S1. An empty list leaves the
                // package with no scenes.
                _syncService.InsertMany(scenesInPackage.Select(x => new Models.Queryable.SceneInPackage
                {
                    package_id = packageId,
                    scene_id = x.Scene.Id.ToString()
                }).ToList());
            });
        }
    }
}
