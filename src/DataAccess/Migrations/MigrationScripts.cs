using System.Collections.Generic;
using SqliteExtensions.DataMigration;

namespace TELTALIA.DataAccess.Migrations
{
    /// <summary>
    /// Every migration script of the app, in version order; each runs once per user database.
    /// </summary>
    public static class MigrationScripts
    {
        public static IEnumerable<MigrationScriptInfo> All
        {
            get
            {
                return new List<MigrationScriptInfo>
                {
                    new MigrationScriptInfo { Version = 1, MigrationScript = new InitialSchema() }
                };
            }
        }
    }
}
