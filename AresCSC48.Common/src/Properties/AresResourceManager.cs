using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Valvabex.Instruments.Ares.Properties
    {
    /// <summary>
    /// Resource manager that flanks strings with a debug prefix and suffix
    /// </summary>
    public class AresResourceManager : ResourceManager
        {
        /// <summary>
        /// These markers are matched by substring. The marker is removed and the rest of the
        /// argument is kept, so "-prefix[[" gives a prefix of "[[".
        /// </summary>
        public const string LocalizationPrefixArgs = "-prefix";
        public const string LocalizationSufixArgs = "-suffix";

        /// <summary>
        /// Text placed before each string
        /// </summary>
        public string Prefix
            {
            get; set;
            } = "";

        /// <summary>
        /// Text placed after each string
        /// </summary>
        public string Suffix
            {
            get; set;
            } = "";

        /// <summary>
        /// Reads prefix and suffix from the command line when running with -debug
        /// </summary>
        /// <param name="baseName"></param>
        /// <param name="assembly"></param>
        public AresResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
            {
            // get commandline
            string[] commandLine = System.Environment.GetCommandLineArgs();

            // detect debug arg
            if (commandLine.Contains("-debug"))
                {
                // look for argument
                string s = commandLine.FirstOrDefault(a => a.Contains(LocalizationPrefixArgs));
                // Only the first argument containing the marker is used. Without "-debug" the
                // prefix and suffix stay empty and strings pass through unchanged.
                if (s != null)
                    {
                    Prefix = s.Replace(LocalizationPrefixArgs, "");
                    }

                // look for argument
                s = commandLine.FirstOrDefault(a => a.Contains(LocalizationSufixArgs));
                // The suffix is looked up the same way as the prefix, independently. Either one
                // can be given without the other.
                if (s != null)
                    {
                    Suffix = s.Replace(LocalizationSufixArgs, "");
                    }
                }
            }

        /// <summary>
        /// Return string flanked with prefix and suffix
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override string GetString(string name)
            {
            // gather items
            string innerKey = base.GetString(name);

            // return
            return this.Prefix + innerKey + this.Suffix;
            }

        /// <summary>
        /// Return string flanked with prefix and suffix
        /// </summary>
        /// <param name="name"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public override string GetString(string name, CultureInfo culture)
            {
            // gather items
            string innerKey = base.GetString(name, culture);

            // if it is a HelpData callback
            if (name == "HelpData")
                {
                // "HelpData" is returned without markers, but only through this culture-aware
                // overload. The single-argument overload still flanks it.
                return innerKey;
                }

            // return
            return this.Prefix + innerKey + this.Suffix;
            }
        }
    }
