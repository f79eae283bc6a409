/*
 * Builds a PackageInCalendar from a calendar browse row, in one direction only, using
 * PackageMapper's conversions plus the entry's Date.
 */
using System;

namespace TELTALIA.Models.Mappers
{
    public class PackageInCalendarMapper
    {
        public PackageInCalendar ToEntity(Queryable.PackageInCalendarBrowse dbPackageInCalendar)
        {
            // Nullable group and team ids go through PackageMapper.ToGuid. The stored integer type
            // is cast to PackageType without checking that it names a member.
            return new PackageInCalendar
            {
                Id = new Guid(dbPackageInCalendar.id),
                Uid = dbPackageInCalendar.uid,
                GroupId = PackageMapper.ToGuid(dbPackageInCalendar.group_id),
                TeamId = PackageMapper.ToGuid(dbPackageInCalendar.team_id),
                Name = dbPackageInCalendar.name,
                Description = dbPackageInCalendar.description,
                Keypoints = dbPackageInCalendar.keypoints,
                Type = (PackageType)dbPackageInCalendar.type,
                Date = dbPackageInCalendar.date
            };
        }
    }
}
