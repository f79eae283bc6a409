/*
 * Contract for storing and looking up players by one id, a list of ids or all, with a three-player
 * change event.
 */
using System;
using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface IPlayerRepository
    {
        event Action<Player, Player, Player> PlayersChanged;

        void Add(Player player);
        void Update(Player player);
        void Remove(Player player);
        Player GetById(Guid id);
        List<Player> GetByIds(List<Guid> ids);
        IEnumerable<Player> GetAll();
    }
}
