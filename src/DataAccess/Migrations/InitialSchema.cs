/*
 * Creates the whole first schema in one migration step: the tables, and a view that joins calendar
 * entries with their package and team. All statements share one command text and run through a
 * single ExecuteNonQuery.
 */
using Microsoft.Data.Sqlite;
using SqliteExtensions.DataMigration;

namespace TELTALIA.DataAccess.Migrations
{
    /// <summary>
    /// The app's tables, one per row class in TELTALIA.Models.Queryable, and the calendar view.
    /// Ids are Guid strings, except Article (the backend's uid) and AppBackgroundColor.
    /// </summary>
    public class InitialSchema : IMigrationScript
    {
        public void Execute(SqliteCommand command)
        {
            // SceneInPackage and PlayerInTeam have no key, so duplicate links are allowed and
            // their rowid gives insertion order, which PackageRepository sorts by. Article's
            // INTEGER PRIMARY KEY aliases the rowid. A calendar entry shares its id with a Package
            // row; the view's inner join drops entries without that package, and the left join
            // keeps packages without a team, with original_team_id null. can_be_removed and
            // can_be_renamed start at 1, so a new level can be removed and renamed.
            command.CommandText = @"
                CREATE TABLE Package (
                    id TEXT PRIMARY KEY,
                    uid INTEGER NOT NULL DEFAULT 0,
                    group_id TEXT,
                    team_id TEXT,
                    name TEXT,
                    description TEXT,
                    keypoints TEXT,
                    type INTEGER NOT NULL DEFAULT 0
                );
                CREATE TABLE Scene (
                    id TEXT PRIMARY KEY,
                    name TEXT,
                    description TEXT,
                    keypoints TEXT,
                    type INTEGER NOT NULL DEFAULT 0,
                    flags INTEGER NOT NULL DEFAULT 0,
                    is_hidden INTEGER NOT NULL DEFAULT 0
                );
                CREATE TABLE SceneInPackage (
                    package_id TEXT NOT NULL,
                    scene_id TEXT NOT NULL
                );
                CREATE TABLE PackageInCalendar (
                    id TEXT PRIMARY KEY,
                    date TEXT NOT NULL
                );
                CREATE TABLE Team (
                    id TEXT PRIMARY KEY,
                    original_team_id TEXT NOT NULL
                );
                CREATE TABLE Line (
                    id TEXT PRIMARY KEY,
                    team_id TEXT NOT NULL,
                    goaltender TEXT,
                    left_defender TEXT,
                    right_defender TEXT,
                    left_wing TEXT,
                    center TEXT,
                    right_wing TEXT
                );
                CREATE TABLE Player (
                    id TEXT PRIMARY KEY,
                    name TEXT
                );
                CREATE TABLE PlayerInTeam (
                    player_id TEXT NOT NULL,
                    team_id TEXT NOT NULL
                );
                CREATE TABLE Level (
                    id TEXT PRIMARY KEY,
                    name TEXT,
                    can_be_removed INTEGER NOT NULL DEFAULT 1,
                    can_be_renamed INTEGER NOT NULL DEFAULT 1
                );
                CREATE TABLE Tag (
                    id TEXT PRIMARY KEY,
                    name TEXT
                );
                CREATE TABLE Article (
                    id INTEGER PRIMARY KEY,
                    last_updated TEXT
                );
                CREATE TABLE AppBackgroundColor (
                    id INTEGER PRIMARY KEY,
                    r REAL NOT NULL,
                    g REAL NOT NULL,
                    b REAL NOT NULL
                );
                CREATE VIEW PackageInCalendarBrowse AS
                    SELECT
                        p.id, p.uid, p.group_id, p.team_id, p.name, p.description, p.keypoints, p.type,
                        pic.date,
                        t.original_team_id
                    FROM
                        PackageInCalendar pic
                        INNER JOIN Package p ON p.id = pic.id
                        LEFT JOIN Team t ON t.id = p.team_id;";
            // Must run on a database without these tables: the statements have no IF NOT EXISTS,
            // so an existing table makes it throw.
            command.ExecuteNonQuery();
        }
    }
}
