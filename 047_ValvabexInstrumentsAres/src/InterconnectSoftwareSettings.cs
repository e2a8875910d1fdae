/*
 * Holds server, database and login details for a SQL Server connection, plus flags for sample
 * tracking and edit approval. The constructor can parse a connection string into these properties,
 * and CreateConnectionString rebuilds one from them. While rebuilding, null fields become empty
 * strings and the stored password is decrypted first when it can be.
 */
using Valvabex.Generics;
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Class representing settings for connection to Ares InterconnectSoftware database
    /// </summary>
    public class InterconnectSoftwareSettings : IIdentifiable
    {
        #region Constructors

        /// <summary>
        /// Leaves all properties at their defaults for callers that set them one by one.
        /// </summary>
        public InterconnectSoftwareSettings()
        {
        }

        /// <summary>
        /// Constructors to create the settings based on a given connectionString
        /// </summary>
        /// <param name="connectionString">Initial connection string</param>
        public InterconnectSoftwareSettings(string connectionString)
        {
            // Null or empty input leaves every property at its default. Otherwise the builder
            // parses the string, and a malformed string makes it throw here. The password is
            // stored exactly as it appears in the string.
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
        #endregion

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public string UserName { get; set; }


        /// <summary>
        /// Can hold either text produced by AresEncryption or plain text; CreateConnectionString
        /// accepts both.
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

        [DataMember]
        public Guid ID { get; set; }


        #region Public methods

        /// <summary>
        /// Method to create a connection string in order to connect to the SQL database.
        /// </summary>
        /// <returns>The create connection string.</returns>
        public string CreateConnectionString()
        {
            SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder();

            // Null fields are replaced with empty strings before they are assigned to the builder.
            if (ServerName == null)
            {
                connection.DataSource = string.Empty;
            }
            else
            {
                connection.DataSource = ServerName;
            }

            if (Database == null)
            {
                connection.InitialCatalog = string.Empty;
            }
            else
            {
                connection.InitialCatalog = Database;
            }

            if (UserName == null)
            {
                connection.UserID = string.Empty;
            }
            else
            {
                connection.UserID = UserName;
            }

            if (Password == null)
            {
                connection.Password = string.Empty;
            }
            else
            {
                // Decryption is tried first. If it throws, the stored value is treated as plain
                // text and used as is.
                try
                {
                    connection.Password = AresEncryption.Decrypt(Password);
                }

                // Default to plain password.
                catch
                {
                    connection.Password = Password;
                }
            }

            connection.IntegratedSecurity = IntegratedSecurity;

            return connection.ToString();
        }


        #endregion
    }
}
