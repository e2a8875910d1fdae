using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Valvabex.Generics.Extensions
{
    public static class ExtensionsFiles
    {
        /// <summary>
        /// Attempts to create a directory, and raises no exception on failure.
        /// </summary>
        /// <param name="Path">Path incl. directory name, or with trailing slash.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool TryCreateDirectory(this String Path, bool RemoveExisting = false)
        {
            Validations.NotNullNorEmpty(Path, "Path");
            try
            {
                // A plain file at the path is removed only when RemoveExisting is set; otherwise
                // CreateDirectory fails and false is returned.
                if (File.Exists(Path) & RemoveExisting)
                    File.Delete(Path);

                // With RemoveExisting an existing directory is deleted recursively with all its
                // contents and then recreated empty.
                if (Directory.Exists(Path) & RemoveExisting)
                    Directory.Delete(Path, true);

                if (!Directory.Exists(Path))
                    Directory.CreateDirectory(Path);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string ToValidPath([NotNull]this String path)
        {
            Validations.NotNullNorWhiteSpace(path, "Invalid file path");
            var invalidFileNameChars = new string(Path.GetInvalidFileNameChars());
            // Invalid file name characters include path separators, so the whole string is treated
            // as one file name and separators become '-' too.
            var invalidFileNameChecks = new Regex(String.Format("[{0}]", Regex.Escape(invalidFileNameChars)));
            return invalidFileNameChecks.Replace(path, "-");
        }
    }
}
