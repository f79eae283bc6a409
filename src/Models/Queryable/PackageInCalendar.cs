using System;

namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the PackageInCalendar table; id is the calendar copy's Package id.
    /// </summary>
    public class PackageInCalendar
    {
        public string id;
        public DateTime date;
    }
}
