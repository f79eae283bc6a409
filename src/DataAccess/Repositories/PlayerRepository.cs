/*
 * Adds, updates, removes and reads players through SynchronizationService, converting between
 * entities and rows with PlayerMapper. Each write runs in a transaction callback and raises
 * PlayersChanged with the affected player in the position for its kind of change. Teams whose id
 * equals their original_team_id count as originals. Removal unlinks a player only from those teams
 * and their lines, and deletes the player row only when no team link is left. GetAll lists players
 * that are in no team or in at least one original team.
 */
using TELTALIA.Models;
using TELTALIA.Models.Mappers;
using Microsoft.Data.Sqlite;
using SqliteExtensions.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELTALIA.DataAccess.Repositories
{
    public class PlayerRepository : IPlayerRepository
    {
        private PlayerMapper _playerMapper;
        private SynchronizationService _syncService;


        /// <summary>
        /// Raised with one non-null argument: the inserted, the updated or the removed player, in
        /// that position order.
        /// </summary>
        public event Action<Player, Player, Player> PlayersChanged;

        public PlayerRepository(
            SynchronizationService syncService
            )
        {
            _syncService = syncService;
            _playerMapper = new PlayerMapper();
        }

        /// <summary>
        /// A new Guid overwrites any Id the caller set, so the passed object carries the stored id
        /// afterwards.
        /// </summary>
        public void Add(Player player)
        {
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                player.Id = Guid.NewGuid();
                var dbPlayer = _playerMapper.ToQueryable(player);
                _syncService.Insert(dbPlayer);
                // The event fires inside the transaction callback, after the insert.
                raisePlayersChanged(player, null, null);
            });
        }

        public void Update(Player player)
        {
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                _syncService.Update(_playerMapper.ToQueryable(player));
                // The updated player goes in the second position.
                raisePlayersChanged(null, player, null);
            });
        }

        /// <summary>
        /// For example, a player in original team A and in a team whose id differs from its
        /// original_team_id loses the A link and its slots in A's lines, but the remaining link
        /// keeps the Player row.
        /// </summary>
        public void Remove(Player player)
        {
            _syncService.ExecuteInTransactionIfAlreadyExists(transaction =>
            {
                var dbPlayer = _playerMapper.ToQueryable(player);
                var playersInTeams = _syncService.Query<Models.Queryable.PlayerInTeam>(@"
                    SELECT
                        pit.* 
                    FROM
                        PlayerInTeam pit
                        INNER JOIN Team t ON t.id = pit.team_id
                    WHERE pit.player_id = @playerId AND t.id = t.original_team_id
                    ", new { playerId = dbPlayer.id });

                var dbLines = _syncService.Query<Models.Queryable.Line>(@"
                    SELECT l.*
                    FROM
                        Line l
                        INNER JOIN Team t ON t.id = l.team_id
                    WHERE (
                            l.goaltender = @playerId OR l.left_defender = @playerId OR
                            l.right_defender = @playerId OR l.left_wing = @playerId OR
                            l.center = @playerId OR l.right_wing = @playerId
                        ) AND
                        t.id = t.original_team_id", new { playerId = dbPlayer.id });

                // Slots are cleared in memory first and then written back with a single
                // UpdateMany.
                updateLinesWhenRemovingPlayer(dbLines, dbPlayer.id);
                _syncService.UpdateMany(dbLines);
                _syncService.DeleteMany(playersInTeams);

                // Runs after the deletions, so only links to teams whose id differs from
                // original_team_id can still be found.
                var playerExistsInAnyTeam = _syncService.Query<Models.Queryable.PlayerInTeam>("SELECT pit.* FROM PlayerInTeam pit  WHERE pit.player_id = @playerId LIMIT 1",
                    new { playerId = dbPlayer.id }).Any();
                if (!playerExistsInAnyTeam)
                {
                    _syncService.Delete(dbPlayer);
                }
                // Raised whether or not the Player row itself was deleted.
                raisePlayersChanged(null, null, player);

            });
        }

        public Player GetById(Guid id)
        {
            // First throws InvalidOperationException when the id does not exist.
            return _syncService.Query<Models.Queryable.Player>("SELECT * FROM Player WHERE  id = @id", new { id = id.ToString() })
                .Select(x => _playerMapper.ToEntity(x))
                .First();
        }

        /// <summary>
        /// Builds a quoted, comma-separated IN list, so two ids give IN ('id1', 'id2'); rows come
        /// back in database order, not necessarily the order of ids.
        /// </summary>
        public List<Player> GetByIds(List<Guid> ids)
        {
            var sb = new StringBuilder(100);
            sb.Append("SELECT * FROM Player WHERE id IN (");
            for (int i = 0; i < ids.Count; i++)
            {
                if (i == 0)
                {
                    sb.Append("'" + ids[i].ToString() + "'");
                }
                else
                {
                    sb.Append(", '" + ids[i].ToString() + "'");
                }
            }
            sb.Append(")");
            return _syncService.Query<Models.Queryable.Player>(sb.ToString())
                .Select(x => _playerMapper.ToEntity(x)).ToList();
        }

        public IEnumerable<Player> GetAll()
        {
            // The LEFT JOINs keep players with no team link (t.id IS NULL), and the outer IN
            // returns each player once even when linked to several original teams; rows are mapped
            // to entities each time the result is enumerated.
            return _syncService.Query<Models.Queryable.Player>(@"
                SELECT  p2.*
                FROM
	                Player p2
                WHERE p2.id IN (
					SELECT p.id
					FROM
						Player p
						LEFT JOIN PlayerInTeam pit on pit.player_id = p.id
						LEFT JOIN Team t on t.id = pit.team_id
					WHERE t.id IS NULL OR t.id = t.original_team_id
				)
                ")
                .Select(x => _playerMapper.ToEntity(x));
        }


        /// <summary>
        /// Checks every position slot independently, so a player placed in several slots of a line
        /// is cleared from all of them; the lines are changed in place.
        /// </summary>
        private void updateLinesWhenRemovingPlayer(List<Models.Queryable.Line> lines, string playerId)
        {
            foreach (var line in lines)
            {
                if (line.goaltender == playerId)
                {
                    line.goaltender = null;
                }
                if (line.left_defender == playerId)
                {
                    line.left_defender = null;
                }
                if (line.right_defender == playerId)
                {
                    line.right_defender = null;
                }
                if (line.left_wing == playerId)
                {
                    line.left_wing = null;
                }
                if (line.center == playerId)
                {
                    line.center = null;
                }
                if (line.right_wing == playerId)
                {
                    line.right_wing = null;
                }
            }
        }

        private void raisePlayersChanged(Player inserted, Player updated, Player deleted)
        {
            // The null check lets writes run when nothing is subscribed.
            if (PlayersChanged != null)
            {
                PlayersChanged(inserted, updated, deleted);
            }
        }
    }
}
