/*
 * Stores one SqlConnectionData object as JSON in a fixed file under the machine-wide common
 * application data folder. Load returns null when the file is absent. Save creates the folder
 * first and then writes the file.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Valvabex.Portal.UI.Repository
{
    public class SqlConnectionDataRepository
    {
        private readonly string _path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Valvabex\\Portal\\connection.settings");

        public SqlConnectionData Load()
        {
            if (!File.Exists(_path)) return null;

            var json = File.ReadAllText(_path);
            return JsonConvert.DeserializeObject<SqlConnectionData>(json);
        }

        public void Save(SqlConnectionData data)
        {
            EnsureFolderExists();

            var json = JsonConvert.SerializeObject(data);
            // WriteAllText replaces any existing file content instead of merging with it.
            File.WriteAllText(_path, json);
        }

        private void EnsureFolderExists()
        {
            var directory = Path.GetDirectoryName(_path);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
    }

}
