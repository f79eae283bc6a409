using System;

namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the PackageInCalendarBrowse view: a calendar entry with its package row and the
    /// original of its team.
    /// </summary>
    public class PackageInCalendarBrowse
    {
        public string id;
        public long uid;
        public string group_id;
        public string team_id;
        public string name;
        public string description;
        public string keypoints;
        public int type;
        public DateTime date;
        public string original_team_id;
    }
}
