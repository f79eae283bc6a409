/*
 * Team model with a Guid identifier and a lineup of Line values.
 */
using System;
using System.Collections.Generic;

namespace TELTALIA.Models
{
    public class Team
    {
        public Guid Id { get; set; }
        public IEnumerable<Line> Lineup { get; set; }
    }
}
