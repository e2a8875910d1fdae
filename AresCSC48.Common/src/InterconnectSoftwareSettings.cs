/*
 * Converts between SQL Server connection settings and a connection string using
 * SqlConnectionStringBuilder. The string constructor splits an existing connection string into
 * server, database, user, password and integrated security. CreateConnectionString rebuilds a
 * connection string from those values, writes null values as empty strings and decrypts the stored
 * password through AresEncryption.Decrypt. The parameterless constructor leaves every value at its
 * default.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Data.SqlClient;
    using System.Runtime.Serialization;

    using Generics;

    public class InterconnectSoftwareSettings : IIdentifiable
    {
        public InterconnectSoftwareSettings()
        {
        }

        /// <summary>
        /// A null or empty string leaves every property at its default. A malformed string makes
        /// the SqlConnectionStringBuilder constructor throw ArgumentException. The password is
        /// stored exactly as it appears in the string.
        /// </summary>
        public InterconnectSoftwareSettings(string connectionString)
        {
            // parse passed connection string
            if (!string.IsNullOrEmpty(connectionString))
            {
                SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(connectionString);
                ServerName = connection.DataSource;
                Database = connection.InitialCatalog;
                UserName = connection.UserID;
                Password = connection.Password;
                IntegratedSecurity = connection.IntegratedSecurity;
            }
        }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Password may be encrypted for security: use the CreateConnectionString() method to get the decrypted password.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool IsEnabledSampleTracking { get; set; }

        [DataMember]
        public bool IsAdminApprovalRequiredToEdit { get; set; }

        [DataMember]
        public bool IsUserApprovalRequiredToEdit { get; set; }

        [DataMember]
        public bool IntegratedSecurity { get; set; }

        #region IIdentifiable Members

        [DataMember]
        public Guid ID { get; set; }

        #endregion

        public string CreateConnectionString()
        {
            SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder();

            // parse or set the connection parameters
            connection.DataSource = ServerName == null ? string.Empty : ServerName;
            connection.InitialCatalog = Database == null ? string.Empty : Database;
            connection.UserID = UserName == null ? string.Empty : UserName;

            if (Password == null)
            {
                connection.Password = string.Empty;
            }
            else
            {
                try
                {
                    connection.Password = AresEncryption.Decrypt(Password);
                }
                catch // should not happen but if password is not encrypted, use it!
                {
                    connection.Password = Password;
                }
            }

            // When IntegratedSecurity is true, SqlClient signs in with Windows credentials and
            // ignores the user ID and password written above.
            connection.IntegratedSecurity = IntegratedSecurity;
            return connection.ToString();
        }
    }
}
