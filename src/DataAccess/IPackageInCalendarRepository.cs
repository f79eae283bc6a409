/*
 * Contract for calendar entries: each is made from an existing package for a date and team, and
 * entries can be listed per team between two dates.
 */
using System;
using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface IPackageInCalendarRepository
    {
        PackageInCalendar AddFromExistingPackage(Package package, DateTime date, Team team);
        void Update(PackageInCalendar packageInCalendar);
        void Remove(PackageInCalendar packageInCalendar);
        PackageInCalendar GetById(Guid id);
        List<PackageInCalendar> GetBetwen(DateTime fromDate, DateTime toDate, Team team);
    }
}
