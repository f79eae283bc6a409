/*
 * Converts a Player to and from its row, carrying only the name and the id, stored as a Guid
 * string.
 */
using System;

namespace TELTALIA.Models.Mappers
{
    public class PlayerMapper
    {
        public Queryable.Player ToQueryable(Player player)
        {
            return new Queryable.Player
            {
                id = player.Id.ToString(),
                name = player.Name
            };
        }

        public Player ToEntity(Queryable.Player dbPlayer)
        {
            return new Player
            {
                Id = new Guid(dbPlayer.id),
                Name = dbPlayer.name
            };
        }
    }
}
