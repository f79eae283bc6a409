using Microsoft.Data.Sqlite;

namespace TELTALIA.DataAccess
{
    public interface IDataAccessSetup
    {
        /// <summary>
        /// The one connection of the app, also the one SynchronizationService writes through.
        /// </summary>
        SqliteConnection DatabaseConnection { get; }
        bool IsDatabaseSetup { get; }

        /// <summary>
        /// Opens the user's own database file and brings its schema up to date.
        /// </summary>
        void SetupDatabaseForUser(int userId);
    }
}
