using System;

namespace TELTALIA.Models
{
    /// <summary>
    /// A package cloned onto the calendar at Date.
    /// </summary>
    public class PackageInCalendar : Package
    {
        public DateTime Date { get; set; }
    }
}
