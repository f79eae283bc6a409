/*
 * Stores a team as a Team row with ordered Line rows and PlayerInTeam links, and builds the Team
 * model back from them. Clone copies all three into a new team that keeps original_team_id, and
 * GetAll lists only teams that are not clones. GetById rebuilds each lineup by resolving the six
 * position columns of every line against the players those lines name. Clone and Remove run their
 * steps inside one transaction callback.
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
    /// An original team has original_team_id equal to its id; its clones, made for calendar
    /// entries, keep the original's id there.
    /// </summary>
    public class TeamRepository : ITeamRepository
    {
        private SynchronizationService _syncService;
        private PlayerMapper _playerMapper;

        public TeamRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _playerMapper = new PlayerMapper();
        }

        public Team Clone(Team team)
        {
            Team result = null;
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                var sourceId = team.Id.ToString();
                // First() throws if the source team is not in the database.
                var dbTeam = _syncService.Query<Models.Queryable.Team>("SELECT * FROM Team WHERE id = @id", new { id = sourceId }).First();
                // Lines and player links are read with the source id before any id changes.
                var dbLines = queryLines(sourceId);
                var dbPlayersInTeam = queryPlayersInTeam(sourceId);

                // original_team_id is kept, so a clone of a clone still points at the original.
                dbTeam.id = Guid.NewGuid().ToString();
                // Each line gets its own new id and moves to the new team, so the copy shares no
                // Line rows with the source.
                foreach (var line in dbLines)
                {
                    line.id = Guid.NewGuid().ToString();
                    line.team_id = dbTeam.id;
                }
                // Player links are only repointed to the new team; the Player rows are shared, not
                // copied.
                foreach (var playerInTeam in dbPlayersInTeam)
                {
                    playerInTeam.team_id = dbTeam.id;
                }

                _syncService.Insert(dbTeam);
                _syncService.InsertMany(dbLines);
                _syncService.InsertMany(dbPlayersInTeam);
                // The team is read back through GetById inside the same callback, so the result is
                // built from the rows just inserted.
                result = GetById(new Guid(dbTeam.id));
            });
            return result;
        }

        public void Remove(Team team)
        {
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                var id = team.Id.ToString();
                // Lines and player links are deleted before the team row they point to; Player
                // rows stay.
                _syncService.DeleteMany(queryLines(id));
                _syncService.DeleteMany(queryPlayersInTeam(id));
                _syncService.DeleteMany(_syncService.Query<Models.Queryable.Team>("SELECT * FROM Team WHERE id = @id", new { id = id }));
            });
        }

        public Team GetById(Guid id)
        {
            var teamId = id.ToString();
            // An unknown id gives null rather than an empty team.
            if (!_syncService.Query<Models.Queryable.Team>("SELECT * FROM Team WHERE id = @id", new { id = teamId }).Any())
            {
                return null;
            }
            // Only players placed in some position of this team's lines are loaded. DISTINCT
            // reduces a player who fills several positions to one row, which keeps ToDictionary
            // from meeting the same id twice.
            var players = _syncService.Query<Models.Queryable.Player>(@"
                SELECT DISTINCT p.*
                FROM
                    Player p
                    INNER JOIN Line l ON p.id IN (l.goaltender, l.left_defender, l.right_defender, l.left_wing, l.center, l.right_wing)
                WHERE l.team_id = @team_id", new { team_id = teamId })
                .Select(x => _playerMapper.ToEntity(x))
                .ToDictionary(x => x.Id.ToString());

            // The result carries only Id and Lineup, with lines in rowid order. For example, a
            // line whose center column is NULL, or names a player not found, gets a null Center.
            return new Team
            {
                Id = id,
                Lineup = queryLines(teamId).Select(x => new Line
                {
                    Goaltender = findPlayer(players, x.goaltender),
                    LeftDefender = findPlayer(players, x.left_defender),
                    RightDefender = findPlayer(players, x.right_defender),
                    LeftWing = findPlayer(players, x.left_wing),
                    Center = findPlayer(players, x.center),
                    RightWing = findPlayer(players, x.right_wing)
                }).ToList()
            };
        }

        public IEnumerable<Team> GetAll()
        {
            // A clone's original_team_id holds another team's id, so this filter returns only
            // teams that are not clones. Each one is rebuilt with its own GetById queries.
            return _syncService.Query<Models.Queryable.Team>("SELECT * FROM Team WHERE id = original_team_id ORDER BY rowid")
                .Select(x => GetById(new Guid(x.id))).ToList();
        }

        private List<Models.Queryable.Line> queryLines(string teamId)
        {
            return _syncService.Query<Models.Queryable.Line>("SELECT * FROM Line WHERE team_id = @team_id ORDER BY rowid", new { team_id = teamId });
        }

        private List<Models.Queryable.PlayerInTeam> queryPlayersInTeam(string teamId)
        {
            return _syncService.Query<Models.Queryable.PlayerInTeam>("SELECT * FROM PlayerInTeam WHERE team_id = @team_id", new { team_id = teamId });
        }

        /// <summary>
        /// Both a NULL column and an id missing from the dictionary give null, since TryGetValue
        /// leaves player at its default.
        /// </summary>
        private static Player findPlayer(Dictionary<string, Player> players, string playerId)
        {
            Player player = null;
            if (playerId != null)
            {
                players.TryGetValue(playerId, out player);
            }
            return player;
        }
    }
}
