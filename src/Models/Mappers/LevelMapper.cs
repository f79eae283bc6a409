/*
 * Converts a Level to and from its row, storing the Guid id as a string and keeping the name and
 * both permission flags unchanged.
 */
using System;

namespace TELTALIA.Models.Mappers
{
    public class LevelMapper
    {
        public Level ToEntity(Queryable.Level dbLevel)
        {
            // new Guid throws if the stored id is not a valid Guid string.
            return new Level
            {
                Id = new Guid(dbLevel.id),
                Name = dbLevel.name,
                CanBeRemoved = dbLevel.can_be_removed,
                CanBeRenamed = dbLevel.can_be_renamed
            };
        }

        public Queryable.Level ToQueryable(Level level)
        {
            return new Queryable.Level
            {
                id = level.Id.ToString(),
                name = level.Name,
                can_be_removed = level.CanBeRemoved,
                can_be_renamed = level.CanBeRenamed
            };
        }
    }
}
