/*
 * Holds a SQL Server connection string and the database name read from its Initial Catalog, and
 * makes copies of itself with the catalog or the login replaced by the class defaults.
 */
using System.Data.SqlClient;

namespace Valvabex.Portal.Repository
{
    public class DatabaseContext
    {
        public DatabaseContext(string connectionString)
        {
            Validations.NotNullNorWhiteSpace(connectionString, "Connection string null or empty");
            ConnectionString = connectionString;
            var settings = new SqlConnectionStringBuilder(ConnectionString);
            // A connection string with no Initial Catalog leaves Database empty, which makes
            // HasDatabase false.
            Database = settings.InitialCatalog;
        }
        public const string DefaultDatabaseName = "Portal";

        public const string DefaultLogin = "PortalLogin";
        public const string DefaultPassword = "YOUR_DB_PASSWORD";

        public string ConnectionString { get; }
        public string Database { get; private set; }

        /// <summary>
        /// Returns a new context and leaves this one unchanged; all other settings of the
        /// connection string are kept.
        /// </summary>
        public DatabaseContext CreateWithDefaultDatabase()
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            builder.InitialCatalog = DefaultDatabaseName;
            var connectionString = builder.ToString();
            return new DatabaseContext(connectionString);
        }

        public DatabaseContext CreateWithDefaultValvabexLogin()
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            // Replaces User ID and Password while keeping the server, catalog and other settings.
            builder.UserID = DefaultLogin;
            builder.Password = DefaultPassword;
            var connectionString = builder.ToString();
            return new DatabaseContext(connectionString);
        }

        public bool HasDatabase => !string.IsNullOrWhiteSpace(Database); 
    }
}
