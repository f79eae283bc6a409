/*
 * Converts tags between the model form, which has a Guid id, and the queryable form, which holds
 * the id as text.
 */
using System;

namespace TELTALIA.Models.Mappers
{
    public class TagMapper
    {
        public Tag ToEntity(Queryable.Tag dbTag)
        {
            // new Guid throws when dbTag.id is null or is not Guid text.
            return new Tag
            {
                Id = new Guid(dbTag.id),
                Name = dbTag.name
            };
        }

        public Queryable.Tag ToQueryable(Tag tag)
        {
            // The id is written in the default hyphenated Guid format, which ToEntity parses back.
            return new Queryable.Tag
            {
                id = tag.Id.ToString(),
                name = tag.Name
            };
        }
    }
}
