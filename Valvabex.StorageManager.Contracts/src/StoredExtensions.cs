/*
 * Maps an item ID to its data file path and spreads files over two folder levels, keyed by the
 * first two characters of the ID.
 */
using System;

namespace Valvabex.StorageManager.Contracts
{
    public static class StoredExtensions
    {
        public const string DataFolder = "data";
        public const string FileExtension = ".gz";

        public static string GetLocalReference(this Guid ID, string Location)
        {
            string id = ID.ToString();
            char topLevelFolder = id[0];
            char subLevelFolder = id[1];
            // Example: ID 3f2a0000-... under C:\Vol gives C:\Vol\data\3\f\3f2a0000-....gz.
            // Guid.ToString uses the hyphenated form, so both folder characters are hex digits.
            return String.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", Location, DataFolder, topLevelFolder, subLevelFolder, ID, FileExtension);
        }
    }
}
