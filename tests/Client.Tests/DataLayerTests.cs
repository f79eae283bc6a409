using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using SqliteExtensions.DataMigration;
using SqliteExtensions.Synchronization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTALIA;
using TELTALIA.DataAccess;
using TELTALIA.DataAccess.Migrations;
using TELTALIA.DataAccess.Repositories;
using TELTALIA.Models;
using UnityEngine.StandIn;
using Xunit;
using Q = TELTALIA.Models.Queryable;

namespace Client.Tests
{
    /// <summary>
    /// The data layer as the app builds it: a user database set up through DataAccessSetup in a
    /// fresh persistentDataPath, written through SynchronizationService.
    /// </summary>
    [Collection("UnityEngine stand-in")]
    public class DataLayerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DataLayerTests", Guid.NewGuid().ToString());
        private readonly SqliteConnection _connection = new SqliteConnection();
        private readonly SynchronizationService _sync;
        private readonly PackageRepository _packages;
        private readonly TeamRepository _teams;
        private readonly PlayerRepository _players;
        private readonly PackageInCalendarRepository _calendar;
        private readonly DateTime _date = new DateTime(2024, 5, 6, 10, 45, 0);

        public DataLayerTests()
        {
            EngineLoop.PersistentDataPath = _folder;
            var migrator = new DataMigrator(MigrationScripts.All);
            _sync = new SynchronizationService(_connection, null, new JsonSerializer(), migrator);
            new DataAccessSetup(_connection, migrator).SetupDatabaseForUser(7);
            _packages = new PackageRepository(_sync);
            _teams = new TeamRepository(_sync);
            _players = new PlayerRepository(_sync);
            _calendar = new PackageInCalendarRepository(_sync, _teams, _packages);
        }

        public void Dispose()
        {
            _connection.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        private Player addPlayer(string name)
        {
            var player = new Player { Name = name };
            _players.Add(player);
            return player;
        }

        /// <summary>An original team with one line: the first player in goal and at centre.</summary>
        private Team addTeam(params Player[] players)
        {
            var id = Guid.NewGuid().ToString();
            _sync.Insert(new Q.Team { id = id, original_team_id = id });
            _sync.InsertMany(players.Select(x => new Q.PlayerInTeam { player_id = x.Id.ToString(), team_id = id }).ToList());
            var first = players.First().Id.ToString();
            _sync.Insert(new Q.Line { id = Guid.NewGuid().ToString(), team_id = id, goaltender = first, center = first });
            return _teams.GetById(new Guid(id));
        }

        private List<Q.Line> linesOf(Team team) => _sync.Query<Q.Line>("SELECT * FROM Line WHERE team_id = @id", new { id = team.Id.ToString() });
        private List<Q.PlayerInTeam> membershipsOf(Player player) => _sync.Query<Q.PlayerInTeam>("SELECT * FROM PlayerInTeam WHERE player_id = @id", new { id = player.Id.ToString() });

        [Fact]
        public void SetupDatabaseForUser_CreatesTheUsersFileWithSchemaAndSyncTables_Once()
        {
            Assert.True(File.Exists(Path.Combine(_folder, "User7.db")));
            var names = _sync.Query<SchemaObject>("SELECT name FROM sqlite_master").Select(x => x.name).ToList();
            Assert.Subset(new HashSet<string>(names), new HashSet<string> { "Package", "SceneInPackage", "PackageInCalendarBrowse", "Player", "Log", "SynchronizationLog" });
            // A second setup opens the same file and runs no script again.
            var setup = new DataAccessSetup(_connection, new DataMigrator(MigrationScripts.All));
            setup.SetupDatabaseForUser(7);
            Assert.True(setup.IsDatabaseSetup);
        }

        public class SchemaObject { public string name; }

        [Fact]
        public void AddFromExistingPackage_ClonesPackageScenesAndTeam_GetBetwenFindsItByOriginalTeam()
        {
            var player = addPlayer("Anna");
            var team = addTeam(player);
            var scene = new Q.Scene { id = Guid.NewGuid().ToString(), name = "Drill" };
            _sync.Insert(scene);
            var package = new Package { Name = "Monday", TeamId = team.Id };
            _packages.Add(package);
            _sync.Insert(new Q.SceneInPackage { package_id = package.Id.ToString(), scene_id = scene.id });

            var entry = _calendar.AddFromExistingPackage(package, _date, team);

            Assert.NotEqual(package.Id, entry.Id);
            var stored = _calendar.GetById(entry.Id);
            Assert.Equal("Monday", stored.Name);
            Assert.NotEqual(team.Id, stored.TeamId);
            Assert.Equal("Anna", _teams.GetById(stored.TeamId.Value).Lineup.Single().Goaltender.Name);
            Assert.Equal(scene.id, _packages.GetAllScenesInPackage(stored).Single().Scene.Id.ToString());
            Assert.Single(_packages.GetAllScenesInPackage(package));
            Assert.DoesNotContain(_packages.GetTopPackages(), x => x.Id == entry.Id);

            Assert.Equal(entry.Id, _calendar.GetBetwen(_date, _date, team).Single().Id);
            Assert.Empty(_calendar.GetBetwen(_date.AddMinutes(15), _date.AddDays(1), team));
            Assert.Empty(_calendar.GetBetwen(_date, _date, addTeam(player)));

            _calendar.Remove(stored);
            Assert.Empty(_calendar.GetBetwen(_date, _date, team));
            Assert.Null(_teams.GetById(stored.TeamId.Value));
            Assert.NotNull(_teams.GetById(team.Id));
        }

        [Fact]
        public void CalendarDates_MustSitOnQuarterHoursWithoutSeconds()
        {
            var team = addTeam(addPlayer("Anna"));
            var package = new Package { Name = "Monday" };
            _packages.Add(package);

            Assert.Throws<ArgumentException>(() => _calendar.AddFromExistingPackage(package, _date.AddMinutes(5), team));
            Assert.Throws<ArgumentException>(() => _calendar.AddFromExistingPackage(package, _date.AddSeconds(1), team));
            Assert.Throws<ArgumentException>(() => _calendar.AddFromExistingPackage(package, _date.AddMilliseconds(1), team));
            Assert.Empty(_calendar.GetBetwen(_date.AddDays(-1), _date.AddDays(1), team));

            var entry = _calendar.AddFromExistingPackage(package, _date, team);
            entry.Date = _date.AddMinutes(7);
            Assert.Throws<ArgumentException>(() => _calendar.Update(entry));
            entry.Date = _date.AddHours(2);
            _calendar.Update(entry);
            Assert.Equal(_date.AddHours(2), _calendar.GetById(entry.Id).Date);
        }

        [Fact]
        public void PlayerRemove_LeavesClonedTeamsAlone_AndKeepsTheRowWhileACloneListsThePlayer()
        {
            var anna = addPlayer("Anna");
            var ben = addPlayer("Ben");
            var free = addPlayer("Free");
            var team = addTeam(anna, ben);
            var clone = _teams.Clone(team);
            Player deleted = null;
            _players.PlayersChanged += (inserted, updated, removed) => deleted = removed;

            _players.Remove(anna);

            Assert.Same(anna, deleted);
            var originalLine = linesOf(team).Single();
            Assert.Null(originalLine.goaltender);
            Assert.Null(originalLine.center);
            Assert.Equal(anna.Id.ToString(), linesOf(clone).Single().center);
            Assert.Equal(clone.Id.ToString(), membershipsOf(anna).Single().team_id);
            Assert.Equal("Anna", _players.GetById(anna.Id).Name);
            // Anna is now only in a clone, so GetAll leaves her out; a player in no team stays.
            Assert.Equal(new[] { "Ben", "Free" }, _players.GetAll().Select(x => x.Name).OrderBy(x => x));

            var solo = addPlayer("Solo");
            addTeam(solo);
            _players.Remove(solo);
            Assert.Empty(_players.GetByIds(new List<Guid> { solo.Id }));
            Assert.Single(_players.GetByIds(new List<Guid> { anna.Id, solo.Id }));
        }

        [Fact]
        public void Levels_AddRenameRemove()
        {
            var levels = new LevelRepository(_sync);
            var level = new Level { Name = "Easy", CanBeRemoved = true };
            levels.Add(level);
            level.Name = "Hard";
            levels.Update(level);
            Assert.Equal(level.Id, levels.GetAll().Single(x => x.Name == "Hard" && x.CanBeRemoved).Id);
            levels.Remove(level);
            Assert.Empty(levels.GetAll());
        }

        [Fact]
        public void ZipUtils_ZipsTwoFiles_AndUnzipSkipsEntriesInFolders()
        {
            var a = Path.Combine(_folder, "a.txt");
            var b = Path.Combine(_folder, "b.txt");
            File.WriteAllText(a, "first");
            File.WriteAllText(b, "second");
            var output = Directory.CreateDirectory(Path.Combine(_folder, "out")).FullName;
            ZipUtils.Zip(new[] { a, b }, Path.Combine(_folder, "two.zip"));
            ZipUtils.UnZip(Path.Combine(_folder, "two.zip"), output);
            Assert.Equal("first", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(output, "b.txt")));

            var nested = Path.Combine(_folder, "nested.zip");
            using (var zip = new ZipOutputStream(File.Create(nested)))
            {
                foreach (var name in new[] { "sub/c.txt", "d.txt" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 65 }, 0, 1);
                }
            }
            var output2 = Directory.CreateDirectory(Path.Combine(_folder, "out2")).FullName;
            ZipUtils.UnZip(nested, output2);
            Assert.Equal(new[] { Path.Combine(output2, "d.txt") }, Directory.GetFileSystemEntries(output2));
        }

        [Fact]
        public void UnityLogger_FiltersByLevel_AndRaisesOnExceptionForErrorsOnly()
        {
            var logger = new UnityLogger { LogLevel = LogLevel.Warning };
            var raised = new List<Exception>();
            logger.OnException += raised.Add;
            var error = new InvalidOperationException("boom");

            logger.LogError(error, "failed");
            logger.LogWarning(new Exception("warning"), "warned");
            logger.LogInformation(new Exception("info"), "below the level");
            logger.LogLevel = LogLevel.Critical;
            logger.LogError(new Exception("filtered"), "below the level");
            logger.LogLevel = LogLevel.None;
            logger.LogCritical(new Exception("off"), "all off");

            Assert.Same(error, raised.Single());
        }
    }
}
