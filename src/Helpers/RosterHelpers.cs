using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TELTALIA.Models;

namespace TELTALIA.Helpers
{
    public static class RosterHelpers
    {
        /// <summary>
        /// Every player on a position of the lines, once, line by line from goaltender to right
        /// wing.
        /// </summary>
        public static ObservableCollection<Player> GetPlayersFromLines(IEnumerable<Line> lines)
        {
            var players = lines
                .SelectMany(x => new[] { x.Goaltender, x.LeftDefender, x.RightDefender, x.LeftWing, x.Center, x.RightWing })
                .Where(x => x != null)
                .GroupBy(x => x.Id)
                .Select(x => x.First());
            return new ObservableCollection<Player>(players);
        }
    }
}
