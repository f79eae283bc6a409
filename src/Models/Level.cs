/*
 * A level's id and name, with flags that allow removing and renaming it.
 */
using System;

namespace TELTALIA.Models
{
    public class Level
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool CanBeRemoved { get; set; }
        public bool CanBeRenamed { get; set; }
    }
}
