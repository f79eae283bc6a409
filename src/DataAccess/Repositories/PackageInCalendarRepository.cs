/*
 * Stores packages scheduled on calendar dates through SynchronizationService. Adding copies an
 * existing package, its scene links and its team, then writes a PackageInCalendar row that shares
 * the copy's id and holds the date. Reads go through the PackageInCalendarBrowse view and are
 * mapped to entities by PackageInCalendarMapper. Removal delegates to the team and package
 * repositories inside one transaction callback, and checkDateTime guards every date written.
 */
using TELTALIA.Models.Mappers;
using TELTALIA.Models.Queryable;
using Microsoft.Data.Sqlite;
using SqliteExtensions.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTALIA.DataAccess.Repositories
{
    public class PackageInCalendarRepository : IPackageInCalendarRepository
    {
        private SynchronizationService _syncService;
        private ITeamRepository _teamRepository;
        private IPackageRepository _packageRepository;

        /// <summary>
        /// Maps PackageInCalendarBrowse rows to PackageInCalendar entities for GetById and
        /// GetBetwen.
        /// </summary>
        private PackageInCalendarMapper _picMapper;

        public PackageInCalendarRepository(SynchronizationService syncService, ITeamRepository teamRepository, IPackageRepository packageRepository)
        {
            this._syncService = syncService;
            this._teamRepository = teamRepository;
            this._packageRepository = packageRepository;
            _picMapper = new PackageInCalendarMapper();
        }

        /// <summary>
        /// Schedules a copy of an existing package: the package row, its scene links and its team
        /// are duplicated under new ids, and a calendar row with the copy's id records the date.
        /// </summary>
        public Models.PackageInCalendar AddFromExistingPackage(Models.Package package, DateTime date, Models.Team team)
        {
            // Rejects an invalid time before anything is written.
            checkDateTime(date);
            Models.PackageInCalendar result = null;
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                // First throws if the package id is not in the database.
                var dbPackage = _syncService.Query<Package>("SELECT * FROM Package WHERE id = @id", new { id = package.Id.ToString() }).First();
                dbPackage.id = Guid.NewGuid().ToString();
                // The copy belongs to no group.
                dbPackage.group_id = null;

                // Each calendar entry gets its own clone of the team, and the copied package
                // points to that clone.
                var clonedTeam = _teamRepository.Clone(team);
                dbPackage.team_id = clonedTeam.Id.ToString();

                var dbScenesInPackages = _syncService.Query<SceneInPackage>(@"SELECT * FROM SceneInPackage WHERE package_id = @package_id", new { package_id = package.Id.ToString() });
                foreach (var sip in dbScenesInPackages)
                {
                    // Repointing the loaded rows and inserting them creates new link rows for the
                    // copy; the source package keeps its own links.
                    sip.package_id = dbPackage.id;
                }


                // The package row is inserted before the scene links and calendar row that refer
                // to its id.
                _syncService.Insert(dbPackage);
                _syncService.InsertMany(dbScenesInPackages);

                _syncService.Insert(new Models.Queryable.PackageInCalendar
                {
                    id = dbPackage.id,
                    date = date
                });
                // Assigned inside the callback and built from the copied row, so it carries the
                // new id and the given date.
                result = new Models.PackageInCalendar
                {
                    Id = new Guid(dbPackage.id),
                    Uid = 0,
                    GroupId = null,
                    TeamId = null,
                    Name = dbPackage.name,
                    Description = dbPackage.description,
                    Keypoints = dbPackage.keypoints,
                    Type = Models.PackageType.Single,
                    Date = date,
                };
            });
            return result;
        }

        public void Update(Models.PackageInCalendar packageInCalendar)
        {
            // Applies the same time rule as on add; only the date is written, keyed by the entry's
            // id.
            checkDateTime(packageInCalendar.Date);
            _syncService.Update(new Models.Queryable.PackageInCalendar
            {
                id = packageInCalendar.Id.ToString(),
                date = packageInCalendar.Date
            });
        }

        public void Remove(Models.PackageInCalendar packageInCalendar)
        {
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                // TeamId.Value throws InvalidOperationException when the entry has no team; the
                // team is removed before the package that shares the entry's id.
                _teamRepository.Remove(_teamRepository.GetById(packageInCalendar.TeamId.Value));
                _packageRepository.Remove(_packageRepository.GetById(packageInCalendar.Id));
            });
        }

        public Models.PackageInCalendar GetById(Guid id)
        {
            // Returns null when no row matches.
            return _syncService.Query<PackageInCalendarBrowse>("SELECT * FROM PackageInCalendarBrowse WHERE id = @id", new { id = id.ToString() })
                .Select(x => _picMapper.ToEntity(x))
                .FirstOrDefault();
        }

        public List<Models.PackageInCalendar> GetBetwen(DateTime fromDate, DateTime toDate, Models.Team team)
        {
            // Both bounds are inclusive, and rows are matched on the view's original_team_id
            // against the given team's id.
            return _syncService.Query<PackageInCalendarBrowse>("SELECT * FROM PackageInCalendarBrowse WHERE date >= @startDate AND date <= @endDate AND original_team_id=@team_id", new { startDate = fromDate, endDate = toDate, team_id = team.Id.ToString() })
                .Select(x => _picMapper.ToEntity(x)).ToList();
        }

        /// <summary>
        /// Accepts only quarter-hour times from 04:00 on, with zero seconds and milliseconds. For
        /// example, 09:45:00 passes, 03:45 fails the hour check and 10:10 fails the minute check;
        /// each failure throws a bare ArgumentException.
        /// </summary>
        private void checkDateTime(DateTime dateTime)
        {
            if (dateTime.Hour < 4 || dateTime.Hour >= 24)
            {
                throw new ArgumentException();
            }
            if (dateTime.Second != 0 || dateTime.Millisecond != 0)
            {
                throw new ArgumentException();
            }
            if (dateTime.Minute % 15 != 0)
            {
                throw new ArgumentException();
            }
        }
    }
}
