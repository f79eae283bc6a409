using System.IO;
using Microsoft.Data.Sqlite;
using SqliteExtensions.DataMigration;
using UnityEngine;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// One database file per user in Application.persistentDataPath. The connection object stays
    /// the same; a setup for another user closes it and opens it on that user's file.
    /// </summary>
    public class DataAccessSetup : IDataAccessSetup
    {
        private DataMigrator _dataMigrator;

        public SqliteConnection DatabaseConnection { get; private set; }
        public bool IsDatabaseSetup { get; private set; }

        public DataAccessSetup(SqliteConnection databaseConnection, DataMigrator dataMigrator)
        {
            DatabaseConnection = databaseConnection;
            _dataMigrator = dataMigrator;
        }

        public void SetupDatabaseForUser(int userId)
        {
            IsDatabaseSetup = false;
            DatabaseConnection.Close();
            DatabaseConnection.ConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(Application.persistentDataPath, "User" + userId + ".db")
            }.ToString();
            DatabaseConnection.Open();
            _dataMigrator.Migrate(DatabaseConnection);
            IsDatabaseSetup = true;
        }
    }
}
