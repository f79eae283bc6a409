using System;
using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface ITeamRepository
    {
        /// <summary>
        /// Copies the team with its lines and player memberships; the copy's original team is the
        /// source's original team.
        /// </summary>
        Team Clone(Team team);
        /// <summary>
        /// Removes the team with its lines and memberships; the players stay.
        /// </summary>
        void Remove(Team team);
        /// <summary>
        /// The team with its line-up, or null.
        /// </summary>
        Team GetById(Guid id);
        /// <summary>
        /// The original teams (not the calendar clones), with their line-ups.
        /// </summary>
        IEnumerable<Team> GetAll();
    }
}
