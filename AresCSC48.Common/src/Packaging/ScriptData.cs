using System.IO;

namespace Valvabex.Instruments.Ares.Packaging
{
    /// <summary>This is the script for a method</summary>
    public class ScriptData
    {
             /// <summary>Gets ors sets the code</summary>
        public string Code { get; set; }
      
        /// <summary>Creates a Script Data from a text file on a disk</summary>
        /// <param name="filename">The full file path</param>
        /// <returns></returns>
        public static ScriptData CreateFromFile(string filename)
        {
            using(var input = new StreamReader(filename))
            {
                // The whole file becomes Code unchanged. StreamReader takes the encoding from a
                // byte-order mark and otherwise reads UTF-8.
                var text = input.ReadToEnd();
                return new ScriptData() {  Code = text };
            }
        }
    }
}
