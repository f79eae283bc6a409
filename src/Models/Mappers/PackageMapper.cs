/*
 * Converts a Package to and from its row: Guids become strings, absent group and team ids become
 * NULL columns, and the type is stored as its integer value. ToGuid is shared with the calendar
 * mapper for reading those optional ids.
 */
using System;

namespace TELTALIA.Models.Mappers
{
    public class PackageMapper
    {
        public Package ToEntity(Queryable.Package dbPackage)
        {
            return new Package
            {
                Id = new Guid(dbPackage.id),
                Uid = dbPackage.uid,
                GroupId = ToGuid(dbPackage.group_id),
                TeamId = ToGuid(dbPackage.team_id),
                Name = dbPackage.name,
                Description = dbPackage.description,
                Keypoints = dbPackage.keypoints,
                Type = (PackageType)dbPackage.type
            };
        }

        public Queryable.Package ToQueryable(Package package)
        {
            // A package without a group or team gives a null string here, which ToGuid turns back
            // into null on reading.
            return new Queryable.Package
            {
                id = package.Id.ToString(),
                uid = package.Uid,
                group_id = package.GroupId?.ToString(),
                team_id = package.TeamId?.ToString(),
                name = package.Name,
                description = package.Description,
                keypoints = package.Keypoints,
                type = (int)package.Type
            };
        }

        /// <summary>
        /// A NULL column gives null.
        /// </summary>
        internal static Guid? ToGuid(string id)
        {
            return id == null ? (Guid?)null : new Guid(id);
        }
    }
}
