/*
 * Player model holding a Guid identifier and a name.
 */
using System;

namespace TELTALIA.Models
{
    public class Player
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
